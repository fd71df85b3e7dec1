namespace Mist
{
  /// <summary>
  /// Raised by an IWindow after its client area changed; read the new size from ClientArea.
  /// </summary>
  public delegate void WindowResize();
}
