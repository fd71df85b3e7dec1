// Stands in for the XNA 4.0 API (FNA): Game, its Windows Forms window and the device manager.
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
  public class Game : IDisposable
  {
    internal GraphicsDeviceManager Manager;
    bool exiting;

    public Game()
    {
      Window = new GameWindow();
      Content = new ContentManager();
      Keyboard.Attach(Window.Form);
      Mouse.Attach(Window.Form);
    }

    public GameWindow Window { get; }
    public ContentManager Content { get; }
    public GraphicsDevice GraphicsDevice { get; internal set; }
    public bool IsFixedTimeStep { set { } }
    public TimeSpan TargetElapsedTime { get; set; } = TimeSpan.FromTicks(166667);
    public TimeSpan InactiveSleepTime { get; set; } = TimeSpan.FromSeconds(0.02);
    public bool IsMouseVisible { get; set; }
    public bool IsActive => Window.Form.ContainsFocus;

    public void Run()
    {
      Manager?.ApplyChanges();
      Window.Form.Show();
      Window.Form.Activate();
      Initialize();
      var clock = Stopwatch.StartNew();
      TimeSpan last = TimeSpan.Zero, total = TimeSpan.Zero;
      while (!exiting && !Window.Closed)
      {
        Application.DoEvents();
        DynamicSoundEffectInstance.Pump();
        if (!IsActive && InactiveSleepTime > TimeSpan.Zero)
          Thread.Sleep(InactiveSleepTime);
        var now = clock.Elapsed;
        var step = now - last;
        last = now;
        total += step;
        Update(new GameTime(total, step, false));
        Keyboard.Tick();
        Mouse.Tick();
        if (exiting)
          break;
        Draw(new GameTime(total, step, false));
        // Vertical sync: the frame waits for the next 60 Hz refresh.
        var rest = now + TimeSpan.FromTicks(166667) - clock.Elapsed;
        if (Manager != null && Manager.SynchronizeWithVerticalRetrace && rest > TimeSpan.Zero)
          Thread.Sleep(rest);
      }
      OnExiting(this, EventArgs.Empty);
    }

    public void Exit() { exiting = true; }

    protected virtual void Initialize() { }
    protected virtual void Update(GameTime gameTime) { }
    protected virtual void Draw(GameTime gameTime) { }
    protected virtual void OnExiting(object sender, EventArgs args) { }

    public void Dispose()
    {
      GraphicsDevice?.Dispose();
      Window.Form.Dispose();
    }
  }

  public class GameTime
  {
    public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime, bool isRunningSlowly) { ElapsedGameTime = elapsedGameTime; }
    public TimeSpan ElapsedGameTime { get; }
  }

  public class GameWindow
  {
    internal class GameForm : Form
    {
      // The message being handled: its lParam tells KeyDown and KeyUp which Shift, Control or Alt it is.
      internal Message Current;

      // Arrows and Tab reach KeyDown instead of moving the focus.
      protected override bool IsInputKey(System.Windows.Forms.Keys keyData) { return true; }

      protected override void WndProc(ref Message m)
      {
        Current = m;
        base.WndProc(ref m);
      }
    }

    internal readonly GameForm Form = new GameForm { ClientSize = new System.Drawing.Size(800, 480) };
    internal bool Closed;

    internal GameWindow()
    {
      Form.FormClosed += (s, e) => Closed = true;
      Form.ClientSizeChanged += (s, e) => ClientSizeChanged?.Invoke(this, e);
      AllowUserResizing = false;
    }

    public IntPtr Handle => Form.Handle;
    public string Title { get { return Form.Text; } set { Form.Text = value; } }
    public Rectangle ClientBounds => new Rectangle(Form.Left, Form.Top, Form.ClientSize.Width, Form.ClientSize.Height);
    public event EventHandler<EventArgs> ClientSizeChanged;

    public bool AllowUserResizing
    {
      get { return Form.FormBorderStyle == FormBorderStyle.Sizable; }
      set { Form.FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle; Form.MaximizeBox = value; }
    }
  }

  public class GraphicsDeviceManager
  {
    readonly Game game;

    public GraphicsDeviceManager(Game game)
    {
      this.game = game;
      game.Manager = this;
    }

    public int PreferredBackBufferWidth { get; set; } = 800;
    public int PreferredBackBufferHeight { get; set; } = 480;
    public bool IsFullScreen { get; set; }
    public bool SynchronizeWithVerticalRetrace { get; set; } = true;
    public DepthFormat PreferredDepthStencilFormat { set { } }
    public GraphicsProfile GraphicsProfile { set { } }

    public void ApplyChanges()
    {
      if (game.GraphicsDevice == null)
        game.GraphicsDevice = new GraphicsDevice();
      var device = game.GraphicsDevice;
      device.PresentationParameters.BackBufferWidth = PreferredBackBufferWidth;
      device.PresentationParameters.BackBufferHeight = PreferredBackBufferHeight;
      device.SetRenderTarget(null);
      game.Window.Form.ClientSize = new System.Drawing.Size(PreferredBackBufferWidth, PreferredBackBufferHeight);
    }
  }
}
