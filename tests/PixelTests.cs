using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

namespace Mist.Tests
{
  /// <summary>
  /// The pixel rules through the PixelGrid of a level (Game\Sandbox.space, whose border keeps the
  /// inner area open), stepped frame by frame.
  /// </summary>
  [Collection("Game")]
  public class PixelTests
  {
    readonly TestGame Game;
    PixelGrid Grid;

    public PixelTests(GameFixture fixture)
    {
      Game = fixture.Game;
      Grid = Game.Load("Game\\Sandbox.space").Get<PixelGrid>();
      Game.WaitForChunks(Grid, 9);
      Grid.Space.Get<BorderCreator>().ClearInnerSpace();
      Put("Stone", -130, 0, 130, 0);
    }

    Pixel Put(string type, int x0, int y0, int x1, int y1)
    {
      Pixel pixel = null;
      for (int y = y0; y <= y1; ++y)
        for (int x = x0; x <= x1; ++x)
          pixel = Grid.AttemptCreatePixelAtPosition(PixelAssets.Get(type), new IntVec2(x, y), PixelCreateMode.AlwaysOverwrite);
      return pixel;
    }

    Pixel At(int x, int y) { return Grid.GetPixelAtPosition(new IntVec2(x, y)); }

    int Count(string type, int x0 = -130, int y0 = -72, int x1 = 130, int y1 = 72)
    {
      int count = 0;
      for (int y = y0; y <= y1; ++y)
        for (int x = x0; x <= x1; ++x)
          if (At(x, y) != null && At(x, y).Archetype.Value.Identifier.FriendlyName == type)
            ++count;
      return count;
    }

    int Top(string type, int x0, int x1)
    {
      return Enumerable.Range(-72, 145).Where(y => Count(type, x0, y, x1, y) > 0).DefaultIfEmpty(-100).Max();
    }

    [Fact]
    public void SandFallsStopsOnStoneAndPilesWhileWaterLevelsOutAndGasRises()
    {
      var grain = Put("Sand", -60, 20, -60, 20);
      Put("Sand", 0, 10, 0, 30);
      Put("Water", 100, 1, 102, 20);
      Put("Neon", -40, 5, -40, 5);
      Game.Frames(300);

      Assert.Equal(new IntVec2(-60, 1), grain.Location.WorldPosition);
      Assert.Equal(21, Count("Sand", -20, 1, 20, 30));
      // Grains, drops and gas pick their side at random, so the shapes are waited for.
      Assert.True(Game.Until(() => Top("Sand", -20, 20) < 10 && Count("Sand", -20, 1, -1, 30) > 0 && Count("Sand", 1, 1, 20, 30) > 0), "sand");
      Assert.True(Game.Until(() => Top("Water", -130, 130) <= 2), "water " + Top("Water", -130, 130));
      Assert.Equal(60, Count("Water", -130, 1, 130, 72));
      Assert.True(Game.Until(() => Top("Neon", -60, -20) > 20), "neon " + Top("Neon", -60, -20));
    }

    [Fact]
    public void HeatAndColdFreezeMeltAndBoilAndPassThroughMetalOnly()
    {
      Put("LiquidNitrogen", -80, 1, -78, 3);
      Put("Water", -77, 1, -75, 3);
      Put("Ice", -30, 1, -28, 3);
      Put("Lava", -27, 1, -25, 3);
      Put("EternalFlame", 20, 10, 20, 10); Put("Metal", 21, 7, 26, 13); Put("Ice", 27, 10, 27, 10);
      Put("EternalFlame", 20, 30, 20, 30); Put("Stone", 21, 27, 26, 33); Put("Ice", 27, 30, 27, 30);
      // The heat spreads by random samples on the pool's threads, so the water freezes and the
      // steam rises at some frame, not at a set one.
      bool froze = false, boiled = false;
      for (int i = 0; i < 40; ++i)
      {
        Game.Frames(10);
        froze |= Count("Ice", -90, 1, -60, 10) > 0;
        boiled |= Count("Steam") > 0;
      }

      Assert.True(froze);
      Assert.True(boiled);
      Assert.Equal(0, Count("Ice", -40, 1, -10, 10));
      Assert.Null(At(27, 10));
      Assert.Equal("Ice", At(27, 30).Archetype.Value.Identifier.FriendlyName);
    }

    [Fact]
    public void FireSpreadsThroughWoodAndDiesOut()
    {
      Put("Wood", -100, 1, -80, 5);
      Put("Fire", -101, 1, -101, 3);
      Assert.True(Game.Until(() => Count("Wood") == 0 && Count("Fire") == 0, 800), "wood " + Count("Wood") + " fire " + Count("Fire"));
    }

    [Fact]
    public void AcidEatsStoneAndTurnsToAshWhenFull()
    {
      Put("Acid", -60, 1, -55, 3);
      Assert.True(Game.Until(() => Count("AcidAsh") > 0, 300));
      Assert.True(Count("Stone", -70, 0, -45, 0) < 26);
    }

    [Fact]
    public void PlantsGrowFromTheWaterTheyAbsorbAndVinesGrowOverTime()
    {
      foreach (var x in new[] { 40, 50, 60, 70 })
        Put("Water", x, 5, x, 20);
      Put("Plant", 40, 1, 40, 1);
      Put("AppleTree", 50, 1, 50, 1);
      Put("Moss", 60, 1, 60, 1);
      Put("Beanstalk", 70, 1, 70, 1);
      Put("Vine", 90, 30, 90, 30);

      Assert.True(Game.Until(() => Count("Plant") > 1), "plant");
      Assert.True(Game.Until(() => Count("AppleTree") + Count("AppleLeaf") > 1), "apple tree");
      Assert.True(Game.Until(() => Count("Moss") > 1), "moss");
      Assert.True(Game.Until(() => Count("Beanstalk") > 1 && Count("BeanstalkExterior") > 0), "beanstalk");
      Assert.True(Game.Until(() => Count("Vine") > 1), "vine");
    }

    [Fact]
    public void BatteryPowersWireToSparksAndLightningStrikesDown()
    {
      Put("Battery", -100, 1, -100, 1);
      Put("Wire", -99, 1, -90, 1);
      var bolt = Put("Lightning", -80, 40, -80, 40);
      bolt.Get<IPixelDirection>().InitializeWithDirection(new Vector2(0, -1));
      Assert.True(Count("Lightning") > 20);
      Game.Frames(2);

      Assert.True(At(-95, 1).Get<PixelPowerConductor>().ConductionFrame > 0);
      Assert.True(Count("Spark", -92, 0, -86, 10) > 0);
      Game.Frames(60);
      Assert.Equal(0, Count("Lightning"));
    }

    [Fact]
    public void InteractionsCreateConvertDestroyAndShatter()
    {
      Put("Spout", -60, 30, -60, 30);
      Put("Clone", -40, 1, -40, 1); Put("Water", -40, 2, -40, 2);
      Put("Sand", -102, 1, -98, 5); Put("Virus", -100, 3, -100, 3);
      Put("Virus", 58, 1, 62, 5); Put("Antibody", 60, 3, 60, 3);
      Put("Glass", 100, 1, 110, 3); Put("Bullet", 105, 30, 105, 30);
      Put("Torch", 115, 1, 115, 1);

      Assert.True(Game.Until(() => Count("Water", -70, 1, -50, 40) > 0), "spout");
      Assert.True(Game.Until(() => Count("Water", -50, 1, -30, 10) > 1), "clone");
      Assert.True(Game.Until(() => Count("Virus", -130, -72, 0, 72) > 1), "virus");
      Assert.True(Game.Until(() => Count("Virus", 40, 1, 80, 20) < 24), "antibody");
      Assert.True(Game.Until(() => Count("Glass") < 30), "glass");
      Assert.True(Game.Until(() => Count("Fire", 110, 1, 120, 72) > 0), "torch");
    }

    [Fact]
    public void WalkersAttractorsAndForcesMovePixels()
    {
      Put("Slug", 0, 1, 0, 1);
      Put("Wind", 70, 1, 78, 20); Put("Sand", 80, 1, 80, 1);
      var drop = Put("QuickSilver", 40, 20, 40, 20); Put("QuickSilver", 42, 15, 46, 25);
      // Each moves by random draws, so each is given a while.
      Assert.True(Game.Until(() => drop.Get<PixelMotion>().Velocity.X > 0, 60));
      Assert.True(Game.Until(() => Count("Slug", 0, 1, 0, 1) == 0, 120));
      Assert.Equal(1, Count("Slug", -20, 1, 20, 3));
      Assert.True(Game.Until(() => Count("Sand", 85, 1, 130, 30) == 1, 120));
    }

    [Fact]
    public void ChunksStreamAroundTheCameraAndPlayIsNeverSavedIntoTheLevel()
    {
      Put("Gold", 3, 3, 3, 3);
      Grid.MinimumChunkUnloadTime = 0;
      var camera = Grid.Space.FindDoodadByName("Camera").Get<Transform2D>();
      camera.WorldPosition = new Vector2(10000, 0);
      Game.WaitForChunks(Grid, 9);
      Assert.False(Grid.InMemoryChunks.ContainsKey(new IntVec2(0, 0)));

      camera.WorldPosition = Vector2.Zero;
      Game.WaitForChunks(Grid, 9);
      Assert.Equal("Gold", At(3, 3).Archetype.Value.Identifier.FriendlyName);

      // A chunk asked for while its unload is still saving is read once the save is done, and a
      // grain falling into it meanwhile waits at its edge.
      var grain = Put("Sand", 3, PixelChunk.Size, 3, PixelChunk.Size);
      camera.WorldPosition = new Vector2(10000, 0);
      Grid.QueueUnloadInMemoryChunk(Grid.InMemoryChunks[new IntVec2(0, 0)]);
      PixelChunk back = null;
      Grid.SafeQueueLoadInMemoryChunk(new IntVec2(0, 0), chunk => back = chunk);
      Assert.DoesNotContain(new IntVec2(0, 0), Grid.QueuedToLoadChunkIndices);
      Assert.Null(Grid.AttemptMovePixelOrGetCollidingPixel(grain, new IntVec2(3, PixelChunk.Size - 1)));
      Assert.Equal(new IntVec2(3, PixelChunk.Size), grain.Location.WorldPosition);
      Assert.True(Game.Until(() => back != null), "chunk not back");
      Assert.Same(PixelAssets.Get("Gold"), back.PixelArray2D[3 * PixelChunk.Size + 3].Archetype);
      Assert.Empty(Directory.GetFiles(Grid.Space.Archetype.Value.Identifier.File.DirectoryName, "Sandbox.space*.pixelChunk"));
    }

    [Fact]
    public void TheRendererColoursEveryPixelTypeWithItsEffects()
    {
      var types = Game.Engine.Get<Assets>().EnumerateResourcesOfType(typeof(CloneableResource<Pixel>)).ToList();
      for (int i = 0; i < types.Count; ++i)
        Grid.AttemptCreatePixelAtPosition(types[i].Load<CloneableResource<Pixel>>(), new IntVec2(i % 100 - 50, 10 + i / 100), PixelCreateMode.AlwaysOverwrite);
      var sand = Put("Sand", 0, 30, 0, 30);
      var brick = Put("Brick", 2, 30, 2, 30);
      Game.Frames(1);
      Game.Engine.Draw();

      Assert.NotEqual(sand.PixelMeta.Color, sand.Location.Chunk.Colors[sand.Location.InnerIndex]);
      Assert.Equal(255, brick.Location.Chunk.Colors[brick.Location.InnerIndex].A);
    }
  }
}
