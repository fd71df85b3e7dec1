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
      Initialize();
    }

    public void Frames(int count, float seconds = 1 / 60.0f)
    {
      for (int i = 0; i < count; ++i)
      {
        Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds), false));
        KeyboardTick.Invoke(null, null);
        MouseTick.Invoke(null, null);
      }
    }

    Form Form { get { return (Form)Control.FromHandle(Window.Handle); } }

    static void Raise(Control control, string method, EventArgs args)
    {
      typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
    }

    /// <summary>Presses a key for the given number of frames, then releases it.</summary>
    public void Key(XnaKeys key, int frames = 1)
    {
      Raise(Form, "OnKeyDown", new KeyEventArgs((System.Windows.Forms.Keys)key));
      Frames(frames);
      Raise(Form, "OnKeyUp", new KeyEventArgs((System.Windows.Forms.Keys)key));
      Frames(1);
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

    public MainGame MainGame
    {
      get { return Engine.Activities.Select(a => a.Get<MainGame>()).First(m => m != null); }
    }
  }

  public class GameFixture : IDisposable
  {
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "mist-tests-" + Guid.NewGuid().ToString("N"));
    public readonly TestGame Game;

    public GameFixture()
    {
      // Mono reads HOME once at its start, so the user folder is pointed at the temporary one here.
      var user = Path.Combine(Home, "PixelSand");
      Directory.CreateDirectory(user);
      typeof(AssetDirectories).GetField("InternalUserDirectory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, user);
      Game = new TestGame();
      Game.Start();
      Game.Frames(2);
    }

    public void Dispose() { }
  }

  [CollectionDefinition("Game")]
  public class GameCollection : ICollectionFixture<GameFixture> { }
}
