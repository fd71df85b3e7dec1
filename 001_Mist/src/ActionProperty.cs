/*
 * Animates a value from its current reading to a target over a set time, shaped by an easing
 * curve. The constructor stores getter and setter delegates and picks a lerp function for the
 * value's type. The first RunAction reads the start value. Each later run sets an interpolated
 * value, and the last run sets the exact target. Ease maps a 0..1 progress to a 0..1 weight.
 */
using Microsoft.Xna.Framework;
using System;

namespace Mist
{
  public class Ease
  {
    public static float Linear(float t) { return t;  }
    /// <summary>
    /// 1 - cos(t·π/2): starts slowly and gives 0 at t=0 and 1 at t=1.
    /// </summary>
    public static float SmoothIn(float t) { return -(float)Math.Cos(t * (Math.PI / 2)) + 1; }
    public static float SmoothOut (float t) { return (float)Math.Sin(t * (Math.PI / 2)); }
    /// <summary>
    /// Half a cosine wave, so it is slow at both ends and gives 0.5 at t=0.5.
    /// </summary>
    public static float SmoothInOut (float t) { return -0.5f * ((float)Math.Cos(Math.PI * t) - 1); }
  }

  public class ActionProperty<PropertyType> : Action
  {
    SetFn<PropertyType> Setter;
    GetFn<PropertyType> Getter;
    float TotalTime;
    float CurrentTime;
    PropertyType InitialValue;
    PropertyType TargetValue;
    LerpFn<PropertyType> Lerp;
    EaseFn EaseFunction;
    /// <summary>
    /// Holds the getter delegate's target object when that object implements ILifespan. Otherwise
    /// it is null and no liveness check runs.
    /// </summary>
    ILifespan Lifespan;

    public ActionProperty(GetFn<PropertyType> getter, SetFn<PropertyType> setter, PropertyType targetValue, float timeSeconds, EaseFn easeFunction)
    {
      Getter = getter;
      Setter = setter;
      Lifespan = getter.Target as ILifespan;
      TotalTime = timeSeconds;
      TargetValue = targetValue;
      // An unsupported PropertyType throws here, at construction, rather than on the first run.
      Lerp = GetLerp();
      EaseFunction = easeFunction;
    }

    /// <summary>
    /// Compares typeof(PropertyType) with each supported type and returns a matching lerp. The
    /// result is cast back with `as`. Integer results are cast, which truncates: with int, a=0,
    /// b=10 and t=0.55 give 5.5, which becomes 5. Color is blended through its Vector4 components.
    /// </summary>
    static LerpFn<PropertyType> GetLerp()
    {
      Type type = typeof(PropertyType);
      if (type == typeof(float))
        return new LerpFn<float> (delegate (float a, float b, float t) { return a * (1 - t) + b * t; }) as LerpFn<PropertyType>;
      else if (type == typeof(double))
        return new LerpFn<double> (delegate (double a, double b, float t) { return a * (1 - t) + b * t; }) as LerpFn<PropertyType>;
      else if (type == typeof(sbyte))
        return new LerpFn<sbyte> (delegate (sbyte a, sbyte b, float t) { return (sbyte)(a * (1 - t) + b * t); }) as LerpFn<PropertyType>;
      else if (type == typeof(short))
        return new LerpFn<short> (delegate (short a, short b, float t) { return (short)(a * (1 - t) + b * t); }) as LerpFn<PropertyType>;
      else if (type == typeof(int))
        return new LerpFn<int> (delegate (int a, int b, float t) { return (int)(a * (1 - t) + b * t); }) as LerpFn<PropertyType>;
      else if (type == typeof(long))
        return new LerpFn<long> (delegate (long a, long b, float t) { return (long)(a * (1 - t) + b * t); }) as LerpFn<PropertyType>;
      else if (type == typeof(byte))
        return new LerpFn<byte> (delegate (byte a, byte b, float t) { return (byte)(a * (1 - t) + b * t); }) as LerpFn<PropertyType>;
      else if (type == typeof(ushort))
        return new LerpFn<ushort> (delegate (ushort a, ushort b, float t) { return (ushort)(a * (1 - t) + b * t); }) as LerpFn<PropertyType>;
      else if (type == typeof(uint))
        return new LerpFn<uint> (delegate (uint a, uint b, float t) { return (uint)(a * (1 - t) + b * t); }) as LerpFn<PropertyType>;
      else if (type == typeof(ulong))
        return new LerpFn<ulong> (delegate (ulong a, ulong b, float t) { return (ulong)(a * (1 - t) + b * t); }) as LerpFn<PropertyType>;
      else if (type == typeof(Color))
        return new LerpFn<Microsoft.Xna.Framework.Color> (delegate (Color a, Color b, float t) { return new Color (a.ToVector4() * (1 - t) + b.ToVector4() * t); }) as LerpFn<PropertyType>;
      else if (type == typeof(Vector2))
        return new LerpFn<Vector2>(delegate (Vector2 a, Vector2 b, float t) { return a * (1 - t) + b * t; }) as LerpFn<PropertyType>;
      else if (type == typeof(Vector3))
        return new LerpFn<Vector3>(delegate (Vector3 a, Vector3 b, float t) { return a * (1 - t) + b * t; }) as LerpFn<PropertyType>;
      else if (type == typeof(Vector4))
        return new LerpFn<Vector4>(delegate (Vector4 a, Vector4 b, float t) { return a * (1 - t) + b * t; }) as LerpFn<PropertyType>;
      else if (type == typeof(string))
        return new LerpFn<string>(LerpString) as LerpFn<PropertyType>;
      else throw new Exception("Non interpolatable type used in a property action");
    }

    /// <summary>
    /// Treats null as empty and erases a before typing out b. a takes a share of t equal to its
    /// part of the total length. Example: a="abcd" and b="efgh" give firstRatio 0.5. At t=0.25 this
    /// returns "ab", and at t=0.75 it returns "ef".
    /// </summary>
    public static String LerpString(String a, String b, float t)
    {
      if (a == null) a = String.Empty;
      if (b == null) b = String.Empty;

      if (a == String.Empty && b == String.Empty)
        return String.Empty;

      float totalLength = a.Length + b.Length;
      float firstRatio = a.Length / totalLength;

      if(t < firstRatio)
      {
        float shrink = (1f - t / firstRatio);
        if (t == firstRatio) shrink = 0; // Zero out for ugly float rounding
        // Math.Round rounds to the nearest whole number, so the prefix shrinks by whole characters
        // as t grows.
        int start = (int)Math.Round(a.Length * shrink);
        return a.Substring(0, start);
      }
      else
      {
        float grow = (t - firstRatio) / (1-firstRatio);
        if (firstRatio == 1) grow = 1; // Handle string to empty string
        int end = (int)Math.Round(b.Length * grow );
        return b.Substring(0, end);
      }
    }

    public override void RunAction(float frameTime)
    {
      // If the object owning the getter reports that it is no longer alive, the action completes
      // without writing the value again.
      if(Lifespan != null && !Lifespan.IsAlive)
      {
        MarkAsCompleted();
        return;
      }
      // The start value is read at the first run rather than at construction, so changes made in
      // between are kept.
      if (CurrentTime == 0)
        InitialValue = Getter();
      float rawT = CurrentTime / TotalTime;
      float easedT = EaseFunction(rawT);
      // The value is set before time advances, so the first run writes the t=0 value. With
      // TotalTime 1 and 0.25 s frames, runs write t=0, 0.25, 0.5 and 0.75, and the fourth run also
      // writes the target and completes.
      Setter(Lerp(InitialValue, TargetValue, easedT));
      CurrentTime += frameTime;
      if(CurrentTime >= TotalTime)
      {
        // Writing TargetValue here lands on the exact target, whatever value the ease or lerp gave
        // at the last step.
        Setter(TargetValue);
        MarkAsCompleted();
      }
    }
  }
}
