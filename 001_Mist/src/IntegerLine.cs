/*
 * Lazily yields every integer grid point on the segment between two points, both endpoints
 * included, using an integer error accumulator instead of floating-point slopes. The IntVec2
 * overload unpacks its points and defers to the coordinate overload.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Mist
{
    /// <summary>
    /// Integer line rasterization.
    /// </summary>
    public class IntegerLine
    {
        /// <summary>
        /// Walk any directional line.
        /// </summary>
        /// <param name="p1">Point 1.</param>
        /// <param name="p2">Point 2.</param>
        public static IEnumerable<IntVec2> WalkPoints(IntVec2 p1, IntVec2 p2)
        {
            return WalkPoints(p1.X, p1.Y, p2.X, p2.Y);
        }

        /// <summary>
        /// Walk any directional line.
        /// </summary>
        /// <param name="x1">Point 1 x-coordinate.</param>
        /// <param name="y1">Point 1 y-coordinate.</param>
        /// <param name="x2">Point 2 x-coordinate.</param>
        /// <param name="y2">Point 2 y-coordinate.</param>
        public static IEnumerable<IntVec2> WalkPoints(int x1, int y1, int x2, int y2)
        {   int
                dx = x2 - x1,
                dy = y2 - y1;

            int
                ix1 = Math.Sign(dx),
                iy1 = Math.Sign(dy),
                adx = Math.Abs(dx),
                ady = Math.Abs(dy),
                max, min;

            int ix2, iy2;

            // The longer axis drives the walk, so each step moves one unit along it, and the
            // accumulator decides when the shorter axis moves too. Equal lengths take the else
            // branch, where numerator stays at or above max after each add, so every step is
            // diagonal.
            if (adx > ady)
            {
                max = adx;
                min = ady;
                ix2 = ix1;
                iy2 = 0;
            }
            else
            {
                max = ady;
                min = adx;
                ix2 = 0;
                iy2 = iy1;
            }

            // Starting at half of max centres the rounding. Trace (0,0) to (4,2): max 4, min 2,
            // numerator 2, which yields (0,0), (1,1), (2,1), (3,2), (4,2).
            int numerator = max / 2;

            // Runs max + 1 times, so a zero-length segment still yields its one point.
            for (int i = 0; i <= max; ++i)
            {
                yield return new IntVec2(x1, y1);

                numerator += min;

                if (numerator >= max)
                {
                    numerator -= max;
                    x1 += ix1;
                    y1 += iy1;
                }
                else
                {
                    x1 += ix2;
                    y1 += iy2;
                }
            }
        }
    }
}
