/*
 * An AI behavior that works out a pixel-grid point in front of its character on each update and
 * runs a rate-limited sweep over a square of pixel offsets around that point. StartBehavior primes
 * the accumulator. Each update then mirrors WorldOffset by facing, converts the result to a grid
 * position, and turns elapsed time times DestroyRate into whole passes of the sweep.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(CharacterMovement))]
    [Dependency(typeof(Ai))]
    public class AiDestroyer : AiBehavior
    {
        [Property]
        public HashSet<IHandle<CloneableResource<Pixel>>> DestroyTypesExplicit;
        [Property]
        public float DestroyRadius;
        [Property]
        public float DestroyRate;
        [Property]
        public Vector2 WorldOffset;

        /// <summary>
        /// Fractional count of pending passes. Each whole unit is spent by one pass of the nested
        /// loop.
        /// </summary>
        float DestroyAccumulator;

        public override void StartBehavior(BehaviorEvent e)
        {
            base.StartBehavior(e);
            // Starting at 1 guarantees at least one pass on the first update, even when
            // DestroyRate times frame time is tiny.
            DestroyAccumulator = 1.0f;
        }

        public override void UpdateBehavior(BehaviorEvent e)
        {
            base.UpdateBehavior(e);

            // WorldOffset is given for facing right. Its X is negated when facing left, so the
            // point stays on the side the character faces.
            var offset = WorldOffset;
            if (Owner.Get<CharacterMovement>().FacingLeft)
            {
                offset.X = -offset.X;
            }

            var worldPosition = e.OurWorldPosition + offset;
            var pixelPosition = this.Space.Get<PixelGrid>().RealToPixelWorldPosition(worldPosition);

            // Example: with 0.2 left over, DestroyRate 3 and a 0.5 s frame, the sum reaches 1.7.
            // The loop below runs one pass and leaves 0.7.
            DestroyAccumulator += e.Update.ScaledFrameTime * DestroyRate;
            while (DestroyAccumulator >= 1.0f)
            {
                DestroyAccumulator -= 1.0f;

                // Rounding up means a DestroyRadius of 2.5 covers offsets -3 to 3, a 7x7 square.
                int radius = (int)Math.Ceiling(DestroyRadius);
                for (int y = -radius; y <= radius; ++y)
                {
                    for (int x = -radius; x <= radius; ++x)
                    {
                        var position = pixelPosition + new IntVec2(x, y);
                        float distance = (float)Math.Sqrt(x * x + y * y);
                    }
                }
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("DestroyRate", ref DestroyRate, 1.0f);
            serializer.Member("DestroyRadius", ref DestroyRadius, 3.0f);
            serializer.Member("WorldOffset", ref WorldOffset, Vector2.Zero);
        }
    }
}
