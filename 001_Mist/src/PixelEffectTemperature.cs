/*
 * Colors a pixel from a gradient by how far its PixelTemperature has moved from standard toward
 * ExtremeTemperature, adding to the color by default.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
	[Dependency(typeof(PixelTemperature))]
	public class PixelEffectTemperature : StandardEffect
	{
		[Property]
		public float ExtremeTemperature;
		[Property]
		public IHandle<GradientResource> Gradient;

		public override void OnColorEffect(ColorEvent e)
		{
			var temperature = e.Pixel.Get<PixelTemperature>();
			float extremeDif = ExtremeTemperature - temperature.StandardTemperature;
			// Example: standard 20, extreme 100 and current 60 give (60 - 20) / 80 = 0.5;
			// temperatures below standard clamp to 0.
			float percent = (temperature.CurrentTemperature - temperature.StandardTemperature) / extremeDif;
			percent = MathHelper.Clamp(percent, 0, 1);

			var color = Gradient.Value.Sampler.SampleColor(percent);
			ApplyColorEffect(e, color, 1);
		}

		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);

			serializer.Member("ExtremeTemperature", ref ExtremeTemperature, 100);
			serializer.Member("Gradient", ref Gradient, GraphicsAssets.DefaultGradient);
		}
	}
}
