/*
 * Draws a PixelGrid's in-memory chunks as textures and refreshes their pixel colors in parallel.
 * On update frames, Draw creates any missing chunk textures and queues one thread-pool job per
 * chunk. It then blocks on the grid's JobSync countdown until every job has signalled. Each job
 * recomputes chunk.Colors. When editor overlays are registered, a job also adds dashed edge
 * markers and blends the overlay dictionaries in. Back on the drawing thread, the colors are
 * uploaded to each texture and drawn scaled at the chunk's world position, and the timing is
 * reported to diagnostics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
    [Dependency(typeof(PixelGrid)), Dependency(typeof(GraphicsContainer))]
    public class PixelGridRenderer : SpaceComponent, IDrawn
    {
        ComponentHandle<PixelGrid> Grid;
        ComponentHandle<GraphicsContainer> Container;

        /// <summary>
        /// Overlays are keyed by world pixel coordinates, not chunk-local ones. Worker threads read
        /// this list during every update.
        /// </summary>
        List<Dictionary<IntVec2, Color>> CustomDrawers = new List<Dictionary<IntVec2, Color>>();

        public PixelGridRenderer()
        {
            // The IDrawn list node is created once here; Link has no other setter.
            Link = new LinkedListNode<IDrawn>(this);
        }

        /// <summary>
        /// Registers a dictionary of positons and colors that
        /// can be drawn on top of the normal colors of this
        /// pixel grid. This is used in the editor to create
        /// the blueprint color and the area partition with
        /// respect to the pixel grid.
        /// </summary>
        /// <param name="custom"></param>
        public void RegisterCustomPixelOverlay(Dictionary<IntVec2, Color> custom)
        {
            CustomDrawers.Add(custom);
        }

        /// <summary>
        /// Removes a dictionary of positons and colors that
        /// can be drawn on top of the normal colors of this
        /// pixel grid.
        /// </summary>
        /// <param name="custom"></param>
        public void UnregisterCustomPixelOverlay(Dictionary<IntVec2, Color> custom)
        {
            CustomDrawers.Remove(custom);
        }

        public override void Initialize()
        {
            base.Initialize();

            // Removed again in Destroy, so a destroyed renderer no longer takes part in handle
            // refreshes.
            Space.OnRefreshHandles += RefreshHandles;

            // The renderer joins or leaves the container's drawn set whenever the sibling
            // GraphicsContainer handle is found or lost.
            Container.OnFound += (container) => container.AddDrawnInterface(this);
            Container.OnLost += (container) => container.RemoveDrawnInterface(this);
        }

        public override void Destroy()
        {
            base.Destroy();
            Space.OnRefreshHandles -= RefreshHandles;
        }

        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);

            Grid.RefreshSibling(info);
            Container.RefreshSibling(info);
        }

        public void Draw(ref DrawInfo info)
        {
            var grid = Grid.Handle;

            if (grid.InMemoryChunks.Count == 0)
            {
                return;
            }

            var options = Options.GetOptions(this.Activity);
            // Example: PixelDraw 2 updates on frames where UnsyncedFrame % 3 == 0 (0, 3, 6 …). The
            // frames in between redraw the previous textures. PixelDraw 0 updates every frame.
            bool updateThisFrame = info.UnsyncedFrame % (options.PixelDraw + 1) == 0;

            Stopwatch timer = new Stopwatch();
            timer.Start();

            if (updateThisFrame)
            {
                // The counter must equal the number of queued jobs, because each worker signals
                // exactly once and Wait returns only after all of them have. It is a new countdown, as
                // in PixelGrid.UpdateList.
                grid.JobSync = new System.Threading.CountdownEvent(grid.InMemoryChunks.Count);

                // Update all the chunks.
                foreach (var chunk in grid.InMemoryChunks.Values)
                {
                    // Textures are created here on the drawing thread; the workers only write
                    // chunk color data.
                    if (chunk.Texture == null)
                    {
                        chunk.Texture = new Texture2D(info.Graphics.Device, PixelChunk.Size, PixelChunk.Size, false, SurfaceFormat.Color);
                    }

                    var context = new RenderChunkContext()
                    {
                        Chunk = chunk,
                        Info = info,
                        Grid = grid,
                    };

                    // Each job gets its own context, so workers never share a chunk.
                    System.Threading.ThreadPool.QueueUserWorkItem(RenderChunkThreaded, context);
                }

                // Blocks until all queued chunks have signalled, so Colors is complete before
                // SetData below reads it.
                grid.JobSync.Wait();
            }

            foreach (var kvp in grid.InMemoryChunks)
            {
                var chunk = kvp.Value;
                var debugColor = Color.White;

                // In the editor, a chunk whose cost exceeds MaxPerformanceCost, or that has more
                // than half its pixels in InnerPixels, flashes red. It shows red for frames 0–9,
                // white for 10–19, and so on.
                if (Activity.RunMode == ActivityMode.Editor)
                {
                    var complexity = chunk.ComputePerformanceCost();

                    if ((info.UnsyncedFrame / 10) % 2 == 0)
                    {
                        if (complexity > PixelChunk.MaxPerformanceCost || chunk.InnerPixels.Count > PixelChunk.PixelCount / 2)
                        {
                            debugColor = Color.Red;
                        }
                    }
                }

                if (updateThisFrame)
                {
                    // Update the texture with the colors of this chunk.
                    chunk.Texture.SetData(chunk.Colors);
                }

                // A chunk loaded since the last update frame has no texture yet and is skipped
                // until the next update.
                if (chunk.Texture != null)
                {
                    // The position is the chunk index times the chunk size in pixels times the
                    // grid scale. For example, chunk (2,1) lands at (2·Size·Scale, 1·Size·Scale).
                    info.Batch.Draw(chunk.Texture, kvp.Key * PixelChunk.Size * grid.Scale, null,
                        info.GetColor(debugColor), 0, Vector2.Zero, grid.Scale,
                        SpriteEffects.None, 0);
                }
            }

            timer.Stop();

            var d = Engine.Get<Diagnostics>();

            if (d != null && d.ShowExtra)
            {
                Color time = Color.Blue;

                // Render time above 5 ms is highlighted in red.
                if (timer.ElapsedMilliseconds > 5)
                {
                    time = Color.Red;
                }

                info.Graphics.DebugText.AddVariable("Chunk Count", grid.InMemoryChunks.Count);
                info.Graphics.DebugText.AddVariable("Chunk Render", timer.ElapsedMilliseconds + " MS", time);
            }
        }
        private void BlendColors(PixelChunk chunk, Vector4 color, int innerIndex)
        {
            // Blends the color over the existing one by its own alpha, then adds the alphas.
            // Example: opaque white under (0,0,0,0.2) becomes RGB 0.8 with W 1.2, which the Color
            // constructor clamps to full opacity. A cleared pixel stays black, with alpha 0.2.
            var v = chunk.Colors[innerIndex].ToVector4();

            // This code treats the alpha as a sort of transparency (0 is fully transparent, 1 is fully opaque).
            var blended = (v * (1.0f - color.W)) + color * color.W;
            blended.W = v.W + color.W;

            chunk.Colors[innerIndex] = new Color(blended);
        }

        public class RenderChunkContext
        {
            public PixelChunk Chunk;
            public DrawInfo Info;
            public PixelGrid Grid;
        }

        private void RenderChunkThreaded(object threadContext)
        {
            // When ShouldCrash is set, exceptions propagate; otherwise they are reported through
            // BadState and the job still finishes.
            if (BadState.ShouldCrash)
            {
                RenderChunkWorker(threadContext);
            }
            else
            {
                try
                {
                    RenderChunkWorker(threadContext);
                }
                catch (Exception e)
                {
                    BadState.TriggerBadState(e, "Pixel Chunk Rendering");
                }
            }
            // Each job signals once; this is the count Draw waits on.
            Grid.Handle.JobSync.Signal();
        }

        private void RenderChunkWorker(object threadContext)
        {
            var context = (RenderChunkContext)threadContext;
            var chunk = context.Chunk;

            // One-time color updates run first, then the list is emptied so each runs only once.
            int oneTimeCount = chunk.OneTimeUpdateColors.Count;
            if (oneTimeCount > 0)
            {
                // Update a pixel with their own colors.
                for (int i = 0; i < oneTimeCount; ++i)
                {
                    chunk.OneTimeUpdateColors[i].UpdateColor(ref context.Info);
                }
                chunk.OneTimeUpdateColors.Clear();
            }

            // Update a pixel with their own colors.
            if (CustomDrawers.Count == 0)
            {
                // We can traverse the inner pixels instead of the 2D array.
                int innerCount = chunk.InnerPixels.Count;
                // With no overlays, only the listed inner pixels are recomputed and every other
                // color is left as it was.
                for (int i = 0; i < innerCount; ++i)
                {
                    chunk.InnerPixels[i].UpdateColor(ref context.Info);
                }
            }
            else
            {
                // Clearing drops colors blended by overlays on the previous update. Every non-null
                // pixel is then reset to NonComputedColor and recomputed from scratch.
                Array.Clear(chunk.Colors, 0, chunk.Colors.Length);

                // When we have custom drawers, we must iterate over every
                // pixel even the NULL pixels.
                for (int i = 0; i < PixelChunk.PixelCount; ++i)
                {
                    var p = chunk.PixelArray2D[i];

                    if (p != null)
                    {
                        p.CurrentColor = Pixel.NonComputedColor;
                        p.UpdateColor(ref context.Info);
                    }
                }
            }

            if (CustomDrawers.Count > 0)
            {
                var c = new Vector4(0, 0, 0, 0.2f);

                for (int x = 0; x < PixelChunk.Size; ++x)
                {
                    // (x/2)%2 marks indices 0–1, 4–5, 8–9 …, which gives two-pixel dashes along
                    // the first row of the color array.
                    if ((x / 2) % 2 == 0)
                    {
                        BlendColors(chunk, c, x);
                    }
                }
                for (int y = 0; y < PixelChunk.Size; ++y)
                {
                    if ((y / 2) % 2 == 0)
                    {
                        // The same dash pattern runs down the last column, at index y*Size +
                        // Size−1.
                        BlendColors(chunk, c, y * PixelChunk.Size + PixelChunk.Size - 1);
                    }
                }

                for (int i = 0; i < CustomDrawers.Count; ++i)
                {
                    var overlay = CustomDrawers[i];

                    for (int y = 0, c2 = PixelChunk.PixelCount; y < c2; ++y)
                    {
                        // Converts local index y into a world pixel: chunk.Index*Size plus (y %
                        // Size, y / Size). For example, y = Size+2 is offset (2,1).
                        var index = chunk.Index * PixelChunk.Size;
                        index.X += (y % PixelChunk.Size);
                        index.Y += (y / PixelChunk.Size);

                        Color drawColor;

                        if (overlay.TryGetValue(index, out drawColor))
                        {
                            BlendColors(chunk, drawColor.ToVector4(), y);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fixed IDrawn settings: priority −1, depth 0, always visible, alpha-blended, and not
        /// limited to the editor.
        /// </summary>
        public int Priority
        {
            get
            {
                return -1;
            }
        }

        public float LayerDepth
        {
            get
            {
                return 0;
            }
        }

        public bool Visible
        {
            get
            {
                return true;
            }
        }

        public System.Collections.Generic.LinkedListNode<IDrawn> Link
        {
            get; private set;
        }

        public DrawMode Mode
        {
            get
            {
                return DrawMode.AlphaBlended;
            }
        }

        public int GeneratedPriority
        {
            get
            {
                return 0;
            }
        }

        public bool OnlyInEditor
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The explicit interface member reports the component's own Active flag.
        /// </summary>
        bool IDrawn.Active
        {
            get
            {
                return Active;
            }
        }
    }
}
