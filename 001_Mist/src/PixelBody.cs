/*
 * Simulates a doodad as a body moving over the PixelGrid, with an image supplying its collision
 * shape. Initialize adds the body to the grid's Bodies list and remembers its slot so Destroy can
 * remove it. It also caches the Transform, builds the shape from CollisionTexture and hooks the
 * space's post-update, so Update runs once per space update with a fixed 1/60 s step. Update
 * pushes the body out of collidable pixels over up to Iterations passes, applies forces, gravity,
 * damping and drag, moves the transform, and then calls each touched pixel's collision handling.
 * Sweep and FullTestCollision probe the grid at whole-pixel offsets without moving the body.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Mist
{
  [Dependency(typeof(Transform2D))]
  public class PixelBody : DoodadComponent
  {
    /// <summary>
    /// Filled by ComputeShape with a solid/empty flag and a penetration vector for every texture
    /// pixel, stored row by row.
    /// </summary>
    CollisionShape Shape = new CollisionShape();

    [Property]
    public IHandle<Texture2DResource> CollisionTexture;
    [Property]
    public Vector2 CollisionOffset;
    /// <summary>
    /// Total push applied per correction pass; it is split evenly across the collidable contacts of
    /// that pass.
    /// </summary>
    [Property]
    public float InwardCorrection;
    [Property]
    public int Iterations;
    /// <summary>
    /// If an Update moves the body less than this distance in total, the move is undone.
    /// </summary>
    [Property]
    public float MinimumMoveDistance;

    [Property]
    public Vector2 LinearVelocity;
    public float AngularVelocity;
    [Property]
    public float Gravity;
    [Property]
    public Vector2 Up;
    /// <summary>
    /// Velocity multiplier applied on each Update call (default 0.99).
    /// </summary>
    [Property]
    public float Damping;
    [Property]
    public float Drag;
    [Property]
    public float Mass;
    /// <summary>
    /// Fraction of the inward velocity, measured along a contact's penetration, that a contact
    /// removes.
    /// </summary>
    [Property]
    public float VelocityCorrection;
    [Property]
    public float ConstantVelocityCorrection;
    [Property]
    public bool IgnoreGravity;
    /// <summary>
    /// Accumulated by ApplyForce, turned into velocity on the next Update and then zeroed.
    /// </summary>
    public Vector2 ExternalForces;

    public bool FixedRotation = true;

    /// <summary>
    /// This body's slot in Grid.Bodies. Destroy relies on it to remove the body.
    /// </summary>
    internal int IntrusiveIndex;
    internal PixelGrid Grid;
    internal Transform2D Transform;

    public List<PixelBodyContact> Contacts = new List<PixelBodyContact>();

    public override void Initialize()
    {
      base.Initialize();

      var pixelGrid = Space.Get<PixelGrid>();
      // The count is read before Add, so it equals the slot this body lands in.
      IntrusiveIndex = pixelGrid.Bodies.Count;
      pixelGrid.Bodies.Add(this);
      Grid = pixelGrid;

      Transform = Owner.Get<Transform2D>();
      ComputeShape();

      ConnectTo<SpaceUpdateEvent>(Space, Mist.Space.Events.PostUpdate, OnSpacePostUpdate);
    }

    void OnSpacePostUpdate(SpaceUpdateEvent e)
    {
      // Always a fixed 1/60 s step; the real frame duration is not used.
      Update( 1.0f / 60.0f );
    }

    void ComputeShape()
    {
      var texture = CollisionTexture.Value;
      var colors = texture.GetTextureData(true);

      var w = texture.Texture.Width;
      var h = texture.Texture.Height;

      Shape.Width = w;
      Shape.Height = h;

      var length = w * h;
      Shape.CollisionMap = new bool[length];
      Shape.PenetrationVectors = new Vector2[length];

      var map = Shape.CollisionMap;
      var penetrations = Shape.PenetrationVectors;

      for (int i = 0; i < length; ++i)
      {
        var color = colors[i];

        // A shape pixel is solid when its alpha is nonzero.
        map[i] = color.A > 0;
        // Red and green encode the direction, with 127 mapping to 0, 255 to 1.0 and 0 to about
        // -0.99, and alpha scales the result. For example, R=255, G=127, A=255 gives (1, 0), while
        // the same colour with A=128 gives about (0.5, 0).
        var x = (color.R - 127) / 128.0f;
        var y = (color.G - 127) / 128.0f;
        penetrations[i] = new Vector2(x, y) * (color.A / 255.0f);
      }
    }

    public override void Destroy()
    {
      base.Destroy();

      // The body returned by SwapErase is given this body's old index, which keeps the stored
      // indices matching their slots in Bodies.
      Grid.Bodies.SwapErase(IntrusiveIndex).IntrusiveIndex = IntrusiveIndex;
    }

    /// <summary>
    /// Walks whole-pixel steps toward offset. With sweepInto it stops at the first step that has
    /// any contact; without it, at the first step with none. For example, with offset (3,0) and the
    /// first hit at (2,0), PenetratingOffset is (2,0) and NonPenetratingOffset is (1,0). If the
    /// first step already matches, the previous offset is (0,0). If no step matches, Collided stays
    /// false and all three offsets equal the request.
    /// </summary>
    public SweepResult Sweep(IntVec2 offset, bool sweepInto)
    {
      SweepResult result;
      result.Collided = false;
      result.RequestedOffset = offset;
      result.NonPenetratingOffset = offset;
      result.PenetratingOffset = offset;

      if (offset == IntVec2.Zero)
      {
        return result;
      }

      var contacts = new List<PixelBodyContact>();
      var previousOffset = new IntVec2(0, 0);
      var dx = Math.Sign(offset.X);
      var dy = Math.Sign(offset.Y);

      foreach (var stepOffset in IntegerLine.WalkPoints(dx, dy, offset.X, offset.Y))
      {
        contacts.Clear();
        FullTestCollision(stepOffset, contacts);

        // Any pixel counts as a contact here, whatever its collision kind, not only collidable
        // ones.
        var nowIntersecting = contacts.Count != 0;

        if (sweepInto == nowIntersecting)
        {
          result.Collided = true;
          if (sweepInto)
          {
            result.PenetratingOffset = stepOffset;
            result.NonPenetratingOffset = previousOffset;
          }
          else
          {
            result.PenetratingOffset = previousOffset;
            result.NonPenetratingOffset = stepOffset;
          }

          return result;
        }

        previousOffset = stepOffset;
      }

      return result;
    }



    public void Update(float frameTime)
    {
      if (!Active) return;

      var grid = Grid;
      var transform = Transform;

      var startWorldPosition = transform.WorldPosition;

      // Stops early once a pass finds no contacts at all, or only non-collidable ones.
      for (var i = 0; i < Iterations; ++i)
      {
        Contacts.Clear();
        FullTestCollision(IntVec2.Zero, Contacts);

        if (Contacts.Count == 0)
        {
          break;
        }

        // Only Collidable contacts drive the correction below. The rest still stay in Contacts and
        // reach the collision callbacks.
        int hitCount = 0;
        foreach (var intersection in Contacts)
        {
          if (intersection.Collision == TileCollision.Collidable)
            ++hitCount;
        }

        if (hitCount == 0)
        {
          break;
        }

        var centerWorldPosition = Vector2.Transform(CollisionOffset, Transform.ToWorld);
        // Dividing by the hit count keeps the total push from growing with the number of contacts:
        // with 0.85 and 4 hits, each contact adds 0.2125 times its penetration.
        var correctionStrength = InwardCorrection / hitCount;
        var correction = Vector2.Zero;

        foreach (var contact in Contacts)
        {
          if (contact.Collision == TileCollision.Collidable)
          {
            var pixelWorldPosition = grid.PixelToRealWorldPosition(contact.PixelPosition);
            var centerDifference = centerWorldPosition - pixelWorldPosition;

            var penetration = contact.Penetration;

            correction += penetration * correctionStrength;
            var normal = (penetration) * (1.0f / hitCount);
            // v is negative when the body moves against a contact's penetration vector, and only
            // that inward part is cancelled. For example, with one hit, penetration (0,1),
            // velocity (0,-100) and the defaults, velocity gains (0,100*0.4 + 1) = (0,41).
            var v = Vector2.Dot(penetration, LinearVelocity);
            var projectedSpeed = Math.Max(0, -v);
            LinearVelocity += normal * projectedSpeed * VelocityCorrection + normal * ConstantVelocityCorrection;
          }
        }

        transform.WorldPosition += correction;
      }

      // Mass is clamped to at least 0.01, so zero or negative mass cannot divide the force by zero
      // or flip it.
      var protectedMass = Math.Max(Mass, 0.01f);

      LinearVelocity += ExternalForces * frameTime / protectedMass;

      // With the defaults, Gravity -700 times Up (0,1) adds (0,-700) per second.
      if (!IgnoreGravity)
        LinearVelocity += Gravity * Up * frameTime;

      LinearVelocity *= Damping;
      ExternalForces = Vector2.Zero;

      var speedSquared = LinearVelocity.LengthSquared();

      // Drag works per axis using only the signs, and the amount is capped at 1 per call. For
      // example, a speed of 10 with Drag 1 at 1/60 s gives 100/60 ≈ 1.67, which is capped to 1 and
      // subtracted from each moving axis.
      var unitVelocity = new Vector2(Math.Sign(LinearVelocity.X), Math.Sign(LinearVelocity.Y));
      var scale = speedSquared * Drag * frameTime;
      scale = Math.Min(scale, 1.0f);
      LinearVelocity += -unitVelocity * scale;


      transform.WorldPosition += LinearVelocity * frameTime;

      // Callbacks receive the contacts from the last correction pass, not a new test at the moved
      // position.
      foreach (var contact in Contacts)
      {
        contact.Pixel.DoObjectCollision(contact.Collision, this, contact.WorldPosition);

        // A callback may destroy this body; in that case Update returns at once and skips the
        // minimum-move check.
        if (!IsAlive) return;
      }

      // Only the position is restored here; the velocity changes made this call remain.
      if (Vector2.Distance(startWorldPosition, transform.WorldPosition) < MinimumMoveDistance)
      {
        transform.WorldPosition = startWorldPosition;
      }
    }

    public void ApplyForce(Vector2 worldForce)
    {
      ExternalForces += worldForce;
    }

    /// <summary>
    /// The point is accepted but does not change the result; this behaves the same as the
    /// one-argument overload.
    /// </summary>
    public void ApplyForce(Vector2 worldForce, Vector2 worldPoint)
    {
      ExternalForces += worldForce;
    }

    /// <summary>
    /// Shifts the transform so that the world position of the collision centre lands on the real
    /// position of its grid pixel.
    /// </summary>
    public void SnapToPixels()
    {
      var transform = Transform;
      var toWorld = transform.ToWorld;
      var startCenter = Vector2.Transform(CollisionOffset, toWorld);

      var iPosition = Grid.RealToPixelWorldPosition(startCenter);
      var round = Grid.PixelToRealWorldPosition(iPosition) - startCenter;
      transform.WorldPosition += round;
    }

    /// <summary>
    /// The collision centre is first snapped to its grid pixel, and the shape is then tested at
    /// that pixel plus offset.
    /// </summary>
    public void FullTestCollision(IntVec2 offset, List<PixelBodyContact> contacts)
    {
      var worldCollisionStart = Vector2.Transform(CollisionOffset, Transform.ToWorld);
      var startPixelPosition = Grid.RealToPixelWorldPosition(worldCollisionStart);
      worldCollisionStart = Grid.PixelToRealWorldPosition(startPixelPosition);
      
      TestCollision(startPixelPosition + offset, contacts);
    }

    void TestCollision(IntVec2 circleCenterPixels, List<PixelBodyContact> contacts)
    {
      var shape = Shape;
      var width = shape.Width;
      var height = shape.Height;
      // Integer division: a width of 5 gives offsets from -2 to 2, and a width of 4 gives offsets
      // from -2 to 1.
      var xCenter = (width) / 2;
      var yCenter = (height) / 2;
      var map = shape.CollisionMap;
      var penetrations = shape.PenetrationVectors;

      var grid = Grid;

      int lastY = height - 1;

      for (int arrayY = 0; arrayY < height; ++arrayY)
      {
        for (int arrayX = 0; arrayX < width; ++arrayX)
        {
          // Rows are read in reverse, so with height 4, arrayY 0 reads texture row 3.
          var index = arrayX + ((lastY - arrayY) * width);
          if (map[index])
          {
            var x = arrayX - xCenter;
            var y = arrayY - yCenter;
            

            var pixelPosition = new IntVec2(circleCenterPixels.X + x, circleCenterPixels.Y + y);

            var worldPosition = grid.PixelToRealWorldPosition(pixelPosition);

            var worldToLocal = Matrix.Invert(Transform.ToWorld);
            var localPosition = Vector2.Transform(worldPosition, worldToLocal);

            var pixel = grid.GetPixelAtPosition(pixelPosition);
            // Empty cells add nothing, and every existing pixel adds a contact whatever
            // CheckCollision reports.
            if (pixel != null)
            {
              contacts.Add(new PixelBodyContact
              {
                Offset = new IntVec2(x, y),
                ShapeIndex = index,
                Penetration = penetrations[index] * pixel.PixelMeta.PenetrationScale,
                PixelPosition = pixelPosition,
                WorldPosition = worldPosition,
                LocalPosition = localPosition,
                Pixel = pixel,
                Restituation = pixel.ObjectRestitution,
                Friction = pixel.ObjectFriction,
                Collision = pixel.CheckCollision()
              });
            }
          }
        }
      }
    }

    /// <summary>
    /// AngularVelocity, ExternalForces and FixedRotation are not written here.
    /// </summary>
    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      serializer.Member("CollisionTexture", ref CollisionTexture, GraphicsAssets.DefaultTexture2D);
      serializer.Member("CollisionOffset", ref CollisionOffset, Vector2.Zero);
      serializer.Member("InwardCorrection", ref InwardCorrection, 0.85f);
      serializer.Member("LinearVelocity", ref LinearVelocity, Vector2.Zero);
      serializer.Member("VelocityCorrection", ref VelocityCorrection, 0.4f);
      serializer.Member("ConstantVelocityCorrection", ref ConstantVelocityCorrection, 1.0f);
      serializer.Member("Gravity", ref Gravity, -700);
      serializer.Member("Up", ref Up, Vector2.UnitY);
      serializer.Member("Damping", ref Damping, 0.99f);
      serializer.Member("Drag", ref Drag, 1.0f);
      serializer.Member("Iterations", ref Iterations, 5);
      serializer.Member("MinimumMoveDistance", ref MinimumMoveDistance, 0.25f);
      serializer.Member("Mass", ref Mass, 1.0f);
      serializer.Member("IgnoreGravity", ref IgnoreGravity, false);

    }
  }
}
