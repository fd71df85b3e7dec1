/*
 * Completes once the frame times it has been run with add up to the delay.
 */
using System;

namespace Mist
{
  public class ActionDelay : Action
  {
    private float SecondsLeft;
    public ActionDelay (float delayInSeconds)
    {
      SecondsLeft = delayInSeconds;
    }

    public override void RunAction (float frameTime)
    {
      // Example: a 1 s delay run with 0.4 s frames completes on the third run (1 → 0.6 → 0.2 →
      // -0.2).
      SecondsLeft -= frameTime;
      if (SecondsLeft <= 0)
        MarkAsCompleted();
    }
  }
}
