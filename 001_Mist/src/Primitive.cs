/*
 * String conversion for values: PrimitiveBase offers object-typed calls, which Primitive<T> casts
 * and forwards to its two delegates. PrimitiveEnum fills those delegates with enum formatting and
 * parsing, and PrimitiveCSharp fills them with TypeDescriptor conversion.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Mist
{
  public abstract class PrimitiveBase
  {
    public bool AllowCaching;

    public abstract string ConvertToStringBoxed(object value);
    public abstract object ConvertFromStringBoxed(string value, object defaultValue, object context);
  }

  public class Primitive<T> : PrimitiveBase
  {
    public PrimitiveToString<T> ConvertToString;
    public PrimitiveFromString<T> ConvertFromString;

    public override string ConvertToStringBoxed(object value)
    {
      return ConvertToString((T)value);
    }

    public override object ConvertFromStringBoxed(string value, object defaultValue, object context)
    {
      // Unboxing null to a value type throws, so a null default becomes default(T), e.g. 0 for
      // int, while reference types keep null.
      if (defaultValue == null && typeof(T).IsValueType)
        defaultValue = default(T);

      return ConvertFromString(value, (T)defaultValue, context);
    }
  }

  public class PrimitiveEnum<T> : Primitive<T>
  {
    public PrimitiveEnum()
    {
      ConvertToString = (value) =>
      {
        // Format "G" gives the member name, or the number for a value that has no name.
        return Enum.Format(typeof(T), value, "G");
      };

      ConvertFromString = (value, defaultValue, context) =>
      {
        try
        {
          return (T)Enum.Parse(typeof(T), value);
        }
        catch
        {
          // Any parse failure, such as null or an unknown name, returns the caller's default.
          return defaultValue;
        }
      };
    }
  }

  public class PrimitiveCSharp<T> : Primitive<T>
  {
    public PrimitiveCSharp()
    {
      ConvertToString = (value) =>
      {
        return value.ToString();
      };

      ConvertFromString = (value, defaultValue, context) =>
      {
        var converter = TypeDescriptor.GetConverter(typeof(T));
        // IsValid is checked first, so unparseable text returns the default instead of throwing.
        if(converter.IsValid(value))
          return (T)converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);

        return defaultValue;
      };
    }
  }
}
