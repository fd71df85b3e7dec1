using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;
using XnaKeys = Microsoft.Xna.Framework.Input.Keys;

namespace Mist.Tests
{
  [Collection("Game")]
  public class CreatureTests
  {
    readonly TestGame Game;
    public CreatureTests(GameFixture fixture) { Game = fixture.Game; }

    static IEnumerable<Pixel> Pixels(Space level, string pixel)
    {
      return level.Get<PixelGrid>().InMemoryChunks.Values.SelectMany(c => c.PixelArray2D).Where(p => p != null && p.Archetype == PixelAssets.Get(pixel));
    }

    static int Count(Space level, string pixel) { return Pixels(level, pixel).Count(); }

    static Vector2 At(Space level, string name) { return level.FindDoodadByName(name).Get<Transform2D>().WorldPosition; }

    [Fact]
    public void CreaturesEatFollowObeyHoverJumpAndSprayInChapter2Section3()
    {
      var level = Game.Load("Game\\Chapter2Section3.space");
      var player = level.FindDoodadByName("Player").Get<Transform2D>();
      var wolf = level.FindDoodadByName("Wolf").Get<Transform2D>();
      var hound = level.FindDoodadByName("Hound");
      var houndStart = At(level, "Hound");
      // Far from the player the wolf digs up the bones; once the player comes near it follows, and
      // comes closer when the player turns to face it.
      Assert.True(Game.Until(() => Count(level, "Bone") < 60), "bones " + Count(level, "Bone"));
      Assert.Same(Loaded.Game_Animations_WolfDig, level.FindDoodadByName("Wolf").Get<Sprite>().Source);
      // Food comes before the player, so the bones left are cleared for the wolf to follow.
      foreach (var bone in Pixels(level, "Bone").ToList())
        bone.Destroy();
      // The crab follows the player while it is within 300.
      Assert.True(Game.Until(() => Math.Abs(At(level, "Crab").X - player.WorldPosition.X) < 60), "crab " + At(level, "Crab"));
      player.WorldPosition = new Vector2(-250, 30);
      Game.Key(XnaKeys.D, 2);
      Assert.True(Game.Until(() => wolf.WorldPosition.X > player.WorldPosition.X - 175, 900), "wolf " + wolf.WorldPosition);
      Game.Frames(60);
      Assert.InRange(wolf.WorldPosition.X, player.WorldPosition.X - 175, player.WorldPosition.X - 100);
      Game.Key(XnaKeys.A, 2);
      Assert.True(Game.Until(() => wolf.WorldPosition.X > player.WorldPosition.X - 75, 300), "wolf " + wolf.WorldPosition + " player " + player.WorldPosition);

      // The bird flies at its own speed and lands exactly on its offset once it has caught up.
      Assert.True(Game.Until(() => At(level, "Bird") == player.WorldPosition + new Vector2(0, 100), 120), "bird " + At(level, "Bird") + " player " + player.WorldPosition);
      Assert.InRange(At(level, "Bat").Y, 60, 200);
      Assert.True(Game.Until(() => At(level, "Frog").Y > 45, 120), "frog " + At(level, "Frog"));
      Assert.Equal(houndStart.X, At(level, "Hound").X, 0);
      Game.Hold(XnaKeys.L, true);
      Game.Frames(30);
      Game.Hold(XnaKeys.L, false);
      Assert.True(level.FindDoodadByName("Blob").Get<GraphicsArea>().Dimensions.X > 100, "blob " + level.FindDoodadByName("Blob").Get<GraphicsArea>().Dimensions);

      // A burning hound runs back and forth.
      hound.Get<Health>().ActivateStatusEffect(Loaded.Game_StatusEffects_Burn);
      Game.Frames(30);
      Assert.True(At(level, "Hound").X > houndStart.X + 10, "hound " + At(level, "Hound"));
      Assert.True(Game.Until(() => hound.Get<Hound>().Direction < 0, 60));

      // Near the player the frog sprays water, the electrode lightning, the ogre boogers and farts.
      player.WorldPosition = new Vector2(600, 30);
      Assert.True(Game.Until(() => Count(level, "Water") > 0, 120), "water");
      // The electrode drifts in its figure eight, so the player stands where it is now.
      player.WorldPosition = At(level, "Electrode") - new Vector2(100, 0);
      Assert.True(Game.Until(() => Count(level, "Lightning") > 0, 120), "lightning " + At(level, "Electrode"));
      // Bodies that its lightning passes through, the crab's or its own, are not pushed by it.
      Assert.DoesNotContain(Pixels(level, "Lightning"), p => p.CheckCollision() == TileCollision.Collidable);
      player.WorldPosition = new Vector2(850, 30);
      Assert.True(Game.Until(() => Count(level, "Mud") > 0, 600), "mud");
      Assert.True(Game.Until(() => Count(level, "Methane") > 0, 600), "methane");

      // A bat told to hover at no height, with no swing, falls instead of probing forever.
      var flying = level.FindDoodadByName("Bat").Get<AiFlying>();
      flying.Height = 0;
      flying.HeightVariance = 0;
      Game.Frames(2);
    }

    [Fact]
    public void AiRunsItsHighestPriorityBehaviourInItsDistanceAndTimeWindows()
    {
      var level = Game.Load("Game\\Chapter2Section3.space");
      var crab = level.Create(Loaded.Game_Archetypes_Crab);
      crab.Get<Transform2D>().WorldPosition = new Vector2(200, 30);
      var sprite = crab.Get<Sprite>();
      var follower = crab.Get<AiFollower>();
      crab.Get<AiRandomMover>().Animation = Loaded.Game_Animations_WolfIdle;
      follower.Animation = Loaded.Game_Animations_WolfWalk;
      Game.Frames(2);
      Assert.Same(Loaded.Game_Animations_WolfWalk, sprite.Source);
      Assert.True(crab.Get<CharacterMovement>().InputMovement.X < 0, "input " + crab.Get<CharacterMovement>().InputMovement);
      crab.Get<Transform2D>().WorldPosition = new Vector2(-400, 30);
      Game.Frames(2);
      Assert.Same(Loaded.Game_Animations_WolfIdle, sprite.Source);

      // Running at most half a second, then resting a second before the next run.
      crab.Get<Transform2D>().WorldPosition = new Vector2(-100, 30);
      follower.MaxRunningTime = 0.5f;
      follower.TimeBetweenNextRun = 1;
      Assert.True(Game.Until(() => sprite.Source == Loaded.Game_Animations_WolfWalk, 120), "no run");
      int run = 0, rest = 0;
      while (sprite.Source == Loaded.Game_Animations_WolfWalk && run < 200) { Game.Frames(1); ++run; }
      while (sprite.Source != Loaded.Game_Animations_WolfWalk && rest < 200) { Game.Frames(1); ++rest; }
      Assert.InRange(run, 29, 32);
      Assert.InRange(rest, 59, 62);

      // A full copy, as the editor pastes one or a respawn makes one, keeps the random mover's leash.
      crab.Get<AiRandomMover>().TeatherLength = 50;
      var stream = new MemoryStream();
      SerialStream.Serialize((object)crab, stream);
      var copy = SerialStream.Deserialize<Doodad>(new StreamReader(new MemoryStream(stream.ToArray())), null, new DoodadContext { Space = level, Parent = null, Doodads = level.Doodads });
      Assert.Equal(50, copy.Get<AiRandomMover>().TeatherLength);
    }

    [Fact]
    public void FireOnTheOgresFartCostsItAHitAndItPunchesNext()
    {
      var level = Game.Load("Game\\Chapter2Section3.space");
      var grid = level.Get<PixelGrid>();
      var ogre = level.FindDoodadByName("Ogre");
      var sprite = ogre.Get<Sprite>();
      var player = level.FindDoodadByName("Player");
      player.Get<Transform2D>().WorldPosition = new Vector2(900, 30);
      player.Get<Health>().Immunities.Add(Loaded.Game_StatusEffects_Burn);
      Assert.True(Game.Until(() =>
      {
        var butt = sprite.GetAttachmentWorldPosition("AttackButt");
        // The fart rises as a gas over the Ogre's head before the fire is put to its butt.
        if (sprite.Source == Loaded.Game_Animations_OgreAttack && butt != null && Pixels(level, "Methane").Any(p => grid.PixelToRealWorldPosition(p.Location.WorldPosition).Y > 100))
          for (int i = 0; i < 40; ++i)
            grid.AttemptCreatePixelAtPosition(PixelAssets.Fire, grid.RealToPixelWorldPosition(butt.Value) + new IntVec2(i % 7 - 3, i / 7 - 3), PixelCreateMode.AlwaysOverwrite);
        return ogre.Get<Ogre>().Hits < 3;
      }, 1200), "hits " + ogre.Get<Ogre>().Hits);
      Assert.Equal(2, ogre.Get<Ogre>().Hits);
      var health = player.Get<Health>().Value;
      Assert.True(Game.Until(() => sprite.Source == Loaded.Game_Animations_OgrePunch, 600), "punch");
      Assert.True(Game.Until(() => player.Get<Health>().Value <= health - 30, 60), "health " + player.Get<Health>().Value);
    }

    [Fact]
    public void TheOgreWaitsOnItsUnloadedChunksAndSpraysMudAtThePlayer()
    {
      var level = Game.Load("Game\\Chapter2Section3.space");
      var grid = level.Get<PixelGrid>();
      var ogre = level.FindDoodadByName("Ogre").Get<Transform2D>();
      var player = level.FindDoodadByName("Player").Get<Transform2D>();
      Game.Frames(30);
      float height = ogre.WorldPosition.Y;
      // Frames in real time, as in play: at each the Ogre has not dropped below its height while its
      // chunks go away with the player and come back.
      Func<bool, bool> standing = holds =>
      {
        Assert.True(ogre.WorldPosition.Y > height - 10, "ogre " + ogre.WorldPosition + " from " + height);
        return holds;
      };
      var chunk = grid.RealToChunkWorldPosition(ogre.WorldPosition);
      player.WorldPosition = new Vector2(-400, 30);
      Assert.True(Game.Until(() => standing(!grid.InMemoryChunks.ContainsKey(chunk)), 600, true), "chunk stayed");
      Game.Until(() => standing(false), 60, true);
      player.WorldPosition = new Vector2(400, 30);
      Assert.True(Game.Until(() => standing(grid.InMemoryChunks.ContainsKey(chunk)), 300, true), "chunk not back");

      // It chases the player until it stands across the edge of the next chunk, and its boogers fly
      // from its nose on to the player's side.
      player.WorldPosition = new Vector2(1480, 30);
      Assert.True(Game.Until(() => Pixels(level, "Mud").Any(p => grid.PixelToRealWorldPosition(p.Location.WorldPosition).X > ogre.WorldPosition.X + 100), 900), "mud " + Count(level, "Mud"));
      // While the chunk at its side is away it stands stopped on its ground, and the pushes of
      // those frames are not kept for when it goes on.
      chunk = grid.RealToChunkWorldPosition(ogre.WorldPosition + new Vector2(45, 0));
      Assert.NotEqual(grid.RealToChunkWorldPosition(ogre.WorldPosition - new Vector2(45, 0)), chunk);
      player.WorldPosition = new Vector2(500, 30);
      Game.Frames(2);
      Assert.True(Game.Until(() => standing(!grid.InMemoryChunks.ContainsKey(chunk)), 600, true), "side chunk stayed");
      Game.Frames(600);
      player.WorldPosition = new Vector2(1200, 30);
      Assert.True(Game.Until(() => standing(grid.InMemoryChunks.ContainsKey(chunk)), 300, true), "side chunk not back");
      Game.Until(() => standing(false), 120, true);
      // The Bat and the Frog, written in the level itself, have waited as well while their chunks were away.
      Assert.True(At(level, "Bat").Y > height - 10 && At(level, "Frog").Y > height - 10, "bat " + At(level, "Bat") + " frog " + At(level, "Frog"));
    }
  }
}
