/*
 * Runs queued actions one after another, passing frame time only to the action at the head.
 */
using System;
using System.Collections.Generic;

namespace Mist
{
  public class ActionSequence : Action
  {
    protected Queue<Action> Actions = new Queue<Action>();
    public void Add(Action action)
    {
      if (action.CurrentState != State.Inactive)
        throw new Exception("Attempt to add an action that was either active or dead");
      action.CurrentState = State.Active;
      Actions.Enqueue(action);
    }

    public override void Cancel()
    {
      base.Cancel();
      foreach (var action in Actions)
        action.Cancel();
      Actions.Clear();
    }
    
    public override void RunAction(float frameTime)
    {
      if (Actions.Count > 0)
      {
        Action action = Actions.Peek();
        // The frame on which a dead head is dequeued runs nothing. This leaves a one-run gap
        // between consecutive actions.
        if (action.IsDead)
          Actions.Dequeue();
        else
          action.Run(frameTime);
      }
      // An empty sequence completes on its first run. Otherwise it completes on the run that
      // dequeues the last action.
      AttemptMarkAsCompleted(Actions.Count == 0);
    }
  }
}
