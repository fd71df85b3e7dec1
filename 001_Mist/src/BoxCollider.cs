/*
 * Axis-aligned box collider that reads its owner's Transform2D once and uses it both for
 * world-space bounds and for a debug outline. Aabb moves only the Offset point into world space
 * and keeps Dimensions as given. DebugDraw transforms each corner instead, so the drawn outline
 * follows the full world matrix.
 */
namespace Mist
{
  /// <summary>
  /// A simple AABB shape.
  /// </summary>
  [AutoSerialize]
  [Dependency(typeof(Transform2D))]
  [Interface(typeof(Collider))]
  public class BoxCollider :Collider
  {
    /// <summary>
    /// Width and height of the box.
    /// </summary>
    [Property]
    [AutoSerialize]
    public Microsoft.Xna.Framework.Vector2 Dimensions;

    /// <summary>
    /// Set in Initialize. Aabb and DebugDraw dereference it, so Initialize must run before either
    /// is used.
    /// </summary>
    Transform2D Transform;

    public override Aabb2D Aabb
    {
      get 
      {
        // The box is centred on the world position of Offset, so Dimensions (4, 2) at (10, 10) with no
        // Offset spans (8, 9) to (12, 11). The box ignores rotation and scale, unlike DebugDraw.
        var halfDimensions = Dimensions / 2.0f;
        // Only the centre goes through the world matrix; the half extents are added afterwards
        // untouched.
        var position = Microsoft.Xna.Framework.Vector2.Transform(Offset, Transform.ToWorld);
        return new Aabb2D(position.X - halfDimensions.X, position.Y - halfDimensions.Y,
          position.X + halfDimensions.X, position.Y + halfDimensions.Y);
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
      var halfDimensions = Dimensions / 2.0f;
      Microsoft.Xna.Framework.Vector3 offset = new Microsoft.Xna.Framework.Vector3(Offset, 0.0f);
      // Corners are built in local space around Offset before the world transform, so Dimensions
      // (4, 2) puts topRight at Offset + (2, 1).
      Microsoft.Xna.Framework.Vector3 topRight = Microsoft.Xna.Framework.Vector3.Transform(offset + new Microsoft.Xna.Framework.Vector3(halfDimensions.X, halfDimensions.Y, 0), world);
      Microsoft.Xna.Framework.Vector3 bottomRight = Microsoft.Xna.Framework.Vector3.Transform(offset + new Microsoft.Xna.Framework.Vector3(halfDimensions.X, -halfDimensions.Y, 0), world);
      Microsoft.Xna.Framework.Vector3 bottomLeft = Microsoft.Xna.Framework.Vector3.Transform(offset + new Microsoft.Xna.Framework.Vector3(-halfDimensions.X, -halfDimensions.Y, 0), world);
      Microsoft.Xna.Framework.Vector3 topLeft = Microsoft.Xna.Framework.Vector3.Transform(offset + new Microsoft.Xna.Framework.Vector3(-halfDimensions.X, halfDimensions.Y, 0), world);
      // Segments follow corner order, so the fourth closes the loop back at topRight.
      drawer.DrawLineSegment(topRight, bottomRight, Microsoft.Xna.Framework.Color.Blue, 0.0f);
      drawer.DrawLineSegment(bottomRight, bottomLeft, Microsoft.Xna.Framework.Color.Blue, 0.0f);
      drawer.DrawLineSegment(bottomLeft, topLeft, Microsoft.Xna.Framework.Color.Blue, 0.0f);
      drawer.DrawLineSegment(topLeft, topRight, Microsoft.Xna.Framework.Color.Blue, 0.0f);
    }
  }
}
