using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Mist
{
  [Dependency(typeof(CharacterMovement))]
  [Dependency(typeof(Transform2D))]
  [Dependency(typeof(Sprite))]
  public class Ai : DoodadComponent
  {
    public bool IsOverElement = false;

    public override void Initialize()
    {
      base.Initialize();

      this.ConnectTo(Space, Space.Events.Update, OnSpaceUpdate);
    }

    void OnSpaceUpdate(SpaceUpdateEvent e)
    {
      var sprite = Owner.Get<Sprite>();
      var movement = Owner.Get<CharacterMovement>();
      var maxPriority = int.MinValue;
      var ourWorldPosition = Owner.Get<Transform2D>().WorldPosition;
      // First pass decides which behaviours may run and finds the highest priority among them.
      for (int i = 0; i < Behaviors.Count; ++i)
      {
        var behavior = Behaviors[i];
        var doodad = behavior.Target.Doodad;
        var targetWorldPosition = behavior.TargetWorldPosition;

        var distance = Vector2.Distance(ourWorldPosition, targetWorldPosition);

        // Horizontal and vertical distances are used for jump large platform games
        var xDistance = Math.Abs(ourWorldPosition.X - targetWorldPosition.X);
        var yDistance = Math.Abs(ourWorldPosition.Y - targetWorldPosition.Y);
        // Main distance checking mode
        var mainDistance = distance;
        if (behavior.DistanceMode == DistanceMode.Horizontal)
          mainDistance = xDistance;
        else if (behavior.DistanceMode == DistanceMode.Vertical)
          mainDistance = yDistance;

        behavior.Distance = mainDistance;

        // Once started, a behaviour keeps running until RequiredRunningTime even if its target
        // leaves the distance range.
        bool forceRunThroughPause = behavior.IsRunningWithPause && behavior.RunningTime < behavior.RequiredRunningTime;

        behavior.ForceRun = behavior.AlwaysRun || forceRunThroughPause;

        // Should we pay attention to their radius?
        var checkDistanceToTrigger = mainDistance > behavior.MinDistanceToTarget && mainDistance < behavior.MaxDistanceToTarget;

        // Already running with pause? Then keep running until we hit max pause (so the thing doesn't like teleport if the target moves in and out of the behavior distance)
        behavior.ShouldRun = checkDistanceToTrigger;

        // Blocks a restart until DownTime reaches TimeBetweenNextRun, and stops a run once
        // RunningTime reaches MaxRunningTime.
        var checkPreviousTimeOrMaxTimeRunning =
          (!behavior.IsRunningWithPause && behavior.DownTime < behavior.TimeBetweenNextRun) ||
          (behavior.IsRunningWithPause && behavior.RunningTime >= behavior.MaxRunningTime);

        // If we're required to be over an element then see if we are
        if (behavior.RequireBeingOverElement != null)
        {
          var grid = Space.Get<PixelGrid>();
          var pixel = grid.GetPixelAtPosition(grid.RealToPixelWorldPosition(ourWorldPosition));
          // This replaces the timing result; standing on the required element clears a timing
          // block.
          if (pixel == null)
            checkPreviousTimeOrMaxTimeRunning = true;
          else
            checkPreviousTimeOrMaxTimeRunning = pixel.Archetype != behavior.RequireBeingOverElement;
        }

        // if there is an element we need to find then do a search
        if (behavior.LookForElement != null)
        {
          // select a random point around us and see if it falls on our overlap
          var grid = Space.Get<PixelGrid>();

          // Look for the element in a bunch of spots around us until we find it
          bool foundElement = false;
          for (int searchIndex = 0; searchIndex < behavior.ElementSearchesPerFrame; ++searchIndex)
          {
            // Move around our search point a bit
            var searchPosition = ourWorldPosition + grid.Rand.Vec2(behavior.ElementSearchRadius);

            // Priority to target position if we're close to it
            if (searchIndex == 0 && Vector2.Distance(behavior.TargetPosition, ourWorldPosition) < behavior.ElementSearchRadius)
              searchPosition = behavior.TargetPosition;

            var pixel = grid.GetPixelAtPosition(grid.RealToPixelWorldPosition(searchPosition));
            if (pixel != null)
            {
              if (pixel.Archetype == behavior.LookForElement)
              {
                // The target is moved only before the behaviour starts, so a running behaviour
                // keeps its position.
                if (behavior.IsRunningBehavior == false)
                  behavior.TargetPosition = searchPosition;
                foundElement = true;
                break;
              }
            }
          }

          // No match in ElementSearchesPerFrame probes blocks the behaviour this frame.
          if (foundElement == false)
            checkPreviousTimeOrMaxTimeRunning = true;
        }

        // Don't run if the timing or element checks failed
        if (checkPreviousTimeOrMaxTimeRunning == true)
          behavior.ShouldRun = false;
        
        // Update might be set to true in other modes, such as ForceRun, and it trumps any other rules
        behavior.ShouldRun |= behavior.ForceRun;

        // Only update if we're the max priority
        if (behavior.ShouldRun == true)
        {
          if (behavior.Priority > maxPriority)
            maxPriority = behavior.Priority;
        }
      }


      // Second pass runs, starts or ends each behaviour; all behaviours tied at the top priority
      // run together.
      for (int i = 0; i < Behaviors.Count; ++i)
      {
        var behavior = Behaviors[i];

        // If the behavior isn't currently forced, then only run if it's the max priority
        if(behavior.ForceRun == false)
        {
          if (behavior.Priority != maxPriority)
            behavior.ShouldRun = false;
        }

        // After the priority is checked, setup our event data
        Event.Distance = behavior.Distance;
        Event.TargetWorldPosition = behavior.TargetWorldPosition;
        Event.OurWorldPosition = ourWorldPosition;
        Event.Update = e;
        Event.Sprite = sprite;
        Event.Movement = movement;

        if (behavior.ShouldRun == true)
        {
          behavior.DelayTime += e.ScaledFrameTime;
          if (behavior.DelayTime >= behavior.DelayToStart)
          {
            // First initialize, then update with the current running time
            behavior.PrePauseTime += e.ScaledFrameTime;
            // Set the behavior's animation if one is specified
            if (sprite != null && behavior.Animation != null)
              sprite.Source = behavior.Animation;

            if (behavior.IsRunningWithPause == false)
            {
              // Reset our values
              behavior.RunningTime = 0;
              behavior.DownTime = 0;
              behavior.IsRunningWithPause = true;
            }
            // StartBehavior fires once PrePause has passed, then UpdateBehavior runs every frame
            // until it stops.
            if (behavior.PrePauseTime >= behavior.PrePause)
            {
              if (!behavior.IsRunningBehavior)
              {
                behavior.StartBehavior(Event);
                behavior.IsRunningBehavior = true;
              }
              behavior.UpdateBehavior(Event);
            }

            // Increment the amount of time we've been past the pause time
            behavior.RunningTime += e.ScaledFrameTime;
          }
        }
        else
        {
          behavior.DelayTime = 0;
          behavior.PrePauseTime = 0;
          if (behavior.IsRunningWithPause == true)
          {
            behavior.RunningTime = 0;
            behavior.DownTime = 0;
            behavior.IsRunningWithPause = false;
          }
          if (behavior.IsRunningBehavior == true)
          {
            // EndBehavior is called only for behaviours that were started.
            behavior.EndBehavior(Event);
            behavior.IsRunningBehavior = false;
          }
          // If we're past our required running time for normal pause updating set SL back to normal
          if (behavior.DownTime < behavior.PostPause)
          {
            if (sprite != null && behavior.Animation != null)
              sprite.Source = behavior.Animation;
          }

          // DownTime counts up while idle and is checked against TimeBetweenNextRun before the
          // next run.
          behavior.DownTime += e.ScaledFrameTime;
        }
      }
    }

    // Go through and see what modes of movement should be executed at any given point
    internal List<AiBehavior> Behaviors = new List<AiBehavior>();
    BehaviorEvent Event = new BehaviorEvent();

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);
    }
  }

  public class BehaviorEvent
  {
    public SpaceUpdateEvent Update;
    public float Distance;
    public Vector2 TargetWorldPosition;
    public Vector2 OurWorldPosition;
    public Sprite Sprite;
    public CharacterMovement Movement;
  }
}
