/*
 * When a doodad named CollisionWithName starts touching the owner, this spawns DoodadToCreate at
 * the owner's position plus SpawnOffset. It destroys that doodad when the last such contact ends.
 * A counter of open contacts means overlapping matches share a single spawned doodad.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
  [Dependency(typeof(Transform2D))]
  [Dependency(typeof(Collider))]
  public class CreateOnCollide : DoodadComponent
  {
    [Property] IHandle<CloneableResource<Doodad>> DoodadToCreate;
    [Property] string CollisionWithName;
    [Property] Vector2 SpawnOffset;

    ComponentHandle<Transform2D> Transform;

    DoodadLink Link;
    /// <summary>
    /// Holds the number of matching collisions started and not yet ended, and the doodad exists
    /// only while this is above zero.
    /// </summary>
    int Count = 0;

    public override void Initialize()
    {
      base.Initialize();
      ConnectToSelf(Collider.Events.CollisionStarted, OnCollisionStarted);
      ConnectToSelf(Collider.Events.CollisionEnded, OnCollisionEnded);
    }

    void OnCollisionStarted(CollisionEvent e)
    {
      if(e.OtherDoodad.Name == CollisionWithName)
      {
        // Example: two matching contacts start, Count goes to 2 and one doodad spawns. The first
        // contact ends and Count is 1, so the doodad stays. The second ends, Count is 0, and the
        // doodad is destroyed.
        if (Count == 0)
        {
          var doodad = Space.Create(DoodadToCreate);
          Link = new DoodadLink(doodad);

          var transform = doodad.Get<Transform2D>();
          if(transform != null)
            transform.WorldPosition = Transform.Handle.WorldPosition + SpawnOffset;
        }
        ++Count;
      }
    }

    void OnCollisionEnded(CollisionEvent e)
    {
      if(e.OtherDoodad.Name == CollisionWithName)
      {
        --Count;
        if (Count == 0)
        {
          // The link gives null if the doodad is already gone, and then nothing is destroyed.
          var doodad = Link.Doodad;
          if (doodad != null)
            doodad.Destroy();
        }
      }
    }

    public override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);
      Transform.RefreshSibling(info);
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      serializer.Member("DoodadToCreate", ref DoodadToCreate, EngineAssets.DefaultDoodad);
      serializer.Member("CollisionWithName", ref CollisionWithName, string.Empty);
      serializer.Member("SpawnOffset", ref SpawnOffset, Vector2.Zero);
    }
  }
}
