/*
 * Describes a sprite sheet: a texture cut into equal frames, read left to right and row by row,
 * that play at a fixed time per frame. Playback state is not stored here. Callers keep a
 * Display2DState per instance, set its Time, and call Advance to turn that time into a frame
 * index; GetSourceRect and GetAttachmentPoint then work on that frame. Advance reports each pass
 * beyond the last frame as a DisplayEvent.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;

namespace Mist
{
  /// <summary>
  /// Holds the playback position for one instance; the caller sets Time, and here Advance writes
  /// SpriteSheetFrame.
  /// </summary>
  public struct Display2DState
  {
    public void Reset()
    {
      Time = 0;
      SpriteSheetFrame = 0;
      AnimationFrame = 0;
    }
    
    public float Time;
    public int SpriteSheetFrame;
    public int AnimationFrame;
  }

  public class DisplayEvent : BaseEvent<DisplayEvent>
  {
    public static readonly string EndOfAnimation = "EndOfAnimation";

    public string Name;
  }

  public class SpriteSheetResource : DirectDataResource, IDisplay2DResource
  {
    [Property]
    public IHandle<Texture2DResource> TextureResource;

    int FrameCountInternal;
    float TimePerFrameInternal;

    [Property]
    public int FrameCount
    {
      get { return FrameCountInternal; }
      // Clamped to at least one, so the modulo in Advance never divides by zero.
      set { FrameCountInternal = Math.Max(value, 1); }
    }

    [Property]
    public float TimePerFrame
    {
      get { return TimePerFrameInternal; }
      // Clamped to zero or above. A value of zero holds Advance on the first frame.
      set { TimePerFrameInternal = Math.Max(value, 0.0f); }
    }

    [Property]
    public uint FrameWidth;
    [Property]
    public uint FrameHeight;

    public Texture2D Texture { get { return TextureResource.Value.Texture; } }

    public Vector2 Dimensions
    {
      get
      {
        // A zero frame width or height means the whole texture is a single frame.
        if (FrameWidth == 0 || FrameHeight == 0)
          return MathEx.GetDimensions(Texture);

        return new Vector2(FrameWidth, FrameHeight);
      }
    }

    static SpriteSheetResource()
    {
      Factory.AddCollectionType<List<AttachmentPoint>, AttachmentPoint>("AttachmentPoints");
    }

    public override void Serialize(SerialStream stream)
    {
      // Assigning through the property setters applies the clamps to serialized values too.
      FrameCount = stream.Property<int>("FrameCount", FrameCount, 1);
      TimePerFrame = stream.Property<float>("TimePerFrame", TimePerFrame, 0.5f);
      stream.Member<uint>("FrameWidth", ref FrameWidth, 0);
      stream.Member<uint>("FrameHeight", ref FrameHeight, 0);
      stream.Member<uint>("FrameHeight", ref FrameHeight, 0);
      stream.Member<IHandle<Texture2DResource>>("Texture", ref TextureResource, GraphicsAssets.DefaultTexture2D);
    }

    /// <summary>
    /// For example, 4 frames at 0.5 seconds each give 2 seconds.
    /// </summary>
    public float TotalTime { get { return FrameCount * TimePerFrame; } }

    public Rectangle GetSourceRect(ref Display2DState state)
    {
      if (FrameWidth == 0 || FrameHeight == 0)
        return new Rectangle(0, 0, Texture.Width, Texture.Height);

      // Frames are numbered along one strip that wraps at the texture's width, which holds when
      // that width is a multiple of FrameWidth. With FrameWidth 32, FrameHeight 48 and a texture
      // 128 wide, frame 5 starts at pixel 160, which gives x 32 and row 1, so y 48.
      int beginPixel = state.SpriteSheetFrame * (int)FrameWidth;

      int xPixel = beginPixel % Texture.Width;
      // Integer division will round down, so we need to multiply instead of making FrameDimensions a floaitng point number.
      int yPixel = (beginPixel / Texture.Width) * (int)FrameHeight;

      return new Rectangle(xPixel, yPixel, (int)FrameWidth, (int)FrameHeight);
    }

    public void Advance(ref Display2DState state, List<DisplayEvent> eventsOut)
    {
      // The frame is derived fresh from Time on each call and Time is not changed, so the wrap
      // below does not carry over. With 0.5 seconds per frame and 4 frames, Time 2.3 gives frame
      // 4, which adds an end event and wraps to 0. Time 5.2 gives frame 10, which wraps to 2, and
      // every such call adds another event.
      state.SpriteSheetFrame = TimePerFrameInternal > 0 ? (int)(state.Time / TimePerFrameInternal) : 0;

      // Check to see if we wrap around the end of the sprite sheet.
      if (state.SpriteSheetFrame >= FrameCountInternal)
      {
        // Add an event to signify that the animation completed.
        if (eventsOut != null)
          eventsOut.Add(new DisplayEvent { Name = DisplayEvent.EndOfAnimation });

        // Wrap the frame back into the sheet's range.
        state.SpriteSheetFrame %= FrameCountInternal;
      }
    }

    /// <summary>
    /// Scans the current frame row by row from its top-left pixel and returns the first pixel whose
    /// colour equals searchColor, or null if none does. The result is a position from 0 to 1 within
    /// the frame, measured to the pixel's centre; in a 32-wide frame, a match three pixels in gives
    /// x = 3.5 / 32. The pixel data is read once and then kept in the texture's DataCache.
    /// </summary>
    public Vector2? GetAttachmentPoint(ref Display2DState state, Color searchColor)
    {
      var sourceRect = GetSourceRect(ref state);
      var colors = TextureResource.Value.GetTextureData(true);

      for (int y = sourceRect.Top; y < sourceRect.Bottom; ++y)
      {
        for (int x = sourceRect.Left; x < sourceRect.Right; ++x)
        {
          // The pixel array holds the whole texture in row-major order, so the index uses the
          // texture width, not the frame width.
          var color = colors[x + y * TextureResource.Value.Texture.Width];
          if (color == searchColor)
          {
            var normalized = new Vector2((x - sourceRect.Left + 0.5f) / sourceRect.Width, (y - sourceRect.Top + 0.5f) / sourceRect.Height);
            return normalized;
          }
        }
      }

      return null;
    }

    private Dictionary<Color, Dictionary<int, Vector2?>> CachedAttachmentPoints = new Dictionary<Color, Dictionary<int, Vector2?>>();
  }
}
