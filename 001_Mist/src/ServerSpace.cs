/*
 * A named world area that owns its doodads and a cache of pixel chunks keyed by full chunk name.
 * GetChunk serves from the cache; otherwise it loads from the server-named user directory, then
 * from project assets, and otherwise caches an empty placeholder. ReloadChunk replaces chunk data
 * from serialized text and can also save it to disk. CleanNonSavedChunks empties the cache once
 * nothing in the space is in use.
 */
using Mist;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;

namespace Mist
{
    public class ServerSpace
    {
        public string ContentName;
        public List<ServerDoodad> Doodads = new List<ServerDoodad>();
        public Dictionary<string, ServerPixelChunk> Chunks = new Dictionary<string, ServerPixelChunk>();

        /// <summary>
        /// All or nothing: chunks are cleared only when the space has no doodads and no chunk is
        /// known to a client or marked for saving; otherwise every chunk stays.
        /// </summary>
        public void CleanNonSavedChunks()
        {
            if(Doodads.Count != 0)
            {
                return;
            }

            foreach(var nextChunk in Chunks.Values)
            {
                if(nextChunk.ClientsThatKnowAboutMe.Count != 0 || nextChunk.ShouldServerSaveChunk)
                {
                    return;
                }
            }

            Chunks.Clear();
        }

        public ServerPixelChunk GetChunk(NetworkChunk networkChunk)
        {
            return GetChunk(networkChunk.FullChunkName);
        }

        public ServerPixelChunk GetChunk(string fullChunkName)
        {
            ServerPixelChunk chunk;
            // A null entry is treated as missing.
            if (Chunks.TryGetValue(fullChunkName, out chunk) && chunk != null)
            {
                return chunk;
            }

            #region Load serverchunk if it exists
            // First try to load the chunk off disks
            var loadedChunkPath = Path.Combine(AssetDirectories.UserServerNamedDirectory, fullChunkName);
            // Saved server copies take precedence over project assets. The resolved path must stay
            // inside the base directory, so a name that climbs out with .. is not read. A read or
            // parse failure falls through to the next source.
            if (IsWithinDirectory(AssetDirectories.UserServerNamedDirectory, loadedChunkPath) && File.Exists(loadedChunkPath))
            {
                try
                {
                    string serializedChunk = File.ReadAllText(loadedChunkPath);
                    // ReloadChunk also caches the result under fullChunkName.
                    chunk = ReloadChunk(fullChunkName, serializedChunk, false);
                }
                catch (Exception)
                {
                    // Bad chunk data, ignore it for now.
                }
            }
            #endregion

            #region Load normal chunk if it exists
            var myChunkPath = Path.Combine(AssetDirectories.ProjectAssetsDirectory, fullChunkName);
            if (chunk == null && IsWithinDirectory(AssetDirectories.ProjectAssetsDirectory, myChunkPath) && File.Exists(myChunkPath))
            {
                try
                {
                    string serializedChunk = File.ReadAllText(myChunkPath);
                    chunk = ReloadChunk(fullChunkName, serializedChunk, false);
                }
                catch (Exception)
                {
                    // Bad chunk data, ignore it for now.
                }
            }
            #endregion

            if (chunk != null)
            {
                return chunk;
            }

            // The placeholder, with HasData false, is cached so later calls return the same object
            // and edits can fill it.
            chunk = new ServerPixelChunk();
            chunk.HasData = false;
            Chunks.Add(fullChunkName, chunk);
            return chunk;
        }

        /// <summary>
        /// Compares full paths case-insensitively; a separator is appended to the base so that base
        /// /data/a does not accept /data/ab. An empty base means the current directory, and any
        /// path error returns false.
        /// </summary>
        private static bool IsWithinDirectory(string baseDirectory, string path)
        {
            try
            {
                var fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
                if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()) && !fullBase.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                {
                    fullBase += Path.DirectorySeparatorChar;
                }
                var fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public ServerPixelChunk ReloadChunk(NetworkChunk networkChunk, string data, bool serverShouldSaveChunk)
        {
            return ReloadChunk(networkChunk.FullChunkName, data, serverShouldSaveChunk);
        }

        /// <summary>
        /// Returns null and caches nothing when the data does not deserialize.
        /// </summary>
        public ServerPixelChunk ReloadChunk(string fullChunkName, string data, bool serverShouldSaveChunk)
        {
            ServerPixelChunk newServerChunk = null;

            try
            {
                newServerChunk = NetworkServerThreaded.DeserializeChunk(data);
            }
            catch (Exception)
            {
            }

            if (newServerChunk != null)
            {
                newServerChunk.ShouldServerSaveChunk = serverShouldSaveChunk;

                if (serverShouldSaveChunk)
                {
                    // Save to disk
                    var loadedChunkPath = Path.Combine(AssetDirectories.UserServerNamedDirectory, fullChunkName);

                    if (IsWithinDirectory(AssetDirectories.UserServerNamedDirectory, loadedChunkPath))
                    {
                        try
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(loadedChunkPath));
                            // The text is saved exactly as received, not re-serialized, and write
                            // failures are ignored.
                            SafeFileStream.WriteAllText(loadedChunkPath, data);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                ServerPixelChunk chunk;
                // An existing cached chunk is kept, and only its pixel array and HasData are
                // replaced, so its client set and any references held elsewhere stay valid.
                if (Chunks.TryGetValue(fullChunkName, out chunk) && chunk != null)
                {
                    chunk.HasData = true;
                    chunk.PixelArray2D = newServerChunk.PixelArray2D;
                    return chunk;
                }
                else
                {
                    Chunks.Add(fullChunkName, newServerChunk);
                }
            }

            return newServerChunk;
        }
    }
}
