using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
  /// <summary>
  /// Engine component that renders every window's camera viewports once per engine draw event and
  /// steps debug text and debug drawers.
  /// </summary>
  public class Graphics : EngineComponent
  {
    SpriteBatch Batch;
    BlendState Subtractive;
    BlendState Multiplicative;
    AlphaTestEffect AlphaTest;

    // Used to track all viewports for all windows during the frame.
    internal readonly Dictionary<VirtualWindow, List<CameraViewport>> ViewportsPerWindow 
      = new Dictionary<VirtualWindow, List<CameraViewport>>();

    public DebugText DebugText { get; private set; }
    public GraphicsDevice Device { get { return Engine.Owner.GraphicsDevice; } }
    PresentationParameters DeviceData { get { return Device.PresentationParameters; } }

    static Graphics()
    {
      // Set enum types.
      Factory.AddEnumType (typeof (SpriteEffects));
    }
    
    public override void Initialize()
    {
      base.Initialize();
      
      // Magic blend states.
      Subtractive = new BlendState();
      Subtractive.AlphaSourceBlend = BlendState.NonPremultiplied.AlphaSourceBlend;
      Subtractive.ColorSourceBlend = BlendState.NonPremultiplied.ColorSourceBlend;
      Subtractive.AlphaDestinationBlend = BlendState.NonPremultiplied.AlphaDestinationBlend;
      Subtractive.ColorDestinationBlend = BlendState.NonPremultiplied.ColorDestinationBlend;
      // With subtract as the function the result is source minus destination under the
      // non-premultiplied factors.
      Subtractive.ColorBlendFunction = BlendFunction.Subtract;
      Subtractive.AlphaBlendFunction = BlendFunction.Subtract;

      // Magic blend states.
      Multiplicative = new BlendState();
      // Source times destination color plus destination times source color, so each pass doubles
      // the product of the two colors.
      Multiplicative.AlphaSourceBlend = Blend.DestinationColor;
      Multiplicative.ColorSourceBlend = Blend.DestinationColor;
      Multiplicative.AlphaDestinationBlend = Blend.SourceColor;
      Multiplicative.ColorDestinationBlend = Blend.SourceColor;

      AlphaTest = new AlphaTestEffect(Device);

      // Create main sprite batch.
      Batch = new SpriteBatch(Device);

      // Create debug text drawer
      var assets = Engine.Get<Assets>();
      DebugText = new DebugText();

      // Rendering runs on the engine draw event; debug text timing runs on the update event.
      ConnectTo (Engine, Engine.Events.Draw, OnEngineDraw);
      ConnectTo (Engine, Engine.Events.Update, OnEngineUpdate);
    }

    /// <summary>
    /// Given a camera, viewport, and screen position, this function will return
    /// a ray from the camera in the direction of the mouse.
    /// </summary>
    public static Ray GetRay(ICamera camera, Viewport viewport, Vector2 viewportPixelPos)
    {
      // Without a camera there is nothing to unproject, so a ray from the origin along +Z is
      // returned.
      if (camera == null)
        return new Ray(Vector3.Zero, Vector3.UnitZ);

      Ray ray = new Ray();
      
      // Store Mouse?xy and Position.
      Vector3 mouseXy = new Vector3(viewportPixelPos.X, viewportPixelPos.Y, 0);
      // Depth 0 unprojects onto the near plane and depth 1 onto the far plane; the difference
      // between them gives the ray direction.
      Vector3 mouseXypos = new Vector3(viewportPixelPos.X, viewportPixelPos.Y, 1);

      // Compute projection matrices.
      var matrices = camera.ComputeMatrices(viewport.AspectRatio);
      
      // Ray's position will be the unprojemtion of mouseXy.
      Vector3 nearPoint = viewport.Unproject(mouseXy, 
                                             matrices.Projection, 
                                             matrices.View,
                                             Matrix.Identity);
      
      // Ray's direction will be the position subtracted from the position + mouse.
      Vector3 direction = viewport.Unproject(mouseXypos, 
                                             matrices.Projection, 
                                             matrices.View, 
                                             Matrix.Identity);

      // Normalize direction.
      ray.Direction = Vector3.Normalize(direction - nearPoint);
      
      // The near point becomes our position of ray.
      ray.Position = nearPoint;
      
      return ray;
    }
    
    /// <summary>
    /// Generates a ray in worldspace given a viewport and this camera. The viewport location
    /// is in screenspace pixels (so this means that (0, 0) is the upper left corner of the window = 
    /// os.mouse.x_px, os.mouse.y_px should work).
    /// </summary>
    public static Ray GetRay(ICamera camera, CameraViewport viewport, Vector2 viewportPixelPos)
    {
      // The letterboxed area is used because that is the region the camera actually renders into.
      return GetRay(camera, viewport.LetterboxedRenderArea, viewportPixelPos);
    }

    /// <summary>
    /// Generates a ray in worldspace given a viewport used with its camera. The viewport location
    /// is in screenspace pixels (so this means that (0, 0) is the upper left corner of the window = 
    /// os.mouse.x_px, os.mouse.y_px should work)
    /// </summary>
    public static Ray GetRay(CameraViewport viewport, Vector2 viewportPixelPos)
    {
      return GetRay (viewport.Camera, viewport, viewportPixelPos);
    }

    public static Ray GetRay(CameraViewport viewport, IntVec2 viewportPixelPos)
    {
      return GetRay (viewport, viewportPixelPos.ToVector2 ());
    }

    /// <summary>
    /// Calculates from where the ray will intersect a plane of 'depth' distance in 
    /// front of the camera for which it is created.
    /// </summary>
    public static Vector2 RayToDepthPlane(Ray ray, float depth)
    {
      // A plane with normal (0,0,1) and D = depth holds the points where z = -depth.
      Plane plane = new Plane(Vector3.Backward, depth);
      float? intersect = null;
      ray.Intersects(ref plane, out intersect);
      
      // If it fails, return wherever the ray is now since the plane was probably behind the ray.
      if (!intersect.HasValue)
        return new Vector2 (ray.Position.X, ray.Position.Y);

      // Only X and Y are kept; Z is the plane's depth and is dropped.
      Vector3 result = ray.Position + ray.Direction * intersect.Value;
      return new Vector2 (result.X, result.Y);
    }

    /// <summary>
    /// Renders one camera view into the current window, or into renderTarget when one is given;
    /// with lighting on, the scene is first drawn off-screen and composited afterwards.
    /// </summary>
    public void RenderViewport(CameraViewport viewport, Rectangle entireScreen, bool firstViewport, RenderTarget2D renderTarget)
    {

      if (!viewport.Visible)
        return;

      // A viewport draws only while its activity runs in the mode the viewport is bound to.
      if (viewport.OnlyRunInMode != viewport.Activity.RunMode)
        return;

      bool IsInEditor = viewport.Activity.RunMode == ActivityMode.Editor;

      var camera = viewport.Camera;

      if (camera == null)
        return;

      var graphics = viewport.Space.Get<GraphicsContainer>();
      if (graphics == null)
        return;

      // Setup for drawing a view.
      var oldViewport = viewport.LetterboxedRenderArea;

      // The letterboxed area is clipped to the window; a zero-sized result means the view is fully
      // off-screen.
      Rectangle rect = Rectangle.Intersect(oldViewport.Bounds, entireScreen);
      if (rect.Width == 0 || rect.Height == 0)
        return;

      Device.Viewport = new Viewport(rect);

      var half = new Vector2(viewport.LetterboxedRenderArea.Width / 2f, viewport.LetterboxedRenderArea.Height / 2f);
      var aspectRatio = (float)viewport.LetterboxedRenderArea.Width / viewport.LetterboxedRenderArea.Height;
      var data = new DrawInfo() { Batch = Batch, RenderArea = viewport.LetterboxedRenderArea.Bounds, Graphics = this };

      data.UnsyncedFrameTime = Engine.FrameTime;
      data.UnsyncedTime = Engine.TimeAlive;
      data.UnsyncedFrame = Engine.Frame;
      data.MultiplicativeColor = viewport.MultiplicativeColor;

      ActivityMode runMode = viewport.Space.Activity.RunMode;
      
      data.SnapToPixels = camera.SnapToPixels;

      var matrices = camera.ComputeMatrices(aspectRatio);

      // Y is negated because clip space has +y up and pixel space has +y down; for a 800x600 area,
      // clip (-1,1) maps to pixel (0,0) after the translation by half.
      var toViewportPixels = Matrix.CreateScale(viewport.LetterboxedRenderArea.Width / 2f,
                                                -viewport.LetterboxedRenderArea.Height / 2f,
                                                1);

      // Move everything down.
      toViewportPixels *= Matrix.CreateTranslation(new Vector3(half, 0));

      data.WorldToViewport = Matrix.Identity;
      data.WorldToViewport *= matrices.ViewProjection;
      data.WorldToViewport *= toViewportPixels;
      
      List<IDrawn> sortedDraws = new List<IDrawn>(graphics.Drawables);
      List<IDrawn> additiveLights = new List<IDrawn>();
      List<IDrawn> subtractiveLights = new List<IDrawn>();
      List<IDrawn> godRaysAffected = new List<IDrawn>();

      // Order is layer depth, then priority, then generated priority, so draws within a layer are
      // painted in a fixed order.
      sortedDraws.Sort((a, b) => 
      { 
        int cmp = a.LayerDepth.CompareTo(b.LayerDepth);
        if (cmp != 0) return cmp;
        cmp = a.Priority.CompareTo(b.Priority);
        if (cmp != 0) return cmp;
        return a.GeneratedPriority.CompareTo(b.GeneratedPriority);
      });

      Device.SetRenderTarget(renderTarget);
      Device.Viewport = new Viewport(rect);

      if (graphics.EnableLighting
          && runMode == ActivityMode.Game)
      {
        Device.SetRenderTarget(viewport.SceneTarget);
        // Only the first viewport clears the shared scene target, so later viewports in the same
        // window draw over it instead of erasing it.
        if (firstViewport)
          Device.Clear(ClearOptions.Target, Color.Black, 1, 0);
      }

      // Draw all other spatial objects.
      Batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, RasterizerState.CullNone, null, data.WorldToViewport);
      bool generateGodRays = graphics.EnableGodRays 
                             && graphics.GodRaysTint.ToVector3().LengthSquared() > 0.001f
                             && runMode == ActivityMode.Game;

      foreach (var drawn in sortedDraws)
      {
        // If we're in the editor, draw everything visible.
        if (!drawn.Visible || !drawn.Active || (drawn.OnlyInEditor && !IsInEditor))
          continue;

        // Lights are collected for the light pass instead of being drawn into the scene.
        if (drawn.Mode == DrawMode.AdditiveLight)
          additiveLights.Add(drawn);
        else if (drawn.Mode == DrawMode.SubtractiveLight)
          subtractiveLights.Add(drawn);
        else
        {
          // Only non-light drawables strictly between GodRaysMinZ and GodRaysMaxZ occlude god
          // rays.
          if (generateGodRays
              && drawn.LayerDepth > graphics.GodRaysMinZ
              && drawn.LayerDepth < graphics.GodRaysMaxZ)
          {
            godRaysAffected.Add(drawn);
          }

          drawn.Draw(ref data);
        }
      }
      
      Batch.End();

      // The scissor rectangle is set to the viewport so widgets drawn with the scissor raster
      // state are clipped to this view.
      Device.ScissorRectangle = Device.Viewport.Bounds;
      Batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, null, ScissorWidgetRasterState, null, data.WorldToViewport);

      foreach (var widget in graphics.Widgets)
        widget.Draw(data);

      Batch.End();

      if (graphics.EnableLighting 
          && runMode == ActivityMode.Game)
      {
        Device.SetRenderTarget(viewport.LightTarget);
        // The light target starts at the ambient color; additive lights raise it and subtractive
        // lights lower it.
        Device.Clear(ClearOptions.Target, graphics.AmbientLight, 1, 0);
        Batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, null, RasterizerState.CullNone, null, data.WorldToViewport);

        foreach (var drawn in additiveLights)
          drawn.Draw(ref data);

        Batch.End();

        // Now draw the subtractive lights.
        Batch.Begin(SpriteSortMode.Deferred, Subtractive, SamplerState.PointClamp, null, RasterizerState.CullNone, null, data.WorldToViewport);
        
        foreach (var drawn in subtractiveLights)
          drawn.Draw(ref data);

        Batch.End();

        if (generateGodRays)
        {
          // Draw the light layer (everything affected by lights) of the world black.
          // This will darken everything on the opaque god ray layer that is affected by lights.
          Device.SetRenderTarget(viewport.GodRayTarget);
          // The god ray target starts white, and occluders are drawn black over it, so only
          // unblocked areas emit rays.
          Device.Clear(ClearOptions.Target, Color.White, 1, 0);

          Batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, RasterizerState.CullNone, null, data.WorldToViewport);
          data.ColorOverride = Color.Black;

          foreach (var drawn in godRaysAffected)
            drawn.Draw(ref data);

          // The override is cleared so later draws of the same DrawInfo use their normal colors.
          data.ColorOverride = null;

          Batch.End();
        }
        
        // Draw the world unlit.
        Device.SetRenderTarget(renderTarget);

        // The viewport and scissor are set again after the render target change, since the
        // following draws rely on them.
        Device.Viewport = new Viewport(rect);
        Device.ScissorRectangle = oldViewport.Bounds;

        Batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
        Batch.Draw(viewport.SceneTarget, rect, Color.White);
        Batch.End();

        // Draw the lights and tint.
        Batch.Begin(SpriteSortMode.Immediate, Multiplicative);
        // The multiplicative blend doubles the product, so a 0.5 gray tint leaves the light map at
        // unit strength: 2 * 0.5 * light = light.
        Batch.Draw(viewport.LightTarget, rect, new Color(0.5f, 0.5f, 0.5f));
        Batch.End();

        // Draw god rays.
        if (generateGodRays)
        {
          Batch.Begin
          (
            SpriteSortMode.Immediate, 
            BlendState.Additive, 
            SamplerState.LinearClamp, 
            null, 
            RasterizerState.CullNone
          );

          // Each pass adds 1/iterations of the tint, so the passes sum to about the full tint;
          // with the default 30 passes each adds about 3.3%.
          float rayDivision = 1.0f / graphics.GodRaysIterations;
          Vector3 tint = graphics.GodRaysTint.ToVector3();
          // The scale grows linearly from 1 toward GodRaysTargetScale; with default 4 and 30
          // passes it rises by 0.1 per pass.
          float rayScale = (graphics.GodRaysTargetScale - 1) / graphics.GodRaysIterations;
          float scale = 1;

          for (int rayIndex = 0; rayIndex < graphics.GodRaysIterations; ++rayIndex)
          {
            // The cosine weight fades from 1 on the first pass toward 0 on the last, so the larger
            // copies are dimmer.
            float alpha = (float)Math.Cos((float)rayIndex / graphics.GodRaysIterations * Math.PI) * 0.5f + 0.5f;

            Color clr = new Color(rayDivision * tint * alpha);

            // Drawing with origin and position both at half scales each copy about the viewport
            // center.
            Batch.Draw
            (
              viewport.GodRayTarget, 
              half,
              null,
              clr,
              0,
              half, 
              scale,
              SpriteEffects.None,
              0
            );

            scale += rayScale;
          }

          Batch.End();
        }

      }

      // Debug draw.
      graphics.DebugDrawer.DrawAll(matrices.ViewProjection);
    }
    
    /// <summary>
    /// Projects an area's world rectangle, shrunk by its margins, into viewport pixels and clips it
    /// to the render area and device viewport.
    /// </summary>
    public static Rectangle GenerateGraphicRectangle(GraphicsArea area, Margin margins, DrawInfo info)
    {
      var min = -new Vector4(area.HalfDimensions, 0, 0);
      var max = new Vector4(area.HalfDimensions, 0, 0);

      min += new Vector4(area.Transform.Handle.WorldPosition, area.Transform.Handle.ZValue, 1);
      max += new Vector4(area.Transform.Handle.WorldPosition, area.Transform.Handle.ZValue, 1);

      min.X += margins.Left;
      // Bottom raises min.Y and Top lowers max.Y because world +y points up.
      min.Y += margins.Bottom;
      max.X -= margins.Right;
      max.Y -= margins.Top;

      // Warp the graphic rectangle from (0 -> width, 0 -> height) to (-1 -> 1, -1 -> 1).
      var newMin = Vector4.Transform(min, info.WorldToViewport);
      var newMax = Vector4.Transform(max, info.WorldToViewport);

      // Undo the perspective by dividing by w.
      newMin /= newMin.W;
      newMax /= newMax.W;

      // Determine the target rectangle.
      var rectSize = newMax - newMin;
      
      // The projection flips Y, so newMax.Y is the top pixel row and the height is the negated Y
      // extent.
      var result = Rectangle.Intersect(new Rectangle((int)newMin.X, (int)newMax.Y, (int)rectSize.X, (int)-rectSize.Y), info.RenderArea);
      return Rectangle.Intersect(result, info.Graphics.Device.Viewport.Bounds);
    }
    
    void OnEngineUpdate(EngineUpdateEvent e)
    {
      DebugText.Update(e.FrameTime);
    }

    void OnEngineDraw(EngineUpdateEvent e)
    {
      RenderAllWindows();
    }

    // See http://gamedev.stackexchange.com/a/49056 to see choice of which window is the 
    // main window.
    public void RenderAllWindows()
    {
      var game = Engine.Owner;

      // Secondary windows are drawn first and the main window last.
      foreach (var window in game.Windows)
      {
        if (!window.IsMainWindow)
          RenderWindow(window);
      }

      RenderWindow(game.MainWindow);

      // Step all debug drawers.
      foreach (var activity in Engine.Activities)
      {
        foreach (var space in activity.Spaces)
        {
          var graphics = space.Get<GraphicsContainer>();

          if (graphics != null && graphics.DebugDrawer != null)
            graphics.DebugDrawer.UpdateAll(Engine.FrameTime);
        }
      }
    }

    RasterizerState ScissorWidgetRasterState = new RasterizerState()
    {
      ScissorTestEnable = true,
      CullMode = CullMode.None
    };

    public void RenderWindow(VirtualWindow window)
    {
      // If the window isn't active, just skip it.
      if (!window.Active)
        return;

      // All viewports drawn to this window.
      var viewports = ViewportsPerWindow.GetOrDefault(window);

      // No viewports.
      if (viewports == null)
        return;

      var device = Device;

      // Now arrange the results onto our window.
      Rectangle entireScreen = Rectangle.Intersect(new Rectangle(0, 0, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight), window.TargetRectangle);

      device.SetRenderTarget(null);
      device.Viewport = new Viewport(entireScreen);
      device.ScissorRectangle = entireScreen;
      // The whole window region is cleared before any viewport draws into it.
      device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, Color.Black, 1, 0);

      bool isFirstViewport = true;

      // A stable sort keeps viewports of equal priority in the order they were added.
      viewports.StableSort((a, b) =>
                           {
                             return a.Priority.CompareTo(b.Priority);
                           });

      foreach (var viewport in viewports)
      {
        RenderViewport(viewport, entireScreen, isFirstViewport, null);
        isFirstViewport = false;
      }

      DebugText.Draw(Batch, true);

      if (!window.IsMainWindow)
      {
        if (window.OnScreenData == null)
        {
          // Without a screen data callback the window is presented directly through its own
          // handle.
          device.Present(entireScreen, entireScreen, window.Handle);
        }
        else
        {
          device.Present();

          // Width and height come from the whole back buffer, so the capture holds Width*Height
          // colors, not just the window rectangle.
          int pixelCount = device.PresentationParameters.BackBufferHeight * device.PresentationParameters.BackBufferWidth; 
          int width = device.PresentationParameters.BackBufferWidth;
          int height = device.PresentationParameters.BackBufferHeight;

          ScreenData curScreen = new ScreenData();
          curScreen.Colors = new Color[pixelCount];
          curScreen.Width = width;
          curScreen.Height = height;
          device.GetBackBufferData(curScreen.Colors, 0, pixelCount);

          window.OnScreenData(curScreen);
        }
      }
    }
  }

  /// <summary>
  /// Native declaration of the Win32 GetWindowRect call and its rectangle layout.
  /// </summary>
  public class User32
  {
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    public static extern System.IntPtr GetWindowRect(System.IntPtr hWnd, ref Rect rect);

    public struct Rect
    {
      public int left;
      public int top;
      public int right;
      public int bottom;
    }
  }
}
