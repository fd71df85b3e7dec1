/*
 * Paints or erases pixels in the editing space's PixelGrid with a square or circular brush and
 * groups each stroke into one PaintUndo. Every mouse move rebuilds a translucent brush preview in
 * CustomDrawer, which the grid renderer draws while the tool is active. While a button is held,
 * the same brush footprint creates pixels (left) or destroys them (right) and records each change.
 * Activating, deactivating, and pressing or releasing either button all go through
 * AttemptQueueUndo, which pushes the finished stroke and starts a fresh one. Holding Shift locks
 * the stroke to a horizontal or vertical line through the press point.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Mist
{
    /// <summary>
    /// A tool to paint or erase pixels in the pixel grid
    /// </summary>
    public class PaintTool : Tool
    {
        [Property]
        public IHandle<CloneableResource<Pixel>> TypeToPaint = PixelAssets.DefaultBlock;
        /// <summary>
        /// The brush spans offsets from -(BrushSize-1) to +(BrushSize-1) on each axis, so 5 gives a
        /// 9 by 9 square before circle trimming.
        /// </summary>
        [Property]
        public int BrushSize = 5;
        /// <summary>
        /// Overwrite and Replace create with AlwaysOverwrite; any other mode leaves occupied cells
        /// alone.
        /// </summary>
        [Property]
        public PaintingMode PaintMode;
        [Property]
        public PaintingBrush PaintBrush = PaintingBrush.Circle;
        /// <summary>
        /// Used only in Replace mode, where left painting touches only cells whose current pixel
        /// has this archetype.
        /// </summary>
        [Property]
        public IHandle<CloneableResource<Pixel>> TypeToReplace = PixelAssets.DefaultBlock;
        /// <summary>
        /// When true, right-click erases only pixels whose archetype equals TypeToPaint.
        /// </summary>
        [Property]
        public bool OnlyEraseThisType = false;

        /// <summary>
        /// The stroke being recorded. AttemptQueueUndo always leaves a fresh, empty one here, bound
        /// to the current grid.
        /// </summary>
        private PaintUndo Undo;
        /// <summary>
        /// Subtracted from the radius in the circle test, so offsets exactly at the radius are
        /// dropped: with radius 4, (4, 0) has length 4, which is not below 3.9999, so it is
        /// skipped.
        /// </summary>
        private const float BrushAvoidSmallCircleEdges = 0.0001f;
        /// <summary>
        /// Pixel cell where the stroke started. It stays IntVec2.Invalid until the first move after
        /// a press fixes it.
        /// </summary>
        public IntVec2 StartPosition;
        /// <summary>
        /// Map from cell to preview colour, handed to the PixelGridRenderer as an overlay; it is
        /// cleared and refilled on every move.
        /// </summary>
        private Dictionary<IntVec2, Color> CustomDrawer = new Dictionary<IntVec2, Color>();

        public PaintTool(ToolInfo info) : base(info)
        {
        }

        public override void Activate()
        {
            base.Activate();
            // Starts a fresh undo bound to the grid of the space being edited now.
            AttemptQueueUndo();

            Editor.EditingSpace.Get<PixelGridRenderer>().RegisterCustomPixelOverlay(CustomDrawer);
        }

        public override void Deactivate()
        {
            base.Deactivate();
            // Removes the preview before the tool goes away, then flushes the stroke.
            Editor.EditingSpace.Get<PixelGridRenderer>().UnregisterCustomPixelOverlay(CustomDrawer);
            AttemptQueueUndo();
        }

        public override void OnMouseDown(EditorMouseEvent e)
        {
            base.OnMouseDown(e);

            // Always queue an undo on paint begin or erase begin
            if (e.Button == MouseButton.Left || e.Button == MouseButton.Right)
            {
                AttemptQueueUndo();
            }

            // Marks the stroke start as unset, so the following OnMouseMove takes the press cell
            // as the Shift anchor and the press itself paints one dab.
            StartPosition = IntVec2.Invalid;
            OnMouseMove(e);
        }

        public override void OnMouseUp(EditorMouseEvent e)
        {
            base.OnMouseUp(e);

            // Paints at the release point before the stroke is queued below.
            OnMouseMove(e);

            if (e.Button == MouseButton.Left || e.Button == MouseButton.Right)
            {
                AttemptQueueUndo();
            }
        }

        private void AttemptQueueUndo()
        {
            // Empty strokes are not queued, but a new PaintUndo is created every time, which also
            // rebinds Grid.
            if (Undo != null && Undo.PixelInfos.Count > 0)
            {
                Editor.Undos.Add(Undo);
            }

            Undo = new PaintUndo { Grid = GetPixelGrid() };
        }

        public PixelGrid GetPixelGrid()
        {
            return Editor.EditingSpace.Get<PixelGrid>();
        }

        public override void OnMouseMove(EditorMouseEvent e)
        {
            base.OnMouseMove(e);

            Vector2 lastMousePos = e.ZeroPlaneMousePosition;
            int brushRadius = BrushSize - 1;
            PixelGrid grid = GetPixelGrid();

            // Floor division maps world coordinates to cells, so with Scale 2 a world X of -0.5
            // gives cell -1, not 0.
            IntVec2 pixelPos = new IntVec2((int)Math.Floor(lastMousePos.X / grid.Scale), (int)Math.Floor(lastMousePos.Y / grid.Scale));
            
            if(StartPosition == IntVec2.Invalid)
            {
                StartPosition = pixelPos;
            }
            else if (e.ShiftPressed)
            {
                // The Shift lock keeps the axis with the larger travel: start (10, 10) and cursor
                // cell (15, 12) give diffX 5 over diffY 2, so Y snaps to 10 and the cell becomes
                // (15, 10); a tie keeps X.
                int diffX = Math.Abs(pixelPos.X - StartPosition.X);
                int diffY = Math.Abs(pixelPos.Y - StartPosition.Y);
                if (diffX > diffY)
                {
                    pixelPos.Y = StartPosition.Y;
                }
                else
                {
                    pixelPos.X = StartPosition.X;
                }
            }

            // Update row with brush look
            PixelMeta createType = TypeToPaint.Value.Meta.Get<PixelMeta>();
            CustomDrawer.Clear();
            for (int y = -brushRadius; y <= brushRadius; y++)
            {
                for (int x = -brushRadius; x <= brushRadius; x++)
                {
                    if (PaintBrush == PaintingBrush.Circle)
                    {
                        Vector2 offset = new Vector2(x, y);
                        // Keeps offsets strictly inside the radius: with radius 4, (3, 2) at about
                        // 3.61 stays and (3, 3) at about 4.24 is dropped.
                        if (offset.Length() >= brushRadius - BrushAvoidSmallCircleEdges) continue;
                    }
                    var iVec = pixelPos + new IntVec2(x, y);
                    var color = createType.Color;
                    // Half-transparent paint colour; the preview uses TypeToPaint's colour even
                    // when erasing.
                    color.A = 127;
                    // Each (x, y) offset is visited once, so no key is added twice after the
                    // Clear.
                    CustomDrawer.Add(iVec, color);
                }
            }

            if (e.RightButton || e.LeftButton)
            {
                PixelCreateMode createMode = PaintMode == PaintingMode.Overwrite || PaintMode == PaintingMode.Replace ? PixelCreateMode.AlwaysOverwrite : PixelCreateMode.DoNotOverwrite;
                for (int y = -brushRadius; y <= brushRadius; y++)
                {
                    for (int x = -brushRadius; x <= brushRadius; x++)
                    {
                        if (PaintBrush == PaintingBrush.Circle)
                        {
                            Vector2 offset = new Vector2(x, y);
                            if (offset.Length() >= brushRadius - BrushAvoidSmallCircleEdges) continue;
                        }

                        var paintPos = pixelPos + new IntVec2(x, y);

                        if (e.LeftButton)
                        {
                            Pixel currentlyAt = grid.GetPixelAtPosition(paintPos);
                            // The || short-circuits, so in Replace mode creation is attempted only
                            // on cells holding TypeToReplace. A null result means nothing was
                            // created, so nothing is recorded.
                            if ((PaintMode == PaintingMode.Replace && (currentlyAt == null || currentlyAt.Archetype != TypeToReplace))
                                || grid.AttemptCreatePixelAtPosition(TypeToPaint, paintPos, createMode) == null)
                            {
                                continue;
                            }

                            // This can happen a lot in quick tool events, so avoid LINQ queries
                            var info = new PixelUndoInfo
                            {
                                Position = paintPos,
                                Created = TypeToPaint,
                            };
                            // Records the overwritten archetype so undo can restore it; empty
                            // cells leave Destroyed null.
                            if (currentlyAt != null)
                            {
                                info.Destroyed = currentlyAt.Archetype;
                            }

                            Undo.PixelInfos.Add(info);
                        }
                        else
                        {
                            var existing = grid.GetPixelAtPosition(paintPos);
                            if (existing != null)
                            {
                                if (OnlyEraseThisType && existing.Archetype != TypeToPaint)
                                {
                                    continue;
                                }

                                // The entry is built from the existing pixel before
                                // DestroyPixelAtPosition runs.
                                var info = new PixelUndoInfo
                                {
                                    Position = paintPos,
                                    Destroyed = existing.Archetype,
                                };
                                Undo.PixelInfos.Add(info);
                                grid.DestroyPixelAtPosition(paintPos);
                            }
                        }
                    }
                }
            }
        }
    }
}
