/*
 * Event payload carrying a loaded pixel chunk and its chunk index.
 */
namespace Mist
{
    public class PixelChunkLoadedEvent : BaseEvent<PixelChunkLoadedEvent>
    {
        public PixelChunk Chunk;
        public IntVec2 ChunkIndex;
    };
}
