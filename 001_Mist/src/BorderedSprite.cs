/*
 * Draws a nine-slice panel: a stretched centre, four sides stretched along one axis, and four
 * corners that BorderScale alone sizes, all cut from one BorderedSpriteResource texture. Draw
 * works out the centre size from the Area component. Each part then computes its own offset from
 * the transform and passes a target size in pixels to DrawPart, which turns it into a SpriteBatch
 * scale. Every intermediate value goes through OptionalSnapToIntegers, so that when the draw info
 * asks for pixel snapping, the edges between parts meet on whole pixels.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
  [Interface(typeof(StandardGraphic))]
  public class BorderedSprite : StandardGraphic
  {
    [Property]
    public IHandle<BorderedSpriteResource> Resource;
    [Property]
    public float BorderScale;
    [Property]
    public bool AreaIsClientArea;

    public override void Draw(ref DrawInfo info)
    {
      var resource = Resource.Value;
      var rectangleSize = Area.Handle.Dimensions;
      // When the area includes the border, the border widths are taken off so that the whole panel
      // fits inside the area. Those widths are scaled by BorderScale, as the drawn sides are.
      if (!AreaIsClientArea)
      {
        // Example: an area 100 wide with Left and Right sides 8 pixels wide and BorderScale 2
        // leaves 100 - 32 = 68 for the centre.
        rectangleSize.X -= (resource.Right.Width + resource.Left.Width) * BorderScale;
        rectangleSize.Y -= (resource.Top.Height + resource.Bottom.Height) * BorderScale;
      }
      Vector2 halfDimensions = rectangleSize / 2;
      var snappedDimensions = MathEx.OptionalSnapToIntegers(rectangleSize, info.SnapToPixels);
      var snappedHalfDimensions = MathEx.OptionalSnapToIntegers(halfDimensions, info.SnapToPixels);
      var worldPosition = MathEx.OptionalSnapToIntegers(Transform.Handle.WorldPosition, info.SnapToPixels);

      // The centre is placed at the transform's world position and stretched to the full centre
      // size.
      DrawPart(info, worldPosition, snappedDimensions, resource.ClientArea);

      DrawSide(info, worldPosition, snappedHalfDimensions, Axis2D.X, 1, resource.Right);
      DrawSide(info, worldPosition, snappedHalfDimensions, Axis2D.X, -1, resource.Left);
      DrawSide(info, worldPosition, snappedHalfDimensions, Axis2D.Y, 1, resource.Top);
      DrawSide(info, worldPosition, snappedHalfDimensions, Axis2D.Y, -1, resource.Bottom);

      DrawCorner(info, worldPosition, snappedHalfDimensions, 1, 1, resource.RightTop);
      DrawCorner(info, worldPosition, snappedHalfDimensions, -1, 1, resource.LeftTop);
      DrawCorner(info, worldPosition, snappedHalfDimensions, 1, -1, resource.RightBottom);
      DrawCorner(info, worldPosition, snappedHalfDimensions, -1, -1, resource.LeftBottom);
    }

    /// <summary>
    /// Places one side just outside the centre. On its own axis it is offset by half the centre
    /// size plus half its own scaled thickness, and on the other axis it spans the full centre
    /// length. With a centre half width of 34 and a Right source 8 wide at BorderScale 2, the side
    /// is 16 thick and centred 34 + 8 = 42 to the right.
    /// </summary>
    void DrawSide(DrawInfo info, Vector2 worldPosition, Vector2 halfDimensions, Axis2D axis, int sign, Rectangle source)
    {
      var snappedDimensions = MathEx.OptionalSnapToIntegers(halfDimensions * 2, info.SnapToPixels);
      var sourceDimensions = MathEx.OptionalSnapToIntegers(MathEx.GetDimensions(source) * BorderScale, info.SnapToPixels);

      Vector2 scale;
      if (axis == Axis2D.X)
        scale = new Vector2(sourceDimensions.X, snappedDimensions.Y);
      else
        scale = new Vector2(snappedDimensions.X, sourceDimensions.Y);

      scale = MathEx.OptionalSnapToIntegers(scale, info.SnapToPixels);

      var localOffset = Vector2.Zero;
      // sign picks the side: Draw passes +1 for Right or Top and -1 for Left or Bottom.
      var localPartOffset = sign * (MathEx.Get(halfDimensions, axis) + MathEx.Get(sourceDimensions, axis) * 0.5f);
      MathEx.Set(ref localOffset, localPartOffset, axis);
      localOffset = MathEx.OptionalSnapToIntegers(localOffset, info.SnapToPixels);

      // The local offset goes through the full world matrix, so the part follows the transform's
      // rotation and scale as well as its position.
      Matrix transform = MathEx.OptionalSnapTranslationToIntegers(Transform.Handle.ToWorld, info.SnapToPixels);
      var partPosition = Vector2.Transform(localOffset, transform);
      partPosition = MathEx.OptionalSnapToIntegers(partPosition, info.SnapToPixels);

      DrawPart(info, partPosition, scale, source);
    }

    /// <summary>
    /// Places a corner diagonally out from the centre, offset by half the centre size plus half the
    /// corner's scaled size on both axes; corners are never stretched, only scaled by BorderScale.
    /// </summary>
    void DrawCorner(DrawInfo info, Vector2 worldPosition, Vector2 halfDimensions, int signX, int signY, Rectangle source)
    {
      var sourceDimensions = MathEx.OptionalSnapToIntegers(MathEx.GetDimensions(source) * BorderScale, info.SnapToPixels);

      var localOffset = Vector2.Zero;
      localOffset.X = signX * (halfDimensions.X + sourceDimensions.X * 0.5f);
      localOffset.Y = signY * (halfDimensions.Y + sourceDimensions.Y * 0.5f);
      localOffset = MathEx.OptionalSnapToIntegers(localOffset, info.SnapToPixels);

      Matrix transform = MathEx.OptionalSnapTranslationToIntegers(Transform.Handle.ToWorld, info.SnapToPixels);
      var partPosition = Vector2.Transform(localOffset, transform);
      partPosition = MathEx.OptionalSnapToIntegers(partPosition, info.SnapToPixels);

      DrawPart(info, partPosition, sourceDimensions, source);
    }

    /// <summary>
    /// Turns a target size in pixels into a SpriteBatch scale by dividing by the source rectangle
    /// size. The origin is set to the source centre, so position names the part's centre; for
    /// example a 16 by 4 source drawn at 68 by 4 gets scale (4.25, 1) before the flip.
    /// </summary>
    void DrawPart(DrawInfo info, Vector2 position, Vector2 dimensions, Rectangle source)
    {
      Vector2 scale = dimensions / MathEx.GetDimensions(source);
      Vector2 origin = MathEx.GetDimensions(source) / 2;

      // Flip our y-scale to flip the image
      scale.Y = -scale.Y;
      position = MathEx.OptionalSnapToIntegers(position, info.SnapToPixels);
      origin = MathEx.OptionalSnapToIntegers(origin, info.SnapToPixels);

      // All parts share the transform's world rotation, the colour and the layer depth, so only
      // position and scale differ between them.
      info.Batch.Draw(Resource.Value.TextureResource.Value.Texture, position, source,
        info.GetColor(Color), Transform.Handle.WorldRotationRadians, origin, scale, SpriteEffects.None, LayerDepth);
    }

    public override void Serialize(SerialStream stream)
    {
      base.Serialize(stream);

      // The default resource is the static handle that GraphicsAssets loads in
      // OnAllComponentsInitialized.
      stream.Member<IHandle<BorderedSpriteResource>>("Resource", ref Resource, GraphicsAssets.DefaultBorderedSprite);
      stream.Member<float>("BorderScale", ref BorderScale, 1.0f);
      stream.Member<bool>("AreaIsClientArea", ref AreaIsClientArea, false);
    }
  }
}
