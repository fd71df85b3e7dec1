/*
 * Makes a pixel wander the grid one cell at a time. Each chunk update walks the chunk's
 * WalkerList. Every FramesPerMove frames a walker queues a one-cell move in its Direction to run
 * on the main thread, passing any pixel it bumps into on as an interaction. Every
 * FramesPerDirectionChange frames it turns by a random step of -1, 0 or +1.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Mist
{
    public class PixelWalker : PixelIntrusiveBase<PixelWalker>
    {

        [Property]
        public int FramesPerMove;
        [Property]
        public int FramesPerDirectionChange;

        public WalkerDirection Direction;

        public override string GetInfo(HashSet<Type> handledTypes)
        {
            return "Walks around";
        }
        public override float GetPerformanceCost()
        {
            return 7;
        }
        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);

        }
        public const float PixelUpdateOrder = 11;
        static void PixelUpdate(PixelUpdateInfo info)
        {
            PixelChunk chunk = info.Chunk;
            info.Grid.UpdateList(chunk, chunk.WalkerList, info.FrameTime, UpdateWalkerThread);
        }

        static void UpdateWalkerThread(object threadContext)
        {
            PixelThreadContext context = (PixelThreadContext)threadContext;
            PixelChunk chunk = context.Chunk;
            PixelGrid grid = context.Grid;
            while (context.HasPixels)
            {
                int index = context.GetNextIndex();
                PixelWalker walker = chunk.WalkerList[index];
                Pixel self = walker.Pixel;
                // Both checks use the context's frame counter rather than a per-walker count, so
                // walkers with equal settings act on the same frames.
                if (context.Frame % walker.FramesPerMove == 0)
                {
                    IntVec2 newPos = self.Location.WorldPosition;
                    switch (walker.Direction)
                    {
                        case WalkerDirection.Up: newPos.Y++; break;
                        case WalkerDirection.Down: newPos.Y--; break;
                        case WalkerDirection.Right: newPos.X++; break;
                        case WalkerDirection.Left: newPos.X--; break;
                    }
                    // The target is computed before any turn below, so a move uses the direction
                    // from before this frame's change.
                    context.CheckedMainThreadActions.Add(() =>
                    {
                        Pixel collidingPixel = grid.AttemptMovePixelOrGetCollidingPixel(self, newPos);
                        context.AddAnyInteractions(self, collidingPixel);
                    });
                }
                if (context.Frame % walker.FramesPerDirectionChange == 0)
                {
                    // Adding 4 keeps the sum non-negative before the modulo: value 0 with a step
                    // of -1 becomes 3.
                    int newDirection = (int)walker.Direction + context.Rand.RangeMaxIncluded(-1, 1) + 4;
                    newDirection %= 4;
                    walker.Direction = (WalkerDirection)newDirection;
                }
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            // Defaults: one step every 10 frames and a possible turn every 60.
            serializer.Member("FramesPerMove", ref FramesPerMove, 10);
            serializer.Member("FramesPerDirectionChange", ref FramesPerDirectionChange, 60);
        }

        protected override List<PixelWalker> GetCurrentIntrusiveList()
        {
            return Chunk.WalkerList;
        }
    }
}
