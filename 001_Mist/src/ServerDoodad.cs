/*
 * Server-side records for networked objects: each ServerDoodad holds its space, position,
 * ownership and the latest message for each synced property, and tracks which clients have been
 * told about it. Destroy unlinks it from the server's guid map, its space, those clients and its
 * owner, and tells those clients to delete it.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Mist
{
    public class ServerSyncedProperty
    {
        public string ComponentName;
        public string PropertyName;
        /// <summary>
        /// The latest SyncProperty message for this property, replayed to each recipient through
        /// that recipient's own string pool.
        /// </summary>
        public RewritableMessage Rewrite;
    }

    public class ServerDoodad
    {
        public NetworkServerThreaded Server;
        public ServerSpace Space;

        public Vector2 WorldPosition;
        public bool HasReceivedPosition;

        public NetworkCreationType Ownership;
        public string ProxyArchetype;
        public int Guid;

        // Contains all the competing values for this property.
        // Clients can write their default values - the server will resent them to all affected clients.
        public Dictionary<string, ServerSyncedProperty> SyncedProperties = new Dictionary<string, ServerSyncedProperty>();

        /// <summary>
        /// LocalOwnerClient is set only for the locally owned kinds and limits who may destroy the
        /// doodad; AuthoritativeClient is the creator, and syncs from other clients are reported.
        /// </summary>
        public Client LocalOwnerClient;
        public Client AuthoritativeClient;

        public HashSet<Client> ClientsThatKnowAboutMe = new HashSet<Client>();

        /// <summary>
        /// Requires Server and Space to be set. Missing entries are reported but do not stop the
        /// teardown, and the delete message goes out in one send to every client in
        /// ClientsThatKnowAboutMe.
        /// </summary>
        public void Destroy()
        {
            if (!Server.DoodadsByGuid.Remove(Guid))
            {
                DebugEx.DoNotify("Network Server", "Warning (ServerDoodad.Destroy): The doodad wasn't in the guid list", NotifyMode.ShowToDevelopers);
            }
            if (!Space.Doodads.Contains(this))
            {
                DebugEx.DoNotify("Network Server", "Warning (ServerDoodad.Destroy): The doodad wasn't contained in the space", NotifyMode.ShowToDevelopers);
            }
            Space.Doodads.Remove(this);

            // Send message that says to delete it
            var message = Server.Server.CreateMessage();
            message.Write((byte)NetworkMessageType.DestroyDoodad);
            message.Write(Guid);
            Server.Server.SendSafeMessage(message, ClientsThatKnowAboutMe, NetDeliveryMethod.ReliableOrdered);

            foreach (var client in ClientsThatKnowAboutMe)
            {
                if (!client.DoodadsThatWeKnowAbout.Contains(this))
                {
                    DebugEx.DoNotify("Network Server", "Warning (ServerDoodad.Destroy): The doodad thought that a client knew about it, but the client didn't list that doodad", NotifyMode.ShowToDevelopers);
                }
                client.DoodadsThatWeKnowAbout.Remove(this);
            }

            if (LocalOwnerClient != null)
            {
                LocalOwnerClient.LocallyOwnedDoodads.Remove(this);
            }
        }

        public bool IsWithinRange(ServerSpace space, Vector2 position, float radius)
        {
            return Space == space && Vector2.Distance(WorldPosition, position) < radius;
        }
    }
}
