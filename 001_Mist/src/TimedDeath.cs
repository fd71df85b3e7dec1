/*
 * Destroys the owning doodad whenever its required Timer component sends Finished.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
  [Dependency(typeof(Timer))]
  public class TimedDeath : DoodadComponent
  {
    public override void Initialize()
    {
      base.Initialize();
      ConnectToSelf<EmptyEvent>(Timer.Events.Finished, OnTimerFinished);
    }

    void OnTimerFinished(EmptyEvent e)
    {
      Owner.Destroy();
    }
  }
}
