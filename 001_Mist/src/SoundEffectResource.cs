using Microsoft.Xna.Framework.Audio;
using NVorbis;
using System;
using System.IO;

namespace Mist
{
   /// <summary>
   /// A resource that defines a single sound effect
   /// </summary>
   public class SoundEffectResource : Resource , ISoundResource
   {
      /// <summary>
      /// the encapsulated implementation of a sound effect
      /// </summary>
      public Microsoft.Xna.Framework.Audio.SoundEffect SoundEffect;

      /// <summary>
      /// The file for this resource, if it is compressed
      /// </summary>
      public System.IO.FileInfo CompressedFile;

      /// <summary>
      /// The instance played while testing
      /// </summary>
      private SoundInstance TestingInstance;

      /// <summary>
      /// Tests the sound effect
      /// </summary>
      [Property]
      public void Test()
      {
         TestingInstance = CreateInstance(null, null, null);
         // No activity updates a test instance, so its effect gets the volume here.
         TestingInstance.Effect.Volume = BaseVolume;
         TestingInstance.Play();
      }

      /// <summary>
      /// Stops the testing
      /// </summary>
      [Property]
      public void Stop()
      {
         if (TestingInstance != null)
         {
            TestingInstance.Stop();
            TestingInstance = null;
         }
      }

      /// <summary>
      /// Releases the sound effect
      /// </summary>
      ~SoundEffectResource()
      {
         SoundEffect = null;
         TestingInstance = null;
      }

      /// <summary>
      /// Creates a new instance of the defined sound effect
      /// </summary>
      public SoundInstance CreateInstance(SoundActivity activity, SoundSpace space, SoundEmitter2D emitter)
      {
         DynamicSoundBuffer dynamicBuffer = null;
         SoundEffectInstance instance = null;
         // An in-memory effect is preferred. Only when it is null is the compressed file streamed,
         // and in that case CompressedFile must be set.
         if (SoundEffect != null)
         {
            instance = SoundEffect.CreateInstance();
         }
         else
         {
            dynamicBuffer = new DynamicSoundBuffer();
            FileStream oggStream = CompressedFile.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
            // The reader is given ownership of the stream through the true argument. The buffer
            // also keeps the stream so it can rewind for looping.
            NVorbis.VorbisReader decoder = new NVorbis.VorbisReader(oggStream, true);
            Microsoft.Xna.Framework.Audio.AudioChannels channels = (Microsoft.Xna.Framework.Audio.AudioChannels)decoder.Channels;

            Microsoft.Xna.Framework.Audio.DynamicSoundEffectInstance dynamicSound = new Microsoft.Xna.Framework.Audio.DynamicSoundEffectInstance(decoder.SampleRate, channels);
            // The instance's finalizer is suppressed, so its release relies on explicit disposal.
            GC.SuppressFinalize(dynamicSound);
            dynamicSound.BufferNeeded += dynamicBuffer.OnBufferNeeded;
            dynamicBuffer.DynamicInstance = dynamicSound;
            dynamicBuffer.Decoder = decoder;
            dynamicBuffer.OggStream = oggStream;
            instance = dynamicSound;
         }
        
         // The instance starts silent. Callers set the real volume, or fade in as Jukebox does.
         instance.Volume = 0.0f;
         SoundInstance soundInstance = new SoundInstance(Identifier.FullLibraryName, instance, activity, space, emitter);

         if (dynamicBuffer != null)
         {
            // The buffer needs the owning SoundInstance to read IsLooped when the decoder runs
            // out.
            dynamicBuffer.SoundInstance = soundInstance;
         }

         return soundInstance;
      }

      /// <summary>
      /// The volume of the soundEffect
      /// </summary>
      public float BaseVolume
      {
         get
         {
            return 1.0f;
         }
      }
   }

   /// <summary>
   /// A resource type that wraps a .ogg sound asset
   /// </summary>
   public class OggSoundEffectResource : SoundEffectResource
   {
   }

   /// <summary>
   /// A resource type that wraps a .wav sound asset
   /// </summary>
   public class WaveSoundEffectResource : SoundEffectResource
   {
   }
}
