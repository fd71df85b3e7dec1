/*
 * Stores a 2D local position, a rotation in radians and a ZValue. World values pass through the
 * parent Transform2D unless there is no parent or IgnoreParent is set. The local setters send
 * TransformChanged only when a value really changes. The world setters convert to local values and
 * go through those setters. ToWorld chains each transform's ToParent with its parents' ToWorld, so
 * world values reflect the whole ancestor chain.
 */
namespace Mist
{
  using Microsoft.Xna.Framework;
  using static Microsoft.Xna.Framework.MathHelper;

  /// <summary>
  /// Sends Transform2DEvent.
  /// </summary>
  [ComponentDetails(Category = "Engine")]
  public class Transform2D : DoodadComponent
  {
    /// <summary>
    /// Resolved from the doodad's parent in RefreshHandles.
    /// </summary>
    public ParentHandle<Transform2D> ParentTransform;

    // Usually this really shouldn't be used since it won't sync properly
    // Instead use ParentTransform
    [Property] public bool IgnoreParent;

    // Non property version that avoids recalc/event call spam
    Vector2 LocalPositionInternal;
    [Property]
    public Vector2 WorldPosition
    {
      get
      {
        if (ParentTransform.Handle == null || IgnoreParent)
          return LocalPosition;
        // Applies the whole ancestor chain through the parent's ToWorld matrix.
        return Vector2.Transform(LocalPosition, ParentTransform.Handle.ToWorld);
      }
      set
      {
        if (ParentTransform.Handle == null || IgnoreParent)
          LocalPosition = value;
        else
          LocalPosition = Vector2.Transform(value, Matrix.Invert(ParentTransform.Handle.ToWorld));
      }
    }

    [LocallySaved(SerializedName = "Position"), Property]
    public Vector2 LocalPosition
    {
      get { return LocalPositionInternal; }
      set
      {
        if (LocalPositionInternal == value)
          return;
        LocalPositionInternal = value;
        SendChangedEvent();
      }
    }

    // We store our rotation as radians for easier use in vector rotation
    float LocalRotationRadiansInternal;
    public float WorldRotationRadians
    {
      get
      {
        if (ParentTransform.Handle == null || IgnoreParent)
          return LocalRotationRadians;
        // World rotation is this transform's rotation plus the sum of its ancestors' rotations.
        return LocalRotationRadians + ParentTransform.Handle.WorldRotationRadians;
      }
      set
      {
        if (ParentTransform.Handle == null || IgnoreParent)
          LocalRotationRadians = value;
        else
          LocalRotationRadians = value - ParentTransform.Handle.WorldRotationRadians;
      }
    }

    // We wrap this function in degrees to make all property and external interfaces
    // easier to deal with, requiring zero unit conversions
    [Property]
    public float WorldRotationDegrees
    {
      get
      {
        return ToDegrees(WorldRotationRadians);
      }
      set
      {
        WorldRotationRadians = ToRadians(value);
      }
    }

    public float LocalRotationRadians
    {
      get { return LocalRotationRadiansInternal; }
      set
      {
        // An exact float compare; setting the same value sends no event.
        if (LocalRotationRadiansInternal == value)
          return;
        LocalRotationRadiansInternal = value;
        SendChangedEvent();
      }
    }

    // We wrap this function in degrees to make all property and external interfaces
    // easier to deal with, requiring zero unit conversions
    [LocallySaved(SerializedName = "RotationDegrees"), Property]
    public float LocalRotationDegrees
    {
      get
      {
        return ToDegrees(LocalRotationRadians);
      }
      set
      {
        LocalRotationRadians = ToRadians(value);
      }
    }

    float ZValueInternal;
    [Property]
    public float ZValue
    {
      get
      {
        return ZValueInternal;
      }
      set
      {
        if (ZValueInternal == value)
          return;
        ZValueInternal = value;
        SendChangedEvent();
      }
    }

    public override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);
      ParentTransform.RefreshParent(info, Doodad);
    }

    public Matrix ToParent
    {
      get
      {
        // XNA multiplies row vectors, so rotation is applied before translation. With 90 degrees
        // and position (10, 0), the point (1, 0) becomes (0, 1) and then (10, 1).
        return Matrix.CreateRotationZ(LocalRotationRadians) * Matrix.CreateTranslation(new Vector3(LocalPosition, 0));
      }
    }

    public Matrix ToWorld
    {
      get
      {
        if (ParentTransform.Handle == null || IgnoreParent)
          return ToParent;
        // This transform's local matrix comes first, then each ancestor's in turn.
        return ToParent * ParentTransform.Handle.ToWorld;
      }
    }

    public static class Events
    {
      /// <summary>
      /// TransformChanged is sent only from SendChangedEvent, which runs when position, rotation or
      /// ZValue changes.
      /// </summary>
      public static readonly Event<Transform2DEvent> TransformChanged = new Event<Transform2DEvent>();
    }

    void SendChangedEvent()
    {
      var e = new Transform2DEvent();
      e.Transform = this;
      SendEvent(this, Events.TransformChanged, e);
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      // Values are assigned through the setters, so loading a value different from the current one
      // sends TransformChanged.
      LocalPosition = serializer.Property("Position", LocalPosition, Vector2.Zero);
      LocalRotationDegrees = serializer.Property("RotationDegrees", LocalRotationDegrees, 0.0f);

      serializer.Member("IgnoreParent", ref IgnoreParent, false);
      // ZValue is not part of ToParent or ToWorld; it is used as stored, with no parent
      // contribution.
      ZValue = serializer.Property("ZValue", ZValue, 0.0f);
    }

    public override void DebugDraw()
    {
      base.DebugDraw();
      DebugDraw(this);
    }

    public static void DebugDraw(Transform2D transform)
    {
      // Draws a green cross 10 units across at the world position, with depth fixed at 0 rather
      // than ZValue.
      var debugDrawer = transform.Space.Get<GraphicsContainer>().DebugDrawer;
      var position = new Vector3(transform.WorldPosition, 0.0f);
      const float Size = 5;
      var right = Vector3.UnitX * Size;
      var up = Vector3.UnitY * Size;
      debugDrawer.DrawLineSegment(position + up, position - up, Color.Green);
      debugDrawer.DrawLineSegment(position + right, position - right, Color.Green);
    }
  }
  
  /// <summary>
  /// Sent whenever a Transform2D is changed.
  /// </summary>
  public class Transform2DEvent : BaseEvent<Transform2DEvent>
  {
    /// <summary>
    /// The transform whose position, rotation or ZValue changed.
    /// </summary>
    public Transform2D Transform;
  }
}
