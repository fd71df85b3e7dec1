/*
 * A data resource holding one 2D display handle for each character state: idle, user idle, walk,
 * crouch, jump, swim and climb. Serialize reads or writes each slot under its own name, pairing
 * every slot with GraphicsAssets.DefaultAnimation as its default value.
 */
namespace Mist
{
	public class CharacterAnimationsResource : DirectDataResource
	{
		[Property]
		public IHandle<IDisplay2DResource> Idle;
		[Property]
		public IHandle<IDisplay2DResource> UserIdle;
		[Property]
		public IHandle<IDisplay2DResource> Walk;
		[Property]
		public IHandle<IDisplay2DResource> Crouch;
		[Property]
		public IHandle<IDisplay2DResource> Jump;
		[Property]
		public IHandle<IDisplay2DResource> Swim;
		[Property]
		public IHandle<IDisplay2DResource> Climb;

		public override void Serialize(SerialStream serializer)
		{
			serializer.Member("Idle", ref Idle, GraphicsAssets.DefaultAnimation);
			serializer.Member("UserIdle", ref UserIdle, GraphicsAssets.DefaultAnimation);
			serializer.Member("Walk", ref Walk, GraphicsAssets.DefaultAnimation);
			serializer.Member("Crouch", ref Crouch, GraphicsAssets.DefaultAnimation);
			serializer.Member("Jump", ref Jump, GraphicsAssets.DefaultAnimation);
			serializer.Member("Swim", ref Swim, GraphicsAssets.DefaultAnimation);
			serializer.Member("Climb", ref Climb, GraphicsAssets.DefaultAnimation);
		}
	}
}
