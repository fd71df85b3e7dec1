/*
 * Per-pixel-type settings for edge walking, serialized with defaults. Any tag counts as an edge,
 * nothing may be walked into, the search area is 3x3 from -1 to 1, there is one move per frame,
 * the initial direction is 0 and walking is not randomized.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(PixelMeta))]
    public class PixelEdgeWalkerMeta : MetaDataComponent
    {
        [Property]
        public TagExpression EdgeTagCondition;
        [Property]
        public TagExpression AllowWalkingIntoTagCondition;
        [Property]
        public int InitialDirection;
        [Property]
        public IntAabb2 SearchArea;
        [Property]
        public bool RandomizedWalking;
        /// <summary>
        /// Number of frames per move. The default of 1 means a move every frame.
        /// </summary>
        [Property]
        public int FramesPerMove;

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("EdgeTagCondition", ref EdgeTagCondition, TagExpression.Anything);
            serializer.Member("AllowWalkingIntoTagCondition", ref AllowWalkingIntoTagCondition, TagExpression.Nothing);
            serializer.Member("SearchArea", ref SearchArea, new IntAabb2(-1, -1, 1, 1));
            serializer.Member("FramesPerMove", ref FramesPerMove, 1);
            serializer.Member("InitialDirection", ref InitialDirection, 0);
            serializer.Member("RandomizedWalking", ref RandomizedWalking, false);
        }
    }
}
