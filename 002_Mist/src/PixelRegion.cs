/*
 * Rectangle of pixel positions, inclusive of both corners, walked row by row from Min to Max. Each
 * yielded sample point carries its position, a running Index and whether it lies on the
 * rectangle's edge. Dimensions is filled in by callers; the enumerator does not read it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mist
{
    public class PixelRegion : IEnumerable<PixelSamplePoint>
    {
        public IntVec2 Min;
        public IntVec2 Max;
        public IntVec2 Dimensions;

        public IEnumerator<PixelSamplePoint> GetEnumerator()
        {
            // A corner still equal to Invalid, such as before a selection is made, yields no
            // points.
            if (Min == IntVec2.Invalid || Max == IntVec2.Invalid)
                yield break;

            PixelSamplePoint point = new PixelSamplePoint();
            for (int y = Min.Y; y <= Max.Y; ++y)
            {
                for (int x = Min.X; x <= Max.X; ++x)
                {
                    point.Position = new IntVec2(x, y);
                    // Any point in the first or last row or column counts as border; a one-pixel
                    // region is entirely border.
                    point.IsBorder = x == Min.X || x == Max.X || y == Min.Y || y == Max.Y;
                    yield return point;
                    // Index grows after each yield in row-major order, so counting from zero it
                    // equals the offset into a width-by-height array; in a 3-wide region the point
                    // one right and two down from Min gets 7.
                    ++point.Index;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
