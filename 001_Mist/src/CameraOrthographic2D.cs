/*
 * Supplies view and projection matrices for a 2D orthographic camera placed by a sibling
 * Transform2D. RefreshHandles must resolve that sibling handle before ComputeMatrices reads it.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
  [Dependency(typeof(Transform2D))]
  [Interface(typeof(ICamera))]
  [ComponentDetails(Category = "Graphics")]
  public class CameraOrthographic2D : DoodadComponent, ICamera
  {
    public bool SnapToPixels { get; private set; }

    [Property]
    public float Near;
    [Property]
    public float Far;
    [Property]
    public float Size;

    internal ComponentHandle<Transform2D> Transform;

    public CameraMatrices ComputeMatrices(float aspectRatio)
    {
      CameraMatrices viewInfo = new CameraMatrices();
      // XNA multiplies row vectors, so the translation to the camera position is applied before
      // the inverse rotation.
      viewInfo.View = Matrix.CreateTranslation(new Vector3(-Transform.Handle.WorldPosition, -Transform.Handle.ZValue));
      viewInfo.View *= Matrix.CreateRotationZ(-Transform.Handle.WorldRotationRadians);
      // Size is the visible height in world units; for example, Size 500 at aspect 16:9 shows
      // about 889 units across.
      float width = Size * aspectRatio;
      viewInfo.Projection = Matrix.CreateOrthographic(width, Size, Near, Far);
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

      // Pixel snapping is on by default for this camera.
      SnapToPixels = stream.Property<bool>("SnapToPixels", SnapToPixels, true);
      stream.Member<float>("Near", ref Near, 0.01f);
      stream.Member<float>("Far", ref Far, 1000.0f);
      stream.Member<float>("Size", ref Size, 500.0f);
    }
  }
}
