/*
 * Per-worker state for visiting one slice of pixels: PixelStartIndex and PixelCount bound the
 * slice, Initialize marks it in use and draws a new Seed, and GetNextIndex steps through it in a
 * seed-driven order until HasPixels is false. Clear readies it for reuse. Interactions found along
 * the way queue in CheckedMainThreadActions.
 */
using System.Collections.Generic;
using System.Threading;

namespace Mist
{
  public class PixelThreadContext
  {
    public List<PixelActionFn>  SafeMainThreadActions    = new List<PixelActionFn>();
    public List<PixelActionFn>  CheckedMainThreadActions = new List<PixelActionFn>();
    public int                  PixelStartIndex          = 0;
    public int                  PixelCount               = 0;
    public int                  Index                    = 0;
    public PixelChunk           Chunk                    = null;
    public bool                 InUse                    = false;
    public int                  Frame                    = 0;
    public WaitCallback         Job                      = null;
    public int                  Seed                     = 0;
    public FastRandom           Rand                     = new FastRandom();
    public float                FrameTime                = 0.0f;
    public PixelGrid            Grid                     = null;

    public void AddAnyInteractions(Pixel sourcePixel, Pixel targetPixel, float? impactImpulse = null)
    {
      if (targetPixel == null)
      {
        return;
      }
      
      var interactions = Grid.GetInteractions(Rand, sourcePixel, targetPixel, impactImpulse);
      
      if (interactions != null)
      {
        CheckedMainThreadActions.AddRange(interactions);
      }
    }

    public void Initialize()
    {
      InUse = true;
      Seed  = Rand.NextInt32();
    }

    /// <summary>
    /// Offsets come from RandomSequence.Get2X with step, count and seed cast to ushort, so values
    /// above 65535 wrap; a full chunk's 16384 pixels fit.
    /// </summary>
    public int GetNextIndex()
    {
      var result = RandomSequence.Get2X((ushort)Index, (ushort)PixelCount, (ushort)Seed);
      Index++;
      return result + PixelStartIndex;
    }

    public bool HasPixels
    {
      get
      {
        return Index < PixelCount;
      }
    }

    /// <summary>
    /// Seed, Chunk, Frame and Grid keep their values.
    /// </summary>
    public void Clear()
    {
      PixelStartIndex = 0;
      PixelCount      = 0;
      Index           = 0;
      SafeMainThreadActions.Clear();
      CheckedMainThreadActions.Clear();
      InUse = false;
    }
  }
}
