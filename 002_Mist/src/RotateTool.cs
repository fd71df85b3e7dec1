/*
 * While the left button is held, turns the selected doodad by its horizontal world-space mouse
 * travel, one degree per world unit.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    /// <summary>
    /// A tool to rotate objects
    /// </summary>
    public class RotateTool : Tool
    {
        public RotateTool(ToolInfo info) : base(info)
        {
        }

        public override void OnMouseMove(EditorMouseEvent e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton)
            {
                Vector2 lastMousePos = e.Viewport.GetZeroPlaneMousePosition(e.PixelPosition - e.PixelDelta);
                Vector2 mouseDelta = e.ZeroPlaneMousePosition - lastMousePos;

                var doodad = Editor.SelectedObject as Doodad;
                if (doodad != null)
                {
                    // Only X travel counts: moving from world (0, 0) to (2.5, 4) adds 2.5 degrees.
                    doodad.Get<Transform2D>().WorldRotationDegrees += mouseDelta.X;
                }
            }
        }
    }
}
