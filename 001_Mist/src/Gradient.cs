using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace Mist
{
  /// <summary>
  /// This class is used to interpolate between a set of colors. You can
  /// use this along with the Time of the particle to creat color changes
  /// for the particle.
  /// </summary>
  public class Gradient : List<ColorKey>
  {
    /// <summary>
    /// Registers how a ColorKey is written as "color : time" with the invariant culture, so files
    /// read the same in every locale.
    /// </summary>
    static Gradient()
    {
      Primitive<ColorKey> primitive = new Primitive<ColorKey>();
      primitive.AllowCaching = true;

      primitive.ConvertToString = val => ColorEx.ConvertToString(val.Color) + " : "
                                         + val.When.ToString(CultureInfo.InvariantCulture);

      primitive.ConvertFromString = (value, defaultValue, context) =>
      {
        var split = value.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
        if (split.Length == 2)
        {
          ColorKey key = new ColorKey();
          key.Color = ColorEx.ConvertFromString(split[0].Trim(), defaultValue.Color);
          // An unparsable time leaves When at 0 and still returns the key.
          float.TryParse(split[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out key.When);
          return key;
        }
        return defaultValue;
      };

      Factory.AddPrimitiveType(primitive);
      Factory.AddCollectionType<Gradient, ColorKey>("Gradient");
    }

    public Gradient()
    {
    }

    /// <summary>
    /// Initializes a gradient with evenly spaced colors
    /// </summary>
    public Gradient(params Color[] colors)
    {
      // Spacing is 1/n, so the last color sits below 1. Example: three colors are placed at 0,
      // 0.333 and 0.667.
      float timeStep = 1.0f / ((float)colors.Length);

      for (int i = 0; i < colors.Length; ++i)
      {
        float t = i * timeStep;
        AddColor(colors[i], t);
      }
    }

    /// <summary>
    /// Adds a color to the gradient
    /// </summary>
    /// <param name="color">The color to add.</param>
    /// <param name="when">At what time the new color occurs. This must be increasing and between [0,1]</param>
    public void AddColor(Color color, float when)
    {
      ColorKey key = new ColorKey();
      key.Color = color;
      key.When = when;
      // The key is added before validation, so an out-of-range or non-increasing time still
      // remains in the list when the exception is thrown.
      Add(key);

      if (when < 0.0f || when > 1.0f)
        throw new Exception("The parameter 'when' must be between [0, 1]");

      if (Count >= 2 && this[Count - 2].When >= this[Count - 1].When)
        throw new Exception("The parameter 'when' at which the color occurs in the gradient must be increasing");
    }

    public Color SampleColor(float t)
    {
      if (t < 0.0f || t > 1.0f)
        throw new Exception("The parameter 't' must be between [0, 1]");

      int col = Count - 1;

      if (Count == 0)
        return Color.White;
      if (Count == 1)
        return this[0].Color;
      if (t <= this[0].When)
        return this[0].Color;
      // Times before the first key or after the last one clamp to the end colors.
      if (t >= this[col].When)
        return this[col].Color;

      ColorKey key0 = new ColorKey();
      ColorKey key1 = new ColorKey();
      // Finds the first key at or after t; key0 is the one before it, and the clamps above ensure
      // both are real keys with len greater than 0.
      for (int i = 0; i < Count; ++i)
      {
        key1 = this[i];
        if (key1.When >= t)
          break;
        key0 = key1;
      }

      float len = key1.When - key0.When;
      // Example: keys at 0.2 and 0.6 and t = 0.5 give scalar 0.75 toward key1.
      float scalar = (t - key0.When) / len;
      return Color.Lerp(key0.Color, key1.Color, scalar);
    }
  }
}
