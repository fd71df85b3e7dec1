/*
 * Moves every particle of the sibling particle system once per space update, applying damping,
 * constant force and velocity to position and rotation.
 */
using Microsoft.Xna.Framework;

namespace Mist {
    [Dependency(typeof(ParticleSystem))]
    public class ParticleDefaultAnimator : ParticleSystemComponent {

        public override void Initialize() {
            base.Initialize();

            ConnectTo<SpaceUpdateEvent>(Space, Space.Events.Update, OnSpaceUpdate);
        }

        private void OnSpaceUpdate(SpaceUpdateEvent e) {
            var particleSystem = System.Handle;
            var pCount = particleSystem.ParticleCount;
            for (int i = 0; i < pCount; ++i) {
                var particle = particleSystem.GetParticle(i);
                var settings = particle.Settings;

                // Damping multiplies once per update and is not scaled by frame time, and velocity
                // is updated before position. For example, velocity (10, 0), damping 0.5, force
                // (0, -20) and dt 0.1 give velocity (5, -2) and a move of (0.5, -0.2).
                particle.LinearVelocity *= settings.LinearDamping;
                particle.LinearVelocity += settings.ConstantForce * e.ScaledFrameTime;
                particle.Position += particle.LinearVelocity * e.ScaledFrameTime;

                particle.AngularVelocity *= settings.AngularDamping;
                particle.Rotation += particle.AngularVelocity * e.ScaledFrameTime;
            }
        }
    }
}
