namespace Mist
{
  /// <summary>
  /// In clockwise order, so PixelWalker's turn of +1 or -1 (mod 4) is a quarter turn.
  /// </summary>
  public enum WalkerDirection
  {
    Up,
    Right,
    Down,
    Left,
  }
}
