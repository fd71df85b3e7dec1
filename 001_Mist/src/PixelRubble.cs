/*
 * Makes rubble pixels settle into rounded piles by sliding diagonally downward. Only components in
 * the chunk's active list are processed. UpdateRubbleThread runs on a worker: for each non-frozen
 * rubble resting on something, it picks a random side. It then either queues a move to the
 * diagonal cell as a main-thread action, or records an interaction with the pixel already there.
 * Collisions with objects add random velocity through the sibling PixelMotion.
 */
using System;
using System.Collections.Generic;

namespace Mist
{
    [Dependency(typeof(PixelMotion))]
    public class PixelRubble : PixelSleepableBase<PixelRubble>, IObjectCollider
    {
        internal ComponentHandle<PixelMotion> Motion;

        [Property]
        public float RandomVelocityDueToObjects;

        /// <summary>
        /// Rows to drop in the diagonal step. With the default 1, a pixel at (10,5) tries (9,4) or
        /// (11,4).
        /// </summary>
        internal int VerticalDistanceCheck;

        public const float PixelUpdateOrder = 5.0f;

        public override string GetInfo(HashSet<Type> handledTypes)
        {
            return "Makes rounded piles";
        }

        public override float GetPerformanceCost()
        {
            return 13.0f;
        }

        public override void Initialize()
        {
            base.Initialize();
            Pixel.ObjectCollisions.Add(this);
        }

        public override void Destroy()
        {
            base.Destroy();
            Pixel.ObjectCollisions.Remove(this);
        }

        public void OnObjectCollision(ObjectPixelCollision e)
        {
            // The random kick scales with the colliding body's speed. With the default 0.05 and a
            // speed of 20, the magnitude passed to Vec2 is 1.
            Motion.Handle.Velocity += e.Grid.Rand.Vec2(RandomVelocityDueToObjects * e.Body.LinearVelocity.Length());
        }

        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);
            Motion.RefreshSibling(info);
        }

        static void PixelUpdate(PixelUpdateInfo info)
        {
            var chunk = info.Chunk;

            var activeList = chunk.RubbleActiveList;
            var grid = info.Grid;
            grid.UpdateList(
                chunk,
                activeList,
                info.FrameTime,
                UpdateRubbleThread);
        }

        static void UpdateRubbleThread(object threadContext)
        {
            var trueContext = (PixelThreadContext)threadContext;
            var chunk = trueContext.Chunk;
            var grid = trueContext.Grid;
            while (trueContext.HasPixels)
            {
                var index = trueContext.GetNextIndex();
                var rubble = chunk.RubbleActiveList[index];
                var pixel = rubble.Pixel;
                var motion = rubble.Motion.Handle;

                if (!motion.Frozen)
                {
                    // Check if it has solid ground beneath it
                    var belowPixel = grid.GetPixelAtPosition(pixel.Location.WorldPosition + new IntVec2(0, -1));
                    // Rubble with nothing directly below is left alone by this loop; the diagonal
                    // slide applies only once it rests on something.
                    if (belowPixel != null)
                    {
                        int xDir;
                        if (trueContext.Rand.CoinFlip())
                            xDir = -1;
                        else
                            xDir = 1;
                        var nextPos = pixel.Location.WorldPosition + new IntVec2(xDir, -rubble.VerticalDistanceCheck);

                        // Check if we can just move diagonally down
                        var diagPixel = grid.GetPixelAtPosition(nextPos);
                        if (diagPixel == null)
                        {
                            // The grid is only read on the worker. The move is queued, and
                            // AttemptMovePixelOrGetCollidingPixel checks the target again when the
                            // action runs, since the cell may have filled in the meantime.
                            trueContext.SafeMainThreadActions.Add(delegate
                            {
                                grid.AttemptMovePixelOrGetCollidingPixel(pixel, nextPos);
                            });
                        }
                        else
                        {
                            trueContext.AddAnyInteractions(pixel, diagPixel, 0.0f);
                        }
                    }
                }
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("VerticalDistanceCheck", ref VerticalDistanceCheck, 1);
            serializer.Member("RandomVelocityDueToObjects", ref RandomVelocityDueToObjects, 0.05f);
        }

        protected override void GetIntrusiveLists(out List<PixelRubble> activeList, out List<PixelRubble> sleepingList)
        {
            // Rubble sits in the chunk's active or sleeping list depending on its sleeper, and
            // PixelUpdate walks only the active one.
            activeList = Chunk.RubbleActiveList;
            sleepingList = Chunk.RubbleSleepingList;
        }
    }
}
