/*
 * A pixel behavior that pushes objects touching its pixel. It stays in the pixel's
 * object-collision list for its lifetime. On each collision it applies the configured constant,
 * surface-normal and velocity-based forces to the colliding body, then scales the body's
 * velocities by the damping factors. It can also force a character's foot mode, and it triggers
 * the pixel's sound event.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    public class PixelObjectForce : PixelComponent, IObjectCollider
    {
        [Property]
        public bool IgnoreSameTeam;
        [Property]
        public float VelocityForce;
        [Property]
        public float VelocityAcceleration;
        [Property]
        public Vector2 ConstantForce;
        [Property]
        public Vector2 ConstantAcceleration;
        [Property]
        public float SurfaceNormalForce;
        [Property]
        public float SurfaceNormalAcceleration;
        [Property]
        public float LinearDamping;
        [Property]
        public float AngularDamping;
        [Property]
        public string ApplyOnceTag;
        [Property]
        public FootMode ForceCharacterFootMode;
        [Property]
        [Nullable]
        public IHandle<PixelSoundEventResource> Sound;

        /// <summary>
        /// Judged by LinearDamping alone; with the default of 1 it reports pushing, whatever forces
        /// are set.
        /// </summary>
        public override string GetInfo(System.Collections.Generic.HashSet<System.Type> handledTypes)
        {
            if (LinearDamping < 1)
            {
                return "Slows down objects";
            }
            if (LinearDamping > 1)
            {
                return "Speeds up objects";
            }
            return "Pushes objects";
        }

        public override void Initialize()
        {
            base.Initialize();

            // Added here and removed in Destroy, so the pixel reports collisions to this component
            // only while it exists.
            Pixel.ObjectCollisions.Add(this);
        }

        public override void Destroy()
        {
            base.Destroy();

            Pixel.ObjectCollisions.Remove(this);
        }

        public override float GetPerformanceCost()
        {
            return 1.2f;
        }

        public void OnObjectCollision(ObjectPixelCollision e)
        {
            // The team comes from Health.GetTeam on the colliding doodad.
            if (IgnoreSameTeam && (Pixel.Team == Health.GetTeam(e.Doodad)))
            {
                return;
            }
            // The tag is kept per frame and per object, so an object is affected at most once per
            // frame by any number of pixels sharing that tag.
            if (!string.IsNullOrEmpty(ApplyOnceTag))
            {
                var engine = Engine;
                if (engine.IsPerFrameObjectTagPresent(e.Doodad, ApplyOnceTag))
                {
                    return;
                }
                engine.AddPerFrameObjectTag(e.Doodad, ApplyOnceTag);
            }
            if (ConstantForce != Vector2.Zero)
            {
                e.Body.ApplyForce(ConstantForce, e.WorldPoint);
            }
            if (ConstantAcceleration != Vector2.Zero)
            {
                e.Body.ApplyForce(ConstantAcceleration * e.Body.Mass, e.WorldPoint);
            }
            if (SurfaceNormalForce != 0 || SurfaceNormalAcceleration != 0)
            {
                // If this pixel's surface normal is zero, both normal-based forces are skipped.
                var normal = Pixel.ComputeSurfaceNormal(true);
                if (normal != Vector2.Zero)
                {
                    if (SurfaceNormalForce != 0)
                    {
                        // The surface normal force is not multiplied by mass, unlike
                        // SurfaceNormalAcceleration.
                        e.Body.ApplyForce(normal * SurfaceNormalForce, e.WorldPoint);
                    }
                    if (SurfaceNormalAcceleration != 0)
                    {
                        e.Body.ApplyForce(normal * SurfaceNormalAcceleration * e.Body.Mass, e.WorldPoint);
                    }
                }
            }
            if (VelocityForce != 0 || VelocityAcceleration != 0)
            {
                // Velocity comes from the PixelMotion on the pixel's own owner; without one,
                // velocity forces are skipped. Example: a velocity of (10, 0) with the default
                // VelocityForce of 0.01 applies a force of (0.1, 0).
                var motion = Owner.Get<PixelMotion>();
                if (motion != null)
                {
                    if (VelocityForce != 0)
                    {
                        e.Body.ApplyForce(motion.Velocity * VelocityForce, e.WorldPoint);
                    }
                    if (VelocityAcceleration != 0)
                    {
                        e.Body.ApplyForce(motion.Velocity * VelocityAcceleration * e.Body.Mass, e.WorldPoint);
                    }
                }
            }
            // Multiplied on every call, so without ApplyOnceTag an object hit three times in one
            // frame with damping 0.9 goes from speed 10 to about 7.29. The default of 1 leaves
            // velocities unchanged.
            e.Body.LinearVelocity *= LinearDamping;
            e.Body.AngularVelocity *= AngularDamping;
            // NotSet leaves the character's foot state alone.
            if (ForceCharacterFootMode != FootMode.NotSet)
            {
                CharacterMovement movement = e.Doodad.Get<CharacterMovement>();
                if (movement != null)
                {
                    movement.FootStatus = ForceCharacterFootMode;
                }
            }

            // Reached on every collision that passes the team and tag checks, even when no force
            // was applied; Sound may be null.
            Pixel.SoundEventOccurred(Sound);
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            // VelocityForce is the only force setting with a nonzero default (0.01), and both
            // dampings default to 1.
            serializer.Member("VelocityForce", ref VelocityForce, 0.01f);
            serializer.Member("VelocityAcceleration", ref VelocityAcceleration, 0f);
            serializer.Member("ConstantForce", ref ConstantForce, Vector2.Zero);
            serializer.Member("ConstantAcceleration", ref ConstantAcceleration, Vector2.Zero);
            serializer.Member("SurfaceNormalForce", ref SurfaceNormalForce, 0f);
            serializer.Member("SurfaceNormalAcceleration", ref SurfaceNormalAcceleration, 0f);
            serializer.Member("LinearDamping", ref LinearDamping, 1f);
            serializer.Member("AngularDamping", ref AngularDamping, 1f);
            serializer.Member("IgnoreSameTeam", ref IgnoreSameTeam, false);
            serializer.Member("ApplyOnceTag", ref ApplyOnceTag, null);
            serializer.Member("ForceCharacterFootMode", ref ForceCharacterFootMode, FootMode.NotSet);
            serializer.Member("Sound", ref Sound, null);
        }
    }
}
