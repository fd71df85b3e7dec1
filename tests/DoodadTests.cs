using System.IO;
using System.Text;
using Xunit;

namespace Mist.Tests
{
  [Collection("Game")]
  public class DoodadTests
  {
    readonly TestGame Game;
    public DoodadTests(GameFixture fixture) { Game = fixture.Game; }

    const string Level = "Space\n{\n  Doodads = DoodadList\n  {\n" +
      "    Doodad { Name = [Box] Children = DoodadList { Doodad { Name = [Lid] Transform2D { Position = [1, 2] } } } Transform2D { Position = [10, 0] } }\n" +
      "    Doodad { Name = [Box] }\n" +
      "  }\n}\n";

    Space Read(string text)
    {
      var tree = SerialStream.ToTreeOrNull(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text))));
      return SerialStream.Deserialize<Space>(tree, null, new SpaceContext { Activity = Game.MainGame.Activity });
    }

    [Fact]
    public void NamesStayUniqueInTheirListAndDestroyTakesTheChildren()
    {
      var space = Read(Level);
      try
      {
        var box = space.FindDoodadByName("Box");
        var lid = space.FindDoodadByNames("Box", "Lid");
        var second = space.FindDoodadByName("Box_1");
        Assert.Same(box, lid.Parent);
        Assert.NotNull(second);
        Assert.Equal(new Microsoft.Xna.Framework.Vector2(11, 2), lid.GetWorldPositionOrZero());

        second.Name = "Lid";
        Assert.Equal("Lid", second.Name);
        box.Name = "Lid";
        Assert.Equal("Box", box.Name);
        second.Name = "No spaces";
        Assert.Equal("Lid", second.Name);

        box.Destroy();
        Assert.False(lid.IsAlive);
        Assert.Null(space.FindDoodadByName("Box"));
        Assert.Same(second, space.FindDoodadByName("Lid"));
      }
      finally
      {
        space.Destroy();
      }
    }

    [Fact]
    public void LinksResolveByPathFromTheirDoodadUpwards()
    {
      var space = Read(Level);
      try
      {
        var box = space.FindDoodadByName("Box");
        var lid = space.FindDoodadByNames("Box", "Lid");
        var other = space.FindDoodadByName("Box_1");

        var fromOther = Factory.PrimitiveFromString(typeof(DoodadLink), "Box/Lid", DoodadLink.Empty, other);
        Assert.Same(lid, fromOther.Doodad);
        Assert.Same(lid, new DoodadLink(box, "Lid").Doodad);
        Assert.Null(new DoodadLink(other, "Missing").Doodad);
        Assert.Equal("Box/Lid", Factory.PrimitiveToString(new DoodadLink(lid)));
      }
      finally
      {
        space.Destroy();
      }
    }
  }
}
