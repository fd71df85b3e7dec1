using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using System.Diagnostics;
using Steamworks;
using System.Runtime.CompilerServices;

namespace Mist
{
  // Base main game class
  public class MistGame : Game
  {
    public static string Name = "Pixel Sand";

    /// <summary>
    /// Passed to RestartAppIfNecessary only after Steam initializes; a zero app id is left as it
    /// stands here.
    /// </summary>
    private const uint SteamAppId = 0;

    public MistGame(bool isEditor)
    {
      if (BuildUtilities.CurrentBuild == BuildType.Steam)
      {
        // On failure the build drops to Normal, so every later Steam call (callbacks, shutdown) is
        // skipped for the rest of the run.
        if (SteamAPI.InitSafe() == true)
        {
          // Make sure the user has the correct app id. When testing builds will actually run a different .exe with a specific ID.
          SteamAPI.RestartAppIfNecessary(new AppId_t(SteamAppId));
        }
        else
        {
          // If anything failed we just switch it to a normal build to be safe
          BuildUtilities.CurrentBuild = BuildType.Normal;
          DebugEx.DoNotify("Steam", "Unable to initialize Steamworks, are you logged in to Steam?", NotifyMode.Critical);
        }
      }

      // Elevate the current thread priority so it doesn't stutter as much
      Thread.CurrentThread.Priority = ThreadPriority.Highest;

      // Copy the engine's default options
      var oldOptions = Path.Combine(AssetDirectories.TemplatesDirectory, "Options");
      var newOptions = Path.Combine(AssetDirectories.UserDirectory, "Options");
      // Template options are copied into the user directory before anything reads them; the two
      // flags are passed as CopyDirectory defines them.
      BuildUtilities.CopyDirectory(oldOptions, newOptions, true, false);
      
      // Give the main thread a nice name
      Thread.CurrentThread.Name = "MainThread";

      // Startup things:
      // Register all of our factory classes such as Components and Resources.
      // Initialize all engine event listening.
      StartupTime.Start();
      // Factories are registered before the engine file is deserialized in Initialize, which needs
      // the registered types.
      Factory.RegisterAll();
      // With a debugger attached no crash reporter is made, and OnBadState breaks into the
      // debugger instead.
      if (Debugger.IsAttached == false)
      {
        CrashReporter = new CrashHandler();
        BadState.OnBadState += (exception, firstTime, clues) =>
        {
          CrashReporter.SubmitHandledCrashReport(exception);
        };
      }

      // Grab and update all of our command line options
      var args = Environment.GetCommandLineArgs();
      UpdateCommandLine(args);

      // Subscribed after the crash reporter handler, so a bad state is reported first and then
      // shown on screen.
      BadState.OnBadState += OnBadState;

      // We aren't using XNA's fixed time step system
      IsFixedTimeStep = false;

      // Is this the editor (as opposed to the game the player is running)
      IsEditor = isEditor;

      // FromHandle returns null when the window is not a Windows Forms control, so the minimum
      // size is then skipped.
      var baseForm = (Control.FromHandle(WindowHelper.GetCrossPlatformWindowHandle(Window)) as Form);
      if (baseForm != null)
      {
        // Setup some basic things about the window
        baseForm.MinimumSize = new System.Drawing.Size(200, 200);
      }

      // Zero keeps the loop from sleeping while the window is unfocused, so the game never slows
      // in the background.
      InactiveSleepTime = TimeSpan.Zero;

      // Create a new device manager
      DeviceManager = new GraphicsDeviceManager(this);
      DeviceManager.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;

      DeviceManager.GraphicsProfile = GraphicsProfile.Reach;
      // Stores the starting values so the first ApplyGraphicsChanges only applies real changes.
      UpdateGraphicsValues();

      // Setup the window and make sure the user can resize the window
      Window.AllowUserResizing = true;
      Window.Title = Name;
      Window.ClientSizeChanged += Window_ClientSizeChanged;

      // Add our initial window to our window list and set it up
      Windows.Add(MainWindow);

      // The main window's target rectangle follows the client bounds and is refreshed on every
      // resize or graphics change.
      UpdateMainWindow();

      IsMouseVisible = true;
    }

    public void UpdateCommandLine(string[] args)
    {
      VideoRecordingMode = args.Contains("-VideoRecordingMode");
      NetworkingTestMode = args.Contains("-NetworkingTestMode");
      CheatsEnabled = args.Contains("-CheatsEnabled");
      DrawBadState = args.Contains("-DrawBadState");
      // Stops one short of the end because each value option reads the next argument; a trailing
      // "-Level" with no value is ignored.
      for (int i = 0; i < args.Length - 1; ++i)
      {
        if (args[i] == "-Connect")
          ConnectString = args[i + 1];
        else if (args[i] == "-MultiplayerLevel")
          MultiplayerLevelString = args[i + 1];
        else if (args[i] == "-Level")
          LevelString = args[i + 1];
      }
    }

    /// <summary>
    /// Hides Game.IsActive rather than overriding it, so only callers typed as MistGame see the
    /// focus-based value.
    /// </summary>
    public bool IsActive
    {
      get
      {
        var managedForm = Control.FromHandle(WindowHelper.GetCrossPlatformWindowHandle(Window));
        if (managedForm != null)
        {
          // Uses keyboard focus of the form, which can be false while the window is still the
          // foreground window.
          return managedForm.Focused;
        }
        return base.IsActive;
      }
    }

    /// <summary>
    /// Raised when one of the graphical values (screenMode, fullscreen, resolution, or vsync) has changed
    /// </summary>
    public event EventHandler<EventArgs> GraphicsSettingsChanged;

    protected override void OnExiting(Object sender, EventArgs args)
    {
      // We call this first because it needs to tell the engine thread to exit, then the engine thread will safely call Exit() every script thread to prevent
      // OS errors about a thread not existing.
      base.OnExiting(sender, args);

      // Only exit the engine's thread after MockGame's Exit() function is called. This way we won't get annoying errors when
      // shutting down (especially when running multiple instances of MockGame like with the server and client running at once)
      Engine.Shutdown();
      // Kill ends the process here, so Exit, IsExiting and SteamAPI.Shutdown below are not
      // reached.
      Engine.Destroy();
      System.Diagnostics.Process.GetCurrentProcess().Kill();

      Exit();
      IsExiting = true;

      if (BuildUtilities.CurrentBuild == BuildType.Steam)
      {
        SteamAPI.Shutdown();
      }
    }

    public bool IsEditor = false;
    public bool IsTestingGame = false;

    public bool IsExiting = false;

    public bool ShowFps = false;

    // GraphicsDeviceManger for the main game.
    public GraphicsDeviceManager DeviceManager;
    // Batch for drawing sprites.
    public SpriteBatch Sprites;
    // Default game font.
    public SpriteFont DefaultFont;

    // Our engine.
    public Engine Engine;

    /// <summary>
    /// Guards MainDraw against reentry, since the editor loop in Update also calls it.
    /// </summary>
    private bool InDraw = false;

    private Stopwatch StartupTime = new Stopwatch();

    // List of all virtual windows
    public List<VirtualWindow>    Windows      = new List<VirtualWindow>();
    public VirtualWindow          MainWindow   = new VirtualWindow();

    // The following modes are enabled to passthrough left over functionality \ debug things that we can't really remove.
    // Because of this it's unlikely you can use most of these as they're not fully integrated with the base engine.
    public bool VideoRecordingMode  = false;
    public bool NetworkingTestMode  = false;
    public bool CheatsEnabled       = false;
    public bool DrawBadState        = false;

    // Special things for networking
    public string                 ConnectString;
    public string                 MultiplayerLevelString;
    public string                 LevelString;

    // The following graphical values are here to mainly detect when we need to refresh the output window.
    // Unfortunately it's not good at knowing what gets set to right values (such as when we switch to fullscreen it doesn't check for errors, but it does this check.
    // Because of this it would call on the refresh to often, so we cache the old values and compare \ detect)
    // Unlike the title checking we don't call this one as often since it's more likely that the user will notice a frame hitch if we call it too often.
    private bool                  LastVSync          = false;
    private bool                  LastFullScreen     = false;
    private int                   LastBufferWidth    = 0;
    private int                   LastBufferHeight   = 0;
    private int DrawFrame = 0;
    private CrashHandler CrashReporter;
    public bool PauseUpdateOnInactive = false;

    void UpdateGraphicsValues()
    {
      LastVSync          = DeviceManager.SynchronizeWithVerticalRetrace;
      LastFullScreen     = DeviceManager.IsFullScreen;
      LastBufferWidth    = DeviceManager.PreferredBackBufferWidth;
      LastBufferHeight   = DeviceManager.PreferredBackBufferHeight;
    }

    /// <summary>
    /// Compares the preferred values against the last applied ones so ApplyChanges, which can stall
    /// a frame, runs only on a real change.
    /// </summary>
    bool HasAnyGraphicalValueChanged()
    {
      // Check each graphical value
      if (LastVSync != DeviceManager.SynchronizeWithVerticalRetrace)  return true;
      if (LastFullScreen != DeviceManager.IsFullScreen)               return true;
      if (LastBufferWidth != DeviceManager.PreferredBackBufferWidth)  return true;
      if (LastBufferHeight != DeviceManager.PreferredBackBufferHeight)return true;
      return false;
    }

    public void ApplyGraphicsChanges()
    {
      // Only update the graphics graphical values have changed
      if (HasAnyGraphicalValueChanged())
      {
        DeviceManager.ApplyChanges();
        UpdateMainWindow();
        UpdateGraphicsValues();

        // Tell anyone that the graphics settings have changed
        if (GraphicsSettingsChanged != null)
          GraphicsSettingsChanged(null, null);
      }
    }

    void Window_ClientSizeChanged(Object sender, EventArgs e)
    {
      UpdateMainWindow();
      
      if(MainWindow.OnSizeChanged != null)
        MainWindow.OnSizeChanged(MainWindow, e);
    }

    void UpdateMainWindow()
    {
      MainWindow.IsMainWindow = true;
      MainWindow.TargetRectangle.X = 0;
      MainWindow.TargetRectangle.Y = 0;
      MainWindow.TargetRectangle.Width = Window.ClientBounds.Width;
      MainWindow.TargetRectangle.Height = Window.ClientBounds.Height;
    }

    /// When game is initialized.
    protected override void Initialize()
    {
      base.Initialize();

      // Setup our main window and sprite batch, then load the engine and the default font.
      UpdateMainWindow();
      TotalFrameTime.Start();

      Sprites                      = new SpriteBatch(GraphicsDevice);
      
      Stream engineSettingsStream;
      if (IsEditor == true)
        engineSettingsStream = Assets.RawOpen(AssetDirectories.CoreLibraryDirectory, "Editor.engine", FileMode.Open, FileAccess.Read, FileShare.Read, false, false);
      else
        engineSettingsStream = Assets.RawOpen(AssetDirectories.CoreLibraryDirectory, "Default.engine", FileMode.Open, FileAccess.Read, FileShare.Read, false, false);

      var context = new EngineContext();
      context.Owner = this;
      StreamReader reader = new StreamReader(engineSettingsStream);
      // The engine file is read from the core library folder; the editor loads Editor.engine, the
      // game Default.engine.
      Engine = SerialStream.Deserialize<Engine>(reader, null, context);
      engineSettingsStream.Close();

      DefaultFont = Content.Load<SpriteFont>("Default");
    }

    /// Every game update.
    protected override void Update(GameTime gameTime)
    {
      if (BuildUtilities.CurrentBuild == BuildType.Steam)
      {
        SteamAPI.RunCallbacks();
      }

      // Update our debugging timing
      TotalFrameTime.Restart();

      // Release the startup timer once the first update runs
      if (StartupTime != null)
      {
        // Dropped after the first update, so it measures construction to first update only.
        StartupTime = null;
      }

      // In the editor, after two drawn frames, this loop runs update and draw at a fixed 1/60 s
      // step until the engine stops or a test starts, so Update does not return while it runs.
      if (IsEditor && IsTestingGame == false && DrawFrame > 1)
      {
        // Faster updating for the game while editing (we don't want the game to update too slow while we're in an intense area in the editor)
        while (Engine.IsRunning && IsTestingGame == false)
        {
          var fixedStepTime = new GameTime(TimeSpan.FromSeconds(1.0 / 60.0f), TimeSpan.FromSeconds(1.0 / 60.0f), false);
          MainUpdate(fixedStepTime);
          MainDraw(fixedStepTime);
        }
      }
      else
      {
        MainUpdate(gameTime);
      }
    }

    public bool UpdateInEditor = false;

    public History DrawHistory = new History(60);
    public History UpdateHistory = new History(60);

    public event System.Action OnUpdate;

    Stopwatch UpdateTime = new Stopwatch();
    Stopwatch DrawTime = new Stopwatch();

    void MainUpdate(GameTime gameTime)
    {
      UpdateTime.Restart();

      if (OnUpdate != null)
        OnUpdate();

      // OnUpdate still fires while paused, so listeners run even when the engine does not.
      if (IsEditor == false && PauseUpdateOnInactive == true && IsActive == false)
      {
        UpdateTime.Stop();
        return;
      }
      
      // Update time in seconds
      base.Update(gameTime);
      Engine.Update((float)(gameTime.ElapsedGameTime.TotalSeconds));

      if (Engine.IsRunning == false)
        Exit();

      UpdateTime.Stop();

      UpdateHistory.Add(UpdateTime.Elapsed.TotalSeconds);
    }

    /// Every game draw.
    protected override void Draw(GameTime gameTime)
    {
      DrawTime.Restart();
      base.Draw(gameTime);
      MainDraw(gameTime);
      DrawTime.Stop();
      DrawHistory.Add(DrawTime.Elapsed.TotalSeconds);

      // Makeshift frame limiter if we're not VSync'd
      if (DeviceManager.SynchronizeWithVerticalRetrace == false)
      {
        // Busy-waits until about 1 ms before the target frame time; at 60 fps that is roughly 15.7
        // ms from the last restart.
        while (TotalFrameTime.Elapsed.TotalSeconds < TargetElapsedTime.TotalSeconds - 0.001)
        {
        }

      }

      // Reset our timers so our next update and slowdown check only takes into account the update time
      TotalFrameTime.Restart();
    }

    Stopwatch TotalFrameTime = new Stopwatch();

    int BadStateDrawFrame = 0;
    int BadStateCount = 0;

    List<string> BadStateLines = new List<string>();

    void OnBadState(Exception e, bool firstTime, string[] clues)
    {
      // Bad states can be raised from other threads, so the banner lines are built under this
      // lock.
      lock (this)
      {
        if (Debugger.IsAttached == true)
        {
          Debugger.Break();
        }

        var reason = "A serious error has occurred and a restart is recommended";
        if (firstTime == true)
        {
          DebugEx.DoNotify("Exception", e.Message, NotifyMode.ShowToUsers);
        
          // Records the frame so the screen flashes red for the next ten frames only.
          BadStateDrawFrame = DrawFrame;
          BadStateLines.Add(reason);

          // Compose a list of clues for where the error came from
          var firstClue = e.TargetSite.Name;

          foreach (var clue in clues)
          {
            if (string.IsNullOrWhiteSpace(clue) == false)
              firstClue += "/" + clue;
          }

          if (string.IsNullOrWhiteSpace(firstClue) == false)
            BadStateLines.Add(firstClue);

          if(string.IsNullOrWhiteSpace(e.Message) == false)
            BadStateLines.Add("\"" + e.Message + "\"");
        }

        BadStateCount += 1;

        // Later bad states only update the count on the first line, e.g. "...recommended (3)"; new
        // details are not added.
        if (BadStateCount > 1)
          BadStateLines[0] = reason + " (" + BadStateCount + ")";

        // Don't bother with additional lines as it gets really messy quickly
      }
    }

    /// The main draw function.
    void MainDraw(GameTime gameTime)
    {
      if (InDraw == true)
        return;
      InDraw = true;

      var state = GraphicsDevice.GraphicsDeviceStatus;

      if (state == GraphicsDeviceStatus.Normal && Window.ClientBounds.IsEmpty == false)
      {
        // Give the engine time to draw
        Engine.Draw();

        // BadStateDrawFrame stays zero until a first bad state, so a state on frame zero is never
        // drawn.
        if (DrawBadState == true && BadStateDrawFrame > 0)
        {
          // Flash red for a little while
          if (DrawFrame - BadStateDrawFrame < 10)
            GraphicsDevice.Clear(Color.DarkRed);

          for (int i = 0; i < BadStateLines.Count; i++)
          {
            var text = BadStateLines[i];
            var color = Color.Red;

            // Flash pink \ red to indicate a bad state
            if (((DrawFrame / 30) % 2) == 1)
              color = Color.Pink;

            var textSize = DefaultFont.MeasureString(text);
            var backBufferWidth = GraphicsDevice.PresentationParameters.BackBufferWidth;
            var backBufferHeight = GraphicsDevice.PresentationParameters.BackBufferHeight;
            // Match our world viewport
            GraphicsDevice.Viewport = new Viewport(0, 0, backBufferWidth, backBufferHeight);

            Sprites.Begin();

            // Lines are stacked up from the bottom, so the last line sits one line height above
            // the bottom edge.
            var position = new Vector2(backBufferWidth / 2 - textSize.X / 2.0f, (float)(backBufferHeight - DefaultFont.LineSpacing * (BadStateLines.Count - i)));

            // Nine black copies offset by one pixel form an outline so the text reads on any
            // background.
            for (int dx = -1; dx <= 1; ++dx)
            {
              for (int dy = -1; dy <= 1; ++dy)
              {
                Sprites.DrawString(DefaultFont, text, position + new Vector2(dx, dy), Color.Black);
              }
            }

            Sprites.DrawString(DefaultFont, text, position, color);
            Sprites.End();
          }
        }
      }

      InDraw = false;

      DrawFrame += 1;
    }
  }


  // A service container for storing of all of MockGames's services.
  public class ServiceContainer : IServiceProvider
  {
    // Container for storing all of the provider's services.
    public Dictionary<Type, Object> Services = new Dictionary<Type, Object>();

    // Add a service to the container.
    public void AddService<T>(T service)
    {
      // Dictionary.Add throws if a service of the same type is already registered.
      Services.Add(typeof(T), service);
    }

    // Return a service from a certain type.
    public Object GetService(Type serviceType)
    {
      Object service;
      // Returns null when the type is not registered.
      Services.TryGetValue(serviceType, out service);
      return service;
    }
  }
}
