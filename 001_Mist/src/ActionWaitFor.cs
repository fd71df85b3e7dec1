/*
 * Completes when another action completes or when a timeout runs out, whichever comes first.
 */
using System;

namespace Mist
{
  public class ActionWaitFor : Action
  {
    private float SecondsLeftTimeout;
    public ActionWaitFor (Action actionToWaitFor, float timeoutSeconds)
    {
      SecondsLeftTimeout = timeoutSeconds;
      actionToWaitFor.OnCompleted += delegate { MarkAsCompleted(); };
    }

    public override void RunAction (float frameTime)
    {
      // A negative timeout skips the countdown, so only the watched action can end the wait. A
      // timeout of 0 completes on the first run.
      if(SecondsLeftTimeout >= 0)
      {
        SecondsLeftTimeout -= frameTime;
        AttemptMarkAsCompleted(SecondsLeftTimeout <= 0);
      }
    }
  }
}
