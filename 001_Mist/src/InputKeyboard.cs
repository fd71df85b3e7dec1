using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Mist
{

/// <summary>
/// Keyboard events subsystem.
/// Handles mapping of XNA events to typed keyboard events,
/// input character control (repeat), etc.
/// </summary>
[AutoSerialize]
public class InputKeyboard :EngineComponent
{
  /// <summary>
  /// Events that this subsystem sends,
  /// which can be connected to.
  /// </summary>
  public static class Events
  {
    /// <summary>
    /// Sent once when a key is pressed,
    /// raw key values.
    /// </summary>
    public static readonly Event<RawKeyboardEvent> RawKeyTriggered 
      = new Event<RawKeyboardEvent>();
    /// <summary>
    /// Sent every update frame while a key is held down,
    /// raw key values.
    /// </summary>
    public static readonly Event<RawKeyboardEvent> RawKeyHeld 
      = new Event<RawKeyboardEvent>();
    /// <summary>
    /// Sent once when a key is released,
    /// raw key values.
    /// </summary>
    public static readonly Event<RawKeyboardEvent> RawKeyReleased 
      = new Event<RawKeyboardEvent>();
    /// <summary>
    /// Sent during pressed keys with the simulated key-repeat,
    /// typed key value.
    /// </summary>
    public static readonly Event<KeyTypedEvent> KeyTyped 
      = new Event<KeyTypedEvent>();
  }

  /// <summary>
  /// When true, typed events are expected to come from the OS and
  /// no typed events are simulated from the raw key state.
  /// </summary>
  public bool TypedEventsFromOsMessages;

  /// <summary>
  /// Reads the state captured by the last focused update, so it stays unchanged while the window is
  /// unfocused.
  /// </summary>
  public Microsoft.Xna.Framework.Input.KeyboardState State
  {
    get { return NewState; }
  }

  /// <summary>
  /// The delay in frames between a key being pressed and
  /// the first typed character being sent.
  /// Only used when simulating key repeat events.
  /// </summary>
  [Property]
  [AutoSerialize]
  public int SimulatedStartKeyRepeatFrames = 20;
  /// <summary>
  /// The time in frames between typed characters (on key-hold).
  /// Only used when simulating key repeat events.
  /// </summary>
  [Property]
  [AutoSerialize]
  public int SimulatedKeyRepeatFrames = 3;

  public override void Initialize()
  {
    base.Initialize();
    ConnectTo<EngineUpdateEvent>(Engine, Engine.Events.Update, OnEngineUpdate);
  }

  void OnEngineUpdate(EngineUpdateEvent e)
  {
    // Don't get keyboard input if we don't have focus
    if (!Engine.Owner.IsActive)
      return;

    // Polled once per update; every event below compares this snapshot against OldState, so
    // nothing else may overwrite NewState within the loop.
    NewState = Microsoft.Xna.Framework.Input.Keyboard.GetState();

    // Find all keys that are down or have been released.
    // The MonoGame Keyboard API doesn't send key events we send all these events.
    foreach (Microsoft.Xna.Framework.Input.Keys key in AllKeys)
    {
      if (NewState.IsKeyDown(key))
      {
        // OldState is set only at the end of a focused update, so a key held across a focus loss
        // is compared against the state from before the loss.
        if (OldState.IsKeyUp(key))
        {
          // First key-down
          KeyRepeatStartFrame = e.Frame;
          HasStartedRepeating = false;
          SendKeyEvent(key, Events.RawKeyTriggered);
          // Send special events before controlling character repeat strategy for a key-hold
          if (TypedEventsFromOsMessages == false)
          {
            // The first typed character is sent on the press itself; repeats begin only after the
            // start delay.
            SendUSKeyboardTypedEvent(key, false);
          }
        }
        else if (!TypedEventsFromOsMessages)
        {
          // Repeated key-press, check if we've passed the delay threshold.
          int repeatDelay = SimulatedStartKeyRepeatFrames;
          // After the first repeat the shorter interval applies. With the defaults 20 and 3, a key
          // held from frame 100 types at 100, 120, 123, 126 and so on.
          if (HasStartedRepeating)
            repeatDelay = SimulatedKeyRepeatFrames;

          // The comparison is >=, so a delay of 0 or less types on every frame the key is held.
          if (e.Frame - KeyRepeatStartFrame >= repeatDelay)
          {
            // The timer is reset so the next repeat is measured from this frame.
            KeyRepeatStartFrame = e.Frame;
            HasStartedRepeating = true;
            SendUSKeyboardTypedEvent(key, true);
          }
        }

        // A key is always held experienced during updates where it's pressed
        SendKeyEvent(key, Events.RawKeyHeld);
      }
      else if (OldState.IsKeyDown(key))
      {
        // Released is sent only on the first up frame after a down frame; it is not sent while the
        // key stays up.
        SendKeyEvent(key, Events.RawKeyReleased);
      }
    }

    // Shift olds state for next update
    OldState = NewState;
  }

  // This can be simulated by looking at
  // keys Left+Right Shift, Control and Alt.
  public KeyModifiers GetModifiers()
  {
    // The left and right variants of each modifier fold into a single flag, so callers cannot tell
    // which side is down.
    KeyModifiers modifiers = KeyModifiers.None;
    AddModifier(
      NewState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftShift) ||
      NewState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.RightShift),
      KeyModifiers.Shift, ref modifiers);
    AddModifier(
      NewState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftControl) ||
      NewState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.RightControl),
      KeyModifiers.Control, ref modifiers);
    AddModifier(
      NewState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftAlt) ||
      NewState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.RightAlt),
      KeyModifiers.Alt, ref modifiers);
    return modifiers;
  }
  
  static void AddModifier(bool value, KeyModifiers modifier, ref KeyModifiers modifiersOut)
  {
    if (value)
      modifiersOut |= modifier;
  }

  void SendKeyEvent(Microsoft.Xna.Framework.Input.Keys key, Event<RawKeyboardEvent> eventType)
  {
    var keyEvent = new RawKeyboardEvent();
    keyEvent.Key = key;
    keyEvent.Modifiers = GetModifiers();
    keyEvent.Keyboard = this;
    // The bool converts to 0 or 1, which maps to ButtonState Released or Pressed; Held and
    // Triggered events carry Pressed, and Released events carry Released.
    keyEvent.State = (ButtonState)Convert.ToInt32(NewState.IsKeyDown(key));
    SendEvent(this, eventType, keyEvent);
  }

  void SendSpecialTypedEvent(SpecialKey key, bool isRepeat)
  {
    var typeEvent = new KeyTypedEvent();
    typeEvent.Mode = KeyTypedModes.Special;
    typeEvent.Special = key;
    typeEvent.Modifiers = GetModifiers();
    typeEvent.IsRepeat = isRepeat;
    SendEvent(this, Events.KeyTyped, typeEvent);
  }

  void SendUnicodeTypedEvent(char character, bool isRepeat)
  {
    // A Control or Alt combination is treated as a shortcut, not as text, so no character is
    // produced.
    var modifiers = GetModifiers();
    // If Control or Alt is down, don't send unicode typed events
    if ((modifiers & (KeyModifiers.Control | KeyModifiers.Alt)) != 0)
      return;

    var typeEvent = new KeyTypedEvent();
    typeEvent.Mode = KeyTypedModes.UnicodeCharacter;
    typeEvent.Character = character;
    typeEvent.Modifiers = modifiers;
    typeEvent.IsRepeat = isRepeat;
    SendEvent(this, Events.KeyTyped, typeEvent);
  }

  void SendSpecialUnicodeTypedEvent(SpecialKey key, char character, bool isRepeat)
  {
    var modifiers = GetModifiers();
    // If Control or Alt is down, don't send unicode typed events
    if ((modifiers & (KeyModifiers.Control | KeyModifiers.Alt)) != 0)
      return;

    var typeEvent = new KeyTypedEvent();
    typeEvent.Mode = KeyTypedModes.UnicodeCharacter | KeyTypedModes.Special;
    typeEvent.Special = key;
    typeEvent.Character = character;
    // This reads the modifiers a second time; they come from the same NewState, so the value
    // matches the one checked above.
    typeEvent.Modifiers = GetModifiers();
    typeEvent.IsRepeat = isRepeat;
    SendEvent(this, Events.KeyTyped, typeEvent);
  }

  /// <summary>
  /// The mapping assumes a US layout, and keys not listed here produce no typed event at all.
  /// Example: Shift with OemComma gives '&lt;'.
  /// </summary>
  void SendUSKeyboardTypedEvent(Microsoft.Xna.Framework.Input.Keys key, bool isRepeat)
  {
    // Works only for the US keyboard layout (best we can do without extra char events)
    bool shiftDown = NewState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftShift) ||
      NewState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.RightShift);
    switch (key)
    {
      case Microsoft.Xna.Framework.Input.Keys.Back:
        SendSpecialTypedEvent(SpecialKey.Backspace, isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.Delete:
        SendSpecialTypedEvent(SpecialKey.Delete, isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.Enter:
        SendSpecialTypedEvent(SpecialKey.NewLine, isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.Left:
        SendSpecialTypedEvent(SpecialKey.Left, isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.Right:
        SendSpecialTypedEvent(SpecialKey.Right, isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.Up:
        SendSpecialTypedEvent(SpecialKey.Up, isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.Down:
        SendSpecialTypedEvent(SpecialKey.Down, isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.Home:
        SendSpecialTypedEvent(SpecialKey.Home, isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.End:
        SendSpecialTypedEvent(SpecialKey.End, isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.PageDown:
        SendSpecialTypedEvent(SpecialKey.PageDown, isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.PageUp:
        SendSpecialTypedEvent(SpecialKey.PageUp, isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.Tab:
        // Tab is sent as both a special key and the fallback character ' ', so a plain text field
        // still receives a space.
        SendSpecialUnicodeTypedEvent(SpecialKey.Tab, ' ', isRepeat);
        break;
      // Unicode
      case Microsoft.Xna.Framework.Input.Keys.Space:
        SendUnicodeTypedEvent(' ', isRepeat);
        break;
      // For MonoGame GTK/Windows Form
      case Microsoft.Xna.Framework.Input.Keys.OemPlus:
        SendUnicodeTypedEvent(shiftDown ? '+' : '=', isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.OemMinus:
        SendUnicodeTypedEvent(shiftDown ? '_' : '-', isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.OemOpenBrackets:
        SendUnicodeTypedEvent(shiftDown ? '{' : '[', isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.OemCloseBrackets:
        SendUnicodeTypedEvent(shiftDown ? '}' : ']', isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.OemPipe:
        SendUnicodeTypedEvent(shiftDown ? '|' : '\\', isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.OemBackslash:
        SendUnicodeTypedEvent(shiftDown ? '|' : '\\', isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.OemTilde:
        SendUnicodeTypedEvent(shiftDown ? '~' : '`', isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.OemSemicolon:
        SendUnicodeTypedEvent(shiftDown ? ':' : ';', isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.OemQuotes:
        SendUnicodeTypedEvent(shiftDown ? '"' : '\'', isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.OemComma:
        SendUnicodeTypedEvent(shiftDown ? '<' : ',', isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.OemPeriod:
        SendUnicodeTypedEvent(shiftDown ? '>' : '.', isRepeat);
        break;
      case Microsoft.Xna.Framework.Input.Keys.OemQuestion:
        SendUnicodeTypedEvent(shiftDown ? '?' : '/', isRepeat);
        break;
    }
    
    // Handle Alphabetic Keys (They're continuous within XNA)
    if (key >= Microsoft.Xna.Framework.Input.Keys.A && 
      key <= Microsoft.Xna.Framework.Input.Keys.Z)
    {
      // This relies on Keys.A through Keys.Z being contiguous. Example: Keys.C minus Keys.A is 2,
      // which gives 'c', or 'C' when Shift is down.
      char chr = (char)('a' + (char)(key - Microsoft.Xna.Framework.Input.Keys.A));
      SendUnicodeTypedEvent(
        shiftDown ? char.ToUpper(chr) : chr,
        isRepeat);
    }
    
    // Handle Numeric Keys (They're continuous within XNA)
    if (key >= Microsoft.Xna.Framework.Input.Keys.D0 && key <= Microsoft.Xna.Framework.Input.Keys.D9)
    {
      // This relies on Keys.D0 through Keys.D9 being contiguous. Example: Keys.D7 gives '7', or
      // '&' when Shift is down.
      char chr = (char)('0' + (char)(key - Microsoft.Xna.Framework.Input.Keys.D0));
      
      // Shifted number keys produce symbols
      if (shiftDown)
      {
        switch (key)
        {
          case Microsoft.Xna.Framework.Input.Keys.D0:
            chr = ')';
            break;
          case Microsoft.Xna.Framework.Input.Keys.D1:
            chr = '!';
            break;
          case Microsoft.Xna.Framework.Input.Keys.D2:
            chr = '@';
            break;
          case Microsoft.Xna.Framework.Input.Keys.D3:
            chr = '#';
            break;
          case Microsoft.Xna.Framework.Input.Keys.D4:
            chr = '$';
            break;
          case Microsoft.Xna.Framework.Input.Keys.D5:
            chr = '%';
            break;
          case Microsoft.Xna.Framework.Input.Keys.D6:
            chr = '^';
            break;
          case Microsoft.Xna.Framework.Input.Keys.D7:
            chr = '&';
            break;
          case Microsoft.Xna.Framework.Input.Keys.D8:
            chr = '*';
            break;
          case Microsoft.Xna.Framework.Input.Keys.D9:
            chr = '(';
            break;
        }
      }

      SendUnicodeTypedEvent(chr, isRepeat);
    }
  }

  /// <summary>
  /// Both states start from the same snapshot, so a key already down when the component is built
  /// produces no Triggered event.
  /// </summary>
  Microsoft.Xna.Framework.Input.KeyboardState NewState = Microsoft.Xna.Framework.Input.Keyboard.GetState();
  Microsoft.Xna.Framework.Input.KeyboardState OldState = Microsoft.Xna.Framework.Input.Keyboard.GetState();

  bool HasStartedRepeating;
  int KeyRepeatStartFrame;

  /// <summary>
  /// Every enum value is tested each update, including Keys.None.
  /// </summary>
  static readonly Microsoft.Xna.Framework.Input.Keys[] AllKeys = 
    (Microsoft.Xna.Framework.Input.Keys[])Enum.GetValues(typeof(Microsoft.Xna.Framework.Input.Keys));
}

/// <summary>
/// Called for key pressed events for a raw key, not ascii char.
/// </summary>
public class RawKeyboardEvent : BaseEvent<RawKeyboardEvent>
{
  public Microsoft.Xna.Framework.Input.Keys Key;
  public ButtonState State;
  public KeyModifiers Modifiers;
  /// <summary>
  /// The input buffer that this event was sent from.
  /// </summary>
  public InputKeyboard Keyboard;
}

/// <summary>
/// Sent when a key is typed, either as a special key or a unicode character.
/// </summary>
public class KeyTypedEvent : BaseEvent<KeyTypedEvent>
{
  /// <summary>
  /// The typing mode of this typed event, which controls what parts of the event are valid.
  /// </summary>
  public KeyTypedModes Mode;
  /// <summary>
  /// The special key that was pressed, only valid if Mode includes the
  /// Special flag.
  /// If Mode also contains UnicodeCharacter, then a fallback character is
  /// configured for then Special key, such as a Tab or Enter.
  /// This allows the Special key to still come through a unicode character input field.
  /// </summary>
  public SpecialKey Special;
  /// <summary>
  /// What unicode character this typed key was, only valid if Mode includes
  /// the UnicodeCharacter flag.
  /// </summary>
  public char Character;
  /// <summary>
  /// Holds a combination of all the modifiers (shift, control, alt) of all the held down keys
  /// at the time the character was typed.
  /// </summary>
  public KeyModifiers Modifiers;
  /// <summary>
  /// True if the typed key is the result of a simulated key-repeat.
  /// </summary>
  public bool IsRepeat;
}

}
