using System.Linq;
using Xunit;

namespace Mist.Tests
{
  [Collection("Game")]
  public class StartTests
  {
    readonly GameFixture Fixture;
    public StartTests(GameFixture fixture) { Fixture = fixture; }

    [Fact]
    public void StartsOnTheMainMenu()
    {
      var main = Fixture.Game.MainGame;
      Assert.Equal(ActivityMode.Game, main.Activity.RunMode);
      Assert.Same(main.MenuSpace, Fixture.StartLevel.Archetype);
    }
  }
}
