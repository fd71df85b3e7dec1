using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
  /// <summary>
  /// Math helpers and extension methods for the XNA math types and IntVec2.
  /// </summary>
  public static class MathEx
  {
    /// <summary>
    /// Marks "no value yet"; compared with ==, so it is a real number rather than NaN.
    /// </summary>
    public static readonly Vector2 InvalidVector2 = new Vector2(float.MaxValue, float.MaxValue);
    public static readonly Vector3 InvalidVector3 = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

    public static Vector2 Normalized(this Vector2 v)
    {
      return v / v.Length();
    }

    public static Vector2 NormalizedOrZero(this Vector2 v)
    {
      return v == Vector2.Zero ? v : v / v.Length();
    }

    /// <summary>
    /// Truncates each component toward zero.
    /// </summary>
    public static IntVec2 ToIntVec2(this Vector2 v)
    {
      return new IntVec2((int)v.X, (int)v.Y);
    }

    /// <summary>
    /// Rounds each component to the nearest integer, halves upward (-0.5 gives 0, 0.5 gives 1).
    /// </summary>
    public static IntVec2 ToIntVec2Rounded(Vector2 v)
    {
      return new IntVec2((int)Round(v.X), (int)Round(v.Y));
    }

    static float Round(float x)
    {
      return (float)Math.Floor(x + 0.5f);
    }

    public static Vector2 ToVector2(IntVec2 v)
    {
      return new Vector2(v.X, v.Y);
    }

    public static Vector2 ToVector2(this Vector3 v)
    {
      return new Vector2(v.X, v.Y);
    }

    public static Vector2 ToVector2(this Vector4 v)
    {
      return new Vector2(v.X, v.Y);
    }

    public static Vector3 ToVector3(this Vector4 v)
    {
      return new Vector3(v.X, v.Y, v.Z);
    }

    public static float Clamp01(this float value)
    {
      return value < 0 ? 0 : value > 1 ? 1 : value;
    }

    public static int Clamp(int value, int min, int max)
    {
      return value < min ? min : value > max ? max : value;
    }

    public static Vector2 GetDimensions(this Texture2D texture)
    {
      return new Vector2(texture.Width, texture.Height);
    }

    public static Vector2 GetDimensions(Rectangle rectangle)
    {
      return new Vector2(rectangle.Width, rectangle.Height);
    }

    public static IntVec2 GetSize(Texture2D texture)
    {
      return new IntVec2(texture.Width, texture.Height);
    }

    public static RandomizedArray<T> Randomized<T>(this T[] values)
    {
      return new RandomizedArray<T>(values);
    }

    public static Vector2 OptionalSnapToIntegers(Vector2 v, bool snap)
    {
      return snap ? new Vector2(Round(v.X), Round(v.Y)) : v;
    }

    public static Matrix OptionalSnapTranslationToIntegers(Matrix m, bool snap)
    {
      if (snap)
      {
        m.M41 = Round(m.M41);
        m.M42 = Round(m.M42);
      }
      return m;
    }

    /// <summary>
    /// Division rounded toward negative infinity: GridDivide(-1, 8) is -1, not 0.
    /// </summary>
    public static int GridDivide(int value, int divisor)
    {
      return (value - PositiveMod(value, divisor)) / divisor;
    }

    /// <summary>
    /// Remainder in [0, divisor): PositiveMod(-1, 50) is 49.
    /// </summary>
    public static int PositiveMod(int value, int divisor)
    {
      return (value % divisor + divisor) % divisor;
    }

    public static float Get(Vector2 v, Axis2D axis)
    {
      return axis == Axis2D.X ? v.X : v.Y;
    }

    public static void Set(ref Vector2 v, float value, Axis2D axis)
    {
      if (axis == Axis2D.X)
        v.X = value;
      else
        v.Y = value;
    }
  }
}
