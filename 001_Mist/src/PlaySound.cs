using System;
using Microsoft.Xna.Framework.Audio;

namespace Mist
{
  /// <summary>
  /// This is an example (and also just a nice utility).
  /// Whenever a PlaySound component is initialized (through Initialize
  /// or Deserialize), it will play the sound if it is not empty.
  /// </summary>
  [Dependency(typeof(SoundEmitter2D)), AutoSerialize]
  public class PlaySound : DoodadComponent
  {
    [Property, Nullable, AutoSerialize]
    public IHandle<ISoundResource> Sound;

    public override void Initialize()
    {
      base.Initialize();

      // Default or empty sounds are skipped, so a PlaySound with no sound set does nothing.
      if (SoundAssets.IsDefaultOrEmpty(Sound) == false)
      {
        // The SoundEmitter2D dependency ensures Get returns an emitter here.
        Get<SoundEmitter2D>().Play(Sound);
      }
    }
  }
}
