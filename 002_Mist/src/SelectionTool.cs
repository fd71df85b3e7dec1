/*
 * A left press selects the doodad under the cursor on the zero plane and shows its components; a
 * miss keeps the current selection.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    /// <summary>
    /// A tool that when left clicking, will select objects
    /// </summary>
    public class SelectionTool : Tool
    {
        public SelectionTool(ToolInfo info) : base(info)
        {
        }

        public override void OnMouseDown(EditorMouseEvent e)
        {
            base.OnMouseDown(e);

            if (e.LeftButton)
            {
                var result = Editor.GetDoodadAtWorldPosition(e.ZeroPlaneMousePosition);
                if (result != null)
                {
                    Editor.SetSelection(result, new ComponentPropertyProvider());
                }
            }
        }
    }
}
