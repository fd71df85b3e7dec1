/*
 * Keeps a sibling orthographic 2D camera sized so that a target pixel resolution is shown at a
 * whole-number scale. The size is computed once in Initialize from the viewport's current size and
 * again on each ViewportSizeChanged event sent on this doodad.
 */
using System;

namespace Mist
{
  [Dependency(typeof(CameraOrthographic2D))]
  [Dependency(typeof(CameraViewport))]
  public class ViewportIntegralSizeToFit : DoodadComponent
  {
    private ComponentHandle<CameraViewport> Viewport;
    private ComponentHandle<CameraOrthographic2D> Camera;

    [Property]
    public IntVec2 PixelSize;

    public int CurrentScale = 1;

    public override void Initialize()
    {
      base.Initialize();

      this.ConnectToSelf<ViewportEvent>(CameraViewport.Events.ViewportSizeChanged, OnViewportSizeChanged, null);
      SetupOrthoCamera(Viewport.Handle.PixelSize);
    }

    private void OnViewportSizeChanged(ViewportEvent e)
    {
      SetupOrthoCamera(e.PixelSize);
    }

    public override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);
      Camera.RefreshSibling(info);
      Viewport.RefreshSibling(info);
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);
      // The default target is 800x600; neither component may be zero, since the scale uses integer
      // division.
      serializer.Member("PixelSize", ref PixelSize, new IntVec2(800, 600));
    }

    // Picks the largest whole scale at which the target pixel size still fits the viewport
    private void SetupOrthoCamera(IntVec2 newSize)
    {
      // Example: a 1600x1200 viewport with an 800x600 target gives scale 2 and camera Size 600;
      // 1920x1080 gives min(2, 1) = 1 and Size 1080; anything smaller than the target clamps to
      // scale 1.
      int scaleX = newSize.X / PixelSize.X;
      int scaleY = newSize.Y / PixelSize.Y;
      int scale = Math.Max(Math.Min(scaleX, scaleY), 1);

      CurrentScale = scale;
      Camera.Handle.Size = newSize.Y / scale;
    }
  }
}
