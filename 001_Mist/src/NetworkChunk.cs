using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace Mist
{
	// Network representation of a chunk
	public struct NetworkChunk
	{
		public string SpaceContentName;
		public string ChunkNameEnding;

		public string FullChunkName;
		public IntVec2 ChunkIndex;

		// A pixel index should not be read/written without it's chunk
		// This saves bandwidth, usually every pixel is in the same chunk
		public IntVec2 ReadWorldPosition(NetIncomingMessage msg)
		{
			// The inner index is row-major within the chunk, so % gives the column and / the row;
			// if Size were 4, index 9 would be column 1, row 2 of the chunk.
			var innerIndex = (int)msg.ReadUInt32(PixelChunk.BitsPerIndex);
			var x = this.ChunkIndex.X * PixelChunk.Size + innerIndex % PixelChunk.Size;
			var y = this.ChunkIndex.Y * PixelChunk.Size + innerIndex / PixelChunk.Size;
			return new IntVec2(x, y);
		}
	}
}
