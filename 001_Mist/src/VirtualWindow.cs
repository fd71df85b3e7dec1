using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
  // Represents a single virtual window
  public class VirtualWindow
  {
    // Whenever this window changes sizes
    public EventHandler<EventArgs> OnSizeChanged;

    // Where in the main window our render target is drawn
    public Rectangle TargetRectangle;

    // Rendering from this window will rendering to the current texture (inverting the y axis)
    public IntPtr Handle;

    // Generally the main window doesn't require an invert y-axis, so this false makes sure the main window isn't inverted. (It primary exists because of editor SpaceObjects)
    public bool IsMainWindow;
    // Can only be false by direct accessing a virtual window, typically it's never false in the vanilla code
    public bool Active = true;

    // Called after we download the screen data
    public Action<ScreenData> OnScreenData = null;
  }

  public class ScreenData
  {
    public Color[] Colors;
    public int Width, Height;
  }
}
