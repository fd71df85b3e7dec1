using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Xunit;
using XnaKeys = Microsoft.Xna.Framework.Input.Keys;

namespace Mist.Tests
{
  [Collection("Game")]
  public class ItemTests
  {
    readonly TestGame Game;
    public ItemTests(GameFixture fixture) { Game = fixture.Game; }

    static IHandle<CloneableResource<Pixel>> Pixel(string name) { return PixelAssets.Get(name); }

    [Fact]
    public void WalkingIntoAPickupAndCoinsFillsTheInventoryAndTheCoinCounter()
    {
      var level = Game.Load("Game\\Chapter2Section1.space");
      var player = level.FindDoodadByName("Player");
      var hud = Game.Overlay(Loaded.Game_LevelsSpaces_Hud);
      Game.Key(XnaKeys.D, 75);

      var slot = player.Get<Inventory>().SelectedItemOrNull;
      Assert.Same(Pixel("Sand"), slot.WorldArchetype);
      Assert.Null(level.FindDoodadByName("SandPickup"));
      Assert.Contains(level.Doodads, d => d.Archetype == PixelAssets.FloatingText);
      Assert.Contains(hud.Doodads, d => d.Archetype == PixelAssets.HudCoin);
      Assert.Contains(hud.Doodads, d => d.Get<Sprite>() != null && d.Get<Sprite>().Visible && d.Archetype == Loaded.Game_Archetypes_ItemProxy);
      var coins = level.Get<PlayerManager>();
      Assert.Equal(2, coins.CoinsCollected);
      Assert.Equal(2, coins.TotalCoins);
      Assert.Equal("2 / 2", hud.FindDoodadByName("CollectedCoins").Get<TextArea>().Text);
    }

    [Fact]
    public void OnlyTheDoodadNamedPlayerCollectsCoinsWhileAnyInventoryTakesPickups()
    {
      var level = Game.Load("Game\\Chapter2Section1.space");
      var player = level.FindDoodadByName("Player");
      player.Name = "Hero";
      Game.Key(XnaKeys.D, 75);
      Assert.Single(player.Get<Inventory>().Slots);
      Assert.Equal(0, level.Get<PlayerManager>().CoinsCollected);
      Assert.NotNull(level.FindDoodadByName("Coin1"));
    }

    [Fact]
    public void TheInventoryStacksSelectsCapsAndKeepsInfiniteItemsApart()
    {
      var inventory = new Inventory();
      Assert.Equal(0, inventory.AddItem(Pixel("Sand"), 10, false));
      Assert.Equal(0, inventory.AddItem(Pixel("Water"), -1, false));
      Assert.Equal(1, inventory.SelectedIndex);
      Assert.Equal(5000, inventory.Slots[1].StackCount);
      Assert.Equal(0, inventory.AddItem(Pixel("Sand"), 5, false));
      Assert.Equal(0, inventory.SelectedIndex);
      Assert.Equal(15, inventory.Slots[0].StackCount);
      Assert.Equal(0, inventory.AddItem(Pixel("Sand"), -1, true));
      Assert.Equal(3, inventory.Slots.Count);
      Assert.Equal(100015, inventory.AddItem(Pixel("Sand"), 200000, false));
      Assert.Equal(100000, inventory.Slots[0].StackCount);
      inventory.IsUsingHeldItem = true;
      inventory.AddItem(Pixel("Stone"), 1, false);
      Assert.Equal(0, inventory.SelectedIndex);
      Assert.Same(Pixel("Sand"), inventory.GetSlotByModdedIndexOrNull(-4).WorldArchetype);
    }
  }
}
