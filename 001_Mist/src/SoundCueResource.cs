using System;
using System.Collections.Generic;

namespace Mist
{
   /// <summary>
   /// A resource that defines a random list of sounds, which can supply information about the probability that a sound will appear again in the list
   /// </summary>
   public class SoundCueResource : DirectDataResource, ISoundResource
   {
      [Property]
      private List<IHandle<SoundEffectResource>> RandomSounds;
      [Property]
      public float Volume;
      [Property]
      public float VolumeVariation;
      [Property]
      public float Pitch;
      [Property]
      public float PitchVariation;
      [Property]
      public bool IsLooping;

      /// <summary>
      /// Last played index 
      /// </summary>
      private int LastPlayedIndex = 0;

      /// <summary>
      /// random number generator
      /// </summary>
      private static FastRandom Random = new FastRandom();


      //************************************
      // Methods

      /// <summary>
      /// Static constructor
      /// </summary>
      static SoundCueResource()
      {
         Factory.AddCollectionType<List<IHandle<SoundEffectResource>>, IHandle<SoundEffectResource>>("SoundEffectList");
      }

      /// <summary>
      /// Serializes this sound cue
      /// </summary>
      public override void Serialize(SerialStream serializer)
      {
         serializer.Member("RandomSounds", ref RandomSounds, new List<IHandle<SoundEffectResource>>());
         serializer.Member("Volume", ref Volume, 0.5f);
         serializer.Member("VolumeVariation", ref VolumeVariation, 0.0f);
         serializer.Member("Pitch", ref Pitch, 0.0f);
         serializer.Member("PitchVariation", ref PitchVariation, 0.0f);
         serializer.Member("IsLooping", ref IsLooping, false);
      }

      /// <summary>
      /// Tests the sound effect
      /// </summary>
      [Property]
      public void Test()
      {
         // Each test evaluates a new roll, so repeated tests can pick different variations.
         var instance = Evaluate().CreateInstance(null, null, null);
         // No activity updates a test instance, so its effect gets the rolled volume here.
         instance.Effect.Volume = instance.Volume;
         instance.Play();
      }

      /// <summary>
      /// Evaluates sound's parameters by rolling a dice and translating it to parameters
      /// </summary>
      public EvaluatedSound Evaluate()
      {
         EvaluatedSound info;

         info.Volume = Random.Variance(Volume, VolumeVariation);
         info.Pitch = Random.Variance(Pitch, PitchVariation);
         info.IsLooped = IsLooping;

         if (RandomSounds.Count != 0)
         {
            int randomIndex = 0;
            // With more than one sound, up to three rolls try to avoid repeating the last index.
            // After three misses a repeat is accepted.
            if (RandomSounds.Count > 1)
            {
               for (int i = 0; i < 3; ++i)
               {
                  randomIndex = Random.RangeMaxExcluded(0, RandomSounds.Count);
                  if (randomIndex != LastPlayedIndex)
                  {
                     break;
                  }
               }
            }

            info.Sound = RandomSounds[randomIndex];
            // This is stored per cue resource, so all users of the same cue share the avoid-repeat
            // state.
            LastPlayedIndex = randomIndex;
         }
         else
         {
            // An empty list falls back to the default effect rather than to silence.
            info.Sound = SoundAssets.DefaultSoundEffect;
         }

         return info;
      }

      /// <summary>
      /// Creates a new instance of the defined sound effect
      /// </summary>
      public SoundInstance CreateInstance(SoundActivity activity, SoundSpace space, SoundEmitter2D emitter)
      {
         return Evaluate().CreateInstance(activity, space, emitter);
      }

      /// <summary>
      /// The volume of the soundEffect
      /// </summary>
      public float BaseVolume
      {
         get
         {
            return Volume;
         }
      }
   }
}
