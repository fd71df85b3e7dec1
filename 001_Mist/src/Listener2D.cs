using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Mist
{
  /// <summary>
  /// Listener2D is a listener that uses a Transform2D to determine its
  /// position. Note that the Listener2D expects a transform to not be animated,
  /// so if using a Transform2D that gets its position from an Animation's
  /// cursor or something, you should try to make the listener a sibling of the
  /// transform.
  /// </summary>
  [Dependency(typeof(Transform2D))]
  public class Listener2D : DoodadComponent
  {
    AudioListener Listener;
    ComponentHandle<Transform2D> Transform;
    ComponentHandle<SoundSpace> Sounds;

    [Property]
    public float DopplerVelocityScale;
    [Property]
    public float MaxDopplerVelocity;

    Vector3 LastPosition = new Vector3();

    public override void Initialize()
    {
      base.Initialize();

      // The AudioListener is created here, so it exists before any handle callback can register it
      // with a SoundSpace.
      Listener = new AudioListener();
      ConnectTo<SpaceUpdateEvent>(Space, Mist.Space.Events.Update, OnSpaceUpdate);

      Space.OnRefreshHandles += RefreshHandles;

      // Registering and unregistering follows the remote handle, so the listener joins whichever
      // SoundSpace the handle finds next.
      Sounds.OnFound += delegate(SoundSpace sounds)
      {
        sounds.AddListener(Listener);
      };
      Sounds.OnLost += delegate(SoundSpace sounds)
      {
        sounds.RemoveListener(Listener);
      };

      // Called with a null event so the listener starts at the transform's position; velocity is
      // left untouched on this first pass.
      OnSpaceUpdate(null);
    }
    public override void Destroy()
    {
      base.Destroy();
      Space.OnRefreshHandles -= RefreshHandles;
    }
    void OnSpaceUpdate(SpaceUpdateEvent e)
    {
      Transform2D trs = Transform.Handle;
      // LastPosition is read before Position is overwritten, so the difference below covers
      // exactly one space update.
      LastPosition = Listener.Position;
      Listener.Position = new Vector3(trs.WorldPosition, trs.ZValue);

      if (e != null)
      {
        Listener.Velocity = (Listener.Position - LastPosition) * DopplerVelocityScale;

        // A zero scaled frame time (paused or zero time scale) falls back to one 60 Hz frame
        // instead of dividing by zero.
        if (e.ScaledFrameTime > 0.0f)
        {
          Listener.Velocity /= e.ScaledFrameTime;
        }
        else
        {
          Listener.Velocity /= (1.0f / 60.0f);
        }

        // The velocity is clamped to MaxDopplerVelocity; for example, a velocity of length 25 with
        // a maximum of 10 is scaled to length 10 in the same direction.
        if (Listener.Velocity.Length() > MaxDopplerVelocity)
        {
          Listener.Velocity = Vector3.Normalize(Listener.Velocity);
          Listener.Velocity *= MaxDopplerVelocity;
        }
      }
    }

    public override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);
      Transform.RefreshSibling(info);
      Sounds.RefreshRemote(info, Space);
    }
    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);
      // The third argument is the default value, used when the member is missing from the data.
      serializer.Member("MaxDopplerVelocity", ref MaxDopplerVelocity, 10.0f);
      serializer.Member("DopplerVelocityScale", ref DopplerVelocityScale, 1.0f);
    }
  }
}
