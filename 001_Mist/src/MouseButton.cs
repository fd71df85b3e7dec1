using System;

namespace Mist
{
  /// <summary>
  /// Flags, because the editor ORs the pressed buttons into one value.
  /// </summary>
  [Flags]
  public enum MouseButton
  {
    Left = 1,
    Middle = 2,
    Right = 4,
    Back = 8,
    Forward = 16,
  }
}
