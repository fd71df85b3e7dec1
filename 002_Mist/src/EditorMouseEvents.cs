/*
 * Carries mouse input from an editor viewport to its listeners. The state enum selects which
 * viewport event fires. The event args hold the pixel position, the movement since the previous
 * event, wheel notches, button flags and left/right modifier keys. They also hold the cursor
 * projected onto the Z=0 plane and the viewport the event came from. The drop variant adds the WPF
 * drag data.
 */
using System;
using Microsoft.Xna.Framework;

namespace Mist
{
  public enum MouseEventState
  {
    Down,
    Up,
    Moved,
    Wheel
  }

  public class EditorMouseEvent : EventArgs
  {
    public MouseButton Button;
    public float WheelDelta;
    public bool LeftButton;
    public bool MiddleButton;
    public bool RightButton;
    public IntVec2 PixelPosition;
    public IntVec2 PixelDelta;
    public bool LeftShiftPressed;
    public bool RightShiftPressed;
    public bool LeftCtrlPressed;
    public bool RightCtrlPressed;
    public bool LeftAltPressed;
    public bool RightAltPressed;
    public int Clicks;
    public Vector2 ZeroPlaneMousePosition;
    public EditorViewport Viewport;

    /// <summary>
    /// Each combined modifier is true if either its left or right key is held.
    /// </summary>
    public bool ShiftPressed
    {
      get
      {
        return LeftShiftPressed || RightShiftPressed;
      }
    }

    public bool CtrlPressed
    {
      get
      {
        return LeftCtrlPressed || RightCtrlPressed;
      }
    }

    public bool AltPressed
    {
      get
      {
        return LeftAltPressed || RightAltPressed;
      }
    }
  }

  public class EditorMouseDropEvent : EditorMouseEvent
  {
    public System.Windows.DragEventArgs Drag;
  }
}
