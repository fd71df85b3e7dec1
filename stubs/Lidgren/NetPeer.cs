// Stand-in for Lidgren.Network: peers over TCP on IPv4; a server listens on its port, every peer can connect out.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
	public class NetPeerConfiguration
	{
		public NetPeerConfiguration(string appIdentifier) { AppIdentifier = appIdentifier; }
		public string AppIdentifier { get; }
		public int Port { get; set; }
		public int MaximumConnections { get; set; } = 32;
		public bool UseMessageRecycling { get; set; }
		public float PingInterval { get; set; } = 4f;
		public float ConnectionTimeout { get; set; } = 25f;
		public NetSocketOptions NetSocketOptions { get; set; }
	}

	public class NetPeer
	{
		internal readonly ConcurrentQueue<NetIncomingMessage> Incoming = new ConcurrentQueue<NetIncomingMessage>();
		internal readonly List<NetConnection> All = new List<NetConnection>();
		TcpListener listener;

		public static bool IsSteamworksEnabled { get; set; }
		public NetPeerConfiguration Configuration { get; }

		public NetPeer(NetPeerConfiguration config) { Configuration = config; }

		public List<NetConnection> Connections
		{
			get { lock (All) return All.FindAll(c => c.Status == NetConnectionStatus.Connected); }
		}

		public void Start()
		{
			if (!(this is NetServer))
				return;
			listener = new TcpListener(IPAddress.Any, Configuration.Port);
			try { listener.Start(); }
			catch (SocketException)
			{
				// Sockets of a peer shut down a moment ago still hold the port; a live listener still refuses
				listener = new TcpListener(IPAddress.Any, Configuration.Port);
				listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				listener.Start();
			}
			new Thread(Listen) { IsBackground = true }.Start(listener);
		}

		void Listen(object from)
		{
			try
			{
				while (true)
				{
					TcpClient client = ((TcpListener)from).AcceptTcpClient();
					new NetConnection(this, (IPEndPoint)client.Client.RemoteEndPoint, client);
				}
			}
			catch { }
		}

		public NetConnection Connect(string host, int port)
		{
			IPAddress address = Array.Find(Dns.GetHostAddresses(host), a => a.AddressFamily == AddressFamily.InterNetwork);
			return new NetConnection(this, new IPEndPoint(address, port), null);
		}

		public NetOutgoingMessage CreateMessage() { return new NetOutgoingMessage(); }

		public NetIncomingMessage ReadMessage()
		{
			NetIncomingMessage msg;
			return Incoming.TryDequeue(out msg) ? msg : null;
		}

		public void Recycle(NetIncomingMessage msg) { }

		public NetSendResult SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method, int sequenceChannel)
		{
			return recipient.Status == NetConnectionStatus.Connected && recipient.Send(NetConnection.Data, msg) ? NetSendResult.Sent : NetSendResult.FailedNotConnected;
		}

		public void SendMessage(NetOutgoingMessage msg, List<NetConnection> recipients, NetDeliveryMethod method, int sequenceChannel)
		{
			foreach (NetConnection recipient in recipients)
				SendMessage(msg, recipient, method, sequenceChannel);
		}

		public void Shutdown(string bye)
		{
			if (listener != null)
				listener.Stop();
			NetConnection[] connections;
			lock (All)
				connections = All.ToArray();
			foreach (NetConnection connection in connections)
				connection.Disconnect(bye);
		}
	}

	public class NetServer : NetPeer
	{
		public NetServer(NetPeerConfiguration config) : base(config) { }
	}

	public static class NetUtility
	{
		public static string ToHumanReadable(long bytes)
		{
			return bytes < 1024 ? bytes + " B" : (bytes / 1024.0).ToString("0.0") + " KB";
		}
	}
}
