/*
 * Owns live particles in two views: a flat list used for per-update aging and removal, and batches
 * grouped by the ParticleSettings object each particle references, used for drawing. Each update
 * advances every particle's display time and removes those past their lifetime. For the rest it
 * advances the display animation and recolors them from the gradient. Draw then renders batch by
 * batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mist {

    [Interface(typeof(StandardGraphic))]
    public class ParticleSystem : StandardGraphic {

        List<Particle> Particles = new List<Particle>();

        /// <summary>
        /// Batches are keyed by settings reference, since ParticleSettings does not override
        /// equality. A batch list stays here after it empties and is reused when that settings
        /// object appears again.
        /// </summary>
        Dictionary<ParticleSettings, List<Particle>> RenderBatches =
            new Dictionary<ParticleSettings, List<Particle>>();

        public void AddParticle(Particle particle) {
            List<Particle> batchList;
            if (RenderBatches.TryGetValue(particle.Settings, out batchList) == false) {
                batchList = new List<Particle>();
                RenderBatches.Add(particle.Settings, batchList);
            }

            // The particle's slot in its batch is stored so removal can find it without searching
            // the batch.
            particle.RenderBatchIndex = batchList.Count;
            batchList.Add(particle);

            Particles.Add(particle);
        }

        void RemoveParticle(Particle particle, int mainListIndex) {
            Particles.SwapErase(mainListIndex);

            var batchList = RenderBatches[particle.Settings];
            var swappedWith = batchList.SwapErase(particle.RenderBatchIndex);
            // SwapErase hands back the particle now occupying the removed slot. Its stored batch
            // index must be updated, or a later removal would erase the wrong entry.
            swappedWith.RenderBatchIndex = particle.RenderBatchIndex;
        }

        public Particle GetParticle(int index) {
            return Particles[index];
        }

        public int ParticleCount {
            get {
                return Particles.Count;
            }
        }

        public override void Initialize() {
            base.Initialize();

            ConnectTo<SpaceUpdateEvent>(Space, Space.Events.Update, OnSpaceUpdate);
        }

        private void OnSpaceUpdate(SpaceUpdateEvent e) {
            int i = 0;
            while (i < Particles.Count) {
                var particle = Particles[i];
                var settings = particle.Settings;

                particle.DisplayState.Time += e.ScaledFrameTime;

                // Dead?
                if (particle.DisplayState.Time >= settings.TotalLifetime) {
                    // i is not advanced after removal, so the particle now placed at slot i is
                    // examined next. A lifetime of 0 removes a particle on its first update.
                    RemoveParticle(particle, i);
                    continue;
                }

                var displayResource = settings.Source.Value;

                // Fast-forward animation
                displayResource.Advance(ref particle.DisplayState, null);

                // For example, time 0.25 with a lifetime of 1 samples the gradient at 0.25.
                float normalizedLifetime = particle.DisplayState.Time / settings.TotalLifetime;
                particle.Tint = settings.Gradient.Value.Sampler.SampleColor(normalizedLifetime);

                ++i;
            }
        }
        public override void Draw(ref DrawInfo info) {
            // Loop through all batches
            foreach (var kv in RenderBatches) {
                var settings = kv.Key;
                var batch = kv.Value;

                // Draw each particle
                for (int i = 0; i < batch.Count; ++i) {
                    var particle = batch[i];

                    var sourceRect = settings.Source.Value.GetSourceRect(ref particle.DisplayState);
                    var imageDims = settings.Source.Value.Dimensions;
                    var origin = imageDims / 2;
                    // Scale maps the image to the particle size. For example, size 10 on a 20 by
                    // 20 image gives (0.5, -0.5) after the Y negation.
                    var scale = new Vector2(particle.Size);
                    scale /= imageDims;
                    scale.Y = -scale.Y;

                    var position = particle.Position;
                    position = MathEx.OptionalSnapToIntegers(position, info.SnapToPixels);
                    origin = MathEx.OptionalSnapToIntegers(origin, info.SnapToPixels);

                    info.Batch.Draw(
                        settings.Source.Value.Texture,
                        position,
                        sourceRect,
                        particle.Tint,
                        particle.Rotation,
                        origin,
                        scale,
                        settings.Options,
                        LayerDepth);
                }
            }
        }

    }

}
