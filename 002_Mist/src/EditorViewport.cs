/*
 * Hosts an engine render target inside a dockable editor window and turns that surface's input
 * into editor events. The constructor registers a VirtualWindow with the engine, embeds it through
 * ViewportForm and routes WinForms mouse events into SendMouseEvent, which fills an
 * EditorMouseEvent and raises the matching public event. Rendered frames arrive through
 * OnScreenData and are queued to the thread pool, where they are byte-swapped and painted onto the
 * form on its UI thread. SetupSpace finds or creates the space's EditorCamera doodad and points it
 * at this window. Until it runs, world positions cannot be computed, because
 * GetZeroPlaneMousePosition returns zero while CameraViewport is null.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using Mist;
using System.Windows;

namespace Mist
{
  public class EditorViewport : DockableWindow
  {
    public event EventHandler<EditorMouseEvent> OnMouseMove;
    public event EventHandler<EditorMouseEvent> OnMouseDown;
    public event EventHandler<EditorMouseEvent> OnMouseUp;
    public event EventHandler<EditorMouseEvent> OnMouseWheel;
    public event EventHandler<EditorMouseDropEvent> OnDragDrop;

    /// <summary>
    /// Null until SetupSpace has set CameraDoodad; after that, it is the camera doodad's
    /// Transform2D component.
    /// </summary>
    public Transform2D CameraTransform
    {
      get
      {
        if (CameraDoodad == null)
          return null;

        return CameraDoodad.Get<Transform2D>();
      }
    }

    /// <summary>
    /// Previous mouse position, used for PixelDelta and shared by all four mouse event kinds. It is
    /// null before the first event, so the first delta is zero.
    /// </summary>
    IntVec2? LastMousePosition = null;
    ViewportForm WpfForm;

    public VirtualWindow Window;
    public CameraViewport CameraViewport;
    public Doodad CameraDoodad;
    public ICamera Camera;

    /// <summary>
    /// The WinForms surface inside the WPF host; mouse input is read from it and frames are painted
    /// onto it.
    /// </summary>
    System.Windows.Forms.Form WindowsForm;

    public EditorViewport(EditorDockManager editorDock, string name) : base(editorDock, name)
    {
      VirtualWindow window = new VirtualWindow();
      Window = window;
      window.OnScreenData = OnScreenData;
      editorDock.Engine.Owner.Windows.Add(window);
      WpfForm = new ViewportForm(window);
      this.Content = WpfForm;
      WpfForm.AllowDrop = true;
      WpfForm.Focus();

      WpfForm.Panel.Drop += OnDrop;

      WindowsForm = WpfForm.WindowsForm;
      // When the cursor leaves while the WinForms surface holds focus, focus is handed back to the
      // WPF dock manager.
      WindowsForm.MouseLeave += new System.EventHandler((sender, e) =>
      {
        if (WindowsForm.Focused)
          this.EditorDock.DockManager.Focus();
      });

      WindowsForm.MouseDown += new System.Windows.Forms.MouseEventHandler((sender, e) =>
      {
        SendMouseEvent(e, MouseEventState.Down);
      });

      WindowsForm.MouseUp += new System.Windows.Forms.MouseEventHandler((sender, e) =>
      {
        SendMouseEvent(e, MouseEventState.Up);
      });

      WindowsForm.MouseMove += new System.Windows.Forms.MouseEventHandler((sender, e) =>
      {
        SendMouseEvent(e, MouseEventState.Moved);
      });

      WindowsForm.MouseWheel += new System.Windows.Forms.MouseEventHandler((sender, e) =>
      {
        SendMouseEvent(e, MouseEventState.Wheel);
      });
    }

    void SendMouseEvent(System.Windows.Forms.MouseEventArgs e, MouseEventState state)
    {
      // Delta example: a move from (10,20) to (13,18) gives PixelDelta (3,-2).
      IntVec2 position = new IntVec2(e.Location.X, e.Location.Y);
      IntVec2 delta = IntVec2.Zero;
      if (LastMousePosition.HasValue)
      {
        delta = position - LastMousePosition.Value;
      }
      LastMousePosition = position;
      EditorMouseEvent evt = new EditorMouseEvent();
      evt.PixelPosition = position;
      evt.PixelDelta = delta;
      // Wheel movement in notches: with the standard scroll delta of 120, an e.Delta of -240 gives
      // -2. Events that are not wheel events carry 0.
      evt.WheelDelta = (float)e.Delta / (float)System.Windows.Forms.SystemInformation.MouseWheelScrollDelta;
      evt.Clicks = e.Clicks;
      evt.ZeroPlaneMousePosition = GetZeroPlaneMousePosition(position);
      evt.Viewport = this;
      // Button is built with bitwise OR, so when several buttons are held at once, several bits
      // and flags are set.
      if (e.Button.HasFlag(System.Windows.Forms.MouseButtons.Left))
      {
        evt.LeftButton = true;
        evt.Button |= MouseButton.Left;
      }
      if (e.Button.HasFlag(System.Windows.Forms.MouseButtons.Right))
      {
        evt.RightButton = true;
        evt.Button |= MouseButton.Right;
      }
      if (e.Button.HasFlag(System.Windows.Forms.MouseButtons.Middle))
      {
        evt.MiddleButton = true;
        evt.Button |= MouseButton.Middle;
      }
      // Modifier state is read from the WPF keyboard at the moment the event is dispatched, not
      // from the WinForms event.
      evt.LeftShiftPressed = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift);
      evt.RightShiftPressed = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift);
      evt.LeftCtrlPressed = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl);
      evt.RightCtrlPressed = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl);
      evt.LeftAltPressed = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt);
      evt.RightAltPressed = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt);
      switch (state)
      {
        // On Down, focus and mouse capture are taken before listeners run, so moves outside the
        // control keep arriving during a drag. On Up, capture is released only after the listeners
        // have seen the event.
        case MouseEventState.Down:
          WindowsForm.Focus();
          WindowsForm.Focus();
          WindowsForm.Capture = true;
          if (OnMouseDown != null)
            OnMouseDown(this, evt);
          break;
        case MouseEventState.Up:
          WindowsForm.Focus();
          if (OnMouseUp != null)
            OnMouseUp(this, evt);
          WindowsForm.Capture = false;
          break;
        case MouseEventState.Moved:
          if (OnMouseMove != null)
            OnMouseMove(this, evt);
          break;
        case MouseEventState.Wheel:
          if (OnMouseWheel != null)
            OnMouseWheel(this, evt);
          break;
      }
    }

    /// <summary>
    /// Runs on a thread-pool thread. It swaps the first and third byte of each 4-byte pixel in
    /// place, turning RGBA into the BGRA order that GDI+ 32bpp formats expect. It then wraps that
    /// same buffer in a Bitmap and paints it at the form's origin on the form's UI thread.
    /// </summary>
    unsafe void ThreadScreenData(object data)
    {
      ScreenData datum = (ScreenData)data;
      int width = datum.Width;
      int height = datum.Height;
      IntPtr colors = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(datum.Colors, 0);
      byte* colorsPtr = (byte*)colors.ToPointer();
      // Assumes Colors holds at least width*height*4 bytes with rows packed tightly, matching the
      // stride of 4*width passed to the Bitmap.
      int numBytes = width * height * 4;
      for (int i = 0; i < numBytes; i += 4)
      {
        byte red = colorsPtr[i + 0];
        byte green = colorsPtr[i + 1];
        byte blue = colorsPtr[i + 2];
        byte alpha = colorsPtr[i + 3];

        colorsPtr[i + 0] = blue;
        colorsPtr[i + 1] = green;
        colorsPtr[i + 2] = red;
        colorsPtr[i + 3] = alpha;
      }
      System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height, 4 * width, System.Drawing.Imaging.PixelFormat.Format32bppRgb, colors);
      // Invoke blocks until the paint has finished, so the Dispose below comes after the bitmap's
      // last use.
      WindowsForm.Invoke(new System.Action(() =>
      {
        using (var graphics = WindowsForm.CreateGraphics())
        {
          graphics.DrawImage(bitmap, 0, 0);
        }
      }));
      bitmap.Dispose();
    }

    /// <summary>
    /// The byte conversion and the paint are moved off the caller's thread; each frame becomes its
    /// own work item.
    /// </summary>
    void OnScreenData(ScreenData data)
    {
      System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(ThreadScreenData), data);
    }

    /// <summary>
    /// Casts a ray through the pixel from the near depth (0) to the far depth (1), using the
    /// camera's view and projection for the viewport's aspect ratio, and returns the X,Y where the
    /// ray crosses Z=0. It returns Vector2.Zero if no camera viewport is set, or if the ray is
    /// parallel to the plane or points away from it. A miss therefore looks the same as a real hit
    /// at the origin.
    /// </summary>
    public Vector2 GetZeroPlaneMousePosition(IntVec2 pixelPosition)
    {
      if (CameraViewport == null)
        return Vector2.Zero;

      Viewport viewport = CameraViewport.WindowArea;
      CameraMatrices matrices = Camera.ComputeMatrices(viewport.AspectRatio);

      // Compute points near/far of the Z plane
      Vector3 near = new Vector3(pixelPosition.X, pixelPosition.Y, 0.0f);
      Vector3 far = new Vector3(pixelPosition.X, pixelPosition.Y, 1.0f);

      Vector3 nearPoint = viewport.Unproject(near, matrices.Projection, matrices.View, Matrix.Identity);
      Vector3 farPoint = viewport.Unproject(far, matrices.Projection, matrices.View, Matrix.Identity);

      // Construct a ray from the near to the far point and normalize it
      Ray mouseRay;
      mouseRay.Position = nearPoint;
      mouseRay.Direction = farPoint - nearPoint;
      // Normalizing makes the intersection distance a length along a unit direction, so Position +
      // Direction * distance lands on the plane.
      mouseRay.Direction.Normalize();

      // Construct a plane representing the Z=0 plane and see if the mouse ray intersects it
      Microsoft.Xna.Framework.Plane zeroPlane;
      zeroPlane.Normal = new Vector3(0.0f, 0.0f, 1.0f);
      // A normal of (0,0,1) with D of 0 describes the plane z = 0.
      zeroPlane.D = 0;
      float? zeroPlaneDistance = mouseRay.Intersects(zeroPlane);
      if (zeroPlaneDistance != null)
      {
        Vector3 zeroPlanePoint = mouseRay.Position + mouseRay.Direction * zeroPlaneDistance.Value;
        return new Vector2(zeroPlanePoint.X, zeroPlanePoint.Y);
      }
      else
        return Vector2.Zero;
    }

    /// <summary>
    /// Points the space's editor camera at this viewport and runs it in editor mode.
    /// </summary>
    public void SetupSpace(Space space)
    {
      // Camera and CameraViewport must both be set before GetZeroPlaneMousePosition uses them;
      // only CameraViewport is checked there for null.
      CameraDoodad = GetOrCreateCamera(space);
      Camera = CameraDoodad.Get<ICamera>();
      CameraViewport = CameraDoodad.Get<CameraViewport>();
      CameraViewport.OnlyRunInMode = ActivityMode.Editor;
      (CameraViewport).TargetWindow = this.Window;
    }

    /// <summary>
    /// Reuses a doodad named EditorCamera only if it has a CameraViewport. One without it is
    /// destroyed and replaced by a new instance of the Core\EditorCamera.doodad resource, which is
    /// renamed so the next lookup finds it.
    /// </summary>
    Doodad GetOrCreateCamera(Space space)
    {
      Doodad existing = space.FindDoodadByName("EditorCamera");
      if(existing != null && existing.Get<CameraViewport>() == null)
      {
        existing.Destroy();
        existing = null;
      }
      if(existing == null)
      {
        IHandle<CloneableResource<Doodad>> factory = space.Engine.Get<Assets>().LoadRequiredResource<CloneableResource<Doodad>>(@"Core\EditorCamera.doodad");
        Doodad camera = space.Create(factory);
        camera.Name = "EditorCamera";
        return camera;
      }
      else
        return existing;
    }

    /// <summary>
    /// Builds the drop event only when something is subscribed. The position comes from WPF
    /// relative to the panel and is truncated to whole pixels. LastMousePosition is not touched, so
    /// PixelDelta, the buttons, the wheel and the click count stay at their defaults.
    /// </summary>
    void OnDrop(object sender, System.Windows.DragEventArgs e)
    {
      if(OnDragDrop != null)
      {
        System.Windows.Point position = e.GetPosition(WpfForm.Panel);
        IntVec2 intPosition = new IntVec2((int)position.X, (int)position.Y);
        EditorMouseDropEvent evt = new EditorMouseDropEvent();
        evt.PixelPosition = intPosition;
        evt.ZeroPlaneMousePosition = GetZeroPlaneMousePosition(intPosition);
        evt.Viewport = this;
        evt.Drag = e;
        evt.LeftShiftPressed = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift);
        evt.RightShiftPressed = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift);
        evt.LeftCtrlPressed = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl);
        evt.RightCtrlPressed = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl);
        evt.LeftAltPressed = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt);
        evt.RightAltPressed = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt);
        OnDragDrop(this, evt);
      }
    }
  }
}
