// Stands in for the XNA 4.0 API (FNA): a graphics device that keeps its state and draws nothing.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Graphics
{
  public enum SurfaceFormat { Color }
  public enum DepthFormat { Depth24Stencil8 }
  public enum GraphicsProfile { Reach }
  public enum GraphicsDeviceStatus { Normal }
  [Flags] public enum ClearOptions { Target = 1, DepthBuffer = 2, Stencil = 4 }
  public enum PrimitiveType { LineList }
  public enum BufferUsage { WriteOnly }
  public enum VertexElementFormat { Vector3, Color }
  public enum VertexElementUsage { Position, Color }
  public enum CullMode { None, CullCounterClockwiseFace }
  public enum Blend { One, Zero, SourceColor, SourceAlpha, InverseSourceAlpha, DestinationColor }
  public enum BlendFunction { Add, Subtract }
  [Flags] public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 2 }
  public enum SpriteSortMode { Deferred, Immediate }

  public class DisplayMode
  {
    public int Width => Screen.PrimaryScreen.Bounds.Width;
    public int Height => Screen.PrimaryScreen.Bounds.Height;
  }

  public class GraphicsAdapter
  {
    public static GraphicsAdapter DefaultAdapter { get; } = new GraphicsAdapter();
    public DisplayMode CurrentDisplayMode { get; } = new DisplayMode();
  }

  public class PresentationParameters
  {
    public int BackBufferWidth { get; set; }
    public int BackBufferHeight { get; set; }
  }

  public struct Viewport
  {
    public Viewport(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
    public Viewport(Rectangle bounds) : this(bounds.X, bounds.Y, bounds.Width, bounds.Height) { }

    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public Rectangle Bounds => new Rectangle(X, Y, Width, Height);
    public float AspectRatio => Width != 0 && Height != 0 ? (float)Width / Height : 0;

    // The pixel position and depth (0 near, 1 far) become device coordinates (x and y from -1 to 1,
    // y up), which the inverse of world * view * projection takes back to world space.
    public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
    {
      var device = new Vector4((source.X - X) / Width * 2 - 1, 1 - (source.Y - Y) / Height * 2, source.Z, 1);
      var p = Vector4.Transform(device, Matrix.Invert(world * view * projection));
      return new Vector3(p.X, p.Y, p.Z) / p.W;
    }
  }

  public class GraphicsDevice : IDisposable
  {
    public PresentationParameters PresentationParameters { get; } = new PresentationParameters();
    public Viewport Viewport { get; set; }
    public Rectangle ScissorRectangle { get; set; }
    public GraphicsDeviceStatus GraphicsDeviceStatus => GraphicsDeviceStatus.Normal;
    public bool IsDisposed { get; private set; }

    // Like XNA, a new target resets the viewport and scissor to the target's (or back buffer's) size.
    public void SetRenderTarget(RenderTarget2D target)
    {
      Viewport = new Viewport(0, 0, target?.Width ?? PresentationParameters.BackBufferWidth, target?.Height ?? PresentationParameters.BackBufferHeight);
      ScissorRectangle = Viewport.Bounds;
    }

    public void Clear(Color color) { }
    public void Clear(ClearOptions options, Color color, float depth, int stencil) { }
    public void SetVertexBuffer(VertexBuffer vertexBuffer) { }
    public void DrawPrimitives(PrimitiveType primitiveType, int vertexStart, int primitiveCount) { }
    public void Present() { }
    public void Present(Rectangle? sourceRectangle, Rectangle? destinationRectangle, IntPtr overrideWindowHandle) { }
    public void GetBackBufferData<T>(T[] data, int startIndex, int elementCount) where T : struct { Array.Clear(data, startIndex, elementCount); }
    public void Dispose() { IsDisposed = true; }
  }

  public abstract class GraphicsResource : IDisposable
  {
    public GraphicsDevice GraphicsDevice { get; internal set; }
    public string Name { get; set; }
    public virtual void Dispose() { }
  }

  public class Texture2D : GraphicsResource
  {
    readonly byte[] pixels;

    public Texture2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat format) : this(graphicsDevice, width, height) { }

    internal Texture2D(GraphicsDevice graphicsDevice, int width, int height)
    {
      GraphicsDevice = graphicsDevice;
      Width = width;
      Height = height;
      pixels = new byte[width * height * 4];
    }

    public int Width { get; }
    public int Height { get; }

    public void GetData<T>(T[] data) where T : struct { Copy(data, false); }
    public void SetData<T>(T[] data) where T : struct { Copy(data, true); }

    void Copy<T>(T[] data, bool set) where T : struct
    {
      var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
      try
      {
        int count = Math.Min(pixels.Length, data.Length * Marshal.SizeOf(typeof(T)));
        if (set)
          Marshal.Copy(handle.AddrOfPinnedObject(), pixels, 0, count);
        else
          Marshal.Copy(pixels, 0, handle.AddrOfPinnedObject(), count);
      }
      finally
      {
        handle.Free();
      }
    }

    // Decodes PNG or JPEG to straight (not premultiplied) RGBA; fully transparent pixels become 0.
    public static Texture2D FromStream(GraphicsDevice graphicsDevice, Stream stream)
    {
      using (var bitmap = new System.Drawing.Bitmap(stream))
      {
        var texture = new Texture2D(graphicsDevice, bitmap.Width, bitmap.Height);
        var p = texture.pixels;
        var bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
          System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        for (int y = 0; y < bitmap.Height; y++)
          Marshal.Copy(bits.Scan0 + y * bits.Stride, p, y * bitmap.Width * 4, bitmap.Width * 4);
        bitmap.UnlockBits(bits);
        for (int i = 0; i < p.Length; i += 4)
        {
          byte b = p[i];
          p[i] = p[i + 3] == 0 ? (byte)0 : p[i + 2];
          p[i + 1] = p[i + 3] == 0 ? (byte)0 : p[i + 1];
          p[i + 2] = p[i + 3] == 0 ? (byte)0 : b;
        }
        return texture;
      }
    }
  }

  public class RenderTarget2D : Texture2D
  {
    public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height) : base(graphicsDevice, width, height) { }
  }

  public struct VertexElement
  {
    public VertexElement(int offset, VertexElementFormat elementFormat, VertexElementUsage elementUsage, int usageIndex) { }
  }

  public class VertexDeclaration
  {
    public VertexDeclaration(params VertexElement[] elements) { }
  }

  public class VertexBuffer : GraphicsResource
  {
    public VertexBuffer(GraphicsDevice graphicsDevice, VertexDeclaration vertexDeclaration, int vertexCount, BufferUsage usage) { GraphicsDevice = graphicsDevice; }
    public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct { }
  }

  public class DynamicVertexBuffer : VertexBuffer
  {
    public DynamicVertexBuffer(GraphicsDevice graphicsDevice, VertexDeclaration vertexDeclaration, int vertexCount, BufferUsage usage)
      : base(graphicsDevice, vertexDeclaration, vertexCount, usage) { }
  }

  public class BlendState
  {
    public static readonly BlendState Opaque = new BlendState { ColorSourceBlend = Blend.One, AlphaSourceBlend = Blend.One, ColorDestinationBlend = Blend.Zero, AlphaDestinationBlend = Blend.Zero };
    public static readonly BlendState Additive = new BlendState { ColorSourceBlend = Blend.SourceAlpha, AlphaSourceBlend = Blend.SourceAlpha, ColorDestinationBlend = Blend.One, AlphaDestinationBlend = Blend.One };
    public static readonly BlendState NonPremultiplied = new BlendState { ColorSourceBlend = Blend.SourceAlpha, AlphaSourceBlend = Blend.SourceAlpha, ColorDestinationBlend = Blend.InverseSourceAlpha, AlphaDestinationBlend = Blend.InverseSourceAlpha };

    public Blend ColorSourceBlend { get; set; } = Blend.One;
    public Blend AlphaSourceBlend { get; set; } = Blend.One;
    public Blend ColorDestinationBlend { get; set; } = Blend.Zero;
    public Blend AlphaDestinationBlend { get; set; } = Blend.Zero;
    public BlendFunction ColorBlendFunction { get; set; }
    public BlendFunction AlphaBlendFunction { get; set; }
  }

  public class SamplerState
  {
    public static readonly SamplerState PointClamp = new SamplerState();
    public static readonly SamplerState LinearClamp = new SamplerState();
  }

  public class RasterizerState
  {
    public static readonly RasterizerState CullNone = new RasterizerState();
    public CullMode CullMode { get; set; } = CullMode.CullCounterClockwiseFace;
    public bool ScissorTestEnable { get; set; }
  }

  public class DepthStencilState { }

  public class EffectParameter
  {
    public void SetValue(Matrix value) { }
  }

  // Any parameter name exists and keeps the value set on it.
  public class EffectParameterCollection
  {
    readonly System.Collections.Generic.Dictionary<string, EffectParameter> parameters = new System.Collections.Generic.Dictionary<string, EffectParameter>();

    public EffectParameter this[string name]
    {
      get
      {
        EffectParameter p;
        if (!parameters.TryGetValue(name, out p))
          parameters[name] = p = new EffectParameter();
        return p;
      }
    }
  }

  public class EffectPass
  {
    public void Apply() { }
  }

  public class EffectPassCollection
  {
    static readonly EffectPass pass = new EffectPass();
    public EffectPass this[int index] => pass;
  }

  public class EffectTechnique
  {
    public EffectPassCollection Passes { get; } = new EffectPassCollection();
  }

  public class Effect : GraphicsResource
  {
    internal Effect(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }
    public EffectParameterCollection Parameters { get; } = new EffectParameterCollection();
    public EffectTechnique CurrentTechnique { get; } = new EffectTechnique();
  }

  public class AlphaTestEffect : Effect
  {
    public AlphaTestEffect(GraphicsDevice device) : base(device) { }
  }

  // Fixed metrics: every character is CharWidth wide, every line LineSpacing high.
  public class SpriteFont
  {
    const int CharWidth = 8;

    public int LineSpacing => 16;

    public Vector2 MeasureString(string text)
    {
      if (string.IsNullOrEmpty(text))
        return Vector2.Zero;
      var lines = text.Split('\n');
      int widest = 0;
      foreach (var line in lines)
        widest = Math.Max(widest, line.TrimEnd('\r').Length);
      return new Vector2(widest * CharWidth, lines.Length * LineSpacing);
    }
  }

  public class SpriteBatch : GraphicsResource
  {
    public SpriteBatch(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }

    public void Begin(SpriteSortMode sortMode = SpriteSortMode.Deferred, BlendState blendState = null, SamplerState samplerState = null,
      DepthStencilState depthStencilState = null, RasterizerState rasterizerState = null, Effect effect = null, Matrix transformMatrix = default) { }
    public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { }
    public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) { }
    public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { }
    public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation = 0, Vector2 origin = default,
      Vector2 scale = default, SpriteEffects effects = SpriteEffects.None, float layerDepth = 0) { }
    public void End() { }
  }
}
