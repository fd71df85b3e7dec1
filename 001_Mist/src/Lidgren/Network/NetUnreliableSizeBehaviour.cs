using System.Runtime.CompilerServices;

namespace Lidgren.Network
{
	/// <summary>
	/// Determines what happens when sending a message larger than the current MTU
	/// </summary>
	public enum NetUnreliableSizeBehaviour
	{
		/// <summary>
		/// Message larger than MTU will be sent anyway, and will probably arrive thanks to IP fragmentation
		/// </summary>
		NormalFragmentation = 1,
		/// <summary>
		/// Largest unit of sending is the MTU size; any message larger will have its tail end silently truncated
		/// </summary>
		IgnoreMTU = 0,
		/// <summary>
		/// Message larger than MTU will be silently dropped
		/// </summary>
		DropAboveMTU = 2
	}
}
