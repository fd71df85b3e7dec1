/*
 * Makes pixels flow like a liquid and lets bodies float in it. Worker threads take fluid pixels
 * from the chunk's active list. A pixel with another pixel in the cell below searches sideways in
 * a random direction for up to Spread steps, dropping a row where it can, adds interactions with
 * pixels it runs into, and queues a main-thread move to where the search ended. Object collisions
 * add buoyancy, or count contacts for a Swimmer, and damp the body's velocity.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Mist;

namespace Mist
{
    [Dependency(typeof(PixelMotion))]
    public class PixelFluid : PixelSleepableBase<PixelFluid>, IObjectCollider
    {
        internal ComponentHandle<PixelMotion> Motion;
        [Property] public int Spread;
        [Property] public float Viscosity;
        [Property] public float ObjectBuoyancy;
        [Property] public float ObjectDampening;
        /// <summary>
        /// Counts consecutive updates with a pixel in the cell below, and is reset to 0 once that
        /// cell is empty.
        /// </summary>
        internal int FramesOnTop = 0;

        public const float PixelUpdateOrder = 2f;

        public override string GetInfo(HashSet<Type> handledTypes)
        {
            handledTypes.Add(typeof(PixelMotion));
            return "Fluid / can swim in it";
        }

        public override float GetPerformanceCost()
        {
            return 16;
        }

        public override void Initialize()
        {
            base.Initialize();
            Pixel.GhostCollisionCount++;
            Pixel.ObjectCollisions.Add(this);

            var motion = Motion.Handle;
            // PixelMotion runs this test before its swap check, so Viscosity gates how often this
            // fluid displaces lighter swappable pixels; CanBeSwapped lets heavier movable pixels
            // swap with it.
            motion.PreInteractionTest = this.CanDoDisplacementInteraction;
            motion.CanBeSwapped = true;
        }

        public override void Destroy()
        {
            base.Destroy();
            Pixel.GhostCollisionCount--;
            Pixel.ObjectCollisions.Remove(this);
        }

        public void OnObjectCollision(ObjectPixelCollision e)
        {
            if (e.CollisionType == TileCollision.TemporaryGhost)
            {
                return;
            }

            var baseForce = e.Body.Gravity * e.Body.Up;
            var swimmer = e.Doodad.Get<Swimmer>();
            if (swimmer != null)
            {
                // Never decrement until New Frame - stops cancel out and lag.
                if (swimmer.LastFrameId != e.Update.Frame)
                {
                    swimmer.FluidPixelCount = 0;
                    swimmer.LastFrameId = e.Update.Frame;
                }
                // Each fluid-pixel contact reported for the swimmer in the current frame adds one.
                swimmer.FluidPixelCount++;
            }
            else
            {
                // Non-swimmers get a force against baseForce, scaled by ObjectBuoyancy, at each
                // contact point, so more contacts push harder.
                e.Body.ApplyForce(-baseForce * ObjectBuoyancy, e.WorldPoint);
            }

            // Damping is applied once per contact: 100 contacts at the default 0.9999 multiply
            // velocity by about 0.990.
            e.Body.LinearVelocity *= ObjectDampening;
            e.Body.AngularVelocity *= ObjectDampening;
        }

        private bool CanDoDisplacementInteraction(PixelInteractionDetails details)
        {
            // A false result makes the PixelMotion interaction return null for this contact.
            return details.Rand.Chance(Viscosity);
        }

        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);
            Motion.RefreshSibling(info);
        }

        static void PixelUpdate(PixelUpdateInfo info)
        {
            PixelChunk chunk = info.Chunk;
            info.Grid.UpdateList<PixelFluid>(chunk, chunk.FluidActiveList, info.FrameTime, threadData =>
                {
                    PixelThreadContext context = (PixelThreadContext)threadData;
                    PixelChunk pchunk = context.Chunk;
                    PixelGrid grid = context.Grid;
                    while (context.HasPixels)
                    {
                        int index = context.GetNextIndex();
                        PixelFluid fluid = pchunk.FluidActiveList[index];
                        Pixel pixel = fluid.Pixel;
                        int spread = fluid.Spread;

                        // Spreading only runs with a pixel in the cell at Y-1, the direction the
                        // search drops into; otherwise only FramesOnTop is reset.
                        if (grid.GetPixelAtPosition(pixel.Location.WorldPosition + new IntVec2(0, -1)) != null)
                        {
                            fluid.FramesOnTop++;

                            int dir;

                            Vector2 vel = fluid.Motion.Handle.Velocity;

                            // Easiest way to get some fluid dynamism
                            dir = context.Rand.CoinFlip() ? -1 : 1;

                            // After more than 5 supported updates, vertical velocity is cut to 10%
                            // on each update, so resting fluid stops building up speed along Y.
                            if (fluid.FramesOnTop > 5)
                            {
                                vel.Y *= 0.1f;
                                fluid.Motion.Handle.Velocity = vel;
                            }

                            // Prioritize horizontal motion, then drop vertically where possible
                            bool canSearch = true;
                            IntVec2 searchPos = pixel.Location.WorldPosition;
                            IntVec2 lastPos = searchPos;
                            // Each iteration spends one unit of Spread. The loop ends when Spread
                            // runs out, when both the sideways step and the drop are blocked, or
                            // when a drop reaches a cell with nothing below it.
                            for (; spread > 0 & canSearch; spread--)
                            {
                                IntVec2 horzPos = searchPos + new IntVec2(dir, 0);
                                Pixel candidate = grid.GetPixelAtPosition(horzPos);
                                if (candidate == null)
                                {
                                    canSearch = true;
                                    // lastPos keeps the position before the latest sideways step
                                    // and becomes the fallback target of the queued move.
                                    lastPos = searchPos;
                                    searchPos = horzPos;
                                }
                                else
                                {
                                    canSearch = false;
                                    context.AddAnyInteractions(pixel, candidate, 0f);
                                }

                                // Priority 2 - move vertical when we can - continue to scan or else we'll stop movement
                                IntVec2 vertPos = searchPos + new IntVec2(0, -1);
                                Pixel candidate2 = grid.GetPixelAtPosition(vertPos);
                                if (candidate2 == null)
                                {
                                    searchPos = vertPos;
                                    // After a drop, the search goes on only if the new cell is
                                    // supported; otherwise it stops there.
                                    if (grid.GetPixelAtPosition(searchPos + new IntVec2(0, -1)) != null)
                                    {
                                        canSearch = true;
                                        continue;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    context.AddAnyInteractions(pixel, candidate2, 0f);
                                }
                            }

                            // Example: Spread 5, dir +1, supported empty cells at x+1 and x+2, and
                            // a pixel at x+3. The search stops at x+2, delta is (2, 0), and
                            // velocity gains (1, 0), which is half the displacement with Y zeroed.
                            IntVec2 delta = searchPos - pixel.Location.WorldPosition;
                            if (delta != IntVec2.Zero)
                            {
                                var vel2 = delta * 0.5f;
                                vel2.Y = 0;
                                fluid.Motion.Handle.Velocity += vel2;

                                var sleepers = fluid.AboutToMoveGetNearbySleepers(grid, context.Rand, ref pixel.Location.WorldPosition);
                                
                                // The move runs later on the main thread. searchPos, lastPos and
                                // sleepers are declared inside the loop body, so each queued
                                // action keeps its own values.
                                context.SafeMainThreadActions.Add(() =>
                                    {
                                        fluid.AttemptMovePixelOrFallbackMove(searchPos, lastPos, sleepers);
                                    });
                            }
                        }
                        else
                        {
                            fluid.FramesOnTop = 0;
                        }
                    }
                });
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("Spread", ref Spread, 5);
            serializer.Member("Viscosity", ref Viscosity, 1f);
            serializer.Member("ObjectBuoyancy", ref ObjectBuoyancy, 0.0032f);
            serializer.Member("ObjectDampening", ref ObjectDampening, 0.9999f);
            serializer.Member("FramesOnTop", ref FramesOnTop, 0);
        }

        protected override void GetIntrusiveLists(out List<PixelFluid> activeList, out List<PixelFluid> sleepingList)
        {
            // Supplies the chunk's fluid lists to the sleepable base; PixelUpdate iterates
            // FluidActiveList.
            activeList = Chunk.FluidActiveList;
            sleepingList = Chunk.FluidSleepingList;
        }
    }
}
