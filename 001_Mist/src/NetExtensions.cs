/*
 * Adds Lidgren message helpers used by networking code. They cover sending to one or many clients,
 * length-prefixed compressed strings, chunk identifiers, and a type-switched generic read and
 * write. Chunk and resource names go through a NetworkStringPool, and each reader consumes fields
 * in exactly the order its writer emits them, so both sides must be paired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using System.IO.Compression;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
    public static class NetExtensions
    {
        /// <summary>
        /// Quietly does nothing when the client or its connection is null, instead of passing null
        /// to Lidgren.
        /// </summary>
        public static void SendSafeMessage(this NetServer server, NetOutgoingMessage msg, Client client, NetDeliveryMethod method, Int32 sequenceChannel = 0)
        {
            if (client == null || client.Connection == null)
                return;

            server.SendMessage(msg, client.Connection, method, sequenceChannel);
        }

        public static void SendSafeMessage(this NetServer server, NetOutgoingMessage msg, System.Collections.Generic.ICollection<Client> clients, NetDeliveryMethod method, Int32 sequenceChannel = 0)
        {
            // An empty collection sends nothing; otherwise every client's connection receives the
            // same message.
            if (clients.Count == 0)
                return;

            List<NetConnection> connections = new List<NetConnection>();
            foreach (Client client in clients)
                connections.Add(client.Connection);

            server.SendMessage(msg, connections, method, sequenceChannel);
        }

        #region Read Compressed String

        public static String ReadCompressedString(this NetIncomingMessage msg)
        {
            // Reads the byte count the writer put first, then exactly that many bytes, and
            // decompresses them with Unzip.
            int zippedStringLength = (int)msg.ReadVariableUInt32();
            return msg.ReadBytes(zippedStringLength).Unzip();
        }

        public static void WriteCompressedString(this NetOutgoingMessage msg, String str)
        {
            byte[] zip = str.Zip();
            // A variable-length prefix keeps short payloads cheap; the reader depends on this
            // prefix preceding the bytes.
            msg.WriteVariableUInt32((uint)zip.Length);
            msg.Write(zip);
        }
        #endregion

        #region Names

        public static NetworkChunk ReadNetworkChunk(this NetIncomingMessage msg, NetworkStringPool pool)
        {
            // Field order must match WriteNetworkChunk: pooled space name, then X, then Y as
            // variable-length ints.
            string spaceContentName = pool.ReadString(msg);
            int chunkIndexX = msg.ReadVariableInt32();
            int chunkIndexY = msg.ReadVariableInt32();
            IntVec2 chunkIndex = new IntVec2(chunkIndexX, chunkIndexY);

            // The file-name ending is derived locally from the index rather than sent, and the
            // full chunk name is the space name followed by that ending.
            string fileNameEnd = PixelGrid.GetChunkIndexEndFileName(chunkIndex);

            NetworkChunk result = new NetworkChunk
            {
                SpaceContentName = spaceContentName,
                ChunkNameEnding = fileNameEnd,
                FullChunkName = spaceContentName + fileNameEnd,
                ChunkIndex = chunkIndex,
            };

            return result;
        }

        public static void WriteNetworkChunk(this NetOutgoingMessage msg, NetworkStringPool pool, string spaceContentName, IntVec2 chunkIndex)
        {
            pool.WriteString(msg, spaceContentName);
            msg.WriteVariableInt32(chunkIndex.X);
            msg.WriteVariableInt32(chunkIndex.Y);
        }
        #endregion

        #region Generic
        /// <summary>
        /// Serializes a value by its declared type. Floats and vector components are written as
        /// singles in X, Y, Z, W order, ints and IntVec2 components as full 32-bit ints, Color as
        /// four bytes in R, G, B, A order, and enums as one byte. Resource handles are written as
        /// their pooled content name, and any other type throws. ReadGeneric must be called with
        /// the same type to decode it.
        /// </summary>
        public static void WriteGeneric(this NetOutgoingMessage msg, NetworkStringPool pool, Type type, object value)
        {
            if (type == typeof(float)) // Single
            {
                msg.Write((float)value);
            }
            else if (type == typeof(Vector2))
            {
                Vector2 vec = (Vector2)value;
                msg.Write(vec.X);
                msg.Write(vec.Y);
            }
            else if (type == typeof(Vector3))
            {
                Vector3 vec = (Vector3)value;
                msg.Write(vec.X);
                msg.Write(vec.Y);
                msg.Write(vec.Z);
            }
            else if (type == typeof(Vector4))
            {
                Vector4 vec = (Vector4)value;
                msg.Write(vec.X);
                msg.Write(vec.Y);
                msg.Write(vec.Z);
                msg.Write(vec.W);
            }
            else if (type == typeof(int))
            {
                msg.Write((int)value);
            }
            else if (type == typeof(IntVec2))
            {
                IntVec2 vec = (IntVec2)value;
                msg.Write(vec.X);
                msg.Write(vec.Y);
            }
            else if (type == typeof(bool))
            {
                msg.Write((bool)value);
            }
            else if (type == typeof(Color))
            {
                Color color = (Color)value;
                msg.Write(color.R);
                msg.Write(color.G);
                msg.Write(color.B);
                msg.Write(color.A);
            }
            else if (type.IsEnum)
            {
                var intValue = Convert.ToInt64(value);
                // Enum values must fit in a byte. Example: 300 truncates to 44 and -1 becomes 255;
                // neither equals the original, so both throw.
                if ((byte)intValue != intValue)
                    throw new Exception("The enum value was too large (overflow)");

                msg.Write((byte)intValue);
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IHandle<>) && TypeEx.IsA(value.GetType().GenericTypeArguments[0], typeof(Resource)))
            {
                IHandle<Resource> handle = (IHandle<Resource>)value;
                pool.WriteString(msg, handle.Value.ContentName);
            }
            else
            {
                throw new Exception("Unhandled networking type");
            }
        }

        public static object ReadGeneric(this NetIncomingMessage msg, NetworkStringPool pool, Type type)
        {
            if (type == typeof(float)) // Single
            {
                return msg.ReadSingle();
            }
            else if (type == typeof(Vector2))
            {
                // C# evaluates arguments left to right, so the components are read in the same
                // order they were written.
                return new Vector2(msg.ReadSingle(), msg.ReadSingle());
            }
            else if (type == typeof(Vector3))
            {
                return new Vector3(msg.ReadSingle(), msg.ReadSingle(), msg.ReadSingle());
            }
            else if (type == typeof(Vector4))
            {
                return new Vector4(msg.ReadSingle(), msg.ReadSingle(), msg.ReadSingle(), msg.ReadSingle());
            }
            else if (type == typeof(int))
            {
                return msg.ReadInt32();
            }
            else if (type == typeof(IntVec2))
            {
                return new IntVec2(msg.ReadInt32(), msg.ReadInt32());
            }
            else if (type == typeof(bool))
            {
                return msg.ReadBoolean();
            }
            else if (type == typeof(Color))
            {
                return new Color(msg.ReadByte(), msg.ReadByte(), msg.ReadByte(), msg.ReadByte());
            }
            else if (type.IsEnum)
            {
                // Mirrors the one-byte enum encoding; Enum.ToObject rebuilds the value even if no
                // named member matches.
                var enumValue = msg.ReadByte();
                return Enum.ToObject(type, enumValue);
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IHandle<>))
            {
                string str = pool.ReadString(msg);
                var assets = Engine.Instance.Get<Assets>();
                return assets.LoadResource<Resource>(str, null);
            }
            else
            {
                throw new Exception("Unhandled networking type");
            }
        }
        #endregion
    }
}
