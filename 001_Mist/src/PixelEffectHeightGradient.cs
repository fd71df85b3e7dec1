/*
 * Colors a pixel from a gradient by its world Y, overriding both color and alpha by default.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
	public class PixelEffectHeightGradient : StandardEffect
	{
		[Property]
		public IHandle<GradientResource> Gradient;

		[Property]
		public int MinHeight;
		[Property]
		public int MaxHeight;

		protected override ColorMode DefaultBlendMode { get { return ColorMode.Override; } }
		protected override ColorMode DefaultAlphaMode { get { return ColorMode.Override; } }

		public override void OnColorEffect(ColorEvent e)
		{
			// Y is mapped linearly from MinHeight to MaxHeight and clamped: with defaults -100 and
			// 100, Y = 0 samples 0.5 and Y = 250 samples 1.
			float percent = MathHelper.Clamp((e.WorldPosition.Y - MinHeight) / (float)(MaxHeight - MinHeight), 0, 1);
			var color = Gradient.Value.Sampler.SampleColor(percent);
			ApplyColorEffect(e, color, 1);
		}

		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);

			serializer.Member("Gradient", ref Gradient, GraphicsAssets.DefaultGradient);
			serializer.Member("MinHeight", ref MinHeight, -100);
			serializer.Member("MaxHeight", ref MaxHeight, 100);
		}
	}
}
