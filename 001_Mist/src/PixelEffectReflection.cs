/*
 * A color effect that tints a pixel with the color of a pixel found along a line from it toward
 * SampleOffset. The effect fades with the number of cells walked.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    [AutoSerialize]
    public class PixelEffectReflection : StandardEffect
    {
        [Property]
        [AutoSerialize]
        private IntVec2 SampleOffset = new IntVec2(0, 20);

        public override void OnColorEffect(ColorEvent e)
        {
            var pixel = e.Pixel;
            var grid = e.Grid;
            var worldPosition = e.WorldPosition;

            float distance = SampleOffset.ToVector2().Length();

            int matchCount = 0;
            int steps = 0;
            Pixel reflectionPixel = null;
            // Same-archetype cells raise the count and anything else lowers it, so the walk stops
            // at the mirrored depth. Example: three own-type cells followed by stone counts 1, 2,
            // 3, 2, 1, 0, which picks the third stone cell.
            foreach (var position in IntegerLine.WalkPoints(worldPosition, worldPosition + SampleOffset))
            {
                var otherPixel = grid.GetPixelAtPosition(position);
                steps += 1;
                if (otherPixel != null && otherPixel.Archetype == pixel.Archetype)
                {
                    matchCount += 1;
                }
                else
                {
                    matchCount -= 1;
                    if (matchCount == 0)
                    {
                        // If the cell that brings the count back to 0 is empty, reflectionPixel
                        // stays null and no tint is applied.
                        reflectionPixel = otherPixel;
                        break;
                    }
                }
            }

            if (reflectionPixel != null)
            {
                // Intensity falls linearly with the steps walked. With the default offset (0, 20),
                // whose length is 20, six steps give 1 - 6/20 = 0.7, clamped into 0..1.
                var intensity = (1 - steps / distance).Clamp01();
                ApplyColorEffect(e, reflectionPixel.CurrentColor, intensity);
            }
        }
    }
}
