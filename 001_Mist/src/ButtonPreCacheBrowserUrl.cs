/*
 * Each click creates a new ChromiumWebBrowserWithCursor for Url and stores it in Chrome. That
 * replaces the reference to any browser an earlier click made.
 */
namespace Mist
{
	[AutoSerialize]
	[Dependency(typeof(Button))]
	public class ButtonPreCacheBrowserUrl : DoodadComponent
	{
		[Property] 
		[AutoSerialize] 
		public string Url = "https://www.google.com";

		private ChromiumWebBrowserWithCursor Chrome;

		public override void Initialize()
		{
			base.Initialize();
			ConnectToSelf<ViewportMouseEvent>(Clickable.Events.MouseTriggered, OnMouseTriggered);
		}

		void OnMouseTriggered(ViewportMouseEvent e)
		{
			Chrome = new ChromiumWebBrowserWithCursor(Url, null, null, true);
		}
	}
}
