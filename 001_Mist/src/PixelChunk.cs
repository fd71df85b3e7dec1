/*
 * Holds one 128×128 square of a pixel grid: a flat row-major array of pixels, a list of the pixels
 * that take part in updates, and per-chunk sound state. Pixels enter through
 * InitializePixelInChunkThreaded, which derives their location from a world position and hands
 * them to SetPixelOnChunkUsingLocationThreaded. That method stores each one in the array and in
 * either InnerPixels or OneTimeUpdateColors. Serialize saves the array as runs of archetype
 * indices and rebuilds pixels the same way on load. Pixel code reports one-shot sound events into
 * a locked dictionary, and UpdateSounds, run on a staggered frame, turns those tallies and
 * per-archetype pixel counts into playing, fading and stopping sound instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Mist
{
  /// <summary>
  /// Plain field bundle with no behavior; its Context field carries the PixelChunkContext type
  /// defined below.
  /// </summary>
  public class ChunkAddData
  {
    public string FileName;
    public string FileNameEnding;
    public string SpaceFileName;
    public string SpaceContentName;
    public PixelChunkContext Context;
    public Assets Assets;
    public Space  Space;
    public Engine Engine;
    public ActivityMode RunMode;
    public ContentLibrary Library;
  }

  public sealed class PixelChunk : EventHandler, ISerialized, ISpaceReference, IActivityReference, IEngineReference
  {
    /// <summary>
    /// Log base 2 of PixelCount, the bit width of a flat pixel index: 16384 pixels gives 14.
    /// PixelCount is a const, so it is already set when this static initializer runs.
    /// </summary>
    public static readonly int BitsPerIndex = (int)Math.Log((float)PixelCount, 2);
    /// <summary>
    /// UpdateSounds does its work for a given chunk on one frame out of every this many.
    /// </summary>
    public static readonly int FramesForFullSoundUpdateCycle = 3;

    /// <summary>
    /// Chunk coordinate in chunk units; a pixel's world coordinate is Index * Size plus its local
    /// coordinate.
    /// </summary>
    public IntVec2                 Index            = new IntVec2();
    public const int               Size             = 128;
    public const int               PixelCount       = Size * Size;
    /// <summary>
    /// Row-major, indexed as x + y * Size; empty cells are null.
    /// </summary>
    public Pixel[]                 PixelArray2D     = new Pixel[PixelCount];
    /// <summary>
    /// Receives pixels whose meta sets ExcludeFromPixelList, in place of InnerPixels.
    /// </summary>
    public List<Pixel>             OneTimeUpdateColors = new List<Pixel>();
    /// <summary>
    /// Pixels that count toward performance cost and archetype sounds; each records its own slot
    /// here in IntrusiveInnerIndex.
    /// </summary>
    public List<Pixel>             InnerPixels      = new List<Pixel>();
    public Color[]                 Colors           = new Color[PixelCount];
    public Texture2D               Texture          = null;
    public int                     UpdateInterval;
    public DateTime                CreationDate     = DateTime.Now;
    public ConcurrentDictionary<string, Object> Storage = new ConcurrentDictionary<string, object>();
    public CountdownEvent          UnloadCountdownEvent = null;

    private const float            WaterPerformanceCost = 46.1f;
    public const float             MaxPerformanceCost   = 120848.375f;

    internal List<PixelSleeper>    SleeperList         = new List<PixelSleeper>();
    internal List<PixelMotion>     MotionActiveList    = new List<PixelMotion>();
    internal List<PixelMotion>     MotionSleepingList  = new List<PixelMotion>();
    internal List<PixelFluid>      FluidActiveList     = new List<PixelFluid>();
    internal List<PixelFluid>      FluidSleepingList   = new List<PixelFluid>();
    internal List<PixelGas>        GasActiveList       = new List<PixelGas>();
    internal List<PixelGas>        GasSleepingList     = new List<PixelGas>();
    internal List<PixelRubble>     RubbleActiveList    = new List<PixelRubble>();
    internal List<PixelRubble>     RubbleSleepingList  = new List<PixelRubble>();
    internal List<PixelAttractor>  AttractActiveList   = new List<PixelAttractor>();
    internal List<PixelAttractor>  AttractSleepingList = new List<PixelAttractor>();
    internal List<PixelTemperature>  TemperatureList   = new List<PixelTemperature>();
    internal List<PixelAbsorber>     AbsorbActiveList  = new List<PixelAbsorber>();
    internal List<PixelAbsorber>     AbsorbInactiveList = new List<PixelAbsorber>();
    internal List<PixelFlammable>  FlammableList       = new List<PixelFlammable>();
    internal List<PixelTimer>      TimerList           = new List<PixelTimer>();
    internal List<PixelCreator>    CreatorList         = new List<PixelCreator>();
    internal List<PixelWalker>     WalkerList          = new List<PixelWalker>();
    internal List<PixelEdgeWalker> EdgeWalkerList      = new List<PixelEdgeWalker>();
    internal List<PixelForceEffect> ForceList          = new List<PixelForceEffect>();
    internal List<PixelAbsorber>   AbsorbSources       = new List<PixelAbsorber>();
    internal List<PixelGrowOverTime> GrowOverTimeList  = new List<PixelGrowOverTime>();
    public Queue<Pixel> Trackers = new Queue<Pixel>();
    public PixelGrid               Grid             = null;
    public bool                    Loaded           = false;

    public static class Events
    {
      public static readonly Event<ChunkEvent> PreUpdate  = new Event<ChunkEvent>(false);
      public static readonly Event<ChunkEvent> PostUpdate = new Event<ChunkEvent>(false);
    }

    /// <summary>
    /// Space, Activity and Engine all resolve through Grid, so they throw until Grid is set by the
    /// two-argument constructor or by Serialize when reading.
    /// </summary>
    public Space      Space
    {
      get
      {
        return Grid.Space;
      }
    }

    public Activity   Activity
    {
      get
      {
        return this.Space.Activity;
      }
    }

    public Engine     Engine
    {
      get
      {
        return this.Activity.Engine;
      }
    }

    /// <summary>
    /// Corner and center positions scale the chunk's pixel-space origin by Grid.Scale; for Index
    /// (2,1) the bottom-left pixel is (256,128) and the top-right is (384,256) before scaling.
    /// </summary>
    public Vector2 WorldBottomLeft
    {
      get
      {
        return (Index * Size + new IntVec2(0, 0)) * Grid.Scale;
      }
    }

    public Vector2 WorldBottomRight
    {
      get
      {
        return (Index * Size + new IntVec2(Size, 0)) * Grid.Scale;
      }
    }

    public Vector2 WorldTopLeft
    {
      get
      {
        return (Index * Size + new IntVec2(0, Size)) * Grid.Scale;
      }
    }

    public Vector2 WorldTopRight
    {
      get
      {
        return (Index * Size + new IntVec2(Size, Size)) * Grid.Scale;
      }
    }

    public Vector2 WorldCenter
    {
      get
      {
        return (Index * Size + new IntVec2(Size / 2, Size / 2)) * Grid.Scale;
      }
    }

    /// <summary>
    /// Leaves Grid unset; reading through Serialize fills in Grid and Index from the
    /// PixelChunkContext on the serializer's context stack.
    /// </summary>
    public PixelChunk()
    {
      
    }

    public PixelChunk(PixelGrid grid, IntVec2 chunkIndex)
    {
      Grid  = grid;
      Index = chunkIndex;
    }

    /// <summary>
    /// Takes local coordinates in 0..Size-1 and returns null outside them as well as for an empty
    /// cell.
    /// </summary>
    public Pixel GetLocalPixelSafe(int x, int y)
    {
      if (x < 0 || x >= Size || y < 0 || y >= Size)
      {
        return null;
      }
      return PixelArray2D[x + y * Size];
    }

    /// <summary>
    /// Outside game mode, true when InnerPixels is non-empty, otherwise when the array holds a
    /// pixel that Serialize would write: non-null, with an archetype, without NotSaved.
    /// </summary>
    public bool CheckHasPixels()
    {
      if (this.Activity.RunMode == ActivityMode.Game)
      {
        return true; // can't do this check in game mode yet
      }

      if (InnerPixels.Count > 0)
      {
        return true;
      }

      foreach (var pixel in PixelArray2D)
      {
        if (pixel != null && pixel.Archetype != null && (pixel.Flags & (CompositionFlags.NotSaved)) == 0)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Lazily creates one T per storage name; GetOrAdd keeps a single stored value even if callers
    /// race, and the cast throws InvalidCastException if the name already holds another type.
    /// </summary>
    public T Get<T>(string storageName) where T : class, new()
    {
      return (T)Storage.GetOrAdd(storageName, (x) => new T());
    }

    /// <summary>
    /// Keys by the type's simple Name, so two types with the same name in different namespaces
    /// share one slot.
    /// </summary>
    public T Get<T>() where T : class, new()
    {
      return Get<T>(typeof(T).Name);
    }

    /// <summary>
    /// Sums each inner pixel's component costs plus a flat 0.5 per pixel: two pixels each with one
    /// component costing 1.0 give 3.0. Pixels in OneTimeUpdateColors are not counted.
    /// </summary>
    public float ComputePerformanceCost()
    {
      var         result                = 0.0f;

      foreach (var pixel in InnerPixels)
      {
        foreach (var component in pixel.Components)
        {
          result += ((PixelComponent)component).GetPerformanceCost();
        }
        result += 0.5f;
      }

      return result;
    }

    public string SaveToString()
    {
      // Serializes the chunk into memory and returns the bytes decoded as UTF-8.
      MemoryStream memoryStream = new MemoryStream();
      SerialStream.Serialize(this, memoryStream);
      return Encoding.UTF8.GetString(memoryStream.ToArray());
    }

    /// <summary>
    /// Per-archetype tally for one sound cycle plus the looping instances it drives; SoundInstances
    /// is kept the same length as the archetype's SoundRamps so slot x belongs to ramp x.
    /// LastValidFrame starts at int.MinValue to mean never.
    /// </summary>
    internal class ArchetypeSound
    {
      public int Count;
      public Vector2 WorldPositionSum;
      public AudioEmitter Emitter = new AudioEmitter();
      public int LastValidFrame = int.MinValue;
      public List<SoundInstance> SoundInstances = new List<SoundInstance>();
    }

    /// <summary>
    /// Tally and single instance for a one-shot sound event; StartTime starts at float.MinValue so
    /// the first play window counts as elapsed.
    /// </summary>
    internal class EventSound
    {
      public int Count;
      public Vector2 WorldPositionSum;
      public SoundInstance Instance;
      public AudioEmitter Emitter = new AudioEmitter();
      public float StartTime = float.MinValue;
    }

    internal Dictionary<IHandle<CloneableResource<Pixel>>, ArchetypeSound> SoundInfoByArchetype = new Dictionary<IHandle<CloneableResource<Pixel>>, ArchetypeSound>();
    internal Dictionary<IHandle<PixelSoundEventResource>, EventSound> SoundInfoByEvent = new Dictionary<IHandle<PixelSoundEventResource>, EventSound>();
    /// <summary>
    /// Called per pixel when a sound event fires; adds the pixel's real-world position to the
    /// event's running sum under a lock on the dictionary. A null event is ignored, but pixel must
    /// not be null.
    /// </summary>
    public void SoundEventOccurred(IHandle<PixelSoundEventResource> soundEvent, Pixel pixel)
    {
      if (soundEvent == null)
      {
        return;
      }

      var worldPosition = pixel.ParentGrid.PixelToRealWorldPosition(pixel.Location.WorldPosition);
      
      lock (SoundInfoByEvent)
      {
        EventSound soundInfo;
        if (!SoundInfoByEvent.TryGetValue(soundEvent, out soundInfo))
        {
          soundInfo = new EventSound();
          SoundInfoByEvent.Add(soundEvent, soundInfo);
        }

        soundInfo.Count++;
        soundInfo.WorldPositionSum += worldPosition;
      }     
    }

    /// <summary>
    /// A chunk runs only when Frame % 3 equals PositiveMod(Index.X + Index.Y, 3), so chunk (4,-2)
    /// runs on frames 2, 5, 8 and so on. It then tallies inner pixels by archetype, drives one-shot
    /// event sounds, and blends looping ramp sounds per archetype.
    /// </summary>
    public void UpdateSounds(SpaceUpdateEvent e)
    {
      // Update sound for each chunk at a different frame. It saves on processing.

      var globalSyncFrame = (e.Frame % FramesForFullSoundUpdateCycle);
      var individualSyncFrame = MathEx.PositiveMod((Index.X + Index.Y), FramesForFullSoundUpdateCycle);
      if (globalSyncFrame != individualSyncFrame)
      {
        return;
      }

      var grid = this.Grid;

      // Count and position sum give a centroid per archetype; they are cleared at the end of the
      // archetype loop below.
      foreach (var pixel in InnerPixels)
      {
        ArchetypeSound soundInfo;
        if (!SoundInfoByArchetype.TryGetValue(pixel.Archetype, out soundInfo))
        {
          soundInfo = new ArchetypeSound();
          SoundInfoByArchetype.Add(pixel.Archetype, soundInfo);
        }

        soundInfo.Count++;
        soundInfo.WorldPositionSum += grid.PixelToRealWorldPosition(pixel.Location.WorldPosition);
      }

      var soundSpace = grid.Space.Get<SoundSpace>();
      var soundActivity = grid.Activity.Get<SoundActivity>();
      var listeners = soundSpace.GetListeners();

      // Event tallies are not cleared every cycle; they keep growing and are reset only when the
      // play window has elapsed on an existing instance.
      foreach (var kv in SoundInfoByEvent)
      {
        var soundEvent = kv.Key.Value;
        var soundInfo = kv.Value;
        soundInfo.Emitter.DopplerScale = 0; // these sounds are all non-positional

        if (soundEvent.IsLooping)
        {
          // Continuous sounds can't be handled here.
          continue;
        }

        // event is one-shot
        var elapsed = (Math.Abs(e.TrueTimeAlive - soundInfo.StartTime) > soundEvent.TimeBetweenPlays);
        // Volume rises linearly with the tally between MinPixels and MaxPixels: with 10 and 50, a
        // count of 30 gives 0.5 before scaling by the event's Volume; when MinPixels is not below
        // MaxPixels it stays 1.
        var volume = 1.0f;
        if (soundEvent.MinPixels < soundEvent.MaxPixels)
        {
          volume = ((float)soundInfo.Count - soundEvent.MinPixels) / (soundEvent.MaxPixels - soundEvent.MinPixels);
        }
        volume = MathHelper.Clamp(volume, 0, 1);
        volume *= soundEvent.Volume;

        // After TimeBetweenPlays the instance reference is released and the tally restarts, so the
        // next play is judged on fresh counts.
        if (elapsed && soundInfo.Instance != null)
        {
          soundInfo.Instance = null;
          soundInfo.Count = 0;
          soundInfo.WorldPositionSum = Vector2.Zero;
        }

        // Starts a play at the centroid of the reported positions once the tally reaches
        // MinPixels; while an instance exists the emitter instead eases toward the centroid by
        // SoundPositionSmoothing.
        if (soundInfo.Count >= soundEvent.MinPixels && soundInfo.Count > 0)
        {
          var position = new Vector3(soundInfo.WorldPositionSum / soundInfo.Count, 0);
          if (soundInfo.Instance == null)
          {
            soundInfo.Emitter.Position = position;
            soundInfo.Instance = soundEvent.CreateInstance(soundActivity, soundSpace, null);
            soundInfo.Instance.Apply3DFixed(listeners, soundInfo.Emitter);
            soundInfo.Instance.Play();
            soundInfo.StartTime = e.TrueTimeAlive;
          }
          else
          {
            soundInfo.Emitter.Position = Vector3.Lerp(soundInfo.Emitter.Position, position, soundEvent.SoundPositionSmoothing);
          }
        }

        // While the instance plays, each cycle reapplies position and sets volume from the tally
        // scaled by grid.SoundEventVolume.
        if (SoundInstance.IsPlaying(soundInfo.Instance))
        {
          soundInfo.Instance.Apply3DFixed(listeners, soundInfo.Emitter);
          soundInfo.Instance.Volume = volume * grid.SoundEventVolume;
        }
      }

      foreach (var kv in SoundInfoByArchetype)
      {
        var soundInfo = kv.Value;
        var behavior  = kv.Key.Value.Meta.Get<PixelMeta>();

        // Keeps one instance slot per ramp so slot x lines up with SoundRamps[x].
        soundInfo.SoundInstances.Resize(behavior.SoundRamps.Count);

        if (soundInfo.Count > 0)
        {
          // Move the sound emitter toward the mid-point of all the pixels in the chunk of a matching archetype
          var position = new Vector3(soundInfo.WorldPositionSum / (float)soundInfo.Count, 0);
          // Eases toward the new centroid only if a ramp was active within two frames; otherwise
          // the emitter jumps there. The int.MinValue test keeps Math.Abs, which throws
          // OverflowException on int.MinValue, from seeing the wrapped result of Frame 0 minus an
          // unset LastValidFrame.
          if (e.Frame - soundInfo.LastValidFrame != int.MinValue && Math.Abs(e.Frame - soundInfo.LastValidFrame) <= 2)
          {
            soundInfo.Emitter.Position = Vector3.Lerp(soundInfo.Emitter.Position, position, behavior.SoundPositionSmoothing);
          }
          else
          {
            soundInfo.Emitter.Position = position;
          }
          soundInfo.Emitter.DopplerScale = 0; // these sounds are all non-positional
        }

        SoundInstance oldSoundInstance = null;
        PixelSoundRamp oldSoundRamp = null;
        SoundInstance newSoundInstance = null;
        PixelSoundRamp newSoundRamp = null;
        // Walks ramps in order: the first whose pixel range holds the count becomes old, the
        // second becomes new, and later matches are ignored; the last ramp also accepts counts
        // above its maximum. With ramps [0,100] and [50,200], a count of 80 picks both, and 150
        // picks only the second, as old.
        for (int x = 0; x < behavior.SoundRamps.Count; ++x)
        {
          var ramp = behavior.SoundRamps[x];
          var isValidRamp = false;

          // Read before any instance is created below, so a ramp whose instance is created in this
          // pass does not update LastValidFrame until a later cycle.
          var sampleInstance = soundInfo.SoundInstances[x];

          if (sampleInstance != null)
          {
            sampleInstance.Apply3DFixed(listeners, soundInfo.Emitter);
          }

          // Apply the range as the final sound if no match is found:
          bool isLastRamp = (x == behavior.SoundRamps.Count - 1);


          if (newSoundRamp == null && soundInfo.Count >= ramp.MinimumPixels && (soundInfo.Count <= ramp.MaximumPixels || isLastRamp))
          {
            if (oldSoundRamp == null)
            {
              oldSoundInstance = soundInfo.SoundInstances[x];
              if (oldSoundInstance == null)
              {
                // A matching ramp without an instance starts a looped instance at volume 0;
                // ApplySoundRamp then fades it in.
                oldSoundInstance = ramp.Sound.Value.CreateInstance(soundActivity, soundSpace, null);
                oldSoundInstance.IsLooped = true;
                oldSoundInstance.Volume = 0;
                oldSoundInstance.Apply3DFixed(listeners, soundInfo.Emitter);
                oldSoundInstance.Play();
                soundInfo.SoundInstances[x] = oldSoundInstance;
              }

              oldSoundRamp = ramp;
              isValidRamp = true;
            }
            else
            {
              newSoundInstance = soundInfo.SoundInstances[x];
              if (newSoundInstance == null)
              {
                newSoundInstance = ramp.Sound.Value.CreateInstance(soundActivity, soundSpace, null);
                newSoundInstance.IsLooped = true;
                newSoundInstance.Volume = 0;
                newSoundInstance.Apply3DFixed(listeners, soundInfo.Emitter);
                newSoundInstance.Play();
                soundInfo.SoundInstances[x] = newSoundInstance;
              }

              newSoundRamp = ramp;
              isValidRamp = true;
            }
          }

          if (sampleInstance != null)
          {
            if (isValidRamp == false)
            {
              // Ramps that no longer match fade toward silence and are stopped, disposed and their
              // slot cleared once volume drops below 0.001.
              sampleInstance.Volume = MathHelper.Lerp(sampleInstance.Volume, 0, behavior.SoundVolumeSmoothing) * grid.ContinuousSoundVolume;

              if (sampleInstance.Volume < 0.001f)
              {
                sampleInstance.Stop();
                sampleInstance.Dispose();
                soundInfo.SoundInstances[x] = null;
              }
            }
            else
            {
              soundInfo.LastValidFrame = e.Frame;
            }
          }
        }

        if (oldSoundRamp != null)
        {
          // One ramp, or two overlapping ones: each plays according to its own range
          ApplySoundRamp(oldSoundInstance, oldSoundRamp, soundInfo.Count, behavior, grid);
          if (newSoundRamp != null)
          {
            ApplySoundRamp(newSoundInstance, newSoundRamp, soundInfo.Count, behavior, grid);
          }
        }

        // Archetype tallies restart every cycle, unlike event tallies.
        soundInfo.WorldPositionSum = Vector2.Zero;
        soundInfo.Count = 0;
      }
    }

    /// <summary>
    /// Sets the instance's pitch and volume from where the pixel count falls in the ramp's range.
    /// </summary>
    static void ApplySoundRamp(SoundInstance instance, PixelSoundRamp ramp, int count, PixelMeta behavior, PixelGrid grid)
    {
      // Fraction of the way through the ramp's range, clamped to 0..1: with MinimumPixels 50,
      // MaximumPixels 150 and 100 pixels it is 0.5, giving a pitch halfway between the two ends
      // and a target of half ramp.Volume. Counts above the maximum, possible on the last ramp,
      // clamp to 1.
      var amount = ((float)count - ramp.MinimumPixels) / (ramp.MaximumPixels - ramp.MinimumPixels);
      amount = MathHelper.Clamp(amount, 0, 1);

      instance.Pitch = ramp.PitchAtMinimum + (ramp.PitchAtMaximum - ramp.PitchAtMinimum) * amount;

      var volume = ramp.Volume * amount;
      // Volume eases toward the target by SoundVolumeSmoothing and is then scaled by the grid's
      // continuous sound volume.
      instance.Volume = MathHelper.Lerp(instance.Volume, volume, behavior.SoundVolumeSmoothing) * grid.ContinuousSoundVolume;
    }

    /// <summary>
    /// Stores the pixel at its InnerIndex, replacing whatever held that cell, then files it in
    /// exactly one list. Location must already be filled in, as InitializePixelInChunkThreaded
    /// does.
    /// </summary>
    internal void SetPixelOnChunkUsingLocationThreaded(Pixel pixel)
    {
      PixelArray2D[pixel.Location.InnerIndex] = pixel;

      if (pixel.PixelMeta.ExcludeFromPixelList)
      {
        // -1 marks a pixel that is not in InnerPixels.
        pixel.IntrusiveInnerIndex = -1;
        pixel.Location.Chunk.OneTimeUpdateColors.Add(pixel);
      }
      else
      {
        // IntrusiveInnerIndex records the slot the pixel is about to occupy; the read-back check
        // throws if that slot then holds a different pixel.
        pixel.IntrusiveInnerIndex = InnerPixels.Count;
        InnerPixels.Add(pixel);
        if (InnerPixels[pixel.IntrusiveInnerIndex] != pixel)
        {
          throw new Exception("Pixel was not in proper place in the Chunk.InnerPixels list");
        }
      }
    }

    /// <summary>
    /// Stream layout: an archetype count, that many archetype handles, then runs of (local start
    /// position, archetype index, length) until the stream ends. Reading rebuilds pixels through
    /// InitializePixelInChunkThreaded; writing compresses the row-major array.
    /// </summary>
    public void Serialize(SerialStream serializer)
    {
      if (serializer.Mode == SerialMode.Reading)
      {
        // Loading
        var loadContext  = (PixelChunkContext)serializer.ContextStack.Peek();
        this.Grid        = loadContext.Grid;
        this.Index       = loadContext.Index;
        var archetypeCount = serializer.ReadValue<int>(0);
        var archetypeMap   = new Dictionary<int, IHandle<CloneableResource<Pixel>>>();
        for (int i = 0; i < archetypeCount; ++i)
        {
          var pixelName = serializer.ReadValue<IHandle<CloneableResource<Pixel>>>(null);
          // A handle that cannot be read falls back to the default block so later runs still find
          // an entry at this index.
          if (pixelName == null)
          {
            DebugEx.DoNotify("PixelChunk", "Unable to load pixel type, reverting to block", NotifyMode.ShowToDevelopers);
            pixelName = PixelAssets.DefaultBlock;
          }
          archetypeMap.Add(i, pixelName);
        }

        while (serializer.CanReadValue())
        {
          IntVec2 globalPosition = serializer.ReadValue<IntVec2>(new IntVec2(0, 0));
          var archetypeIndex = serializer.ReadValue<int>(0);
          var length      = serializer.ReadValue<int>(0);

          // Folds the position into 0..Size-1; C# % keeps the sign of the dividend, so -5 stays -5
          // and the check below lifts it to 123.
          globalPosition.X = globalPosition.X % Size;
          globalPosition.Y = globalPosition.Y % Size;

          if (globalPosition.X < 0)
          {
            globalPosition.X = globalPosition.X + Size;
          }

          if (globalPosition.Y < 0)
          {
            globalPosition.Y = globalPosition.Y + Size;
          }

          // An index missing from the table throws KeyNotFoundException.
          var archetypeHandle = archetypeMap[archetypeIndex];
          var context      = new PixelContext();
          context.Grid     = loadContext.Grid;
          context.Chunk    = this;

          var pixelWorldPosition = globalPosition + (this.Index * Size);

          // Lays the run out left to right, wrapping to the next row of this chunk when X reaches
          // a multiple of Size: for Index (1,0), start (126,0) and length 4, pixels land at world
          // (254,0), (255,0), (128,1), (129,1). The same test wraps for negative chunk indices,
          // since -128..-1 steps to 0.
          for (; length > 0; --length)
          {
            var archetype    = archetypeHandle.Value;
            var pixel        = archetype.CreateInstance(context);

            this.InitializePixelInChunkThreaded(pixel, pixelWorldPosition);

            ++pixelWorldPosition.X;

            if ((pixelWorldPosition.X % Size) == 0)
            {
              ++pixelWorldPosition.Y;
              pixelWorldPosition.X = pixelWorldPosition.X - Size;
            }
          }
        }
      }
      else
      {
        // Saving        
        HashSet<IHandle<CloneableResource<Pixel>>> archetypes = new HashSet<IHandle<CloneableResource<Pixel>>>();
        Dictionary<IHandle<CloneableResource<Pixel>>, int> archetypeMap = new Dictionary<IHandle<CloneableResource<Pixel>>, int>();
        // Same saved-pixel test as CheckHasPixels and the run loop below.
        foreach (var pixel in this.PixelArray2D)
        {
          if (pixel != null && pixel.Archetype != null && (pixel.Flags & (CompositionFlags.NotSaved)) == 0)
          {
            archetypes.Add(pixel.Archetype);
          }
        }

        // Indices follow the HashSet's enumeration order, and handles are written in that same
        // order, so index i maps back to the i-th handle on load.
        var archetypeIndex = 0;
        serializer.WriteValue(archetypes.Count);
        foreach (var archetype in archetypes)
        {
          serializer.WriteValue(archetype); // e.g. "Sand"
          archetypeMap.Add(archetype, archetypeIndex);
          ++archetypeIndex;
        }

        // Run-length encoding over the row-major array: a run starts at a saved pixel whose
        // archetype differs from the previous one and ends at an archetype change, an unsaved or
        // empty cell, or the end. Runs can carry across a row end, matching the reader's wrap:
        // Sand at (126,0), (127,0) and (0,1) is one run of length 3.
        IHandle<CloneableResource<Pixel>> lastArchetype = null;
        int current = 0;
        for (int y = 0; y < Size; ++y)
        {
          for (int x = 0; x < Size; ++x)
          {
            var pixel = this.PixelArray2D[x + (y * Size)];
            if (pixel != null && pixel.Archetype != null && (pixel.Flags & (CompositionFlags.NotSaved)) == 0)
            {
              if (lastArchetype != pixel.Archetype)
              {
                if (lastArchetype != null)
                {
                  serializer.WriteValue(current);
                  current = 0;
                }

                // The start position comes from the pixel's own InnerIndex, split into x = index %
                // Size and y = index / Size.
                var innerIndex = pixel.Location.InnerIndex;
                var globalPosition = new IntVec2(innerIndex % Size, innerIndex / Size);

                serializer.WriteValue(globalPosition);
                serializer.WriteValue(archetypeMap[pixel.Archetype]);
              }

              ++current;

              lastArchetype = pixel.Archetype;
            }
            else
            {
              if (lastArchetype != null)
              {
                serializer.WriteValue(current);
                current = 0;
                lastArchetype = null;
              }
            }
          }
        }

        // Closes the run still open at the last cell.
        if (lastArchetype != null)
        {
          serializer.WriteValue(current);
        }

      }

    }

    /// <summary>
    /// Derives chunk index and inner index from the world position, claims the pixel for this
    /// chunk, and throws for positions that belong to another chunk before placing it.
    /// </summary>
    internal void InitializePixelInChunkThreaded(Pixel pixel, IntVec2 worldPosition)
    {
      PixelGrid.ComputeLocationIndicesFromPosition(worldPosition, out pixel.Location);
      pixel.Location.Chunk = this;

      if (this.Index != pixel.Location.ChunkIndex)
      {
        throw new Exception("Given a world position that was outside the chunk");
      }

      SetPixelOnChunkUsingLocationThreaded(pixel);
    }
  }

  /// <summary>
  /// Read from the top of the serializer's context stack when a chunk is loaded, giving it its grid
  /// and chunk index.
  /// </summary>
  public class PixelChunkContext
  {
    public IntVec2     Index;
    public PixelGrid   Grid;
  }

  /// <summary>
  /// Payload for the chunk PreUpdate and PostUpdate events.
  /// </summary>
  public class ChunkEvent : BaseEvent<ChunkEvent>
  {
    public PixelChunk Chunk;
  }
}
