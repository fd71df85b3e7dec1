using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Mist
{
   /// <summary>
   /// Provides the ability to load all sound resources
   /// </summary>
   [AutoSerialize]
   [Dependency(typeof(Assets))]
   public class SoundAssets : EngineComponent
   {
      //************************************
      // Properties

      /// <summary>
      /// The distance scale of sound
      /// </summary>
      [AutoSerialize]
      [Property]
      public float DistanceScale = 1.0f;

      /// <summary>
      /// The doppler scale of sound
      /// </summary>
      [AutoSerialize]
      [Property]
      public float DopplerScale = 0.01f;


      //************************************
      // Members

      /// <summary>
      /// .ogg or .wav none sound effect
      /// </summary>
      public static IHandle<SoundEffectResource> NoneSoundEffect;

      /// <summary>
      /// .soundcue none sound cue
      /// </summary>
      public static IHandle<SoundCueResource> NoneSoundCue;

      /// <summary>
      /// .ogg or .wav default sound effect
      /// </summary>
      public static IHandle<SoundEffectResource> DefaultSoundEffect;

      /// <summary>
      /// .soundcue default sound cue
      /// </summary>
      public static IHandle<SoundCueResource> DefaultSoundCue;

      /// <summary>
      /// Cached handle to the the asset manager
      /// </summary>
      private ComponentHandle<Assets> AssetManager;


      //************************************
      // Methods

      /// <summary>
      /// Initialize the sound resources
      /// </summary>
      public override void Initialize()
      {
         base.Initialize();
         // The global audio scales are set from the serialized properties once, at initialize.
         // Changing the properties afterwards has no effect.
         Microsoft.Xna.Framework.Audio.SoundEffect.DistanceScale = DistanceScale;
         Microsoft.Xna.Framework.Audio.SoundEffect.DopplerScale = DopplerScale;

         // Load all the default resource types
         Assets manager = AssetManager.Handle;
         manager.AddResourceInterface<ISoundResource>();
         manager.AddResourceInterface<SoundEffectResource>();
         // The .ogg and .wav formats both register under the SoundEffectResource interface above,
         // so callers can load either extension as the same handle type.
         manager.AddResourceType<OggSoundEffectResource>("ogg", "Sounds", LoadOggSoundEffectResource, null, false);
         manager.AddResourceType<WaveSoundEffectResource>("wav", "Sounds", LoadWaveSoundEffectResource, null, false);
         manager.AddDirectDataType<SoundCueResource>("soundCue", "Sound Cues", null);
      }

      /// <summary>
      /// Load the default sound resources
      /// </summary>
      public override void OnAllComponentsInitialized()
      {
         base.OnAllComponentsInitialized();

         // Load important sound resources
         Assets manager = AssetManager.Handle;
         // These need every component's Initialize to have run, so that the resource types above
         // are registered first.
         NoneSoundEffect = manager.LoadRequiredResource<SoundEffectResource>("Core\\None.ogg");
         NoneSoundCue = manager.LoadRequiredResource<SoundCueResource>("Core\\None.soundCue");
         DefaultSoundEffect = manager.LoadRequiredResource<SoundEffectResource>("Core\\Default.ogg");
         DefaultSoundCue = manager.LoadRequiredResource<SoundCueResource>("Core\\Default.soundCue");
      }

      /// <summary>
      /// Returns if a sound is the default sound (default or empty, the two identifiers that are statically available)
      /// </summary>
      public static bool IsDefaultOrEmpty(IHandle<ISoundResource> sound)
      {
         // Only reference identity is compared. A different handle that points at the default
         // asset is not treated as default, and NoneSoundEffect and NoneSoundCue are not covered.
         return sound == null || (object)sound == (object)DefaultSoundCue || (object)sound == (object)DefaultSoundEffect;
      }

      /// <summary>
      /// Refreshes the handles of the sound assets
      /// </summary>
      public override void RefreshHandles(RefreshInfo info)
      {
         base.RefreshHandles(info);
         AssetManager.RefreshSibling(info);
      }

      /// <summary>
      /// Loads a .ogg sound effect, decoding small files into memory and leaving larger files to be streamed
      /// </summary>
      public IHandle<Resource> LoadOggSoundEffectResource(ResourceIdentifier identifier, Assets assets, IHandle<Resource> previous)
      {
         IHandle<SoundEffectResource> handle;
         // On reload the existing handle is refilled in place, so holders of the old handle see
         // the new data.
         if (previous == null)
         {
            var resource = new OggSoundEffectResource();
            handle = (IHandle<SoundEffectResource>)(object)resource.Handle;
         }
         else
         {
            handle = (IHandle<SoundEffectResource>)previous;
         }

         using (SafeFileStream stream = assets.RawOpen(identifier, FileMode.Open, FileAccess.Read, FileShare.Read))
         {
            // Files under 64 KiB are fully decoded to 16-bit PCM in memory. Larger ones only
            // remember their file and are decoded while they play.
            if (stream.Length < 1024 * 64)
            {
               using (MemoryStream memoryStream = new MemoryStream())
               {
                  // The file is copied into memory so decoding does not depend on the file stream,
                  // which is closed when the using block ends.
                  stream.CopyTo(memoryStream);
                  using (NVorbis.VorbisReader reader = new NVorbis.VorbisReader(memoryStream, false))
                  {
                     MemoryStream resampled = new MemoryStream();

                     float[] floatBuffer = new float[1024 * 16];
                     // Each pass decodes up to 16384 interleaved floats and stops once the reader
                     // returns zero samples.
                     while (ReadSamplesIntoStream(reader, floatBuffer, resampled))
                     { 
                        // Do nothing
                     }

                     byte[] buffer = resampled.ToArray();
                     handle.Value.SoundEffect = new Microsoft.Xna.Framework.Audio.SoundEffect(buffer, reader.SampleRate, (Microsoft.Xna.Framework.Audio.AudioChannels)reader.Channels);
                     handle.Value.SoundEffect.Name = identifier.FullLibraryName;
                  }
               }
            }
            else
            {
               // SoundEffect is left untouched here. On a reload of a resource that was previously
               // small, the old in-memory effect therefore remains and still takes precedence in
               // CreateInstance.
               handle.Value.CompressedFile = identifier.File;
            }
         }

         return handle;
      }

      /// <summary>
      /// Reads samples of a vorbis reader into an intermediate memory stream
      /// </summary>
      public static bool ReadSamplesIntoStream(NVorbis.VorbisReader reader, float[] floatBuffer, MemoryStream ms)
      { 
         int count = reader.ReadSamples(floatBuffer, 0, floatBuffer.Length);

         for (int i = 0; i < count; ++i)
         {
            // The float sample is scaled to signed 16-bit with no clamping. For example, 0.5
            // becomes 16383.
            short tempShort = (short)(floatBuffer[i] * 32767.0f);
            // The low byte is written first, giving little-endian PCM.
            ms.WriteByte((byte)tempShort);
            ms.WriteByte((byte)(tempShort >> 8));
         }

         // This returns false only when the decoder produced no samples, which callers treat as
         // end of stream.
         return count > 0;
      }

      /// <summary>
      /// The default function for loading a wave sound effect resource
      /// </summary>
      public IHandle<Resource> LoadWaveSoundEffectResource(ResourceIdentifier identifier, Assets assets, IHandle<Resource> previous)
      {
         IHandle<SoundEffectResource> handle;
         if (previous == null)
         {
            var resource = new WaveSoundEffectResource();
            handle = (IHandle<SoundEffectResource>)(object)resource.Handle;
         }
         else
         {
            handle = (IHandle<SoundEffectResource>)previous;
         }

         using (SafeFileStream stream = assets.RawOpen(identifier, FileMode.Open, FileAccess.Read, FileShare.Read))
         {
            handle.Value.SoundEffect = Microsoft.Xna.Framework.Audio.SoundEffect.FromStream(stream);
            handle.Value.SoundEffect.Name = identifier.FullLibraryName;
         }

         return handle;
      }
   }
}
