/*
 * Maps a camera onto a rectangle of a window and recomputes that rectangle, along with its three
 * same-sized render targets, whenever the window or the graphics settings change. Initialize
 * caches the graphics device, attaches to the first window and subscribes to settings changes.
 * Attaching a window registers this viewport in Graphics.ViewportsPerWindow and recomputes the
 * area at once. OnWindowClientSizeChanged letterboxes the window to the serialized aspect ratio,
 * derives the area from Size and Offset, and assigns LetterboxedRenderArea, whose setter rebuilds
 * the targets only when the rectangle differs. The queries, the camera lookup and the mouse
 * helpers all read that same area.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
  public class CameraViewport : DoodadComponent
  {
    /// <summary>
    /// Both events are sent on this component through SendEvent: ViewportSizeChanged after each
    /// recomputation of the area, and ViewportStateChanged when Visible flips.
    /// </summary>
    public static class Events
    {
      public static readonly Event<ViewportEvent> ViewportSizeChanged = new Event<ViewportEvent>(false);
      public static readonly Event<ViewportEvent> ViewportStateChanged = new Event<ViewportEvent>(false);
    }

    #region Properties: Not Serialized

    // Placed onto the render targets of everything that the viewport renders
    public RenderTarget2D SceneTarget;
    public RenderTarget2D LightTarget;
    public RenderTarget2D GodRayTarget;

    /// <summary>
    /// Cached in Initialize; it must be set before any window is attached, because attaching
    /// recomputes the area and the area setter reads Device.IsDisposed.
    /// </summary>
    private GraphicsDevice Device;

    public Viewport LetterboxedRenderArea
    {
      get { return RenderAreaInternal; }
      internal set
      {
        // Only position and size are compared, so an equal rectangle keeps the existing targets;
        // any difference disposes all three and allocates new ones at the new width and height.
        if (RenderAreaInternal.X != value.X ||
            RenderAreaInternal.Y != value.Y ||
            RenderAreaInternal.Width != value.Width ||
            RenderAreaInternal.Height != value.Height)
        {
          RenderAreaInternal = value;

          // All three targets are created together, so checking one of them covers the first
          // assignment, when none exist yet.
          if (SceneTarget != null)
          {
            SceneTarget.Dispose();
            LightTarget.Dispose();
            GodRayTarget.Dispose();
          }

          // When the device is already disposed, the old targets are released but no replacements
          // are created.
          if (!Device.IsDisposed)
          {
            SceneTarget = new RenderTarget2D(Device, value.Width, value.Height);
            LightTarget = new RenderTarget2D(Device, value.Width, value.Height);
            GodRayTarget = new RenderTarget2D(Device, value.Width, value.Height);
          }
        }
      }
    }

    public VirtualWindow TargetWindow
    {
      get { return TargetWindowInternal; }
      set
      {
        var lastWindow = TargetWindowInternal;
        var newWindow = value;

        // Reassigning the same window does nothing, so the size handler is never subscribed twice
        // and the viewport is never added twice to the per-window list.
        if (ReferenceEquals(newWindow, lastWindow))
          return;

        var graphics = Engine.Get<Graphics>();

        if (lastWindow != null)
        {
          // Detaching from the old window first stops its resize events and its per-window list
          // from reaching this viewport.
          lastWindow.OnSizeChanged -= OnWindowClientSizeChanged;
          graphics.ViewportsPerWindow[lastWindow].Remove(this);
        }

        TargetWindowInternal = newWindow;

        if (newWindow != null)
        {
          newWindow.OnSizeChanged += OnWindowClientSizeChanged;
          // Recomputes the area against the new window right away instead of waiting for its next
          // resize.
          OnWindowClientSizeChanged(newWindow, null);

          // If the OS Window handle for a particular camera viewport was changed.
          // Here we make sure that the viewport is correctly mapped to the right window
          graphics.ViewportsPerWindow.GetOrInsertNew(newWindow).Add(this);
        }
      }
    }
    #endregion
    #region Properties: Serialized

    [Property] public int Priority;
    [Property] public DoodadLink CameraLink;

    private bool InternalVisible;
    [Property] public bool Visible
    {
      get { return InternalVisible; }
      set
      {
        if(value != InternalVisible)
        {
          InternalVisible = value;

          var newEvent = new ViewportEvent();
          newEvent.Viewport = this;
          newEvent.PixelSize = PixelSize;
          newEvent.Visible = InternalVisible;

          SendEvent(this, Events.ViewportStateChanged, newEvent);
        }
      }
    }

    [Property] public bool Blocking;

    [Property]
    public Vector4 MultiplicativeColor;

    // allows enabling/disabling viewports for certain ActivityModes
    [Property]
    public ActivityMode OnlyRunInMode;


    [Property]
    public bool InPixels;

    [Property]
    public Vector2 Size;

    [Property]
    public Vector2 Offset;

    [Property]
    public bool FixedAspectRatio;

    /// <summary>
    /// Promoted, instead of being defined by the Window dimensions, aspect ratio
    /// is a property of the viewport.
    /// </summary>
    [Property]
    public float AspectWidth;

    /// <summary>
    /// Promoted, instead of being defined by the Window dimensions, aspect ratio
    /// is a property of the viewport.
    /// </summary>
    [Property]
    public float AspectHeight;

    private VirtualWindow TargetWindowInternal = null;


    #endregion
    #region Initialize/Destroy

    public override void Initialize()
    {
      base.Initialize();

      var graphics = Engine.Get<Graphics>();
      // The device must be cached before TargetWindow is assigned below, because that assignment
      // runs the size handler, which reaches the area setter.
      Device = graphics.Device;

      // window might not be initialized if no renderer was selected. But this is permissible.
      if(Engine.Owner.Windows.Count > 0)
        TargetWindow = Engine.Owner.Windows[0];

      // Update everything when the window client size changes
      Engine.Owner.GraphicsSettingsChanged += OnWindowClientSizeChanged;
      // Forces an initial size computation; it returns at once when no window was attached.
      OnWindowClientSizeChanged(null, null);
    }

    public override void Destroy()
    {
      base.Destroy();

      Engine.Owner.GraphicsSettingsChanged -= OnWindowClientSizeChanged;
      // Setting null unsubscribes from the window's resize event and removes this viewport from
      // the per-window list.
      TargetWindow = null;

      if (SceneTarget != null)
      {
        SceneTarget.Dispose();
        LightTarget.Dispose();
        GodRayTarget.Dispose();
      }
    }
    #endregion
    #region Queries

    public bool IsPositionInside(IntVec2 position)
    {
      // The test is half-open: with X = 10 and Width = 100, x values 10 through 109 are inside and
      // 110 is outside.
      if (position.X < LetterboxedRenderArea.X ||
          position.Y < LetterboxedRenderArea.Y ||
          position.X >= LetterboxedRenderArea.X + LetterboxedRenderArea.Width ||
          position.Y >= LetterboxedRenderArea.Y + LetterboxedRenderArea.Height)
        return false;

      return true;
    }

    #endregion



    #region Events
    void OnWindowClientSizeChanged(object sender, EventArgs e)
    {
      // Without a window there is nothing to measure, so the current area and targets stay as they
      // are.
      if (TargetWindowInternal == null)
        return;

      // Start from the current viewport area
      Viewport renderArea = LetterboxedRenderArea;

      Rectangle windowClientArea = TargetWindowInternal.TargetRectangle;
      // WindowArea records the full window rectangle before any letterboxing is applied.
      WindowArea = new Viewport(windowClientArea);

      int letterboxX = 0;
      int letterboxY = 0;

      // Fixed aspect ratio here
      if (FixedAspectRatio)
      {
        // Example: a 1920x1200 window has aspect 1.6, below 16:9's 1.78, so the else branch keeps
        // the width, shrinks the height to 1200 * (1.6 / 1.78) = 1080 and centers it with
        // letterboxY = 60. A 2560x1080 window (aspect 2.37) takes the first branch instead, giving
        // width 1920 and letterboxX = 320.
        float windowAspect = (float)windowClientArea.Width / windowClientArea.Height;
        float gameAspect = AspectWidth / AspectHeight;

        // When the game is narrower than the window, the bars go on the left and right; otherwise
        // they go on the top and bottom.
        if (gameAspect < windowAspect)
        {
          int newSize = (int)(windowClientArea.Width * (gameAspect / windowAspect));
          letterboxX = (windowClientArea.Width - newSize) / 2;
          windowClientArea.Width = newSize;
        }
        else
        {
          int newSize = (int)(windowClientArea.Height * (windowAspect / gameAspect));
          letterboxY = (windowClientArea.Height - newSize) / 2;
          windowClientArea.Height = newSize;
        }
      }

      // If the window has a size of 0, then the graphics device
      // will not accept our viewport
      if (windowClientArea.Width == 0 || windowClientArea.Height == 0)
        return;

      // Viewports can operate in pixels or relative units to their window.
      if (InPixels)
      {
        // In pixel mode, Size and Offset are truncated to int and used as they are; only the
        // letterbox shift is added, and the reduced window size does not clip them.
        int x = (int)Offset.X;
        int y = (int)Offset.Y;
        int width = (int)Size.X;
        int height = (int)Size.Y;

        renderArea.Width = width;
        renderArea.Height = height;
        renderArea.X = x + letterboxX;
        renderArea.Y = y + letterboxY;
        LetterboxedRenderArea = renderArea;
      }
      else
      {
        // In relative mode, Size and Offset are fractions of the letterboxed area: with 1920x1080,
        // Size (0.5, 1) and Offset (0.5, 0) give a 960x1080 area at X = 960 + letterboxX.
        int x = (int)(windowClientArea.Width * Offset.X);
        int y = (int)(windowClientArea.Height * Offset.Y);
        int width = (int)(windowClientArea.Width * Size.X);
        int height = (int)(windowClientArea.Height * Size.Y);

        renderArea.Width = width;
        renderArea.Height = height;
        renderArea.X = x + letterboxX;
        renderArea.Y = y + letterboxY;
        // The assignment rebuilds the targets only if the rectangle changed, but the size event
        // below is sent on every pass that gets this far.
        LetterboxedRenderArea = renderArea;
      }

      // Trigger the Size Change Event
      SendEvent(this, Events.ViewportSizeChanged, new ViewportEvent()
      {
        PixelSize = new IntVec2(renderArea.Width, renderArea.Height),
        Viewport = this,
      });
    }
    #endregion
    #region Description

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      // The defaults describe a full-window viewport (Size one, Offset zero) letterboxed to 16:9,
      // visible, blocking and active in game mode.
      serializer.Member("InPixels", ref InPixels, false);
      serializer.Member("Size", ref Size, Vector2.One);
      serializer.Member("Offset", ref Offset, Vector2.Zero);

      // Reading into the backing field bypasses the Visible setter, so no state event is sent
      // while serializing.
      serializer.Member("Visible", ref InternalVisible, true);
      serializer.Member("Blocking", ref Blocking, true);
      serializer.Member("OnlyRunInMode", ref OnlyRunInMode, ActivityMode.Game);
      serializer.Member("Priority", ref Priority, 0);

      serializer.Member<DoodadLink>("CameraLink", ref CameraLink, DoodadLink.Empty);

      serializer
          .Member("FixedAspectRatio", ref FixedAspectRatio, true);
      serializer
          .Member("AspectWidth", ref AspectWidth, 16f);
      serializer
          .Member("AspectHeight", ref AspectHeight, 9f);

      serializer.Member("MultiplicativeColor", ref MultiplicativeColor, Vector4.One);
    }
    #endregion

    /// <summary>
    /// Both rectangles start at 256x256 until the first size computation replaces them.
    /// </summary>
    private Viewport RenderAreaInternal = new Viewport(0, 0, 256, 256);
    public Viewport WindowArea = new Viewport(0, 0, 256, 256);



    public float AspectRatio
    {
      get 
      { 
        IntVec2 currentSize = this.PixelSize;
        // A zero height returns 1 instead of dividing.
        if (currentSize.Y != 0)
          return (float)currentSize.X / currentSize.Y;
        return 1;
      }
    }
      public IntVec2 PixelSize
      {
        get { Viewport viewport = this.LetterboxedRenderArea; return new IntVec2(viewport.Width, viewport.Height); }
      }

    public IntVec2 PixelOffset
    {
      get 
      { 
        Viewport viewport = this.LetterboxedRenderArea; 
        return new IntVec2(viewport.X,viewport.Y); 
      }
    }

    public ICamera Camera
    {
      get
      {
        // Returns null for an unattached component; otherwise a camera on the linked doodad takes
        // precedence over the owner lookup.
        if (Owner == null)
          return null;

        var link = CameraLink.Doodad;
        if (link != null)
        {
          var camera = link.Get<ICamera>();
          if (camera != null)
            return camera;
        }

        //Otherwise, perform a depth-first search through all our child spaces
        //And return the first camera that we find.
        return this.Owner.Get<ICamera>();
      }
    }


      public Ray GetPixelRay(IntVec2 pixelPosition)
      {
        // Ray construction is delegated to Graphics.GetRay with this viewport.
        return Graphics.GetRay(this, pixelPosition);
      }

      public Vector2 GetPixelDepthPosition(IntVec2 pixelPosition, float depth)
      {
        Ray ray = GetPixelRay(pixelPosition);
        // The ray is intersected with the plane at the given depth by Graphics.RayToDepthPlane.
        return Graphics.RayToDepthPlane(ray, depth);
      }

      public Ray GetMouseRay()
      {
        // Both mouse helpers read InputMouse.PixelPosition and pass it to the pixel-based methods.
        var mouse = Engine.Get<InputMouse>();
        return GetPixelRay(mouse.PixelPosition);
      }

      public Vector2 GetMouseDepthPosition(float depth)
      {
        var mouse = Engine.Get<InputMouse>();
        return GetPixelDepthPosition(mouse.PixelPosition, depth);
      }


      /// <summary>
      /// Returns the mouse position in Normalized Device Coordinates ([-1,1] in each axis)
      /// </summary>
      public Vector2 GetMouseNdc()
      {
        var mouse = Engine.Get<InputMouse>();

        Viewport renderRect = this.LetterboxedRenderArea;

        //Translate the mouse position the area of the viewport
        var x = mouse.PixelPosition.X - renderRect.X;
        var y = mouse.PixelPosition.Y - renderRect.Y;

        //Calculate a percentage where the mouse is positioned in the viewport.
        float xPercent = (float)x / (float)renderRect.Width;
        float yPercent = (float)y / (float)renderRect.Height;

        //Transform the percentage into NDC
        float xNdc = xPercent * 2 - 1;
        // Y is flipped because pixel rows grow downward while NDC Y grows upward. Example: with
        // the area at X = 100 and Width = 800, a mouse at x = 500 gives 0.5 and NDC 0, and the top
        // row gives yNdc = 1. Positions outside the area fall outside [-1, 1].
        float yNdc = (-yPercent) * 2 + 1;

        return new Vector2(xNdc, yNdc);
      }
  }
}
