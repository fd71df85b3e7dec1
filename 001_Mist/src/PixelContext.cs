/*
 * Creation context bound to one grid and chunk. ThreadedCreatePixel builds a pixel type's instance
 * with this context and places it in the chunk at a world position.
 */
using System;

namespace Mist
{
    public class PixelContext : CloneableResourceContext<Pixel>
    {
        public PixelGrid Grid;
        public PixelChunk Chunk;

        public void ThreadedCreatePixel(IHandle<CloneableResource<Pixel>> pixelType, IntVec2 worldPosition)
        {
            var createdPixel = pixelType.Value.CreateInstance(this);
            Chunk.InitializePixelInChunkThreaded(createdPixel, worldPosition);
        }

        public void ThreadedDestroyPixel(Pixel pixel)
        {
            // Destruction only accepts pixels whose location is this context's chunk; any other
            // pixel throws.
            if (pixel.Location.Chunk != Chunk)
                throw new Exception("The pixel was not within the current chunk");

            pixel.InternalDestroy();
        }
    }
}
