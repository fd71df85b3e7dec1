namespace Mist
{
  public class SpaceUpdateEvent : BaseEvent<SpaceUpdateEvent>
  {
    /// <summary>
    /// How many Space's Update the Space has had. Resets between play sessions.
    /// </summary>
    public int Frame = 0;

    /// <summary>
    /// The amount of game-time to be simulated.
    /// This is consistent between restarts as long as the game hasn't lagged.
    /// </summary>
    public float ScaledFrameTime = 0.0f;
    /// <summary>
    /// The same as Scaled, but pausing causes this time to progress
    /// as if it weren't paused.
    /// </summary>
    public float UnscaledFrameTime = 0.0f;
    /// <summary>
    /// Real-world time in seconds since last update.
    /// </summary>
    public float TrueFrameTime = 0.0f;

    /// <summary>
    /// Totals from before this update; Space adds the frame times after the events have been sent.
    /// </summary>
    public float ScaledTimeAlive = 0.0f;
    public float UnscaledTimeAlive = 0.0f;
    public float TrueTimeAlive = 0.0f;
  }
}
