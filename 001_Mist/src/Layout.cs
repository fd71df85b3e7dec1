/*
 * Declares Layout, the abstract component that arranges a widget's children within its
 * GraphicsArea, and Margin, a four-sided float value. Margin is registered with the Factory so it
 * can be converted to and from comma-separated text.
 */
namespace Mist
{
  using Microsoft.Xna.Framework;
  using static Microsoft.Xna.Framework.MathHelper;

  /// <summary>
  /// Requires a Widget and a GraphicsArea on the same doodad; subclasses position the children in
  /// ApplyToChildren.
  /// </summary>
  [Dependency(typeof(Widget))]
  [Dependency(typeof(GraphicsArea))]
  public abstract class Layout : DoodadComponent
  {
    public abstract void ApplyToChildren(Widget widget, GraphicsArea area);
  }

  public struct Margin
  {
    [Property] public float Left;
    [Property] public float Right;
    [Property] public float Top;
    [Property] public float Bottom;
    /// <summary>
    /// The default struct value, with all four sides at 0.
    /// </summary>
    public static readonly Margin Zero;

    static Margin()
    {
      // Support parsing 4 floats comma delimited
      Factory.AddPrimitiveType(new Primitive<Margin>
      {
        AllowCaching = true,
        ConvertToString = ConvertToString,
        ConvertFromString = ConvertFromString
      });
    }
    /// <summary>
    /// Writes sides in Left, Right, Top, Bottom order using the invariant culture, for example "1,
    /// 2, 3.5, 4".
    /// </summary>
    static string ConvertToString(Margin val)
    {
      return val.Left.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " +
        val.Right.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " +
        val.Top.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " +
        val.Bottom.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
    static Margin ConvertFromString(string value, Margin defaultValue, object context)
    {
      // Empty pieces are dropped, so "1,,2,3,4" still yields four values. Any other count returns
      // defaultValue unchanged.
      var values = value.Split(new[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
      if (values.Length == 4)
      {
        var margin = new Margin();
        // A piece that fails to parse leaves that side at 0, not at the default's value.
        float.TryParse(values[0].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out margin.Left);
        float.TryParse(values[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out margin.Right);
        float.TryParse(values[2].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out margin.Top);
        float.TryParse(values[3].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out margin.Bottom);
        return margin;
      }
      return defaultValue;
    }
  }
}
