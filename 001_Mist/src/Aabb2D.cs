/*
 * Axis-aligned 2D box stored as its Min and Max corners. It registers itself with Factory as a
 * cacheable primitive that converts to and from comma-separated text.
 */
using System;
using Microsoft.Xna.Framework;
using System.Globalization;

namespace Mist
{
  public struct Aabb2D
  {
    public Vector2 Min;
    public Vector2 Max;

    public Aabb2D(float minX, float minY, float maxX, float maxY)
    {
      Min.X = minX;
      Min.Y = minY;
      Max.X = maxX;
      Max.Y = maxY;
    }

    /// <summary>
    /// Runs once, before the first constructor call or static member access on the type, so the
    /// primitive is registered only after the type is first touched.
    /// </summary>
    static Aabb2D()
    {
      var info = new Primitive<Aabb2D>();
      info.AllowCaching = true;
      info.ConvertToString = ConvertToString;
      info.ConvertFromString = ConvertFromString;

      Factory.AddPrimitiveType(info);
    }

    static string ConvertToString(Aabb2D val)
    {
      return val.Min.X.ToString(CultureInfo.InvariantCulture) + ", " + val.Min.Y.ToString(CultureInfo.InvariantCulture) + ", " + val.Max.X.ToString(CultureInfo.InvariantCulture) + ", " + val.Max.Y.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Needs exactly four non-empty comma parts, or it returns defaultValue. A part that fails to
    /// parse becomes 0, so "0, 0, 10, x" gives Min (0,0) and Max (10,0).
    /// </summary>
    static Aabb2D ConvertFromString(string value, Aabb2D defaultValue, object context)
    {
      var vals = value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
      if(vals.Length == 4)
      {
        Aabb2D result = new Aabb2D();
        float.TryParse(vals[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result.Min.X);
        float.TryParse(vals[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result.Min.Y);
        float.TryParse(vals[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result.Max.X);
        float.TryParse(vals[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result.Max.Y);
        return result;
      }
      return defaultValue;
    }
    public static readonly Aabb2D Zero;
  }
}
