/*
 * Bit flags for socket options that combine bitwise, where None means no option is set.
 */
using System;
using System.Net.Sockets;

namespace Lidgren.Network
{
	[Flags]
	public enum NetSocketOptions
	{
		None = 0,
		AllowSteam = 1
	}
}
