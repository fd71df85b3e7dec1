// Stands in for the SDL2 bindings that come with FNA: the window handle is its own native handle.
using System;

namespace SDL2
{
  public static class SDL
  {
    public enum SDL_bool { SDL_FALSE, SDL_TRUE }

    public struct WindowsInfo
    {
      public IntPtr window;
    }

    public struct DriverInfo
    {
      public WindowsInfo win;
    }

    public struct SDL_SysWMinfo
    {
      public DriverInfo info;
    }

    // The game window is a Windows Forms form, so the handle given is already the native window.
    public static SDL_bool SDL_GetWindowWMInfo(IntPtr window, ref SDL_SysWMinfo info)
    {
      info.info.win.window = window;
      return SDL_bool.SDL_TRUE;
    }
  }
}
