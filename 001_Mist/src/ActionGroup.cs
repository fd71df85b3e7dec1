/*
 * Runs all of its children side by side on each frame and removes the dead ones. It completes once
 * no children remain.
 */
using System;
using System.Collections.Generic;

namespace Mist
{
  public class ActionGroup : Action
  {
    protected List<Action> Actions = new List<Action>();

    protected virtual bool CanDie { get { return true; } }

    public void Add(Action action)
    {
      if (action.CurrentState != State.Inactive)
        throw new Exception("Attempt to add an action that was either active or dead");
      action.CurrentState = State.Active;
      Actions.Add(action);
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
      // After an erase, i is not advanced, so the element now at i is checked next.
      for (int i = 0 ; i < Actions.Count ; )
      {
        Action action = Actions[i];
        if (action.IsDead)
          Actions.SwapErase(i);
        else
        {
          action.Run(frameTime);
          ++i;
        }
      }
      // A child that dies this frame is removed only on the next pass, so the group outlives its
      // last child by one run. An empty group completes on its first run.
      var zeroCounts = Actions.Count == 0;
      if (CanDie)
        AttemptMarkAsCompleted(zeroCounts);
    }
  }
}
