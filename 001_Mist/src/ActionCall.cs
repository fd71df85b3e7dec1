/*
 * Calls a callback on its first run and completes on that same run.
 */
using System;

namespace Mist
{
  public class ActionCall : Action
  {
    public override void RunAction (float frameTime)
    {
      Callback();
      MarkAsCompleted();
    }

    public delegate void CallFn();

    CallFn Callback;
    public ActionCall(CallFn callback)
    {
      Callback = callback;
    }
  }
}
