using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Mist
{
  /// <summary>
  /// For the most part, you should use the SoundEmitter2D as a SoundEmitter,
  /// as it is much easier to use and has all the basic functionality. As an
  /// alternative, you may use the SoundSpace as a SoundEmitter yourself, which
  /// allows you to play sounds without anything moving about in the space.
  /// </summary>
  public class SoundSpace : SpaceComponent
  {
    /// <summary>
    /// The list always holds at least one entry: a default listener at the origin until a real one
    /// is added.
    /// </summary>
    List<AudioListener> Listeners = new List<AudioListener>();
    AudioListener[] CachedList = null;
    /// <summary>
    /// True when the only entry is a default or dead listener that the next AddListener should
    /// replace.
    /// </summary>
    bool LastListenerDead = false;

    internal List<SoundInstance> Instances = new List<SoundInstance>();

    [Property]
    public float Volume;
    [Property]
    public float Pan = 0.0f;
    [Property]
    public float Pitch = 0.0f;

    public override void Initialize()
    {
      base.Initialize();

      // Always have a default listener.
      // We don't want AddListener to do this logic
      // because it would insert listeners in the wrong order
      // for the Listener to work properly.
      Listeners.Add(new AudioListener());
      LastListenerDead = true;
    }
    public AudioListener[] GetListeners()
    {
      // The array is rebuilt only after the listener list changes, so each update reads one shared
      // array.
      if (CachedList == null)
      {
        CachedList = Listeners.ToArray();
      }

      return CachedList;
    }
    public void AddListener(AudioListener listener)
    {
      // Clear out old default listener
      if (LastListenerDead == true)
      {
        // This drops the placeholder, including a real listener that was removed last, so the list
        // never holds both.
        Listeners.Clear();
        LastListenerDead = false;
      }

      // Clears the cached array so GetListeners rebuilds it with the new listener.
      CachedList = null;
      Listeners.Add(listener);
    }
    public void RemoveListener(AudioListener listener)
    {
      // Removing the last listener keeps it in the list, marked for replacement, so listener
      // lookups never see an empty set.
      if (Listeners.Count == 1)
      {
        // There can never be zero listeners for a space.
        // Zero is essentially checked for by a default listener at the
        // "zero" position.
        LastListenerDead = true;
      }
      else
      {
        CachedList = null;
        Listeners.Remove(listener);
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

    /// <summary>
    /// Plays a sound at a certain position
    /// </summary>
    /// <param name="resource">The resource to play</param>
    /// <param name="position">The place to play the sound from</param>
    public SoundInstance PlayAt(IHandle<ISoundResource> resource, Vector3 position)
    {
      if (Activity.RunMode == ActivityMode.Editor)
        return null;

      if (resource == null)
        return null;

      // A temporary emitter used only to set the pan and distance volume when the sound starts;
      // the position is not updated afterwards.
      AudioEmitter emitter = new AudioEmitter();
      emitter.Position = position;

      SoundActivity soundActivity = Activity.Get<SoundActivity>();

      SoundInstance instance = resource.Value.CreateInstance(soundActivity, this, null);

      instance.Apply3DFixed(GetListeners(), emitter);

      instance.Play();

      return instance;
    }
    /// <summary>
    /// Plays a non-3D sound, where no panning occurs.
    /// Volume is relegated only to the listener's and sound's volumes.
    /// </summary>
    /// <param name="resource">The resource to play</param>
    public SoundInstance PlayNon3D(IHandle<ISoundResource> resource)
    {
      if (Activity.RunMode == ActivityMode.Editor)
        return null;

      if (resource == null)
        return null;

      SoundActivity soundActivity = Activity.Get<SoundActivity>();

      // Apply3DFixed is not called here, so pan and distance volume keep their default values.
      SoundInstance instance = resource.Value.CreateInstance(soundActivity, this, null);

      instance.Play();

      return instance;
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
