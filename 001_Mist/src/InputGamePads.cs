using System;
using System.Collections.Generic;

namespace Mist
{

/// <summary>
/// Manages GamePad connects and sending GamePad events.
/// </summary>
public class InputGamePads : EngineComponent
{
  /// <summary>
  /// Events that this subsystem sends,
  /// which can be connected to.
  /// </summary>
  public static class Events
  {
    /// <summary>
    /// Sent when a GamePad is pressed.
    /// </summary>
    public static readonly Event<RawGamePadEvent> RawGamePadTriggered 
      = new Event<RawGamePadEvent>();
    /// <summary>
    /// Sent while a GamePad is held down.
    /// </summary>
    public static readonly Event<RawGamePadEvent> RawGamePadHeld 
      = new Event<RawGamePadEvent>();
    /// <summary>
    /// Sent when a GamePad is released.
    /// </summary>
    public static readonly Event<RawGamePadEvent> RawGamePadReleased 
      = new Event<RawGamePadEvent>();
    /// <summary>
    /// Sent when a GamePad is connected.
    /// </summary>
    public static readonly Event<RawGamePadEvent> RawGamePadConnected 
      = new Event<RawGamePadEvent>();
    /// <summary>
    /// Sent when a GamePad is disconnected.
    /// </summary>
    public static readonly Event<RawGamePadEvent> RawGamePadDisconnected 
      = new Event<RawGamePadEvent>();
  }

  // For now keep this at 4, if there ever comes a need to support more GamePads some
  // code has to be updated, such as GetConnectedGamePad().
  public List<InputGamePad> GamePads = new List<InputGamePad>(4);

  List<Microsoft.Xna.Framework.Input.Buttons> ButtonValues = new List<Microsoft.Xna.Framework.Input.Buttons>();

  public override void Initialize()
  {
    base.Initialize();

    ConnectTo<EngineUpdateEvent>(Engine, Engine.Events.Update, OnEngineUpdate);

    // The slots 0 to 3 match the four values of XNA PlayerIndex; the cast in the update assumes
    // this range.
    for (int i = 0; i < 4; i++)
      GamePads.Add(new InputGamePad { Index = i });

    // The enum values are cached once so the per-frame loop avoids calling Enum.GetValues.
    foreach (Microsoft.Xna.Framework.Input.Buttons button in Enum.GetValues(typeof(Microsoft.Xna.Framework.Input.Buttons)))
      ButtonValues.Add(button);
  }

  /// <summary>
  /// Returns the gamepad at the index if it's connected else null.
  /// </summary>
  public InputGamePad GetConnectedGamePadOrNull(int index = 0)
  {
    // Only an upper bound is checked, so a negative index throws.
    if (index >= GamePads.Count)
      return null;

    var gamePad = GamePads[index];
    if (!gamePad.NewState.IsConnected)
      return null;

    return gamePad;
  }

  /// <summary>
  /// Returns the desired index of the gamepad if there is one configured.
  /// Otherwise returns gamepad 0.
  /// </summary>
  public InputGamePad GetGamePadSafe(int index)
  {
    // Out-of-range indexes fall back to pad 0, but a negative index still throws. The pad is
    // returned whether or not it is connected.
    if (index >= GamePads.Count)
      index = 0;
    return GamePads[index];
  }

  void OnEngineUpdate(EngineUpdateEvent e)
  {
    // Don't get GamePad input if we don't have focus
    if (!Engine.Owner.IsActive)
      return;

    // Go through all gamepads
    foreach (InputGamePad gamePad in GamePads)
    {
      // The states are shifted before polling, so the edge tests below compare consecutive focused
      // updates.
      gamePad.OldState = gamePad.NewState;
      gamePad.NewState = Microsoft.Xna.Framework.Input.GamePad.GetState((Microsoft.Xna.Framework.PlayerIndex)gamePad.Index);

      // Detect connection/disconnection
      if (gamePad.NewState.IsConnected && !gamePad.OldState.IsConnected)
        SendGamePadEvent(Events.RawGamePadConnected, gamePad, Microsoft.Xna.Framework.Input.Buttons.Start);
      else if (!gamePad.NewState.IsConnected && gamePad.OldState.IsConnected)
        SendGamePadEvent(Events.RawGamePadDisconnected, gamePad, Microsoft.Xna.Framework.Input.Buttons.Start);

      // Find down buttons
      foreach (Microsoft.Xna.Framework.Input.Buttons button in ButtonValues)
      {
        bool wasDownPreviously = gamePad.OldState.IsButtonDown(button);
        // The gamepad is down.
        if (gamePad.NewState.IsButtonDown(button))
        {
          // The gamepad was down and is still held
          if (wasDownPreviously)
            SendGamePadEvent(Events.RawGamePadHeld, gamePad, button);
          // The gamepad was up and is down
          else
            SendGamePadEvent(Events.RawGamePadTriggered, gamePad, button);
        }
        // The gamepad is up, test if it was down, and sends a released event.
        else if (wasDownPreviously)
          SendGamePadEvent(Events.RawGamePadReleased, gamePad, button);
      }
    }
  }

  void SendGamePadEvent(Event<RawGamePadEvent> eventId, InputGamePad gamePad, Microsoft.Xna.Framework.Input.Buttons button)
  {
    var gamePadEvent = new RawGamePadEvent();
    gamePadEvent.GamePad = gamePad;
    gamePadEvent.Button = button;
    // Send an event to all objects on the space, and on the individual gamepad.
    SendEvent(this, eventId, gamePadEvent);
    // The event is sent twice: once to listeners on this component and once to listeners on the
    // individual pad.
    gamePad.SendEvent(this, eventId, gamePadEvent);
  }
}

/// <summary>
/// A class holding information for an individual physical GamePad device.
/// Users are allowed to hold onto these and use unique mappings for each
/// GamePad. An example of this would be how GamePads share controls but
/// can all still control their own menu. Players would want to map their
/// GamePads to different characters.
/// </summary>
public class InputGamePad : EventHandler
{
  /// <summary>
  /// Identifier for this GamePad, 
  /// Used in Xna as PlayerIndex for gamepad 0, 1, 2, 3.
  /// </summary>
  public int Index;
  /// <summary>
  /// The current state of the GamePad, including thumbsticks, triggers.
  /// </summary>
  public Microsoft.Xna.Framework.Input.GamePadState NewState;
  /// <summary>
  /// The previous state of the GamePad, used to find when buttons are pressed or released.
  /// </summary>
  public Microsoft.Xna.Framework.Input.GamePadState OldState;
}

/// <summary>
/// Used internally to send out information about pressed,
/// held and released keys.
/// </summary>
public class RawGamePadEvent : BaseEvent<RawGamePadEvent> 
{
  /// <summary>
  /// The GamePad that this event happened on.
  /// </summary>
  public InputGamePad GamePad;
  /// <summary>
  /// The XnaGamePad button in the event, this can come from the primary
  /// 12 buttons, the direction pad, thumbstick buttons, or even triggers.
  /// </summary>
  public Microsoft.Xna.Framework.Input.Buttons Button;
}

}
