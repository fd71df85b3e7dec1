using System;
using System.Globalization;

namespace Mist
{
  /// <summary>
  /// Integer twin of Aabb2D. Both corners are inclusive: Min.X..Max.X covers every column.
  /// </summary>
  public struct IntAabb2
  {
    public IntVec2 Min;
    public IntVec2 Max;

    public IntAabb2(int minX, int minY, int maxX, int maxY)
    {
      Min = new IntVec2(minX, minY);
      Max = new IntVec2(maxX, maxY);
    }

    static IntAabb2()
    {
      var info = new Primitive<IntAabb2>();
      info.AllowCaching = true;
      info.ConvertToString = ConvertToString;
      info.ConvertFromString = ConvertFromString;

      Factory.AddPrimitiveType(info);
    }

    /// <summary>
    /// Writes "minX, minY, maxX, maxY", as Aabb2D does.
    /// </summary>
    static string ConvertToString(IntAabb2 val)
    {
      return val.Min.X.ToString(CultureInfo.InvariantCulture) + ", " + val.Min.Y.ToString(CultureInfo.InvariantCulture) + ", " + val.Max.X.ToString(CultureInfo.InvariantCulture) + ", " + val.Max.Y.ToString(CultureInfo.InvariantCulture);
    }

    static IntAabb2 ConvertFromString(string value, IntAabb2 defaultValue, object context)
    {
      var vals = value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
      if(vals.Length == 4)
      {
        IntAabb2 result = new IntAabb2();
        int.TryParse(vals[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result.Min.X);
        int.TryParse(vals[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result.Min.Y);
        int.TryParse(vals[2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result.Max.X);
        int.TryParse(vals[3].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result.Max.Y);
        return result;
      }
      return defaultValue;
    }
    public static readonly IntAabb2 Zero;
  }
}
