using System.Net.Sockets;

namespace Lidgren.Network
{
	/// <summary>
	/// Status of UPnP NAT punch-through attempt
	/// </summary>
	public enum UPnPStatus
	{
		/// <summary>
		/// UPnP support not initialized; not yet discovered or no UPnP capable device found
		/// </summary>
		Discovering,
		/// <summary>
		/// No UPnP capable device found
		/// </summary>
		NotAvailable,
		/// <summary>
		/// UPnP is available
		/// </summary>
		Available
	}
}
