/*
 * Runs one step of a timed task per frame and reports when it finishes. Run scales the frame time
 * by TimeScale and passes it to the subclass's RunAction. State moves from Inactive to Active,
 * which a group or sequence sets when the action is added, and then to Dead. Completing or
 * cancelling marks the action Dead and fires OnCompleted once.
 */
using Microsoft.Xna.Framework;
using System;

namespace Mist
{
  public abstract class Action
  {
    /// <summary>
    /// Multiplies every frame time in Run, e.g. 0.5 makes a 0.1 s frame count as 0.05 s.
    /// </summary>
    public float TimeScale = 1;

    internal enum State
    {
      Inactive, Active, Dead
    }

    internal State CurrentState = State.Inactive;
    public abstract void RunAction (float frameTime);

    public bool IsDead { get { return CurrentState == State.Dead; } }

    public delegate void CompletedFn (ActionResult result);
    public event CompletedFn OnCompleted = null;

    public void Run (float frameTime)
    {
      RunAction(frameTime * TimeScale);
    }

    public virtual void Cancel()
    {
      if (CurrentState == State.Inactive)
        throw new Exception("Cannot cancel an event that hasn't been started yet.");
      SendCompletedEvent(ActionResult.Cancelled);
    }

    protected void AttemptMarkAsCompleted(bool isCompleted)
    {
      if (isCompleted) MarkAsCompleted();
    }

    protected void MarkAsCompleted()
    {
      if (CurrentState != State.Active)
        throw new Exception("An action completed when it was not active");
      SendCompletedEvent(ActionResult.Success);
    }

    private void SendCompletedEvent(ActionResult result)
    {
      // Dead is set before the handlers run, so IsDead is already true inside them.
      CurrentState = State.Dead;
      if (OnCompleted != null)
      {
        OnCompleted.Invoke(result);
        // Handlers are dropped after one invocation, so a later completion notifies no one.
        OnCompleted = null;
      }
    }
  }
}
