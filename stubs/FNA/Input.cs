// Stands in for the XNA 4.0 API (FNA): keyboard and mouse read from the game form, no game pads.
using System;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework
{
  public enum PlayerIndex { One, Two, Three, Four }
}

namespace Microsoft.Xna.Framework.Input
{
  // Windows virtual-key codes.
  public enum Keys
  {
    None = 0, Back = 8, Tab = 9, Enter = 13, Pause = 19, CapsLock = 20, Kana = 21, Kanji = 25, Escape = 27,
    ImeConvert = 28, ImeNoConvert = 29, Space = 32, PageUp = 33, PageDown = 34, End = 35, Home = 36,
    Left = 37, Up = 38, Right = 39, Down = 40, Select = 41, Print = 42, Execute = 43, PrintScreen = 44,
    Insert = 45, Delete = 46, Help = 47,
    D0 = 48, D1 = 49, D2 = 50, D3 = 51, D4 = 52, D5 = 53, D6 = 54, D7 = 55, D8 = 56, D9 = 57,
    A = 65, B = 66, C = 67, D = 68, E = 69, F = 70, G = 71, H = 72, I = 73, J = 74, K = 75, L = 76, M = 77,
    N = 78, O = 79, P = 80, Q = 81, R = 82, S = 83, T = 84, U = 85, V = 86, W = 87, X = 88, Y = 89, Z = 90,
    LeftWindows = 91, RightWindows = 92, Apps = 93, Sleep = 95,
    NumPad0 = 96, NumPad1 = 97, NumPad2 = 98, NumPad3 = 99, NumPad4 = 100, NumPad5 = 101, NumPad6 = 102,
    NumPad7 = 103, NumPad8 = 104, NumPad9 = 105, Multiply = 106, Add = 107, Separator = 108, Subtract = 109,
    Decimal = 110, Divide = 111,
    F1 = 112, F2 = 113, F3 = 114, F4 = 115, F5 = 116, F6 = 117, F7 = 118, F8 = 119, F9 = 120, F10 = 121,
    F11 = 122, F12 = 123, F13 = 124, F14 = 125, F15 = 126, F16 = 127, F17 = 128, F18 = 129, F19 = 130,
    F20 = 131, F21 = 132, F22 = 133, F23 = 134, F24 = 135, NumLock = 144, Scroll = 145,
    LeftShift = 160, RightShift = 161, LeftControl = 162, RightControl = 163, LeftAlt = 164, RightAlt = 165,
    BrowserBack = 166, BrowserForward = 167, BrowserRefresh = 168, BrowserStop = 169, BrowserSearch = 170,
    BrowserFavorites = 171, BrowserHome = 172, VolumeMute = 173, VolumeDown = 174, VolumeUp = 175,
    MediaNextTrack = 176, MediaPreviousTrack = 177, MediaStop = 178, MediaPlayPause = 179, LaunchMail = 180,
    SelectMedia = 181, LaunchApplication1 = 182, LaunchApplication2 = 183,
    OemSemicolon = 186, OemPlus = 187, OemComma = 188, OemMinus = 189, OemPeriod = 190, OemQuestion = 191,
    OemTilde = 192, ChatPadGreen = 202, ChatPadOrange = 203, OemOpenBrackets = 219, OemPipe = 220,
    OemCloseBrackets = 221, OemQuotes = 222, Oem8 = 223, OemBackslash = 226, ProcessKey = 229,
    OemCopy = 242, OemAuto = 243, OemEnlW = 244, Attn = 246, Crsel = 247, Exsel = 248, EraseEof = 249,
    Play = 250, Zoom = 251, Pa1 = 253, OemClear = 254,
  }

  [Flags]
  public enum Buttons
  {
    DPadUp = 1, Start = 16, LeftStick = 64, RightStick = 128, LeftShoulder = 256, RightShoulder = 512, A = 4096,
    X = 16384, Y = 32768,
  }

  public enum ButtonState { Released, Pressed }

  public unsafe struct KeyboardState
  {
    fixed ulong bits[4];

    public bool IsKeyDown(Keys key) { return (bits[(int)key >> 6 & 3] >> ((int)key & 63) & 1) != 0; }
    public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }

    internal void Set(int key, bool down)
    {
      ulong mask = 1UL << (key & 63);
      bits[key >> 6 & 3] = down ? bits[key >> 6 & 3] | mask : bits[key >> 6 & 3] & ~mask;
    }
  }

  // A key released in the same frame it went down stays down until the frame's update has seen it.
  public static class Keyboard
  {
    static KeyboardState state, released;

    public static KeyboardState GetState() { return state; }

    internal static void Attach(GameWindow.GameForm form)
    {
      form.KeyDown += (s, e) => { state.Set(Map(e.KeyCode, form.Current), true); released.Set(Map(e.KeyCode, form.Current), false); };
      form.KeyUp += (s, e) => released.Set(Map(e.KeyCode, form.Current), true);
      form.Deactivate += (s, e) => state = released = new KeyboardState();
    }

    internal static void Tick()
    {
      for (int key = 0; key < 256; key++)
        if (released.IsKeyDown((Keys)key))
          state.Set(key, false);
      released = new KeyboardState();
    }

    // The generic modifier codes stand for the left-hand keys, or the right-hand ones where the key
    // message says so; every other code is the same.
    static int Map(System.Windows.Forms.Keys key, Message message)
    {
      int right = IsRightHand(message) ? 1 : 0;
      switch (key)
      {
        case System.Windows.Forms.Keys.ShiftKey: return (int)Keys.LeftShift + right;
        case System.Windows.Forms.Keys.ControlKey: return (int)Keys.LeftControl + right;
        case System.Windows.Forms.Keys.Menu: return (int)Keys.LeftAlt + right;
        default: return (int)key & 255;
      }
    }

    // A key message's lParam holds the scan code in bits 16-23. On Windows the right Shift's is 0x36,
    // and bit 24 (extended key) marks the right Control and Alt. Under Mono on X11 the scan code is the
    // X key code: 62, 105 and 108 are the right Shift, Control and Alt.
    static bool IsRightHand(Message message)
    {
      long param = (long)message.LParam;
      int scan = (int)(param >> 16) & 255;
      if (Environment.OSVersion.Platform == PlatformID.Unix)
        return scan == 62 || scan == 105 || scan == 108;
      return scan == 0x36 || (param & 1L << 24) != 0;
    }
  }

  public struct MouseState
  {
    internal int x, y, wheel, buttons;

    public int X => x;
    public int Y => y;
    public int ScrollWheelValue => wheel;
    public ButtonState LeftButton => Get(1);
    public ButtonState RightButton => Get(2);
    public ButtonState MiddleButton => Get(4);
    public ButtonState XButton1 => Get(8);
    public ButtonState XButton2 => Get(16);
    ButtonState Get(int bit) { return (buttons & bit) != 0 ? ButtonState.Pressed : ButtonState.Released; }
  }

  // Like the keyboard, a button released in the frame it went down stays down for that frame's update.
  public static class Mouse
  {
    static MouseState state;
    static int released;
    static Form window;

    public static MouseState GetState() { return state; }

    public static void SetPosition(int x, int y)
    {
      state.x = x;
      state.y = y;
      if (window != null && window.Visible)
        Cursor.Position = window.PointToScreen(new System.Drawing.Point(x, y));
    }

    internal static void Attach(Form form)
    {
      window = form;
      form.MouseMove += (s, e) => { state.x = e.X; state.y = e.Y; };
      form.MouseWheel += (s, e) => state.wheel += e.Delta;
      // MouseButtons Left, Right, Middle, XButton1, XButton2 are the bits 20 to 24.
      form.MouseDown += (s, e) => { state.buttons |= (int)e.Button >> 20; released &= ~((int)e.Button >> 20); };
      form.MouseUp += (s, e) => released |= (int)e.Button >> 20;
    }

    internal static void Tick()
    {
      state.buttons &= ~released;
      released = 0;
    }
  }

  // No game pad is ever connected: every state is the released default.
  public static class GamePad
  {
    public static GamePadState GetState(PlayerIndex playerIndex) { return new GamePadState(); }
  }

  public struct GamePadState
  {
    public bool IsConnected => false;
    public GamePadButtons Buttons => new GamePadButtons();
    public GamePadDPad DPad => new GamePadDPad();
    public GamePadThumbSticks ThumbSticks => new GamePadThumbSticks();
    public GamePadTriggers Triggers => new GamePadTriggers();
    public bool IsButtonDown(Buttons button) { return false; }
  }

  public struct GamePadButtons
  {
    public ButtonState Start => ButtonState.Released;
  }

  public struct GamePadDPad
  {
    public ButtonState Up => ButtonState.Released;
    public ButtonState Down => ButtonState.Released;
    public ButtonState Left => ButtonState.Released;
    public ButtonState Right => ButtonState.Released;
  }

  public struct GamePadThumbSticks
  {
    public Vector2 Left => Vector2.Zero;
    public Vector2 Right => Vector2.Zero;
  }

  public struct GamePadTriggers
  {
    public float Left => 0;
    public float Right => 0;
  }
}
