/*
 * Moves pixels along the edges of matching pixels. Each chunk keeps an intrusive EdgeWalkerList,
 * and the registry calls PixelUpdate at order 13 to run UpdateThread over it. A move is accepted
 * when the target cell is free or allowed and some pixel matching EdgeTagCondition lies in
 * SearchArea around the target. Accepted moves are queued for the main thread. A failed attempt
 * turns the walker instead. Each walker keeps its own heading, turning sign, failure count and
 * last random offset between frames.
 */
using System;
using System.Collections.Generic;

namespace Mist
{
    /// <summary>
    /// PixelEdgeWalker tries to move in the direction it's
    /// facing at all times, and if it can't, will turn at an
    /// angle until it finds an open direction.
    /// Good for making the pixel walk around on the edges of itself.
    /// </summary>
    [Dependency(typeof(PixelEdgeWalkerMeta))]
    public class PixelEdgeWalker : PixelIntrusiveBase<PixelEdgeWalker>
    {
        #region Indexing/Cloning/Serialization
        /// <summary>
        /// Eight neighbour offsets in rotational order, 45° apart. Stepping the index by +1 or -1
        /// turns the heading by one step.
        /// </summary>
        public static IntVec2[] Directions = new IntVec2[] {
            new IntVec2(-1,  0), // left
            new IntVec2(-1,  1), // Top left
            new IntVec2( 0,  1), 
            new IntVec2( 1,  1), 
            new IntVec2( 1,  0),
            new IntVec2( 1, -1),
            new IntVec2( 0, -1),
            new IntVec2(-1, -1)
        };

        /// <summary>
        /// `new` hides the base constant. PixelRegistry reads this field by reflection to sort this
        /// type's update among the others.
        /// </summary>
        public new const float PixelUpdateOrder = 13.0f;


        /// <summary>
        /// Static and found by name through reflection in PixelRegistry. It hands the chunk's
        /// walker list to the grid, which runs UpdateThread on it.
        /// </summary>
        static void PixelUpdate(PixelUpdateInfo info)
        {
            var chunk = info.Chunk;
            info.Grid.UpdateList(chunk, chunk.EdgeWalkerList, info.FrameTime, UpdateThread);
        }

        #endregion

        #region Fields and Properties

        /// <summary>
        /// -1 is not a valid index. Initialize replaces it with the meta's InitialDirection, and it
        /// must be in 0..7 before a non-random walk indexes Directions.
        /// </summary>
        public int Direction = -1;
        /// <summary>
        /// Either +1 or -1. It is the step applied to Direction after a failed move.
        /// </summary>
        public int DirectionAdder = 1;
        public int FailsInARow;
       
        /// <summary>
        /// The last successful random offset. While moves keep succeeding it is replayed, so a
        /// random walker keeps its heading. After a failure it stays zero, so a fresh offset is
        /// drawn.
        /// </summary>
        public int LastXMove;
        public int LastYMove;

        #endregion

        #region UpdateThread
        static void UpdateThread(object threadContext)
        {
            var context = (PixelThreadContext)threadContext;
            var chunk = context.Chunk;
            var grid = context.Grid;

            
            while (context.HasPixels)
            {
               
                var walker = chunk.EdgeWalkerList[context.GetNextIndex()];
                
                var pixel = walker.Pixel;
                // Meta and walker are paired by matching index within the pixel's meta.
                var meta = pixel.PixelMeta.GetSameIndex<PixelEdgeWalkerMeta>(walker);
                IntAabb2 range = meta.SearchArea;

                // Moves are only attempted on frames that are multiples of FramesPerMove. With 3,
                // that is frames 0, 3, 6 and so on.
                if (context.Frame % meta.FramesPerMove == 0)
                {
                

                    IntVec2 startPos = pixel.Location.WorldPosition;
                    
                    IntVec2 newPos = startPos;
                    int randomMoveX = 0;
                    int randomMoveY = 0;

                    if (meta.RandomizedWalking)
                    {
                        
                        // A fresh offset is drawn anywhere in SearchArea and may be (0, 0).
                        // Otherwise the stored offset is used and cleared. It is stored again only
                        // if this move succeeds.
                        if(walker.LastXMove == 0 && walker.LastYMove == 0)
                        {
                            randomMoveX = context.Rand.RangeMaxIncluded(range.Min.X, range.Max.X);
                            randomMoveY = context.Rand.RangeMaxIncluded(range.Min.Y, range.Max.Y);
                        }
                        else
                        {
                            randomMoveX = walker.LastXMove;
                            randomMoveY = walker.LastYMove;

                            walker.LastXMove = 0;
                            walker.LastYMove = 0;

                        }
                        newPos.X += randomMoveX;
                        newPos.Y += randomMoveY;
                    }
                    else
                    {
                        newPos = newPos + Directions[walker.Direction];
                    }
                    
                    bool foundEdge = false;
                    Pixel targetPixel = grid.GetPixelAtPosition(newPos);

                    // foundEdge means an edge pixel is next to the target, which is the
                    // condition for a move. With no neighbour matching EdgeTagCondition the walker
                    // would leave the edge, so that counts as a failure.
                    if (targetPixel == null || meta.AllowWalkingIntoTagCondition.Evaluate(targetPixel))
                    {

                        // SearchArea serves as both the random offset box and the box searched
                        // around the target. Both the target cell and the walker's current cell
                        // are skipped, so the walker cannot count itself as the edge.
                        for (int x = range.Min.X; x <= range.Max.X; x++)
                        {
                            for (int y = range.Min.Y; y <= range.Max.Y; y++)
                            {
                                if (x == 0 && y == 0) continue; // Don't search yourself
                                IntVec2 target = newPos + new IntVec2(x, y);
                                if (target == startPos) continue; // it's the same as current position, don't search it
                                Pixel foundPixel = grid.GetPixelAtPosition(target);

                                if (foundPixel != null && meta.EdgeTagCondition.Evaluate(foundPixel))
                                {
                                    foundEdge = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (foundEdge)
                    {
                        walker.FailsInARow = 0;
                        if (meta.RandomizedWalking)
                        {
                            walker.LastXMove = randomMoveX;
                            walker.LastYMove = randomMoveY;
                        }
                        //main thread has to do the move because moving could collide with another pixel
                        context.CheckedMainThreadActions.Add(() =>
                        {
                            Pixel collidingPixel =
                                grid.AttemptMovePixelOrGetCollidingPixel(pixel, newPos);
                            context.AddAnyInteractions(pixel, collidingPixel);
                        });
                    }
                    else
                    {
                        // FailsInARow is not reset here, so the turning sign flips only on exactly
                        // the second failure in a row. Example: Direction 2, adder +1, then
                        // failures give 3, then 2 (sign flipped), then 1.
                        walker.FailsInARow += 1;
                        if(walker.FailsInARow == 2)
                        {
                            walker.DirectionAdder = -walker.DirectionAdder;
                        }
                        // Adding Directions.Length keeps the value non-negative. With 0 and adder
                        // -1: (0 - 1 + 8) % 8 = 7. Random walkers also rotate here, but they do
                        // not read Direction.
                        walker.Direction = (walker.Direction + walker.DirectionAdder + Directions.Length) % (Directions.Length);
                    }
                }
            }
           
            
        }
        #endregion

        #region Methods

        public override string GetInfo(HashSet<Type> handledTypes)
        {
            return "Walks around the edges";
        }

        public override float GetPerformanceCost()
        {
            return 7f;
        }


        public override void Initialize()
        {
            base.Initialize();
            this.Direction = Pixel.PixelMeta.GetSameIndex<PixelEdgeWalkerMeta>(this).InitialDirection;
            
        }


        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);
            
        }


        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            
        }


        /// <summary>
        /// Tells the intrusive base which per-chunk list this component belongs to.
        /// </summary>
        protected override List<PixelEdgeWalker> GetCurrentIntrusiveList()
        {
            return Chunk.EdgeWalkerList;
        }
        #endregion
    }
}
