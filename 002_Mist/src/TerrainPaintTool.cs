/*
 * Fills or clears a vertical column of the pixel grid under the cursor while a mouse button is
 * held.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    /// <summary>
    /// A tool to paint or erase terrain in the pixel grid
    /// </summary>
    public class TerrainPaintTool : Tool
    {
        [Property]
        public IHandle<CloneableResource<Pixel>> TypeToPaint = PixelAssets.DefaultBlock;

        [Property]
        public bool Overwrite = false;

        /// <summary>
        /// Filling stops just above this row, which is never painted.
        /// </summary>
        [Property]
        public int PaintToYValue = -100;

        public TerrainPaintTool(ToolInfo info) : base(info)
        {
        }

        public override void OnMouseMove(EditorMouseEvent e)
        {
            base.OnMouseMove(e);

            Vector2 lastMousePos = e.ZeroPlaneMousePosition;
            if (e.RightButton || e.LeftButton)
            {
                PixelGrid grid = Editor.EditingSpace.Get<PixelGrid>();
                // Floor rounding, so negative world coordinates land on negative pixels.
                IntVec2 pixelPos = new IntVec2((int)System.Math.Floor(lastMousePos.X / grid.Scale), (int)System.Math.Floor(lastMousePos.Y / grid.Scale));
                if (e.LeftButton)
                {
                    PixelCreateMode createMode = Overwrite ? PixelCreateMode.AlwaysOverwrite : PixelCreateMode.DoNotOverwrite;
                    // Fills downward from the cursor cell: with cursor Y 3 and PaintToYValue -100,
                    // rows 3 through -99 (103 cells) are tried, and a cursor at or below -100
                    // paints nothing.
                    for (int y = pixelPos.Y; y > PaintToYValue; --y)
                    {
                        pixelPos.Y = y;
                        // Without Overwrite, occupied cells are left as they are.
                        grid.AttemptCreatePixelAtPosition(TypeToPaint, pixelPos, createMode);
                    }
                }
                else
                {
                    // Clears upward from the cursor cell until the first empty cell; an empty
                    // cursor cell clears nothing.
                    for (int i = 0; grid.GetPixelAtPosition(pixelPos + new IntVec2(0, i)) != null; i++)
                    {
                        grid.DestroyPixelAtPosition(pixelPos + new IntVec2(0, i));
                    }
                }
            }
        }
    }
}
