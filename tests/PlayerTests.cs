using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Xunit;
using XnaKeys = Microsoft.Xna.Framework.Input.Keys;

namespace Mist.Tests
{
  [Collection("Game")]
  public class PlayerTests
  {
    readonly TestGame Game;
    Space Level;
    Doodad Player;
    Transform2D Body;
    CharacterMovement Movement;

    public PlayerTests(GameFixture fixture)
    {
      Game = fixture.Game;
      Level = Game.Load("Game\\Chapter1Section1.space");
      Player = Level.FindDoodadByName("Player");
      Body = Player.Get<Transform2D>();
      Movement = Player.Get<CharacterMovement>();
      Game.Frames(30);
    }

    void MoveTo(float x, float y)
    {
      Body.WorldPosition = new Vector2(x, y);
      Player.Get<PixelBody>().LinearVelocity = Vector2.Zero;
      Game.Frames(30);
    }

    float Highest(XnaKeys key, int heldFrames)
    {
      float top = Body.WorldPosition.Y;
      Game.Hold(key, true);
      for (int i = 0; i < 90; ++i)
      {
        if (i == heldFrames) Game.Hold(key, false);
        Game.Frames(1);
        top = Math.Max(top, Body.WorldPosition.Y);
      }
      return top;
    }

    [Fact]
    public void DOrTheArrowsWalkOnThePixelGround()
    {
      Assert.Equal(FootMode.Ground, Movement.FootStatus);
      var start = Body.WorldPosition;
      Game.Key(XnaKeys.D, 60);
      Game.Frames(20);
      Assert.True(Body.WorldPosition.X > start.X + 100);
      Assert.Equal(FootMode.Ground, Movement.FootStatus);
      Assert.InRange(Body.WorldPosition.Y, start.Y - 5, start.Y + 5);
      var right = Body.WorldPosition.X;
      Game.Key(XnaKeys.Left, 30);
      Assert.True(Body.WorldPosition.X < right - 50);
    }

    [Fact]
    public void AJumpRisesHigherTheLongerItIsHeldAndLands()
    {
      var ground = Body.WorldPosition.Y;
      var tap = Highest(XnaKeys.W, 2) - ground;
      Assert.Equal(FootMode.Ground, Movement.FootStatus);
      var held = Highest(XnaKeys.Space, 45) - ground;
      Assert.True(tap > 10);
      Assert.True(held > tap + 20);
      Assert.Equal(FootMode.Ground, Movement.FootStatus);
      Assert.InRange(Body.WorldPosition.Y, ground - 5, ground + 5);
    }

    [Fact]
    public void CrouchingLowersTheFollowingCamera()
    {
      var camera = Level.FindDoodadByName("Camera");
      var controller = camera.Get<CameraController>();
      Game.Hold(XnaKeys.S, true);
      Game.Frames(20);
      Assert.Equal(new Vector2(0, -40), controller.Offset);
      Assert.Same(Movement.Get<CharacterAnimations>().Animations.Value.Crouch, Player.Get<Sprite>().Source);
      Assert.InRange(camera.Get<Transform2D>().WorldPosition.Y, Body.WorldPosition.Y - 42, Body.WorldPosition.Y - 38);
      Game.Hold(XnaKeys.S, false);
      Game.Key(XnaKeys.D, 40);
      Game.Frames(20);
      Assert.Equal(new Vector2(0, 40), controller.Offset);
      Assert.InRange(camera.Get<Transform2D>().WorldPosition.X, Body.WorldPosition.X - 2, Body.WorldPosition.X + 2);
    }

    [Fact]
    public void ClimbsTheClimbableStoneAndSwimsInTheWater()
    {
      MoveTo(322, 30);
      var bottom = Body.WorldPosition.Y;
      Game.Key(XnaKeys.Up, 40);
      Assert.Equal(FootMode.Climbing, Movement.FootStatus);
      Assert.True(Body.WorldPosition.Y > bottom + 80);

      MoveTo(800, -40);
      Assert.Equal(FootMode.Swimming, Movement.FootStatus);
      var deep = Body.WorldPosition.Y;
      Game.Key(XnaKeys.W, 20);
      Assert.True(Body.WorldPosition.Y > deep + 10);
    }

    [Fact]
    public void FMountsFliesAndLeavesTheHelicopter()
    {
      var helicopter = Level.FindDoodadByName("Helicopter");
      var input = Player.Get<PlayerInput>();
      MoveTo(960, 30);
      Game.Key(XnaKeys.F);
      Assert.Same(helicopter, input.Vehicle.Doodad);
      var parked = helicopter.Get<Transform2D>().WorldPosition;
      Game.Key(XnaKeys.W, 40);
      Game.Key(XnaKeys.D, 20);
      var flying = helicopter.Get<Transform2D>().WorldPosition;
      Assert.True(flying.Y > parked.Y + 50);
      Assert.True(flying.X > parked.X + 20);
      Assert.True(Vector2.Distance(flying, Body.WorldPosition) < 10);
      Game.Key(XnaKeys.F);
      Assert.Null(input.Vehicle.Doodad);
      Assert.True(Game.Until(() => Movement.FootStatus == FootMode.Ground && Body.WorldPosition.Y < 40, 180));
    }

    [Fact]
    public void RidingTheHorseGallopsAndShakesTheCamera()
    {
      var horse = Level.FindDoodadByName("Horse");
      var controller = Level.FindDoodadByName("Camera").Get<CameraController>();
      MoveTo(1220, 30);
      Game.Key(XnaKeys.F);
      Assert.Same(horse, Player.Get<PlayerInput>().Vehicle.Doodad);
      var start = horse.Get<Transform2D>().WorldPosition.X;
      Game.Hold(XnaKeys.D, true);
      Game.Frames(30);
      Assert.True(controller.Shake > 0);
      Game.Hold(XnaKeys.D, false);
      Game.Frames(1);
      Assert.True(horse.Get<Transform2D>().WorldPosition.X > start + 100);
      Assert.Same(Level.Engine.Get<Assets>().LoadRequiredResource<CharacterAnimationsResource>("Game\\HorsePlayer.characterAnimations"), horse.Get<CharacterAnimations>().Animations);
    }

    [Fact]
    public void TheHudShowsHealthAndF1TogglesItsCamera()
    {
      var hud = Game.MainGame.Activity.Spaces.Single(s => s.Archetype.Value.Identifier.FullLibraryName == "Game\\Hud.space");
      var fill = hud.FindDoodadByNames("HealthBar", "Fill");
      Assert.Equal(200, fill.Get<GraphicsArea>().Dimensions.X);
      Player.Get<Health>().Value -= 25;
      Game.Frames(1);
      Assert.Equal(150, fill.Get<GraphicsArea>().Dimensions.X);
      Assert.NotEqual(Color.White, fill.Get<Sprite>().Color);

      var camera = hud.FindDoodadByName("Camera").Get<CameraViewport>();
      Game.Key(XnaKeys.F1);
      Assert.False(camera.Visible);
      Game.Key(XnaKeys.F1);
      Assert.True(camera.Visible);
    }

    [Fact]
    public void F7AndF8ToggleTheDiagnosticsReadouts()
    {
      var diagnostics = Game.Engine.Get<Diagnostics>();
      var entries = typeof(DebugText).GetField("Entries", BindingFlags.NonPublic | BindingFlags.Instance);
      Func<string> readout = () => string.Join("|", ((System.Collections.IEnumerable)entries.GetValue(Game.Engine.Get<Graphics>().DebugText)).Cast<object>().Select(e => e.GetType().GetField("Text").GetValue(e)));
      Game.Key(XnaKeys.F7);
      Assert.True(diagnostics.ShowFps);
      Assert.Contains("FPS: ", readout());
      Game.Key(XnaKeys.F8);
      Assert.Contains("Used Memory: ", readout());
      Game.Key(XnaKeys.F7);
      Game.Key(XnaKeys.F8);
      Game.Frames(1);
      Assert.False(diagnostics.ShowFps || diagnostics.ShowExtra);
      Assert.Equal("", readout());
    }

    [Fact]
    public void ThePausedLevelIgnoresTheKeys()
    {
      var start = Body.WorldPosition;
      Game.Key(XnaKeys.Escape);
      Assert.True(Level.Paused);
      Game.Key(XnaKeys.D, 30);
      Game.Key(XnaKeys.W, 5);
      Assert.Equal(start, Body.WorldPosition);
      Game.Key(XnaKeys.Escape);
      Assert.False(Level.Paused);
      Game.Key(XnaKeys.D, 30);
      Assert.True(Body.WorldPosition.X > start.X + 50);
    }

    [Fact]
    public void LeavingARisingVehicleJumpsOffWithItsSpeed()
    {
      var helicopter = Level.FindDoodadByName("Helicopter");
      MoveTo(960, 30);
      Game.Key(XnaKeys.F);
      Game.Hold(XnaKeys.W, true);
      Game.Frames(20);
      var rising = helicopter.Get<PixelBody>().LinearVelocity.Y;
      Game.Key(XnaKeys.F);
      Game.Hold(XnaKeys.W, false);
      Assert.True(Player.Get<PixelBody>().LinearVelocity.Y > rising + Movement.JumpVelocity * 0.25f);
    }
  }
}
