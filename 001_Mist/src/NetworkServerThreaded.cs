/*
 * Runs the game server on a background thread whose loop calls Update repeatedly. Each Update
 * drains up to 10000 incoming Lidgren messages, tracks connects and disconnects, and dispatches
 * data messages to OnMessage by their leading type byte. OnMessage creates, destroys and syncs
 * doodads, serves and accepts pixel chunks, and relays pixel edits, rewriting each outgoing
 * message through the receiving client's own string pool. After each drain, UpdateClientsDoodads
 * streams doodads in and out for every client around its player doodad. The guid map, loaded
 * spaces and client list below hold the shared state these steps mutate.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using static System.FormattableString;

namespace Mist
{
    public class NetworkServerThreaded
    {
        public NetServer Server;
        /// <summary>
        /// Every live doodad, keyed by the guid its creating client chose; ServerDoodad.Destroy
        /// removes entries.
        /// </summary>
        public Dictionary<int, ServerDoodad> DoodadsByGuid = new Dictionary<int, ServerDoodad>();
        /// <summary>
        /// Spaces by content name, created on demand by GetSpace and not removed anywhere here.
        /// </summary>
        public Dictionary<string, ServerSpace> LoadedSpaces = new Dictionary<string, ServerSpace>();
        /// <summary>
        /// Connected clients in connect order; added on Connected status, removed on Disconnected.
        /// </summary>
        public List<Client> Clients = new List<Client>();

        /// <summary>
        /// The two radii give hysteresis: a doodad is sent to a client once it is within 400 units
        /// of the client's player, and is withdrawn only beyond 600, so a doodad at 500 is neither
        /// newly sent nor withdrawn.
        /// </summary>
        public float StreamInDistance = 400;
        public float StreamOutDistance = 600;

        /// <summary>
        /// Polled by the worker loop; Terminate sets it false so the loop ends after the current
        /// Update, and the NetServer is then shut down.
        /// </summary>
        public bool Running = true;

        public void Terminate()
        {
            Running = false;
        }

        /// <summary>
        /// Worker thread body: calls Update back to back until Running is false, reporting any
        /// exception that escapes Update instead of letting it end the thread, then shuts the
        /// NetServer down.
        /// </summary>
        static void ThreadStart(object obj)
        {
            var server = (NetworkServerThreaded)obj;
            while (server.Running)
            {
                try
                {
                    server.Update();
                }
                catch (Exception ex)
                {
                    DebugEx.DoNotify("Network Server", ex.Message, NotifyMode.ShowToUsers);
                }
            }

            DebugEx.DoNotify("Network Server", "Server stopping...", NotifyMode.LogOnly);
            server.Server.Shutdown("Server shutting down");
        }

        /// <summary>
        /// Constructs and starts the server, then starts the worker thread with that instance as
        /// its argument; the returned instance is the one to call Terminate on.
        /// </summary>
        public static NetworkServerThreaded CreateRunningThreaded(int port, int maxPlayers)
        {
            NetworkServerThreaded server = new NetworkServerThreaded(port, maxPlayers);

            var thread = new Thread(ThreadStart);
            thread.Start(server);

            return server;
        }

        /// <summary>
        /// Configures and starts the Lidgren server: peers must use the same application identifier
        /// to connect, pings go out every 0.5 s, and a connection drops after 20 s without traffic.
        /// </summary>
        public NetworkServerThreaded(int port, int maxPlayers)
        {
            DebugEx.DoNotify("Network Server", "Server starting...", NotifyMode.LogOnly);

            var config = new NetPeerConfiguration("SAND");
            config.Port = port;
            config.MaximumConnections = maxPlayers;
            config.UseMessageRecycling = true;
            config.PingInterval = 0.5f;
            config.ConnectionTimeout = 20f;
            config.NetSocketOptions = NetSocketOptions.AllowSteam;

            Server = new NetServer(config);
            Server.Start();

            DebugEx.DoNotify("Network Server", "Running!", NotifyMode.LogOnly);
        }

        /// <summary>
        /// Bounds each pass to 10000 messages so UpdateClientsDoodads still runs between passes;
        /// any messages left over wait for the next call.
        /// </summary>
        public void Update()
        {
            int messagesRead = 0;
            NetIncomingMessage msg;
            while (messagesRead < 10000 && (msg = Server.ReadMessage()) != null)
            {
                messagesRead += 1;

                // handle incoming message
                switch (msg.MessageType)
                {
                    case NetIncomingMessageType.ErrorMessage:
                        DebugEx.DoNotify("Network Server", msg.ReadString(), NotifyMode.ShowToUsers);
                        break;
                    case NetIncomingMessageType.WarningMessage:
                        DebugEx.DoNotify("Network Server", msg.ReadString(), NotifyMode.ShowToDevelopers);
                        break;
                    case NetIncomingMessageType.VerboseDebugMessage:
                    case NetIncomingMessageType.DebugMessage:
                        DebugEx.DoNotify("Network Server", msg.ReadString(), NotifyMode.LogOnly);
                        break;
                    case NetIncomingMessageType.StatusChanged:
                        // A StatusChanged message carries the new status as a byte, followed by a
                        // reason string.
                        var status = (NetConnectionStatus)msg.ReadByte();
                        DebugEx.DoNotify("Network Server", "Message (StatusChanged): " + status + " for client " + msg.SenderEndPoint + " - " + msg.ReadString(), NotifyMode.LogOnly);

                        if (status == NetConnectionStatus.Connected)
                        {
                            var client = new Client();
                            // The Client is stored in the connection's Tag, and the Data and
                            // Disconnected branches fetch it from there.
                            msg.SenderConnection.Tag = client;
                            client.Connection = msg.SenderConnection;
                            Clients.Add(client);
                        }
                        else if (status == NetConnectionStatus.Disconnected)
                        {
                            // Tag is null for connections that never reached Connected, so their
                            // disconnects are ignored.
                            var client = msg.SenderConnection.Tag as Client;
                            if (client != null)
                            {
                                Clients.Remove(client);
                                // Delete all doodads that the player created
                                foreach (var doodad in client.LocallyOwnedDoodads.ToList())
                                {
                                    doodad.Destroy();
                                }
                                foreach (var chunk in client.KnownChunks)
                                {
                                    chunk.ClientsThatKnowAboutMe.Remove(client);
                                }
                                // Chunks the departed client knew about may now be unused, so each
                                // space gets a chance to drop its chunks.
                                foreach(var space in LoadedSpaces.Values)
                                {
                                    space.CleanNonSavedChunks();
                                }

                                client.LocallyOwnedDoodads.Clear();
                                client.KnownChunks.Clear();
                            }
                        }
                        break;
                    case NetIncomingMessageType.Data:
                        // Application data starts with one NetworkMessageType byte and OnMessage
                        // parses the rest; an exception there is reported and the message is still
                        // recycled, so one bad message does not end the pass.
                        var type = (NetworkMessageType)msg.ReadByte();
                        var senderClient = (Client)msg.SenderConnection.Tag;
                        try
                        {
                            OnMessage(type, msg, senderClient);
                        }
                        catch (Exception ex)
                        {
                            DebugEx.DoNotify("Network Server", "Exception: " + ex.Message, NotifyMode.ShowToUsers);
                        }
                        
                        break;
                    case NetIncomingMessageType.ConnectionApproval:
                        // Every incoming connection request is approved without inspecting it.
                        msg.SenderConnection.Approve();
                        break;
                    default:
                        DebugEx.DoNotify("Network Server", "Warning: Unhandled net message type: " + msg.MessageType, NotifyMode.ShowToDevelopers);
                        break;
                }

                Server.Recycle(msg);
            }

            // Runs once per pass, after the queued messages are applied, so streaming uses the
            // newest positions.
            UpdateClientsDoodads();
        }

        public ServerSpace GetSpace(NetworkChunk networkChunk)
        {
            return GetSpace(networkChunk.SpaceContentName);
        }

        /// <summary>
        /// Any name yields a space: an unknown name gets a new empty space that is registered and
        /// returned, so one name always maps to one instance.
        /// </summary>
        public ServerSpace GetSpace(string spaceContentName)
        {
            ServerSpace result;
            LoadedSpaces.TryGetValue(spaceContentName, out result);
            if (result == null)
            {
                result = new ServerSpace();
                result.ContentName = spaceContentName;
                LoadedSpaces.Add(spaceContentName, result);
            }

            return result;
        }

        public void OnMessage(NetworkMessageType type, NetIncomingMessage msg, Client senderClient)
        {
            switch (type)
            {
                case NetworkMessageType.CreateDoodad:
                    {
                        // Message layout: a creation-type byte, the space and archetype names read
                        // through the sender's string pool, then a 32-bit guid chosen by the
                        // client.
                        var creationType = (NetworkCreationType)msg.ReadByte();
                        var spaceContentName = senderClient.StringPool.ReadString(msg);
                        var archetypeName = senderClient.StringPool.ReadString(msg);
                        var guid = msg.ReadInt32();

                        var space = GetSpace(spaceContentName);

                        var doodad = new ServerDoodad();
                        doodad.Space = space;
                        doodad.Server = this;
                        doodad.Guid = guid;
                        doodad.Ownership = creationType;
                        doodad.ProxyArchetype = archetypeName;
                        doodad.AuthoritativeClient = senderClient;

                        space.Doodads.Add(doodad);
                        // Add throws if the guid is already in the map, and the exception
                        // propagates to Update's handler.
                        DoodadsByGuid.Add(guid, doodad);

                        // A LocallyOwnedPlayer doodad becomes the client's focal point for
                        // streaming and is also recorded as locally owned; plain LocallyOwned
                        // records only the ownership.
                        if (creationType == NetworkCreationType.LocallyOwnedPlayer)
                        {
                            senderClient.Player = doodad;
                        }
                        if (creationType == NetworkCreationType.LocallyOwned || creationType == NetworkCreationType.LocallyOwnedPlayer)
                        {
                            doodad.LocalOwnerClient = senderClient;
                            senderClient.LocallyOwnedDoodads.Add(doodad);
                        }

                        break;
                    }

                case NetworkMessageType.DestroyDoodad:
                    {
                        var guid = msg.ReadInt32();

                        ServerDoodad doodad = null;
                        if (DoodadsByGuid.TryGetValue(guid, out doodad))
                        {
                            // A locally owned doodad may be destroyed only by its owner; a doodad
                            // with no local owner may be destroyed by any client.
                            if (doodad.LocalOwnerClient != null)
                            {
                                if (doodad.LocalOwnerClient != senderClient)
                                {
                                    DebugEx.DoNotify("Network Server", "Warning (DestroyDoodad): Doodad '" + guid + "' delete requested by client that wasnt its owner", NotifyMode.ShowToDevelopers);
                                    break;
                                }

                                if (doodad.Ownership == NetworkCreationType.LocallyOwnedPlayer)
                                {
                                    // Clearing Player makes GetDoodadsWithinArea return empty sets
                                    // for this client, so on the next pass every doodad it knows
                                    // about is withdrawn.
                                    doodad.LocalOwnerClient.Player = null;
                                }
                            }

                            doodad.Destroy();
                            // Destroy took the doodad out of the space, which may leave the space
                            // empty enough for its chunks to be dropped.
                            doodad.Space.CleanNonSavedChunks();
                        }
                        else
                        {
                            DebugEx.DoNotify("Network Server", "Warning (DestroyDoodad): Doodad '" + guid + "' did not exist", NotifyMode.ShowToDevelopers);
                        }
                        break;
                    }

                case NetworkMessageType.SyncProperty:
                    {
                        // The raw message is wrapped before anything is read so it can be
                        // re-emitted for each recipient; the sender's pool holds it as
                        // CurrentRewritableMessage while this message is parsed, and it is reset
                        // to null afterwards.
                        var reconstitutedMessage = new RewritableMessage(msg);
                        senderClient.StringPool.CurrentRewritableMessage = reconstitutedMessage;

                        var guid = msg.ReadInt32();

                        ServerDoodad doodad = null;
                        if (DoodadsByGuid.TryGetValue(guid, out doodad))
                        {
                            var componentName = senderClient.StringPool.ReadString(msg);
                            var propertyName = senderClient.StringPool.ReadString(msg);

                            // Properties are keyed as component.property, e.g. Transform2D and
                            // WorldPosition give "Transform2D.WorldPosition"; Invariant keeps the
                            // formatting culture-independent.
                            var fullName = Invariant($"{componentName}.{propertyName}");

                            // A sync from a client other than the authoritative one is only
                            // reported; its value is still stored and relayed.
                            if (doodad.AuthoritativeClient != senderClient)
                            {
                                DebugEx.DoNotify("Network Server", "Warning (SyncProperty): Doodad '" + guid + "' property '" + fullName + "' synced by a client that wasn't its owner", NotifyMode.ShowToDevelopers);
                            }

                            ServerSyncedProperty property;
                            if (!doodad.SyncedProperties.TryGetValue(fullName, out property))
                            {
                                property = new ServerSyncedProperty();
                                doodad.SyncedProperties.Add(fullName, property);
                                property.ComponentName = componentName;
                                property.PropertyName = propertyName;
                            }

                            // Only the latest message per property is kept, and it is replayed to
                            // any client that streams the doodad in later.
                            property.Rewrite = reconstitutedMessage;

                            // Send to all clients that know about it.
                            SendSyncedProperty(doodad.ClientsThatKnowAboutMe, NetDeliveryMethod.ReliableOrdered, doodad, property);


                            // The position value is also decoded from the rest of the message
                            // because the streaming distance checks use it; HasReceivedPosition
                            // lets this doodad act as a client's focal point. If decoding fails,
                            // this is reported and the previous position is kept.
                            if (componentName == "Transform2D" && propertyName == "WorldPosition")
                            {
                                try
                                {
                                    doodad.WorldPosition = (Vector2)msg.ReadGeneric(senderClient.StringPool, typeof(Vector2));
                                    doodad.HasReceivedPosition = true;
                                }
                                catch (Exception ex)
                                {
                                    DebugEx.DoNotify("Network Server", "Warning (SyncProperty): Doodad '" + guid + "' could not update its WorldPosition - " + ex.Message, NotifyMode.ShowToDevelopers);
                                }
                            }
                        }
                        else
                        {
                            DebugEx.DoNotify("Network Server", "Warning (SyncProperty): Doodad '" + guid + "' did not exist", NotifyMode.ShowToDevelopers);
                        }
                        // Reset on both the found and the missing-guid paths.
                        senderClient.StringPool.CurrentRewritableMessage = null;
                        break;
                    }

                case NetworkMessageType.RequestChunk:
                    {
                        // The reply is a ReplyChunk byte, the HasData flag, the chunk name and,
                        // only when there is data, the compressed serialized chunk; GetChunk
                        // returns an empty placeholder with HasData false when nothing is cached
                        // or on disk.
                        var networkChunk = msg.ReadNetworkChunk(senderClient.StringPool);
                        var space = GetSpace(networkChunk);
                        var chunk = space.GetChunk(networkChunk);

                        var result = Server.CreateMessage();
                        result.Write((byte)NetworkMessageType.ReplyChunk);
                        result.Write(chunk.HasData);
                        result.Write(networkChunk.FullChunkName);

                        if (chunk.HasData)
                        {
                            var serial = SerialStream.SerializeString<ServerPixelChunk>(chunk, SerialFlags.None, null);

                            // Renames the first "ServerPixelChunk" in the serialized text to
                            // "PixelChunk"; DeserializeChunk applies the reverse mapping to text
                            // that comes from clients.
                            var serialServerToClient = FindServerPixelChunk.Replace(serial, "PixelChunk", 1);

                            result.WriteCompressedString(serialServerToClient);
                        }

                        // Send to client only
                        Server.SendSafeMessage(result, senderClient.ToEnumerable(), NetDeliveryMethod.ReliableOrdered);

                        // The link is recorded on both sides so pixel edits are relayed to this
                        // client and CleanNonSavedChunks keeps the chunk.
                        senderClient.KnownChunks.Add(chunk);
                        chunk.ClientsThatKnowAboutMe.Add(senderClient);
                        break;
                    }

                case NetworkMessageType.UploadChunk:
                case NetworkMessageType.LeaveChunk:
                    {
                        // Both messages carry a save flag, the chunk id and compressed chunk text;
                        // the text replaces the server's copy and, when the flag is set,
                        // ReloadChunk writes it to disk.
                        var shouldServerSave = msg.ReadBoolean();
                        var networkChunk = msg.ReadNetworkChunk(senderClient.StringPool);
                        var space = GetSpace(networkChunk);

                        var serial = msg.ReadCompressedString();
                        var chunk = space.ReloadChunk(networkChunk, serial, shouldServerSave);

                        // Leaving also drops the client's interest on both sides and lets the
                        // space discard chunks nobody needs.
                        if(type == NetworkMessageType.LeaveChunk)
                        {
                            senderClient.KnownChunks.Remove(chunk);
                            chunk.ClientsThatKnowAboutMe.Remove(senderClient);
                            space.CleanNonSavedChunks();
                        }
                        break;
                    }

                case NetworkMessageType.CreatePixelsInChunk:
                case NetworkMessageType.DestroyPixelsInChunk:
                    {
                        var reconstitutedMessage = new RewritableMessage(msg);
                        senderClient.StringPool.CurrentRewritableMessage = reconstitutedMessage;

                        var networkChunk = msg.ReadNetworkChunk(senderClient.StringPool);
                        var space = GetSpace(networkChunk);
                        var chunk = space.GetChunk(networkChunk);

                        // Edits to a chunk that no client tracks and that is not marked for saving
                        // are discarded without being applied or relayed.
                        if (chunk.ClientsThatKnowAboutMe.Count == 0 && !chunk.ShouldServerSaveChunk)
                        {
                            senderClient.StringPool.CurrentRewritableMessage = null;
                            return;
                        }

                        // Any edit marks the chunk as having data, so later RequestChunk replies
                        // include its pixels.
                        chunk.HasData = true;

                        // The payload is a run of records read until the bit position reaches the
                        // end. A create record is a variable-length count, a color name and that
                        // many index/x/y entries; a destroy record is a single index.
                        while (msg.Position != msg.LengthBits)
                        {
                            if (type == NetworkMessageType.CreatePixelsInChunk)
                            {
                                var colorCount = msg.ReadVariableInt32();
                                // A non-positive count stops parsing; pixels already applied stay,
                                // and the message is still relayed.
                                if (colorCount <= 0)
                                {
                                    DebugEx.DoNotify("Network Server", "Warning: Bad count for number of pixels to create", NotifyMode.ShowToDevelopers);
                                    break;
                                }
                                var colorName = senderClient.StringPool.ReadString(msg);
                                for (int i = 0; i < colorCount; i += 1)
                                {
                                    // The index is a flat cell number, x + y * 128, read in
                                    // BitsPerIndex bits.
                                    var index = (int)msg.ReadUInt32(PixelChunk.BitsPerIndex);
                                    var x = msg.ReadSByte();
                                    var y = msg.ReadSByte();
                                    chunk.PixelArray2D[index] = colorName;
                                }
                            }
                            else
                            {
                                var index = (int)msg.ReadUInt32(PixelChunk.BitsPerIndex);
                                // A cleared cell holds null, which serialization treats as empty.
                                chunk.PixelArray2D[index] = null;
                            }
                        }

                        senderClient.StringPool.CurrentRewritableMessage = null;

                        // Create a new message for all clients currently insisde this chunk
                        var resendMsg = Server.CreateMessage();
                        reconstitutedMessage.Write(resendMsg, senderClient.StringPool);

                        // Send to all clients... except the client that sent it.
                        foreach (var tClient in chunk.ClientsThatKnowAboutMe)
                        {
                            // Each recipient gets its own message, rewritten through that client's
                            // string pool; the sender is skipped.
                            if (tClient != senderClient)
                            {
                                var message = Server.CreateMessage();
                                reconstitutedMessage.Write(message, tClient.StringPool);
                                Server.SendSafeMessage(message, tClient, NetDeliveryMethod.ReliableOrdered);
                            }
                        }
                        break;
                    }
                case NetworkMessageType.StringPool:
                    {
                        // Feeds the rest of this message into the sender's string pool.
                        senderClient.StringPool.ReadWithoutHeader(msg);
                        break;
                    }
                default:
                    {
                        DebugEx.DoNotify("Network Server", "Warning: Unhandled custom message type: " + msg.MessageType + " - " + type, NotifyMode.ShowToDevelopers);
                        break;
                    }
            }
        }

        /// <summary>
        /// DeserializeChunk uses this to rename the client-side type name to the server one,
        /// replacing only the first match.
        /// </summary>
        static Regex FindPixelChunk = new Regex("PixelChunk", RegexOptions.Compiled);
        static Regex FindServerPixelChunk = new Regex("ServerPixelChunk", RegexOptions.Compiled);

        /// <summary>
        /// Registers ServerPixelChunk with Factory under its own name on every call, then
        /// deserializes after swapping the first "PixelChunk" for "ServerPixelChunk", so text
        /// naming PixelChunk is read back as a ServerPixelChunk. It throws on bad data, and
        /// ReloadChunk catches that.
        /// </summary>
        public static ServerPixelChunk DeserializeChunk(string data)
        {
            // Perform dark magic
            Factory.AddObjectType(typeof(ServerPixelChunk), "ServerPixelChunk", (obj) => { return obj as ISerialized; });
            return SerialStream.DeserializeString<ServerPixelChunk>(FindPixelChunk.Replace(data, "ServerPixelChunk", 1), null, null);
        }

        /// <summary>
        /// Builds a separate message for each client because the rewrite encodes strings through
        /// each recipient's pool; an empty collection sends nothing.
        /// </summary>
        public void SendSyncedProperty(ICollection<Client> clients, NetDeliveryMethod deliveryMethod, ServerDoodad doodad, ServerSyncedProperty property)
        {
            if (clients.Count == 0) return;

            foreach (var client in clients)
            {
                var message = Server.CreateMessage();
                property.Rewrite.Write(message, client.StringPool);
                Server.SendSafeMessage(message, client, deliveryMethod);
            }
        }

        /// <summary>
        /// For each client, compares what it already knows with the doodads near its player.
        /// Unknown doodads within StreamInDistance get a CreateDoodad message plus every stored
        /// synced property; known doodads beyond StreamOutDistance get DestroyDoodad. Both sides of
        /// the client/doodad link are updated together.
        /// </summary>
        public void UpdateClientsDoodads()
        {
            foreach (var client in Clients)
            {
                // A client with no player, or whose player has no position yet, gets empty sets,
                // so nothing is created and everything it knows about is withdrawn.
                var focalDoodad = client.Player;

                // Find newly loaded doodads
                var newlyNear = GetDoodadsWithinArea(focalDoodad, StreamInDistance);
                
                foreach (var doodadToCreate in MergedSets<ServerDoodad>.GetValuesAdded(client.DoodadsThatWeKnowAbout, newlyNear))
                {
                    client.DoodadsThatWeKnowAbout.Add(doodadToCreate);
                    doodadToCreate.ClientsThatKnowAboutMe.Add(client);

                    var message = Server.CreateMessage();
                    // Unlike the client-to-server form, the CreateDoodad sent to clients has no
                    // creation-type byte: only the space name, archetype name and guid.
                    message.Write((byte)NetworkMessageType.CreateDoodad);
                    client.StringPool.WriteString(message, doodadToCreate.Space.ContentName);
                    client.StringPool.WriteString(message, doodadToCreate.ProxyArchetype);
                    message.Write(doodadToCreate.Guid);
                    Server.SendSafeMessage(message, client.ToEnumerable(), NetDeliveryMethod.ReliableOrdered);

                    // The stored properties follow the create message on the same reliable ordered
                    // channel, so they arrive after it.
                    foreach(var syncedProp in doodadToCreate.SyncedProperties.Values)
                    {
                        SendSyncedProperty(client.ToEnumerable(), NetDeliveryMethod.ReliableOrdered, doodadToCreate, syncedProp);
                    }
                }

                // Find newly unloaded doodads
                var newlyFar = GetDoodadsWithinArea(focalDoodad, StreamOutDistance);

                foreach (var doodadToDestroy in MergedSets<ServerDoodad>.GetValuesRemoved(client.DoodadsThatWeKnowAbout, newlyFar))
                {
                    // Both removals are checked because the two sets are meant to mirror each
                    // other; a mismatch is only reported.
                    if (!client.DoodadsThatWeKnowAbout.Remove(doodadToDestroy))
                    {
                        DebugEx.DoNotify("Network Server", "Warning (UpdateDoodadClients): The client didn't know about the doodad it was removing, yet the doodad thought the client knew about itself", NotifyMode.ShowToDevelopers);
                    }
                    if (!doodadToDestroy.ClientsThatKnowAboutMe.Remove(client))
                    {
                        DebugEx.DoNotify("Network Server", "Warning (UpdateDoodadClients): The doodad didn't know about the client it was removing, yet the doodad thought the client knew about itself", NotifyMode.ShowToDevelopers);
                    }

                    var message = Server.CreateMessage();
                    message.Write((byte)NetworkMessageType.DestroyDoodad);
                    message.Write(doodadToDestroy.Guid);
                    Server.SendSafeMessage(message, client.ToEnumerable(), NetDeliveryMethod.ReliableOrdered);
                }
            }
        }

        /// <summary>
        /// Collects doodads in the player's space that are closer than radius, skipping any doodad
        /// locally owned by the player's own client, which includes the player doodad itself.
        /// </summary>
        HashSet<ServerDoodad> GetDoodadsWithinArea(ServerDoodad player, float radius)
        {
            HashSet<ServerDoodad> closeDoodads = new HashSet<ServerDoodad>();
            
            if (player == null || !player.HasReceivedPosition)
            {
                return closeDoodads;
            }

            var space = player.Space;
            var pos = player.WorldPosition;

            foreach (var doodad in space.Doodads)
            {
                if ((doodad.Ownership != NetworkCreationType.LocallyOwned && doodad.Ownership != NetworkCreationType.LocallyOwnedPlayer) ||
                    doodad.LocalOwnerClient != player.LocalOwnerClient)
                {
                    if (doodad.IsWithinRange(space, pos, radius))
                    {
                        closeDoodads.Add(doodad);
                    }
                }
            }

            return closeDoodads;
        }

        /// <summary>
        /// Returns the clients whose player is in the given space within radius, excluding except;
        /// every client's Player must be set, because Client.IsWithinRange reads it.
        /// </summary>
        HashSet<Client> GetClientsWithinArea(ServerSpace space, Vector2 position, float radius, Client except = null)
        {
            HashSet<Client> clients = new HashSet<Client>();

            foreach (var client in this.Clients)
            {
                if (client != except && client.IsWithinRange(space, position, radius))
                {
                    clients.Add(client);
                }
            }

            return clients;
        }
    }
}
