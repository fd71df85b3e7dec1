using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using XnaKeys = Microsoft.Xna.Framework.Input.Keys;

namespace Mist.Tests
{
  [Collection("Game")]
  public class MenuTests
  {
    readonly TestGame Game;
    public MenuTests(GameFixture fixture)
    {
      Game = fixture.Game;
      Game.Focus();
    }

    MainGame Main { get { return Game.MainGame; } }
    Assets Assets { get { return Game.Engine.Get<Assets>(); } }

    static string Name(Space space) { return space.Archetype.Value.Identifier.FullLibraryName; }

    string StartWithLevel(string level)
    {
      Game.UpdateCommandLine(new[] { "Mist.exe", "-Level", level });
      var activity = Assets.LoadRequiredResource<CloneableResource<Activity>>("Game\\Main.activity").Value.CreateInstance(new ActivityContext { Engine = Game.Engine, RunMode = ActivityMode.Game });
      try { return Name(activity.Get<MainGame>().CurrentLevelSpace); }
      finally { activity.Destroy(); Game.UpdateCommandLine(new string[0]); }
    }

    [Fact]
    public void LevelOptionStartsThatLevelAndAnUnknownNameFallsBack()
    {
      Assert.Equal("Game\\Loading.space", StartWithLevel("Game\\Loading.space"));
      Assert.Equal("Game\\Loading.space", StartWithLevel("Loading.space"));
      Assert.Equal("Game\\Menu.space", StartWithLevel("Game\\NoSuchLevel.space"));
    }

    [Fact]
    public void OptionButtonsStepTheirValueAndApplyWritesTheUserFile()
    {
      var menu = Game.Load("Game\\Menu.space");
      var options = Options.GetOptions(Main.Activity);
      foreach (var name in new[] { "Screen", "VSync", "PixelDraw", "PixelUpdate", "MusicVolume", "SfxVolume" })
      {
        var field = typeof(Options).GetField(name);
        int value = (int)field.GetValue(options), count = ((string[])typeof(Options).GetField(name + "Options").GetValue(options)).Length;
        Game.Click(menu.FindDoodadByName(name));
        Assert.Equal((value + 1) % count, field.GetValue(options));
        Game.Click(menu.FindDoodadByName(name), MouseButtons.Right);
        Game.Click(menu.FindDoodadByName(name), MouseButtons.Right);
        Assert.Equal((value + count - 1) % count, field.GetValue(options));
        Game.Click(menu.FindDoodadByName(name));
      }
      int vsync = options.VSync;
      Game.Click(menu.FindDoodadByName("VSync"));
      Assert.EndsWith(": " + options.VSyncOptions[1 - vsync], menu.FindDoodadByName("VSync").Get<TextArea>().Text);
      // Each character of the unwrapped label stands right of the one before it.
      var label = menu.FindDoodadByName("VSync").Get<TextArea>();
      Assert.True(label.GetLocalPositionFromCharacter(new CharacterPosition { Character = 1 }).X < label.GetLocalPositionFromCharacter(new CharacterPosition { Character = 2 }).X);
      try
      {
        Game.Click(menu.FindDoodadByName("Apply"));
        Assert.Equal(vsync == 0, Game.DeviceManager.SynchronizeWithVerticalRetrace);
        Assert.Contains("VSync = [" + (1 - vsync) + "]", File.ReadAllText(options.Space.Archetype.Value.FullPath));
        var reread = Main.Activity.Create(Assets.LoadRequiredResource<CloneableResource<Space>>("Options\\Options.space"));
        Assert.Equal(1 - vsync, reread.Get<Options>().VSync);
        reread.Destroy();
      }
      finally
      {
        options.VSync = vsync;
        options.Apply();
      }
    }

    // One more frame, so that the next press of the same key is seen as new.
    void Press(XnaKeys key)
    {
      Game.Key(key);
      Game.Frames(1);
    }

    [Fact]
    public void EscapeShowsAndHidesThePauseMenuInALevelOnly()
    {
      Game.Load("Game\\Menu.space");
      Press(XnaKeys.Escape);
      Assert.Null(Main.CurrentPauseMenuSpace);
      var level = Game.Load("Game\\Loading.space");
      Press(XnaKeys.Escape);
      Assert.Equal("Game\\PauseMenu.space", Name(Main.CurrentPauseMenuSpace));
      Assert.True(level.Paused);
      Press(XnaKeys.Escape);
      Assert.Null(Main.CurrentPauseMenuSpace);
      Assert.False(level.Paused);
      Press(XnaKeys.Escape);
      Game.Click(Main.CurrentPauseMenuSpace.FindDoodadByName("Resume"));
      Assert.Null(Main.CurrentPauseMenuSpace);
      Assert.False(level.Paused);
      Game.Load("Game\\Menu.space");
    }

    [Fact]
    public void QuitAsksYesOrNoAndYesStopsTheEngine()
    {
      var menu = Game.Load("Game\\Menu.space");
      Game.Click(menu.FindDoodadByName("Quit"));
      var box = Main.Activity.Spaces.Last();
      Assert.Equal("Game\\MessageBox.space", Name(box));
      Game.Click(box.FindDoodadByName("No"));
      Assert.False(box.IsAlive);
      Assert.True(Game.Engine.IsRunning);
      Game.Click(menu.FindDoodadByName("Quit"));
      try
      {
        Game.Click(Main.Activity.Spaces.Last().FindDoodadByName("Yes"));
        Assert.False(Game.Engine.IsRunning);
      }
      finally { typeof(Engine).GetProperty("IsRunning").SetValue(Game.Engine, true); }
    }

    [Fact]
    public void ANoticeIsPrintedAndShownInAPopup()
    {
      var console = Console.Out;
      var printed = new StringWriter();
      Console.SetOut(printed);
      try
      {
        DebugEx.DoNotify("Test", "a notice", NotifyMode.ShowToUsers);
        Game.Frames(1);
      }
      finally { Console.SetOut(console); }
      Assert.Contains("Test: a notice", printed.ToString());
      var popup = Main.Activity.Spaces.Last();
      Assert.Equal("Game\\Popup.space", Name(popup));
      Assert.Equal("Test: a notice", popup.FindDoodadByName("Popup").Get<Popup>().Text);
    }

    Options FirstApply(string option)
    {
      Game.UpdateCommandLine(new[] { "Mist.exe", option });
      var options = Main.Activity.Create(Assets.LoadRequiredResource<CloneableResource<Space>>("Options\\Options.space")).Get<Options>();
      options.Space.Destroy();
      return options;
    }

    [Fact]
    public void TestAndRecordingModesOverrideTheFirstApplyAndRecordingMutesTheJukebox()
    {
      var device = Game.DeviceManager;
      try
      {
        Assert.Equal(1, FirstApply("-NetworkingTestMode").Screen);
        Assert.Equal(new[] { 640, 360 }, new[] { device.PreferredBackBufferWidth, device.PreferredBackBufferHeight });
        Assert.False(device.IsFullScreen);
        Assert.Equal(0, FirstApply("-VideoRecordingMode").MusicVolume);
        Assert.Equal(new[] { 1600, 900 }, new[] { device.PreferredBackBufferWidth, device.PreferredBackBufferHeight });
        var jukebox = Main.Activity.Get<Jukebox>();
        jukebox.Play(Loaded.Game_Sounds_Song10, 1);
        Assert.NotSame(Loaded.Game_Sounds_Song10, jukebox.CurrentSongResource);
      }
      finally
      {
        Game.UpdateCommandLine(new string[0]);
        Options.GetOptions(Main.Activity).Apply();
      }
    }

    [Fact]
    public void CheatsLetRightAltFlyAndPToggleThePlayersImmunity()
    {
      var player = Game.Load("Game\\Chapter1Section1.space").FindDoodadByName("Player");
      var health = player.Get<Health>();
      var transform = player.Get<Transform2D>();
      try
      {
        Press(XnaKeys.P);
        Assert.False(health.ImmuneToHealthChanges);
        Game.UpdateCommandLine(new[] { "Mist.exe", "-CheatsEnabled", "-DrawBadState" });
        // The bad state banner is only drawn, which the XNA stand-in does not show.
        Assert.True(Game.DrawBadState);
        Press(XnaKeys.P);
        Assert.True(health.ImmuneToHealthChanges && health.ImmuneToStatusEffects);
        // Alt comes as Mono's X11 driver delivers it: WM_SYSKEYDOWN for VK_MENU, the X key code in the
        // scan code bits, 108 for Right-Alt and 64 for Left-Alt. Right-Alt flies 10 units a frame for
        // the six frames that see W down; Left-Alt only jumps.
        var rises = new[] { 108, 64 }.Select(alt =>
        {
          float y = transform.WorldPosition.Y;
          Game.Send(0x104, 0x12, 0x61000001 | alt << 16);
          Game.Key(XnaKeys.W, 5);
          Game.Send(0x101, 0x12, unchecked((int)0xC0000001) | alt << 16);
          return transform.WorldPosition.Y - y;
        }).ToArray();
        Assert.Equal(60, rises[0], 3);
        Assert.True(rises[1] < 30, "Left-Alt rose " + rises[1]);
      }
      finally
      {
        Game.UpdateCommandLine(new string[0]);
        Game.Load("Game\\Menu.space");
      }
    }
  }
}
