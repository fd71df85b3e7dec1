// Stand-in for Steamworks.NET: Steam is never available, so every call is a no-op or a default.
namespace Steamworks
{
	public struct AppId_t { public AppId_t(uint value) { } }
	public struct CSteamID { public ulong m_SteamID; }
	public struct GameRichPresenceJoinRequested_t { public string m_rgchConnect; }
	public enum EServerMode { eServerModeNoAuthentication = 1 }

	public static class SteamAPI
	{
		public static bool InitSafe() { return false; }
		public static bool RestartAppIfNecessary(AppId_t appId) { return false; }
		public static void RunCallbacks() { }
		public static void Shutdown() { }
	}

	public static class GameServer
	{
		public static bool Init(uint ip, ushort steamPort, ushort gamePort, ushort queryPort, EServerMode serverMode, string version) { return false; }
	}

	public static class SteamGameServer
	{
		public static void SetServerName(string name) { }
		public static void SetProduct(string product) { }
		public static void SetModDir(string modDir) { }
		public static void SetGameDescription(string description) { }
		public static void SetMapName(string mapName) { }
		public static void SetMaxPlayerCount(int count) { }
		public static void SetPasswordProtected(bool passwordProtected) { }
		public static void EnableHeartbeats(bool active) { }
		public static void LogOff() { }
		public static uint GetPublicIP() { return 0; }
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() { return default(CSteamID); }
	}

	public static class SteamFriends
	{
		public static bool SetRichPresence(string key, string value) { return false; }
	}

	public class Callback<T>
	{
		public delegate void DispatchDelegate(T param);
		public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(); }
	}
}
