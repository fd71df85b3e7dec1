using Microsoft.Xna.Framework;

namespace Mist
{
	[Dependency(typeof(CharacterMovement))]
	[Dependency(typeof(Ai))]
	public class AiRandomMover : AiBehavior
	{
		// How often to change direction
		[Property]
		public float DirectionChangeTime;
		
		// Can we move horizontally?
		[Property]
		public bool Horizontal;
		
		// Can we move vertically?
		[Property]
		public bool Vertical;
		
		// Use any random direction (models dragging on water), or primary directions
		[Property]
		public bool CardinalDirectionsOnly;
		
		// Moving less than this distance in a frame counts as being stuck
		[Property]
		public float StuckMoveDistance;

		[Property]
		public int StuckFrames;
		
		// How far to wander away from the start position
		[Property]
		[LocallySaved]
		public float TeatherLength;
		
		// Current direction
		private Vector2 Direction;
		
		// When we last moved to determine if we are stuck
		private Vector2 LastWorldPosition;
		
		// How many frames we have been stuck
		private int StuckCount;

		// Where the behavior was first run
		private Vector2 StartPosition = MathEx.InvalidVector2;
		
		// How long we have run the current move
		private float MoveTimer;
		
		// Random instance to pick moves
		private FastRandom Rand = new FastRandom(43095);

		public override void StartBehavior(BehaviorEvent e)
		{
			base.StartBehavior(e);
			MoveTimer = 0;
			StuckCount = 0;
			ComputeNewDirection();
		}

		void ComputeNewDirection()
		{
			var initialDirection = Direction;
			// Rerolls until the direction differs from the current one, so a change always
			// produces a new heading; with only one possible direction this would loop forever.
			while(Direction == initialDirection)
			{
				if (Horizontal && Vertical)
				{
					// Pick from all of the cardinal directions
					if (CardinalDirectionsOnly)
					{
						// RangeMaxIncluded(0, 7) covers all eight entries of CardinalDirections.
						var index = Rand.RangeMaxIncluded(0, 7);
						Direction = CardinalDirections[index];
					}
					// Pick any random direction
					else
					{
						Direction = Rand.UnitVec2();
					}
				}
				else if (Horizontal)
				{
					var index = Rand.RangeMaxIncluded(0, 1);
					Direction = HorizontalDirections[index];
				}
				else
				{
					var index = Rand.RangeMaxIncluded(0, 1);
					Direction = VerticalDirections[index];
				}
			}
		}
		
		public override void UpdateBehavior(BehaviorEvent e)
		{
			base.UpdateBehavior(e);
			
			// Set our start position
			if (StartPosition == MathEx.InvalidVector2)
			{
				StartPosition = Owner.Get<Transform2D>().WorldPosition;
			}

			// Test to see if we are "stuck" and can keep moving but are not moving
			bool stuck = false;
			// Moving less than StuckMoveDistance for StuckFrames updates in a row forces a new
			// direction; with defaults 0.1 and 4, four nearly still frames trigger it.
			if (Vector2.Distance(e.OurWorldPosition, LastWorldPosition)  < StuckMoveDistance)
			{
				StuckCount++;
				if (StuckCount >= StuckFrames)
				{
					stuck = true;
					StuckCount = 0;
				}
			}
			else
			{
				StuckCount = 0;
			}
			
			MoveTimer += e.Update.ScaledFrameTime;
			// The non-short-circuit | has the same result here as ||.
			if (MoveTimer >= DirectionChangeTime | stuck)
			{
				ComputeNewDirection();
				MoveTimer = 0;
			}

			// Outside the tether the heading points straight home and overrides the random pick
			// until the creature is back inside.
			if (TeatherLength > 0 && Vector2.Distance(e.OurWorldPosition, StartPosition) > TeatherLength)
			{
				Direction = MathEx.NormalizedOrZero(StartPosition - e.OurWorldPosition);
			}

			Owner.Get<CharacterMovement>().InputMovement = Direction;
			LastWorldPosition = e.OurWorldPosition;
		}
		
		// Save the doodad to disk
		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);
			serializer.Member("DirectionChangeTime", ref DirectionChangeTime, 2);
			serializer.Member("Horizontal", ref Horizontal, true);
			serializer.Member("Vertical", ref Vertical, false);
			serializer.Member("CardinalDirectionsOnly", ref CardinalDirectionsOnly, true);
			serializer.Member("StuckMoveDistance", ref StuckMoveDistance, 0.1f);
			serializer.Member("StuckFrames", ref StuckFrames, 4);
			serializer.Member("TeatherLength", ref TeatherLength, 0f);
		}

		// Look up tables for direction generation
		private static Vector2[] CardinalDirections = new Vector2[]
		{
			// North
			(new Vector2( 0,  1)).Normalized(),
			  // North East
			(new Vector2( 1,  1)).Normalized(),
			// East
			(new Vector2( 1,  0)).Normalized(),
			  // South East
			(new Vector2( 1, -1)).Normalized(),
			// South
			(new Vector2( 0, -1)).Normalized(),
			  // South West
			(new Vector2(-1, -1)).Normalized(),
			// West
			(new Vector2(-1,  0)).Normalized(),
			  // North West
			(new Vector2(-1,  1)).Normalized()
		};
		
		private static Vector2[] HorizontalDirections = new Vector2[]
		{
			// Left
			(new Vector2(-1,  0)),
			// Right
			(new Vector2( 1,  0))
		};
		
		private static Vector2[] VerticalDirections = new Vector2[]
		{
			// Up
			(new Vector2( 0,  -1)),
			// Down
			(new Vector2( 0,  1))
		};
	}
}
