/*
 * Settings shared by all particles from one emitter: display source, blending, sprite effects,
 * motion constants, lifetime and color gradient, with defaults applied by Serialize.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist {

    public class ParticleSettings : ISerialized {

        public IHandle<IDisplay2DResource> Source;
        public BlendMode Blend;
        public SpriteEffects Options;
        public Vector2 ConstantForce;
        public float LinearDamping, AngularDamping;
        public float TotalLifetime;
        public IHandle<GradientResource> Gradient;

        public void Serialize(SerialStream serializer) {
            serializer.Member(nameof(Source), ref Source, GraphicsAssets.DefaultTexture2D);
            serializer.Member(nameof(Blend), ref Blend, BlendMode.Additive);
            serializer.Member(nameof(Options), ref Options, SpriteEffects.None);
            serializer.Member(nameof(ConstantForce), ref ConstantForce, Vector2.Zero);
            // Damping defaults to 1, which leaves velocities unchanged by the animator's
            // per-update multiply. Lifetime defaults to 1, the time after which ParticleSystem
            // removes a particle.
            serializer.Member(nameof(LinearDamping), ref LinearDamping, 1);
            serializer.Member(nameof(AngularDamping), ref AngularDamping, 1);
            serializer.Member(nameof(TotalLifetime), ref TotalLifetime, 1);
            serializer.Member(nameof(Gradient), ref Gradient, GraphicsAssets.DefaultGradient);
        }
    }

}
