using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Mist
{
  //Performance: sort on min x, early out on max x
  public class Physics : SpaceComponent
  {
    /// <summary>
    /// Events are queued during the sweep and sent only after it ends, so handlers never run while
    /// the lists and contact sets are being walked.
    /// </summary>
    private List<CollisionEvent> ToSendList = new List<CollisionEvent>();

    public List<Collider> Colliders = new List<Collider>();
    /// <summary>
    /// Earlier colliders in sorted order whose max X may still reach later colliders.
    /// </summary>
    private List<Collider> TestColliders = new List<Collider>();
    /// <summary>
    /// Contact removals are deferred because a HashSet cannot be modified while it is being
    /// enumerated.
    /// </summary>
    private List<KeyValuePair<Collider, Collider>> RemoveColliders = new List<KeyValuePair<Collider, Collider>>();

    public override void Initialize()
    {
      base.Initialize();
      ConnectToSelf<SpaceUpdateEvent>(Space.Events.Update, OnSpaceUpdate);
    }

    public int Sorter(Collider a, Collider b)
    {
      Aabb2D aAabb = a.Aabb;
      return aAabb.Min.X.CompareTo(b.Aabb.Min.X);
    }

    public void OnSpaceUpdate(SpaceUpdateEvent e)
    {
      // The sweep needs ascending Min.X; each collider is then tested only against earlier
      // colliders still in TestColliders.
      Colliders.Sort(Sorter);

      //test every collider against all others for collisions
      for(int index = 0; index < Colliders.Count; ++index)
      {
        Collider collider1 = Colliders[index];
        if (!collider1.Active)
          continue;

        //test ourselves with all the tests (x sorted)
        int i = 0;
        while (i < TestColliders.Count)
        {
          Collider collider2 = TestColliders[i];
          if (!collider2.Active)
            continue;

          //early out here, if there's no more order do nothing cleanup list
          //test x axis first then we know we can't collide among all of these tests
          if (collider1.Aabb.Min.X > collider2.Aabb.Max.X)
          {
            // Later colliders have an even larger Min.X, so collider2 can never overlap them and
            // is dropped. SwapErase moves another entry into slot i, so i is not advanced.
            ContainerEx.SwapErase(TestColliders, i);
          }
          //if we're overlapping in x axis just do a single box test
          else
          {
            //check for collision and handle event sending
            if(IsColliding(collider1, collider2))
            {
              // A started event is queued only for a new pair; pairs already touching stay silent
              // until they separate.
              if (!collider1.Contacts.Contains(collider2))
              {
                //add entry to the to send list
                CollisionEvent args = new CollisionEvent();
                args.Collider1 = collider1;
                args.Collider2 = collider2;
                args.Doodad1 = collider1.Doodad;
                args.Doodad2 = collider2.Doodad;

                //add colliders to each others list
                collider1.Contacts.Add(collider2);
                collider2.Contacts.Add(collider1);

                args.EventType = Collider.Events.CollisionStarted;
                ToSendList.Add(args);
              }
            }
            ++i;
          }
        }

        //add us to the temp test colliders list
        TestColliders.Add(collider1);
      }

      //clear the world test colliders for next pass
      TestColliders.Clear();

      //send ended collision events for non colliders that are still in contacts list
      foreach(Collider collider1 in Colliders)
      {
        // Each pair sits in both contact sets, so this pass visits it from both sides.
        foreach(Collider collider2 in collider1.Contacts)
        {
          //Check for deleted contacts
          if (!collider2.IsAlive)
          {
            RemoveColliders.Add(new KeyValuePair<Collider, Collider>(collider1, collider2));
          }
          //Finally check not colliding
          else if (!IsColliding(collider1, collider2))
          {
            //add end event and remove
            CollisionEvent args = new CollisionEvent();
            args.Collider1 = collider1;
            args.Collider2 = collider2;
            args.Doodad1 = collider1.Doodad;
            args.Doodad2 = collider2.Doodad;

            RemoveColliders.Add(new KeyValuePair<Collider, Collider>(collider1, collider2));

            args.EventType = Collider.Events.CollisionEnded;
            // Like the started event, the ended event is sent once per pair.
            if (!RemoveColliders.Contains(new KeyValuePair<Collider, Collider>(collider2, collider1)))
              ToSendList.Add(args);
          }
        }
      }

      //cleanup the collider lists by removing the contacts
      foreach(KeyValuePair<Collider, Collider> pair in RemoveColliders)
      {
        // This removes only pair.Key's side; the other side is handled when its own pass adds the
        // reverse pair.
        pair.Key.Contacts.Remove(pair.Value);
      }

      RemoveColliders.Clear();

      //send any collison events and clear the send list
      foreach(CollisionEvent args in ToSendList)
      {
        //Dispatch the event on each doodad 
        args.OtherCollider = args.Collider2;
        args.OtherDoodad = args.Doodad2;
        // The first doodad sees Collider2 as the other party, and the second doodad sees
        // Collider1.
        args.Doodad1.SendEvent(this, args.EventType, args);
        
        //swap args and dispatch to the second doodad
        args.OtherCollider = args.Collider1;
        args.OtherDoodad = args.Doodad1;
        args.Doodad2.SendEvent(this, args.EventType, args);
      }

      ToSendList.Clear();
    }

    /// <summary>
    /// Pairs that are not box/box, box/circle or circle/circle report no collision.
    /// </summary>
    public static bool IsColliding(Collider a, Collider b)
    {
      //convert to types for the functions
      BoxCollider box1 = a as BoxCollider;
      BoxCollider box2 = b as BoxCollider;
      CircleCollider circle1 = a as CircleCollider;
      CircleCollider circle2 = b as CircleCollider;

      bool collided = false;

      //two boxes
      if (box1 != null && box2 != null)
      {
        collided = Collide(box1, box2);
      }
      //one is box and one is circle
      else if (box1 != null && circle2 != null)
      {
        collided = Collide(box1, circle2);
      }
      //Try circle and box swapped in case
      else if (circle1 != null && box2 != null)
      {
        // The box/circle overload takes the box first, so the arguments are swapped here.
        collided = Collide(box2, circle1);
      }
      //both circles
      else if (circle1 != null && circle2 != null)
      {
        collided = Collide(circle1, circle2);
      }

      return collided;
    }

    /// <summary>
    /// Boxes are centered on the world position of their Offset and sized by Dimensions. Touching edges
    /// count: centers at x 0 and 10 with width 10 give box1Max 5 and box2Min 5, which collide.
    /// </summary>
    public static bool Collide(BoxCollider a, BoxCollider b)
    {
      Vector2 position1 = a.WorldCenter;
      Vector2 position2 = b.WorldCenter;

      Vector2 radius1 = a.Dimensions / 2.0f;
      Vector2 radius2 = b.Dimensions / 2.0f;

      //Get minimums and maximums for x and y
      float box1Min = position1.X - radius1.X;
      float box1Max = position1.X + radius1.X;

      float box1Min_y = position1.Y - radius1.Y;
      float box1Max_y = position1.Y + radius1.Y;

      float box2Min = position2.X - radius2.X;
      float box2Max = position2.X + radius2.X;

      float box2Min_y = position2.Y - radius2.Y;
      float box2Max_y = position2.Y + radius2.Y;

      //Test collision on each axis
      if (box1Min > box2Max)
        return false;
      if (box2Min > box1Max)
        return false;
      if (box1Min_y > box2Max_y)
        return false;
      if (box2Min_y > box1Max_y)
        return false;
      return true;

    }

    public static bool Collide(CircleCollider a, CircleCollider b)
    {
      Vector2 position1 = a.WorldCenter;
      Vector2 position2 = b.WorldCenter;

      float radiusSum = a.Radius + b.Radius;
      // Squared distance avoids a square root. Radii 1 and 2 with centers 3 apart give 9 <= 9, so
      // they collide.
      bool colliding = (Vector2.DistanceSquared(position1, position2) <= radiusSum * radiusSum);
      return colliding;
    }

    public static bool Collide(BoxCollider box, CircleCollider circle)
    {
      Vector2 circlePosition = circle.WorldCenter;
      Vector2 boxPosition = box.WorldCenter;

      //find dis from circle's center to the rectangles center
      Vector2 circleDistance;
      circleDistance.X = Math.Abs(circlePosition.X - boxPosition.X);
      circleDistance.Y = Math.Abs(circlePosition.Y - boxPosition.Y);

      //center-to-center distance more than the sum of circle's radius + distance of center to the edge of rectangle
      if (circleDistance.X > (box.Dimensions.X / 2.0f + circle.Radius))
        return false;
      if (circleDistance.Y > (box.Dimensions.Y / 2.0f + circle.Radius))
        return false;

      // When the center lies within the box's half extent on one axis, passing the tests above is
      // enough.
      if (circleDistance.X <= (box.Dimensions.X / 2.0f))
        return true;
      if (circleDistance.Y <= (box.Dimensions.Y / 2.0f))
        return true;

      // Otherwise only the nearest corner can reach. A 4x4 box with a circle of radius 1 at offset
      // (2.5, 2.5) gives 0.5² + 0.5² = 0.5 <= 1, so they collide.
      float cornerDistance_sq = (circleDistance.X - box.Dimensions.X / 2.0f);
      cornerDistance_sq *= cornerDistance_sq;
      float corner = (circleDistance.Y - box.Dimensions.Y / 2.0f);
      cornerDistance_sq += corner * corner;

      return (cornerDistance_sq <= (circle.Radius * circle.Radius));
    }
  }
}
