using Microsoft.Xna.Framework;
using Steamworks;

namespace Mist
{
    /// <summary>
    /// Metadata attached to a level space; LevelSelect lists only levels whose meta is present and
    /// not Hidden, and checks SupportsNetworking before loading while connected.
    /// </summary>
    public class LevelMeta : MetaDataComponent
    {
        [Property]
        public string Name;

        [Property]
        public string DropdownName;

        [Property]
        public bool DropdownHidden;

        [Property]
        public string DialogText;

        [Property]
        public bool Hidden;

        [Property]
        public bool SupportsNetworking;

        /// <summary>
        /// If true, will make it so that if the server saves chunks, the client will not be able to save the same chunk locally.
        /// However, it will also prevent server chunk requests from saving chunks to local hard drive.
        /// Bad for levels like adventure, where each chunk has settings in them and dynamic doodads.
        /// </summary>

        [Property]
        public bool ServerShouldSaveChunks;

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("Name", ref Name, null);
            serializer.Member("DropdownName", ref DropdownName, null);
            serializer.Member("DropdownHidden", ref DropdownHidden, false);
            serializer.Member("DialogText", ref DialogText, null);
            serializer.Member("Hidden", ref Hidden, false);
            serializer.Member("SupportsNetworking", ref SupportsNetworking, false);
            // Defaults to true, unlike the other flags, so saved levels without this key still let
            // the server save chunks.
            serializer.Member("ServerShouldSaveChunks", ref ServerShouldSaveChunks, true);
        }
    }
}
