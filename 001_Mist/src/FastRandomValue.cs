namespace Mist
{
  /// <summary>
  /// FastRandom's sequence held in a struct: the same seed gives the same values, with no
  /// allocation and no shared state (e.g. one per pixel and frame).
  /// </summary>
  public struct FastRandomValue
  {
    uint State;

    public FastRandomValue(int seed)
    {
      State = (uint)seed;
    }

    float NextSingle()
    {
      return FastRandom.ToSingle(FastRandom.Mix(State += FastRandom.Step));
    }

    public float Range(float min, float max)
    {
      return min + (max - min) * NextSingle();
    }

    public int RangeMaxIncluded(int min, int max)
    {
      return min + (int)(NextSingle() * (max - min + 1));
    }

    public float Variance(float value, float variance)
    {
      return value + Range(-variance, variance);
    }
  }
}
