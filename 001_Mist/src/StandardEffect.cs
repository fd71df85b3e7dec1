/*
 * Base for configurable color effects: each instance registers itself on its archetype's
 * PixelMeta. Subclasses call ApplyColorEffect with a source color, which is scaled by Intensity
 * and combined into the ColorEvent according to BlendMode and AlphaMode. Subclasses change the
 * serialized defaults by overriding DefaultBlendMode and DefaultAlphaMode.
 */
using Color = Microsoft.Xna.Framework.Color;
using Vec3 = Microsoft.Xna.Framework.Vector3;

namespace Mist
{
	public abstract class StandardEffect : PixelColorEffect
	{
		[Property]
		public float Intensity;
		public float IntensityVariance;

		[Property]
		public ColorMode BlendMode;
		[Property]
		public ColorMode AlphaMode;

		[Property]
		public bool InEditorOnly;

		protected virtual ColorMode DefaultBlendMode { get { return ColorMode.Additive; } }
		protected virtual ColorMode DefaultAlphaMode { get { return ColorMode.Ignore; } }

		public override void Initialize()
		{
			base.Initialize();

			var meta = MetaData.Get<PixelMeta>();
			meta.ColorEffects.Add(this);
		}

		protected void ApplyColorEffect(ColorEvent e, Color sourceColor, float customIntensity)
		{
			if (InEditorOnly && e.Grid.Activity.RunMode == ActivityMode.Game)
				return;

			// The intensity generator is built from the pixel Id instead of a shared random
			// source.
			var fakeRand = new FastRandomValue(e.Pixel.Id);
			float randIntensity = fakeRand.Variance(Intensity, IntensityVariance) * customIntensity;

			Vec3 color;
			float alpha;
			sourceColor.Extract(out color, out alpha);

			// Example: Additive with e.Color (0.2, 0.2, 0.2), source (0.5, 0, 0) and intensity 1
			// gives (0.7, 0.2, 0.2); modes without a case, such as the default Ignore for alpha,
			// leave the value untouched.
			switch (BlendMode)
			{
				case ColorMode.Additive: e.Color += color * randIntensity; break;
				case ColorMode.Subtractive: e.Color -= color * randIntensity; break;
				case ColorMode.Multiplicative: e.Color *= color * randIntensity; break;
				case ColorMode.Override: e.Color = color * randIntensity; break;
				default: break;
			}

			switch (AlphaMode)
			{
				case ColorMode.Additive: e.Alpha += alpha * randIntensity; break;
				case ColorMode.Subtractive: e.Alpha -= alpha * randIntensity; break;
				case ColorMode.Multiplicative: e.Alpha *= alpha * randIntensity; break;
				case ColorMode.Override: e.Alpha = alpha * randIntensity; break;
				default: break;
			}
		}

		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);

			serializer.Member("Intensity", ref Intensity, 1);
			serializer.Member("IntensityVariance", ref IntensityVariance, 0);
			serializer.Member("BlendMode", ref BlendMode, DefaultBlendMode);
			serializer.Member("AlphaMode", ref AlphaMode, DefaultAlphaMode);
			serializer.Member("InEditorOnly", ref InEditorOnly, false);
		}
	}
}
