/*
 * On click, this restarts the network client with Steam sockets allowed, stops the local server,
 * and connects to the address typed in the linked TextArea.
 */
namespace Mist
{
	[AutoSerialize]
	[Dependency(typeof(Button))]
	public class ButtonConnect : DoodadComponent
	{
		[Property] 
		[AutoSerialize]
		public DoodadLink TextDoodad;

		public override void Initialize()
		{
			base.Initialize();
			ConnectToSelf<ViewportMouseEvent>(Clickable.Events.MouseTriggered, OnMouseTriggered);
		}

		void OnMouseTriggered(ViewportMouseEvent e)
		{
			var textArea = TextDoodad.Get<TextArea>();
			var client = Activity.Get<NetworkClient>();
			var server = Activity.Get<NetworkServer>();
			client.Restart(Lidgren.Network.NetSocketOptions.AllowSteam);
			server.Stop();

			var split = textArea.Text.Split(':');
			if(split.Length == 0)
			{
				return;
			}

			// Connect receives the whole text, including any colon and port.
			client.Connect(textArea.Text);
		}
	}
}
