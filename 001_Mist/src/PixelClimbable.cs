/*
 * Makes a pixel climbable. While attached, it adds one ghost collision and registers itself for
 * object collisions. Each touch by a doodad with a Climber adds one to that climber's count for
 * the frame.
 */
using System;
using System.Collections.Generic;

namespace Mist
{
  public class PixelClimbable : PixelComponent, IObjectCollider
  {

    public override string GetInfo(HashSet<Type> handledTypes)
    {
      return "Climbable";
    }

    public override void Initialize()
    {
      base.Initialize();

      ++Pixel.GhostCollisionCount;
      Pixel.ObjectCollisions.Add(this);
    }

    public override void Destroy()
    {
      base.Destroy();

      --Pixel.GhostCollisionCount;
      Pixel.ObjectCollisions.Remove(this);
    }

    public override float GetPerformanceCost()
    {
      return 1.2f;
    }

    public void OnObjectCollision(ObjectPixelCollision e)
    {
      var climber = e.Doodad.Get<Climber>();
      if (climber != null)
      {
        // The count is reset on the first contact of a new frame, so it holds only the current
        // frame's climbable pixels.
        if (climber.LastFrameId != e.Update.Frame)
        {
          climber.ClimbablePixelCount = 0;
          climber.LastFrameId = e.Update.Frame;
        }
        climber.ClimbablePixelCount++;
      }
    }


  }
}
