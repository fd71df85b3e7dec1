/*
 * Connects to a server through a Lidgren NetPeer, which is rebuilt with Steam sockets when a Steam
 * join request arrives. On each engine update, queued pixel creations and destructions are flushed
 * first, grouped into one message per space and chunk so that pixels travel as chunk-relative
 * inner indices. Then up to 10000 incoming messages are drained. Incoming data creates proxy
 * doodads keyed by random int guids, sets their members by reflection, edits pixels in loaded
 * chunks, and completes waits started by RequestChunk. Names travel as NetworkStringPool indices,
 * and the pool is rebuilt and resent on every connect.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Mist
{
	// Handles networking of the game. This uses Lidgren.Network
	[Dependency(typeof(MainGame))]
	public class NetworkClient : ActivityComponent
	{
		public static int Version = 1;
		public static int PixelsPerFrame = 20;

		/// <summary>
		/// Passed to NetPeerConfiguration in Restart, and Lidgren only lets peers with the same
		/// identifier connect; serialized with the default "SAND".
		/// </summary>
		[Property]
		public string AppIdentifier;
		public NetPeer Peer;
		/// <summary>
		/// Set by Connect and nulled by Disconnect; UpdateIcon and IsConnected read it.
		/// </summary>
		public NetConnection Connection;

		public Sprite ConnectingIcon;
		public Sprite ConnectedIcon;
		public Sprite DisconnectedIcon;

		/// <summary>
		/// Set only by a Connected status message and cleared on Disconnected or by Disconnect;
		/// GetConnectedClientFromNetworkedLevel checks this flag, while the pixel flush checks
		/// IsConnected instead.
		/// </summary>
		public bool Connected;

		public MainGame Game;
		/// <summary>
		/// Created in Initialize from Game\Connection.space and holds the three status icon
		/// doodads.
		/// </summary>
		public Space ConnectionSpace;

		/// <summary>
		/// These accumulate until the next rate sample, which is only taken while extra diagnostics
		/// are shown.
		/// </summary>
		public int SentBytes = 0;
		public int ReceivedBytes = 0;

		public const ushort DefaultPort = 54321;

		/// <summary>
		/// Each missing link (archetype, LevelMeta, networking support, component, Connected flag)
		/// yields null, so a non-null result means the level is networked and the client is
		/// connected.
		/// </summary>
		public static NetworkClient GetConnectedClientFromNetworkedLevel(Space space)
		{
			if (space.Archetype == null)
				return null;
			var meta = space.Archetype.Value.Meta.Get<LevelMeta>();
			if (meta == null)
				return null;
			if (meta.SupportsNetworking == false)
				return null;

			var network = space.Activity.Get<NetworkClient>();
			if (network == null)
				return null;

			if (network.Connected == false)
				return null;

			return network;
		}

		/// <summary>
		/// A space without an archetype or LevelMeta counts as not saving.
		/// </summary>
		public static bool ShouldServerSaveChunks(Space space)
		{
			if (space.Archetype == null)
				return false;
			var meta = space.Archetype.Value.Meta.Get<LevelMeta>();
			if (meta == null)
				return false;
			return meta.ServerShouldSaveChunks;
		}

		public List<NetworkLocalDoodad> LocalDooads = new List<NetworkLocalDoodad>();
		/// <summary>
		/// Maps the server's guid to the local proxy; CreateDoodad fills it, DestroyDoodad removes
		/// entries and SyncProperty looks them up.
		/// </summary>
		public Dictionary<int, Doodad> ProxyDoodads = new Dictionary<int, Doodad>();
		private RNGCryptoServiceProvider Random = new RNGCryptoServiceProvider();
		/// <summary>
		/// Exactly the four bytes BitConverter.ToInt32 reads; reused by every GenerateGuid call.
		/// </summary>
		private byte[] TempGuidSpace = new byte[4];

		/// <summary>
		/// Replaced by a fresh pool on each connect, because the server's pool for the connection
		/// starts empty; reads and writes must use the same instance.
		/// </summary>
		public NetworkStringPool StringPool = new NetworkStringPool();

		/// <summary>
		/// Keyed by space content name plus file name ending, the same key ReplyChunk looks up;
		/// entries leave on reply or in ClearRequests.
		/// </summary>
		public Dictionary<string, NetworkRequestedChunk> RequestedChunks = new Dictionary<string, NetworkRequestedChunk>();

		public List<NetworkPixelDestroyInfo> PixelsToDestroy = new List<NetworkPixelDestroyInfo>();
		/// <summary>
		/// Filled through CreateRemotePixel and DestroyRemotePixel, then flushed and cleared by
		/// OnEngineUpdate only while IsConnected is true.
		/// </summary>
		public List<NetworkPixelCreateInfo> PixelsToCreate = new List<NetworkPixelCreateInfo>();

		public Stopwatch SampleTimer = new Stopwatch();
		public History SentBytesHistory = new History(60);
		public History ReceivedBytesHistory = new History(60);
		public string SentBpsText = "";
		public string ReceivedBpsText = "";

		/// <summary>
		/// In the editor this returns before any peer, icon or event hook exists; Destroy makes the
		/// same check.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			if (Activity.RunMode == ActivityMode.Editor)
				return;

			this.SampleTimer.Start();

			// Steam builds enable Steamworks sockets and register the rich-presence join callback.
			if (BuildUtilities.CurrentBuild == BuildType.Steam)
			{
				NetPeer.IsSteamworksEnabled = true;
				GameJoinRequested = Callback<GameRichPresenceJoinRequested_t>.Create(OnGameJoinRequested);
			}

			// Starts with plain sockets; OnGameJoinRequested restarts with AllowSteam.
			this.Restart(NetSocketOptions.None);

			this.ConnectTo<SimpleEvent<ContentLibrary>>(Engine, Assets.Events.ContentLibraryAdded, OnContentLibraryAdded);

			this.ConnectTo<EngineUpdateEvent>(Engine, Mist.Engine.Events.Update, OnEngineUpdate);

			this.Game = Owner.Get<MainGame>();
			// Required resource: the three icon doodads are looked up by name and used without
			// null checks.
			var handle = this.Engine.Get<Assets>().LoadRequiredResource<CloneableResource<Space>>("Game\\Connection.space");
			this.ConnectionSpace = this.Activity.Create(handle);
			this.ConnectingIcon = this.ConnectionSpace.FindDoodadByName("Connecting").Get<Sprite>();
			this.ConnectedIcon = this.ConnectionSpace.FindDoodadByName("Connected").Get<Sprite>();
			this.DisconnectedIcon = this.ConnectionSpace.FindDoodadByName("Disconnected").Get<Sprite>();

			// This is called when we want to connect via command line
			if (this.Engine.Owner.ConnectString != null)
				this.Connect(this.Engine.Owner.ConnectString);
		}

		/// <summary>
		/// Holds the Steam join callback created in Initialize.
		/// </summary>
		protected Callback<GameRichPresenceJoinRequested_t> GameJoinRequested;

		/// <summary>
		/// Steam's connect string is split into arguments and fed to the command line, which
		/// refreshes ConnectString. The local server is stopped, and Restart must come before
		/// Connect because Restart drops the connection and replaces Peer.
		/// </summary>
		void OnGameJoinRequested(GameRichPresenceJoinRequested_t callback)
		{
			var args = callback.m_rgchConnect.SplitCommandLine().ToArray();
			var mistGame = this.Engine.Owner;
			mistGame.UpdateCommandLine(args);

			this.Activity.Get<NetworkServer>().Stop();

			this.Restart(NetSocketOptions.AllowSteam);

			this.Connect(mistGame.ConnectString);
		}

		/// <summary>
		/// The old connection is closed before its peer is shut down. The new peer pings every 0.5
		/// s and drops a silent connection after 5 s.
		/// </summary>
		public void Restart(NetSocketOptions options)
		{
			this.Disconnect();
			if (this.Peer != null)
				this.Peer.Shutdown("Restarting");
			var config = new NetPeerConfiguration(this.AppIdentifier);
			config.PingInterval = 0.5f;
			config.ConnectionTimeout = 5.0f;
			config.NetSocketOptions = options;
			this.Peer = new NetPeer(config);
			this.Peer.Start();
		}

		/// <summary>
		/// Disconnects the live connection, then shuts the peer down; the editor check skips both
		/// because Initialize created neither there.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();
			if (this.Activity.RunMode == ActivityMode.Editor)
				return;

			if (Connection != null)
				Connection.Disconnect("Exiting the game");

			this.Peer.Shutdown("Exiting the game");
		}

		/// <summary>
		/// Each waiter is woken with null ChunkData, the same result as a failed ReplyChunk, before
		/// the table is emptied.
		/// </summary>
		public void ClearRequests()
		{
			foreach (var requestedChunk in this.RequestedChunks.Values)
			{
				requestedChunk.ChunkData = null;
				requestedChunk.Event.Set();
			}
			this.RequestedChunks.Clear();
		}

		public Space GetSpace(NetworkChunk networkChunk)
		{
			return GetSpace(networkChunk.SpaceContentName);
		}

		/// <summary>
		/// Linear scan returning the first space whose archetype content name matches, or null.
		/// </summary>
		public Space GetSpace(string contentName)
		{
			foreach (var space in this.Activity.Spaces)
			{
				if (space.Archetype != null && space.Archetype.Value.ContentName == contentName)
					return space;
			}

			return null;
		}

		/// <summary>
		/// All icons are hidden first, so a null connection shows none. The rest relies on
		/// Lidgren's NetConnectionStatus order: every status up to RespondedConnect shows
		/// connecting, and Disconnecting or later shows disconnected.
		/// </summary>
		public void UpdateIcon()
		{
			ConnectingIcon.Visible = false;
			ConnectedIcon.Visible = false;
			DisconnectedIcon.Visible = false;

			var connection = this.Connection;
			if (connection == null)
				return;

			if (connection.Status <= NetConnectionStatus.RespondedConnect)
				ConnectingIcon.Visible = true;
			else if (connection.Status == NetConnectionStatus.Connected)
				ConnectedIcon.Visible = true;
			else if (connection.Status >= NetConnectionStatus.Disconnecting)
				DisconnectedIcon.Visible = true;
		}

		/// <summary>
		/// Libraries loaded before connecting are covered by SendAllContentLibraryStrings at
		/// connect time, so only later ones are sent here.
		/// </summary>
		void OnContentLibraryAdded(SimpleEvent<ContentLibrary> e)
		{
			// Only add strings if we're connected
			if (this.IsConnected == false)
				return;

			SendContentLibraryStrings(e.Value);
		}

		/// <summary>
		/// All resource names of the library go out in one StringPool message and are added to the
		/// local pool at the same time.
		/// </summary>
		public void SendContentLibraryStrings(ContentLibrary library)
		{
			var strs = new List<string>();
			foreach (var resource in library.Resources)
				strs.Add(resource.FullLibraryName);
			this.StringPool.WriteAndAdd(strs, this);
		}

		public void SendAllContentLibraryStrings()
		{
			var assets = this.Engine.Get<Assets>();
			foreach (var library in assets.ContentLibraries.Values)
				this.SendContentLibraryStrings(library);
		}

		/// <summary>
		/// Gathers type names, aliases and public member names of every factory type, the names
		/// SyncProperty messages carry, into a set so each is sent once.
		/// </summary>
		public void SendAllComponentAndPropertyStrings()
		{
			var set = new HashSet<string>();
			foreach (var kv in Factory.TypeToAlias)
			{
				set.Add(kv.Key.Name);
				set.Add(kv.Value);
				foreach (var member in kv.Key.GetMembers(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy))
					set.Add(member.Name);
			}

			this.StringPool.WriteAndAdd(set, this);
		}

		/// <summary>
		/// Outgoing pixel batches are sent before incoming messages are read, then the traffic
		/// display is refreshed.
		/// </summary>
		public void OnEngineUpdate(EngineUpdateEvent e)
		{
			var loops = 0;
			NetIncomingMessage msg = null;

			if (IsConnected == true)
			{
				// Pixels in this list are sorted by chunk index and are consecutive
				if (this.PixelsToDestroy.Count > 0)
				{
					// Sorting by space then chunk makes each chunk's entries consecutive, so each
					// chunk gets exactly one message.
					this.PixelsToDestroy.Sort((a, b) =>
					{
						var spaceCmp = a.SpaceContentName.CompareTo(b.SpaceContentName);
						if (spaceCmp != 0)
							return spaceCmp;
						return a.ChunkIndex.CompareTo(b.ChunkIndex);
					});

					var currentSpaceName = "";
					// The first entry always opens a message, since its chunk index is compared
					// against IntVec2.Invalid.
					var currentChunkIndex = IntVec2.Invalid;
					NetOutgoingMessage pixelMessage = null;
					for (int i = 0; i < this.PixelsToDestroy.Count; ++i)
					{
						var info = this.PixelsToDestroy[i];
						if (info.SpaceContentName != currentSpaceName || info.ChunkIndex != currentChunkIndex)
						{
							// We're switching chunks, send the previous message
							if (pixelMessage != null)
								this.SendSafeMessage(pixelMessage, Peer.Connections, NetDeliveryMethod.ReliableOrdered, 0);

							// Layout: type byte, chunk header, then one BitsPerIndex-bit inner
							// index per pixel; the receiver reads indices until the message ends.
							pixelMessage = Peer.CreateMessage();
							pixelMessage.Write((byte)NetworkMessageType.DestroyPixelsInChunk);
							pixelMessage.WriteNetworkChunk(StringPool, info.SpaceContentName, info.ChunkIndex);

							currentSpaceName = info.SpaceContentName;
							currentChunkIndex = info.ChunkIndex;
						}

						// The receiver rebuilds x = chunkX*Size + inner%Size and y = chunkY*Size +
						// inner/Size; if Size were 4, chunk (1,2) with inner 6 gives (6,9).
						pixelMessage.Write((uint)info.InnerIndex, PixelChunk.BitsPerIndex);
					}

					// The list can be cleared before the last send because pixelMessage still
					// holds the final chunk.
					this.PixelsToDestroy.Clear();

					// We swap chunks, send the final remaining data
					if (pixelMessage != null)
						this.SendSafeMessage(pixelMessage, Peer.Connections, NetDeliveryMethod.ReliableOrdered, 0);
				}

				// Pixels in this list are sorted by chunk index and are consecutive
				if (this.PixelsToCreate.Count > 0)
				{
					// The extra archetype key makes each archetype one consecutive run inside its
					// chunk.
					this.PixelsToCreate.Sort((a, b) =>
					{
						var spaceCmp = a.SpaceContentName.CompareTo(b.SpaceContentName);
						if (spaceCmp != 0)
							return spaceCmp;
						var chunkCmp = a.ChunkIndex.CompareTo(b.ChunkIndex);
						if (chunkCmp != 0)
							return chunkCmp;
						return a.Archetype.CompareTo(b.Archetype);
					});

					var currentSpaceName = "";
					var currentChunkIndex = IntVec2.Invalid;
					var currentArchetype = "";
					NetOutgoingMessage pixelMessage = null;
					for (int i = 0; i < this.PixelsToCreate.Count; ++i)
					{
						var info = this.PixelsToCreate[i];
						if (info.SpaceContentName != currentSpaceName || info.ChunkIndex != currentChunkIndex)
						{
							// We're switching chunks, send the previous message
							if (pixelMessage != null)
								this.SendSafeMessage(pixelMessage, Peer.Connections, NetDeliveryMethod.ReliableOrdered, 0);

							pixelMessage = Peer.CreateMessage();
							pixelMessage.Write((byte)NetworkMessageType.CreatePixelsInChunk);
							pixelMessage.WriteNetworkChunk(StringPool, info.SpaceContentName, info.ChunkIndex);

							currentSpaceName = info.SpaceContentName;
							currentChunkIndex = info.ChunkIndex;
							// Resetting here makes the first run of every chunk write its header,
							// even if it shares the previous chunk's archetype.
							currentArchetype = "";
						}

						// Write the archetype because we know our list is ordered by archetype
						if (info.Archetype != currentArchetype)
						{
							currentArchetype = info.Archetype;
							// Looks ahead to count the run with the same archetype, space and
							// chunk; entries A,A,B in one chunk are written as
							// 2,A,pixel,pixel,1,B,pixel.
							var count = 1;
							for (int j = i + 1; j < this.PixelsToCreate.Count; ++j)
							{
								var next = this.PixelsToCreate[j];
								if (next.Archetype != currentArchetype || next.SpaceContentName != currentSpaceName || next.ChunkIndex != currentChunkIndex)
									break;
								++count;
							}

							// Count comes before the archetype index, the order the receiver reads
							// them in.
							pixelMessage.WriteVariableInt32(count);
							StringPool.WriteString(pixelMessage, info.Archetype);
						}

						pixelMessage.Write((uint)info.InnerIndex, PixelChunk.BitsPerIndex);
						// Velocity is clamped to ±127 and the cast drops the fraction: 200.7
						// becomes 127 and -3.9 becomes -3.
						pixelMessage.Write((sbyte)MathHelper.Clamp(info.Velocity.X, -127.0f, 127.0f));
						pixelMessage.Write((sbyte)MathHelper.Clamp(info.Velocity.Y, -127.0f, 127.0f));
					}

					this.PixelsToCreate.Clear();

					// We swap chunks, send the final remaining data
					if (pixelMessage != null)
						this.SendSafeMessage(pixelMessage, Peer.Connections, NetDeliveryMethod.ReliableOrdered, 0);
				}
			}

			// Read all network messages available
			while (loops < 10000 && (msg = Peer.ReadMessage()) != null)
			{
				++loops;
				// Counts every incoming message, including Lidgren's own status and log messages.
				this.ReceivedBytes += msg.LengthBytes;

				switch (msg.MessageType)
				{
					case NetIncomingMessageType.ErrorMessage:
						DebugEx.DoNotify("Network Client", msg.ReadString(), NotifyMode.ShowToUsers);
						break;

					case NetIncomingMessageType.WarningMessage:
						DebugEx.DoNotify("Network Client", msg.ReadString(), NotifyMode.ShowToDevelopers);
						break;

					case NetIncomingMessageType.DebugMessage:
					case NetIncomingMessageType.VerboseDebugMessage:
						DebugEx.DoNotify("Network Client", msg.ReadString(), NotifyMode.LogOnly);
						break;

					case NetIncomingMessageType.StatusChanged:
						var status = (NetConnectionStatus)msg.ReadByte();
						if (status == NetConnectionStatus.Connected)
						{
							// A pending level name loads once and is then cleared; if LoadResource
							// returns null nothing loads, but the name is still cleared.
							var levelString = this.Engine.Owner.MultiplayerLevelString;
							if (levelString != null)
							{
								var handle = this.Engine.Get<Assets>().LoadResource<CloneableResource<Space>>(levelString);
								if (handle != null)
									this.Activity.Get<MainGame>().LoadLevel(handle);
								this.Engine.Owner.MultiplayerLevelString = null;
							}
							else
							{
								DebugEx.DoNotify("Network Client", "Connected to the server. Pick a level to join!", NotifyMode.ShowToUsers);
							}

							this.Connected = true;

							// The server's pool for this connection starts empty, so ours starts again too
							this.StringPool = new NetworkStringPool();

							// We need to sync all content libraries and their assets
							this.SendAllContentLibraryStrings();
							// Connected and the new pool are set before sending, so the sent
							// strings land in the fresh pool.
							this.SendAllComponentAndPropertyStrings();
						}
						else if (status == NetConnectionStatus.Disconnected)
						{
							this.Connected = false;
							DebugEx.DoNotify("Network Client", "Disconnected from the server", NotifyMode.ShowToUsers);

							this.Engine.Owner.MultiplayerLevelString = null;
						}
						this.UpdateIcon();
						break;

					case NetIncomingMessageType.Data:
						// The first byte of every data message is a NetworkMessageType; OnMessage
						// reads the rest.
						var type = (NetworkMessageType)msg.ReadByte();
						this.OnMessage(type, msg);
						break;

					default:
						DebugEx.DoNotify("Network Client", "Unhandled net message type: " + msg.MessageType, NotifyMode.ShowToDevelopers);
						break;
				}

				// Returns the message to Lidgren's pool; it must not be touched afterwards.
				Peer.Recycle(msg);
			}

			if (this.Engine.Get<Diagnostics>().ShowExtra)
			{
				var text = this.Engine.Get<Graphics>().DebugText;

				// Example: 3000 bytes over 1.5 s gives 2000 bytes/sec; the text shows the history
				// average, not this single sample.
				if (this.SampleTimer.Elapsed.TotalSeconds > 1.0)
				{
					var deltaTime = this.SampleTimer.Elapsed.TotalSeconds;
					this.SampleTimer.Restart();

					var sendRate = SentBytes / deltaTime;
					var receivedRate = ReceivedBytes / deltaTime;
					SentBytes = 0;
					ReceivedBytes = 0;
					SentBytesHistory.Add(sendRate);
					ReceivedBytesHistory.Add(receivedRate);

					var avSend = SentBytesHistory.ComputeAverage();
					var avReceived = ReceivedBytesHistory.ComputeAverage();

					var sendText = NetUtility.ToHumanReadable((long)avSend) + " / sec";
					var receivedText = NetUtility.ToHumanReadable((long)avReceived) + " / sec";

					this.SentBpsText = sendText;
					this.ReceivedBpsText = receivedText;
				}

				// Added every frame while extra diagnostics are on, using the text from the last
				// sample.
				text.AddVariable("Sent", this.SentBpsText);
				text.AddVariable("Received", this.ReceivedBpsText);
			}
		}

		/// <summary>
		/// Each case reads fields in the exact order the sender wrote them.
		/// </summary>
		public void OnMessage(NetworkMessageType type, NetIncomingMessage msg)
		{
			switch (type)
			{
				case NetworkMessageType.CreateDoodad:
					{
						// All fields are read before any check, so a bad space or archetype still
						// consumes the whole message.
						var spaceName = this.StringPool.ReadString(msg);
						var doodadName = this.StringPool.ReadString(msg);
						var guid = msg.ReadInt32();

						var space = this.GetSpace(spaceName);
						if (space != null && space.IsAlive)
						{
							var assets = this.Engine.Get<Assets>();

							try
							{
								var handle = assets.LoadRequiredResource<CloneableResource<Doodad>>(doodadName);
								var proxyDoodad = space.Create(handle);
								// Later DestroyDoodad and SyncProperty messages find the proxy
								// through this guid.
								this.ProxyDoodads[guid] = proxyDoodad;
							}
							catch (Exception e)
							{
								DebugEx.DoNotify("Network Client", "Warning (CreateDoodad): Could not load/create the archetype '" + doodadName + "' - " + e.Message, NotifyMode.ShowToDevelopers);
							}
						}
						else
							DebugEx.DoNotify("Network Client", "Warning (CreateDoodad): Attempting to create a doodad in a space that was invalid", NotifyMode.ShowToDevelopers);

						break;
					}

				case NetworkMessageType.DestroyDoodad:
					{
						var guid = msg.ReadInt32();

						Doodad proxyDoodad;
						if (this.ProxyDoodads.TryGetValue(guid, out proxyDoodad))
						{
							// The mapping is removed even when the proxy was already destroyed
							// locally.
							this.ProxyDoodads.Remove(guid);

							if (proxyDoodad.IsAlive)
								proxyDoodad.Destroy();
						}
						else
							DebugEx.DoNotify("Network Client", "Warning (DestroyDoodad): Could not find the doodad '" + guid + "' to destroy", NotifyMode.ShowToDevelopers);

						break;
					}

				case NetworkMessageType.SyncProperty:
					{
						// Layout: guid, component alias index, member name index, then a value
						// whose encoding depends on the member's type.
						var guid = msg.ReadInt32();
						var componentName = this.StringPool.ReadString(msg);
						var propertyName = this.StringPool.ReadString(msg);

						Doodad proxyDoodad;
						if (this.ProxyDoodads.TryGetValue(guid, out proxyDoodad))
						{
							var componentType = Factory.GetTypeFromAlias(componentName);
							if (componentType != null)
							{
								var component = proxyDoodad.Get(componentType);
								if (component != null)
								{
									var field = componentType.GetField(propertyName);
									var property = componentType.GetProperty(propertyName);
									if (property != null || field != null)
									{
										try
										{
											// A field wins over a property of the same name; the
											// value can only be decoded once its type is known.
											Type valueType = null;
											if (field != null)
												valueType = field.FieldType;
											else
												valueType = property.PropertyType;
											var value = msg.ReadGeneric(StringPool, valueType);

											if (field != null)
												field.SetValue(component, value);
											else
												property.SetValue(component, value);
										}
										catch (Exception e)
										{
											DebugEx.DoNotify("Network Client", "Warning (SyncProperty): Doodad '" + guid + "' error with syncing property '" + componentName + "." + propertyName + "' - " + e.Message, NotifyMode.ShowToDevelopers);
										}
									}
									else
										DebugEx.DoNotify("Network Client", "Warning (SyncProperty): Doodad '" + guid + "' could not find property to sync '" + componentName + "." + propertyName + "'", NotifyMode.ShowToDevelopers);
								}
								else
									DebugEx.DoNotify("Network Client", "Warning (SyncProperty): Doodad '" + guid + "' could not find component instance to sync '" + componentName + "." + propertyName + "'", NotifyMode.ShowToDevelopers);
							}
							else
								DebugEx.DoNotify("Network Client", "Warning (SyncProperty): Doodad '" + guid + "' could not find component type to sync '" + componentName + "." + propertyName + "'", NotifyMode.ShowToDevelopers);
						}
						else
							DebugEx.DoNotify("Network Client", "Warning (SyncProperty): Could not find the doodad '" + guid + "' to sync property '" + componentName + "." + propertyName + "'", NotifyMode.ShowToDevelopers);

						break;
					}

				case NetworkMessageType.ReplyChunk:
					{
						// The chunk name is a plain string, not a pool index; the compressed data
						// follows only on success, so a failed reply leaves ChunkData null.
						var success = msg.ReadBoolean();
						var chunkName = msg.ReadString();

						string data = null;
						if (success == true)
							data = msg.ReadCompressedString();

						NetworkRequestedChunk networkRequestedChunk;
						if (this.RequestedChunks.TryGetValue(chunkName, out networkRequestedChunk) == true)
						{
							// Data is stored before Event is set, so a woken waiter sees it;
							// replies with unknown names are dropped.
							this.RequestedChunks.Remove(chunkName);

							networkRequestedChunk.ChunkData = data;
							networkRequestedChunk.Event.Set();
						}

						break;
					}

				case NetworkMessageType.DestroyPixelsInChunk:
				case NetworkMessageType.CreatePixelsInChunk:
					{
						// The header gives the space and chunk; every position that follows is
						// relative to it.
						var networkChunk = msg.ReadNetworkChunk(StringPool);

						var space = this.GetSpace(networkChunk);
						if (space != null)
						{
							var grid = space.Get<PixelGrid>();
							// Ignore things that are too far away
							if (grid.InMemoryChunks.ContainsKey(networkChunk.ChunkIndex) == true)
							{
								// Reads until every bit is consumed: create messages hold runs of
								// count, archetype and records, and destroy messages hold bare
								// indices.
								while (msg.Position != msg.LengthBits)
								{
									if (type == NetworkMessageType.CreatePixelsInChunk)
									{
										var count = msg.ReadVariableInt32();
										var archetype = this.StringPool.ReadString(msg);

										var handle = this.Engine.Get<Assets>().LoadResource<CloneableResource<Pixel>>(archetype);
										if (handle != null)
										{
											for (int i = 0; i < count; ++i)
											{
												var worldPosition = networkChunk.ReadWorldPosition(msg);
												var velocity = msg.ReadSByte();
												var velocity2 = msg.ReadSByte();

												// We don't really care if the server says no to adding a pixel
												// It probably did it for a "good" reason
												var pixel = grid.AttemptCreatePixelAtPosition(handle, worldPosition, PixelCreateMode.AlwaysOverwrite);
												// Contact other pixels in order to make sure the world is as accurate as possible
												if (pixel != null)
												{
													pixel.CheckCollision();

													// Intialize velocity after in case it would have the pixel destroy itself
													var directionPixel = pixel.Get<IPixelDirection>();
													if (directionPixel != null)
														directionPixel.InitializeWithDirection(new Vector2((float)velocity, (float)velocity2));
												}
											}
										}
										else
										{
											// Records of an archetype that failed to load are
											// still read and thrown away, so the next run starts
											// at the right bit position.
											for (int i = 0; i < count; ++i)
											{
												networkChunk.ReadWorldPosition(msg);
												msg.ReadSByte();
												msg.ReadSByte();
											}
										}
									}
									else
									{
										var worldPosition = networkChunk.ReadWorldPosition(msg);
										grid.DestroyPixelAtPosition(worldPosition);
									}
								}
							}
						}
						break;
					}

				default:
					DebugEx.DoNotify("Network Client", "Unhandled custom message type: " + msg.MessageType + " - " + type, NotifyMode.ShowToDevelopers);
					break;
			}
		}

		/// <summary>
		/// Four random bytes read as an Int32, so any int value, negatives included, may come back.
		/// </summary>
		public int GenerateGuid()
		{
			this.Random.GetBytes(TempGuidSpace);
			return BitConverter.ToInt32(TempGuidSpace, 0);
		}

		/// <summary>
		/// A missing or unparsable port falls back to DefaultPort: "host:70000" does not fit a
		/// ushort, so it uses 54321.
		/// </summary>
		public void Connect(string connectString)
		{
			// Connect to the server
			var split = connectString.Split(':');
			if (split.Length == 0)
				return;
			ushort port;
			if (split.Length < 2 || ushort.TryParse(split[1], out port) == false)
				port = NetworkClient.DefaultPort;

			this.Connect(split[0], port);
		}

		/// <summary>
		/// Demo builds never connect. An exception from Peer.Connect is shown to the user, and
		/// Connection stays null from the earlier Disconnect.
		/// </summary>
		public void Connect(string host, int port)
		{
			// Prevent connecting in the demo
			if (BuildUtilities.CurrentBuild == BuildType.Demo)
				return;

			// Close our current connection
			this.Disconnect();

			try
			{
				this.Connection = this.Peer.Connect(host, port);
				this.UpdateIcon();
			}
			catch (Exception ex)
			{
				DebugEx.DoNotify("Network Client", ex.Message, NotifyMode.ShowToUsers);
			}
		}

		/// <summary>
		/// Before any peer exists this is a no-op; afterwards it clears Connection and Connected,
		/// so UpdateIcon hides every icon.
		/// </summary>
		public void Disconnect()
		{
			if (this.Peer == null)
				return;

			if (this.Connection != null)
			{
				this.Connection.Disconnect("Disconnecting...");
				this.Connection = null;
				this.Connected = false;
			}

			this.UpdateIcon();
		}

		/// <summary>
		/// Reads Lidgren's live status, unlike the Connected field, which follows status messages.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				if (this.Connection == null)
					return false;

				return this.Connection.Status == NetConnectionStatus.Connected;
			}
		}

		/// <summary>
		/// Repeat requests get the pending object back, so every caller waits on one Event. Only
		/// the type and chunk header are sent, reliable and ordered.
		/// </summary>
		public NetworkRequestedChunk RequestChunk(ChunkAddData data)
		{
			var name = data.SpaceContentName + data.FileNameEnding;

			// If the chunk is already requested then don't re-request it
			if (this.RequestedChunks.ContainsKey(name) == true)
				return this.RequestedChunks[name];

			var requestedChunk = new NetworkRequestedChunk();
			requestedChunk.SpaceContentName = data.SpaceContentName;
			requestedChunk.ChunkNameEnding = data.FileNameEnding;
			requestedChunk.ChunkIndex = data.Context.Index;

			var msg = this.Peer.CreateMessage();
			msg.Write((byte)NetworkMessageType.RequestChunk);
			msg.WriteNetworkChunk(this.StringPool, requestedChunk.SpaceContentName, requestedChunk.ChunkIndex);
			// It's important we use ReliableOrdered for RequestChunk, so we process the events in order
			this.SendSafeMessage(msg, Peer.Connections, NetDeliveryMethod.ReliableOrdered, 0);

			this.RequestedChunks.Add(name, requestedChunk);
			return requestedChunk;
		}

		/// <summary>
		/// Only queued; OnEngineUpdate sends it while connected.
		/// </summary>
		public void CreateRemotePixel(Pixel pixel, Vector2 velocity)
		{
			PixelsToCreate.Add(new NetworkPixelCreateInfo()
			{
				SpaceContentName = pixel.Space.Archetype.Value.ContentName,
				ChunkIndex = pixel.Location.ChunkIndex,
				InnerIndex = pixel.Location.InnerIndex,
				Archetype = pixel.Archetype.Value.ContentName,
				Velocity = velocity
			});
		}

		public void DestroyRemotePixel(Pixel pixel)
		{
			DestroyRemotePixel(pixel.Location.Chunk, pixel.Location.InnerIndex);
		}

		public void DestroyRemotePixel(PixelChunk chunk, int index)
		{
			PixelsToDestroy.Add(new NetworkPixelDestroyInfo()
			{
				SpaceContentName = chunk.Space.Archetype.Value.ContentName,
				ChunkIndex = chunk.Index,
				InnerIndex = index
			});
		}

		/// <summary>
		/// LeaveChunk and UploadChunk share the layout: save flag, chunk header, compressed chunk
		/// text.
		/// </summary>
		public void UploadChunk(string spaceContentName, IntVec2 chunkIndex, string chunkData, bool serverShouldSaveChunk, bool leaving)
		{
			// Tell the server about our chunk so they can synchronize it (to other clients, and to save it maybe)
			var msg = this.Peer.CreateMessage();
			if (leaving)
				msg.Write((byte)NetworkMessageType.LeaveChunk);
			else
				msg.Write((byte)NetworkMessageType.UploadChunk);
			msg.Write(serverShouldSaveChunk);
			msg.WriteNetworkChunk(this.StringPool, spaceContentName, chunkIndex);
			msg.WriteCompressedString(chunkData);
			this.SendSafeMessage(msg, Peer.Connections, NetDeliveryMethod.ReliableOrdered, 0);
		}

		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);

			serializer.Member("AppIdentifier", ref AppIdentifier, "SAND");
		}

		/// <summary>
		/// Nothing is counted or sent when there is no connection, so SentBytes only counts
		/// messages handed to the peer.
		/// </summary>
		public void SendSafeMessage(NetOutgoingMessage msg, List<NetConnection> connections, NetDeliveryMethod method, int sequenceChannel)
		{
			if (connections.Count == 0)
				return;

			this.SentBytes += msg.LengthBytes;
			this.Peer.SendMessage(msg, connections, method, sequenceChannel);
		}

		public void SendSafeMessage(NetOutgoingMessage msg, NetConnection connection, NetDeliveryMethod method, int sequenceChannel)
		{
			if (connection == null)
				return;

			this.SentBytes += msg.LengthBytes;
			this.Peer.SendMessage(msg, connection, method, sequenceChannel);
		}
	}
}
