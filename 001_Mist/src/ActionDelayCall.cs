/*
 * Counts the delay down like a plain delay and then invokes a callback.
 */
using System;

namespace Mist
{
  public class ActionDelayCall : Action
  {
    private float SecondsLeft;
    public delegate void CallFn();
    private CallFn Callback;
    public ActionDelayCall (float delayInSeconds, CallFn callback)
    {
      SecondsLeft = delayInSeconds;
      Callback = callback;
    }

    public override void RunAction (float frameTime)
    {
      SecondsLeft -= frameTime;
      if (SecondsLeft <= 0)
      {
        // The callback runs before completion, so OnCompleted handlers see its effects.
        Callback();
        MarkAsCompleted();
      }
    }
  }
}
