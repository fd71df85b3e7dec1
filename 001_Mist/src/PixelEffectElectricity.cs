/*
 * Two color effects that tint a pixel only on frames when its PixelPowerConductor reports power.
 * PixelEffectPowerFuzz blends between two colors by a fresh random factor on each color pass,
 * which gives a flicker. PixelEffectPower applies one fixed color. Both apply at intensity 1 and
 * leave unpowered pixels untouched.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(PixelPowerConductor))]
    public class PixelEffectPowerFuzz : StandardEffect
    {
        [Property]
        public Color Color1;
        [Property]
        public Color Color2;

        public override void OnColorEffect(ColorEvent e)
        {
            // The Dependency attribute declares a PixelPowerConductor on the pixel, and the result
            // is used without a null check.
            var conductor = e.Pixel.Get<PixelPowerConductor>();
            if (conductor.IsPowered)
            {
                // A new lerp factor is drawn each call, so the tint changes every time color is
                // evaluated. A factor of 0.5 gives the midpoint of Color1 and Color2.
                var color = Color.Lerp(Color1, Color2, e.Grid.Rand.NextSingle());
                ApplyColorEffect(e, color, 1);
            }
        }
        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("Color1", ref Color1, Color.DarkGoldenrod);
            serializer.Member("Color2", ref Color2, Color.Goldenrod);
        }
    }
    [Dependency(typeof(PixelPowerConductor))]
    public class PixelEffectPower : StandardEffect
    {
        [Property]
        public Color Color;

        public override void OnColorEffect(ColorEvent e)
        {
            var conductor = e.Pixel.Get<PixelPowerConductor>();
            if (conductor.IsPowered)
            {
                ApplyColorEffect(e, Color, 1);
            }
        }
        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("Color", ref Color, Color.Goldenrod);
        }
    }
}
