/*
 * Base for collision shapes. Initialize registers the collider in the space's Physics list.
 * Destroy unregisters it, takes itself out of each live contact's Contacts, and sends
 * CollisionEnded to that contact's doodad. Physics fills Contacts in both directions when a pair
 * starts touching, and uses each subclass's Aabb to order colliders.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Mist
{
  /// <summary>
  /// WorldCenter reads this doodad's Transform2D, so the shape cannot be placed without it.
  /// </summary>
  [Dependency(typeof(Transform2D))]
  [AutoSerialize]
  public abstract class Collider : DoodadComponent
  {
    [Property]
    [AutoSerialize]
    public Vector2 Offset;

    /// <summary>
    /// Colliders touching this one; each entry is mirrored in the other collider's set.
    /// </summary>
    public HashSet<Collider> Contacts = new HashSet<Collider>();

    /// <summary>
    /// The world position of Offset, where Physics centres the shape.
    /// </summary>
    public Vector2 WorldCenter
    {
      get { return Vector2.Transform(Offset, Doodad.Get<Transform2D>().ToWorld); }
    }

    public static class Events
    {
      public static readonly Event<CollisionEvent> CollisionStarted = new Event<CollisionEvent>();
      public static readonly Event<CollisionEvent> CollisionEnded = new Event<CollisionEvent>();
    }

    public override void Initialize()
    {
      base.Initialize();
      Physics physics = Space.Get<Physics>();
      physics.Colliders.Add(this);
    }

    public override void Destroy()
    {
      base.Destroy();
      Physics physics = Space.Get<Physics>();
      physics.Colliders.Remove(this);
      foreach (Collider contact in Contacts)
      {
        if (contact.IsAlive)
        {
          CollisionEvent args = new CollisionEvent();
          args.Collider1 = this;
          args.Collider2 = contact;
          args.Doodad1 = Doodad;
          args.Doodad2 = contact.Doodad;
          // From the contact's side the other collider is this one, so the Other fields point
          // here; only the contact's doodad is sent the event.
          args.OtherCollider = this;
          args.OtherDoodad = Doodad;
          contact.Contacts.Remove(this);
          contact.Doodad.SendEvent(physics, Events.CollisionEnded, args);
        }
      }
    }

    public abstract Aabb2D Aabb { get; }
  }
}
