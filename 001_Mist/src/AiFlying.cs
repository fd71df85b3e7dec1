/*
 * Each space update, this samples the pixel grid from the owner's position toward lower Y, over a
 * span that bobs around Height. If any pixel lies in that span, it applies Strength as a force
 * along +Y to the owner's PixelBody. The span is Height plus HeightVariance times a sine of the
 * space's scaled time alive.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
	[Dependency(typeof(PixelBody))]
	public class AiFlying : DoodadComponent
	{
		[Property] public float Height;
		[Property] public float HeightVariance;
		[Property] public float HeightVariancePeriod;
		[Property] public float Strength;
		
		public override void Initialize()
		{
			base.Initialize();
			ConnectTo<SpaceUpdateEvent>(Space, Mist.Space.Events.Update, OnSpaceUpdate);
		}

		void OnSpaceUpdate(SpaceUpdateEvent e)
		{
			// The sine argument is scaled time divided by HeightVariancePeriod, so the span
			// repeats every 2π·HeightVariancePeriod of scaled time, e.g. about 6.28 with the
			// default period of 1.
			var adjustedHeight = Height + HeightVariance * (float)System.Math.Sin(e.ScaledTimeAlive / HeightVariancePeriod);
			var transform = Owner.Get<Transform2D>();
			var body = Owner.Get<PixelBody>();
			var startHeight = transform.WorldPosition.Y;
			var desiredHeight = startHeight - adjustedHeight;
			// The span is split into ten steps: an adjustedHeight of 200 gives a step of 20, so Y
			// values from startHeight down to startHeight-200 are tested, up to eleven samples.
			var heightStep = adjustedHeight / 10;
			
			var checkPosition = transform.WorldPosition;
			var grid = Space.Get<PixelGrid>();
			
			bool foundGround = false;
			
			// A HeightVariance larger than Height can make heightStep zero or negative, and the
			// probe is then skipped.
			for (var testHeight = startHeight; heightStep > 0 && testHeight >= desiredHeight; testHeight -= heightStep)
			{
				checkPosition.Y = testHeight;
				var pixelAt = grid.RealToPixelWorldPosition(checkPosition);
				var pixel = grid.GetPixelAtPosition(pixelAt);

				if (pixel != null)
				{
					foundGround = true;
					break;
				}
			}

			if (foundGround)
			{
				// The force is applied once per update however many pixels are in range, and not
				// at all when the span is empty.
				body.ApplyForce(Vector2.UnitY * Strength);
			}
		}

		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);
			serializer.Member("Height", ref Height, 200);
			serializer.Member("HeightVariance", ref HeightVariance, 20);
			serializer.Member("HeightVariancePeriod", ref HeightVariancePeriod, 1.0f);
			serializer.Member("Strength", ref Strength, 2000);
		}
	}
}
