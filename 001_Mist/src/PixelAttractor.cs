/*
 * Pulls a moving pixel toward nearby pixels that match a tag condition. It samples random offsets
 * inside a square window and adds velocity toward each match. PixelUpdate hands the chunk's active
 * attractor list to the grid's UpdateList, which runs UpdateAttractionThread with a
 * PixelThreadContext. Each attractor reads its tuning from the PixelAttractorMeta at its own index
 * in the pixel's meta, and writes only to the sibling PixelMotion held in Motion. Sleeping
 * attractors are kept in a separate chunk list named by GetIntrusiveLists.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Mist
{
  [Dependency(typeof(PixelMotion))]
  public class PixelAttractor : PixelSleepableBase<PixelAttractor>
  {
    /// <summary>
    /// Handle to the sibling PixelMotion that the Dependency attribute requires; RefreshHandles
    /// keeps it current, and the update thread reads its Handle to change velocity.
    /// </summary>
    internal ComponentHandle<PixelMotion> Motion;

    public const float PixelUpdateOrder = 4;

    public override string GetInfo(HashSet<Type> handledTypes)
    {
      // The meta is looked up by this component's index, so each attractor on a pixel pairs with
      // exactly one PixelAttractorMeta entry.
      var attractMeta = Pixel.PixelMeta.GetSameIndex<PixelAttractorMeta>(this);
      return "Attracted to " + attractMeta.AttractTagCondition.ToString(PixelMeta.GetFriendlyTagName);
    }

    public override float GetPerformanceCost()
    {
      return 10.0f;
    }

    public override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);
      Motion.RefreshSibling(info);
    }

    private static void PixelUpdate(PixelUpdateInfo info)
    {
      var chunk = info.Chunk;
      info.Grid.UpdateList(chunk, chunk.AttractActiveList, info.FrameTime, UpdateAttractionThread);
    }

    private static void UpdateAttractionThread(object threadContext)
    {
      var container = (PixelThreadContext)threadContext;
      var chunk = container.Chunk;
      var grid = container.Grid;

      while (container.HasPixels)
      {
        var index = container.GetNextIndex();

        var attractor = chunk.AttractActiveList[index];
        var pixel = attractor.Pixel;
        var meta = pixel.PixelMeta.GetSameIndex<PixelAttractorMeta>(attractor);

        var motion = attractor.Motion.Handle;
        // A frozen motion skips the whole attractor, including its random searches for that frame.
        if (motion.Frozen) continue;

        for (var i = 0; i < meta.SearchesPerFrame; ++i)
        {
          // RangeMaxIncluded includes both ends, so with the default radius of 4 the window is 9
          // by 9 cells, and the offset (0,0) can land on the pixel itself.
          var x = container.Rand.RangeMaxIncluded(-meta.SearchRadius, meta.SearchRadius);
          var y = container.Rand.RangeMaxIncluded(-meta.SearchRadius, meta.SearchRadius);
          
          var loc = pixel.Location.WorldPosition + new IntVec2(x, y);
          var foundPixel = grid.GetPixelAtPosition(loc);
          if (foundPixel == null) continue;

          if (!meta.AttractTagCondition.Evaluate(foundPixel, null)) continue;

          var velocity = new Vector2(x, y);
          var length = velocity.Length();
          // A zero-length offset stays a zero vector, which avoids dividing by zero and adds no
          // push.
          if (length != 0) velocity /= length;
          // Dividing by SearchesPerFrame spreads one impulse over the probes: with impulse 300, 2
          // searches and a frame time of 0.016, each hit adds 2.4 along the unit direction, at
          // most 4.8 per frame.
          motion.Velocity += velocity * meta.AttractImpulse * container.FrameTime / meta.SearchesPerFrame;
        }
      }
    }

    protected override void GetIntrusiveLists(
      out List<PixelAttractor> activeList,
      out List<PixelAttractor> sleepingList)
    {
      activeList = Chunk.AttractActiveList;
      sleepingList = Chunk.AttractSleepingList;
    }

  }
}
