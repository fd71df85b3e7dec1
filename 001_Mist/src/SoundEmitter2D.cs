/*
 * Places sounds at the sibling Transform2D's world position, using ZValue as the depth. On each
 * space update it moves an AudioEmitter there and re-applies nearest-listener pan and distance
 * volume to every owned instance. It also derives a clamped Doppler velocity from the frame's
 * movement and eases PostVolumeCurrent toward PostVolumeTarget. Play creates instances tied to
 * this emitter, the space's SoundSpace and the activity's SoundActivity, and SoundActivity reads
 * Volume and PostVolumeCurrent when mixing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Mist
{
  /// <summary>
  /// SoundEmitter2D is a SoundEmitter that uses a Transform2D to determine its
  /// position. Note that the SoundEmitter2D expects a transform to not be
  /// animated, so if using a Transform2D that gets its position from an
  /// Animation's cursor or something, you should try to make the emitter a
  /// sibling of the transform.
  /// </summary>
  [Dependency(typeof(Transform2D))]
  public class SoundEmitter2D : DoodadComponent
  {
    /// <summary>
    /// Filled by SoundInstance's constructor and pruned by SoundActivity when an instance is
    /// disposed.
    /// </summary>
    public List<SoundInstance> Instances = new List<SoundInstance>();
    public float PostVolumeTarget = 1.0f;
    public float PostVolumeCurrent = 1.0f;
    /// <summary>
    /// This is the fraction of the remaining gap closed per space update: easing from 1 toward 0 at
    /// 0.05 gives 0.95 after one update and about 0.36 after 20.
    /// </summary>
    public float PostVolumeSmoothing = 0.05f;

    AudioEmitter Emitter;
    ComponentHandle<Transform2D> Transform;

    [Property]
    public float DopplerScale;
    [Property]
    public float DopplerVelocityScale;
    [Property]
    public float MaxDopplerVelocity;

    [Property]
    public float Volume;
    [Property]
    public float Pan = 0.0f;
    [Property]
    public float Pitch = 0.0f;

    /// <summary>
    /// InvalidVector3 marks that no space update has run yet, and both Play and OnSpaceUpdate test
    /// for it.
    /// </summary>
    Vector3 LastPosition = MathEx.InvalidVector3;

    public override void Initialize()
    {
      base.Initialize();

      Emitter = new AudioEmitter();
      ConnectTo<SpaceUpdateEvent>(Space, Mist.Space.Events.Update, OnSpaceUpdate);
    }
    void OnSpaceUpdate(SpaceUpdateEvent e)
    {
      Transform2D trs = Transform.Handle;

      // On the first update there is no earlier position, so LastPosition takes the current one,
      // which gives zero velocity. Instances left unplayed by Play are started here.
      bool first = LastPosition == MathEx.InvalidVector3;

      Vector3 lastPos = Emitter.Position;
      
      Emitter.Position = new Vector3(trs.WorldPosition, trs.ZValue);

      if (first)
        LastPosition = Emitter.Position;
      else
        LastPosition = lastPos;

      Emitter.DopplerScale = DopplerScale;

      SoundSpace soundSpace = Space.Get<SoundSpace>();

      foreach (var instance in Instances)
      {
        instance.Apply3DFixed(soundSpace.GetListeners(), Emitter);

        if (first)
          instance.Play();
      }

      // Velocity is displacement per second: moving 0.5 units in a 1/60 s frame at scale 1 gives
      // 30, which a MaxDopplerVelocity of 10 clamps to length 10 in the same direction. A zero
      // frame time falls back to 1/60 s.
      Emitter.Velocity = (Emitter.Position - LastPosition) * DopplerVelocityScale;

      if (e.ScaledFrameTime > 0.0f)
      {
        Emitter.Velocity /= e.ScaledFrameTime;
      }
      else
      {
        Emitter.Velocity /= (1.0f / 60.0f);
      }

      if (Emitter.Velocity.Length() > MaxDopplerVelocity)
      {
        Emitter.Velocity = Vector3.Normalize(Emitter.Velocity);
        Emitter.Velocity *= MaxDopplerVelocity;
      }

      PostVolumeCurrent = MathHelper.Lerp(PostVolumeCurrent, PostVolumeTarget, PostVolumeSmoothing);
    }

    public override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);
      Transform.RefreshSibling(info);
    }

    /// <summary>
    /// Returns null in editor mode or for a null resource. Before the first update the instance
    /// gets its pan and volume from the emitter's default position and is not played; OnSpaceUpdate
    /// then starts it.
    /// </summary>
    public SoundInstance Play(IHandle<ISoundResource> resource)
    {
      if (Activity.RunMode == ActivityMode.Editor)
        return null;

      if (resource == null)
        return null;

      bool hasLastPosition = (LastPosition != MathEx.InvalidVector3);

      SoundSpace soundSpace = Space.Get<SoundSpace>();
      SoundActivity soundActivity = Activity.Get<SoundActivity>();

      SoundInstance instance = resource.Value.CreateInstance(soundActivity, soundSpace, this);

      instance.Apply3DFixed(soundSpace.GetListeners(), Emitter);

      if (hasLastPosition)
        instance.Play();
      
      return instance;
    }
    public override void Destroy()
    {
      base.Destroy();

      for (int i = 0; i < Instances.Count; ++i)
      {
        Instances[i].Dispose();
      }
    }
    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      serializer.Member("DopplerScale", ref DopplerScale, 1.0f);
      serializer.Member("DopplerVelocityScale", ref DopplerVelocityScale, 1.0f);
      serializer.Member("MaxDopplerVelocity", ref MaxDopplerVelocity, 10.0f);

      serializer.Member("Volume", ref Volume, 1.0f);
      serializer.Member("Pan", ref Pan, 0.0f);
      serializer.Member("Pitch", ref Pitch, 0.0f);
    }
  }
}
