using System.Linq;
using Xunit;

namespace Mist.Tests
{
  [Collection("Game")]
  public class StartTests
  {
    readonly TestGame Game;
    public StartTests(GameFixture fixture) { Game = fixture.Game; }

    [Fact]
    public void StartsOnTheMainMenu()
    {
      var main = Game.MainGame;
      Assert.Equal(ActivityMode.Game, main.Activity.RunMode);
      Assert.Same(main.MenuSpace, main.CurrentLevelSpace.Archetype);
    }
  }
}
