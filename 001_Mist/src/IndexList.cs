/*
 * Holds the integers 0 to count-1 and hands each out once in random order: PopRandomIndex picks a
 * slot in [0, Count) with the supplied FastRandom, returns its value and removes that slot with
 * SwapErase.
 */
using System.Collections.Generic;

namespace Mist
{
    public class IndexList : List<int>
    {
        FastRandom Rand;
        public IndexList(FastRandom rand)
        {
            Rand = rand;
        }

        public IndexList(FastRandom rand, int count) : this(rand)
        {
            Fill(count);
        }

        public void Fill(int count)
        {
            Capacity = count;
            for (int i = 0; i < count; i++)
            {
                Add(i);
            }
        }

        public int PopRandomIndex()
        {
            int count = Count;
            int i = Rand.RangeMaxExcluded(0, count);
            int value = this[i];
            this.SwapErase(i);
            return value;
        }
    }
}
