#if WINDOWS
using System.Net.NetworkInformation;
#endif


namespace Lidgren.Network
{
	/// <summary>
	/// NetPeer status
	/// </summary>
	public enum NetPeerStatus
	{
		/// <summary>
		/// NetPeer is not running; socket is not bound
		/// </summary>
		NotRunning,

		/// <summary>
		/// NetPeer is bound to socket and listening/starting up
		/// </summary>
		Starting,

		/// <summary>
		/// NetPeer is listening for incoming connections and messages
		/// </summary>
		Running,

		/// <summary>
		/// Will go into NotRunning state next Heartbeat
		/// </summary>
		ShutdownRequested
	}
}
