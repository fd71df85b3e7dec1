/*
 * Wraps a SoundEffectInstance with the mix values SoundActivity reads on each update: volume, pan,
 * pitch, fade and distance volume. Its constructor registers it in whichever activity, space and
 * emitter lists are given. Dispose stops and drops the effect, and SoundActivity's update then
 * removes the instance from those lists.
 */
using System;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace Mist
{
  public class SoundInstance : IDisposable
  {
    public SoundActivity SoundActivity;
    public SoundSpace SoundSpace;
    public SoundEmitter2D SoundEmitter;

    public bool IsMusic;

    public SoundEffectInstance Effect;

    public string Name;

    [Property]
    public float Volume = 1.0f;
    [Property]
    public float Pan = 0.0f;
    [Property]
    public float Pitch = 0.0f;
    [Property]
    public bool DisposeOnCompletion = true;

    bool IsLoopedInternal = false;
    [Property]
    public bool IsLooped
    {
      get
      {
        return IsLoopedInternal;
      }
      set
      {
        // Looping is passed to the effect unless it is a DynamicSoundEffectInstance, in which case
        // only the stored flag changes.
        if(Effect is DynamicSoundEffectInstance == false)
          Effect.IsLooped = value;

        IsLoopedInternal = value;
      }
    }

    /// <summary>
    /// Set by Apply3DFixed from the nearest listener's distance and multiplied into the volume on
    /// each update.
    /// </summary>
    internal float DistanceVolume = 1.0f;
    internal float FadeVolume = 1.0f;
    /// <summary>
    /// A negative value means no fade. FadeOutAndStop makes it positive, and SoundActivity then
    /// lowers FadeVolume on each update.
    /// </summary>
    internal float FadeTime = -1.0f;

    public bool IsDisposed
    {
      // True once Dispose has run or the effect is null or disposed, so check it before reading
      // State.
      get { return Disposed || Effect == null || Effect.IsDisposed; }
    }
    public SoundState State
    {
      get { return Effect.State; }
    }

    /// <summary>
    /// Set by Play. SoundActivity disposes only stopped instances that were started, so an instance
    /// that was created but never played stays alive.
    /// </summary>
    public bool WasStarted = false;
    bool Disposed = false;

    // Effect cannot be null!
    public SoundInstance(string name, SoundEffectInstance effect, SoundActivity activity, SoundSpace space, SoundEmitter2D emitter)
    {
      Name = name;
      Effect = effect;

      this.SoundActivity = activity;
      this.SoundSpace = space;
      this.SoundEmitter = emitter;

      if (activity != null) activity.Instances.Add(this);
      if (space != null) space.Instances.Add(this);
      if (emitter != null) emitter.Instances.Add(this);
    }
    ~SoundInstance()
    {
      Effect = null;
    }
    public void Apply3DFixed(AudioListener[] listeners, AudioEmitter emitter)
    {
      DistanceVolume = Effect.Apply3DFixed(listeners, emitter);
    }
    public static bool IsPlaying(SoundInstance instance)
    {
      return (instance != null) && (instance.Effect != null) && (instance.Effect.IsDisposed == false) && (instance.Effect.State == SoundState.Playing);
    }

    // IDisposable requirements
    public void Dispose()
    {
      if (IsDisposed)
        return;
      
      Effect.Stop();
      Effect = null;
      Disposed = true;
    }
    public void Pause()
    {
      Effect.Pause();
    }
    public void Play()
    {
      Effect.Play();
      WasStarted = true;
    }
    public void Resume()
    {
      Effect.Resume();
    }
    public void Stop()
    {
      if (IsDisposed)
        return;
      Effect.Stop();
    }
    public void Stop(bool immediate)
    {
      if (IsDisposed)
        return;
      Effect.Stop(immediate);
    }
    public void FadeOutAndStop(float time = 0.5f)
    {
      if (IsDisposed)
        return;

      // Times below 0.01 s are raised to 0.01, so the fade step in SoundActivity never divides by
      // zero or goes negative.
      if (time < 0.01f)
        time = 0.01f;

      FadeTime = time;
    }
  }
}
