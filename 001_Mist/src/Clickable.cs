/*
 * Hit-tests the mouse against 2D doodads and turns raw mouse input into per-doodad and per-space
 * events. Each Clickable adds itself to its space's ClickableContainer, and each container adds
 * itself to the engine's ClickableUpdater, through handle found/lost callbacks. On every engine
 * update the updater collects the main window's viewports under the mouse, casts a ray through
 * each one and tests it against every registered clickable's box. It compares the hits with the
 * previous update's hits to send MouseEnter, MouseHover and MouseExit. Button and scroll input
 * goes to the spaces of those viewports and to the clickables hit on the last update.
 */
namespace Mist
{
  using Mist;
  using Microsoft.Xna.Framework;
  using System.Collections.Generic;

  /// <summary>
  /// Event payload built from a RawMouseEvent. The constructor copies only the input state; Hover,
  /// Ray, HitPosition and Aabb are set by GenerateEvent, and Viewport only on space-level events.
  /// </summary>
  public class ViewportMouseEvent : BaseEvent<ViewportMouseEvent>
  {
    public Vector2 Position;
    public Point Point;
    public Vector2 Delta;
    public int XDelta;
    public int YDelta;
    public float ScrollWheelDelta;
    public KeyModifiers Modifiers;
    public MouseButton Button;
    public bool IsButtonDown;
    public InputMouse Mouse;

    public bool LeftButtonDown;
    public bool MiddleButtonDown;
    public bool RightButtonDown;
    
    // The doodad that is hovered by the mouse. Can be null.
    public Doodad Hover;

    // REMAINED FOR COMPATIBILITY -----------
    // Viewport used for mouse events. Will be null if this event is not triggered from a
    // mouse event.
    public CameraViewport Viewport;

    // Ray Projected from the viewport. Will be null if this event is not triggered from a
    // mouse event.
    public Ray Ray;

    // Position the mouse hover in world space. Only valid when hover is not null.
    public Vector3 HitPosition;

    // Returns the bounding box for the widget this event is associated with. Only
    // valid when hover is not null.
    public BoundingBox Aabb;

    // Constructor
    public ViewportMouseEvent(RawMouseEvent e)
    {
      // Hover, Viewport, Ray, HitPosition and Aabb keep their default values here until the
      // updater fills them in.
      Position = e.Position;
      Point = e.Point;
      Delta = e.Delta;
      XDelta = e.XDelta;
      YDelta = e.YDelta;
      ScrollWheelDelta = e.ScrollWheelDelta;
      Modifiers = e.Modifiers;
      Button = e.Button;
      LeftButtonDown = e.LeftButtonDown;
      MiddleButtonDown = e.MiddleButtonDown;
      RightButtonDown = e.RightButtonDown;
      IsButtonDown = e.IsButtonDown;
      Mouse = e.Mouse;
    }
  }

  /// <summary>
  /// The GraphicsArea supplies the half dimensions that size this doodad's hit box.
  /// </summary>
  [Dependency(typeof(GraphicsArea))]
  public class Clickable : DoodadComponent
  {
    /// <summary>
    /// Enter and Exit go only to the clickable. Hover is sent to the clickable and, once per
    /// viewport, to the space. Triggered, Released and Scrolled go to the space and to the
    /// clickable's doodad.
    /// </summary>
    public static class Events
    {
      public static readonly Event<ViewportMouseEvent> MouseEnter = new Event<ViewportMouseEvent>();
      public static readonly Event<ViewportMouseEvent> MouseExit = new Event<ViewportMouseEvent>();
      public static readonly Event<ViewportMouseEvent> MouseHover = new Event<ViewportMouseEvent>();
      public static readonly Event<ViewportMouseEvent> MouseTriggered = new Event<ViewportMouseEvent>();
      public static readonly Event<ViewportMouseEvent> MouseReleased = new Event<ViewportMouseEvent>();
      public static readonly Event<ViewportMouseEvent> MouseScrolled = new Event<ViewportMouseEvent>();
    }

    /// <summary>
    /// Added on top of the area's full size, so half of it pads each side. An ExtendedArea of (10,
    /// 0) widens the hit box by 5 on the left and 5 on the right.
    /// </summary>
    [Property]
    public Vector2 ExtendedArea;
    /// <summary>
    /// This clickable's slot in its container's Clickables list, so that removal can use a
    /// swap-erase instead of a search.
    /// </summary>
    internal int IntrusiveIndex;
    ComponentHandle<ClickableContainer> Container;
    internal ComponentHandle<GraphicsArea> Area;
    internal ComponentHandle<Transform2D> Transform;
    public bool IsMouseOver { get; internal set; }

    public override void Initialize()
    {
      base.Initialize();
      Space.OnRefreshHandles += RefreshHandles;
      Container.OnFound += (ClickableContainer container) =>
      {
        // The index is read before Add, so it equals the slot the clickable lands in.
        IntrusiveIndex = container.Clickables.Count;
        container.Clickables.Add(this);
      };
      Container.OnLost += (ClickableContainer container) =>
      {
        // The clickable that SwapErase returns is given the removed one's index, so stored indices
        // keep matching list positions.
        container.Clickables.SwapErase(IntrusiveIndex).IntrusiveIndex = IntrusiveIndex;
      };
    }

    public override void Destroy()
    {
      base.Destroy();
      Container.Destroy();
      Space.OnRefreshHandles -= RefreshHandles;
    }

    public override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);
      // The container is found on the space; the area and transform are found on the same doodad.
      Container.RefreshRemote(info, Space);
      Area.RefreshSibling(info);
      Transform.RefreshSibling(info);
    }
    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);
      serializer.Member("ExtendedArea", ref ExtendedArea, Vector2.Zero);
    }
  }

  /// <summary>
  /// Per-space list of clickables that the updater scans. The container adds itself to the engine's
  /// updater when its handle resolves and removes itself when the handle is lost.
  /// </summary>
  public class ClickableContainer : SpaceComponent
  {
    ComponentHandle<ClickableUpdater> Updater;
    internal List<Clickable> Clickables = new List<Clickable>();

    public override void Initialize()
    {
      base.Initialize();
      Engine.OnRefreshHandles += RefreshHandles;
      Updater.OnFound += (ClickableUpdater updater) =>
      {
        updater.Containers.Add(this);
      };
      Updater.OnLost += (ClickableUpdater updater) =>
      {
        updater.Containers.Remove(this);
      };
    }

    public override void Destroy()
    {
      base.Destroy();
      Updater.Destroy();
      Engine.OnRefreshHandles -= RefreshHandles;
    }
    public override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);
      Updater.RefreshRemote(info, Engine);
    }
  }

  [Dependency(typeof(InputMouse))]
  [Dependency(typeof(Graphics))]
  public class ClickableUpdater : EngineComponent
  {
    ComponentHandle<Graphics> Graphics;
    ComponentHandle<InputMouse> Mouse;
    internal List<ClickableContainer> Containers = new List<ClickableContainer>();
    /// <summary>
    /// Clickables hit on the previous update, with their ray data. Used to tell entering from
    /// exiting and as the targets for button and scroll events.
    /// </summary>
    Dictionary<Clickable, RayInfo> MouseOverLastFrame = new Dictionary<Clickable, RayInfo>();
    /// <summary>
    /// Filled during each update and reused by SendSpaceEvents. Clicks therefore reach the
    /// viewports found on the last update, not ones recomputed at click time.
    /// </summary>
    List<ViewportInfo> TempViewportMouseIsOver = new List<ViewportInfo>();

    public override void Initialize()
    {
      base.Initialize();
      Engine.OnRefreshHandles += RefreshHandles;
      // All input arrives through the engine composition; the update callback does the
      // hit-testing.
      ConnectTo((Composition)Engine, InputMouse.Events.RawMouseTriggered, OnMouseTriggered);
      ConnectTo((Composition)Engine, InputMouse.Events.RawMouseReleased, OnMouseReleased);
      ConnectTo((Composition)Engine, InputMouse.Events.RawMouseScrolled, OnMouseScrolled);
      ConnectTo((Composition)Engine, Engine.Events.Update, OnEngineUpdate);
    }

    public override void Destroy()
    {
      base.Destroy();
      Engine.OnRefreshHandles -= RefreshHandles;
    }
    public override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);
      Graphics.RefreshRemote(info, Engine);
      Mouse.RefreshSibling(info);
    }

    struct RayInfo
    {
      public Ray Ray;
      public Vector3 HitPosition;
      public BoundingBox Aabb;
    }
    /// <summary>
    /// A null clickable gives a null Hover. A default RayInfo leaves HitPosition and Aabb at zero.
    /// </summary>
    static ViewportMouseEvent GenerateEvent(RawMouseEvent e, Clickable clickable, RayInfo info)
    {
      var result = new ViewportMouseEvent(e);
      result.Hover = clickable != null ? clickable.Doodad : null;
      result.Ray = info.Ray;
      result.HitPosition = info.HitPosition;
      result.Aabb = info.Aabb;
      return result;
    }

    void OnMouseScrolled(RawMouseEvent e)
    {
      SendMouseEvent(e, Clickable.Events.MouseScrolled);
    }

    void OnMouseTriggered(RawMouseEvent e)
    {
      SendMouseEvent(e, Clickable.Events.MouseTriggered);
    }

    void OnMouseReleased(RawMouseEvent e)
    {
      SendMouseEvent(e, Clickable.Events.MouseReleased);
    }

    /// <summary>
    /// Spaces receive the event before clickables, and nothing is sent while the updater is
    /// inactive.
    /// </summary>
    void SendMouseEvent(RawMouseEvent e, Event<ViewportMouseEvent> id)
    {
      if (Active == false)
        return;

      SendSpaceEvents(id, e);

      // Every clickable hit on the last update gets the event, so overlapping clickables all
      // receive the same click.
      foreach (var pair in MouseOverLastFrame)
      {
        var clickable = pair.Key;
        var rayInfo = pair.Value;
        if (clickable.IsAlive == false)
          continue;

        var doodad = clickable.Doodad;

        var widgetEvent = GenerateEvent(e, clickable, rayInfo);
        doodad.SendEvent(this, id, widgetEvent);
      }
    }

    /// <summary>
    /// Builds the filtered viewport list for the main window; if that window has no viewport list,
    /// it returns without clearing the previous result.
    /// </summary>
    void ComputeLayersMouseIsOver()
    {
      var mousePixelPosition = Mouse.Handle.PixelPosition;

      var windowViewports = Graphics.Handle.ViewportsPerWindow.GetOrDefault(Engine.Owner.MainWindow);
      if (windowViewports == null)
        return;

      TempViewportMouseIsOver.Clear();

      // Walks from the last viewport to the first, so later viewports come first in the result.
      // Both consumers stop at the first blocking viewport in this order.
      for (int i = windowViewports.Count - 1; i >= 0; --i)
      {
        var viewport = windowViewports[i];
        // A viewport is skipped unless its run mode matches its activity's current run mode.
        if (viewport.OnlyRunInMode != viewport.Activity.RunMode)
          continue;

        if (viewport.IsPositionInside(mousePixelPosition) == false)
          continue;

        if (viewport.Space.Paused || viewport.Visible == false)
          continue;

        // A space without a ClickableContainer has nothing to hit-test, so it is left out.
        var container = viewport.Space.Get<ClickableContainer>();
        if (container == null)
          continue;

        ViewportInfo info;
        info.Viewport = viewport;
        info.Container = container;
        TempViewportMouseIsOver.Add(info);
      }
    }

    struct ViewportInfo
    {
      public CameraViewport Viewport;
      public ClickableContainer Container;
    }

    void SendSpaceEvents(Event<ViewportMouseEvent> eventType, RawMouseEvent rawEvent)
    {
      var mousePixelPosition = Mouse.Handle.PixelPosition;
      foreach (var viewportPair in TempViewportMouseIsOver)
      {
        if (viewportPair.Viewport.IsAlive == false)
          continue;
        // The ray is rebuilt from the mouse position at the moment of the event.
        var ray = Mist.Graphics.GetRay(viewportPair.Viewport, mousePixelPosition);
        var widgetEvent = GenerateEvent(rawEvent, null, new RayInfo { Ray = ray});
        widgetEvent.Viewport = viewportPair.Viewport;

        viewportPair.Container.Space.SendEvent(this, eventType, widgetEvent);
        
        // A blocking viewport stops delivery, so viewports after it in the list get nothing.
        if (viewportPair.Viewport.Blocking)
          break;
      }
    }

    void OnEngineUpdate(EngineUpdateEvent e)
    {
      if (Active == false)
        return;

      var mousePixelPosition = Mouse.Handle.PixelPosition;
      
      // A fresh set each update; it replaces MouseOverLastFrame at the end.
      var mouseOverThisFrame = new Dictionary<Clickable, RayInfo>();
      var frame = Engine.Frame;

      // Snapshot of the current mouse state used for all per-frame events.
      var rawEvent = Engine.Get<InputMouse>().CreateMouseEvent();

      ComputeLayersMouseIsOver();

      foreach (var viewportPair in TempViewportMouseIsOver)
      {
        var viewport = viewportPair.Viewport;
        var container = viewportPair.Container;
        var ray = Mist.Graphics.GetRay(viewport, mousePixelPosition);

        // See if we are over any widgets
        foreach (var clickable in container.Clickables)
        {
          var area = clickable.Area.Handle;
          var transform = clickable.Transform.Handle;

          // Example: HalfDimensions (50, 20) and ExtendedArea (10, 4) give (55, 22). At
          // WorldPosition (100, 100) the box spans (45, 78) to (155, 122) at depth ZValue.
          // Rotation is not applied, so the box is axis aligned.
          var halfDimensions = area.HalfDimensions + (clickable.ExtendedArea / 2);
          var topLeft = transform.WorldPosition - halfDimensions;
          var bottomRight = transform.WorldPosition + halfDimensions;
          var z = transform.ZValue;
          var areaBounds = new BoundingBox(new Vector3(topLeft, z), new Vector3(bottomRight, z));
          // Ray.Intersects returns the distance along the ray, or null on a miss.
          var intersects = ray.Intersects(areaBounds);

          // If we didn't hit, move on to the next widget
          if (intersects == null)
            continue;

          // Converts the hit distance into a world-space point along the ray.
          var intersectionPoint = ray.Position + (ray.Direction * intersects.Value);
          mouseOverThisFrame.Add(clickable, new RayInfo { Ray = ray, HitPosition = intersectionPoint, Aabb = areaBounds });
        }

        // Send widget events
        {
          // The space's hover event is sent after its clickables are tested. A blocking viewport
          // then ends the loop, so later viewports are neither tested nor notified.
          var hoverEvent = GenerateEvent(rawEvent, null, new RayInfo { Ray = ray});
          hoverEvent.Viewport = viewport;
          container.Space.SendEvent(this, Clickable.Events.MouseHover, hoverEvent);

          if (viewport.Blocking)
            break;
        }

      }

      // A newly hit clickable receives MouseEnter before its first MouseHover; every hit clickable
      // gets MouseHover each update.
      foreach(var pair in mouseOverThisFrame)
      {
        var clickable = pair.Key;
        var rayInfo = pair.Value;

        if (clickable.IsAlive == false)
          continue;

        // Send mouse enter if we didn't previously hover
        if (MouseOverLastFrame.ContainsKey(clickable) == false)
        {
          clickable.SendEvent(this, Clickable.Events.MouseEnter, GenerateEvent(rawEvent, clickable, rayInfo));
          clickable.IsMouseOver = true;
        }

        var widgetEvent = GenerateEvent(rawEvent, clickable, rayInfo);
        clickable.SendEvent(this, Clickable.Events.MouseHover, widgetEvent);
      }

      // Find everything that no longer is being hovered to send the Mouse Exit event
      foreach (var pair in MouseOverLastFrame)
      {
        var clickable = pair.Key;
        var rayInfo = pair.Value;
        if (clickable.IsAlive == false)
          continue;

        if (mouseOverThisFrame.ContainsKey(clickable))
          continue;

        clickable.SendEvent(this, Clickable.Events.MouseExit, GenerateEvent(rawEvent, clickable, rayInfo));
        clickable.IsMouseOver = false;
      }

      MouseOverLastFrame.Clear();

      // This update's hits become the reference for the next update's enter/exit checks and for
      // button events until then.
      MouseOverLastFrame = mouseOverThisFrame;
    }
  }
}
