using System;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Mist
{
  /// <summary>
  /// Seeded fast generator: a Weyl sequence whose steps are scrambled by a 32-bit finalizer, so
  /// nearby seeds still give unrelated values. Not thread safe; each thread keeps its own.
  /// </summary>
  public class FastRandom
  {
    internal const uint Step = 0x9E3779B9;
    static int Instances;
    uint State;

    /// <summary>
    /// Seeds from the clock and an instance counter, so two made in the same tick differ.
    /// </summary>
    public FastRandom() : this(Environment.TickCount ^ Interlocked.Increment(ref Instances) * 7919) { }

    public FastRandom(int seed)
    {
      State = (uint)seed;
    }

    public int Seed
    {
      get { return (int)State; }
      set { State = (uint)value; }
    }

    internal static uint Mix(uint x)
    {
      x ^= x >> 16;
      x *= 0x85EBCA6B;
      x ^= x >> 13;
      x *= 0xC2B2AE35;
      return x ^ (x >> 16);
    }

    /// <summary>
    /// The top 24 bits of x as a float in [0, 1).
    /// </summary>
    internal static float ToSingle(uint x)
    {
      return (x >> 8) * (1.0f / 16777216.0f);
    }

    /// <summary>
    /// The next 32 scrambled bits of the sequence; every draw below takes one.
    /// </summary>
    uint NextBits()
    {
      return Mix(State += Step);
    }

    public int NextInt32()
    {
      return (int)(NextBits() >> 1);
    }

    public float NextSingle()
    {
      return ToSingle(NextBits());
    }

    public bool Chance(float probability)
    {
      return NextSingle() < probability;
    }

    public bool CoinFlip()
    {
      return (int)NextBits() < 0;
    }

    public int RangeMaxExcluded(int min, int max)
    {
      return min + (int)(((ulong)NextBits() * (uint)(max - min)) >> 32);
    }

    public int RangeMaxIncluded(int min, int max)
    {
      return RangeMaxExcluded(min, max + 1);
    }

    public float Range(float min, float max)
    {
      return min + (max - min) * NextSingle();
    }

    /// <summary>
    /// value plus or minus up to variance.
    /// </summary>
    public float Variance(float value, float variance)
    {
      return value + Range(-variance, variance);
    }

    public Vector2 Variance(Vector2 value, Vector2 variance)
    {
      return new Vector2(Variance(value.X, variance.X), Variance(value.Y, variance.Y));
    }

    public Vector2 UnitVec2()
    {
      var angle = Range(0, MathHelper.TwoPi);
      return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
    }

    /// <summary>
    /// A vector in a random direction whose length is from 0 to maxRadius.
    /// </summary>
    public Vector2 Vec2(float maxRadius)
    {
      return Vec2(0, maxRadius);
    }

    public Vector2 Vec2(float minRadius, float maxRadius)
    {
      return UnitVec2() * Range(minRadius, maxRadius);
    }

    /// <summary>
    /// Vec2(minRadius, maxRadius) rounded to the nearest integer offset.
    /// </summary>
    public IntVec2 IntVec2(float minRadius, float maxRadius)
    {
      return MathEx.ToIntVec2Rounded(Vec2(minRadius, maxRadius));
    }
  }
}
