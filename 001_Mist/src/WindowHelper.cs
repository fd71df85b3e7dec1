/*
 * Gets the native window handle behind an SDL-backed XNA game window by querying SDL's window
 * manager info.
 */
using System;
using Microsoft.Xna.Framework;
using SDL2;

namespace Mist
{
  public static class WindowHelper
  {
    public static IntPtr GetCrossPlatformWindowHandle(this GameWindow window)
    {
      var wmInfo = new SDL.SDL_SysWMinfo();
      SDL.SDL_GetWindowWMInfo(window.Handle, ref wmInfo);
      // Windows only
      var handle = wmInfo.info.win.window;
      return handle;
    }
  }
}
