/*
 * This vehicle drives a CharacterMovement on the same doodad. Jump calls are passed straight
 * through. Each space update copies the vehicle's Movement into InputMovement while Controlled,
 * and otherwise zeroes it. It also swaps the CharacterAnimations resource between MountedAnimation
 * and StandaloneAnimation to match that state.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
	[Interface(typeof(Vehicle))]
	[Dependency(typeof(CharacterMovement))]
	public class CharacterVehicle : Vehicle
	{
		[Property] 
		public IHandle<CharacterAnimationsResource> MountedAnimation;
		
		[Property] 
		public IHandle<CharacterAnimationsResource> StandaloneAnimation;

		public override void Initialize()
		{
			base.Initialize();
			ConnectTo<SpaceUpdateEvent>(Space, Mist.Space.Events.Update, OnSpaceUpdate);
		}

		public override void StartJump()
		{
			Owner.Get<CharacterMovement>().StartJump();
		}

		public override void EndJump()
		{
			Owner.Get<CharacterMovement>().EndJump();
		}

		void OnSpaceUpdate(SpaceUpdateEvent e)
		{
			var movement = Owner.Get<CharacterMovement>();
			var animation = Owner.Get<CharacterAnimations>();

			if (Controlled)
			{
				// A null animation handle, or a doodad without CharacterAnimations, leaves the
				// current animations unchanged.
				if(MountedAnimation != null && animation != null)
					animation.Animations = MountedAnimation;

				movement.InputMovement = Movement;
			}
			else
			{
				if (StandaloneAnimation != null && animation != null)
					animation.Animations = StandaloneAnimation;
				
				// Input is zeroed on every uncontrolled update, not just once, so it is cleared
				// from the first update after control ends.
				movement.InputMovement = Vector2.Zero;
			}
		}
		
		// Save the doodad to disk
		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);
			serializer.Member("MountedAnimation", ref MountedAnimation, null);
			serializer.Member("StandaloneAnimation", ref StandaloneAnimation, null);
		}
	}
}
