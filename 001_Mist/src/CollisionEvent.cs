using Microsoft.Xna.Framework;

namespace Mist
{
  /// <summary>
  /// The same instance is sent to both doodads; OtherCollider and OtherDoodad are rewritten before
  /// each send to point at the other party.
  /// </summary>
  public class CollisionEvent : BaseEvent<CollisionEvent>
  {
    public Collider Collider1, Collider2;
    public Collider OtherCollider; //same as collide2 but more clear for handlers
    public Doodad Doodad1, Doodad2;
    public Doodad OtherDoodad; //same as above
    public bool Cancel;
  }
}
