// Stand-in for CefSharp (+ OffScreen, Internals): initialises, but a browser never loads a page.
using System;
using System.Drawing;
using CefSharp.Internals;

namespace CefSharp
{
	public static class Cef
	{
		public static bool IsInitialized { get; private set; }
		public static bool Initialize(CefSettings settings, bool performDependencyCheck, IBrowserProcessHandler browserProcessHandler) { return IsInitialized = true; }
		public static void Shutdown() { IsInitialized = false; }
		public static ICookieManager GetGlobalCookieManager() { return null; }
		public static IRequestContext GetGlobalRequestContext() { return null; }
	}

	public class CefSettings
	{
		public string CachePath { get; set; }
		public bool PersistSessionCookies { get; set; }
		public bool WindowlessRenderingEnabled { get; set; }
		public bool MultiThreadedMessageLoop { get; set; }
		public bool ExternalMessagePump { get; set; }
		public bool FocusedNodeChangedEnabled { get; set; }
		public void SetOffScreenRenderingBestPerformanceArgs() { }
	}

	public class BrowserSettings
	{
		public int WindowlessFrameRate { get; set; }
		public uint BackgroundColor { get; set; }
	}

	public class RequestContextSettings { public string CachePath { get; set; } }

	public class RequestContext
	{
		public RequestContextSettings Settings { get; }
		public RequestContext(RequestContextSettings settings) { Settings = settings; }
	}

	public interface IBrowserProcessHandler : IDisposable
	{
		void OnContextInitialized();
		void OnScheduleMessagePumpWork(long delay);
	}

	public interface ICookieManager
	{
		bool SetStoragePath(string path, bool persistSessionCookies);
		void SetSupportedSchemes(string[] schemes);
	}

	public interface IRequestContext : IDisposable { bool SetPreference(string name, object value, out string error); }

	public interface IBrowser { IBrowserHost GetHost(); }

	public interface IBrowserHost
	{
		void SendMouseMoveEvent(int x, int y, bool mouseLeave, CefEventFlags modifiers);
		void SendMouseClickEvent(int x, int y, MouseButtonType mouseButtonType, bool mouseUp, int clickCount, CefEventFlags modifiers);
		void SendMouseWheelEvent(int x, int y, int deltaX, int deltaY, CefEventFlags modifiers);
		void SendKeyEvent(KeyEvent keyEvent);
	}

	public interface IDownloadHandler
	{
		void OnBeforeDownload(IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
		void OnDownloadUpdated(IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
	}

	public interface IBeforeDownloadCallback { void Continue(string downloadPath, bool showDialog); }
	public interface IDownloadItemCallback { }

	public class DownloadItem
	{
		public int Id { get; set; }
		public string Url { get; set; }
		public string SuggestedFileName { get; set; }
		public string FullPath { get; set; }
		public string MimeType { get; }
		public bool IsComplete { get; set; }
		public int PercentComplete { get; set; }
	}

	public class LoadingStateChangedEventArgs : EventArgs { public bool IsLoading { get; } }

	public class KeyEvent
	{
		public KeyEventType Type { set { } }
		public CefEventFlags Modifiers { set { } }
		public int NativeKeyCode { set { } }
		public int WindowsKeyCode { set { } }
	}

	public enum KeyEventType { KeyDown, KeyUp, Char }
	public enum MouseButtonType { Left, Middle, Right }

	[Flags]
	public enum CefEventFlags
	{
		None = 0, ShiftDown = 1, ControlDown = 2, AltDown = 4, LeftMouseButton = 8, MiddleMouseButton = 16, RightMouseButton = 32, IsLeft = 64, IsRight = 128
	}

	public enum CefCursorType
	{
		Cross, Hand, IBeam, Wait, Help, EastResize, NorthResize, NortheastResize, NorthwestResize, SouthResize, SoutheastResize, SouthwestResize,
		WestResize, NorthSouthResize, EastWestResize, NortheastSouthwestResize, NorthwestSoutheastResize, ColumnResize, RowResize, MiddlePanning,
		EastPanning, NorthPanning, NortheastPanning, NorthwestPanning, SouthPanning, SoutheastPanning, SouthwestPanning, WestPanning, Move, NoDrop, NotAllowed
	}
}

namespace CefSharp.Internals
{
	public interface IRenderWebBrowser { void SetCursor(IntPtr cursor, CefCursorType type); }
}

namespace CefSharp.OffScreen
{
	public enum PopupBlending { Popup }

	public class ChromiumWebBrowser : IRenderWebBrowser, IDisposable
	{
		public event EventHandler NewScreenshot;
		public event EventHandler BrowserInitialized;
		public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

		public string Address { get; private set; }
		public BrowserSettings BrowserSettings { get; }
		public RequestContext RequestContext { get; }
		public IDownloadHandler DownloadHandler { get; set; }
		public Size Size { get; set; }
		public bool IsLoading { get { return false; } }
		public bool CanGoBack { get { return false; } }
		public bool CanGoForward { get { return false; } }

		public ChromiumWebBrowser(string address = "", BrowserSettings browserSettings = null, RequestContext requestContext = null, bool automaticallyCreateBrowser = true)
		{
			Address = address;
			BrowserSettings = browserSettings;
			RequestContext = requestContext;
		}

		public void Load(string url) { Address = url; }
		public void Back() { }
		public void Forward() { }
		public IBrowser GetBrowser() { return null; }
		public Bitmap ScreenshotOrNull(PopupBlending blend = PopupBlending.Popup) { return null; }
		void IRenderWebBrowser.SetCursor(IntPtr cursor, CefCursorType type) { }
		public void Dispose() { }
	}
}
