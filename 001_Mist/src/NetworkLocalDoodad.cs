/*
 * Mirrors a locally owned doodad to a networked server through the client on the activity. It also
 * defines a buffer copy that can re-emit an incoming message with chosen strings swapped out. When
 * connected, Initialize registers the component with the client, takes a new Guid and sends a type
 * 0 creation message. It then picks members to sync from the components it finds and hooks the
 * space update. Each update sends type 2 messages for changed members, and Destroy sends a type 1
 * removal, but only if the creation message went out.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using System.Reflection;

namespace Mist
{
    /// <summary>
    /// Holds its own copy of a received message, together with the string parts to replace when it
    /// is written out again.
    /// </summary>
    public class RewritableMessage
    {
        public NetBuffer Message;
        public List<RewritableString> Parts = new List<RewritableString>();
        public int LastPosition;

        /// <summary>
        /// Copies the bytes of the incoming message into a new NetBuffer, so reading Message here
        /// does not move the read position of msg.
        /// </summary>
        public RewritableMessage(NetIncomingMessage msg)
        {
            NetBuffer buff = new NetBuffer();
            buff.Write(msg);
            this.Message = buff;
        }

        /// <summary>
        /// Copies Message into toSend bit by bit. For each part it copies the bits before it, skips
        /// a variable-length uint32 in the source and writes the part's string through the pool in
        /// its place; the remaining bits follow at the end. Parts must be listed in the order they
        /// occur, because each BeforeDataLengthBits is counted from the current read position,
        /// which is just past the previous part.
        /// </summary>
        public void Write(NetOutgoingMessage toSend, NetworkStringPool pool)
        {
            // Reading restarts from the first bit, so Write can be called more than once on the
            // same message.
            Message.Position = 0;

            // One byte of slack, because copying n bits writes n / 8 + 1 bytes; for a whole-byte
            // count such as the full length, that is one byte more than Message holds.
            byte[] tempBuffer = new byte[Message.LengthBytes + 1];

            foreach (var part in Parts)
            {
                int index = part.BeforeDataLengthBits;

                Message.ReadBits(tempBuffer, 0, index);
                Message.ReadVariableUInt32();

                int lengthBefore = toSend.LengthBits;
                // Writes whole bytes, then the next line cuts LengthBits back so only the real
                // bits count. Example: index 13 writes 2 bytes (16 bits), the length is then set
                // to lengthBefore + 13, and the next write overwrites the 3 padding bits.
                toSend.Write(tempBuffer, 0, index / 8 + 1);
                toSend.LengthBits = lengthBefore + index;
                pool.WriteString(toSend, part.String);
            }

            // Whatever follows the last part, or the whole message when Parts is empty.
            int bits = (int)(Message.LengthBits - Message.Position);

            Message.ReadBits(tempBuffer, 0, bits);
            int lengthBefore2 = toSend.LengthBits;
            toSend.Write(tempBuffer, 0, bits / 8 + 1);
            toSend.LengthBits = lengthBefore2 + bits;
        }
    }

    /// <summary>
    /// Component that announces its doodad to the server and streams member values of its sibling
    /// components.
    /// </summary>
    public class NetworkLocalDoodad : DoodadComponent
    {
        public NetworkClient Client;
        [Property]
        public IHandle<CloneableResource<Doodad>> RemoteProxy;
        [Property]
        public bool IsPlayer;
        /// <summary>
        /// Comes from Client.GenerateGuid and identifies this doodad in every create, update and
        /// destroy message.
        /// </summary>
        public int Guid;
        /// <summary>
        /// Set only after the creation message is sent; Destroy checks it to skip list removal and
        /// the removal message when Initialize returned early.
        /// </summary>
        bool SentToServer = false;

        public List<SyncedProperty> SyncedProperties = new List<SyncedProperty>();

        public override void Initialize()
        {
            base.Initialize();

            Client = Activity.Get<NetworkClient>();
            
            // Without a connected client, nothing is registered or sent and no update handler is
            // hooked, so the component does nothing.
            if (Client == null || !Client.Connected)
            {
                return;
            }

            Client.LocalDooads.Add(this);

            Guid = Client.GenerateGuid();

            var peer = Client.Peer;
            
            NetOutgoingMessage outgoingMessage = peer.CreateMessage();

            // Creation message layout: type byte 0, player flag byte 1 or 0, the space archetype
            // name and the proxy name through the string pool, then the Guid.
            outgoingMessage.Write((byte)0);
            if (IsPlayer)
            {
                outgoingMessage.Write((byte)1);
            }
            else
            {
                outgoingMessage.Write((byte)0);
            }

            Client.StringPool.WriteString(outgoingMessage, Space.Archetype.Value.ContentName);
            Client.StringPool.WriteString(outgoingMessage, RemoteProxy.Value.ContentName);
            outgoingMessage.Write(Guid);

            Client.SendSafeMessage(outgoingMessage, peer.Connections, NetDeliveryMethod.ReliableOrdered, 0);

            this.SentToServer = true;

            // Only components present at this moment are synced. Each name must be a public
            // instance field or property of the given type, or AddSyncedProperty drops it.
            if (Get<Transform2D>() != null)
            {
                AddSyncedProperty(typeof(Transform2D), "WorldPosition");
                AddSyncedProperty(typeof(Transform2D), "WorldRotationRadians");
            }

            if (Get<GraphicsArea>() != null)
            {
                AddSyncedProperty(typeof(GraphicsArea), "Dimensions");
            }

            if (Get<Sprite>() != null)
            {
                AddSyncedProperty(typeof(Sprite), "Options");
                AddSyncedProperty(typeof(Sprite), "AnimationSpeedModifier");
                AddSyncedProperty(typeof(Sprite), "AnimateFrames");
                AddSyncedProperty(typeof(Sprite), "Visible");
                AddSyncedProperty(typeof(Sprite), "Color");
                AddSyncedProperty(typeof(Sprite), "Source");
            }

            this.ConnectTo<SpaceUpdateEvent>(Space, Space.Events.Update, OnSpaceUpdate);
        }

        public void AddSyncedProperty(Type componentType, string propertyName)
        {
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
            SyncedProperty syncedProperty = new SyncedProperty
            {
                Property = componentType.GetProperty(propertyName, flags),
                Field = componentType.GetField(propertyName, flags),
                Name = propertyName,
            };

            // A name that matches neither a property nor a field is reported to developers and
            // skipped rather than thrown.
            if (syncedProperty.Field == null && syncedProperty.Property == null)
            {
                DebugEx.DoNotify("Network Client", $"The property '{propertyName}' is not valid", NotifyMode.ShowToDevelopers);
                return;
            }

            SyncedProperties.Add(syncedProperty);
        }

        /// <summary>
        /// Sends a type 2 message for every member whose value differs from the last one sent. The
        /// first pass sends every non-null value, since LastValue starts unset.
        /// </summary>
        void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            foreach (var prop in SyncedProperties)
            {
                Type type;
                Type propType;
                if (prop.Field != null)
                {
                    // The declaring type, not the type passed to AddSyncedProperty, decides which
                    // component is fetched and which type name is sent; for an inherited member,
                    // both are the base class.
                    type = prop.Field.DeclaringType;
                    propType = prop.Field.FieldType;
                }
                else
                {
                    type = prop.Property.DeclaringType;
                    propType = prop.Property.PropertyType;
                }

                // If that component is gone, the member is skipped this frame and its LastValue is
                // kept.
                Component component = Owner.Get(type);
                if (component == null)
                {
                    continue;
                }

                object currentValue = null;

                if (prop.Property != null)
                {
                    currentValue = prop.Property.GetValue(component);
                }
                else
                {
                    currentValue = prop.Field.GetValue(component);
                }


                // Uses value equality on the boxed value. A null current value is not sent.
                if (currentValue != null && !currentValue.Equals(prop.LastValue))
                {
                    NetOutgoingMessage outgoingMessage = Client.Peer.CreateMessage();

                    outgoingMessage.Write((byte)2);
                    outgoingMessage.Write(Guid);
                    Client.StringPool.WriteString(outgoingMessage, type.Name);
                    Client.StringPool.WriteString(outgoingMessage, prop.Name);

                    // Serialized using the member's declared type, not the runtime type of the
                    // value.
                    outgoingMessage.WriteGeneric(Client.StringPool, propType, currentValue);

                    Client.SendSafeMessage(outgoingMessage, Client.Peer.Connections, NetDeliveryMethod.ReliableOrdered, 0);

                    prop.LastValue = currentValue;
                }
            }
        }

        public override void Destroy()
        {
            base.Destroy();

            if (!SentToServer)
            {
                return;
            }

            Client.LocalDooads.Remove(this);

            var peer = Client.Peer;

            NetOutgoingMessage outgoingMessage = peer.CreateMessage();

            // Removal message layout: type byte 1 followed by the Guid.
            outgoingMessage.Write((byte)1);
            outgoingMessage.Write(Guid);

            Client.SendSafeMessage(outgoingMessage, peer.Connections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            // The proxy falls back to PixelAssets.DefaultNetworkProxy, and IsPlayer to false.
            serializer.Member("RemoteProxy", ref RemoteProxy, PixelAssets.DefaultNetworkProxy);
            serializer.Member("IsPlayer", ref IsPlayer, false);
        }
    }
}
