/*
 * Rectangular pixel selection with copy, paste, delete and drag-move. A left drag sets
 * StartPosition and EndPosition, and each engine update redraws the overlay as a checkerboard of
 * the selection or as the floating pasted group. A Shift-click inside the selection lifts its
 * pixels into PastedGroup and deletes them from the grid. A click inside a floating group drags
 * it, and a click outside writes it into the grid as one undo entry. Copy and Paste move a
 * serialized PixelGroup through the system clipboard as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Microsoft.Xna.Framework;

namespace Mist
{
    public class PixelSelectionTool : Tool
    {
        /// <summary>
        /// Pixels floating above the grid, not yet written; while non-null the overlay and mouse
        /// clicks work on the group instead of the selection.
        /// </summary>
        public PixelGroup PastedGroup = null;
        /// <summary>
        /// True only between grabbing the floating group and releasing the left button.
        /// </summary>
        public bool GrabbedPastedGroup = false;

        [Property]
        public string PixelInfo;

        /// <summary>
        /// Overlay dictionary handed to the renderer while the tool is active; refilled on every
        /// engine update.
        /// </summary>
        public Dictionary<IntVec2, Color> CustomDrawer = new Dictionary<IntVec2, Color>();
        public IntVec2 StartPosition = IntVec2.Invalid;
        public IntVec2 EndPosition = IntVec2.Invalid;
        /// <summary>
        /// Offset from the group's min corner to the grabbed pixel, keeping that pixel under the
        /// cursor while dragging.
        /// </summary>
        public IntVec2 PastedDragOffset = IntVec2.Invalid;

        public PixelSelectionTool(ToolInfo info) : base(info)
        {
            ConnectTo<EngineUpdateEvent>(Editor.Engine.EventManager, Engine.Events.Update, OnEngineUpdate);
        }

        public void OnEngineUpdate(EngineUpdateEvent e)
        {
            // Rebuilt from scratch each update; a floating group replaces the selection display
            // entirely.
            CustomDrawer.Clear();
            if (PastedGroup != null)
            {
                foreach (var point in PastedGroup)
                    CustomDrawer.Add(point.WorldPosition, point.Meta.Color);
            }
            else
            {
                var region = GetSelectionRegion();
                foreach (var point in region)
                {
                    // Interior pixels are faint and the edge is stronger.
                    float alpha = 0.1f;
                    if (point.IsBorder)
                        alpha = 0.6f;
                    Color color = new Color(1, 1, 1, alpha);
                    // Checkerboard by the parity of x + y; for negative odd sums C# gives -1,
                    // which is not 0 and so falls to white, so the alternation holds below zero
                    // too.
                    if ((point.Position.X + point.Position.Y) % 2 == 0)
                        color = new Color(0, 0, 0, alpha);
                    CustomDrawer.Add(point.Position, color);
                }
            }
        }

        public override void Activate()
        {
            base.Activate();
            var grid = Editor.EditingSpace.Get<PixelGridRenderer>();
            grid.RegisterCustomPixelOverlay(CustomDrawer);
        }

        public override void Deactivate()
        {
            base.Deactivate();
            var grid = Editor.EditingSpace.Get<PixelGridRenderer>();
            grid.UnregisterCustomPixelOverlay(CustomDrawer);
        }

        IntVec2 GetPixelPosition(EditorMouseEvent e)
        {
            Vector2 pos = e.ZeroPlaneMousePosition;
            // With a scale of 0.5, x = -0.2 gives -0.4, which floors to pixel -1.
            PixelGrid grid = GetPixelGrid();
            // Converts world units to pixel coordinates. Floor rounding, so negative positions land
            // on negative pixels.
            return new IntVec2((int)Math.Floor(pos.X / grid.Scale), (int)Math.Floor(pos.Y / grid.Scale));
        }

        public override void OnMouseDown(EditorMouseEvent e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButton.Left)
                return;

            IntVec2 position = GetPixelPosition(e);
            PixelRegion region = GetSelectionRegion();

            // Shift-click counts only inside the current selection: the offset from Min must lie
            // in 0 to Dimensions - 1 on both axes.
            if (e.ShiftPressed)
            {
                IntVec2 diff = position - region.Min;
                if (diff.X >= 0 && diff.Y >= 0 && diff.X < region.Dimensions.X && diff.Y < region.Dimensions.Y)
                {
                    PastedGroup = GetSelectedPixelGroup(); // Get the region we are going to paste
                    Delete(); // Wipe it out
                }
            }
            // Also runs right after a Shift-lift, so the freshly lifted group is grabbed at once
            // because the click lies inside it.
            if (PastedGroup != null)
            {
                // The offset into the group is measured here; position stays in grid
                // coordinates for StartPosition below.
                IntVec2 diff = position - PastedGroup.MinPosition;
                // Same inside test as above, against the floating group's min corner and size.
                if (diff.X >= 0 && diff.Y >= 0 && diff.X < PastedGroup.Dimensions.X && diff.Y < PastedGroup.Dimensions.Y)
                {
                    // Clicked inside the pasted set, must drag it around
                    StartPosition = EndPosition = IntVec2.Invalid;
                    GrabbedPastedGroup = true;
                    PastedDragOffset = diff;
                }
                else
                {
                    // A click outside the floating group writes it into the grid and ends paste
                    // mode.
                    ForcePasteGroup();
                }

            }
            // Set even after a grab; EndPosition then stays Invalid, because the move handler
            // drags the group instead of extending the selection.
            StartPosition = position;

            // With the left button down this sets EndPosition to the click, so a plain click
            // selects a 1x1 region.
            OnMouseMove(e);
        }

        /// <summary>
        /// Writes every pixel of the floating group, overwriting what is there, and records one
        /// undo entry holding the created type and any previous archetype; positions where creation
        /// returned null are left out of the undo.
        /// </summary>
        public void ForcePasteGroup()
        {
            PixelGrid grid = GetPixelGrid();
            var paintEvent = new PaintUndo();
            paintEvent.Grid = grid;

            foreach (PixelGroupPoint point in PastedGroup)
            {
                // Read before overwriting so the undo can restore it.
                Pixel old = grid.GetPixelAtPosition(point.WorldPosition);
                Pixel p = grid.AttemptCreatePixelAtPosition(point.PixelType, point.WorldPosition, PixelCreateMode.AlwaysOverwrite);
                if (p != null)
                {
                    PixelUndoInfo paintInfo = new PixelUndoInfo()
                    {
                        Position = point.WorldPosition,
                        Created = point.PixelType,
                    };
                    if (old != null)
                        paintInfo.Destroyed = old.Archetype;
                    paintEvent.PixelInfos.Add(paintInfo);
                }
            }
            // Clearing the group returns the overlay and clicks to selection mode.
            PastedGroup = null;
            Editor.Undos.Add(paintEvent);
        }

        public override void OnMouseUp(EditorMouseEvent e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButton.Left)
                return;

            // Applies the release position as a final move before the drag ends.
            OnMouseMove(e);

            // Ends a drag; the group keeps floating until a click outside it.
            GrabbedPastedGroup = false;
        }

        public override void OnMouseMove(EditorMouseEvent e)
        {
            base.OnMouseMove(e);
            IntVec2 pos = GetPixelPosition(e);

            // Pixel info is refreshed on every move, pressed or not.
            Pixel pixel = GetPixelGrid().GetPixelAtPosition(pos);
            if (pixel != null)
            {
                // Friendly name on the first line, then one line per info entry.
                PixelInfo = pixel.Archetype.Value.Identifier.FriendlyName + "\n" + String.Join("\n", pixel.GetInfos());
            }
            else
            {
                PixelInfo = "";
            }

            // Only a left-button drag changes the selection or the group position.
            if (!e.LeftButton)
                return;

            if (GrabbedPastedGroup == true)
            {
                // Keeps the grabbed pixel under the cursor.
                PastedGroup.MinPosition = pos - PastedDragOffset;
            }
            else
            {
                EndPosition = pos;
            }
        }

        public PixelGrid GetPixelGrid()
        {
            return Editor.EditingSpace.Get<PixelGrid>();
        }

        public PixelRegion GetSelectionRegion()
        {
            PixelRegion ret = new PixelRegion();
            // Normalizes the corners whatever the drag direction: start (5, 2) and end (3, 4) give
            // Min (3, 2), Max (5, 4) and Dimensions (3, 3), since both ends are inclusive.
            ret.Min.X = Math.Min(StartPosition.X, EndPosition.X);
            ret.Max.X = Math.Max(StartPosition.X, EndPosition.X);
            ret.Min.Y = Math.Min(StartPosition.Y, EndPosition.Y);
            ret.Max.Y = Math.Max(StartPosition.Y, EndPosition.Y);
            ret.Dimensions = ret.Max - ret.Min + IntVec2.One;
            return ret;
        }

        public PixelGroup GetSelectedPixelGroup()
        {
            PixelGrid grid = GetPixelGrid();
            PixelRegion region = GetSelectionRegion();

            PixelGroup ret = new PixelGroup();
            ret.Dimensions = region.Dimensions;
            ret.MinPosition = region.Min;
            ret.Pixels = new List<IHandle<CloneableResource<Pixel>>>();
            // Sized to width times height so the region's row-major Index addresses each slot.
            ret.Pixels.Resize(ret.Dimensions.X * ret.Dimensions.Y);
            foreach (var p in region)
            {
                Pixel pixel = grid.GetPixelAtPosition(p.Position);
                if (pixel != null)
                    ret.Pixels[p.Index] = pixel.Archetype;
            }
            return ret;
        }

        public override bool Copy()
        {
            // Always copies the selection rectangle, even while a group is floating.
            PixelGroup group = GetSelectedPixelGroup();
            MemoryStream stream = new MemoryStream();
            SerialStream.Serialize<PixelGroup>(group, stream);

            // The serialized bytes go onto the clipboard as ASCII text.
            System.Windows.Clipboard.SetText(Encoding.ASCII.GetString(stream.ToArray()));

            return true;
        }

        public override bool Paste()
        {
            // With no text on the clipboard, it still returns true, as after a paste.
            if (System.Windows.Clipboard.ContainsText() == false)
                return true;

            string text = System.Windows.Clipboard.GetText();
            StreamReader reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text)));
            // Replaces any floating group without writing it to the grid.
            PastedGroup = SerialStream.Deserialize(reader, (PixelGroup)null);

            return true;
        }

        public override bool Delete()
        {
            PixelGrid grid = GetPixelGrid();
            var paintEvent = new PaintUndo();
            paintEvent.Grid = grid;

            // Destroys every pixel in the selection and records each destroyed handle with its
            // position.
            foreach (var point in GetSelectionRegion())
            {
                var handle = grid.DestroyPixelAtPosition(point.Position);
                if (handle != null)
                {
                    PixelUndoInfo paintInfo = new PixelUndoInfo()
                    {
                        Destroyed = handle,
                        Position = point.Position,
                    };
                    paintEvent.PixelInfos.Add(paintInfo);
                }
            }
            // The undo entry is added even when nothing was destroyed.
            Editor.Undos.Add(paintEvent);
            return true;
        }
    }
}
