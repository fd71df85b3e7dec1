/*
 * Builds the editor's main WPF window around an AvalonDock docking manager and keeps its panel
 * layout in a file under the user editor directory. The constructor sets the theme, creates the
 * window, panel and docking manager, and then tries to restore the layout. A restore only runs
 * once the docking manager is loaded, so the Loaded handler tries again, and the LayoutLoaded flag
 * limits restoring to one attempt. Closing the window saves the layout and then calls
 * Engine.Shutdown. Engine is not set here, so it must be assigned before the window closes.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Mist
{
	public class EditorDockManager
	{
		/// <summary>
		/// Index values passed as the second argument of GetWindowLongPtr.
		/// </summary>
		public enum GWL
		{
			GWL_WNDPROC = (-4),
			GWL_HINSTANCE = (-6),
			GWL_HWNDPARENT = (-8),
			GWL_STYLE = (-16),
			GWL_EXSTYLE = (-20),
			GWL_USERDATA = (-21),
			GWL_ID = (-12)
		}

		/// <summary>
		/// The managed name GetWindowLongPtr is bound to the GetWindowLong export through
		/// EntryPoint.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "GetWindowLong")]
		static extern IntPtr GetWindowLongPtr(IntPtr hWnd, GWL gwl);
		[DllImport("user32.dll")]
		static extern IntPtr CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr DefWindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		public DirectoryInfo UserDirectory;
		public string LayoutFile;
		public AvalonDock.DockingManager DockManager;
		public DockPanel Panel;
		public Engine Engine;
		public Mist.Editor Editor;
		public Window Main;
		/// <summary>
		/// Set by the first restore attempt that runs while the docking manager is loaded, whether
		/// it succeeds or fails, so every later call does nothing.
		/// </summary>
		bool LayoutLoaded = false;

		public EditorDockManager()
		{
			AvalonDock.ThemeFactory.ChangeTheme(new Uri("/AvalonDock.Themes;component/themes/dev2010.xaml", UriKind.RelativeOrAbsolute));

			Main = new Window();
			Main.Title = MistGame.Name + " Editor";
			Main.Closing += Main_Closing;

			Panel = new DockPanel();
			DockManager = new AvalonDock.DockingManager();
			DockManager.Loaded += OnDockManagerLoaded;

			Panel.Children.Add(DockManager);
			// For each name in a restored layout, a placeholder DockableContent titled with that
			// name is created. Placeholders have null Content, which is how SaveLayout and
			// AttemptRestoreLayout tell them apart.
			DockManager.DeserializationCallback = (s, args) =>
			{
				args.Content = new AvalonDock.DockableContent() { Name = args.Name, Title = args.Name };
			};

			string personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			// CreateDirectory also succeeds when the directory already exists and returns its
			// info.
			UserDirectory = Directory.CreateDirectory(AssetDirectories.UserEditorDirectory);
			LayoutFile = Path.Combine(UserDirectory.FullName, "Layout.data");

			// Main has not been shown yet, so the docking manager is not loaded and this call
			// returns without restoring; OnDockManagerLoaded repeats it.
			AttemptRestoreLayout();

			Main.Content = Panel;
			// The hook is added after Show because PresentationSource.FromVisual only finds the
			// window's HwndSource once the window has been shown.
			Main.Show();
			((HwndSource)PresentationSource.FromVisual(Main)).AddHook(WndProc);
		}

		/// <summary>
		/// Returns zero and leaves handled false, so every message goes on to normal processing.
		/// </summary>
		IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			return IntPtr.Zero;
		}

		private void Main_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The layout is saved before the engine shuts down.
			SaveLayout();
			Engine.Shutdown();
		}

		void OnDockManagerLoaded(object sender, RoutedEventArgs e)
		{
			AttemptRestoreLayout();
		}

		public void SaveLayout()
		{
			// Nothing is written when no panels are docked or the manager has not loaded, so an
			// existing layout file is kept.
			if (DockManager.DockableContents.Count == 0 || !DockManager.IsLoaded)
				return;

			// Open all the panels
			List<AvalonDock.DockableContent> toHide = new List<AvalonDock.DockableContent>();
			// Only hidden placeholders are shown. They are hidden again after the save, so the
			// visible state after saving matches the state before it.
			foreach (var dockable in DockManager.DockableContents.ToList())
			{
				if (dockable.Content == null && dockable.State == AvalonDock.DockableContentState.Hidden)
				{
					dockable.Show();
					toHide.Add(dockable);
				}
			}

			// The layout is written to a temporary file and only then copied over LayoutFile. If
			// DockManager.SaveLayout throws, the previous layout file is left as it was.
			string temp = Path.GetTempFileName();
			DockManager.SaveLayout(temp);

			// Close them again
			foreach (var dockable in toHide)
				dockable.Hide();

			File.Copy(temp, LayoutFile, true);
		}

		/// <summary>
		/// The debugger does not step into this method, and its exceptions end in the catch below.
		/// </summary>
		[System.Diagnostics.DebuggerHidden]
		void AttemptRestoreLayout()
		{
			if(DockManager.IsLoaded && !LayoutLoaded)
			{
				try
				{
					string layoutToUse = LayoutFile;
					// With no saved user layout, the Layout.data shipped next to the executable is
					// used.
					if(!File.Exists(layoutToUse))
						layoutToUse = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Layout.data");

					DockManager.RestoreLayout(layoutToUse);
					// Placeholders created by DeserializationCallback have no Content, so they are
					// hidden rather than shown empty.
					foreach (var dockable in DockManager.DockableContents)
						if (dockable.Content == null)
							dockable.Hide();
				}
				catch
				{
					// On any failure the user layout is deleted, so the next start falls back to
					// the default file; an error while deleting is ignored.
					try
					{
						File.Delete(LayoutFile);
					}
					catch { }
				}
				LayoutLoaded = true;
			}
		}
	}
}
