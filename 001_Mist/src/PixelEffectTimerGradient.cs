/*
 * Colors a pixel from a gradient at its PixelTimer's PercentCompleted, overriding color and alpha
 * by default.
 */
namespace Mist
{
	[Dependency(typeof(PixelTimer))]
	public class PixelEffectTimerGradient : StandardEffect
	{
		[Property]
		public IHandle<GradientResource> Gradient;

		protected override ColorMode DefaultBlendMode { get { return ColorMode.Override; } }
		protected override ColorMode DefaultAlphaMode { get { return ColorMode.Override; } }
		

		public override void OnColorEffect(ColorEvent e)
		{
			var timer = e.Pixel.Get<PixelTimer>();

			// Sampling happens only when UpdateColor recomputes, so the shown color can trail the
			// timer by up to RecomputeColorFrameCount calls.
			var color = Gradient.Value.Sampler.SampleColor(timer.PercentCompleted);
			ApplyColorEffect(e, color, 1);
		}

		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);

			serializer.Member("Gradient", ref Gradient, GraphicsAssets.DefaultGradient);
		}
	}
}
