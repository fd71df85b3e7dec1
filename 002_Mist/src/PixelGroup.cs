/*
 * Holds a rectangular snapshot of pixel types laid out row by row. It serializes that snapshot and
 * enumerates the non-empty cells with their local and world positions.
 */
using System.Collections;
using System.Collections.Generic;

namespace Mist
{
    /// <summary>
    /// A copy of the pixels in a rectangular region
    /// </summary>
    public class PixelGroup : ISerialized, IEnumerable<PixelGroupPoint>
    {
        public IntVec2 Dimensions;
        public IntVec2 MinPosition;
        /// <summary>
        /// Row-major: index = x + y * Dimensions.X, so with Dimensions (4, 3), cell (1, 2) is index
        /// 9. Null entries are empty cells, and the list needs at least Dimensions.X * Dimensions.Y
        /// entries.
        /// </summary>
        public List<IHandle<CloneableResource<Pixel>>> Pixels;
        static PixelGroup()
        {
            // Registers the list type with Factory under "ElementList" once, when the type is
            // initialised, before any instance can be serialized.
            Factory.AddCollectionType<List<IHandle<CloneableResource<Pixel>>>, IHandle<CloneableResource<Pixel>>>("ElementList");
        }
        public void Serialize(SerialStream serializer)
        {
            serializer.Member("Dimensions", ref Dimensions, IntVec2.Zero);
            // MinPosition is stored under the key "OriginalMinPosition"; missing values default to
            // zero and to an empty list.
            serializer.Member("OriginalMinPosition", ref MinPosition, IntVec2.Zero);
            serializer.Member("Pixels", ref Pixels, new List<IHandle<CloneableResource<Pixel>>>());
        }

        public IEnumerator<PixelGroupPoint> GetEnumerator()
        {
            for (int y = 0; y < Dimensions.Y; ++y)
            {
                for (int x = 0; x < Dimensions.X; ++x)
                {
                    int index = x + y * Dimensions.X;
                    var pixel = Pixels[index];
                    // Empty cells are skipped, so only occupied cells are yielded, in row order.
                    if (pixel != null)
                    {
                        var meta = pixel.Value.Meta.Get<PixelMeta>();
                        var localPosition = new IntVec2(x, y);
                        // Local (1, 2) with MinPosition (10, -5) gives world (11, -3).
                        var worldPosition = localPosition + MinPosition;

                        yield return new PixelGroupPoint
                        {
                            Index = index,
                            LocalPosition = localPosition,
                            WorldPosition = worldPosition,
                            Meta = meta,
                            PixelType = pixel,
                        };
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
