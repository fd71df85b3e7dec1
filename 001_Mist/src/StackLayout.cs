/*
 * Stacks a widget's child widgets from top to bottom. Each child is stretched to the parent width
 * minus the horizontal margins and padding and keeps its own height. Each is placed below the
 * previous child with VerticalSpacing between them.
 */
namespace Mist
{
  using Microsoft.Xna.Framework;
  using static Microsoft.Xna.Framework.MathHelper;

  public class StackLayout : Layout
  {
    [Property]
    public float VerticalSpacing;
    [Property]
    public bool DivideVerticalSpaceEvenly;

    public override void ApplyToChildren(Widget widget, GraphicsArea graphicsArea)
    {
      var dimensions = graphicsArea.Dimensions;

      var leftMargin = widget.ChildMargins.Left + widget.ChildPadding.Left;
      var rightMargin = widget.ChildMargins.Right + widget.ChildPadding.Right;
      var topMargin = widget.ChildMargins.Top + widget.ChildPadding.Top;
      var bottomMargin = widget.ChildMargins.Bottom + widget.ChildPadding.Bottom;
      var horizMargins = leftMargin + rightMargin;

      // Local y of the inner top edge, with y increasing upward and the origin at the parent's
      // center.
      var position = dimensions.Y /2.0f - topMargin;

      foreach (var childWidget in widget.ChildWidgets)
      {
        var child = childWidget.Area.Handle;
        var childDimension = child.Dimensions;
        childDimension.X = dimensions.X - horizMargins;
        child.Dimensions = childDimension;

        // Example: parent height 100 and top margin 10 give position 40. A child 20 high is
        // centered at 30, and with VerticalSpacing 5 the next child starts at 40 - 20 - 5 = 15.
        var offset = position - child.Dimensions.Y / 2.0f;
        // The x position is half of left minus right margin, centring the child in the inner
        // area.
        child.Transform.Handle.LocalPosition = new Vector2((leftMargin - rightMargin) / 2.0f, offset);

        position -= child.Dimensions.Y + VerticalSpacing;
      }
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);
      serializer.Member("VerticalSpacing", ref VerticalSpacing, 0);
    }
  }
}
