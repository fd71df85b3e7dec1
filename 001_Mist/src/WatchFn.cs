namespace Mist
{
  /// <summary>
  /// A queued asset watch step; returns false when it failed and should be tried again.
  /// </summary>
  public delegate bool WatchFn();
}
