/*
 * Each coin adds one to the space PlayerManager's TotalCoins when it is initialized. When a doodad
 * named Player starts colliding with it, the coin counts the pickup and sends CoinCollected with
 * its screen position. It sends AllCoinsCollected once the two counts are equal. It then plays
 * PickupSound at its position and destroys its owner.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
	[Dependency(typeof(Collider))]
	[Dependency(typeof(Sprite))]
	public class Coin : DoodadComponent
	{
		[Property]
		public IHandle<ISoundResource> PickupSound;
		
		public override void Initialize()
		{
			base.Initialize();
			Space.Get<PlayerManager>().TotalCoins += 1;
			ConnectToSelf<CollisionEvent>(Collider.Events.CollisionStarted, OnCollisionStarted);
		}

		void OnCollisionStarted(CollisionEvent e)
		{
			var other = e.OtherDoodad;
			if (other.Name == "Player")
			{
				var playerManager = Space.Get<PlayerManager>();
				playerManager.CoinsCollected += 1;

				var transform = Get<Transform2D>();
				// W of 1 makes this a homogeneous point. After the view-projection transform,
				// dividing by W gives normalized device coordinates, which are within -1 to 1 for
				// an on-screen coin.
				var position = new Vector4(transform.WorldPosition, transform.ZValue, 1);
				var cameraObj = Space.FindDoodadByName("Camera");
				var camera = cameraObj.Get<ICamera>();
				var screenViewport = cameraObj.Get<CameraViewport>();
				var cameraMatrices = camera.ComputeMatrices(screenViewport.AspectRatio);
				var viewPosition = Vector4.Transform(position, cameraMatrices.ViewProjection);
				viewPosition /= viewPosition.W;
				
				Space.SendEvent(this, PlayerManager.Events.CoinCollected, new SimpleEvent<Vector2>(viewPosition.ToVector2()));

				// This is an equality test, so it fires on the coin that brings CoinsCollected up
				// to TotalCoins. Coins initialized later raise TotalCoins again.
				if (playerManager.CoinsCollected == playerManager.TotalCoins)
				{
					Space.SendEvent(this, PlayerManager.Events.AllCoinsCollected, new EmptyEvent());
				}

				Space.Get<SoundSpace>().PlayAt(PickupSound, position.ToVector3());
				Owner.Destroy();
			}
		}
		
		// Save the doodad to disk
		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);
			serializer.Member("PickupSound", ref PickupSound, SoundAssets.NoneSoundCue);
		}
	}
}
