/*
 * Binds an editor panel to an AvalonDock DockableContent. The constructor reuses an existing dock
 * slot whose name matches the sanitized window name, or creates a new one, and then shows it. The
 * window stays alive until Dispose closes the dockable and drops the reference. From then on
 * IsClosed is true.
 */
using System.Windows.Controls;
using System.Windows;
using AvalonDock;

namespace Mist
{
  public abstract class DockableWindow : EventHandler, System.IDisposable, ILifespan
  {
    protected DockableContent Dockable;
    protected object Content { get { return Dockable.Content; } set { Dockable.Content = value; } }
    public EditorDockManager EditorDock;
    public string Name { get; private set; }
    string DockName;

    public bool IsClosed { get { return Dockable == null; } }
    /// <summary>
    /// Reads Dockable directly, so call it only while IsAlive.
    /// </summary>
    public bool IsHidden { get { return Dockable.State == DockableContentState.Hidden; } }

    public bool IsAlive { get { return Dockable != null; } }

    public DockableWindow(EditorDockManager editorDock, string name)
    {
      EditorDock = editorDock;
      Name = name;

      var regex = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9-]");
      // For example, "Mini Map #1" becomes "MiniMap1". Names that differ only in stripped
      // characters share one slot.
      DockName = regex.Replace(Name, "");

      foreach (var dockable in EditorDock.DockManager.DockableContents)
      {
        if (dockable.Name == DockName)
        {
          // A matching slot that already holds content belongs to another window, so the same
          // sanitized name is refused.
          if (dockable.Content != null)
            throw new System.Exception("Window names must be unique. There is already a window with the name of '" + Name + "'");

          Dockable = dockable;
          break;
        }
      }

      if (Dockable == null)
        Dockable = new DockableContent() { Name = DockName };
      Dockable.Title = Name;
      // Users cannot close the panel from the dock; Dispose sets this back to true before calling
      // Close.
      Dockable.IsCloseable = false;
      Dockable.IsEnabled = true;
      Dockable.StateChanged += OnStateChanged;
      Dockable.Show(EditorDock.DockManager);
      Dockable.Closing += OnDockClosing;
    }

    void OnDockClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      Dispose();
    }

    public virtual void Dispose()
    {
      if (Dockable != null)
      {
        Dockable.IsCloseable = true;
        Dockable.IsEnabled = false;
        // Unhooking first keeps Close from re-entering Dispose through OnDockClosing.
        Dockable.Closing -= OnDockClosing;
        Dockable.Close();
        Dockable = null;
      }
    }

    void OnStateChanged(object sender, RoutedEventArgs e)
    {
      // Dispose disables the dockable before closing it, so closing never triggers a layout save.
      if (Dockable.IsLoaded && Dockable.IsEnabled)
        EditorDock.SaveLayout();
    }
  }
}
