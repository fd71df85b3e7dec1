/*
 * Event data for a camera viewport, with its visibility and pixel size.
 */
namespace Mist
{
  public class ViewportEvent : BaseEvent<ViewportEvent>
  {
    public CameraViewport Viewport;
    public bool Visible;
    public IntVec2 PixelSize;
  }
}
