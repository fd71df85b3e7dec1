/*
 * This is a behavior run through Ai that restarts a jump on the owner's CharacterMovement each
 * time JumpPeriod of scaled time passes while the behavior is active.
 */
namespace Mist
{
	[Dependency(typeof(CharacterMovement))]
	[Dependency(typeof(Ai))]
	public class AiJumper : AiBehavior
	{
		// How often to jump
		[Property]
		public float JumpPeriod;

		// Current time between jumps
		private float JumpTimer;

		public override void StartBehavior(BehaviorEvent e)
		{
			base.StartBehavior(e);
			// Setting the timer to JumpPeriod makes the first UpdateBehavior after a start jump at
			// once instead of waiting a full period.
			JumpTimer = JumpPeriod;
		}

		public override void UpdateBehavior(BehaviorEvent e)
		{
			base.UpdateBehavior(e);
			JumpTimer += e.Update.ScaledFrameTime;

			if (JumpTimer >= JumpPeriod)
			{
				var move = Owner.Get<CharacterMovement>();
				// Each trigger ends the current jump and then starts a new one, then resets the
				// timer to zero.
				move.EndJump();
				move.StartJump();
				JumpTimer = 0;
			}
		}

		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);
			serializer.Member("JumpPeriod", ref JumpPeriod, 2.0f);
		}
	}
}
