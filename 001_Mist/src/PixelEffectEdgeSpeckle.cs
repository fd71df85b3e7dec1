/*
 * Paints pixels whose sampled neighbour is empty or of another archetype with the effect's Color,
 * replacing the current color by default.
 */
using System;
using Microsoft.Xna.Framework;
using Vec2 = Microsoft.Xna.Framework.Vector2;

namespace Mist
{
	public class PixelEffectEdgeSpeckle : ColoredEffect
	{
		[Property]
		private IntAabb2 SampleArea;

		protected override ColorMode DefaultBlendMode { get { return ColorMode.Override; } }
		
		public override void OnColorEffect(ColorEvent e)
		{
			var pixel = e.Pixel;
			var grid = e.Grid;
			var pos = e.WorldPosition;

			// We need to use a predictable location because the snow will be rendering as it's still placing
			IntVec2 randOffset;
			{
				// The offset comes from a hash of the position, so a cell always samples the same
				// neighbour. With Min (-1, 0) and Max (1, 3), spans are 2 and 3, so X gets -1 or 0
				// and Y gets 0 to 2; Max itself is never reached.
				int spanX = SampleArea.Max.X - SampleArea.Min.X;
				int spanY = SampleArea.Max.Y - SampleArea.Min.Y;
				randOffset.X = SampleArea.Min.X;
				randOffset.Y = SampleArea.Min.Y;
				if (spanX != 0)
				{
					int x = Math.Abs(pos.X * 34534 ^ pos.Y * 9235);
					randOffset.X += x % spanX;
				}
				if (spanY != 0)
				{
					int y = Math.Abs(pos.X * 78345 ^ pos.Y * 234);
					randOffset.Y += y % spanY;
				}
			}
			
			// Check the sampled neighbouring pixel
			var sampled = grid.GetPixelAtPosition(pos + randOffset);
			if (sampled == null || sampled.Archetype != pixel.Archetype)
			{
				ApplyColorEffect(e, 1);
			}
		}

		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);

			SampleArea = serializer.Property("SampleArea", SampleArea, new IntAabb2(-1, 0, 1, 3));
		}
	}
}
