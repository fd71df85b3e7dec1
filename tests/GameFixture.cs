using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Xunit;
using XnaKeys = Microsoft.Xna.Framework.Input.Keys;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mist.Tests
{
  /// <summary>
  /// The game as Program.Main starts it, stepped frame by frame by the tests, with its user folder
  /// in a temporary folder. Run() is not used: OnExiting ends the process.
  /// </summary>
  public class TestGame : MistGame
  {
    static readonly MethodInfo KeyboardTick = typeof(Microsoft.Xna.Framework.Input.Keyboard).GetMethod("Tick", BindingFlags.NonPublic | BindingFlags.Static);
    static readonly MethodInfo MouseTick = typeof(Microsoft.Xna.Framework.Input.Mouse).GetMethod("Tick", BindingFlags.NonPublic | BindingFlags.Static);

    public TestGame() : base(false) { }

    public void Start()
    {
      DeviceManager.ApplyChanges();
      Focus();
      Initialize();
    }

    /// <summary>Input is read only while the window has the focus (MistGame.IsActive); a popup may take it.</summary>
    public void Focus()
    {
      Form.Show();
      Form.Activate();
      Form.Focus();
      Application.DoEvents();
    }

    /// <summary>
    /// Runs frames of the given length. A live frame takes that long in real time too and does not
    /// wait for loading chunks, as play in real time does.
    /// </summary>
    public void Frames(int count, float seconds = 1 / 60.0f, bool live = false)
    {
      for (int i = 0; i < count; ++i)
      {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        if (!live)
          AwaitChunks();
        Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds), false));
        KeyboardTick.Invoke(null, null);
        MouseTick.Invoke(null, null);
        if (live)
          System.Threading.Thread.Sleep(Math.Max(0, (int)(seconds * 1000 - watch.ElapsedMilliseconds)));
      }
    }

    /// <summary>
    /// Chunks load on the thread pool in real time, and frames here run faster than that: a frame
    /// waits (at most 10 s) for the chunks that its levels asked for, so nothing walks or falls
    /// where ground is still to come. Chunks asked of a server come with the frames, so those don't wait.
    /// </summary>
    void AwaitChunks()
    {
      var watch = System.Diagnostics.Stopwatch.StartNew();
      while (watch.ElapsedMilliseconds < 10000 && Engine.Activities.SelectMany(a => a.Spaces).Any(space => space.Get<PixelGrid>() != null
        && space.Get<PixelGrid>().QueuedToLoadChunkIndices.Count > 0 && NetworkClient.GetConnectedClientFromNetworkedLevel(space) == null))
      {
        System.Threading.Thread.Sleep(2);
        Engine.ThreadedEvents.ExecuteAllPending();
      }
    }

    Form Form { get { return (Form)Control.FromHandle(Window.Handle); } }

    static void Raise(Control control, string method, object args)
    {
      typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
    }

    /// <summary>Presses a key for the given number of frames, then releases it.</summary>
    public void Key(XnaKeys key, int frames = 1)
    {
      Raise(Form, "OnKeyDown", new KeyEventArgs((System.Windows.Forms.Keys)key));
      Frames(frames);
      Raise(Form, "OnKeyUp", new KeyEventArgs((System.Windows.Forms.Keys)key));
      // The release is seen one frame later; the next frame starts with the key up.
      Frames(2);
    }

    /// <summary>Moves the mouse to a window position and clicks the button there.</summary>
    public void Click(int x, int y, MouseButtons button = MouseButtons.Left)
    {
      Raise(Form, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
      Frames(1);
      Raise(Form, "OnMouseDown", new MouseEventArgs(button, 1, x, y, 0));
      Frames(1);
      Raise(Form, "OnMouseUp", new MouseEventArgs(button, 1, x, y, 0));
      Frames(1);
    }

    /// <summary>Clicks the middle of the part of a doodad that its space's camera shows.</summary>
    public void Click(Doodad target, MouseButtons button = MouseButtons.Left)
    {
      var camera = target.Space.FindDoodadByName("Camera");
      var area = camera.Get<CameraViewport>().LetterboxedRenderArea;
      float scale = area.Height / camera.Get<CameraOrthographic2D>().Size;
      var p = (target.Get<Transform2D>().WorldPosition - camera.Get<Transform2D>().WorldPosition) * scale;
      var half = (target.Get<GraphicsArea>()?.HalfDimensions.X ?? 0) * scale;
      float x = (Math.Max(p.X - half, -area.Width / 2f) + Math.Min(p.X + half, area.Width / 2f)) / 2;
      Click(area.X + area.Width / 2 + (int)x, area.Y + area.Height / 2 - (int)p.Y, button);
    }

    /// <summary>Hands the window a message as the window system delivers it, through its WndProc.</summary>
    public void Send(int message, int wParam, long lParam)
    {
      Raise(Form, "WndProc", Message.Create(Form.Handle, message, (IntPtr)wParam, (IntPtr)lParam));
    }

    public void Hold(XnaKeys key, bool down)
    {
      Raise(Form, down ? "OnKeyDown" : "OnKeyUp", new KeyEventArgs((System.Windows.Forms.Keys)key));
    }

    /// <summary>Runs frames, live ones if asked, until the condition holds, at most the given count.</summary>
    public bool Until(Func<bool> condition, int frames = 600, bool live = false)
    {
      for (int i = 0; i < frames && !condition(); ++i)
        Frames(1, 1 / 60.0f, live);
      return condition();
    }

    /// <summary>
    /// Loads a level the way MainGame does once its fade is black, and returns it once the chunks
    /// that its first frames queue have streamed in on the thread pool. The made action sees the
    /// level before its first frame.
    /// </summary>
    public Space Load(string level, Action<Space> made = null)
    {
      typeof(MainGame).GetMethod("LoadLevelInstant", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(MainGame, new object[] { Engine.Get<Assets>().LoadRequiredResource<CloneableResource<Space>>(level) });
      made?.Invoke(MainGame.CurrentLevelSpace);
      var grid = MainGame.CurrentLevelSpace.Get<PixelGrid>();
      if (grid != null)
        WaitForChunks(grid, 1);
      else
        Frames(1);
      return MainGame.CurrentLevelSpace;
    }

    /// <summary>
    /// Runs a frame, then more until at least the given number of chunks is in memory and none waits
    /// to load. Each frame first waits for the chunks that are loading (see AwaitChunks).
    /// </summary>
    public void WaitForChunks(PixelGrid grid, int count)
    {
      var watch = System.Diagnostics.Stopwatch.StartNew();
      Frames(1);
      while (watch.ElapsedMilliseconds < 30000 && (grid.InMemoryChunks.Count < count || grid.QueuedToLoadChunkIndices.Count > 0))
      {
        Frames(1);
        System.Threading.Thread.Sleep(5);
      }
    }

    /// <summary>The newest space of the main activity made from the given archetype: the HUD, the pause menu, a message box.</summary>
    public Space Overlay(IHandle<CloneableResource<Space>> archetype)
    {
      return MainGame.Activity.Spaces.Last(s => s.Archetype == archetype);
    }

    public MainGame MainGame
    {
      get { return Engine.Activities.Select(a => a.Get<MainGame>()).First(m => m != null); }
    }
  }

  public class GameFixture : IDisposable
  {
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "mist-tests-" + Guid.NewGuid().ToString("N"));
    public readonly TestGame Game;
    /// <summary>The level the game stood on once started, before any test loaded another.</summary>
    public readonly Space StartLevel;

    public GameFixture()
    {
      // Mono reads HOME once at its start, so the user folder is pointed at the temporary one here.
      var user = Path.Combine(Home, "PixelSand");
      Directory.CreateDirectory(user);
      typeof(AssetDirectories).GetField("InternalUserDirectory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, user);
      Game = new TestGame();
      Game.Start();
      Game.Frames(2);
      StartLevel = Game.MainGame.CurrentLevelSpace;
    }

    public void Dispose() { }
  }

  [CollectionDefinition("Game")]
  public class GameCollection : ICollectionFixture<GameFixture> { }
}
