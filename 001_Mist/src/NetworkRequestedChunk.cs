/*
 * Tracks one pending chunk request; ChunkData receives the reply's data, or null on failure,
 * before Event is signalled.
 */
using System.CodeDom;

namespace Mist
{
	public class NetworkRequestedChunk
	{
		public string SpaceContentName;
		public string ChunkNameEnding;
		public IntVec2 ChunkIndex;
		public string ChunkData;
		public System.Threading.ManualResetEvent Event = new System.Threading.ManualResetEvent(false);
	}
}
