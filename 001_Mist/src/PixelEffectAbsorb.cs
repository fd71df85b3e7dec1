/*
 * Colors a pixel by its PixelAbsorber's AbsorbedPercent sampled on a gradient, multiplying into
 * the current color by default.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
	[Dependency(typeof(PixelAbsorber))]
	public class PixelEffectAbsorb : StandardEffect
	{
		[Property]
		public IHandle<GradientResource> Gradient;

		protected override ColorMode DefaultBlendMode { get { return ColorMode.Multiplicative; } }

		public override void OnColorEffect(ColorEvent e)
		{
			var absorber = e.Pixel.Get<PixelAbsorber>();

			// AbsorbedPercent picks the gradient position, and the sampled color is applied at
			// custom intensity 1.
			var color = Gradient.Value.Sampler.SampleColor(absorber.AbsorbedPercent);
			ApplyColorEffect(e, color, 1);
		}
		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);

			serializer.Member("Gradient", ref Gradient, GraphicsAssets.DefaultGradient);
		}
	}
}
