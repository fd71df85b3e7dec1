/*
 * Advances the owning doodad's actions on every space update, passing the space's scaled frame
 * time.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
  public class ActionUpdater : DoodadComponent
  {
    public override void Initialize()
    {
      base.Initialize();

      this.ConnectTo(Space, Space.Events.Update, OnSpaceUpdate);
    }

    void OnSpaceUpdate(SpaceUpdateEvent e)
    {
      Doodad.Actions.Run(e.ScaledFrameTime);
    }
  }
}
