using System.IO;
using System.Linq;
using Xunit;

namespace Mist.Tests
{
  /// <summary>
  /// The editor (002_Mist) is WPF, which Mono cannot load, so these follow the engine calls its jobs
  /// make, on the editor's own data.
  /// </summary>
  [Collection("Game")]
  public class EditorTests
  {
    readonly TestGame Game;
    public EditorTests(GameFixture fixture) { Game = fixture.Game; }

    Assets Assets { get { return Game.Engine.Get<Assets>(); } }

    /// <summary>Editor.SetupEditor, SwitchToSpace and EditorViewport.SetupSpace: the space in an
    /// Editor-mode Game\Main.activity, paused, with its EditorCamera found or created.</summary>
    Space Edit(string level, out Activity activity)
    {
      activity = Assets.LoadRequiredResource<CloneableResource<Activity>>(@"Game\Main.activity").Value.CreateInstance(new ActivityContext { Engine = Game.Engine, RunMode = ActivityMode.Editor });
      var space = Assets.LoadRequiredResource<CloneableResource<Space>>(level).Value.CreateInstance(new SpaceContext { Activity = activity });
      space.Paused = true;
      if (space.FindDoodadByName("EditorCamera") == null)
        space.Create(Assets.LoadRequiredResource<CloneableResource<Doodad>>(@"Core\EditorCamera.doodad")).Name = "EditorCamera";
      var grid = space.Get<PixelGrid>();
      for (int i = 0; i < 500 && grid != null && grid.InMemoryChunks.Count < 9; ++i)
      {
        Game.Frames(1);
        System.Threading.Thread.Sleep(10);
      }
      return space;
    }

    static string[] Components(string engineFile)
    {
      var file = Path.Combine(AssetDirectories.CoreLibraryDirectory, engineFile);
      var engine = (ObjectNode)SerialStream.ToTreeOrNull(new StreamReader(new MemoryStream(File.ReadAllBytes(file))));
      return engine.UnnamedChildren.Cast<ObjectNode>().Select(n => n.Type).ToArray();
    }

    [Fact]
    public void EditorEngineHasTheGamesComponentsThenTheEditor()
    {
      // Test-play runs the game in the editor's engine, so all but the game's launcher are needed.
      var expected = Components("Default.engine").Where(n => n != "GameLauncher").Concat(new[] { "GameWindowControl", "Editor" });
      Assert.Equal(expected, Components("Editor.engine"));
    }

    [Fact]
    public void StartSpaceTakesTheEditorCameraAndLoadsChunksAroundIt()
    {
      Activity activity;
      var space = Edit("Default.space", out activity);
      try
      {
        var camera = space.FindDoodadByName("EditorCamera");
        Assert.NotNull(camera.Get<ICamera>());
        Assert.Equal(ActivityMode.Editor, camera.Get<CameraViewport>().OnlyRunInMode);
        Assert.NotNull(space.Get<PixelGridRenderer>());
        Assert.Equal(9, space.Get<PixelGrid>().InMemoryChunks.Count);
      }
      finally { activity.Destroy(); }
    }

    [Fact]
    public void ClonePaintSaveAndReopenKeepsThePixelsAndOneEditorCamera()
    {
      var folder = Path.Combine(AssetDirectories.UserContentDirectory, AssetDirectories.UserCreationsName);
      System.Action clean = () => { foreach (var file in Directory.GetFiles(folder, "Default Copy.space*")) File.Delete(file); };
      clean();
      var clone = Assets.CloneResource(Assets.LoadRequiredResource<CloneableResource<Space>>("Default.space").Value.Identifier);
      Assert.Equal(@"MyCreations\Default Copy.space", clone.FullLibraryName);
      var at = new IntVec2(3, 4);
      Activity activity;
      var space = Edit(clone.FullLibraryName, out activity);
      try
      {
        Assert.NotNull(space.Get<PixelGrid>().AttemptCreatePixelAtPosition(PixelAssets.DefaultBlock, at, PixelCreateMode.DoNotOverwrite));
        Assert.True(space.Save());
      }
      finally { activity.Destroy(); }

      space = Edit(clone.FullLibraryName, out activity);
      try
      {
        Assert.Single(space.Doodads, d => d.Name.StartsWith("EditorCamera"));
        Assert.Same(PixelAssets.DefaultBlock, space.Get<PixelGrid>().GetPixelAtPosition(at).Archetype);
      }
      finally
      {
        activity.Destroy();
        clean();
      }
    }

    /// <summary>Editor.DropResourceOnSpace with an image: the default doodad takes it as its sprite,
    /// sized three times the image, and is placed at the drop point.</summary>
    [Fact]
    public void DroppedImageBecomesTheDefaultDoodadWithItsSprite()
    {
      Activity activity;
      var space = Edit("Default.space", out activity);
      try
      {
        var identifier = Assets.AllAssets[@"Core\DebugCircle16.png"];
        Assert.True(identifier.ActualType.IsA(typeof(IDisplay2DResource)));
        var doodad = space.Create(EngineAssets.DefaultDoodad);
        var sprite = doodad.Get<Sprite>();
        sprite.Source = (IHandle<IDisplay2DResource>)identifier.Load<Resource>();
        sprite.SizeToSource(3);
        doodad.Get<Transform2D>().WorldPosition = new Microsoft.Xna.Framework.Vector2(5, 6);
        Assert.Equal(sprite.Source.Value.Dimensions * 3, doodad.Get<GraphicsArea>().Dimensions);
        Assert.Equal(new Microsoft.Xna.Framework.Vector2(5, 6), doodad.Get<Transform2D>().WorldPosition);
      }
      finally { activity.Destroy(); }
    }

    [Fact]
    public void CopiedObjectPastesBackAsANewDoodad()
    {
      Activity activity;
      var space = Edit("Default.space", out activity);
      try
      {
        var camera = space.FindDoodadByName("EditorCamera");
        var stream = new MemoryStream();
        SerialStream.Serialize((object)camera, stream);
        var tree = (ObjectNode)SerialStream.ToTreeOrNull(new StreamReader(new MemoryStream(stream.ToArray())));
        Assert.Equal("Doodad", tree.Type);
        var pasted = SerialStream.Deserialize<Doodad>(tree, null, new DoodadContext { Space = space, Parent = null, Doodads = space.Doodads });
        Assert.Equal("EditorCamera_1", pasted.Name);
        Assert.NotNull(pasted.Get<CameraViewport>());
      }
      finally { activity.Destroy(); }
    }
  }
}
