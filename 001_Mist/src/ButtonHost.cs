/*
 * On click, this restarts the client without Steam sockets, starts a local server, and connects
 * the client to it on localhost.
 */
namespace Mist
{
	[AutoSerialize]
	[Dependency(typeof(Button))]
	public class ButtonHost : DoodadComponent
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
			var client = Activity.Get<NetworkClient>();
			var server = Activity.Get<NetworkServer>();
			client.Restart(Lidgren.Network.NetSocketOptions.None);
			
			// Host on user specified port
			ushort port;
			// Text that does not parse as a ushort in 0 to 65535, such as an empty string or
			// "70000", falls back to NetworkClient.DefaultPort for both the server and the client.
			if(ushort.TryParse(TextDoodad.Get<TextArea>().Text, out port))
			{
				server.Start(port, MistGame.Name, 64);
				client.Connect("localhost", port);
			}
			else
			{
				server.Start(NetworkClient.DefaultPort, MistGame.Name, 64);
				client.Connect("localhost", NetworkClient.DefaultPort);
			}
		}
	}
}
