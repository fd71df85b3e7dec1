/*
 * Wraps a Texture2D as a single-frame display resource and can keep a CPU-side copy of its pixels
 * in DataCache. GetTextureData fills that copy from the device on demand and FlushCache drops it.
 * The IDisplay2DResource members treat the texture as one frame with no animation and no
 * attachment points.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
  public class Texture2DResource : Resource, IDisplay2DResource
  {
    public Texture2D Texture { get; set; }

    public Color[] DataCache;

    public Vector2 Dimensions
    {
      get { return MathEx.GetDimensions(Texture); }
    }

    [Property]
    public IntVec2 Size
    {
      get { return MathEx.GetSize(Texture); }
    }

    /// <summary>
    /// Returns the cache when present; otherwise it reads the pixels from the device and stores
    /// them only when cacheData is true. The default-colour array returned for a disposed device is
    /// never stored.
    /// </summary>
    public Color[] GetTextureData(bool cacheData)
    {
      var dataCache = DataCache;
      if (dataCache != null)
        return dataCache;

      var texture = Texture;
      dataCache = new Color[texture.Width * texture.Height];
      var device = texture.GraphicsDevice;

      // If the device has already been disposed we can't read from it,
      // so just return the block of default color data.
      if (device.IsDisposed)
        return dataCache;

      // Locking the device object serializes this read with any other code that locks the same
      // device.
      lock (device)
      {
        texture.GetData(dataCache);
      }

      if (cacheData)
        DataCache = dataCache;

      return dataCache;
    }

    public void FlushCache()
    {
      DataCache = null;
    }

    public Rectangle GetSourceRect(ref Display2DState state)
    {
      return new Rectangle(0, 0, Texture.Width, Texture.Height);
    }

    public void Advance(ref Display2DState state, List<DisplayEvent> eventsOut)
    {
    }

    public Vector2? GetAttachmentPoint(ref Display2DState state, Color searchColor)
    {
      return null;
    }

    public float TotalTime
    {
      get { return 0.0f; }
    }
  }

  /// <summary>
  /// The Png and Jpg subclasses let GraphicsAssets register one loader type per file extension.
  /// </summary>
  public class PngTexture2DResource : Texture2DResource
  {

  }

  public class JpgTexture2DResource : Texture2DResource
  {

  }
}
