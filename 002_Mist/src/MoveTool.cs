/*
 * Drags the selected doodad's Transform2D across the zero plane and records each drag as one
 * PropertyUndo on WorldPosition. A left press snapshots the start position. Each move while the
 * left button is held shifts the transform by the mouse's world-space travel and refreshes the
 * undo's new value. Release or deactivation queues the undo and clears it.
 */
using Microsoft.Xna.Framework;
using System.Windows;
using System.Windows.Controls;
using Transform = Mist.Transform2D;

namespace Mist
{
    /// <summary>
    /// A tool to move objects around
    /// </summary>
    public class MoveTool : Tool
    {
        /// <summary>
        /// Pending undo for the drag in progress. It is set on a left press over a selected doodad
        /// that has a transform, and is null between drags.
        /// </summary>
        PropertyUndo Undo = null;

        public MoveTool(ToolInfo info) : base(info)
        {
        }

        public override void OnMouseDown(EditorMouseEvent e)
        {
            base.OnMouseDown(e);

            if (e.Button == MouseButton.Left)
            {
                // Flushes any drag still pending before a new one starts, so its undo is not
                // overwritten.
                AttemptQueueUndo();
                var transform = GetSelectedTransform();
                if (transform != null)
                {
                    // Captures the start position and the reflected WorldPosition property info
                    // for the undo.
                    Undo = new PropertyUndo
                    {
                        Target = transform,
                        OldValue = transform.WorldPosition,
                        Property = transform.GetType().GetProperty("WorldPosition"),
                    };
                }
            }
        }

        public override void OnMouseUp(EditorMouseEvent e)
        {
            base.OnMouseUp(e);

            // Applies the final movement before the undo is queued, so the undo's new value
            // includes it.
            OnMouseMove(e);

            if (e.Button == MouseButton.Left)
            {
                AttemptQueueUndo();
            }
        }

        public override void Deactivate()
        {
            base.Deactivate();
            // Queues a drag that is interrupted by switching tools.
            AttemptQueueUndo();
        }

        private void AttemptQueueUndo()
        {
            if (Undo != null)
            {
                // Only undos whose RepresentsChange is true reach the editor's list, but the
                // pending undo is cleared in either case.
                if (Undo.RepresentsChange)
                {
                    Editor.Undos.Add(Undo);
                }

                Undo = null;
            }
        }

        private Transform GetSelectedTransform()
        {
            // Returns null when nothing is selected or the selection is not a Doodad.
            var doodad = Editor.SelectedObject as Doodad;
            if (doodad != null)
            {
                return doodad.Get<Transform>();
            }
            else
            {
                return null;
            }
        }

        public override void OnMouseMove(EditorMouseEvent e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton)
            {
                // Projects the previous pixel position (current minus delta) onto the zero plane,
                // so the delta is in world units: if the cursor moved from world (2, 1) to (2.5,
                // 1), the transform moves by (0.5, 0).
                Vector2 lastMousePos = e.Viewport.GetZeroPlaneMousePosition(e.PixelPosition - e.PixelDelta);
                Vector2 mouseDelta = e.ZeroPlaneMousePosition - lastMousePos;

                var transform = GetSelectedTransform();
                if (transform != null)
                {
                    // Adding the delta instead of setting the cursor position keeps the offset
                    // between the grab point and the object.
                    transform.WorldPosition += mouseDelta;
                    if (Undo != null)
                    {
                        Undo.NewValue = transform.WorldPosition;
                    }
                }
            }
        }
    }
}
