// Stands in for the XNA 4.0 API (FNA): math types.
using System;

namespace Microsoft.Xna.Framework
{
  public static class MathHelper
  {
    public const float PiOver2 = (float)(Math.PI / 2);
    public const float TwoPi = (float)(Math.PI * 2);
    public static float Clamp(float value, float min, float max) { return value > max ? max : value < min ? min : value; }
    public static float Lerp(float value1, float value2, float amount) { return value1 + (value2 - value1) * amount; }
    public static float ToDegrees(float radians) { return (float)(radians * (180 / Math.PI)); }
    public static float ToRadians(float degrees) { return (float)(degrees * (Math.PI / 180)); }
  }

  public struct Vector2 : IEquatable<Vector2>
  {
    public float X, Y;
    public Vector2(float value) { X = Y = value; }
    public Vector2(float x, float y) { X = x; Y = y; }
    public static Vector2 Zero => new Vector2();
    public static Vector2 One => new Vector2(1, 1);
    public static Vector2 UnitY => new Vector2(0, 1);
    public float Length() { return (float)Math.Sqrt(X * X + Y * Y); }
    public float LengthSquared() { return X * X + Y * Y; }
    public void Normalize() { float f = 1 / Length(); X *= f; Y *= f; }
    public static float Distance(Vector2 a, Vector2 b) { return (a - b).Length(); }
    public static float DistanceSquared(Vector2 a, Vector2 b) { return (a - b).LengthSquared(); }
    public static float Dot(Vector2 a, Vector2 b) { return a.X * b.X + a.Y * b.Y; }
    public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { return new Vector2(MathHelper.Lerp(a.X, b.X, t), MathHelper.Lerp(a.Y, b.Y, t)); }
    public static Vector2 Transform(Vector2 v, Matrix m) { return new Vector2(v.X * m.M11 + v.Y * m.M21 + m.M41, v.X * m.M12 + v.Y * m.M22 + m.M42); }
    public static Vector2 TransformNormal(Vector2 v, Matrix m) { return new Vector2(v.X * m.M11 + v.Y * m.M21, v.X * m.M12 + v.Y * m.M22); }
    public static Vector2 operator -(Vector2 v) { return new Vector2(-v.X, -v.Y); }
    public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
    public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
    public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.X * b.X, a.Y * b.Y); }
    public static Vector2 operator *(Vector2 a, float s) { return new Vector2(a.X * s, a.Y * s); }
    public static Vector2 operator *(float s, Vector2 a) { return new Vector2(a.X * s, a.Y * s); }
    public static Vector2 operator /(Vector2 a, Vector2 b) { return new Vector2(a.X / b.X, a.Y / b.Y); }
    public static Vector2 operator /(Vector2 a, float s) { return new Vector2(a.X / s, a.Y / s); }
    public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
    public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
    public bool Equals(Vector2 o) { return this == o; }
    public override bool Equals(object o) { return o is Vector2 v && this == v; }
    public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 31; }
    public override string ToString() { return "{X:" + X + " Y:" + Y + "}"; }
  }

  public struct Vector3 : IEquatable<Vector3>
  {
    public float X, Y, Z;
    public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
    public Vector3(Vector2 v, float z) { X = v.X; Y = v.Y; Z = z; }
    public static Vector3 Zero => new Vector3();
    public static Vector3 UnitX => new Vector3(1, 0, 0);
    public static Vector3 UnitY => new Vector3(0, 1, 0);
    public static Vector3 UnitZ => new Vector3(0, 0, 1);
    public static Vector3 Backward => new Vector3(0, 0, 1);
    public float Length() { return (float)Math.Sqrt(LengthSquared()); }
    public float LengthSquared() { return X * X + Y * Y + Z * Z; }
    public void Normalize() { float f = 1 / Length(); X *= f; Y *= f; Z *= f; }
    public static Vector3 Normalize(Vector3 v) { v.Normalize(); return v; }
    public static float Distance(Vector3 a, Vector3 b) { return (a - b).Length(); }
    public static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
    public static Vector3 Transform(Vector3 v, Matrix m)
    {
      return new Vector3(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41, v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42, v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
    }
    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
    public static Vector3 operator *(Vector3 a, Vector3 b) { return new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z); }
    public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
    public static Vector3 operator *(float s, Vector3 a) { return a * s; }
    public static Vector3 operator /(Vector3 a, float s) { return new Vector3(a.X / s, a.Y / s, a.Z / s); }
    public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
    public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
    public bool Equals(Vector3 o) { return this == o; }
    public override bool Equals(object o) { return o is Vector3 v && this == v; }
    public override int GetHashCode() { return (X.GetHashCode() * 31 + Y.GetHashCode()) * 31 + Z.GetHashCode(); }
    public override string ToString() { return "{X:" + X + " Y:" + Y + " Z:" + Z + "}"; }
  }

  public struct Vector4 : IEquatable<Vector4>
  {
    public float X, Y, Z, W;
    public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    public Vector4(Vector2 v, float z, float w) { X = v.X; Y = v.Y; Z = z; W = w; }
    public Vector4(Vector3 v, float w) { X = v.X; Y = v.Y; Z = v.Z; W = w; }
    public static Vector4 One => new Vector4(1, 1, 1, 1);
    public static Vector4 Lerp(Vector4 a, Vector4 b, float t) { return a + (b - a) * t; }
    public static Vector4 Transform(Vector4 v, Matrix m)
    {
      return new Vector4(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + v.W * m.M41, v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + v.W * m.M42,
                         v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + v.W * m.M43, v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + v.W * m.M44);
    }
    public static Vector4 operator -(Vector4 v) { return new Vector4(-v.X, -v.Y, -v.Z, -v.W); }
    public static Vector4 operator +(Vector4 a, Vector4 b) { return new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W); }
    public static Vector4 operator -(Vector4 a, Vector4 b) { return new Vector4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W); }
    public static Vector4 operator *(Vector4 a, Vector4 b) { return new Vector4(a.X * b.X, a.Y * b.Y, a.Z * b.Z, a.W * b.W); }
    public static Vector4 operator *(Vector4 a, float s) { return new Vector4(a.X * s, a.Y * s, a.Z * s, a.W * s); }
    public static Vector4 operator /(Vector4 a, float s) { return new Vector4(a.X / s, a.Y / s, a.Z / s, a.W / s); }
    public bool Equals(Vector4 o) { return X == o.X && Y == o.Y && Z == o.Z && W == o.W; }
    public override bool Equals(object o) { return o is Vector4 v && Equals(v); }
    public override int GetHashCode() { return ((X.GetHashCode() * 31 + Y.GetHashCode()) * 31 + Z.GetHashCode()) * 31 + W.GetHashCode(); }
    public override string ToString() { return "{X:" + X + " Y:" + Y + " Z:" + Z + " W:" + W + "}"; }
  }

  public struct Quaternion
  {
    public float X, Y, Z, W;
    public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
  }

  public struct Point : IEquatable<Point>
  {
    public int X, Y;
    public Point(int x, int y) { X = x; Y = y; }
    public bool Equals(Point o) { return X == o.X && Y == o.Y; }
    public override bool Equals(object o) { return o is Point p && Equals(p); }
    public override int GetHashCode() { return X * 31 + Y; }
  }

  public struct Rectangle : IEquatable<Rectangle>
  {
    public int X, Y, Width, Height;
    public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
    public int Left => X;
    public int Right => X + Width;
    public int Top => Y;
    public int Bottom => Y + Height;
    public bool IsEmpty => X == 0 && Y == 0 && Width == 0 && Height == 0;
    public static Rectangle Intersect(Rectangle a, Rectangle b)
    {
      int x = Math.Max(a.X, b.X), y = Math.Max(a.Y, b.Y), right = Math.Min(a.Right, b.Right), bottom = Math.Min(a.Bottom, b.Bottom);
      return right > x && bottom > y ? new Rectangle(x, y, right - x, bottom - y) : new Rectangle();
    }
    public bool Equals(Rectangle o) { return X == o.X && Y == o.Y && Width == o.Width && Height == o.Height; }
    public override bool Equals(object o) { return o is Rectangle r && Equals(r); }
    public override int GetHashCode() { return ((X * 31 + Y) * 31 + Width) * 31 + Height; }
    public override string ToString() { return "{X:" + X + " Y:" + Y + " Width:" + Width + " Height:" + Height + "}"; }
  }

  public struct Plane
  {
    public Vector3 Normal;
    public float D;
    public Plane(Vector3 normal, float d) { Normal = normal; D = d; }
  }

  public struct BoundingBox
  {
    public Vector3 Min, Max;
    public BoundingBox(Vector3 min, Vector3 max) { Min = min; Max = max; }
  }

  public struct Ray
  {
    public Vector3 Position, Direction;
    public Ray(Vector3 position, Vector3 direction) { Position = position; Direction = direction; }

    // The distance along the ray to the plane, or null when the ray runs along it or points away.
    public float? Intersects(Plane plane)
    {
      float denominator = Vector3.Dot(plane.Normal, Direction);
      if (denominator == 0)
        return null;
      float t = -(Vector3.Dot(plane.Normal, Position) + plane.D) / denominator;
      return t < 0 ? null : (float?)t;
    }

    public void Intersects(ref Plane plane, out float? result) { result = Intersects(plane); }

    // Slab test: the ray is inside the box from the latest entry to the earliest exit over the three
    // axes; a ray that starts inside gives 0.
    public float? Intersects(BoundingBox box)
    {
      float enter = 0, exit = float.PositiveInfinity;
      if (!Slab(Position.X, Direction.X, box.Min.X, box.Max.X, ref enter, ref exit) ||
          !Slab(Position.Y, Direction.Y, box.Min.Y, box.Max.Y, ref enter, ref exit) ||
          !Slab(Position.Z, Direction.Z, box.Min.Z, box.Max.Z, ref enter, ref exit))
        return null;
      return enter;
    }

    static bool Slab(float position, float direction, float min, float max, ref float enter, ref float exit)
    {
      if (direction == 0)
        return position >= min && position <= max;
      float t1 = (min - position) / direction, t2 = (max - position) / direction;
      enter = Math.Max(enter, Math.Min(t1, t2));
      exit = Math.Min(exit, Math.Max(t1, t2));
      return enter <= exit;
    }
  }

  public struct Matrix
  {
    public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

    public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
                  float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
    {
      M11 = m11; M12 = m12; M13 = m13; M14 = m14; M21 = m21; M22 = m22; M23 = m23; M24 = m24;
      M31 = m31; M32 = m32; M33 = m33; M34 = m34; M41 = m41; M42 = m42; M43 = m43; M44 = m44;
    }

    public static Matrix Identity => new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

    public static Matrix CreateTranslation(Vector3 p) { return new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, p.X, p.Y, p.Z, 1); }
    public static Matrix CreateScale(float x, float y, float z) { return new Matrix(x, 0, 0, 0, 0, y, 0, 0, 0, 0, z, 0, 0, 0, 0, 1); }

    public static Matrix CreateRotationZ(float radians)
    {
      float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
      return new Matrix(c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
    }

    public static Matrix CreateOrthographic(float width, float height, float zNear, float zFar)
    {
      return new Matrix(2 / width, 0, 0, 0, 0, 2 / height, 0, 0, 0, 0, 1 / (zNear - zFar), 0, 0, 0, zNear / (zNear - zFar), 1);
    }

    public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float near, float far)
    {
      float y = (float)(1 / Math.Tan(fieldOfView * 0.5)), x = y / aspectRatio;
      return new Matrix(x, 0, 0, 0, 0, y, 0, 0, 0, 0, far / (near - far), -1, 0, 0, near * far / (near - far), 0);
    }

    public static Matrix Invert(Matrix m)
    {
      // Cofactors from the 2x2 minors of the lower and upper halves.
      float s0 = m.M11 * m.M22 - m.M21 * m.M12, s1 = m.M11 * m.M23 - m.M21 * m.M13, s2 = m.M11 * m.M24 - m.M21 * m.M14;
      float s3 = m.M12 * m.M23 - m.M22 * m.M13, s4 = m.M12 * m.M24 - m.M22 * m.M14, s5 = m.M13 * m.M24 - m.M23 * m.M14;
      float c5 = m.M33 * m.M44 - m.M43 * m.M34, c4 = m.M32 * m.M44 - m.M42 * m.M34, c3 = m.M32 * m.M43 - m.M42 * m.M33;
      float c2 = m.M31 * m.M44 - m.M41 * m.M34, c1 = m.M31 * m.M43 - m.M41 * m.M33, c0 = m.M31 * m.M42 - m.M41 * m.M32;
      float inv = 1 / (s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0);
      return new Matrix(
        (m.M22 * c5 - m.M23 * c4 + m.M24 * c3) * inv, (-m.M12 * c5 + m.M13 * c4 - m.M14 * c3) * inv,
        (m.M42 * s5 - m.M43 * s4 + m.M44 * s3) * inv, (-m.M32 * s5 + m.M33 * s4 - m.M34 * s3) * inv,
        (-m.M21 * c5 + m.M23 * c2 - m.M24 * c1) * inv, (m.M11 * c5 - m.M13 * c2 + m.M14 * c1) * inv,
        (-m.M41 * s5 + m.M43 * s2 - m.M44 * s1) * inv, (m.M31 * s5 - m.M33 * s2 + m.M34 * s1) * inv,
        (m.M21 * c4 - m.M22 * c2 + m.M24 * c0) * inv, (-m.M11 * c4 + m.M12 * c2 - m.M14 * c0) * inv,
        (m.M41 * s4 - m.M42 * s2 + m.M44 * s0) * inv, (-m.M31 * s4 + m.M32 * s2 - m.M34 * s0) * inv,
        (-m.M21 * c3 + m.M22 * c1 - m.M23 * c0) * inv, (m.M11 * c3 - m.M12 * c1 + m.M13 * c0) * inv,
        (-m.M41 * s3 + m.M42 * s1 - m.M43 * s0) * inv, (m.M31 * s3 - m.M32 * s1 + m.M33 * s0) * inv);
    }

    public static Matrix operator *(Matrix a, Matrix b)
    {
      return new Matrix(
        a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41, a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42,
        a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43, a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44,
        a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41, a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42,
        a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43, a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44,
        a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41, a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42,
        a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43, a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44,
        a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41, a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42,
        a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43, a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44);
    }
  }
}
