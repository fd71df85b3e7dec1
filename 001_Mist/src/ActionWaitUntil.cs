/*
 * Checks a condition on every run and completes on the first run where it returns true.
 */
using System;

namespace Mist
{
  public class ActionWaitUntil : Action
  {
    public Func<bool> Condition; 
    public ActionWaitUntil(Func<bool> condition)
    {
      Condition = condition;
    }

    public override void RunAction (float frameTime)
    {
      if (Condition())
        MarkAsCompleted();
    }
  }
}
