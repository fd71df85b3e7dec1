namespace Mist
{
  /// <summary>
  /// Team numbers are plain ints (Health.Team, Pixel.Team); 0 is the default of both.
  /// </summary>
  public static class Team
  {
    public const int Neither = 0;
  }
}
