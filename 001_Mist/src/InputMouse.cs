using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace Mist
{
  /// <summary>
  /// Mouse subsystem for raw mouse events.
  /// </summary>
  [AutoSerialize]
  public class InputMouse :EngineComponent
  {
    /// <summary>
    /// Events that this subsystem sends,
    /// which can be connected to.
    /// </summary>
    public static class Events
    {
      /// <summary>
      /// Sent when a mouse button is pressed.
      /// </summary>
      public static readonly Event<RawMouseEvent> RawMouseTriggered 
        = new Event<RawMouseEvent>();
      /// <summary>
      /// Sent while a mouse button is held.
      /// </summary>
      public static readonly Event<RawMouseEvent> RawMouseHeld 
        = new Event<RawMouseEvent>();
      /// <summary>
      /// Sent when a mouse button is released.
      /// </summary>
      public static readonly Event<RawMouseEvent> RawMouseReleased 
        = new Event<RawMouseEvent>();
      /// <summary>
      /// Sent when the mouse moves on the window.
      /// </summary>
      public static readonly Event<RawMouseEvent> RawMouseMoved 
        = new Event<RawMouseEvent>();
      /// <summary>
      /// Sent when the mouse scroll wheel changes.
      /// </summary>
      public static readonly Event<RawMouseEvent> RawMouseScrolled 
        = new Event<RawMouseEvent>();
    }

    /// <summary>
    /// Locks the cursor in place, allowing for delta movement.
    /// </summary>
    public bool Locked
    {
      // This reads the internal flag, so the getter and setter never disagree with the update
      // loop.
      get { return LockedInternal; }
      set
      {
        // Early out if we are going to set the same value
        if (value == LockedInternal)
          return;
        // Set the mouse to the center of the window before locking the mouse
        if (value)
          MoveToCenterOfWindow();

        // Make sure the mouse is still going to start out here...
        // And that the next change doesn't report any velocity
        NewState = Microsoft.Xna.Framework.Input.Mouse.GetState();
        LockedInternal = value;
      }
    }

    /// <summary>
    /// Controls the visibility of the mouse on the window.
    /// </summary>
    public bool Visible
    {
      get { return Engine.Owner.IsMouseVisible; }
      set { Engine.Owner.IsMouseVisible = value; }
    }

    public float ScrollDelta
    {
      get;
      private set;
    }

    public Microsoft.Xna.Framework.Input.MouseState State
    {
      get { return NewState; }
    }

    /// <summary>
    /// Position of the mouse (in window space).
    /// </summary>
    public IntVec2 PixelPosition
    {
      get { return new IntVec2(NewState.X, NewState.Y); }
    }
    /// <summary>
    /// Change of the mouse position.
    /// </summary>
    public IntVec2 PixelDelta
    {
      get { return new IntVec2(XDelta, YDelta); }
    }
    
    public override void Initialize()
    {
      base.Initialize();
      ConnectTo<EngineUpdateEvent>(Engine, Engine.Events.Update, OnEngineUpdate);
    }

    public  override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);
      Keyboard.RefreshSibling(info);
    }

    IntVec2 GetCenterOfWindow()
    {
      Microsoft.Xna.Framework.Rectangle clientBounds = Engine.Owner.Window.ClientBounds;
      // The centre is in window client coordinates, which is what Mouse.SetPosition expects.
      // Example: an 800x600 client area gives (400, 300).
      return new IntVec2(clientBounds.Width / 2, clientBounds.Height / 2);
    }

    void MoveToCenterOfWindow()
    {
      IntVec2 point = GetCenterOfWindow();
      Microsoft.Xna.Framework.Input.Mouse.SetPosition(point.X, point.Y);
    }

    internal void UpdateInteractions()
    {
      InputMouse mouse = Engine.Get<InputMouse>();

      // Don't change the mouse in the editor build
      if (Engine.Owner.IsEditor)
      {
        mouse.Visible = true;
        return;
      }

      // Make sure the interactions are sorted (this is not heavy, pretty much one compare)
      List<MouseInteraction> interactions = mouse.Interactions;
      // Sorting ascending and then walking from the end means the highest Priority is considered
      // first. List.Sort is not stable, so the order of equal priorities is not guaranteed.
      interactions.Sort((MouseInteraction a, MouseInteraction b) => {
        return a.Priority.CompareTo(b.Priority);
      });

      // Go through all interactions
      for (int i = interactions.Count - 1; i >= 0; --i)
      {
        MouseInteraction interaction = interactions[i];
        // Interactions on hidden viewports are skipped, which lets a lower-priority interaction
        // decide.
        if (interaction.Doodad.Get<CameraViewport>().Visible == false)
          continue;
        // The first visible interaction with an explicit setting wins; any other value falls
        // through to the next one.
        if (interaction.Visibility == MouseVisibility.Visible)
        {
          mouse.Visible = true;
          break;
        }
        else if (interaction.Visibility == MouseVisibility.Invisible)
        {
          mouse.Visible = false;
          break;
        }
      }

      // Go through all interactions
      for (int i = interactions.Count - 1; i >= 0; --i)
      {
        MouseInteraction interaction = interactions[i];
        if (interaction.Doodad.Get<CameraViewport>().Visible == false)
          continue;
        if (interaction.Locked == MouseLocked.Locked)
        {
          mouse.Locked = true;
          break;
        }
        else if (interaction.Locked == MouseLocked.Unlocked)
        {
          mouse.Locked = false;
          break;
        }
      }
    }

    void OnEngineUpdate(EngineUpdateEvent e)
    {
      // Don't get Mouse input if we don't have focus
      if (!Engine.Owner.IsActive)
      {
        LastFrameActive = false;
        // Losing focus releases the lock and shows the cursor; UpdateInteractions restores them
        // when focus returns.
        Locked = false;
        Visible = true;
        return;
      }

      // Refresh the interactions when focus is regained
      if (LastFrameActive != true)
        UpdateInteractions();
      LastFrameActive = true;

      // Reset/Clear deltas from previous frame
      XDelta = 0;
      YDelta = 0;

      // Get the new state of the mouse
      NewState = Microsoft.Xna.Framework.Input.Mouse.GetState();

      // Send events before updating the new state
      if (LockedInternal == false)
      {
        // While unlocked, the delta is the plain difference between consecutive polls.
        XDelta = NewState.X - OldState.X;
        YDelta = NewState.Y - OldState.Y;
      }
      else
      {
        // While locked, the cursor is snapped back to the centre, and the delta is the offset from
        // the centre before the snap. Example: a poll at (410, 300) with centre (400, 300) gives
        // XDelta 10.
        MoveToCenterOfWindow();

        // The mouse's new position (without locking)
        var unlockedPoint = Microsoft.Xna.Framework.Input.Mouse.GetState();
        XDelta += NewState.X - unlockedPoint.X;
        YDelta += NewState.Y - unlockedPoint.Y;
      }

      // One wheel notch is 120 units, so a delta of 240 gives 2.0, and 60 gives 0.5.
      ScrollDelta = ((NewState.ScrollWheelValue - OldState.ScrollWheelValue) / ScrollValuePerTick);

      // Every button is processed every frame, because Held is sent on each frame the button is
      // down.
      SendMouseButtonEvent(MouseButton.Left, OldState.LeftButton, NewState.LeftButton);
      SendMouseButtonEvent(MouseButton.Middle, OldState.MiddleButton, NewState.MiddleButton);
      SendMouseButtonEvent(MouseButton.Right, OldState.RightButton, NewState.RightButton);
      SendMouseButtonEvent(MouseButton.Back, OldState.XButton1, NewState.XButton1);
      SendMouseButtonEvent(MouseButton.Forward, OldState.XButton2, NewState.XButton2);

      if (ScrollDelta != 0)
        SendEvent(this, Events.RawMouseScrolled, CreateMouseEvent());
      if (XDelta != 0 || YDelta != 0)
        SendEvent(this, Events.RawMouseMoved, CreateMouseEvent());

      // Save old state
      OldState = NewState;
    }

    internal RawMouseEvent CreateMouseEvent()
    {
      var mouseEvent = new RawMouseEvent();
      mouseEvent.Position = new Microsoft.Xna.Framework.Vector2(NewState.X, NewState.Y);
      mouseEvent.Point = new Microsoft.Xna.Framework.Point(NewState.X, NewState.Y);
      mouseEvent.Delta = new Microsoft.Xna.Framework.Vector2(XDelta, YDelta);
      mouseEvent.XDelta = XDelta;
      mouseEvent.YDelta = YDelta;
      mouseEvent.LeftButtonDown = NewState.LeftButton == ButtonState.Pressed;
      mouseEvent.MiddleButtonDown = NewState.MiddleButton == ButtonState.Pressed;
      mouseEvent.RightButtonDown = NewState.RightButton == ButtonState.Pressed;
      mouseEvent.ScrollWheelDelta = ScrollDelta;
      mouseEvent.ScrollWheelIntegerDelta = (int)ScrollDelta;
      // A fractional scroll would truncate to zero, so it is rounded away from zero, giving 0.5 →
      // 1 and -0.5 → -1.
      if (mouseEvent.ScrollWheelIntegerDelta == 0 && mouseEvent.ScrollWheelDelta != 0)
      {
        if (mouseEvent.ScrollWheelDelta > 0)
          mouseEvent.ScrollWheelIntegerDelta = 1;
        else
          mouseEvent.ScrollWheelIntegerDelta = -1;
      }
      mouseEvent.Mouse = this;

      // There may not be a keyboard component in the game, which is a bit weird but possible
      var keyboard = Keyboard.Handle;
      // If there is no keyboard component, Modifiers keeps its default value.
      if (keyboard != null)
        mouseEvent.Modifiers = keyboard.GetModifiers();
      return mouseEvent;
    }

    void SendMouseButtonEvent(MouseButton button,
      ButtonState oldState, ButtonState newState)
    {
      RawMouseEvent mouseEvent = CreateMouseEvent();
      mouseEvent.Button = button;
      mouseEvent.IsButtonDown = (newState == ButtonState.Pressed);

      if (newState == ButtonState.Pressed)
      {
        // Unlike the keyboard, the mouse's first down frame sends both Triggered and Held.
        if (oldState == ButtonState.Released)
          SendEvent(this, Events.RawMouseTriggered, mouseEvent);
        SendEvent(this, Events.RawMouseHeld, mouseEvent);
      }
      else if (oldState == ButtonState.Pressed)
        SendEvent(this, Events.RawMouseReleased, mouseEvent);
    }
    
    Microsoft.Xna.Framework.Input.MouseState NewState = Microsoft.Xna.Framework.Input.Mouse.GetState();
    Microsoft.Xna.Framework.Input.MouseState OldState = Microsoft.Xna.Framework.Input.Mouse.GetState();

    ComponentHandle<InputKeyboard> Keyboard;

    int XDelta;
    int YDelta;

    bool LastFrameActive;

    const float ScrollValuePerTick = 120.0f;

    bool LockedInternal;

    internal List<MouseInteraction> Interactions = new List<MouseInteraction>();
  }

  /// <summary>
  /// Describes a mouse interaction where we can hide or lock the mouse (like a pause menu).
  /// </summary>
  [Dependency(typeof(CameraViewport))]
  public class MouseInteraction :DoodadComponent
  {
    /// <summary>
    /// What to do to the mouse.
    /// </summary>
    [Property]
    public MouseVisibility Visibility = MouseVisibility.Visible;
    /// <summary>
    /// What to do to the mouse.
    /// </summary>
    [Property]
    public MouseLocked Locked = MouseLocked.Unlocked;
    /// <summary>
    /// The interaction priority, higher priorities get all the mouse's attention,
    /// until it's destroyed or the visibility flag is unset. Ties are broken in
    /// favor of whatever is higher up in the doodad's hierarchy.
    /// </summary>
    [Property]
    public int Priority = 0;

    public override void Initialize()
    {
      base.Initialize();
      InputMouse mouse = Engine.Get<InputMouse>();
      mouse.Interactions.Add(this);
      // Registering a new interaction immediately reapplies the visibility and lock choice.
      mouse.UpdateInteractions();
      ConnectToSelf<ViewportEvent>(CameraViewport.Events.ViewportStateChanged, OnViewportStateChanged);
    }

    void OnViewportStateChanged(ViewportEvent e)
    {
      Engine.Get<InputMouse>().UpdateInteractions();
    }

    public override void Destroy()
    {
      base.Destroy();
      InputMouse mouse = Engine.Get<InputMouse>();
      // The interaction is removed before updating, so it no longer influences the mouse after it
      // is destroyed.
      mouse.Interactions.Remove(this);
      mouse.UpdateInteractions();
    }


    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);
      serializer.Member("Visibility", ref Visibility, MouseVisibility.Visible);
      serializer.Member("Locked", ref Locked, MouseLocked.Unlocked);
      serializer.Member("Priority", ref Priority, 0);
    }
  }

  /// <summary>
  /// Mouse event sent when a mouse button is pressed.
  /// Also contains the mouse's position.
  /// </summary>
  public class RawMouseEvent : BaseEvent<RawMouseEvent> 
  {
    /// <summary>
    /// Position of the mouse (in pixels).
    /// </summary>
    public Microsoft.Xna.Framework.Vector2 Position;
    public Microsoft.Xna.Framework.Point Point;
    /// <summary>
    /// Change of the mouse position.
    /// </summary>
    public Microsoft.Xna.Framework.Vector2 Delta;
    public int XDelta;
    public int YDelta;
    public float ScrollWheelDelta;
    public int ScrollWheelIntegerDelta;
    public KeyModifiers Modifiers;
    /// <summary>
    /// The button that this event happened on.
    /// </summary>
    public MouseButton Button;
    /// <summary>
    /// True if the button is down, false otherwise.
    /// </summary>
    public bool IsButtonDown;
    public InputMouse Mouse;
    public bool LeftButtonDown;
    public bool MiddleButtonDown;
    public bool RightButtonDown;
  }
}
