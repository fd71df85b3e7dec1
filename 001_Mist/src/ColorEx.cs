/*
 * Converts XNA colors to and from text and offers small color helpers. The static constructor
 * reflects over Color's public static Color properties to build a name-to-color table and a
 * reverse table. Name lookups come before numeric forms in both directions, so a named color
 * prints as its name and parses back from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Reflection;
using System.Globalization;
using SDL2;

namespace Mist
{
  public static class ColorEx
  {
    static readonly Dictionary<string, Color> StringToColor;
    /// <summary>
    /// When several names share one color value, only the first name reflection yields is kept
    /// here, while StringToColor keeps all names.
    /// </summary>
    static readonly Dictionary<Color, string> ColorToString;

    static ColorEx()
    {
      StringToColor = new Dictionary<string, Color>();
      ColorToString = new Dictionary<Color, string>();

      var colorType = typeof(Color);
      var colorProperties = colorType.GetProperties(BindingFlags.Public | BindingFlags.Static);

      foreach(var prop in colorProperties)
      {
        if(prop.PropertyType == colorType)
        {
          var color = (Color)prop.GetValue(null, null);
          StringToColor.Add(prop.Name, color);

          if(!ColorToString.ContainsKey(color))
            ColorToString.Add(color, prop.Name);
        }
      }
    }

    /// <summary>
    /// Interpolates each channel as floats in 0..1; t of 0.5 between black and white gives a mid
    /// grey.
    /// </summary>
    public static Color Lerp(Color from, Color to, float t)
    {
      var fromVector4 = from.ToVector4();
      var toVector4 = to.ToVector4();

      return new Color(Vector4.Lerp(fromVector4, toVector4, t));
    }

    public static string ConvertToString(Color color)
    {
      string result;
      if(ColorToString.TryGetValue(color, out result))
        return result;

      // Unnamed colors fall back to four 0..1 floats in invariant culture, the form the comma
      // branch of ConvertFromString reads back.
      var v = color.ToVector4();
      return v.X.ToString(CultureInfo.InvariantCulture) + ", " +
        v.Y.ToString(CultureInfo.InvariantCulture) + ", " +
        v.Z.ToString(CultureInfo.InvariantCulture) + ", " +
        v.W.ToString(CultureInfo.InvariantCulture);
    }

    public static Color? FromName(string name)
    {
      Color col;
      if(StringToColor.TryGetValue(name, out col))
        return col;
      return null;
    }

    public static Color ConvertFromString(string value, Color defaultValue)
    {
      var check = FromName(value);
      if(check != null)
        return (Color)check;

      // Hex form is #RRGGBB or #RRGGBBAA. "#FF8000" gives 255, 128, 0 with alpha 255, and a
      // nine-character string takes its last two digits as alpha.
      if(value.StartsWith("#"))
      {
        string hexR = value.Substring(1, 2);
        string hexG = value.Substring(3, 2);
        string hexB = value.Substring(5, 2);
        string hexA = "FF";
        if(value.Length == 9)
          hexA = value.Substring(7, 2);

        byte r;
        byte g;
        byte b;
        byte a;
        if(!byte.TryParse(hexR, NumberStyles.HexNumber, null, out r))
          return defaultValue;
        if(!byte.TryParse(hexG, NumberStyles.HexNumber, null, out g))
          return defaultValue;
        if(!byte.TryParse(hexB, NumberStyles.HexNumber, null, out b))
          return defaultValue;
        if(!byte.TryParse(hexA, NumberStyles.HexNumber, null, out a))
          return defaultValue;

        return new Color(r, g, b, a);
      }
      else
      {
        // Otherwise expects four comma-separated floats in 0..1. A part that fails to parse
        // becomes 0, and any other count returns defaultValue.
        var vals = value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        if(vals.Length == 4)
        {
          Vector4 color = new Vector4();
          float.TryParse(vals[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out color.X);
          float.TryParse(vals[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out color.Y);
          float.TryParse(vals[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out color.Z);
          float.TryParse(vals[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out color.W);
          return new Color(color);
        }
      }
      return defaultValue;
    }

    public static string ToName(Color color)
    {
      string result;
      if(ColorToString.TryGetValue(color, out result))
        return result;

      return null;
    }

    /// <summary>
    /// Alpha as a 0..1 float: 255 gives 1 and 0 gives 0.
    /// </summary>
    public static float FloatAlpha(this Color color)
    {
      return (float)color.A / 255.0f;
    }

    /// <summary>
    /// Extracts the color into a Vector3 and a float.
    /// </summary>
    public static void Extract(this Color color, out Vector3 rgb, out float alpha)
    {
      var rgbaVector = color.ToVector4();
      rgb = new Vector3(rgbaVector.X, rgbaVector.Y, rgbaVector.Z);
      alpha = rgbaVector.W;
    }

    /// <summary>
    /// Treats the seed's bits as packed RGBA, then lifts any channel below 127 by 127, so every
    /// channel lands in 127..255. A red of 10 becomes 137, and alpha is forced opaque.
    /// </summary>
    public static Color RandomPastel(int seed)
    {
      Color col = new Color();
      col.PackedValue = (uint)seed;
      
      if(col.R < 127)   col.R = (byte)(col.R + 127);
      if(col.G < 127)   col.G = (byte)(col.G + 127);
      if(col.B < 127)   col.B = (byte)(col.B + 127);

      col.A = 255;

      return col;
    }
  }
}
