namespace Mist
{
   /// <summary>
   /// A sound effect with its rolled volume, pitch and looping parameters
   /// </summary>
   public struct EvaluatedSound
   {
      public IHandle<SoundEffectResource> Sound;
      public float Volume;
      public float Pitch;
      public bool IsLooped;

      /// <summary>
      /// Creates a new instance of the defined sound effect
      /// </summary>
      public SoundInstance CreateInstance(SoundActivity activity, SoundSpace space, SoundEmitter2D emitter)
      {
         SoundInstance instance = null;
         // A missing handle or a missing value falls back to the None effect. This requires
         // SoundAssets to have already loaded it.
         if (Sound == null || Sound.Value == null)
         {
            instance = SoundAssets.NoneSoundEffect.Value.CreateInstance(activity, space, emitter);
         }
         else
         {
            instance = Sound.Value.CreateInstance(activity, space, emitter);
         }
         
         
         // The instance volume is set to the rolled value. This overrides the zero volume set by
         // the resource's CreateInstance.
         instance.Volume = Volume;
         instance.Pitch = Pitch;
         instance.IsLooped = IsLooped;

         return instance;
      }
   }
}
