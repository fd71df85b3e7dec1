// Stand-in for AvalonDock (1.3 API): the members the editor calls, compile-only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
  public static class ThemeFactory { public static void ChangeTheme(Uri theme) { } }

  public enum DockableContentState { Hidden }

  public class DeserializationCallbackEventArgs : EventArgs { public string Name; public DockableContent Content; }

  public class DockingManager : ContentControl
  {
    public List<DockableContent> DockableContents = new List<DockableContent>();
    public EventHandler<DeserializationCallbackEventArgs> DeserializationCallback;
    public void SaveLayout(string file) { }
    public void RestoreLayout(string file) { }
  }

  public class DockableContent : ContentControl
  {
    public string Title;
    public bool IsCloseable;
    public DockableContentState State;
    public event RoutedEventHandler StateChanged;
    public event CancelEventHandler Closing;
    public void Show(DockingManager manager) { }
    public void Show() { }
    public void Hide() { }
    public void Close() { }
  }
}
