/*
 * Supplies view and projection matrices for a perspective camera that views the 2D scene from a
 * sibling Transform2D. The view matrix is built the same way as the orthographic camera's; only
 * the projection differs.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
  [Dependency(typeof(Transform2D))]
  [Interface(typeof(ICamera))]
  [ComponentDetails(Category = "Graphics")]
  public class CameraPerspective2D : DoodadComponent, ICamera
  {
    public bool SnapToPixels { get; private set; }

    [Property]
    public float Near;
    [Property]
    public float Far;
    [Property]
    public float Fov;

    internal ComponentHandle<Transform2D> Transform;

    public CameraMatrices ComputeMatrices(float aspectRatio)
    {
      // Until the sibling handle is resolved, an empty set of matrices is returned instead of
      // reading the transform.
      if (Transform.Handle == null)
        return new CameraMatrices();

      CameraMatrices viewInfo = new CameraMatrices();
      viewInfo.View = Matrix.CreateTranslation(new Vector3(-Transform.Handle.WorldPosition, -Transform.Handle.ZValue));
      viewInfo.View *= Matrix.CreateRotationZ(-Transform.Handle.WorldRotationRadians);

      // Fov is stored in degrees and is the vertical field of view; XNA requires Near and Far
      // above zero, with Near less than Far.
      viewInfo.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(Fov), aspectRatio, Near, Far);
      
      viewInfo.ViewProjection = viewInfo.View;
      viewInfo.ViewProjection *= viewInfo.Projection;
      return viewInfo;
    }

    public override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);

      Transform.RefreshSibling(info);
    }

    public override void Serialize(SerialStream stream)
    {
      base.Serialize(stream);

      // Unlike the orthographic camera, this camera defaults to no snapping.
      SnapToPixels = stream.Property<bool>("SnapToPixels", SnapToPixels, false);
      stream.Member<float>("Near", ref Near, 0.01f);
      stream.Member<float>("Far", ref Far, 1000.0f);
      stream.Member<float>("Fov", ref Fov, 90.0f);
    }
  }
}
