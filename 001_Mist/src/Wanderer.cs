/*
 * Component with three editable wander settings; after base initialization it connects a handler
 * to its space's update event, and that handler's body is empty.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
  /**************************************************************************************************/
  public class Wanderer : DoodadComponent
  {
    [Property]
    public float MaxDistance;

    [Property]
    public float Speed;

    [Property]
    public float AngleDelta;

    public override void Initialize()
    {
      base.Initialize();

      ConnectTo<SpaceUpdateEvent>(Space, Mist.Space.Events.Update, OnSpaceUpdate);
    }

    void OnSpaceUpdate(SpaceUpdateEvent e)
    {
    }
  }
}
