/*
 * Sets the Windows mouse cursor to one of the system's predefined shapes by calling user32
 * directly through P/Invoke.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Runtime.InteropServices;

namespace Mist
{
  public class MouseCursor
  {
    /// <summary>
    /// With a null instance handle, LoadCursor loads a shared system cursor by its numeric ID
    /// instead of from a module's resources.
    /// </summary>
    [DllImport("user32.dll")]
    static extern IntPtr LoadCursor(IntPtr hInstance, int lpCursorName);

    /// <summary>
    /// Replaces the current cursor and returns the handle of the previous one.
    /// </summary>
    [DllImport("user32.dll")]
    static extern IntPtr SetCursor(IntPtr hCursor);

    /// <summary>
    /// Numeric IDs of the Win32 predefined system cursors, as passed to LoadCursor.
    /// </summary>
    enum IDC_STANDARD_CURSORS
    {
      IDC_ARROW = 32512,
      IDC_IBEAM = 32513,
      IDC_WAIT = 32514,
      IDC_CROSS = 32515,
      IDC_UPARROW = 32516,
      IDC_SIZE = 32640, /* OBSOLETE: use IDC_SIZEALL */
      IDC_ICON = 32641, /* OBSOLETE: use IDC_ARROW */
      IDC_SIZENWSE = 32642,
      IDC_SIZENESW = 32643,
      IDC_SIZEWE = 32644,
      IDC_SIZENS = 32645,
      IDC_SIZEALL = 32646,
      IDC_NO = 32648, /*not in win3.1 */
      IDC_HAND = 32649,
      IDC_APPSTARTING = 32650, /*not in win3.1 */
      IDC_HELP = 32651,
    }

    /// <summary>
    /// Maps each engine Cursor value to a Win32 cursor ID, loads that system cursor and makes it
    /// current. A value with no case leaves the cursor as it is. The previous cursor handle that
    /// SetCursor returns is dropped.
    /// </summary>
    public static void Set(Cursor cursor)
    {
      switch(cursor)
      {
      case Cursor.Arrow:
        // Loaded system cursors are shared, so the handle goes straight to SetCursor with no
        // cleanup.
        SetCursor(LoadCursor(IntPtr.Zero, (int)IDC_STANDARD_CURSORS.IDC_ARROW));
        break;
      case Cursor.IBeam:
        SetCursor(LoadCursor(IntPtr.Zero, (int)IDC_STANDARD_CURSORS.IDC_IBEAM));
        break;
      case Cursor.Wait:
        SetCursor(LoadCursor(IntPtr.Zero, (int)IDC_STANDARD_CURSORS.IDC_WAIT));
        break;
      case Cursor.Cross:
        SetCursor(LoadCursor(IntPtr.Zero, (int)IDC_STANDARD_CURSORS.IDC_CROSS));
        break;
      case Cursor.UpArrow:
        SetCursor(LoadCursor(IntPtr.Zero, (int)IDC_STANDARD_CURSORS.IDC_UPARROW));
        break;
      case Cursor.Size:
        SetCursor(LoadCursor(IntPtr.Zero, (int)IDC_STANDARD_CURSORS.IDC_SIZE));
        break;
      case Cursor.Icon:
        SetCursor(LoadCursor(IntPtr.Zero, (int)IDC_STANDARD_CURSORS.IDC_ICON));
        break;
      case Cursor.SizeNWSE:
        SetCursor(LoadCursor(IntPtr.Zero, (int)IDC_STANDARD_CURSORS.IDC_SIZENWSE));
        break;
      case Cursor.SizeNESW:
        SetCursor(LoadCursor(IntPtr.Zero, (int)IDC_STANDARD_CURSORS.IDC_SIZENESW));
        break;
      case Cursor.SizeWE:
        SetCursor(LoadCursor(IntPtr.Zero, (int)IDC_STANDARD_CURSORS.IDC_SIZEWE));
        break;
      case Cursor.SizeNS:
        SetCursor(LoadCursor(IntPtr.Zero, (int)IDC_STANDARD_CURSORS.IDC_SIZENS));
        break;
      case Cursor.SizeAll:
        SetCursor(LoadCursor(IntPtr.Zero, (int)IDC_STANDARD_CURSORS.IDC_SIZEALL));
        break;
      case Cursor.No:
        SetCursor(LoadCursor(IntPtr.Zero, (int)IDC_STANDARD_CURSORS.IDC_NO));
        break;
      case Cursor.Hand:
        SetCursor(LoadCursor(IntPtr.Zero, (int)IDC_STANDARD_CURSORS.IDC_HAND));
        break;
      // Loading maps to the arrow-with-hourglass app-starting cursor, not the plain wait cursor
      // used for Wait.
      case Cursor.Loading:
        SetCursor(LoadCursor(IntPtr.Zero, (int)IDC_STANDARD_CURSORS.IDC_APPSTARTING));
        break;
      case Cursor.Help:
        SetCursor(LoadCursor(IntPtr.Zero, (int)IDC_STANDARD_CURSORS.IDC_HELP));
        break;
      }
    }
  }
}
