/*
 * Draws a sweeping stripe. A pixel gets the full color effect when its frame, shifted by its
 * position weighted by Horizontal and Vertical, lands in the first Thickness frames of each
 * Period.
 */
using Mist;
using Microsoft.Xna.Framework;

namespace Mist
{
    public class PixelEffectSheen : ColoredEffect
    {
        public int Period;
        public int Thickness;
        public int Horizontal;
        public int Vertical;

        public override void OnColorEffect(ColorEvent e)
        {
            int r = e.WorldPosition.X * -Horizontal + e.WorldPosition.Y * -Vertical;
            // C# % keeps the sign of the dividend: with Period 500, Frame 10 and r = -30 the
            // result is -20, which the check below turns into 480. Period must be nonzero.
            int currentFrame = (e.Frame + r) % Period;

            // Wrap around for negative values on the modulo
            if (currentFrame < 0)
            {
                currentFrame += Period;
            }

            if (currentFrame < Thickness)
            {
                ApplyColorEffect(e, 1f);
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("Period", ref Period, 500);
            serializer.Member("Thickness", ref Thickness, 2);
            serializer.Member("Horizontal", ref Horizontal, 1);
            serializer.Member("Vertical", ref Vertical, 1);
        }
    }
}
