/*
 * Wraps the Win32 ShowWindow call from user32.dll, together with an enum of its show-command
 * values; Maximize and ShowMaximized share the value 3.
 */
using System;
using Microsoft.Xna.Framework;
using System.Runtime.InteropServices;

namespace Mist
{
  public enum WindowShowStyle : uint
  {
    Hide = 0,
    ShowNormal = 1,
    ShowMinimized = 2,
    ShowMaximized = 3,
    Maximize = 3,
    ShowNormalNoActivate = 4,
    Show = 5,
    Minimize = 6,
    ShowMinNoActivate = 7,
    ShowNoActivate = 8,
    Restore = 9,
    ShowDefault = 10,
    ForceMinimized = 11
  }

  public class Windows
  {
    [DllImport("user32.dll")]
    public static extern bool ShowWindow(IntPtr hWnd, WindowShowStyle nCmdShow);
  }
}
