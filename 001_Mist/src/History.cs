/*
 * A ring buffer of recent double samples with an average. Add writes at Samples modulo the length
 * and overwrites the oldest slot once the buffer is full. ComputeAverage divides by the smaller of
 * Samples and the length: with 60 slots after 75 adds, it averages all 60. Clear swaps in a
 * 120-slot buffer.
 */
namespace Mist
{
    public class History
    {
        public double[] Values;
        public int Samples = 0;

        public History(int totalSamples = 60)
        {
            Values = new double[totalSamples];
        }

        public void Add(double value)
        {
            Values[Samples % Values.Length] = value;

            ++Samples;
        }

        public void Clear()
        {
            Values = new double[120];
            Samples = 0;
        }

        public double ComputeAverage()
        {
            int samples = Samples;

            if (samples > Values.Length)
            {
                samples = Values.Length;
            }

            if(samples == 0)
            {
                return 0;
            }

            double total = 0;

            for (int i = 0; i < samples; ++i)
            {
                total += Values[i];
            }

            return total / samples;
        }
    }
}
