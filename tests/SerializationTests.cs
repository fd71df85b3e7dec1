using Mist;
using Xunit;

namespace Mist.Tests
{
  [Collection("Game")]
  public class SerializationTests
  {
    [Fact]
    public void TextFormatRoundTripsAnObject()
    {
      var meta = new LevelMeta { Name = "Cave", DialogText = "Dark in here", Hidden = true, ServerShouldSaveChunks = false };
      var text = SerialStream.SerializeString(meta, SerialFlags.None, null);
      var read = SerialStream.DeserializeString<LevelMeta>(text, null, null);
      Assert.Equal("Cave", read.Name);
      Assert.Equal("Dark in here", read.DialogText);
      Assert.True(read.Hidden);
      Assert.False(read.ServerShouldSaveChunks);
      Assert.Equal(text, SerialStream.SerializeString(read, SerialFlags.None, null));
      // A backslash before a letter that names an escape comes back as written.
      meta.Name = "Game\\new";
      Assert.Equal("Game\\new", SerialStream.DeserializeString<LevelMeta>(SerialStream.SerializeString(meta, SerialFlags.None, null), null, null).Name);
      // Unreadable text gives back the caller's default, as empty text does.
      Assert.Same(meta, SerialStream.DeserializeString("LevelMeta{Name = [Cave", meta, null));
    }
  }
}
