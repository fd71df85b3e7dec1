/*
 * Repeating countdown driven by space updates. Its length is drawn once in Initialize from
 * LengthSeconds and LengthVariance, raised to zero if negative, and it can start at a random
 * point. When the added frame time reaches that length, it sends Finished and carries the
 * overshoot into the next cycle. Serialize also saves ActualLength and CurrentTime.
 */
using System;

namespace Mist
{
  public class Timer : DoodadComponent
  {
    [Property]
    public float LengthSeconds;
    [Property]
    public float LengthVariance = 0;
    [Property]
    public bool RandomizeStart = false;

    private float ActualLength;
    private float CurrentTime;

    /// <summary>
    /// One generator shared by every Timer.
    /// </summary>
    private static FastRandom Rand = new FastRandom();

    public float PercentCompleted
    {
      // A zero ActualLength, which Initialize can clamp to, counts as completed.
      get { return ActualLength > 0.0f ? CurrentTime / ActualLength : 1.0f; }
    }

    public static class Events
    {
      public static readonly Event<EmptyEvent> Finished = new Event<EmptyEvent>();
    }

    public override void Initialize()
    {
      base.Initialize();

      ActualLength = Rand.Variance(LengthSeconds, LengthVariance);
      if (ActualLength < 0.0f)
        ActualLength = 0.0f;
      if (RandomizeStart)
        CurrentTime = Rand.Range(0.0f, ActualLength);
      // Update events come from the space rather than this doodad, so the handler connects to
      // Space.
      ConnectTo<SpaceUpdateEvent>(Space, Space.Events.Update, OnSpaceUpdate);
    }

    private void OnSpaceUpdate(SpaceUpdateEvent e)
    {
      CurrentTime += e.ScaledFrameTime;
      if (CurrentTime >= ActualLength)
      {
        // Keeps the overshoot: a length of 2 and a time of 2.5 leave 0.5. If one frame spans
        // several lengths, Finished is still sent once. A zero length resets the time instead.
        if (ActualLength > 0.0f)
          CurrentTime %= ActualLength;
        else
          CurrentTime = 0.0f;
        SendEvent(this, Events.Finished, EmptyEvent.Null);
      }
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      serializer.Member("LengthSeconds", ref LengthSeconds, 5.0f);
      serializer.Member("LengthVariance", ref LengthVariance, 0.0f);
      serializer.Member("ActualLength", ref ActualLength, 5.0f);
      serializer.Member("CurrentTime", ref CurrentTime, 0.0f);
      serializer.Member("RandomizeStart", ref RandomizeStart, false);
    }
  }
}
