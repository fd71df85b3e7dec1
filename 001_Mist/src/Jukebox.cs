using System;
using System.Collections.Generic;

namespace Mist
{
   /// <summary>
   /// A component that encapsulates playing a series of songs back to back
   /// </summary>
   public class Jukebox : ActivityComponent
   {
      [Property]
      public float FadeTime;
      [Property]
      public float FadeInOverlapTime;
      public SoundInstance CurrentSong { get; private set; }
      public IHandle<ISoundResource> CurrentSongResource { get; private set; }
      public List<SoundInstance> FadeOutSongs = new List<SoundInstance>();

      public float TargetVolume = 1.0f;

      /// <summary>
      /// Initialize the jukebox
      /// </summary>
      public override void Initialize()
      {
         base.Initialize();

         // Connect delegates
         this.ConnectTo<EngineUpdateEvent>(Engine, Mist.Engine.Events.FrameUpdate, OnFrameUpdate, null);
      }

      /// <summary>
      /// Destroys the jukebox
      /// </summary>
      public override void Destroy()
      {
         base.Destroy();
         if (CurrentSong != null)
         {
            CurrentSong.Dispose();
         }

         foreach (SoundInstance song in FadeOutSongs)
         {
            if (!song.IsDisposed)
            {
               song.Dispose();
            }
         }
      }

      /// <summary>
      /// Fade the jukebox music
      /// </summary>
      void OnFrameUpdate(EngineUpdateEvent e)
      {
         // FadeTime is in the same units as FrameTime. A full fade from 1 to 0 takes FadeTime, so
         // with a 3 second fade each 0.1 second frame changes volume by about 0.033.
         float changeVolume = e.FrameTime / FadeTime;
         float maxFadeOutVolume = 0.0f;
         for (int i = 0; i < FadeOutSongs.Count; )
         {
            SoundInstance song = FadeOutSongs[i];
            // A zero fade time silences fading songs at once and avoids using the infinite step
            // that comes from the division above.
            if (FadeTime == 0.0f)
            {
               song.Volume = 0.0f;
            }
            else
            {
               song.Volume = Math.Max(song.Volume - changeVolume, 0.0f);
            }
           
            if (song.Volume < 0.0001f)
            {
               song.Dispose();
               // Swap-erase does not advance i, because the swapped-in song now occupies slot i.
               FadeOutSongs.SwapErase(i);
            }
            else
            {
               ++i;
               maxFadeOutVolume = Math.Max(maxFadeOutVolume, song.Volume);
            }
         }

         if (CurrentSong != null)
         {
            // The new song starts fading in only when the loudest fading song has less than
            // FadeInOverlapTime of fade left. For example, volume 0.1 with a 3 second fade leaves
            // 0.3 seconds, which is below the 0.5 second default.
            if ((maxFadeOutVolume) * FadeTime < FadeInOverlapTime)
            {
               // The volume moves toward TargetVolume from either side, so changing the target
               // mid-song ramps smoothly.
               if (CurrentSong.Volume < TargetVolume)
               {
                  CurrentSong.Volume = Math.Min(CurrentSong.Volume + changeVolume, TargetVolume);
               }
               else
               {
                  CurrentSong.Volume = Math.Max(CurrentSong.Volume - changeVolume, TargetVolume);
               }
            }
            
         }
         else
         {
            CurrentSong = null;
         }
      }

      /// <summary>
      /// Plays a new song immediately, does nothing if the song already is being played
      /// </summary>
      public void Play(IHandle<ISoundResource> song, float volume)
      {
         // Do not play song if the engine is in video recording mode 
         if (this.Engine.Owner.VideoRecordingMode)
           return;

         // Do not play sound if in the editor
         if (Activity.RunMode == ActivityMode.Editor)
         {
            return;
         }

         if (song == null)
         {
            return;
         }

         // Target the song's volume
         TargetVolume = volume * song.Value.BaseVolume;

         // If the songs are identical, return
         if (CurrentSongResource == song)
         {
            return;
         }

         // If the song was playing, add it to the fade out
         if (SoundInstance.IsPlaying(CurrentSong))
         {
            FadeOutSongs.Add(CurrentSong);
         }

         // Start playing the new song
         SoundActivity soundActivity = Activity.Get<SoundActivity>();
         CurrentSongResource = song;
         CurrentSong = song.Value.CreateInstance(soundActivity, null, null);
         CurrentSong.IsLooped = true;
         CurrentSong.IsMusic = true;
         // The song starts silent and OnFrameUpdate raises it to TargetVolume.
         CurrentSong.Volume = 0.0f;
         CurrentSong.Play();
      }

      /// <summary>
      /// Serializes this jukebox.
      /// </summary>
      public override void Serialize(SerialStream serializer)
      {
         base.Serialize(serializer);
         serializer.Member("FadeTime", ref FadeTime, 3.0f);
         serializer.Member("FadeInOverlapTime", ref FadeInOverlapTime, 0.5f);
      }
   }
}
