/*
 * Holds the server's state for one connection: the Lidgren connection, its player doodad, which
 * chunks and doodads it has been told about or owns, and its own string pool.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Mist
{
    public class Client
    {
        public NetConnection Connection;
        public ServerDoodad Player;

        /// <summary>
        /// True only when the player doodad is in the same space and strictly closer than radius;
        /// Player must be set before calling.
        /// </summary>
        public bool IsWithinRange(ServerSpace space, Vector2 position, float radius)
        {
            return Player.Space == space && Vector2.Distance(Player.WorldPosition, position) < radius;
        }

        public HashSet<ServerPixelChunk> KnownChunks = new HashSet<ServerPixelChunk>();
        public HashSet<ServerDoodad> LocallyOwnedDoodads = new HashSet<ServerDoodad>();
        public HashSet<ServerDoodad> DoodadsThatWeKnowAbout = new HashSet<ServerDoodad>();

        public NetworkStringPool StringPool = new NetworkStringPool();
    }
}
