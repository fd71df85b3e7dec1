/*
 * Base for particle emitters. On each space update it turns elapsed time into a number of new
 * particles, builds each one from its own initial-value properties plus a shared ParticleSettings
 * object, lets the subclass place it through EmitParticle, and hands it to the sibling
 * ParticleSystem. The proxy properties write straight into that one settings object, which every
 * particle from this emitter references, so changing them also affects particles already alive.
 * Serialize writes the emitter's own fields and then the settings into the same stream.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Mist {
    public abstract class ParticleEmitterCommon : ParticleSystemComponent {

        /// <summary>
        /// One generator is shared by all emitters of every subclass and seeded with a fixed value,
        /// so the random sequence repeats for the same order of draws.
        /// </summary>
        static protected FastRandom Rand = new FastRandom(3462);

        /// <summary>
        /// Every created particle points to this same instance, and ParticleSystem uses it as the
        /// key for grouping particles into render batches.
        /// </summary>
        ParticleSettings Settings = new ParticleSettings();

        [Property]
        public IHandle<IDisplay2DResource> Source {
            get {
                return Settings.Source;
            }
            set {
                Settings.Source = value;
            }
        }

        [Property]
        public BlendMode Blend {
            get {
                return Settings.Blend;
            }
            set {
                Settings.Blend = value;
            }
        }

        [Property]
        public Microsoft.Xna.Framework.Graphics.SpriteEffects Options {
            get {
                return Settings.Options;
            }
            set {
                Settings.Options = value;
            }
        }

        // Acceleration
        [Property]
        public Vector2 ConstantForce {
            get {
                return Settings.ConstantForce;
            }
            set {
                Settings.ConstantForce = value;
            }
        }
        [Property]
        public float LinearDamping {
            get {
                return Settings.LinearDamping;
            }
            set {
                Settings.LinearDamping = value;
            }
        }
        [Property]
        public float AngularDamping {
            get {
                return Settings.AngularDamping;
            }
            set {
                Settings.AngularDamping = value;
            }
        }

        // Life
        [Property]
        public float Rate;
        [Property]
        public float RateVariance;
        [Property]
        public float Lifetime {
            get {
                return Settings.TotalLifetime;
            }
            set {
                Settings.TotalLifetime = value;
            }
        }
        [Property]
        public IHandle<GradientResource> Gradient {
            get {
                return Settings.Gradient;
            }
            set {
                Settings.Gradient = value;
            }
        }

        // Initial values
        [Property]
        public float Size;
        [Property]
        public float SizeVariance;
        [Property]
        public bool RandomRotation;
        [Property]
        public Vector2 LinearVelocity;
        [Property]
        public Vector2 LinearVelocityVariance;
        [Property]
        public float AngularVelocity;
        [Property]
        public float AngularVelocityVariance;

        float TimeAccumulator;

        public override void Initialize() {
            base.Initialize();

            ConnectTo<SpaceUpdateEvent>(Space, Space.Events.Update, OnSpaceUpdate);
        }

        float ComputeTimePerParticle() {
            var rate = Rand.Variance(Rate, RateVariance);
            // A drawn rate of zero or less yields infinity, which no accumulated time exceeds, so
            // no particle is emitted. For example, rate 4 gives 0.25 seconds per particle.
            return rate > 0 ? 1 / rate : float.PositiveInfinity;
        }

        private void OnSpaceUpdate(SpaceUpdateEvent e) {
            // For example, rate 10 with no variance gives t = 0.1, and a 0.25 second frame emits
            // two particles and carries 0.05 seconds into the next update. The interval is redrawn
            // before each comparison, and time builds up here even while no particle is due.
            TimeAccumulator += e.ScaledFrameTime;
            for (var t = ComputeTimePerParticle();
                TimeAccumulator > t;
                t = ComputeTimePerParticle()) 
            {
                TimeAccumulator -= t;
                CreateParticle();
            }
        }

        private void CreateParticle() {
            Particle particle = new Particle();

            particle.Settings = Settings;

            // Position starts at the emitter's world position. EmitParticle runs afterwards so
            // subclasses can offset from it.
            particle.Position = Transform.Handle.WorldPosition;

            // Set initial values
            particle.Size = Rand.Variance(Size, SizeVariance);
            particle.LinearVelocity = Rand.Variance(LinearVelocity, LinearVelocityVariance);
            particle.AngularVelocity = Rand.Variance(AngularVelocity, AngularVelocityVariance);
            if (RandomRotation)
                particle.Rotation = Rand.Range(0, MathHelper.TwoPi);

            // Sample color from gradient
            particle.Tint = Settings.Gradient.Value.Sampler.SampleColor(0);

            EmitParticle(particle);

            System.Handle.AddParticle(particle);
        }

        protected abstract void EmitParticle(Particle particle);

        public override void Serialize(SerialStream serializer) {
            base.Serialize(serializer);

            serializer.Member(nameof(Rate), ref Rate, 1);
            serializer.Member(nameof(RateVariance), ref RateVariance, 0);
            serializer.Member(nameof(Size), ref Size, 10);
            serializer.Member(nameof(SizeVariance), ref SizeVariance, 0);
            serializer.Member(nameof(RandomRotation), ref RandomRotation, false);
            serializer.Member(nameof(LinearVelocity), ref LinearVelocity, Vector2.Zero);
            serializer.Member(nameof(LinearVelocityVariance), ref LinearVelocityVariance, Vector2.Zero);
            serializer.Member(nameof(AngularVelocity), ref AngularVelocity, 0);
            serializer.Member(nameof(AngularVelocityVariance), ref AngularVelocityVariance, 0);

            // The settings members are written into the same stream after the emitter's fields,
            // under the settings' own field names.
            Settings.Serialize(serializer);
        }

    }
}
