/*
 * Activity-wide owner of sound instances that runs on every engine update. It walks the instance
 * list, disposes finished instances and unlinks disposed ones. For the rest, it recomputes the
 * effect's volume and pitch from the instance, its emitter, its sound space, this component's own
 * values and the global options. SoundInstance's constructor adds entries here, and this update
 * loop is also what removes them from the space and emitter lists.
 */
using System.Collections.Generic;

namespace Mist
{
  public class SoundActivity : ActivityComponent
  {
    internal List<SoundInstance> Instances = new List<SoundInstance>();

    [Property]
    public float Volume = 1.0f;
    [Property]
    public float Pan = 0.0f;
    [Property]
    public float Pitch = 0.0f;

    public override void Initialize()
    {
      base.Initialize();

      ConnectTo<EngineUpdateEvent>(Engine, Mist.Engine.Events.Update, OnEngineUpdate);
    }

    /// <summary>
    /// Volumes multiply and pitches add through each layer; for example, instance 0.8 × fade 0.5 ×
    /// distance 1 × emitter 1 × post 1 × space 1 × local 1 × sfx option 0.5 gives 0.2.
    /// </summary>
    internal void UpdateValidInstance(SoundInstance instance, float frameTime)
    {
      var effect = instance.Effect;

      if (instance.FadeTime > 0.0f)
      {
        // The fade is linear: with FadeTime 0.5 and a 1/60 s frame, each update removes about
        // 0.033, so the effect stops after about 30 frames.
        instance.FadeVolume -= (frameTime / instance.FadeTime);
        if (instance.FadeVolume < 0.0f)
        {
          instance.FadeVolume = 0.0f;
          instance.Stop();
        }
      }
      
      float targetVolume = (instance.Volume * instance.FadeVolume * instance.DistanceVolume);
      float targetPan = instance.Pan;
      float targetPitch = instance.Pitch;

      var emitter = instance.SoundEmitter;
      if (emitter != null)
      {
        targetVolume *= emitter.Volume * emitter.PostVolumeCurrent;
        targetPan += emitter.Pan;
        targetPitch += emitter.Pitch;
      }

      var soundSpace = instance.SoundSpace;
      if (soundSpace != null)
      {
        targetVolume *= soundSpace.Volume;
        targetPan += soundSpace.Pan;
        targetPitch += soundSpace.Pitch;
      }

      // Local overrides
      targetVolume *= Volume;
      targetPan += Pan;
      targetPitch += Pitch;

      // Global overrides
      Options opt = Options.GetOptions(Activity);
      if (instance.IsMusic)
      {
        targetVolume *= opt.ComputedMusicVolume;
      }
      else
      {
        targetVolume *= opt.ComputedSfxVolume;
      }

      // Volume is clamped to 0..1 and pitch to -1..1, the ranges SoundEffectInstance accepts.
      float finalVolume = Microsoft.Xna.Framework.MathHelper.Clamp(targetVolume, 0.0f, 1.0f);
      float finalPitch = Microsoft.Xna.Framework.MathHelper.Clamp(targetPitch, -1.0f, 1.0f);

      // The setters are called only when the clamped value differs, so unchanged sounds are not
      // rewritten every frame.
      if (effect.Volume != finalVolume)
      {
        effect.SetVolumeFixed(finalVolume);
      }
      if (effect.Pitch != finalPitch)
      {
        effect.SetPitchFixed(finalPitch);
      }
    }

    /// <summary>
    /// The index advances only when the entry is kept, because SwapErase moves the last entry into
    /// slot i, and that entry must be examined next.
    /// </summary>
    void OnEngineUpdate(EngineUpdateEvent e)
    {
      // We may be destroying sounds as we go so need to use a smarter loop
      for (int i = 0; i < Instances.Count; )
      {
        var inst = Instances[i];

        if (inst.IsDisposed == false)
        {
          // A stopped instance that was never played is kept and updated. A finished one is
          // disposed only if DisposeOnCompletion is set; otherwise it stays in the list without
          // updates.
          if (inst.WasStarted && inst.State == Microsoft.Xna.Framework.Audio.SoundState.Stopped)
          {
            if (inst.DisposeOnCompletion)
              inst.Dispose();
          }
          else
          {
            UpdateValidInstance(inst, e.FrameTime);
          }
        }

        if (inst.IsDisposed)
        {
          ContainerEx.SwapErase(Instances, i);

          if (inst.SoundSpace != null)
            inst.SoundSpace.Instances.Remove(inst);
          if (inst.SoundEmitter != null)
            inst.SoundEmitter.Instances.Remove(inst);
        }
        else
        {
          ++i;
        }
      }
    }
    public override void Destroy()
    {
      base.Destroy();

      foreach (var instance in Instances)
      {
        if (instance.IsDisposed == false)
          instance.Dispose();
      }
    }
    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      serializer.Member("Volume", ref Volume, 1.0f);
      serializer.Member("Pan", ref Pan, 0.0f);
      serializer.Member("Pitch", ref Pitch, 0.0f);
    }
  }
}
