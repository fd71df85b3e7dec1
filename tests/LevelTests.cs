using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;
using XnaKeys = Microsoft.Xna.Framework.Input.Keys;

namespace Mist.Tests
{
  [Collection("Game")]
  public class LevelTests
  {
    readonly TestGame Game;
    public LevelTests(GameFixture fixture) { Game = fixture.Game; }

    MainGame Main { get { return Game.MainGame; } }

    // Every LevelLoaded the main activity sends while the action runs.
    List<IHandle<CloneableResource<Space>>> LevelsLoadedBy(System.Action action)
    {
      var loaded = new List<IHandle<CloneableResource<Space>>>();
      var connection = Main.Activity.ConnectToSelf(MainGame.Events.LevelLoaded, e => loaded.Add(e.Value), Main.Activity);
      try { action(); }
      finally { connection.Disconnect(); }
      return loaded;
    }

    // Runs frames until the level is current, its first chunks are in and its fade is gone.
    void WaitForLevel(IHandle<CloneableResource<Space>> level)
    {
      Assert.True(Game.Until(() => Main.CurrentLevelSpace.Archetype == level, 900));
      var grid = Main.CurrentLevelSpace.Get<PixelGrid>();
      if (grid != null)
        Game.WaitForChunks(grid, 1);
      Assert.True(Game.Until(() => !ObjectLife.IsAlive(Main.LastTransitionSpace), 900));
    }

    // The level buttons LevelSelect shows on its current page, top to bottom.
    static List<Doodad> Shown(Space menu)
    {
      return menu.Doodads.Where(d => d.Get<Button>() != null && d.Get<Transform2D>().WorldPosition.X == 1000).OrderByDescending(d => d.Get<Transform2D>().WorldPosition.Y).ToList();
    }

    // The menu's level pages, from the first on, turned with Next until it is disabled; one more Next and a Prev on
    // the first page change nothing.
    List<List<string>> Pages(Space menu)
    {
      var select = menu.FindDoodadByName("LevelSelect").Get<LevelSelect>();
      var prev = select.PrevButton.Doodad;
      var next = select.NextButton.Doodad;
      Assert.Equal(0, select.Page);
      Assert.False(prev.Get<Button>().Enabled);
      Game.Click(prev);
      Assert.Equal(0, select.Page);
      var pages = new List<List<string>> { Shown(menu).Select(b => b.Get<TextArea>().Text).ToList() };
      while (next.Get<Button>().Enabled)
      {
        Game.Click(next);
        Assert.True(prev.Get<Button>().Enabled);
        pages.Add(Shown(menu).Select(b => b.Get<TextArea>().Text).ToList());
      }
      Game.Click(next);
      Assert.Equal(pages.Count - 1, select.Page);
      while (prev.Get<Button>().Enabled)
        Game.Click(prev);
      Assert.Equal(0, select.Page);
      return pages;
    }

    [Fact]
    public void LevelSelectPagesSevenLevelsAtATimeAndAClickFadesIntoTheLevelWithItsDialog()
    {
      var menu = Game.Load("Game\\Menu.space");
      Game.Frames(2);
      var pages = Pages(menu);
      var names = pages.SelectMany(p => p).ToList();
      Assert.True(pages.Count >= 3);
      Assert.All(pages.Take(pages.Count - 1), p => Assert.Equal(7, p.Count));
      Assert.InRange(pages.Last().Count, 1, 7);
      Assert.Equal(names.Count, names.Distinct().Count());
      Assert.Subset(new HashSet<string>(names), new HashSet<string> { "The Beginning", "Credits", "Sandbox", "Kids Mode", "Chapter8 Section5" });
      // Spaces without LevelMeta (the menu, the loading screen, the HUD) are not levels.
      Assert.DoesNotContain("Menu", names);
      Assert.DoesNotContain("Loading", names);
      Assert.DoesNotContain("Hud", names);

      for (int page = 0; !pages[page].Contains("The Beginning"); ++page)
        Game.Click(menu.FindDoodadByName("LevelSelect").Get<LevelSelect>().NextButton.Doodad);
      var loaded = LevelsLoadedBy(() =>
      {
        Game.Click(Shown(menu).First(b => b.Get<TextArea>().Text == "The Beginning"));
        var fade = Main.LastTransitionSpace;
        Assert.Same(Loaded.Game_LevelsSpaces_LevelTransition, fade.Archetype);
        Assert.Same(menu, Main.CurrentLevelSpace);
        Assert.False(Game.Engine.Get<ClickableUpdater>().Active);
        var dialog = fade.FindDoodadByName("Dialog").Get<TextArea>();
        Assert.True(Game.Until(() => dialog.Text == "A world of pixels lies ahead."));
        WaitForLevel(Loaded.Game_LevelsSpaces_Chapter1Section1);
      });
      Assert.Equal(new[] { Loaded.Game_LevelsSpaces_Chapter1Section1 }, loaded);
      Assert.False(menu.IsAlive);
      Assert.True(Game.Engine.Get<ClickableUpdater>().Active);
    }

    [Fact]
    public void AHiddenLevelIsLeftOutOfTheLevelSelect()
    {
      var meta = Loaded.Game_LevelsSpaces_Credits.Value.Meta.Get<LevelMeta>();
      var shown = Pages(Game.Load("Game\\Menu.space")).SelectMany(p => p).ToList();
      meta.Hidden = true;
      try
      {
        var hidden = Pages(Game.Load("Game\\Menu.space")).SelectMany(p => p).ToList();
        Assert.Contains("Credits", shown);
        Assert.Equal(shown.Where(n => n != "Credits").OrderBy(n => n), hidden.OrderBy(n => n));
      }
      finally { meta.Hidden = false; }
    }

    [Fact]
    public void ChangeLevelButtonsLoadTheirLevelOrRestartTheCurrentOneAndAskFirstWhenTheyConfirm()
    {
      var menu = Game.Load("Game\\Menu.space");
      var loaded = LevelsLoadedBy(() =>
      {
        Game.Click(menu.FindDoodadByName("Play"));
        Assert.NotSame(Main.MessageBoxSpace, Main.Activity.Spaces.Last().Archetype);
        WaitForLevel(Loaded.Game_LevelsSpaces_Chapter1Section1);
      });
      Assert.Equal(new[] { Loaded.Game_LevelsSpaces_Chapter1Section1 }, loaded);

      var level = Main.CurrentLevelSpace;
      Game.Key(XnaKeys.Escape);
      Game.Click(Game.Overlay(Main.PauseMenuSpace).FindDoodadByName("Restart"));
      var box = Game.Overlay(Main.MessageBoxSpace);
      Assert.Equal("Are you sure?", box.FindDoodadByName("Message").Get<TextArea>().Text);
      Game.Click(box.FindDoodadByName("No"));
      Game.Frames(30);
      Assert.False(box.IsAlive);
      Assert.Same(level, Main.CurrentLevelSpace);

      loaded = LevelsLoadedBy(() =>
      {
        Game.Click(Game.Overlay(Main.PauseMenuSpace).FindDoodadByName("Restart"));
        Game.Click(Game.Overlay(Main.MessageBoxSpace).FindDoodadByName("Yes"));
        WaitForLevel(Loaded.Game_LevelsSpaces_Chapter1Section1);
      });
      Assert.Equal(new[] { Loaded.Game_LevelsSpaces_Chapter1Section1 }, loaded);
      Assert.NotSame(level, Main.CurrentLevelSpace);
      Assert.Null(Main.CurrentPauseMenuSpace);

      Game.Key(XnaKeys.Escape);
      Game.Click(Game.Overlay(Main.PauseMenuSpace).FindDoodadByName("Menu"));
      Game.Click(Game.Overlay(Main.MessageBoxSpace).FindDoodadByName("Yes"));
      WaitForLevel(Loaded.Game_LevelsSpaces_Menu);
    }

    [Fact]
    public void WalkingIntoAGatewayLoadsItsLevelOrMovesThePlayerToTheNamedGatewayInThisOne()
    {
      var level = Game.Load("Game\\Chapter1Section1.space");
      var player = level.FindDoodadByName("Player");
      var a = level.Create(Loaded.Game_Archetypes_LevelGateway);
      var b = level.Create(Loaded.Game_Archetypes_LevelGateway);
      a.Get<Transform2D>().WorldPosition = new Vector2(150, 40);
      b.Get<Transform2D>().WorldPosition = new Vector2(-200, 40);
      a.Get<LevelGateway>().ToGateway = b.Name;
      Game.Frames(30);
      Game.Hold(XnaKeys.D, true);
      try
      {
        Assert.True(Game.Until(() => level.Paused, 300));
        Assert.True(Game.Until(() => !level.Paused && player.Get<Transform2D>().WorldPosition.X < -150, 900));
        Assert.Same(level, Main.CurrentLevelSpace);

        player.Get<Transform2D>().WorldPosition = new Vector2(1600, 40);
        var loaded = LevelsLoadedBy(() => WaitForLevel(Loaded.Game_LevelsSpaces_Credits));
        Assert.Equal(new[] { Loaded.Game_LevelsSpaces_Credits }, loaded);
      }
      finally { Game.Hold(XnaKeys.D, false); Game.Frames(2); }
    }

    [Fact]
    public void TheMenuCameraPansToItsTargetsAndTheCreditsWalkerWalksRightUnderAFollowingCamera()
    {
      var menu = Game.Load("Game\\Menu.space");
      var camera = menu.FindDoodadByName("Camera").Get<Transform2D>();
      Game.Click(menu.FindDoodadByName("Extras"));
      Assert.True(Game.Until(() => Vector2.Distance(camera.WorldPosition, new Vector2(500, -800)) < 1));
      Game.Click(menu.FindDoodadByName("Back"));
      Assert.True(Game.Until(() => Vector2.Distance(camera.WorldPosition, new Vector2(500, 0)) < 1));
      Game.Click(menu.FindDoodadByName("Extras"));
      Assert.True(Game.Until(() => Vector2.Distance(camera.WorldPosition, new Vector2(500, -800)) < 1));
      Game.Click(menu.FindDoodadByName("Credits"));
      WaitForLevel(Loaded.Game_LevelsSpaces_Credits);

      var credits = Main.CurrentLevelSpace;
      var walker = credits.FindDoodadByName("Walker").Get<Transform2D>();
      var view = credits.FindDoodadByName("Camera").Get<Transform2D>();
      var text = credits.FindDoodadByNames("Camera", "Credits").Get<Transform2D>();
      float x = walker.WorldPosition.X, scroll = text.LocalPosition.Y;
      Game.Frames(180);
      Assert.True(walker.WorldPosition.X > x + 100);
      Assert.InRange(walker.WorldPosition.Y, 0, 60);
      Assert.InRange(view.WorldPosition.X, walker.WorldPosition.X - 20, walker.WorldPosition.X + 20);
      Assert.True(text.LocalPosition.Y > scroll + 50);
    }

    [Fact]
    public void DayNightLightsTheLevelFromItsGradientsAndWrapsTheDay()
    {
      var level = Game.Load("Game\\Chapter1Section1.space");
      var graphics = level.Get<GraphicsContainer>();
      var day = level.Get<DayNight>();
      Assert.True(graphics.EnableLighting);
      day.CurrentTimeSeconds = 0;
      Game.Frames(1);
      var morning = graphics.AmbientLight;
      day.CurrentTimeSeconds = day.DayLengthSeconds / 2;
      Game.Frames(1);
      Assert.Equal(day.AmbientLightGradient.Value.Sampler.SampleColor(day.CurrentTimeSeconds / day.DayLengthSeconds), graphics.AmbientLight);
      Assert.NotEqual(morning, graphics.AmbientLight);
      Assert.NotEqual(day.GodRayLightGradient.Value.Sampler.SampleColor(0), graphics.GodRaysTint);
      day.CurrentTimeSeconds = day.DayLengthSeconds - 0.001f;
      Game.Frames(1);
      Assert.InRange(day.CurrentTimeSeconds, 0, 0.1f);
    }
  }
}
