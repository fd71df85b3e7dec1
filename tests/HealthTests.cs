using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;
using XnaKeys = Microsoft.Xna.Framework.Input.Keys;

namespace Mist.Tests
{
  [Collection("Game")]
  public class HealthTests
  {
    readonly TestGame Game;
    public HealthTests(GameFixture fixture) { Game = fixture.Game; }

    [Fact]
    public void BurningToDeathRespawnsThePlayerAtTheLastCheckpoint()
    {
      var level = Game.Load("Game\\Chapter2Section2.space");
      var player = level.FindDoodadByName("Player");
      var health = player.Get<Health>();
      var checkpoint = level.Doodads.First(d => d.Archetype == Loaded.Game_Archetypes_Checkpoint);
      for (int i = 0; i < 30 && !health.IsStatusEffectActive(Loaded.Game_StatusEffects_Burn); ++i)
        Game.Key(XnaKeys.D, 10);
      Assert.Same(Loaded.Game_SpriteSheets_CheckpointCrystalFinish, checkpoint.Get<Sprite>().Source);
      Assert.True(health.Value < 100);
      Assert.Contains(player.Children, c => c.Archetype == Loaded.Game_Archetypes_BurnEffect);
      for (int i = 0; i < 30 && player.IsAlive; ++i)
        Game.Key(XnaKeys.D, 10);
      Assert.False(player.IsAlive);
      Game.Frames(100);
      var respawned = level.FindDoodadByName("Player");
      Assert.InRange(respawned.Get<Transform2D>().WorldPosition.X, 195, 205);
      Assert.Equal(100, respawned.Get<Health>().Value);
    }

    [Fact]
    public void RespawnInThePauseMenuKillsThePlayerAndBringsItBackWhereItStarted()
    {
      var level = Game.Load("Game\\Chapter2Section2.space");
      var player = level.FindDoodadByName("Player");
      var start = player.Get<Transform2D>().WorldPosition;
      Game.Key(XnaKeys.A, 30);
      Game.Key(XnaKeys.Escape);
      Game.Click(Game.Overlay(Loaded.Game_LevelsSpaces_PauseMenu).FindDoodadByName("Respawn"));
      Game.Click(Game.Overlay(Loaded.Game_LevelsSpaces_MessageBox).FindDoodadByName("Yes"));
      Assert.False(player.IsAlive);
      Assert.False(level.Paused);
      Game.Frames(100);
      Assert.InRange(level.FindDoodadByName("Player").Get<Transform2D>().WorldPosition.X, start.X - 5, start.X + 5);
    }

    static DamageInfo Hit(float amount, int team, IHandle<StatusEffectResource> effect = null, float scale = 1)
    {
      return new DamageInfo { Amount = amount, Team = team, StatusEffect = effect, Scale = scale };
    }

    [Fact]
    public void HealthSparesItsTeamImmunitiesAndWhatDoesNotAffectIt()
    {
      var level = Game.Load("Game\\Chapter2Section2.space");
      var health = level.Create(Loaded.Game_Archetypes_Hound).Get<Health>();
      health.DestroyOnDeath = false;
      Assert.False(health.Apply(Hit(-10, 0)));
      Assert.True(health.Apply(Hit(-10, 2)));
      Assert.Equal(40, health.Value);
      health.Immunities.Add(Loaded.Game_StatusEffects_Physical);
      Assert.False(health.Apply(Hit(-10, 2, Loaded.Game_StatusEffects_Physical)));
      health.AffectedBy.Add(Loaded.Game_StatusEffects_Heal);
      Assert.False(health.Apply(Hit(-10, 2, Loaded.Game_StatusEffects_Default)));
      Assert.True(health.Apply(Hit(30, 2, Loaded.Game_StatusEffects_Heal)));
      Assert.Equal(50, health.Value);
      health.AffectedBy.Clear();
      health.Kill();
      Assert.False(health.Apply(Hit(10, 2)));
      var revival = Hit(10, 2);
      revival.Options = HealthOptions.AllowRevival;
      Assert.True(health.Apply(revival));
      Assert.False(health.IsDead);
      health.ImmuneToHealthChanges = true;
      health.Apply(Hit(-10, 2));
      Assert.Equal(10, health.Value);
    }

    [Fact]
    public void StatusEffectsBuildUpAttachCancelOutAndWearOff()
    {
      var level = Game.Load("Game\\Chapter2Section2.space");
      var hound = level.Create(Loaded.Game_Archetypes_Hound);
      var health = hound.Get<Health>();
      var burn = Loaded.Game_StatusEffects_Burn;
      for (int i = 0; i < 5; ++i) { health.Apply(Hit(0, 0, burn, 20)); health.Apply(Hit(0, 2, burn, 5)); Game.Frames(1); }
      Assert.False(health.IsStatusEffectActive(burn));
      health.Apply(Hit(0, 2, burn, 20)); Game.Frames(1);
      Assert.False(health.IsStatusEffectActive(burn));
      health.Apply(Hit(0, 2, burn, 20)); Game.Frames(1);
      Assert.True(health.IsStatusEffectActive(burn));
      Assert.Contains(hound.Children, c => c.Archetype == Loaded.Game_Archetypes_BurnEffect);
      health.ActivateStatusEffect(Loaded.Game_StatusEffects_Frozen);
      Assert.False(health.IsStatusEffectActive(burn));
      Assert.False(health.IsStatusEffectActive(Loaded.Game_StatusEffects_Frozen));
      Assert.Empty(hound.Children);
      health.ActivateStatusEffect(Loaded.Game_StatusEffects_Frozen);
      Game.Frames(170);
      Assert.True(health.IsStatusEffectActive(Loaded.Game_StatusEffects_Frozen));
      Game.Frames(20);
      Assert.False(health.IsStatusEffectActive(Loaded.Game_StatusEffects_Frozen));
      Assert.False(health.IsStatusAnyEffectActive);
    }
  }
}
