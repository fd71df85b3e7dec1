using System;

namespace Mist
{
  /// <summary>
  /// A simple circle shape.
  /// </summary>
  [AutoSerialize]
  [Dependency(typeof(Transform2D))]
  [Interface(typeof(Collider))]
  public class CircleCollider :Collider
  {
    /// <summary>
    /// Radius of the circle (in local space).
    /// </summary>
    [Property]
    [AutoSerialize]
    public float Radius;

    Transform2D Transform;

    public override Aabb2D Aabb
    {
      get 
      {
        // The circle is centred on the world position of Offset and ignores scale, unlike
        // DebugDraw, so the bounds match the drawn circle only at unit scale.
        var position = Microsoft.Xna.Framework.Vector2.Transform(Offset, Transform.ToWorld);
        var radius = Radius;
        return new Aabb2D(position.X - radius, position.Y - radius,
          position.X + radius, position.Y + radius);
      }
    }

    public override void Initialize()
    {
      base.Initialize();
      Transform = Owner.Get<Transform2D>();
    }

    public override void DebugDraw()
    {
      base.DebugDraw();
      var drawer = Space.Get<GraphicsContainer>().DebugDrawer;
      var world = Transform.ToWorld;
      const float precision = 0.02f;
      Microsoft.Xna.Framework.Vector3 previousPoint = Microsoft.Xna.Framework.Vector3.Zero;
      // The step is 0.02 × π/2, about 0.0314 rad, so about 200 segments make up the circle.
      for (var i = 0.0f; i <= Microsoft.Xna.Framework.MathHelper.TwoPi; i += precision * Microsoft.Xna.Framework.MathHelper.PiOver2)
      {
        var x = (float)System.Math.Cos(i) * Radius;
        var y = (float)System.Math.Sin(i) * Radius;
        var position = Microsoft.Xna.Framework.Vector3.Transform(new Microsoft.Xna.Framework.Vector3(Offset, 0.0f) + new Microsoft.Xna.Framework.Vector3(x, y, 0), world);
        // A zero vector means no point has been drawn yet, so the first segment is skipped. A
        // point that transforms exactly to the origin also breaks the outline.
        if (previousPoint != Microsoft.Xna.Framework.Vector3.Zero)
          drawer.DrawLineSegment(previousPoint, position, Microsoft.Xna.Framework.Color.Blue, 0.0f);
        previousPoint = position;
      }
    }
  }
}
