/*
 * Moves gas pixels on worker threads. Each non-frozen gas on the chunk's active list has gravity
 * subtracted from its PixelMotion velocity and gets a random impulse and a constant impulse. With
 * chance MoveProbability it also tries a random one-cell step. An empty target gets a move queued
 * for the main thread, and an occupied one gets interactions instead.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Mist;

namespace Mist
{
    [Dependency(typeof(PixelMotion))]
    public class PixelGas : PixelSleepableBase<PixelGas>
    {
        internal ComponentHandle<PixelMotion> Motion;

        [Property] public float RandomImpulse;
        [Property] public Vector2 ConstantImpulse;
        [Property] public float MoveProbability;

        public const float PixelUpdateOrder = 3f;

        public override string GetInfo(HashSet<Type> handledTypes)
        {
            handledTypes.Add(typeof(PixelMotion));
            return "Gaseous";
        }

        public override void Initialize()
        {
            base.Initialize();
            // Initialize raises the ghost-collision count and Destroy lowers it, so the two must
            // stay paired.
            Pixel.GhostCollisionCount++;

            // Lets heavier PixelMotion pixels swap places with the gas.
            Motion.Handle.CanBeSwapped = true;
        }

        public override void Destroy()
        {
            base.Destroy();
            Pixel.GhostCollisionCount--;
        }

        public override float GetPerformanceCost()
        {
            return 11;
        }

        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);
            Motion.RefreshSibling(info);
        }

        static void PixelUpdate(PixelUpdateInfo info)
        {
            PixelChunk chunk = info.Chunk;
            info.Grid.UpdateList<PixelGas>(chunk, chunk.GasActiveList, info.FrameTime, threadData =>
                {
                    PixelThreadContext context = (PixelThreadContext)threadData;
                    PixelChunk pchunk = context.Chunk;
                    PixelGrid grid = context.Grid;
                    while (context.HasPixels)
                    {
                        int index = context.GetNextIndex();
                        PixelGas gas = pchunk.GasActiveList[index];
                        Pixel p = gas.Pixel;

                        PixelMotion motion = gas.Motion.Handle;

                        // Frozen gas gets no impulses and no random step.
                        if (motion.Frozen)
                        {
                            continue;
                        }

                        if (!motion.IgnoreGravity)
                        {
                            // Gravity is subtracted here, which is the opposite sign to
                            // PixelMotion's update, so gas is pushed against the direction
                            // PixelMotion pulls.
                            motion.Velocity -= grid.PixelGravity * context.FrameTime;
                        }

                        // Both impulses are scaled by FrameTime, so they act as rates per unit of
                        // frame time rather than fixed kicks.
                        motion.Velocity += context.Rand.Vec2(gas.RandomImpulse) * context.FrameTime;
                        motion.Velocity += gas.ConstantImpulse * context.FrameTime;

                        if (context.Rand.Chance(gas.MoveProbability))
                        {
                            // Each axis takes -1, 0 or 1, which gives nine offsets; (0, 0) means
                            // no step on this update.
                            int x = context.Rand.RangeMaxIncluded(-1, 1),
                                y = context.Rand.RangeMaxIncluded(-1, 1);

                            if (x != 0 || y != 0)
                            {
                                var test = p.Location.WorldPosition + new IntVec2(x, y);
                                var other = grid.GetPixelAtPosition(test);
                                // Only an empty target queues a move; the worker pass never moves
                                // the pixel itself.
                                if (other == null)
                                {
                                    // test is declared inside the loop, so the closure captures
                                    // this iteration's target.
                                    context.SafeMainThreadActions.Add(() =>
                                        {
                                            grid.AttemptMovePixelOrGetCollidingPixel(p, test);
                                        });
                                }
                                else
                                {
                                    // An occupied neighbour gets interactions with zero impulse
                                    // instead of a move.
                                    context.AddAnyInteractions(p, other, 0f);
                                }
                            }
                        }
                    }
                });
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("RandomImpulse", ref RandomImpulse, 20);
            serializer.Member("ConstantImpulse", ref ConstantImpulse, Vector2.Zero);
            serializer.Member("MoveProbability", ref MoveProbability, 0.5f);
        }

        protected override void GetIntrusiveLists(out List<PixelGas> activeList, out List<PixelGas> sleepingList)
        {
            activeList = Chunk.GasActiveList;
            // Supplies the chunk's gas lists to the sleepable base; PixelUpdate iterates
            // GasActiveList.
            sleepingList = Chunk.GasSleepingList;
        }
    }
}
