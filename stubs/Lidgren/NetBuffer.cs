// Stand-in for Lidgren.Network: a bit-exact message buffer (bits are stored least significant first).
using System;
using System.Net;
using System.Text;

namespace Lidgren.Network
{
	public class NetBuffer
	{
		internal byte[] Data = new byte[16];
		int bits;

		public long Position { get; set; }
		public int LengthBytes { get { return (bits + 7) >> 3; } }
		public int LengthBits
		{
			get { return bits; }
			set { Grow(value); bits = value; }
		}

		void Grow(int numberOfBits)
		{
			if (numberOfBits > Data.Length * 8)
				Array.Resize(ref Data, Math.Max(Data.Length * 2, (numberOfBits + 7) >> 3));
		}

		void WriteBits(ulong value, int numberOfBits)
		{
			Grow(bits + numberOfBits);
			for (int i = 0; i < numberOfBits; i++, bits++)
			{
				byte mask = (byte)(1 << (bits & 7));
				if (((value >> i) & 1) != 0)
					Data[bits >> 3] |= mask;
				else
					Data[bits >> 3] &= (byte)~mask;
			}
		}

		ulong ReadBits(int numberOfBits)
		{
			if (Position + numberOfBits > bits)
				throw new IndexOutOfRangeException("The message has no more bits to read");
			ulong value = 0;
			for (int i = 0; i < numberOfBits; i++, Position++)
				if (((Data[Position >> 3] >> (int)(Position & 7)) & 1) != 0)
					value |= 1UL << i;
			return value;
		}

		public void Write(bool value) { WriteBits(value ? 1UL : 0UL, 1); }
		public void Write(byte value) { WriteBits(value, 8); }
		public void Write(sbyte value) { WriteBits((byte)value, 8); }
		public void Write(int value) { WriteBits((uint)value, 32); }
		public void Write(uint value, int numberOfBits) { WriteBits(value, numberOfBits); }
		public void Write(float value) { WriteBits(new SingleUIntUnion { SingleValue = value }.UIntValue, 32); }
		public void Write(byte[] source) { Write(source, 0, source.Length); }

		public void Write(byte[] source, int offsetInBytes, int numberOfBytes)
		{
			for (int i = 0; i < numberOfBytes; i++)
				WriteBits(source[offsetInBytes + i], 8);
		}

		public void Write(string source)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(source ?? "");
			WriteVariableUInt32((uint)bytes.Length);
			Write(bytes);
		}

		public void Write(NetBuffer buffer)
		{
			for (int i = 0; i < buffer.bits; i += 8)
				WriteBits(buffer.Data[i >> 3], Math.Min(8, buffer.bits - i));
		}

		public void WriteVariableUInt32(uint value)
		{
			do
			{
				byte b = (byte)(value & 0x7f);
				value >>= 7;
				Write(value != 0 ? (byte)(b | 0x80) : b);
			} while (value != 0);
		}

		public void WriteVariableInt32(int value) { WriteVariableUInt32((uint)((value << 1) ^ (value >> 31))); }

		public bool ReadBoolean() { return ReadBits(1) != 0; }
		public byte ReadByte() { return (byte)ReadBits(8); }
		public sbyte ReadSByte() { return (sbyte)ReadBits(8); }
		public int ReadInt32() { return (int)ReadBits(32); }
		public uint ReadUInt32(int numberOfBits) { return (uint)ReadBits(numberOfBits); }
		public float ReadSingle() { return new SingleUIntUnion { UIntValue = (uint)ReadBits(32) }.SingleValue; }
		public string ReadString() { return Encoding.UTF8.GetString(ReadBytes((int)ReadVariableUInt32())); }

		public byte[] ReadBytes(int numberOfBytes)
		{
			byte[] result = new byte[numberOfBytes];
			ReadBits(result, 0, numberOfBytes * 8);
			return result;
		}

		public void ReadBits(byte[] into, int offset, int numberOfBits)
		{
			for (int i = 0; i < numberOfBits; i += 8)
				into[offset + (i >> 3)] = (byte)ReadBits(Math.Min(8, numberOfBits - i));
		}

		public uint ReadVariableUInt32()
		{
			uint value = 0;
			int shift = 0;
			byte b;
			do
			{
				b = ReadByte();
				value |= (uint)(b & 0x7f) << shift;
				shift += 7;
			} while ((b & 0x80) != 0);
			return value;
		}

		public int ReadVariableInt32()
		{
			uint value = ReadVariableUInt32();
			return (int)(value >> 1) ^ -(int)(value & 1);
		}
	}

	public class NetOutgoingMessage : NetBuffer
	{
	}

	public class NetIncomingMessage : NetBuffer
	{
		public NetIncomingMessageType MessageType { get; }
		public NetConnection SenderConnection { get; }
		public IPEndPoint SenderEndPoint { get { return SenderConnection.RemoteEndPoint; } }

		internal NetIncomingMessage(NetIncomingMessageType type, NetConnection sender)
		{
			MessageType = type;
			SenderConnection = sender;
		}
	}
}
