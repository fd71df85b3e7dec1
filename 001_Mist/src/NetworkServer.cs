/*
 * Runs this game's multiplayer host. Start stops any running server, then on Steam builds
 * registers and advertises a Steam game server, and then launches a threaded server on the given
 * port. UpdateLevel publishes the current level as Steam rich presence and as the server's map
 * name. It runs during Start and again on each level-loaded event that Initialize subscribes to.
 * Stop turns off Steam heartbeats, logs off and terminates the threaded server, and the static
 * InitializedSteamGameServer flag decides whether any Steam calls are made.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Steamworks;

namespace Mist
{
 public class NetworkServer : ActivityComponent
 {
  NetworkServerThreaded ThreadedServer;
  /// <summary>
  /// Returns the level's friendly name, or "Menu" whenever LevelResource is null.
  /// </summary>
  public string LevelName
  {
   get
   {
    IHandle<CloneableResource<Space>> levelArchetype = LevelResource;
    string levelName = "Menu";
    if (levelArchetype != null)
    {
     levelName = levelArchetype.Value.Identifier.FriendlyNameWithSpaces;
    }
    return levelName;
   }
  }
  /// <summary>
  /// Returns null when there is no current level, when the level has no archetype, or when it is
  /// the menu archetype, so the menu counts as no level.
  /// </summary>
  public IHandle<CloneableResource<Space>> LevelResource
  {
   get
   {
    var level = Get<MainGame>().CurrentLevelSpace;
    if (level != null)
    {
     if (level.Archetype != null && level.Archetype != Loaded.Game_LevelsSpaces_Menu)
     {
      return level.Archetype;
     }
    }
    return null;
   }
  }

  public override void Initialize()
  {
   base.Initialize();
   this.ConnectTo(Activity, MainGame.Events.LevelLoaded, OnLevelLoaded);
  }

  void OnLevelLoaded(SimpleEvent<IHandle<CloneableResource<Space>>> level)
  {
   UpdateLevel();
  }

  public void Start(int port, string name, int maxPlayers)
  {
   // Demo builds return here, before Stop, so any server already running stays as it is.
   if (BuildUtilities.CurrentBuild == BuildType.Demo)
   {
    return;
   }

   // Stopping first means a second Start replaces the old server instead of running two at once.
   Stop();
   if (BuildUtilities.CurrentBuild == BuildType.Steam)
   {
    string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
    // The result is kept in the static flag that gates the Steam calls in UpdateLevel and Stop.
    InitializedSteamGameServer = GameServer.Init((uint)IPAddress.Any.Address, 8766, 27015, 27016, EServerMode.eServerModeNoAuthentication, version);
    SteamGameServer.SetServerName(name);
    SteamGameServer.SetProduct(MistGame.Name);
    SteamGameServer.SetModDir(MistGame.Name);
    SteamGameServer.SetMaxPlayerCount(maxPlayers);
    // The description shown for the server is its public IP in dotted form.
    SteamGameServer.SetGameDescription(new IPAddress(SteamGameServer.GetPublicIP()).ToString());
    SteamGameServer.SetPasswordProtected(false);
    // The map name and rich presence are published before heartbeats begin advertising the server.
    UpdateLevel();
    SteamGameServer.EnableHeartbeats(true);
   }

   ThreadedServer = NetworkServerThreaded.CreateRunningThreaded(port, maxPlayers);
  }

  static bool InitializedSteamGameServer = false;

  public void UpdateLevel()
  {
   if (BuildUtilities.CurrentBuild == BuildType.Steam && InitializedSteamGameServer)
   {
    // With a level loaded, the connect value becomes "-Connect #<steam id> -MultiplayerLevel
    // "<content name>"".
    string connectBase = "-Connect #" + SteamUser.GetSteamID().m_SteamID;
    IHandle<CloneableResource<Space>> levelArchetype = LevelResource;
    if (levelArchetype != null)
    {
     SteamFriends.SetRichPresence("connect", connectBase + " -MultiplayerLevel \"" + levelArchetype.Value.ContentName + "\"");
     SteamFriends.SetRichPresence("status", "In multiplayer game: " + LevelName);
    }
    else
    {
     SteamFriends.SetRichPresence("connect", connectBase);
     SteamFriends.SetRichPresence("status", "In multiplayer game");
    }
    SteamGameServer.SetMapName(LevelName);
   }
  }

  /// <summary>
  /// Nothing happens unless a threaded server exists, so Steam logoff only happens together with
  /// terminating it.
  /// </summary>
  public void Stop()
  {
   if (ThreadedServer != null)
   {
    if (BuildUtilities.CurrentBuild == BuildType.Steam && InitializedSteamGameServer)
    {
     SteamGameServer.EnableHeartbeats(false);
     SteamGameServer.LogOff();
    }
    ThreadedServer.Terminate();
    ThreadedServer = null;
   }
  }
 }
}
