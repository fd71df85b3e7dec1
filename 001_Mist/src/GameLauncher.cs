namespace Mist
{
  /// <summary>
  /// Starts the game: once every engine component is ready, creates the named activity in Game
  /// mode.
  /// </summary>
  public class GameLauncher : EngineComponent
  {
    // A name, not a handle: the engine file is read before the asset libraries exist.
    [Property]
    public string Activity;

    public override void OnAllComponentsInitialized()
    {
      base.OnAllComponentsInitialized();
      Engine.Get<Assets>().LoadRequiredResource<CloneableResource<Activity>>(Activity).Value.CreateInstance(new ActivityContext() { Engine = Engine, RunMode = ActivityMode.Game });
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);
      serializer.Member("Activity", ref Activity, null);
    }
  }
}
