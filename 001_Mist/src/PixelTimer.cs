/*
 * A per-pixel timer that either wraps around or destroys its pixel when it runs out. Initialize
 * picks a randomized length, clamped at zero, and can start the timer at a random point.
 * PixelUpdate passes the chunk's TimerList to the grid's UpdateList, which runs UpdateTimerThread
 * with a thread context. Destruction is queued as a main-thread action instead of happening inside
 * the worker.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Mist
{
  public class PixelTimer : PixelIntrusiveBase<PixelTimer>
  {
    [Property]
    public float LengthSeconds;
    [Property]
    public float LengthVariance;
    [Property]
    public bool RandomizeStart;
    [Property]
    public bool DestroyOnFinish;

    public float ActualLength;
    public float CurrentTime;

    public const float PixelUpdateOrder = 9;

    public float PercentCompleted
    {
      // A zero length, which Initialize allows, counts as completed.
      get { return ActualLength > 0.0f ? CurrentTime / ActualLength : 1.0f; }
    }

    public override string GetInfo(HashSet<Type> handledTypes)
    {
      if (DestroyOnFinish)
      {
        return "Dies over time";
      }
      return null;
    }

    public override float GetPerformanceCost()
    {
      return 8;
    }

    public override void Initialize()
    {
      base.Initialize();

      // A negative result from Variance is clamped to 0.
      ActualLength = Pixel.Rand.Variance(LengthSeconds, LengthVariance);
      if (ActualLength < 0) ActualLength = 0;

      if (RandomizeStart)
      {
        CurrentTime = Pixel.Rand.Range(0, ActualLength);
      }
    }

    static void PixelUpdate(PixelUpdateInfo info)
    {
      var chunk = info.Chunk;

      info.Grid.UpdateList(
        chunk,
        chunk.TimerList,
        info.FrameTime,
        UpdateTimerThread);
    }


    static void UpdateTimerThread(object threadContext)
    {
      var context = (PixelThreadContext)threadContext;
      var chunk = context.Chunk;

      while (context.HasPixels)
      {
        var i = context.GetNextIndex();
        var timer = chunk.TimerList[i];

        // A timer at exactly zero when the step begins never destroys its pixel on that step. For
        // example, with ActualLength 0, the first step only advances the time and the next step
        // destroys the pixel.
        var wasZero = timer.CurrentTime == 0;
        timer.CurrentTime += context.FrameTime;

        if (timer.CurrentTime >= timer.ActualLength)
        {
          if (timer.DestroyOnFinish)
          {
            if (!wasZero)
            {
              // Pinned to the length so that PercentCompleted reads 1 while the destruction waits.
              timer.CurrentTime = timer.ActualLength;
              var pixel = timer.Pixel;
              context.CheckedMainThreadActions.Add(() =>
              {
                // The pixel may already be gone by the time the queued action runs.
                if (pixel.IsAlive)
                {
                  pixel.Destroy();
                }
              });
            }
          }
          else
          {
            // Keeps the overshoot: with a length of 5 and a time of 5.2, the timer resumes at 0.2.
            timer.CurrentTime = timer.ActualLength > 0.0f ? timer.CurrentTime % timer.ActualLength : 0.0f;
          }
        }

      }
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      serializer.Member("LengthSeconds", ref LengthSeconds, 5);
      serializer.Member("LengthVariance", ref LengthVariance, 0);
      serializer.Member("ActualLength", ref ActualLength, 5);
      serializer.Member("CurrentTime", ref CurrentTime, 0);
      serializer.Member("RandomizeStart", ref RandomizeStart, false);
      serializer.Member("DestroyOnFinish", ref DestroyOnFinish, false);
    }

    /// <summary>
    /// Chunk.TimerList is the list the base class adds this timer to and the one UpdateTimerThread
    /// walks.
    /// </summary>
    protected override List<PixelTimer> GetCurrentIntrusiveList()
    {
      return Chunk.TimerList;
    }



  }
}
