using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using XnaKeys = Microsoft.Xna.Framework.Input.Keys;

namespace Mist.Tests
{
  [Collection("Game")]
  public class DialogTriggerTests
  {
    readonly TestGame Game;
    public DialogTriggerTests(GameFixture fixture) { Game = fixture.Game; }

    Space DialogSpace { get { return Game.Overlay(Loaded.Game_LevelsSpaces_Dialog); } }

    [Fact]
    public void SignsAndCharactersTypeTheirLinesWhichTabAndEnterAdvance()
    {
      var space = Game.Load("Game\\Chapter3Section1.space");
      var player = space.FindDoodadByName("Player").Get<Transform2D>();
      var text = DialogSpace.FindDoodadByNames("Window", "TextArea").Get<TextArea>();
      var window = DialogSpace.FindDoodadByName("Camera").Get<CameraViewport>();
      Assert.False(window.Visible);
      player.WorldPosition = new Vector2(200, 30);
      Assert.True(Game.Until(() => text.Text.Length > 0, 10));
      Assert.True(window.Visible);
      Assert.StartsWith(text.Text, "Welcome, traveller.");
      Assert.NotEqual("Welcome, traveller.", text.Text);
      Assert.True(Game.Until(() => text.Text == "Welcome, traveller.", 60));
      Game.Key(XnaKeys.Tab);
      Assert.True(Game.Until(() => text.Text == "Press Tab or Enter to read on.", 60), text.Text);
      Game.Key(XnaKeys.Enter);
      Assert.False(window.Visible);

      // Dug turns to the player and talks; walking off and back resumes at the line reached.
      var dug = space.FindDoodadByName("Dug").Get<Sprite>();
      player.WorldPosition = new Vector2(420, 30);
      Assert.True(Game.Until(() => text.Text == "I am Dug.", 60), text.Text);
      Assert.Same(Loaded.Game_Animations_DugTalk, dug.Source);
      Assert.Equal(SpriteEffects.FlipHorizontally, dug.Options);
      Game.Key(XnaKeys.Tab);
      player.WorldPosition = new Vector2(300, 30);
      Game.Frames(5);
      Assert.False(window.Visible);
      Assert.Same(Loaded.Game_Animations_DugIdle, dug.Source);
      player.WorldPosition = new Vector2(480, 30);
      Assert.True(Game.Until(() => text.Text == "The wolves live to the west.", 60), text.Text);
      Assert.Equal(SpriteEffects.None, dug.Options);
      Game.Key(XnaKeys.Enter);
      Assert.False(window.Visible);

      // A sign whose text holds only separators opens no dialog.
      space.FindDoodadByName("Sign").Get<DialogTrigger>().Text = ";";
      player.WorldPosition = new Vector2(200, 30);
      Game.Frames(5);
      Assert.False(window.Visible);
    }

    static Doodad Text(Space space, string text)
    {
      return space.Doodads.FirstOrDefault(d => d.Get<FloatingText>() != null && d.Get<TextArea>().Text == text);
    }

    [Fact]
    public void WalkingThroughChapter3Section2RunsItsTriggers()
    {
      var space = Game.Load("Game\\Chapter3Section2.space");
      var player = space.FindDoodadByName("Player").Get<Transform2D>();
      Game.Frames(2);
      Assert.Same(Loaded.Game_Sounds_Belong, Game.MainGame.Activity.Get<Jukebox>().CurrentSongResource);
      Assert.False(space.FindDoodadByName("Note").Get<TextArea>().Visible);
      Assert.True(Game.Until(() => space.FindDoodadByName("Firefly") == null, 70), "firefly");
      player.WorldPosition = new Vector2(200, 30);
      Assert.True(Game.Until(() => space.Doodads.Any(d => d.Archetype == Loaded.Game_Archetypes_Hound && d.Name != "Pup"), 10));
      // Standing on the plate raises a marker above it for as long as the player stays.
      player.WorldPosition = new Vector2(300, 30);
      Assert.True(Game.Until(() => space.Doodads.Any(d => d.Archetype == Loaded.Game_Archetypes_TriggerTarget), 10), "plate");
      player.WorldPosition = new Vector2(400, 30);
      Assert.True(Game.Until(() => !space.Doodads.Any(d => d.Archetype == Loaded.Game_Archetypes_TriggerTarget), 10), "plate left");
      player.WorldPosition = new Vector2(300, 30);
      Assert.True(Game.Until(() => space.Doodads.Any(d => d.Archetype == Loaded.Game_Archetypes_TriggerTarget), 10), "plate again");
      player.WorldPosition = new Vector2(400, 30);
      Assert.True(Game.Until(() => space.FindDoodadByNames("ChangeDialog", "Sign").Get<DialogTrigger>().Text == "Thank you!", 10));
      player.WorldPosition = new Vector2(600, 30);
      Assert.True(Game.Until(() => space.FindDoodadByNames("DeleteTarget", "Target") == null, 10));
      // The spring pours water where the check above it looks for water.
      player.WorldPosition = new Vector2(800, 30);
      Assert.True(Game.Until(() => Text(space, "Water!") != null, 60));
      // The last coin unlocks the secret: a diamond pickup.
      player.WorldPosition = new Vector2(1000, 30);
      Assert.True(Game.Until(() => Text(space, "Secret!") != null, 10));
      Assert.Contains(space.Doodads, d => d.Get<PixelPickup>() != null && d.Get<PixelPickup>().PixelType == PixelAssets.Get("Diamond"));

      // Leaving the bell rebuilds the hurt pup from its archetype.
      var pup = space.FindDoodadByName("Pup");
      var bell = space.FindDoodadByName("Bell").Get<Sprite>();
      Assert.Same(Loaded.Game_Textures_TriggerTarget, bell.Source);
      pup.Get<Health>().Value = 20;
      player.WorldPosition = new Vector2(-400, 30);
      Game.Frames(5);
      Assert.True(pup.IsAlive, "pup");
      player.WorldPosition = new Vector2(-200, 30);
      Game.Frames(5);
      Assert.False(pup.IsAlive);
      // The bell holds its Triggered sprite (it has none) for HoldTime, then shows AfterTriggered.
      Assert.Same(GraphicsAssets.NoneTexture2D, bell.Source);
      Game.Frames(60);
      Assert.Same(Loaded.Game_Textures_Trigger, bell.Source);
      Assert.Contains(space.Doodads, d => d.Archetype == Loaded.Game_Archetypes_Hound && d.Get<Health>().Value == 50 && d.Get<Transform2D>().WorldPosition.X < -450);

      // K opens the gate to Chapter3Section1 while the player's health is above 50.
      Game.Key(XnaKeys.K);
      Assert.True(Game.Until(() => Game.MainGame.CurrentLevelSpace.Archetype == Loaded.Game_LevelsSpaces_Chapter3Section1, 300), "gate");
    }

    static Trigger NewTrigger(Space space, Vector2 at, string name = null)
    {
      var doodad = space.Create(Loaded.Game_Archetypes_TriggerDefault);
      doodad.Get<Transform2D>().WorldPosition = at;
      if (name != null)
        doodad.Name = name;
      var trigger = doodad.Get<Trigger>();
      trigger.NumberOfRuns = 100;
      return trigger;
    }

    static int Runs(Trigger trigger) { return 100 - trigger.NumberOfRuns; }

    [Fact]
    public void TriggerConditionsCompareValuesWatchDoodadsKeysAndWhoTouches()
    {
      Assert.True(Trigger.TestCondition(TriggerCondition.BIsLessThanA, 5, 3));
      Assert.False(Trigger.TestCondition(TriggerCondition.BIsLessThanA, 3, 5));
      Assert.True(Trigger.TestCondition(TriggerCondition.BIsGreaterOrEqualToA, 3, 3));
      Assert.True(Trigger.TestCondition(TriggerCondition.BStartsWithA, "Pl", "Player"));
      Assert.False(Trigger.TestCondition(TriggerCondition.AStartsWithB, "Pl", "Player"));
      Assert.True(Trigger.TestCondition(TriggerCondition.AIsLessOrEqualToB, 2f, 2f));
      Assert.True(Trigger.TestCondition(TriggerCondition.NotEqual, 1, 2));
      Assert.True(Trigger.TestCondition(TriggerCondition.AContainsB, new Vector2(1, 2), "Y:2"));

      var space = Game.Load("Game\\Chapter3Section2.space");
      var player = space.FindDoodadByName("Player");
      var t = NewTrigger(space, new Vector2(0, 1000));
      t.ConditionDoodadA = "Player"; t.ConditionComponentA = "Health"; t.ConditionPropertyA = "Value";
      t.Condition = TriggerCondition.BIsLessThanA; t.ConditionValueB = "50";
      t.AttemptTrigger(null);
      Assert.Equal(1, Runs(t));
      player.Get<Health>().Value = 40;
      t.AttemptTrigger(null);
      Assert.Equal(1, Runs(t));
      // A property that is not there is passed over unless ContinueOnCriticalFailure is off.
      t.ConditionPropertyA = "Nothing";
      t.AttemptTrigger(null);
      Assert.Equal(2, Runs(t));
      t.ContinueOnCriticalFailure = false;
      t.AttemptTrigger(null);
      Assert.Equal(2, Runs(t));
      t.ContinueOnCriticalFailure = true;
      t.ConditionDeadDoodad = "Pup";
      t.AttemptTrigger(null);
      Assert.Equal(2, Runs(t));
      space.FindDoodadByName("Pup").Destroy();
      Game.Frames(1);
      t.AttemptTrigger(null);
      Assert.Equal(3, Runs(t));
      t.TriggerOnKey = XnaKeys.J;
      Game.Key(XnaKeys.K);
      Assert.Equal(3, Runs(t));
      Game.Key(XnaKeys.J);
      Assert.Equal(4, Runs(t));
      t.NumberOfRuns = 1;
      Game.Key(XnaKeys.J);
      Game.Key(XnaKeys.J);
      Assert.Equal(0, t.NumberOfRuns);

      // Entering runs it for the player only; leaving runs it when TriggerOnExit is set.
      var door = NewTrigger(space, new Vector2(-500, 32));
      door.TriggerOnExit = true;
      space.Create(Loaded.Game_Archetypes_Hound).Get<Transform2D>().WorldPosition = new Vector2(-500, 30);
      Game.Frames(5);
      Assert.Equal(0, Runs(door));
      player.Get<Transform2D>().WorldPosition = new Vector2(-500, 30);
      Game.Frames(5);
      Assert.Equal(1, Runs(door));
      player.Get<Transform2D>().WorldPosition = new Vector2(0, 30);
      Game.Frames(5);
      Assert.Equal(2, Runs(door));
    }

    [Fact]
    public void PixelConditionsLookInAClampedCircleOfLoadedPixels()
    {
      var space = Game.Load("Game\\Chapter3Section2.space");
      var grid = space.Get<PixelGrid>();
      var stone = PixelAssets.Get("SolidStone");
      var t = NewTrigger(space, new Vector2(100, 300));
      var at = grid.RealToPixelWorldPosition(new Vector2(100, 300));
      t.TestForPixelA = stone; t.TestForPixelB = PixelAssets.Get("Water"); t.TestRadius = 3;
      Action<PixelCondition, int> expect = (condition, runs) => { t.TestPixelCondition = condition; t.AttemptTrigger(null); Assert.Equal(runs, Runs(t)); };
      expect(PixelCondition.AnyABC, 0);
      expect(PixelCondition.NotABC, 1);
      expect(PixelCondition.Empty, 2);
      grid.AttemptCreatePixelAtPosition(stone, at + new IntVec2(2, 0), PixelCreateMode.AlwaysOverwrite);
      expect(PixelCondition.Empty, 2);
      expect(PixelCondition.NotABC, 2);
      expect(PixelCondition.AnyABC, 3);
      expect(PixelCondition.AllABC, 3);
      grid.AttemptCreatePixelAtPosition(PixelAssets.Get("Water"), at + new IntVec2(0, -2), PixelCreateMode.AlwaysOverwrite);
      expect(PixelCondition.AllABC, 4);
      // The radius is at most 20 pixels.
      var far = NewTrigger(space, new Vector2(400, 300));
      far.TestPixelCondition = PixelCondition.AnyABC; far.TestForPixelA = stone; far.TestRadius = 100;
      var farAt = grid.RealToPixelWorldPosition(new Vector2(400, 300));
      grid.AttemptCreatePixelAtPosition(stone, farAt + new IntVec2(25, 0), PixelCreateMode.AlwaysOverwrite);
      far.AttemptTrigger(null);
      Assert.Equal(0, Runs(far));
      grid.AttemptCreatePixelAtPosition(stone, farAt + new IntVec2(15, 0), PixelCreateMode.AlwaysOverwrite);
      far.AttemptTrigger(null);
      Assert.Equal(1, Runs(far));
      // Nothing is known about pixels that are not loaded.
      var away = NewTrigger(space, new Vector2(100000, 300));
      away.TestPixelCondition = PixelCondition.Empty;
      away.AttemptTrigger(null);
      Assert.Equal(0, Runs(away));
    }

    [Fact]
    public void TriggerActionsWaitCreateSetResetRunOthersAndDestroy()
    {
      var space = Game.Load("Game\\Chapter3Section2.space");
      var player = space.FindDoodadByName("Player");
      Func<Action<Trigger>, Doodad, Trigger> run = (setup, by) => { var t = NewTrigger(space, new Vector2(0, 1000)); setup(t); t.ForceTrigger(by); return t; };

      var second = NewTrigger(space, new Vector2(0, 1000), "Second");
      second.NumberOfRuns = 0;
      run(t => t.PostRunOtherTrigger = "Second", null);
      Assert.False(second.HasRun);
      run(t => t.PreRunOtherTriggerForced = "Second", null);
      Assert.True(second.HasRun);

      run(t => { t.WaitTime = 0.5f; t.FloatingText = "Later"; }, null);
      Game.Frames(10);
      Assert.Null(Text(space, "Later"));
      Game.Frames(30);
      Assert.NotNull(Text(space, "Later"));

      run(t => { t.SetDoodad = Trigger.TriggeringDoodad; t.SetComponent = "Health"; t.SetProperty = "Value"; t.SetValue = "10"; }, player);
      Assert.Equal(10, player.Get<Health>().Value);
      run(t => { t.CreateDoodad = Loaded.Game_Archetypes_Hound; t.CreateWithName = "Rex"; t.CreateAtTargetDoodad = "Player"; t.CreateOffset = new Vector2(0, 50); }, null);
      Assert.Equal(player.Get<Transform2D>().WorldPosition + new Vector2(0, 50), space.FindDoodadByName("Rex").Get<Transform2D>().WorldPosition);

      // A dialog sign handles its own reset; a doodad without an archetype is rebuilt from itself.
      var sign = space.FindDoodadByNames("ChangeDialog", "Sign");
      var version = sign.Get<DialogTrigger>().Version;
      run(t => t.ResetDoodad = "ChangeDialog/Sign", null);
      Assert.True(sign.IsAlive);
      Assert.Equal(version + 1, sign.Get<DialogTrigger>().Version);
      var plate = space.FindDoodadByName("Plate");
      run(t => t.ResetDoodad = "Plate", null);
      Game.Frames(1);
      Assert.False(plate.IsAlive);
      Assert.Equal(new Vector2(300, 20), space.FindDoodadByName("Plate").Get<Transform2D>().WorldPosition);

      run(t => { t.DestroyDoodad = "Coin"; t.PostDestroyDoodad = "Note"; t.DisableRespawn = true; }, null);
      Game.Frames(1);
      Assert.Null(space.FindDoodadByName("Coin"));
      Assert.Null(space.FindDoodadByName("Note"));
      Assert.False(space.Get<RespawnManager>().Active);
    }
  }
}
