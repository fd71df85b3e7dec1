/*
 * Drives an engine sound from the owner's PixelBody speed. Initialize starts EngineSound on the
 * SoundEmitter2D and records the instance's starting pitch and volume. It subscribes to space
 * updates only if playback returned an instance, and there both values rise with speed up to their
 * caps.
 */
using System;

using Microsoft.Xna.Framework;

namespace Mist
{
  /**************************************************************************************************/
  [Dependency(typeof(PixelBody))]
  [Dependency(typeof(SoundEmitter2D))]
  public class VehicleSounds : DoodadComponent
  {
    [Property]
    public IHandle<ISoundResource> EngineSound;

    [Property]
    public float PitchAddedBySpeed;

    [Property]
    public float VolumeAddedBySpeed;

    [Property]
    public float MaxPitch;

    [Property]
    public float MaxVolume;

    [Property]
    public float Smoothing;

    SoundInstance Instance;
    float StartingPitch;
    float StartingVolume;

    public override void Initialize()
    {
      base.Initialize();

      var emitter = Owner.Get<SoundEmitter2D>();

      if (emitter == null) return;

      Instance = emitter.Play(EngineSound);

      if (Instance == null) return;

      StartingPitch = Instance.Pitch;
      StartingVolume = Instance.Volume;

      ConnectTo<SpaceUpdateEvent>(Space, Mist.Space.Events.Update, OnSpaceUpdate);
    }

    void OnSpaceUpdate(SpaceUpdateEvent e)
    {
      var speed = Owner.Get<PixelBody>().LinearVelocity.Length();
      var vehicle = Owner.Get<Vehicle>();

      // A Vehicle that is not Controlled counts as stopped, which eases the sound back to its
      // starting pitch and volume; with no Vehicle the real speed is used.
      if (vehicle != null && vehicle.Controlled == false)
      {
        speed = 0.0f;
      }

      var pitch = Math.Min(StartingPitch + PitchAddedBySpeed * speed, MaxPitch);
      var volume = Math.Min(StartingVolume + VolumeAddedBySpeed * speed, MaxVolume);

      // Each frame moves a Smoothing fraction toward the target, so pitch 0 with target 0.5 and
      // Smoothing 0.2 becomes 0.1; the rate depends on frame count.
      Instance.Pitch = MathHelper.Lerp(Instance.Pitch, pitch, Smoothing);
      Instance.Volume = MathHelper.Lerp(Instance.Volume, volume, Smoothing);
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      serializer.Member("EngineSound", ref EngineSound);
      serializer.Member("PitchAddedBySpeed", ref PitchAddedBySpeed, 0.005f);
      serializer.Member("VolumeAddedBySpeed", ref VolumeAddedBySpeed, 0.001f);
      serializer.Member("MaxPitch", ref MaxPitch, 0.8f);
      serializer.Member("MaxVolume", ref MaxVolume, 0.8f);
      serializer.Member("Smoothing", ref Smoothing, 0.2f);
    }
  }
}
