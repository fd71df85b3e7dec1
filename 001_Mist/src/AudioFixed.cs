/*
 * Extension methods for SoundEffectInstance that approximate 2D positional audio. Apply3DFixed
 * picks the nearest non-null listener, derives a pan from the horizontal offset and a volume from
 * the distance, applies the pan itself, and returns the volume for the caller to combine. The
 * volume, pitch and pan setters run inside try blocks that discard any exception.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.Runtime.ExceptionServices;

namespace Mist
{
  public static class AudioFixed
  {
    public static float MaxDistance = 600.0f;

    public static float Apply3DFixed(this SoundEffectInstance self, AudioListener[] listeners, AudioEmitter emitter)
    {
      AudioListener listener = null;
      float minDist = float.MaxValue;

      foreach (var iter in listeners)
      {
        if (iter != null)
        {
          float dist = Vector3.Distance(iter.Position, emitter.Position);

          if (dist < minDist)
          {
            minDist = dist;
            listener = iter;
          }
        }
      }

      // With an empty array or only null listeners, pan is centered and the returned volume is 0,
      // so the sound is silent.
      if (listener == null)
      {
        self.Pan = 0.0f;
        return 0.0f;
      }

      // With MaxDistance 600, an emitter 300 units to the listener's right gives pan 0.5, and one
      // 900 units away clamps to 1.
      float newPan = MathHelper.Clamp((emitter.Position.X - listener.Position.X) / MaxDistance, -1.0f, 1.0f);
      // Volume falls linearly with distance: 150 units gives (600-150)/600 = 0.75, and 600 or more
      // gives 0.
      float retVolume = MathHelper.Clamp((MaxDistance - minDist) / MaxDistance, 0.0f, 1.0f);

      self.SetPanFixed(newPan);

      return retVolume;
    }

    /// <summary>
    /// The attribute also lets the empty catch receive corrupted-state exceptions, so a failing
    /// setter leaves the property unchanged instead of throwing.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    public static void SetVolumeFixed(this SoundEffectInstance self, float value)
    {
      try
      {
        self.Volume = value;
      }
      catch(Exception)
      {
      }
    }
    [HandleProcessCorruptedStateExceptions]
    public static void SetPitchFixed(this SoundEffectInstance self, float value)
    {
      try
      {
        self.Pitch = value;
      }
      catch (Exception)
      {
      }
    }
    [HandleProcessCorruptedStateExceptions]
    public static void SetPanFixed(this SoundEffectInstance self, float value)
    {
      try
      {
        self.Pan = value;
      }
      catch (Exception)
      {
      }
    }
  }
}
