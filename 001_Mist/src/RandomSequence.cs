using System;
using System.Collections.Generic;
using System.Linq;

namespace Mist
{
  public class RandomSequence
  {
    /*
     * Invertible hash functions GetXX(x)
     * Where the result appears random, but each x produces a unique number between 0 and max
     * x % max does NOT give the same distance of repeats.
     * Instead, store a table of primes (p % 4 == 3), looking up the largest one not above max
     * for randomizing order/manual access without state, use when you know you need a fast randomizer
     */
    public const ushort MaxIndex = 65535;
    /// <summary>
    /// Entry i holds the largest prime p with p % 4 == 3 and p &lt;= i, or 0 below 3. For example
    /// [10] = 7 and [20] = 19.
    /// </summary>
    public static ushort[] LowerPrimeNumbers;

    static RandomSequence()
    {
      //Build lookup table
      var primes = new ushort[MaxIndex];
      for (ushort i = 0; i < MaxIndex; ++i)
        if (i % 4 == 3 && IsPrime(i))
          primes[i] = i;

      // Carries the last prime found upward, so each gap between primes is filled with it.
      ushort lastPrime = 0;

      //Walk down it
      for (int i = 0; i < MaxIndex; ++i)
      {
        var x = primes[i];
        if (x != 0)
          lastPrime = x;
        primes[i] = lastPrime;
      }

      LowerPrimeNumbers = primes;
    }

    private static bool IsPrime(int n)
    {
      if (n < 2)
        return false;
      if (n % 2 == 0)
        return n == 2;

      var root = (int)Math.Sqrt(n);
      for (var i = 3; i <= root; i += 2)
        if (n % i == 0)
          return false;
      return true;
    }

    public static ushort Get3X(ushort x, ushort max, ushort seed)
    {
      if (max == 0) return 0; //Must handle div 0

      var h1X = Get1X(x, max);
      return Get1X((ushort)((Get1X((ushort)((h1X + seed) % max), max) + 0x5bf03635) % max), max);
    }

    public static ushort Get2X(ushort x, ushort max, ushort seed)
    {
      if (max == 0) return 0; //Must handle div 0
      
      // Adding the seed mod max between two passes keeps this a permutation of 0..max-1, while the
      // seed changes the order.
      return Get1X((ushort)((Get1X(x, max) + seed) % max), max);
    }

    /// <summary>
    /// For a prime p with p % 4 == 3, x*x mod p (for x &lt;= p/2) or p minus it (above p/2)
    /// permutes 0..p-1. x from p up to max-1 is returned unchanged, so 0..max-1 is still permuted.
    /// With max 10 (p = 7), 0..9 map to 0,1,4,2,5,3,6,7,8,9.
    /// </summary>
    public static ushort Get1X(ushort x, ushort max)
    {
      //Have to handle <3 somehow, just sadly return raw x
      if (max < 3)
        return x;

      var prime = LowerPrimeNumbers[max];
      if (x >= prime)
        return x;

      // Cast to ulong first, since x * x can reach 65534 squared, which is past int range.
      var square = (ushort)((ulong)x * x % prime);

      if (x > prime / 2)
        return (ushort)(prime - square);
      return square;
    }
  }

  public struct RandomizedArray<T> : IEnumerator<T>, IEnumerable<T>
  {
    T[] Values;
    ushort Index;
    ushort Seed;

    public RandomizedArray(T[] values)
    {
      // Starts at MaxIndex so the first MoveNext wraps the ushort to 0.
      Index = RandomSequence.MaxIndex;
      Values = values;
      // Only the low 16 bits of the draw are kept. The seed is fixed per instance, so every walk
      // over one instance repeats the same order.
      Seed = (ushort)new FastRandom().NextInt32();
    }

    public T Current
    {
      get
      {
        var index = RandomSequence.Get2X(Index, (ushort)Values.Length, Seed);
        return Values[index];
      }
    }

    public void Dispose()
    {
      Values = null;
    }

    object System.Collections.IEnumerator.Current
    {
      get {
        return Current;
      }
    }

    public bool MoveNext()
    {
      ++Index;
      return Index < Values.Length;
    }

    public void Reset()
    {
      Index = RandomSequence.MaxIndex;
    }

    /// <summary>
    /// Returns a boxed copy of this struct, so each foreach runs on its own copy and the original's
    /// position is left unchanged.
    /// </summary>
    public System.Collections.Generic.IEnumerator<T> GetEnumerator()
    {
      return this;
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
  
  public struct RandomizedList<T> : IEnumerator<T>, IEnumerable<T>
  {
    List<T> Values;
    ushort Index;
    ushort Seed;

    public RandomizedList(List<T> values)
    {
      Index = RandomSequence.MaxIndex;
      Values = values;
      Seed = (ushort)new FastRandom().NextInt32();
    }

    public T Current
    {
      get
      {
        // The count is read on every access, so changing the list during a walk changes the
        // mapping.
        var index = RandomSequence.Get2X(Index, (ushort)Values.Count, Seed);
        return Values[index];
      }
    }

    public void Dispose()
    {
      Values = null;
    }

    object System.Collections.IEnumerator.Current
    {
      get
      {
        return Current;
      }
    }

    public bool MoveNext()
    {
      ++Index;
      return Index < Values.Count;
    }

    public void Reset()
    {
      Index = RandomSequence.MaxIndex;
    }

    public System.Collections.Generic.IEnumerator<T> GetEnumerator()
    {
      return this;
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
