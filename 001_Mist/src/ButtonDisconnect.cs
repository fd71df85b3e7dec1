/*
 * On click, this restarts the network client with Steam sockets allowed and stops the local
 * server, without opening any new connection.
 */
namespace Mist
{
	[AutoSerialize]
	[Dependency(typeof(Button))]
	public class ButtonDisconnect : DoodadComponent
	{
		public override void Initialize()
		{
			base.Initialize();
			ConnectToSelf<ViewportMouseEvent>(Clickable.Events.MouseTriggered, OnMouseTriggered);
		}

		void OnMouseTriggered(ViewportMouseEvent e)
		{
			var client = Activity.Get<NetworkClient>();
			var server = Activity.Get<NetworkServer>();
			client.Restart(Lidgren.Network.NetSocketOptions.AllowSteam);
			server.Stop();
		}
	}
}
