using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
	[Dependency(typeof(Ai))]
	public class AiBehavior : DoodadComponent
	{
		// Who the behavior is targeting
		[Property] 
		public DoodadLink Target;

		// The position being targeted
		[Property] 
		public Vector2 TargetPosition;

		// Should we turn to face the target while running
		[Property]
		public bool FaceTarget;

		// If the behavior should be triggered based on if we are over an element
		[Property]
		public IHandle<CloneableResource<Pixel>> RequireBeingOverElement;

		// What element we should look for when choosing whethor to trigger the behavior
		[Property]
		public IHandle<CloneableResource<Pixel>> LookForElement;

		// How far away to look for looking for element type
		[Property]
		public float ElementSearchRadius;

		// How many spots to search over the radius to find the element
		[Property]
		public int ElementSearchesPerFrame;

		// Priority of the behavior - will not interrupt behaviors that have a higher priority number
		[Property]
		public int Priority;

		// If the behavior continuously run?
		[Property]
		public bool AlwaysRun;

		// Minimum distance to the target to run
		[Property]
		public float MinDistanceToTarget;

		// Maximum distance to the target to run
		[Property]
		public float MaxDistanceToTarget;
		
		// Which distance mode to use
		[Property]
		public DistanceMode DistanceMode;

		// How long to wait until starting to run (must meet our requirements or will not run at all)
		[Property]
		public float DelayToStart;

		// How long to wait after starting before running
		[Property]
		public float PrePause;

		// Run time to wait after first failure to run
		[Property]
		public float PostPause;

		// Max amount of time to run, 0 means no limit
		[Property]
		public float MaxRunningTime;

		// Min time to wait between running the same behavior
		[Property]
		public float TimeBetweenNextRun;

		// Time required to run before being interrupted by something else
		[Property]
		public float RequiredRunningTime;

		// What animation to play while using the behavior
		[Property]
		public IHandle<IDisplay2DResource> Animation;
		
		// Fields

		// Current time of this behavior running
		internal float RunningTime;
		internal float DelayTime;
		internal float PrePauseTime;
		internal float DownTime;
		internal bool IsRunningWithPause;
		internal bool IsRunningBehavior;
		internal bool ShouldRun;
		internal bool ForceRun;
		internal float Distance;

		// Properties
		public Vector2 TargetWorldPosition => Target.Doodad == null ? TargetPosition : Target.Doodad.Get<Transform2D>().WorldPosition;

		// Functions

		public override void Initialize()
		{
			// Starting with DownTime at the full cooldown lets the behavior be eligible on its
			// first chance instead of waiting out TimeBetweenNextRun after spawn.
			DownTime = TimeBetweenNextRun;
			base.Initialize();
			// Registration with the owner's Ai is what makes the behavior run at all; Destroy
			// removes it again so the Ai never updates a destroyed behavior.
			Owner.Get<Ai>().Behaviors.Add(this);
		}

		public override void Destroy()
		{
			base.Destroy();
			Owner.Get<Ai>().Behaviors.Remove(this);
		}

		public virtual void StartBehavior(BehaviorEvent e)
		{
		}

		/// <summary>
		/// Overrides should call the base first so facing is set before they read FacingLeft, as
		/// the sprayer does when mirroring its offset.
		/// </summary>
		public virtual void UpdateBehavior(BehaviorEvent e)
		{
			if (FaceTarget)
			{
				// Equal X counts as facing right, so a target directly above or below never flips
				// the sprite.
				if (e.TargetWorldPosition.X < e.OurWorldPosition.X)
				{
				e.Sprite.Options = SpriteEffects.FlipHorizontally;
				e.Movement.FacingLeft = true;
				}
				else
				{
					e.Sprite.Options = SpriteEffects.None;
					e.Movement.FacingLeft = false;
				}
			}
		}

		public virtual void EndBehavior(BehaviorEvent e)
		{
		}
		
		// Is this behavior facing the target by default?
		public virtual bool FaceTargetDefault => false;

		// Save the doodad to disk
		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);
			serializer.Member("Target", ref Target, DoodadLink.Empty);
			serializer.Member("TargetPosition", ref TargetPosition, Vector2.Zero);
			serializer.Member("LookForElement", ref LookForElement, null);
			serializer.Member("ElementSearchRadius", ref ElementSearchRadius, 100);
			serializer.Member("ElementSearchesPerFrame", ref ElementSearchesPerFrame, 10);
			serializer.Member("RequireBeingOverElement", ref RequireBeingOverElement, null);
			serializer.Member("Priority", ref Priority, 0);
			serializer.Member("AlwaysRun", ref AlwaysRun, false);
			serializer.Member("MinDistanceToTarget", ref MinDistanceToTarget, 0.0f);
			// MaxDistanceToTarget and MaxRunningTime default to float.MaxValue, so an unsaved
			// value imposes no limit.
			serializer.Member("MaxDistanceToTarget", ref MaxDistanceToTarget, float.MaxValue);
			serializer.Member("DistanceMode", ref DistanceMode, DistanceMode.Normal);
			serializer.Member("DelayToStart", ref DelayToStart, 0.0f);
			serializer.Member("PrePause", ref PrePause, 0.0f);
			serializer.Member("PostPause", ref PostPause, 0.0f);
			serializer.Member("MaxRunningTime", ref MaxRunningTime, float.MaxValue);
			serializer.Member("TimeBetweenNextRun", ref TimeBetweenNextRun, 0.0f);
			serializer.Member("RequiredRunningTime", ref RequiredRunningTime, 0.0f);
			serializer.Member("Animation", ref Animation, null);
			// The default comes from the virtual FaceTargetDefault, so subclasses such as the
			// sprayer save and load with facing on unless the value was written.
			serializer.Member("FaceTarget", ref FaceTarget, FaceTargetDefault);
		}
	}
}
