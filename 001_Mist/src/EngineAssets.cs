namespace Mist
{
  /// <summary>
  /// Registers the doodad, space and activity data types. The Core defaults are the handles that
  /// Loaded already loads, under the names the game code uses.
  /// </summary>
  [Dependency(typeof(Assets))]
  public class EngineAssets : EngineComponent
  {
    public static IHandle<CloneableResource<Doodad>> DefaultDoodad => Loaded.Core_Archetypes_Default;
    public static IHandle<CloneableResource<Doodad>> NoneDoodad => Loaded.Core_Archetypes_None;
    public static IHandle<CloneableResource<Doodad>> CursorDoodad => Loaded.Core_Archetypes_Cursor;
    public static IHandle<CloneableResource<Space>> DefaultSpace => Loaded.Core_LevelsSpaces_Default;
    public static IHandle<CloneableResource<Space>> NoneSpace => Loaded.Core_LevelsSpaces_None;

    ComponentHandle<Assets> Assets;

    public override void Initialize()
    {
      base.Initialize();

      var assets = Assets.Handle;
      assets.AddCloneableDataType<Doodad>("doodad", "Archetypes");
      assets.AddCloneableDataType<Space>("space", "Levels/Spaces");
      assets.AddCloneableDataType<Activity>("activity", "Activities");
    }

    public override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);
      Assets.RefreshSibling(info);
    }
  }
}
