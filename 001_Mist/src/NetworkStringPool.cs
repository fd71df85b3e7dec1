using Lidgren.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mist
{
	public class NetworkStringPool
	{
		/// <summary>
		/// Indices follow the order of Add, so both ends must add the same strings in the same
		/// order for their indices to agree.
		/// </summary>
		public uint StringPoolCounter;
		public Dictionary<string, uint> StringToIndex = new Dictionary<string, uint>();
		public Dictionary<uint, string> IndexToString = new Dictionary<uint, string>();

		public RewritableMessage CurrentRewritableMessage;

		public NetworkStringPool()
		{
			// Index 0 is always the empty string. Remote 0's are resolved as this
			Add("");
		}

		public void Add(string str)
		{
			var index = this.StringPoolCounter;

			// A duplicate keeps its first index for writing, but it still uses up a new index so
			// the counters stay in step with the remote pool.
			if (StringToIndex.ContainsKey(str) == false)
				StringToIndex.Add(str, index);

			IndexToString.Add(index, str);
			this.StringPoolCounter++;
		}

		public void ReadWithoutHeader(NetIncomingMessage msg)
		{
			// A count followed by that many strings, matching what WriteAndAdd writes after its
			// type byte.
			var count = msg.ReadInt32();
			for (int i = 0; i < count; ++i)
			{
				var str = msg.ReadString();
				Add(str);
			}
		}

		public void WriteAndAdd(ICollection<string> strs, NetworkClient client)
		{
			var msg = client.Peer.CreateMessage();
			msg.Write((byte)NetworkMessageType.StringPool);

			msg.Write(strs.Count);

			// Write the message and also add it to the strings, because the strings will only update when we send messages
			foreach (var str in strs)
			{
				msg.Write(str);
				this.Add(str);
			}

			client.SendSafeMessage(msg, client.Peer.Connections, NetDeliveryMethod.ReliableOrdered, 0);
		}

		// Fast representation of static string identifiers
		public string ReadString(NetIncomingMessage msg)
		{
			var start = msg.Position;

			var index = msg.ReadVariableUInt32();

			string str;
			// An index this pool does not know reads as the empty string.
			IndexToString.TryGetValue(index, out str);
			if (str == null)
				str = string.Empty;

			var rewritable = this.CurrentRewritableMessage;
			if (rewritable != null)
			{
				// Records how many bits came before this string since the last recorded position,
				// together with the resolved string.
				var length = (int)(start - rewritable.LastPosition);
				rewritable.Parts.Add(new RewritableString() { BeforeDataLengthBits = length, String = str });
				rewritable.LastPosition = (int)msg.Position;
			}

			return str;
		}

		// Fast writing of static string strings
		public void WriteString(NetOutgoingMessage msg, string value)
		{
			// Try to get the string index
			// If it's not found the string isn't in the string pool. In this case write 0 since the string is empty
			uint index;
			// A value that is not in the pool is sent as 0, which the remote side resolves to the
			// empty string.
			if (StringToIndex.TryGetValue(value, out index))
				msg.WriteVariableUInt32(index);
			else
				msg.WriteVariableUInt32(0);
		}

		public bool Contains(string str)
		{
			return StringToIndex.ContainsKey(str);
		}
	}
}
