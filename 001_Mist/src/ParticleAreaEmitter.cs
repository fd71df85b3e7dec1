/*
 * An emitter that offsets each new particle from the emitter position across the sibling graphics
 * area. The offset is either Rand.Vec2 scaled by the half dimensions per axis, or a Rand.Range
 * draw per axis within the area rectangle.
 */
using System;
using Microsoft.Xna.Framework;

namespace Mist {
    public class ParticleAreaEmitter : ParticleEmitterCommon {

        [Property]
        public AreaEmitShape Shape;

        public override void Serialize(SerialStream serializer) {
            base.Serialize(serializer);

            serializer.Member(nameof(Shape), ref Shape, AreaEmitShape.Ellipse);
        }

        protected override void EmitParticle(Particle particle) {
            var halfDims = Area.Handle.HalfDimensions;

            Vector2 offset;
            if (Shape == AreaEmitShape.Ellipse) {
                offset = Rand.Vec2(0, 1);
                offset.X *= halfDims.X;
                offset.Y *= halfDims.Y;
            }
            else {
                offset.X = Rand.Range(-halfDims.X, halfDims.X);
                offset.Y = Rand.Range(-halfDims.Y, halfDims.Y);
            }

            particle.Position += offset;
        }
    }
}
