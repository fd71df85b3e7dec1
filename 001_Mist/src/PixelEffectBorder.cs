/*
 * Replaces a pixel's color and alpha with a fixed border color when it sits on an edge.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
	public class PixelEffectBorder : PixelColorEffect
	{
		[Property]
		public Color Color;

		public override void Initialize()
		{
			base.Initialize();

			var meta = MetaData.Get<PixelMeta>();
			meta.ColorEffects.Add(this);
		}

		/// <summary>
		/// Only the four side neighbours are checked, not diagonals; the first empty one sets the
		/// border color and stops. It has no Intensity or blend modes, and effects registered after
		/// it still change the result.
		/// </summary>
		public override void OnColorEffect(ColorEvent e)
		{
			var pixel = e.Pixel;
			var grid = e.Grid;
			var pos = e.WorldPosition;

			// Check the surrounding pixels
			if (grid.GetPixelAtPosition(pos + new IntVec2(+1, 0)) == null)
			{
				e.Color = Color.ToVector3();
				e.Alpha = Color.FloatAlpha();
				return;
			}
			if (grid.GetPixelAtPosition(pos + new IntVec2(-1, 0)) == null)
			{
				e.Color = Color.ToVector3();
				e.Alpha = Color.FloatAlpha();
				return;
			}
			if (grid.GetPixelAtPosition(pos + new IntVec2(0, +1)) == null)
			{
				e.Color = Color.ToVector3();
				e.Alpha = Color.FloatAlpha();
				return;
			}
			if (grid.GetPixelAtPosition(pos + new IntVec2(0, -1)) == null)
			{
				e.Color = Color.ToVector3();
				e.Alpha = Color.FloatAlpha();
				return;
			}
		}

		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);

			serializer.Member("Color", ref Color, Color.Black);
		}
	}
}
