using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Mist
{
  // Describes all of the uniform data pieces necessary to render a mesh of some kind.
  public struct DrawInfo
  {
    public SpriteBatch Batch;

    // If true, drawn information is snapped to exact pixel
    // locations.
    public bool SnapToPixels;

    public Matrix WorldToViewport;
    public Rectangle RenderArea;
    public Graphics Graphics;
    public float UnsyncedFrameTime;
    public float UnsyncedTime;
    public int UnsyncedFrame;

    /// <summary>
    /// The color that objects are multiplied by. This includes correct gamma, so Vector4(1,0.1,0,1), 
    /// will be linear, and visually look slightly darker as it is linearized.
    /// </summary>
    public Vector4 MultiplicativeColor;

    /// <summary>
    /// If set, all components will draw this color instead of drawing normally.
    /// </summary>
    public Color? ColorOverride;

    /// <summary>
    /// An override replaces the color completely; otherwise the color is multiplied per channel,
    /// alpha included.
    /// </summary>
    public Color GetColor(Color current)
    {
      if (ColorOverride.HasValue)
        return ColorOverride.Value;
      return new Color(current.ToVector4() * MultiplicativeColor);
    }
  }
}
