// Stand-in for Lidgren.Network: a connection is a TCP socket read by its own thread; frames are bit length, kind, bytes.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
	public class NetConnection
	{
		internal const byte Data = 0, Hello = 1, Welcome = 2, Bye = 3, Ping = 4;
		readonly NetPeer peer;
		readonly TcpClient socket;
		NetworkStream stream;
		double lastSent, lastReceived;

		public NetConnectionStatus Status { get; private set; }
		public object Tag { get; set; }
		public IPEndPoint RemoteEndPoint { get; }

		internal NetConnection(NetPeer peer, IPEndPoint remote, TcpClient accepted)
		{
			this.peer = peer;
			RemoteEndPoint = remote;
			socket = accepted ?? new TcpClient(AddressFamily.InterNetwork);
			if (accepted == null)
				SetStatus(NetConnectionStatus.InitiatedConnect, "Connecting");
			lock (peer.All)
				peer.All.Add(this);
			new Thread(Run) { IsBackground = true }.Start();
		}

		static double Now { get { return Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency; } }

		static NetBuffer Text(string text)
		{
			var buffer = new NetBuffer();
			buffer.Write(text);
			return buffer;
		}

		public void Approve() { }

		public void Disconnect(string byeMessage)
		{
			lock (this)
			{
				if (Status >= NetConnectionStatus.Disconnecting)
					return;
				SetStatus(NetConnectionStatus.Disconnecting, byeMessage);
			}
			Send(Bye, Text(byeMessage));
			try { socket.Client.Shutdown(SocketShutdown.Send); } catch { }
			Drop(byeMessage);
		}

		void SetStatus(NetConnectionStatus status, string reason)
		{
			Status = status;
			var msg = new NetIncomingMessage(NetIncomingMessageType.StatusChanged, this);
			msg.Write((byte)status);
			msg.Write(reason);
			peer.Incoming.Enqueue(msg);
		}

		void Drop(string reason)
		{
			lock (this)
			{
				if (Status == NetConnectionStatus.Disconnected)
					return;
				SetStatus(NetConnectionStatus.Disconnected, reason);
			}
			lock (peer.All)
				peer.All.Remove(this);
		}

		internal bool Send(byte kind, NetBuffer msg)
		{
			byte[] frame = new byte[5 + msg.LengthBytes];
			BitConverter.GetBytes(msg.LengthBits).CopyTo(frame, 0);
			frame[4] = kind;
			Buffer.BlockCopy(msg.Data, 0, frame, 5, msg.LengthBytes);
			try
			{
				lock (socket)
					stream.Write(frame, 0, frame.Length);
				lastSent = Now;
				return true;
			}
			catch { return false; }
		}

		byte[] ReadExactly(int count)
		{
			byte[] result = new byte[count];
			for (int done = 0, n; done < count; done += n)
				if ((n = stream.Read(result, done, count - done)) == 0)
					throw new IOException("Connection closed");
			return result;
		}

		void Run()
		{
			NetPeerConfiguration config = peer.Configuration;
			string reason;
			try
			{
				if (Status == NetConnectionStatus.InitiatedConnect)
				{
					if (!socket.ConnectAsync(RemoteEndPoint.Address, RemoteEndPoint.Port).Wait((int)(config.ConnectionTimeout * 1000)))
						throw new TimeoutException("Connection timed out");
					if (Status != NetConnectionStatus.InitiatedConnect)
						throw new IOException("Disconnected");
				}
				stream = socket.GetStream();
				socket.ReceiveTimeout = (int)(config.ConnectionTimeout * 1000);
				if (Status == NetConnectionStatus.InitiatedConnect)
					Send(Hello, Text(config.AppIdentifier));
				lastReceived = Now;
				while (true)
				{
					if (Status < NetConnectionStatus.Disconnecting && Now - lastSent > config.PingInterval)
						Send(Ping, new NetBuffer());
					if (Now - lastReceived > config.ConnectionTimeout)
						throw new TimeoutException("Connection timed out");
					if (!socket.Client.Poll((int)(config.PingInterval * 1000000), SelectMode.SelectRead))
						continue;
					byte[] header = ReadExactly(5);
					var msg = new NetIncomingMessage(NetIncomingMessageType.Data, this);
					int length = BitConverter.ToInt32(header, 0);
					msg.Data = ReadExactly((length + 7) >> 3);
					msg.LengthBits = length;
					lastReceived = Now;
					if (header[4] == Bye)
						throw new IOException(msg.ReadString());
					lock (this)
					{
						if (header[4] == Data && Status == NetConnectionStatus.Connected)
							peer.Incoming.Enqueue(msg);
						else if (header[4] == Welcome && Status == NetConnectionStatus.InitiatedConnect)
							SetStatus(NetConnectionStatus.Connected, "Connected");
						else if (header[4] == Hello && Status == NetConnectionStatus.None)
							Accept(msg.ReadString());
					}
				}
			}
			catch (Exception ex) { reason = ex.GetBaseException().Message; }
			Drop(reason);
			socket.Close();
		}

		void Accept(string appIdentifier)
		{
			if (appIdentifier != peer.Configuration.AppIdentifier)
				Disconnect("Not the same application");
			else if (peer.Connections.Count >= peer.Configuration.MaximumConnections)
				Disconnect("No free connection left");
			else
			{
				SetStatus(NetConnectionStatus.RespondedConnect, "Accepted");
				Send(Welcome, new NetBuffer());
				SetStatus(NetConnectionStatus.Connected, "Connected");
			}
		}
	}
}
