/*
 * Mutable per-particle state: motion, size, tint, display animation state, shared settings and its
 * slot in a render batch.
 */
using Microsoft.Xna.Framework;

namespace Mist {

    public class Particle {

        public Vector2 Position, LinearVelocity;
        public float Rotation, AngularVelocity, Size;
        public Color Tint;

        public Display2DState DisplayState;

        public ParticleSettings Settings;

        internal int RenderBatchIndex;
    }
}
