/*
 * Deterministic value noise for integer and real 2D coordinates. Noise2D hashes a cell to a
 * pseudo-random value. SmoothedNoise2D blends that value with its eight neighbours.
 * InterpolatedNoise cosine-interpolates the four smoothed corners around a real point.
 * PerlinNoise2D sums several such samples at doubling frequency and shrinking amplitude. The same
 * inputs always give the same output, since no state is kept.
 */
using System;

namespace Mist
{
    public class Noise
    {
        public static double Noise2D(int x, int y)
        {
            const int RAND1 = 57;
            const int RAND2 = 13;
            const int RAND3A = 15731;
            const int RAND3B = 789221;
            const int RAND3C = 1376312589;
            const int MASK = 0x7fffffff;
            const double MASK_AS_DOUBLE = 1.073741824e9;

            // The int arithmetic relies on unchecked overflow wrapping to mix bits. Masking keeps
            // 0 to 2^31 - 1, and dividing by 2^30 then subtracting from 1 maps that to about -1 up
            // to 1.
            int n = x + y * RAND1;
            n = (n << RAND2) ^ n;
            return 1.0 - ((n * (n * n * RAND3A + RAND3B) + RAND3C) & MASK) / MASK_AS_DOUBLE;
        }

        public static double SmoothedNoise2D(int x, int y)
        {
            // The weights total 4/16 + 4/8 + 1/4 = 1, so the result stays within Noise2D's range.
            double corners = (Noise2D(x - 1, y - 1) + Noise2D(x + 1, y - 1) + Noise2D(x - 1, y + 1) + Noise2D(x + 1, y + 1)) / 16.0;
            double sides = (Noise2D(x - 1, y) + Noise2D(x + 1, y) + Noise2D(x, y - 1) + Noise2D(x, y + 1)) / 8.0;
            double center = Noise2D(x, y) / 4.0;
            return corners + sides + center;
        }

        public static double CosineInterpolate(double a, double b, double x)
        {
            double ft = x * Math.PI;
            // f rises from 0 at x = 0 to 1 at x = 1 along a cosine curve. At x = 0.5, f is 0.5 and
            // the result is the plain average of a and b.
            double f = ((1.0 - Math.Cos(ft)) / 2.0);
            return a * (1.0 - f) + b * f;
        }

        public static double InterpolatedNoise(double x, double y)
        {
            // Casting truncates toward zero, so negative inputs are stepped down by one to reach
            // the cell below. For example, -0.3 gives cell -1 with a fraction of 0.7.
            int ix = (int)x;
            if (x < 0)
                ix -= 1;

            int iy = (int)y;
            if (y < 0)
                iy -= 1;

            double fractionalX = x - ix;
            double fractionalY = y - iy;

            double v1 = SmoothedNoise2D(ix, iy);
            double v2 = SmoothedNoise2D(ix + 1, iy);
            double v3 = SmoothedNoise2D(ix, iy + 1);
            double v4 = SmoothedNoise2D(ix + 1, iy + 1);
            double i1 = CosineInterpolate(v1, v2, fractionalX);
            double i2 = CosineInterpolate(v3, v4, fractionalX);
            return CosineInterpolate(i1, i2, fractionalY);
        }

        /// <summary>
        /// Octave i samples at frequency 2^i with amplitude persistence^i. With 0.5 and 10 octaves
        /// the amplitudes sum to just under 2, so the total can lie outside -1..1.
        /// </summary>
        public static double PerlinNoise2D(double x, double y, int octaves = 10, double persistence = 0.5)
        {
            double total = 0;
            for (int i = 0; i < octaves; ++i)
            {
                var frequency = Math.Pow(2, i);
                var amplitude = Math.Pow(persistence, i);

                total += InterpolatedNoise(x * frequency, y * frequency) * amplitude;
            }
            return total;
        }

        public static double PerlinNoise2D0To1(double x, double y, int octaves = 10, double persistence = 0.5)
        {
            // Shifts and halves the sum, so a total of -1 maps to 0, 0 maps to 0.5, and 1 maps to
            // 1.
            return (PerlinNoise2D(x, y, octaves, persistence) + 1.0) * 0.5;
        }
    }
}
