using Microsoft.Xna.Framework;

namespace Mist
{
	[Dependency(typeof(CharacterMovement))]
	[Dependency(typeof(Ai))]
	public class AiSprayer : AiBehavior
	{
		// Which pixel type to generate
		[Property] public IHandle<CloneableResource<Pixel>> PixelType;
		
		// How fast to spray the pixel
		[Property]
		public float SprayRate;

		// How fast to shoot the spray
		[Property]
		public float SprayMagnitude;
		
		// How wide of an area to spray (overrides the metadata settings)
		[Property]
		public float SprayRadius;

		// Direction to spray (if zero then use target position)
		[Property]
		public Vector2 FixedDirection;

		// Where to create the spray in world space
		[Property]
		public Vector2 WorldOffset;

		// Direction directly added to shoot direction for fine tuning
		[Property]
		public Vector2 Aim;

		[Property]
		public float PixelLife;

		// Accumulated amount of spray
		private float SprayAccumulator;
		
		public override bool FaceTargetDefault => true;

		public override void StartBehavior(BehaviorEvent e)
		{
			base.StartBehavior(e);
			// Starting at 1 makes the first update emit one burst immediately.
			SprayAccumulator = 1;
		}

		public override void UpdateBehavior(BehaviorEvent e)
		{
			base.UpdateBehavior(e);

			var worldOffset = WorldOffset;
			if (Owner.Get<CharacterMovement>().FacingLeft)
			{
				// The offset is mirrored when facing left so the nozzle stays on the same side of
				// the body.
				worldOffset.X = -worldOffset.X;
			}
			
			var worldPosition = e.OurWorldPosition + worldOffset;
			var spray = FixedDirection.NormalizedOrZero();
			
			// If no fixed direction just point at target
			if (spray == Vector2.Zero)
			{
				spray = e.TargetWorldPosition - worldPosition;
				spray = spray.NormalizedOrZero();
			}
			
			// Account for aim offset
			spray = spray + Aim;
			// Aim is added after normalizing, so it bends the spray in unit-vector terms; an Aim
			// opposite the heading can cancel it to zero.
			spray = spray.NormalizedOrZero();

			var meta = PixelType.Value.Meta.Get<PixelMeta>();
			var pixelGrid = Space.Get<PixelGrid>();
			var pos = pixelGrid.RealToPixelWorldPosition(worldPosition);
			
			// Bursts per second are the pixel meta's rate times this SprayRate; fractional amounts
			// carry over between frames.
			SprayAccumulator += e.Update.ScaledFrameTime * meta.SprayRate * SprayRate;
			float radiusToUse = meta.SprayRadius;
			if (SprayRadius > 0)
			{
				radiusToUse = SprayRadius;
			}
			// Several bursts may fire in one frame after a long frame time, each stamping the
			// whole disc.
			while (SprayAccumulator >= 1)
			{
				SprayAccumulator -= 1;
				
				// Radius
				var radiusLength = (int)System.Math.Ceiling(radiusToUse);
				for (int yOff = -radiusLength; yOff <= radiusLength; ++yOff)
				{
					for (int xOff = -radiusLength; xOff <= radiusLength; ++xOff)
					{
						var offset = new IntVec2(xOff, yOff);
						var distance = (float)System.Math.Sqrt(xOff * xOff + yOff * yOff);
						IntVec2 newPos = pos + offset;
						
						if (distance <= radiusToUse)
						{
							CreateSprayPixel(pixelGrid, newPos, spray, PixelType);
						}
					}
				}
			}
		}

		private void CreateSprayPixel(PixelGrid grid, IntVec2 pos, Vector2 normalizedDirection, IHandle<CloneableResource<Pixel>> element)
		{
			// DoNotOverwrite leaves occupied cells untouched and returns null, which skips them.
			var newPixel = grid.AttemptCreatePixelAtPosition(element, pos, PixelCreateMode.DoNotOverwrite);
			if (newPixel != null)
			{
				newPixel.Team = Health.GetTeam(Doodad);
				var direction = newPixel.Get<IPixelDirection>();
				if (direction != null)
				{
					direction.InitializeWithDirection(normalizedDirection * newPixel.PixelMeta.SprayMagnitude * SprayMagnitude);
				}
				// A positive PixelLife gives each sprayed pixel a timer that destroys it after
				// that many seconds.
				if(PixelLife > 0)
				{
					var timer = newPixel.GetOrAddComponent<PixelTimer>();
					timer.ActualLength = PixelLife;
					timer.DestroyOnFinish = true;
					timer.CurrentTime = 0;
				}
			}
		}

		// Save the doodad to disk
		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);
			serializer.Member("PixelType", ref PixelType, PixelAssets.Fire);
			serializer.Member("SprayRate", ref SprayRate, 1f);
			serializer.Member("SprayMagnitude", ref SprayMagnitude, 50f);
			serializer.Member("SprayRadius", ref SprayRadius, 0f);
			serializer.Member("FixedDirection", ref FixedDirection, Vector2.Zero);
			serializer.Member("WorldOffset", ref WorldOffset, Vector2.Zero);
			serializer.Member("Aim", ref Aim, Vector2.Zero);
			serializer.Member("PixelLife", ref PixelLife, 0f);
		}
	}
}
