/*
 * Shifts a chosen set of pixel-grid chunks, and the doodads standing on them, one chunk in a
 * chosen direction. Mouse movement tracks the chunk under the cursor in ChunkIndex. Each engine
 * update refills an overlay dictionary that the grid renderer draws only between Activate and
 * Deactivate. A left release checks that no background chunk loading or unloading is queued, then
 * unloads every chunk, moves doodad transforms and renames chunk files in an order that avoids
 * name collisions. IsChunkAffected, driven by the Chunks property and ChunkIndex, is the one
 * selection rule shared by the overlay, the doodad move and the file renames.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

namespace Mist
{
    public class ChunkMoveTool : Tool
    {
        [Property]
        public ChunksAffected Chunks;
        [Property]
        public ShiftDirection Direction;

        /// <summary>
        /// Chunk under the cursor, in chunk coordinates; stays Invalid until the first mouse move,
        /// and every IsChunkAffected comparison is measured against it.
        /// </summary>
        IntVec2 ChunkIndex = IntVec2.Invalid;
        /// <summary>
        /// Pixel-position to color overlay; this same instance is registered and unregistered with
        /// the renderer, so it is cleared and refilled each update rather than reassigned.
        /// </summary>
        Dictionary<IntVec2, Color> CustomDrawer = new Dictionary<IntVec2, Color>();

        public ChunkMoveTool(ToolInfo info) : base(info)
        {
            // The subscription is made in the constructor, so the overlay is rebuilt on every
            // update even while the tool is inactive; it only shows while registered.
            ConnectTo<EngineUpdateEvent>(Editor.Engine.EventManager, Engine.Events.Update, OnEngineUpdate);
        }

        public override void Activate()
        {
            base.Activate();
            var grid = Editor.EditingSpace.Get<PixelGridRenderer>();
            // Hands the renderer the overlay dictionary itself; the entries it draws are whatever
            // OnEngineUpdate last put there.
            grid.RegisterCustomPixelOverlay(CustomDrawer);
        }

        public override void Deactivate()
        {
            base.Deactivate();
            var grid = Editor.EditingSpace.Get<PixelGridRenderer>();
            grid.UnregisterCustomPixelOverlay(CustomDrawer);
        }

        public override void OnMouseMove(EditorMouseEvent e)
        {
            base.OnMouseMove(e);

            Vector2 pos = e.ZeroPlaneMousePosition;
            PixelGrid grid = Editor.EditingSpace.Get<PixelGrid>();
            // Recomputed on every move so the highlighted chunks follow the cursor.
            ChunkIndex = grid.RealToChunkWorldPosition(pos);
        }

        public override void OnMouseUp(EditorMouseEvent e)
        {
            // Runs the move handler first so ChunkIndex matches the release position even when no
            // move event came before the release.
            OnMouseMove(e);
            base.OnMouseUp(e);
            if (e.Button != MouseButton.Left)
                return;

            PixelGrid grid = Editor.EditingSpace.Get<PixelGrid>();

            // Gives up while any chunk is queued to load or unload, before any undo history is
            // cleared or any chunk is unloaded.
            if (grid.QueuedToLoadChunkIndices.Count != 0 || grid.QueuedToUnloadChunkIndices.Count != 0)
            {
                DebugEx.DoNotify("ChunkMoveTool", "Cannot move chunks whilst chunks are being loaded or unloaded on other threads (please wait a few seconds and try again)", NotifyMode.ShowToUsers);
                return;
            }

            // After this, no edit made before the move can be undone.
            Editor.Undos.Clear();
            // Wait blocks until the unload task finishes, so chunk data sits in files before the
            // files are enumerated and renamed below.
            grid.UnloadAllChunks().Wait();

            // Begin operation
            Assets assets = grid.Engine.Get<Assets>();
            // The content library of the grid space's archetype, passed to every rename.
            ContentLibrary library = grid.Space.Archetype.Value.Identifier.Library;

            foreach (Doodad doodad in Editor.EditingSpace.Doodads)
            {
                Transform2D trans = doodad.Get<Transform2D>();
                if (trans == null)
                    continue;

                // A doodad counts as affected by the chunk containing its world position, the same
                // rule used for chunk files.
                IntVec2 position = grid.RealToChunkWorldPosition(trans.WorldPosition);
                if (IsChunkAffected(position))
                {
                    // One chunk in world units: chunk size in pixels times world units per pixel;
                    // for example, a size of 64 and a scale of 0.5 gives 32.
                    float MovementAmount = PixelChunk.Size * grid.Scale;
                    switch (Direction)
                    {
                        case ShiftDirection.Right:
                            trans.WorldPosition += new Vector2(MovementAmount, 0);
                            break;
                        case ShiftDirection.Left:
                            trans.WorldPosition -= new Vector2(MovementAmount, 0);
                            break;
                        case ShiftDirection.Up:
                            trans.WorldPosition += new Vector2(0, MovementAmount);
                            break;
                        case ShiftDirection.Down:
                            trans.WorldPosition -= new Vector2(0, MovementAmount);
                            break;
                    }
                }
            }

            // Order chunks such that there is no intersection between their new file names and old file names
            var chunkFiles = grid.EnumerateChunkFiles().ToArray();
            // Only files of affected chunks are renamed; unaffected files keep their names.
            var chunks = new List<PixelGrid.ChunkFile>();
            foreach (PixelGrid.ChunkFile chunkFile in chunkFiles)
                if (IsChunkAffected(chunkFile.Index))
                    chunks.Add(chunkFile);

            // Sorts so the chunk farthest along the move is renamed first; moving Right with
            // affected X values 0, 1 and 2 renames 2 to 3, then 1 to 2 into the freed name, then 0
            // to 1, so no rename targets a file that still exists. Ties on the compared axis move
            // to distinct targets, so their order does not matter.
            chunks.Sort((PixelGrid.ChunkFile a, PixelGrid.ChunkFile b) => {
                switch (Direction)
                {
                    case ShiftDirection.Right:
                        return -a.Index.X.CompareTo(b.Index.X);
                    case ShiftDirection.Left:
                        return a.Index.X.CompareTo(b.Index.X);
                    case ShiftDirection.Up:
                        return -a.Index.Y.CompareTo(b.Index.Y);
                    case ShiftDirection.Down:
                        return a.Index.Y.CompareTo(b.Index.Y);
                }
                // An unknown direction leaves the order as is; the rename loop below then keeps
                // the index unchanged for it.
                return 0;
            });

            foreach (PixelGrid.ChunkFile chunkFile in chunks)
            {
                try
                {
                    IntVec2 index = chunkFile.Index;
                    switch (Direction)
                    {
                        case ShiftDirection.Right:
                            ++index.X;
                            break;
                        case ShiftDirection.Left:
                            --index.X;
                            break;
                        case ShiftDirection.Up:
                            ++index.Y;
                            break;
                        case ShiftDirection.Down:
                            --index.Y;
                            break;
                    }
                    // Target file name for the index shifted by one chunk.
                    string newFileName = grid.GetChunkIndexFileName(index);
                    // A failed rename is reported and the remaining chunks still move.
                    if (!assets.RenameStreamed(library, chunkFile.FileName, newFileName, grid.Space, grid.Activity.RunMode))
                        DebugEx.DoNotify("ChunkMoveTool", "Failed to move chunk file " + chunkFile.FileName, NotifyMode.ShowToUsers);
                }
                catch (Exception ex)
                {
                    // Thrown exceptions, including any from building the new file name, become the
                    // same notice with the exception message, and the loop carries on.
                    DebugEx.DoNotify("ChunkMoveTool", "Failed to move chunk file " + chunkFile.FileName + ": " + ex.Message, NotifyMode.ShowToUsers);
                }
            }
        }

        /// <summary>
        /// Tests a chunk index against the mode chosen in Chunks; the range modes are inclusive, so
        /// AllChunksRight with the cursor at X = 3 affects X = 3, 4 and so on, and VerticalChunks
        /// takes the cursor's whole column.
        /// </summary>
        public bool IsChunkAffected(IntVec2 chunkIndex)
        {
            switch (Chunks)
            {
                case ChunksAffected.AllChunksRight:
                    return chunkIndex.X >= ChunkIndex.X;
                case ChunksAffected.AllChunksLeft:
                    return chunkIndex.X <= ChunkIndex.X;
                case ChunksAffected.AllChunksAbove:
                    return chunkIndex.Y >= ChunkIndex.Y;
                case ChunksAffected.AllChunksBelow:
                    return chunkIndex.Y <= ChunkIndex.Y;
                case ChunksAffected.AllChunks:
                    return true;
                case ChunksAffected.VerticalChunks:
                    return chunkIndex.X == ChunkIndex.X;
                case ChunksAffected.HorizontalChunks:
                    return chunkIndex.Y == ChunkIndex.Y;
                case ChunksAffected.SingleChunk:
                    return chunkIndex == ChunkIndex;
            }
            // A mode not listed above affects no chunk.
            return false;
        }

        public void OnEngineUpdate(EngineUpdateEvent e)
        {
            // Emptied on every update so the overlay always reflects the current ChunkIndex, mode
            // and direction.
            CustomDrawer.Clear();

            PixelGrid grid = Editor.EditingSpace.Get<PixelGrid>();
            if (grid == null)
                return;
            // Only chunks in memory get highlighted; the move on release still applies to affected
            // chunks that are only on disk.
            foreach (PixelChunk chunk in grid.InMemoryChunks.Values)
            {
                if (IsChunkAffected(chunk.Index))
                {
                    // First pixel of the chunk; chunk (2, -1) with a size of 64 starts at pixel
                    // (128, -64).
                    IntVec2 pixelIndex = chunk.Index * PixelChunk.Size;

                    // Stride of the stripe pattern: horizontal moves mark full columns on every
                    // fourth row and vertical moves mark every fourth column, so the stripes run
                    // along the move.
                    int w = 1;
                    int h = 1;
                    if (Direction == ShiftDirection.Left || Direction == ShiftDirection.Right)
                        h = 4;
                    else
                        w = 4;

                    for (int y = 0; y < PixelChunk.Size; y += h)
                    {
                        for (int x = 0; x < PixelChunk.Size; x += w)
                        {
                            // Alpha rises across the chunk toward the move direction, from 0 at
                            // the trailing edge to just under 1 at the leading edge; moving Right
                            // with a size of 64, x = 48 gives 0.75.
                            float alpha = 0;
                            switch (Direction)
                            {
                                case ShiftDirection.Right:
                                    alpha = (float)x / PixelChunk.Size;
                                    break;
                                case ShiftDirection.Left:
                                    alpha = 1 - (float)x / PixelChunk.Size;
                                    break;
                                case ShiftDirection.Up:
                                    alpha = (float)y / PixelChunk.Size;
                                    break;
                                case ShiftDirection.Down:
                                    alpha = 1 - (float)y / PixelChunk.Size;
                                    break;
                            }

                            IntVec2 pos = new IntVec2(x, y) + pixelIndex;
                            // Blue with the ramped alpha, keyed by the absolute pixel position.
                            CustomDrawer.Add(pos, new Color(0, 0, 1, alpha));
                        }
                    }
                }
            }
        }
    }
}
