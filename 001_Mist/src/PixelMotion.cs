/*
 * Gives pixels velocity and moves them through the grid one cell at a time. On worker threads,
 * each active motion gets gravity, damping and slow-speed decay. It adds velocity times FrameTime
 * to a fractional carry and takes whole steps from that carry, capped per axis. A blocked step
 * exchanges an impulse with the blocking pixel and adds interactions, and the final cell is moved
 * to on the main thread. An interaction handler registered in Initialize lets this pixel swap with
 * a lighter swappable pixel it collides with.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Mist;

namespace Mist
{
    [Interface(typeof(IPixelDirection))]
    public class PixelMotion : PixelSleepableBase<PixelMotion>, IPixelDirection
    {
        [Property] public Vector2 Velocity;
        [Property] public float Dampening;

        [Property] public float Mass;
        [Property] public float CollisionRandomness;

        [Property] public float Restitution;

        [Property] public bool Frozen;
        [Property] public bool FreezeOnSlowMovement;

        [Property] public bool IgnoreGravity;
        [Property] public bool CanBeSwapped;

        /// <summary>
        /// Caps whole-cell steps per axis per update; any excess stays in AccumulatedMovement for
        /// later updates.
        /// </summary>
        const int MaxPixelMovement = 10;

        /// <summary>
        /// Fractional carry of movement between updates: whole cells are taken out on each update
        /// and the remainder is kept.
        /// </summary>
        internal Vector2 AccumulatedMovement;

        private PixelInteractionHandler<PixelInteractionDetails> InteractionHandler;

        /// <summary>
        /// Optional gate checked before the swap test; PixelFluid sets it to its Viscosity roll.
        /// </summary>
        public Func<PixelInteractionDetails, bool> PreInteractionTest;

        public const float PixelUpdateOrder = 1f;

        public override string GetInfo(HashSet<Type> handledTypes)
        {
            return "Movable";
        }

        public override float GetPerformanceCost()
        {
            return 13;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Destroy removes this handler again, so it depends on Initialize having run.
            InteractionHandler = Pixel.Registry.AddInteractionHandler(this.GetDisplacementInteractionThreaded);
        }

        public void InitializeWithDirection(Vector2 vector)
        {
            Velocity = vector;
        }

        public override void Destroy()
        {
            base.Destroy();

            Pixel.Registry.RemoveInteractionHandler(InteractionHandler);

        }

        internal PixelActionFn GetDisplacementInteractionThreaded(PixelInteractionDetails details)
        {
            if (this.PreInteractionTest != null)
            {
                if (!this.PreInteractionTest(details))
                {
                    return null;
                }
            }

            Pixel pixel = this.Pixel;
            PixelGrid grid = this.Grid;
            InteractionFlags flags = InteractionFlags.IsCollision | InteractionFlags.IsSource;
            // Both IsCollision and IsSource must be set; a contact with only one of them yields no
            // action.
            if ((details.Flags & flags) != flags)
            {
                return null;
            }

            PixelMotion other = details.OtherPixel.Get<PixelMotion>();
            if (other == null || !other.CanBeSwapped)
            {
                return null;
            }
            Pixel otherPixel = details.OtherPixel;
            // Only a strictly lighter pixel is displaced: Mass 2 against Mass 1 swaps, and equal
            // masses never do.
            if (other.Mass < this.Mass)
            {
                return () =>
                    {
                        // The action runs later, so it first checks that both pixels are still
                        // alive.
                        if (!ObjectLife.IsAlive(pixel) || !ObjectLife.IsAlive(otherPixel))
                        {
                            return;
                        }
                        grid.SwapPixels(pixel, otherPixel);
                    };
            }
            return null;
        }

        /// <summary>
        /// IPixelDirection reads the current velocity, so its magnitude is the speed.
        /// </summary>
        public Vector2 DirectionWithMagnitude
        {
            get
            {
                return this.Velocity;
            }
        }

        static void PixelUpdate(PixelUpdateInfo info)
        {
            PixelChunk chunk = info.Chunk;
            info.Grid.UpdateList<PixelMotion>(chunk, chunk.MotionActiveList, info.FrameTime, threadData =>
                {
                    PixelThreadContext context = (PixelThreadContext)threadData;
                    PixelChunk pchunk = context.Chunk;
                    PixelGrid grid = context.Grid;
                    while (context.HasPixels)
                    {
                        int index = context.GetNextIndex();
                        PixelMotion motion = pchunk.MotionActiveList[index];
                        Pixel p = motion.Pixel;

                        // A squared speed below 0.3 (a speed under about 0.55) sets Frozen, and
                        // this update never clears it.
                        if (motion.FreezeOnSlowMovement && motion.Velocity.LengthSquared() < 0.3f)
                        {
                            motion.Frozen = true;
                        }

                        if (motion.Frozen)
                        {
                            motion.AccumulatedMovement = Vector2.Zero;
                            motion.Velocity = Vector2.Zero;
                            continue;
                        }

                        if (!motion.IgnoreGravity)
                        {
                            motion.Velocity += grid.PixelGravity * context.FrameTime;
                        }

                        motion.Velocity *= motion.Dampening;

                        // When both components are under 1, an extra 5% decay is applied to
                        // velocity and carry, so slow pixels settle.
                        if (Math.Abs(motion.Velocity.X) < 1.0f && Math.Abs(motion.Velocity.Y) < 1.0f)
                        {
                            motion.Velocity *= 0.95f;
                            motion.AccumulatedMovement *= 0.95f;
                        }

                        motion.AccumulatedMovement += motion.Velocity * context.FrameTime;

                        // Resetting here keeps non-finite values out of the int casts below.
                        if (float.IsNaN(motion.AccumulatedMovement.X) || float.IsNaN(motion.AccumulatedMovement.Y) || float.IsInfinity(motion.AccumulatedMovement.X) || float.IsInfinity(motion.AccumulatedMovement.Y))
                        {
                            motion.AccumulatedMovement = Vector2.Zero;
                            motion.Velocity = Vector2.Zero;
                        }

                        PixelMoveInfo moveInfo = new PixelMoveInfo();
                        // The cast truncates toward zero and the step count is capped: a carry of
                        // (3.7, -12.4) gives steps (3, -10) and leaves (0.7, -2.4).
                        moveInfo.TotalMotionX = Math.Min(Math.Abs((int)motion.AccumulatedMovement.X), MaxPixelMovement) * Math.Sign(motion.AccumulatedMovement.X);
                        moveInfo.TotalMotionY = Math.Min(Math.Abs((int)motion.AccumulatedMovement.Y), MaxPixelMovement) * Math.Sign(motion.AccumulatedMovement.Y);
                        moveInfo.Pixel = p;
                        moveInfo.Motion = motion;
                        moveInfo.WorldPosition = p.Location.WorldPosition;
                        moveInfo.LastPosition = moveInfo.WorldPosition;
                        moveInfo.Context = context;

                        motion.AccumulatedMovement.X -= moveInfo.TotalMotionX;
                        motion.AccumulatedMovement.Y -= moveInfo.TotalMotionY;

                        bool xFirst = true;

                        Pixel pixel = moveInfo.Pixel;

                        if (moveInfo.TotalMotionX != 0 || moveInfo.TotalMotionY != 0)
                        {
                            // Update pixels - we do different moves at different times (X or Y first) to not always bias a specific direction
                            // to preserve momentum better and have a visually appealing movement
                            for (; moveInfo.TotalMotionX != 0 && moveInfo.TotalMotionY != 0; xFirst = !xFirst)
                            {
                                // For steps (3, -10) the order is X, Y, X, Y, X, and then the
                                // loops below take the remaining 8 Y steps.
                                if (xFirst)
                                {
                                    UpdateSinglePixelMovementThreaded(grid, Math.Sign(moveInfo.TotalMotionX), 0, ref moveInfo);
                                }
                                else
                                {
                                    UpdateSinglePixelMovementThreaded(grid, 0, Math.Sign(moveInfo.TotalMotionY), ref moveInfo);
                                }
                            }

                            while (moveInfo.TotalMotionX != 0)
                            {
                                UpdateSinglePixelMovementThreaded(grid, Math.Sign(moveInfo.TotalMotionX), 0, ref moveInfo);
                            }

                            while (moveInfo.TotalMotionY != 0)
                            {
                                UpdateSinglePixelMovementThreaded(grid, 0, Math.Sign(moveInfo.TotalMotionY), ref moveInfo);
                            }

                            var sleepers = motion.AboutToMoveGetNearbySleepers(grid, context.Rand, ref pixel.Location.WorldPosition);

                            // The move is queued whenever any step was requested, even if every
                            // step was blocked. moveInfo is declared in the loop body, so each
                            // action sees its own final positions.
                            context.SafeMainThreadActions.Add(() =>
                                {
                                    motion.AttemptMovePixelOrFallbackMove(moveInfo.WorldPosition, moveInfo.LastPosition, sleepers);
                                });
                        }
                    }
                });
        }

        /// <summary>
        /// Per-update stepping state: the steps left on each axis, the current and previous cells
        /// of the path, and what is needed to add interactions.
        /// </summary>
        struct PixelMoveInfo
        {
            public Pixel Pixel;
            public PixelMotion Motion;
            public int TotalMotionX;
            public int TotalMotionY;
            public IntVec2 LastPosition;
            public IntVec2 WorldPosition;
            public PixelThreadContext Context;
        }

        private static void UpdateSinglePixelMovementThreaded(PixelGrid grid, int motionX, int motionY, ref PixelMoveInfo info)
        {
            // Each call spends one step even when blocked, so blocked motion is used up rather
            // than carried to the next update.
            info.TotalMotionX -= motionX;
            info.TotalMotionY -= motionY;

            IntVec2 newPosition = info.WorldPosition + new IntVec2(motionX, motionY);
            Pixel other = grid.GetPixelAtPosition(newPosition);

            // If there's no pixel in the way... good to go!
            if (other == null)
            {
                // On an empty cell only the planned path advances; the grid is not changed here.
                info.LastPosition = info.WorldPosition;
                info.WorldPosition = newPosition;
                return;
            }

            // Blocked by another pixel - exchange an impulse with it, or bounce off it if it can't move
            Vector2 normal = (new Vector2(motionX, motionY)).NormalizedOrZero();

            // The impulse along the step's unit normal is divided by the sum of inverse masses.
            // With velocities (5, 0) and (0, 0), masses 1 and restitution 0.5, the impulse is
            // -3.75, so the other pixel ends at (3.75, 0) and this one at (1.25, 0).
            PixelMotion otherMotion = other.Get<PixelMotion>();
            float impulse = 0;
            if (otherMotion != null)
            {
                Vector2 relativeVelocity = info.Motion.Velocity - otherMotion.Velocity;
                float restitution = (info.Motion.Restitution + otherMotion.Restitution) / 2f;

                impulse = -(1 + restitution) * Vector2.Dot(relativeVelocity, normal);
                impulse /= (1.0f / info.Motion.Mass + 1.0f / otherMotion.Mass);

                otherMotion.Velocity += (-impulse / otherMotion.Mass) * normal;
                info.Motion.Velocity += (impulse / info.Motion.Mass) * normal;
            }
            else
            {
                // Against a pixel without PixelMotion, only this velocity changes: the normal
                // component is reversed and scaled by Restitution, so (0, -8) stepping to Y-1 with
                // Restitution 0.5 becomes (0, 4).
                Vector2 relativeVelocity = info.Motion.Velocity;
                float restitution = info.Motion.Restitution;

                impulse = -(1 + restitution) * Vector2.Dot(relativeVelocity, normal);
                impulse /= (1.0f / info.Motion.Mass);

                info.Motion.Velocity += (impulse / info.Motion.Mass) * normal;
            }

            // The impulse size is passed as the interaction strength, and its sign is dropped.
            info.Context.AddAnyInteractions(info.Pixel, other, Math.Abs(impulse));
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("Velocity", ref Velocity, Vector2.Zero);
            serializer.Member("Dampening", ref Dampening, 0.99f);
            serializer.Member("Mass", ref Mass, 1f);
            serializer.Member("CollisionRandomness", ref CollisionRandomness, 0.2f);
            serializer.Member("Restitution", ref Restitution, 0.5f);
            serializer.Member("Frozen", ref Frozen, false);
            serializer.Member("FreezeOnSlowMovement", ref FreezeOnSlowMovement, false);
            serializer.Member("IgnoreGravity", ref IgnoreGravity, false);
        }

        protected override void GetIntrusiveLists(out List<PixelMotion> activeList, out List<PixelMotion> sleepingList)
        {
            // Supplies the chunk's motion lists to the sleepable base; PixelUpdate iterates
            // MotionActiveList.
            activeList = Chunk.MotionActiveList;
            sleepingList = Chunk.MotionSleepingList;
        }
    }
}
