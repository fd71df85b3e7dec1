using System;
using System.Runtime.InteropServices;

namespace Lidgren.Network
{
	/// <summary>
	/// Useful for optimized conversion between single and uint
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct SingleUIntUnion
	{
		/// <summary>
		/// single value
		/// </summary>
		[FieldOffset(0)]
		public float SingleValue;

		/// <summary>
		/// uint value
		/// </summary>
		[FieldOffset(0)]
		[CLSCompliant(false)]
		public uint UIntValue;
	}
}
