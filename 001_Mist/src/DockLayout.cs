/*
 * Declares a Layout subclass whose ApplyToChildren leaves children unchanged.
 */
namespace Mist
{
  using Microsoft.Xna.Framework;
  using static Microsoft.Xna.Framework.MathHelper;


  public class DockLayout : Layout
  {
    public override void ApplyToChildren(Widget widget, GraphicsArea area)
    {
    }
  }
}
