/*
 * Creates the starting space when the activity runs in Game mode, and serializes which space that
 * is.
 */
namespace Mist
{
  public class GameStartup : ActivityComponent
  {
    [Property]
    public IHandle<CloneableResource<Space>> StartingLevel;
    Space CurrentLevel;

    public override void Initialize()
    {
      base.Initialize();
      if (Activity.RunMode == ActivityMode.Game)
        CurrentLevel = StartingLevel.Value.CreateInstance(new SpaceContext() { Activity = Activity });
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);
      // The StartingLevel member is serialized with EngineAssets.DefaultSpace passed as its
      // default value.
      serializer.Member("StartingLevel", ref StartingLevel, EngineAssets.DefaultSpace);
    }
  }
}
