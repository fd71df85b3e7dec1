using System;
using Microsoft.Xna.Framework;

namespace Mist
{
  /// <summary>
  /// Integer twin of Vector2, used for pixel and chunk coordinates and as a dictionary key.
  /// </summary>
  public struct IntVec2 : IEquatable<IntVec2>
  {
    public int X;
    public int Y;

    public static readonly IntVec2 Zero = new IntVec2(0, 0);
    public static readonly IntVec2 One = new IntVec2(1, 1);
    public static readonly IntVec2 Invalid = new IntVec2(int.MinValue, int.MinValue);
    public static readonly IntVec2[] Cardinal4 = { new IntVec2(0, 1), new IntVec2(1, 0), new IntVec2(0, -1), new IntVec2(-1, 0) };
    public static readonly IntVec2[] Cardinal8 = { new IntVec2(0, 1), new IntVec2(1, 1), new IntVec2(1, 0), new IntVec2(1, -1), new IntVec2(0, -1), new IntVec2(-1, -1), new IntVec2(-1, 0), new IntVec2(-1, 1) };

    public IntVec2(int x, int y)
    {
      X = x;
      Y = y;
    }

    public Vector2 ToVector2()
    {
      return new Vector2(X, Y);
    }

    public static IntVec2 operator +(IntVec2 a, IntVec2 b)
    {
      return new IntVec2(a.X + b.X, a.Y + b.Y);
    }

    public static IntVec2 operator -(IntVec2 a, IntVec2 b)
    {
      return new IntVec2(a.X - b.X, a.Y - b.Y);
    }

    public static IntVec2 operator *(IntVec2 a, int b)
    {
      return new IntVec2(a.X * b, a.Y * b);
    }

    public static Vector2 operator *(IntVec2 a, float b)
    {
      return new Vector2(a.X * b, a.Y * b);
    }

    public static IntVec2 operator /(IntVec2 a, int b)
    {
      return new IntVec2(a.X / b, a.Y / b);
    }

    public static IntVec2 operator %(IntVec2 a, IntVec2 b)
    {
      return new IntVec2(a.X % b.X, a.Y % b.Y);
    }

    public static bool operator ==(IntVec2 a, IntVec2 b)
    {
      return a.X == b.X && a.Y == b.Y;
    }

    public static bool operator !=(IntVec2 a, IntVec2 b)
    {
      return !(a == b);
    }

    public bool Equals(IntVec2 other)
    {
      return this == other;
    }

    public override bool Equals(object obj)
    {
      return obj is IntVec2 && this == (IntVec2)obj;
    }

    public override int GetHashCode()
    {
      return X * 73856093 ^ Y * 19349663;
    }

    /// <summary>
    /// Orders by Y, then by X.
    /// </summary>
    public int CompareTo(IntVec2 other)
    {
      return Y != other.Y ? Y.CompareTo(other.Y) : X.CompareTo(other.X);
    }
  }
}
