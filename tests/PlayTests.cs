using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Xunit;
using XnaKeys = Microsoft.Xna.Framework.Input.Keys;

namespace Mist.Tests
{
  /// <summary>
  /// Playing with pixels from the keys and the mouse: casting from the inventory, pixel info, the
  /// sandbox, kids mode, the generated world and the stress test.
  /// </summary>
  [Collection("Game")]
  public class PlayTests
  {
    readonly TestGame Game;

    public PlayTests(GameFixture fixture)
    {
      Game = fixture.Game;
    }

    Form Form { get { return (Form)Control.FromHandle(Game.Window.Handle); } }

    void Raise(string method, MouseEventArgs args)
    {
      typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { args });
    }

    /// <summary>The window position of a world position, through the named camera of the space.</summary>
    System.Drawing.Point Screen(Space space, Vector2 world)
    {
      var camera = space.FindDoodadByName("Camera");
      var area = camera.Get<CameraViewport>().LetterboxedRenderArea;
      float scale = area.Height / camera.Get<CameraOrthographic2D>().Size;
      var p = (world - camera.Get<Transform2D>().WorldPosition) * scale;
      return new System.Drawing.Point(area.X + area.Width / 2 + (int)p.X, area.Y + area.Height / 2 - (int)p.Y);
    }

    /// <summary>Holds a mouse button at a world position for the given number of frames.</summary>
    void Press(Space space, Vector2 world, MouseButtons button, int frames)
    {
      var p = Screen(space, world);
      Raise("OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));
      // The cursors follow the mouse one frame late.
      Game.Frames(2);
      Raise("OnMouseDown", new MouseEventArgs(button, 1, p.X, p.Y, 0));
      Game.Frames(frames);
      Raise("OnMouseUp", new MouseEventArgs(button, 1, p.X, p.Y, 0));
      Game.Frames(2);
    }

    static int Count(PixelGrid grid, string type, IntVec2 min, IntVec2 max)
    {
      int count = 0;
      for (int y = min.Y; y <= max.Y; ++y)
        for (int x = min.X; x <= max.X; ++x)
        {
          var p = grid.GetPixelAtPosition(new IntVec2(x, y));
          if (p != null && p.Archetype.Value.Identifier.FriendlyName == type)
            ++count;
        }
      return count;
    }

    static bool Shown(Doodad owner, string cursor)
    {
      return owner.Children.FindChildByName(cursor).Get<Sprite>().Visible;
    }

    [Fact]
    public void TheMouseCastsAndTakesBackTheSelectedPixelsAndTheKeysAndWheelSelectTheSlot()
    {
      var level = Game.Load("Game\\Chapter1Section1.space");
      var grid = level.Get<PixelGrid>();
      var player = level.FindDoodadByName("Player");
      var inventory = player.Get<Inventory>();
      Game.Frames(60);
      inventory.Slots.Clear();
      inventory.AddItem(PixelAssets.Get("Stone"), 500, false);
      inventory.AddItem(PixelAssets.Get("Sand"), 500, false);
      inventory.AddItem(PixelAssets.Get("Bullet"), 50, false);

      var at = player.Get<Transform2D>().WorldPosition + new Vector2(100, 80);
      var cell = grid.RealToPixelWorldPosition(at);
      IntVec2 min = cell - new IntVec2(20, 20), max = cell + new IntVec2(20, 20);

      Game.Key(XnaKeys.D1);
      Press(level, at, MouseButtons.Left, 10);
      int stones = Count(grid, "Stone", min, max);
      Assert.True(stones > 0);
      Assert.Equal(500 - stones, inventory.Slots[0].StackCount);
      Assert.True(Shown(player, "SolidCursor") && !Shown(player, "SprayCursor"));
      Press(level, at, MouseButtons.Right, 30);
      Assert.True(Count(grid, "Stone", min, max) < stones);
      Assert.True(inventory.Slots[0].StackCount > 500 - stones);

      Game.Key(XnaKeys.D2);
      Press(level, at + new Vector2(0, 100), MouseButtons.Left, 5);
      Assert.Equal(1, inventory.ModdedIndex);
      Assert.True(inventory.Slots[1].StackCount < 500);
      Assert.True(Shown(player, "SprayCursor") && !Shown(player, "SolidCursor"));

      Game.Key(XnaKeys.OemComma);
      Assert.Equal(0, inventory.ModdedIndex);
      Game.Key(XnaKeys.OemCloseBrackets);
      Game.Key(XnaKeys.OemPlus);
      Assert.Equal(2, inventory.ModdedIndex);
      Game.Key(XnaKeys.OemMinus);
      Game.Key(XnaKeys.OemOpenBrackets);
      Game.Key(XnaKeys.OemPeriod);
      Assert.Equal(1, inventory.ModdedIndex);
      Raise("OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
      Game.Frames(2);
      Assert.Equal(2, inventory.ModdedIndex);
      Press(level, at, MouseButtons.Left, 5);
      Assert.True(inventory.Slots[2].StackCount < 50);
      Assert.True(Shown(player, "ProjectileCursor"));
      Game.Key(XnaKeys.D0);
      Assert.Equal(9, inventory.SelectedIndex);
    }

    [Fact]
    public void CtrlAndAClickShowThePixelInfoAndTabClosesIt()
    {
      var level = Game.Load("Game\\Chapter1Section1.space");
      var grid = level.Get<PixelGrid>();
      var player = level.FindDoodadByName("Player");
      Game.Frames(60);
      var at = player.Get<Transform2D>().WorldPosition + new Vector2(100, 80);
      grid.AttemptCreatePixelAtPosition(PixelAssets.Get("Metal"), grid.RealToPixelWorldPosition(at), PixelCreateMode.AlwaysOverwrite);
      var archetype = Game.Engine.Get<Assets>().LoadRequiredResource<CloneableResource<Space>>("Game\\PixelInfo.space");

      Game.Hold(XnaKeys.LeftControl, true);
      Press(level, at, MouseButtons.Left, 1);
      Game.Hold(XnaKeys.LeftControl, false);
      var info = Game.Overlay(archetype);
      Assert.StartsWith("Metal", info.FindDoodadByName("InfoText").Get<TextArea>().Text);
      Assert.True(level.Paused);

      Game.Key(XnaKeys.Tab);
      Assert.False(level.Paused);
      Game.Frames(40);
      Assert.False(info.IsAlive);
    }

    static int CountAll(PixelGrid grid, string type, int halfX = 130, int halfY = 72)
    {
      return Count(grid, type, new IntVec2(-halfX, -halfY), new IntVec2(halfX, halfY));
    }

    [Fact]
    public void TheSandboxListTogglesAndTheButtonsPaintThePrimaryAndSecondaryTypes()
    {
      var level = Game.Load("Game\\Sandbox.space");
      var grid = level.Get<PixelGrid>();
      Game.WaitForChunks(grid, 9);
      level.Get<BorderCreator>().ClearInnerSpace();
      var list = Game.Overlay(Game.Engine.Get<Assets>().LoadRequiredResource<CloneableResource<Space>>("Game\\PixelListHud.space"));
      var hud = list.FindDoodadByName("PixelListHud").Get<PixelListHud>();

      Assert.False(hud.Visible);
      Game.Key(XnaKeys.Tab);
      Assert.True(hud.Visible);
      Game.Key(XnaKeys.Enter);
      Assert.False(hud.Visible);
      Game.Key(XnaKeys.Space);
      Assert.True(hud.Visible);
      // A still solid among the icons that the list camera shows.
      var solids = new[] { "Wood", "StoneBrick", "Gold", "Glass", "Diamond", "SolidStone", "Brick", "Block", "Metal", "Stone" };
      var chosen = hud.Slots.First(s => solids.Contains(s.PixelType.Value.Identifier.FriendlyName) && Math.Abs(s.ItemSlot.Get<Transform2D>().WorldPosition.Y) < 150);
      Game.Click(chosen.ItemSlot, MouseButtons.Left);
      Game.Key(XnaKeys.Space);
      Assert.False(hud.Visible);

      Press(level, new Vector2(-300, 100), MouseButtons.Left, 3);
      Press(level, new Vector2(300, 100), MouseButtons.Right, 3);
      Assert.True(Count(grid, chosen.PixelType.Value.Identifier.FriendlyName, new IntVec2(-70, 10), new IntVec2(-50, 30)) > 20);
      Assert.True(Count(grid, "Water", new IntVec2(50, 0), new IntVec2(70, 30)) > 20);
      Assert.Equal(0, CountAll(grid, "Sand"));
    }

    /// <summary>Runs the body and fails with the first bad state that the game reported in it.</summary>
    static void WithoutBadState(System.Action body)
    {
      Exception bad = null;
      BadStateFn record = (e, first, clues) => bad = bad ?? e;
      BadState.OnBadState += record;
      try { body(); }
      finally { BadState.OnBadState -= record; }
      Assert.True(bad == null, bad?.ToString());
    }

    [Fact]
    public void KidsModeKeysSnowRainBurnBringTheHoundVirusAndAntibodyClearAndDropShapes()
    {
      WithoutBadState(() =>
      {
        var level = Game.Load("Game\\KidsMode.space");
        var grid = level.Get<PixelGrid>();
        Game.WaitForChunks(grid, 9);
        Game.Frames(60);
        Assert.True(CountAll(grid, "Snow") > 0, "snow");
        Assert.Equal(0, CountAll(grid, "Water"));

        Game.Key(XnaKeys.S);
        Game.Key(XnaKeys.R);
        Game.Key(XnaKeys.F);
        Game.Frames(3);
        Assert.True(CountAll(grid, "Water") > 0, "rain");
        Assert.True(CountAll(grid, "Fire") > 0, "fire");
        Game.Key(XnaKeys.R);
        Game.Key(XnaKeys.F);

        Game.Key(XnaKeys.D);
        Game.Key(XnaKeys.D);
        Assert.Single(level.Doodads.Where(d => d.Get<Hound>() != null));
        Game.Key(XnaKeys.V);
        Game.Key(XnaKeys.A);
        Assert.InRange(CountAll(grid, "Virus"), 1, 3);
        Assert.InRange(CountAll(grid, "Antibody"), 1, 3);

        Game.Key(XnaKeys.E);
        Assert.Equal(0, CountAll(grid, "Snow") + CountAll(grid, "Water") + CountAll(grid, "Virus"));
        Assert.True(CountAll(grid, "Fire") > 900, "clear " + CountAll(grid, "Fire"));
        // A plain key drops a shape of at least a 3-pixel radius; the border stays in place.
        Game.Frames(400);
        int before = Enumerable.Range(-72, 145).Sum(y => Enumerable.Range(-130, 261).Count(x => grid.GetPixelAtPosition(new IntVec2(x, y)) != null));
        Game.Key(XnaKeys.Q);
        int after = Enumerable.Range(-72, 145).Sum(y => Enumerable.Range(-130, 261).Count(x => grid.GetPixelAtPosition(new IntVec2(x, y)) != null));
        Assert.True(after - before > 10, "shape " + before + " " + after);
        Assert.NotNull(grid.GetPixelAtPosition(new IntVec2(131, 0)));
      });
    }

    [Fact]
    public void TheGeneratedWorldGrowsGroundAroundThePlayerAndTheStressTestRunsEveryType()
    {
      WithoutBadState(() =>
      {
        var level = Game.Load("Game\\Infinite.space");
        var grid = level.Get<PixelGrid>();
        Game.WaitForChunks(grid, 9);
        var player = level.FindDoodadByName("Player");
        Game.Until(() => player.Get<CharacterMovement>().FootStatus == FootMode.Ground, 600);
        Assert.Equal(FootMode.Ground, player.Get<CharacterMovement>().FootStatus);
        Assert.True(CountAll(grid, "Dirt", 128, 128) + CountAll(grid, "Grass", 128, 128) > 1000);
        Assert.Equal(0, Count(grid, "Dirt", new IntVec2(-128, 300), new IntVec2(128, 400)));
        // One chunk in ten brings an element pickup; the seed is the chunk index.
        Assert.Contains(level.Doodads, d => d.Get<PixelPickup>() != null && new[] { "Sand", "Water", "Wood" }.Contains(d.Get<PixelPickup>().PixelType.Value.Identifier.FriendlyName));

        // With no pickups and no solid layers to choose from, the chunks still generate.
        level = Game.Load("Game\\Infinite.space", space =>
        {
          space.Get<BasicWorldGenerator>().GeneratedPickups.Clear();
          space.Get<BasicWorldGenerator>().GeneratedLayerSolids.Clear();
        });
        Game.WaitForChunks(level.Get<PixelGrid>(), 9);

        // The stress test unloads every chunk or restarts the level at random; seeded before its
        // first frame, it only unloads in the frames here.
        level = Game.Load("Game\\StressTest.space", space =>
        {
          var stress = space.Components.First(c => c.GetType().Name == "StressTest");
          stress.GetType().GetField("Rand", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stress, new FastRandom(4));
        });
        Game.WaitForChunks(level.Get<PixelGrid>(), 9);
        var seen = new System.Collections.Generic.HashSet<object>();
        for (int i = 0; i < 60; ++i)
        {
          Game.Frames(1);
          grid = Game.MainGame.CurrentLevelSpace.Get<PixelGrid>();
          foreach (var pixel in grid.InMemoryChunks.Values.SelectMany(c => c.InnerPixels))
            seen.Add(pixel.Archetype);
        }
        Game.Load("Game\\Sandbox.space");
        Assert.True(seen.Count > 50, seen.Count.ToString());
      });
    }
  }
}
