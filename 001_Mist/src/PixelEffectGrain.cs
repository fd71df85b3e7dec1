/*
 * Scales each pixel's color by a factor taken from 2D noise at its world position; with noise 0.5
 * and the default Intensity 0.1, the color is multiplied by 1.05. Initialize registers the effect
 * in the PixelMeta color-effect list.
 */
using Mist;
using Microsoft.Xna.Framework;

namespace Mist
{
    public class PixelEffectGrain : PixelColorEffect
    {
        [Property] public float Intensity;

        public override void Initialize()
        {
            base.Initialize();
            MetaData.Get<PixelMeta>().ColorEffects.Add(this);
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("Intensity", ref Intensity, 0.1f);
        }

        public override void OnColorEffect(ColorEvent e)
        {
            PixelGrid grid = e.Pixel.ParentGrid;
            IntVec2 wp = e.WorldPosition;

            float noise = (float)Noise.Noise2D(wp.X, wp.Y);

            e.Color *= 1f + noise * Intensity;
        }
    }
}
