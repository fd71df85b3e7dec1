using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lidgren.Network;
using Xunit;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Mist.Tests
{
  /// <summary>
  /// Multiplayer on the loopback: the shared game is one player; a second Main.activity in the same
  /// engine is the other one; a NetworkServerThreaded in the test process serves both.
  /// </summary>
  [Collection("Game")]
  public class NetworkTests
  {
    const string Networked = "Game\\Sandbox.space", Ghosted = "Game\\Chapter1Section1.space";
    readonly TestGame Game;
    public NetworkTests(GameFixture fixture)
    {
      Game = fixture.Game;
      Game.Focus();
    }

    MainGame Main { get { return Game.MainGame; } }
    NetworkClient Client { get { return Main.Activity.Get<NetworkClient>(); } }

    static int FreePort()
    {
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    static bool Listening(int port)
    {
      try { using (new TcpClient("127.0.0.1", port)) return true; }
      catch (SocketException) { return false; }
    }

    void Until(Func<bool> done, int seconds = 30, Func<string> state = null)
    {
      var end = DateTime.Now.AddSeconds(seconds);
      Func<bool> safe = () => { try { return done(); } catch (Exception) { return false; } };
      while (!safe() && DateTime.Now < end)
      {
        Game.Frames(1);
        Thread.Sleep(5);
      }
      Assert.True(safe(), state == null ? null : state());
    }

    /// <summary>The other player: Main.activity started again with this command line.</summary>
    Activity OtherPlayer(params string[] args)
    {
      Game.UpdateCommandLine(new[] { "Mist.exe" }.Concat(args).ToArray());
      try { return Game.Engine.Get<Assets>().LoadRequiredResource<CloneableResource<Activity>>("Game\\Main.activity").Value.CreateInstance(new ActivityContext { Engine = Game.Engine, RunMode = ActivityMode.Game }); }
      finally { Game.ConnectString = null; }
    }

    void Leave(NetworkServerThreaded server, params Activity[] others)
    {
      foreach (var other in others)
        if (other != null) other.Destroy();
      Client.Restart(NetSocketOptions.None);
      Main.Activity.Get<NetworkServer>().Stop();
      if (server != null)
      {
        server.Terminate();
        // Its thread registers a type while it loads chunks, which the next connection's string pool enumerates: it stops first
        Until(() => !Listening(server.Server.Configuration.Port));
      }
      Game.MultiplayerLevelString = null;
      Game.Load("Game\\Menu.space");
    }

    [Fact]
    public void HostServesTheTypedPortAndJoinsItAndDisconnectLeavesAndStopsIt()
    {
      var menu = Game.Load("Game\\Menu.space");
      int port = FreePort();
      menu.FindDoodadByName("Port").Get<TextArea>().Text = port.ToString();
      try
      {
        Game.Click(menu.FindDoodadByName("Host"));
        Until(() => Client.Connected);
        Assert.Equal(port, Client.Connection.RemoteEndPoint.Port);
        Assert.True(Client.ConnectedIcon.Visible);

        Game.Click(menu.FindDoodadByName("Disconnect"));
        Assert.Null(Client.Connection);
        Assert.False(Client.Connected);
        Assert.False(Client.ConnectedIcon.Visible || Client.ConnectingIcon.Visible || Client.DisconnectedIcon.Visible);
        Until(() => !Listening(port));
      }
      finally { Leave(null); }
    }

    [Fact]
    public void ConnectButtonAndCommandLineJoinARunningGameAndTheLevelLoadsOnceConnected()
    {
      int port = FreePort();
      var server = NetworkServerThreaded.CreateRunningThreaded(port, 64);
      Activity other = null;
      try
      {
        var menu = Game.Load("Game\\Menu.space");
        menu.FindDoodadByName("Address").Get<TextArea>().Text = "localhost:" + port;
        Game.Click(menu.FindDoodadByName("Connect"));
        Until(() => Client.Connected && Client.ConnectedIcon.Visible);
        Assert.Same(menu, Main.CurrentLevelSpace);

        other = OtherPlayer("-Connect", "127.0.0.1:" + port, "-MultiplayerLevel", Networked);
        var otherMain = other.Get<MainGame>();
        Until(() => otherMain.CurrentLevelSpace.Archetype.Value.ContentName == Networked);
        Assert.True(other.Get<NetworkClient>().Connected);
        Assert.Null(Game.MultiplayerLevelString);

        // Each player's string pool reached the server: names of types, members and resources
        Assert.Equal(2, server.Clients.Count);
        foreach (var client in server.Clients)
          Assert.True(client.StringPool.Contains("Transform2D") && client.StringPool.Contains("WorldPosition") && client.StringPool.Contains(Networked));
      }
      finally { Leave(server, other); }
    }

    [Fact]
    public void PixelsCreatedOrDestroyedByOnePlayerReachTheServerAndTheOtherAndChunksAreKeptInTheServerFolder()
    {
      int port = FreePort(), pixelsPerFrame = NetworkClient.PixelsPerFrame;
      var server = NetworkServerThreaded.CreateRunningThreaded(port, 64);
      Activity other = null;
      NetworkClient.PixelsPerFrame = 0; // no random resends that could race with the checks
      try
      {
        Client.Connect("localhost", port);
        Until(() => Client.Connected);
        var grid = Game.Load(Networked).Get<PixelGrid>();
        other = OtherPlayer("-Connect", "localhost:" + port, "-MultiplayerLevel", Networked);
        var otherMain = other.Get<MainGame>();
        Until(() => otherMain.CurrentLevelSpace.Archetype.Value.ContentName == Networked);
        var otherGrid = otherMain.CurrentLevelSpace.Get<PixelGrid>();
        string chunkName = Networked + "[0, 0].pixelChunk";
        Until(() => grid.InMemoryChunks.ContainsKey(IntVec2.Zero) && otherGrid.InMemoryChunks.ContainsKey(IntVec2.Zero)
          && server.LoadedSpaces[Networked].Chunks[chunkName].ClientsThatKnowAboutMe.Count == 2
          && File.Exists(Path.Combine(AssetDirectories.UserServerNamedDirectory, chunkName)));
        var serverChunk = server.LoadedSpaces[Networked].Chunks[chunkName];

        // Created as the sandbox paints: locally, then told to the server
        var at = new IntVec2(40, 30);
        int index = at.X + at.Y * PixelChunk.Size;
        Assert.Null(grid.GetPixelAtPosition(at));
        var stone = Main.Engine.Get<Assets>().LoadRequiredResource<CloneableResource<Pixel>>("Game\\Stone.pixel");
        var pixel = otherGrid.AttemptCreatePixelAtPosition(stone, at, PixelCreateMode.AlwaysOverwrite);
        other.Get<NetworkClient>().CreateRemotePixel(pixel, Vector2.Zero);
        Until(() => serverChunk.PixelArray2D[index] == "Game\\Stone.pixel" && grid.GetPixelAtPosition(at) != null);
        Assert.Same(stone, grid.GetPixelAtPosition(at).Archetype);

        other.Get<NetworkClient>().DestroyRemotePixel(pixel);
        otherGrid.DestroyPixelAtPosition(at);
        Until(() => serverChunk.PixelArray2D[index] == null && grid.GetPixelAtPosition(at) == null);
      }
      finally
      {
        NetworkClient.PixelsPerFrame = pixelsPerFrame;
        Leave(server, other);
      }
    }

    [Fact]
    public void EachPlayerSeesTheOtherAsAGhostProxyThatFollowsAndGoesWithIt()
    {
      int port = FreePort();
      var server = NetworkServerThreaded.CreateRunningThreaded(port, 64);
      Activity other = null;
      try
      {
        Client.Connect("localhost", port);
        Until(() => Client.Connected);
        Game.Load(Ghosted);
        other = OtherPlayer("-Connect", "localhost:" + port, "-MultiplayerLevel", Ghosted);
        var otherMain = other.Get<MainGame>();
        Until(() => otherMain.CurrentLevelSpace.Archetype.Value.ContentName == Ghosted && Client.ProxyDoodads.Count == 1
          && server.DoodadsByGuid.Values.Count(d => d.Ownership == NetworkCreationType.LocallyOwnedPlayer) == 2,
          state: () => otherMain.CurrentLevelSpace.Archetype.Value.ContentName + " proxies " + Client.ProxyDoodads.Count + " players in " + string.Join(", ", server.DoodadsByGuid.Values.Where(d => d.Ownership == NetworkCreationType.LocallyOwnedPlayer).Select(d => d.Space.ContentName)));

        var proxy = Client.ProxyDoodads.Values.Single();
        Assert.Same(PixelAssets.DefaultNetworkProxy, proxy.Archetype);
        Assert.Equal(proxy.Get<NetworkSprite>().Color, proxy.Get<Sprite>().PostColor);
        var otherPlayer = otherMain.CurrentLevelSpace.FindDoodadByName("Player").Get<Transform2D>();
        otherPlayer.WorldPosition += new Vector2(30, 0);
        Until(() => proxy.Get<Transform2D>().WorldPosition == otherPlayer.WorldPosition,
          state: () => "proxy at " + proxy.Get<Transform2D>().WorldPosition + ", player at " + otherPlayer.WorldPosition);

        other.Destroy();
        other = null;
        Until(() => !proxy.IsAlive && Client.ProxyDoodads.Count == 0, state: () => "proxies " + Client.ProxyDoodads.Count);
      }
      finally { Leave(server, other); }
    }

    [Fact]
    public void AfterALibraryIsAddedAReconnectedClientsStringsStillNameTheSameOnTheNewServer()
    {
      int firstPort = FreePort(), port = FreePort();
      var first = NetworkServerThreaded.CreateRunningThreaded(firstPort, 64);
      var server = NetworkServerThreaded.CreateRunningThreaded(port, 64);
      var assets = Game.Engine.Get<Assets>();
      var dir = Directory.CreateDirectory(Path.Combine(GameFixture.Home, "Extra"));
      try
      {
        Client.Connect("localhost", firstPort);
        Until(() => Client.Connected);
        File.WriteAllText(Path.Combine(dir.FullName, "Extra.doodad"), "Doodad\n{\n}\nMetaData{}\n");
        assets.AddContentLibrary(dir, "Extra");
        Client.Connect("localhost", port);
        Until(() => Client.Connected && server.Clients.Count == 1 && server.Clients[0].StringPool.Contains("Transform2D"));
        var pool = server.Clients[0].StringPool;
        foreach (var name in new[] { Networked, "Transform2D", "WorldPosition" })
          Assert.Equal(name, pool.IndexToString[Client.StringPool.StringToIndex[name]]);
      }
      finally
      {
        first.Terminate();
        assets.RemoveContentLibrary(dir);
        Leave(server);
      }
    }

    [Fact]
    public void ALevelNotBuiltForNetworkingAsksFirstWhileConnected()
    {
      int port = FreePort();
      var server = NetworkServerThreaded.CreateRunningThreaded(port, 64);
      try
      {
        Client.Connect("localhost", port);
        Until(() => Client.Connected);
        var menu = Game.Load("Game\\Menu.space");
        Game.Frames(2);
        var button = menu.Doodads.First(d => d.Get<TextArea>() != null && d.Get<TextArea>().Text == "The Beginning");
        Game.Click(button);
        var box = Main.Activity.Spaces.Last();
        Assert.Same(Main.MessageBoxSpace, box.Archetype);
        Assert.Same(menu, Main.CurrentLevelSpace);
        Game.Click(box.FindDoodadByName("Yes"));
        Until(() => Main.CurrentLevelSpace.Archetype.Value.ContentName == Ghosted);
      }
      finally { Leave(server); }
    }

    [Fact]
    public void TheNetworkedLevelDrawsItsSprayCursorWithoutABadState()
    {
      Exception bad = null;
      BadStateFn record = (e, first, clues) => bad = bad ?? e;
      BadState.OnBadState += record;
      try
      {
        Game.Load(Networked);
        Game.Frames(2);
        Game.Engine.Draw();
      }
      finally
      {
        BadState.OnBadState -= record;
        Game.Load("Game\\Menu.space");
      }
      Assert.True(bad == null, bad?.ToString());
    }

    [Fact]
    public void ConnectingWhereNothingListensEndsDisconnectedAndTheGameGoesOn()
    {
      var menu = Game.Load("Game\\Menu.space");
      var notices = new List<string>();
      DebugEx.DoNotifyFn notified = (name, message, mode) => notices.Add(message);
      DebugEx.OnDoNotify += notified;
      try
      {
        menu.FindDoodadByName("Address").Get<TextArea>().Text = "127.0.0.1:" + FreePort();
        Game.Click(menu.FindDoodadByName("Connect"));
        Until(() => Client.DisconnectedIcon.Visible);
        Assert.Equal(NetConnectionStatus.Disconnected, Client.Connection.Status);
        Assert.False(Client.Connected);
        Game.Frames(2);
        Assert.Contains("Disconnected from the server", notices);
        Assert.Same(menu, Main.CurrentLevelSpace);
      }
      finally
      {
        DebugEx.OnDoNotify -= notified;
        Leave(null);
      }
    }
  }
}
