/*
 * Gives a pixel a field of force that changes the motion of nearby pixels. Each chunk update walks
 * the chunk's ForceList, and each effect samples PixelsPerFrame random points within MaxDistance.
 * Every found pixel with a PixelMotion gets inward, constant, random and vortex forces added to
 * its velocity. These are scaled by a falloff from MinDistance to MaxDistance, and the velocity is
 * then damped.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Collections.Concurrent;

namespace Mist
{
    [Dependency(typeof(PixelMotion))]
    public class PixelForceEffect : PixelIntrusiveBase<PixelForceEffect>
    {
        [Property]
        public float MaxDistance;
        [Property]
        public float MinDistance;
        [Property]
        public float Random;
        [Property]
        public float Vortex;
        [Property]
        public float Inward;
        [Property]
        public float Damping;
        [Property]
        public Vector2 Constant;

        [Property]
        public int PixelsPerFrame;

        public override String GetInfo(HashSet<Type> handledTypes)
        {
            return "Exerts a force on other pixels";
        }
        public override float GetPerformanceCost()
        {
            return 10;
        }

        public const float PixelUpdateOrder = 12;
        static void PixelUpdate(PixelUpdateInfo info)
        {
            PixelChunk chunk = info.Chunk;
            info.Grid.UpdateList(chunk, chunk.ForceList, info.FrameTime, UpdateForceEffectThread);
        }

        static void UpdateForceEffectThread(object threadContext)
        {
            PixelThreadContext context = (PixelThreadContext)threadContext;
            PixelChunk chunk = context.Chunk;
            PixelGrid grid = context.Grid;
            while (context.HasPixels)
            {
                int index = context.GetNextIndex();
                PixelForceEffect e = chunk.ForceList[index];
                Pixel pixel = e.Pixel;
                IntVec2 position = pixel.Location.WorldPosition;

                // The query samples PixelsPerFrame random points within MaxDistance using the
                // context's generator, and calls back with each found position and pixel under
                // MustFindPixel mode.
                grid.QueryRandomPointsInRadius(position, e.PixelsPerFrame, context.Rand, e.MaxDistance,
                    PixelQueryMode.MustFindPixel, (foundPosition, foundPixel) =>
                    {

                        PixelMotion motion = foundPixel.Get<PixelMotion>();
                        if (motion != null)
                        {
                            Vector2 incrementalForce = Vector2.Zero;
                            // diff points from the found pixel toward the effect's center, so a
                            // positive Inward pulls in and a negative one pushes out; a zero
                            // length means the found pixel sits on the center and is skipped.
                            Vector2 diff = (position - foundPosition).ToVector2();
                            float length = diff.Length();
                            if (length > 0)
                            {
                                diff /= length;
                            }
                            else
                                return;
                            float strengthMod = 1;

                            //MinDistance makes the effect stronger the closer
                            //the found pixel is to the center
                            if (length > e.MinDistance)
                            {
                                // Strength is 1 within MinDistance and falls linearly to 0 at
                                // MaxDistance: with 2 and 10, a pixel 6 away gets 1 - (6 - 2) / 8
                                // = 0.5.
                                strengthMod = (length - e.MinDistance) / (e.MaxDistance - e.MinDistance);
                                strengthMod = 1 - strengthMod;
                            }

                            //Pull inward
                            incrementalForce += e.Inward * diff;

                            //Constant push
                            incrementalForce += e.Constant;

                            //Randomness
                            incrementalForce += context.Rand.Vec2(e.Random);

                            //Vortex rotates image clockwise
                            incrementalForce += e.Vortex * new Vector2(diff.Y, -diff.X);


                            // All four terms, the constant push and randomness included, are
                            // scaled by the same falloff before being added to the velocity.
                            motion.Velocity += incrementalForce * strengthMod;

                            //Apply damping
                            float dampingMod = MathHelper.Lerp(1.0f, e.Damping, strengthMod);
                            // Damping blends from no change at the edge to the full Damping factor
                            // near the center: Damping 0.8 at strength 0.5 multiplies velocity by
                            // 0.9; the default of 1 leaves velocity unchanged.
                            motion.Velocity *= dampingMod;
                        }
                    });

            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("MaxDistance", ref MaxDistance, 10);
            serializer.Member("MinDistance", ref MinDistance, 2);
            serializer.Member("Random", ref Random, 0);
            serializer.Member("Vortex", ref Vortex, 0);
            serializer.Member("Inward", ref Inward, 0);
            serializer.Member("Damping", ref Damping, 1);
            serializer.Member("Constant", ref Constant, Vector2.Zero);

            // Default of 5 samples per effect per frame.
            serializer.Member("PixelsPerFrame", ref PixelsPerFrame, 5);

        }

        protected override List<PixelForceEffect> GetCurrentIntrusiveList()
        {
            return Chunk.ForceList;
        }
    }
}
