/*
 * Tints a pixel in proportion to its PixelShatter.ShatterAmount, blending subtractively and
 * overriding alpha.
 */
namespace Mist
{
    [Dependency(typeof(PixelShatter))]
    public class PixelEffectShatter : ColoredEffect
    {
        protected override ColorMode DefaultBlendMode => ColorMode.Subtractive;
        protected override ColorMode DefaultAlphaMode => ColorMode.Override;

        public override void OnColorEffect(ColorEvent e)
        {
            var shatter = e.Pixel.Get<PixelShatter>();
            // Pixels that are missing the component or are practically unshattered (below 0.0001)
            // are left untouched.
            if (shatter == null || shatter.ShatterAmount < 0.0001f)
            {
                return;
            }

            ApplyColorEffect(e, shatter.ShatterAmount);
        }
    }
}
