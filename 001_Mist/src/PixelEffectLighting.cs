using Mist;
using Microsoft.Xna.Framework;

namespace Mist
{
    public class PixelEffectLighting : PixelColorEffect
    {
        [Property] public int SampleArea;
        [Property] public Vector2 LightDirection;
        [Property] public int SampleCount;
        [Property] public float Intensity;

        public override void Initialize()
        {
            base.Initialize();
            MetaData.Get<PixelMeta>().ColorEffects.Add(this);
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("Intensity", ref Intensity, 0.5f);
            serializer.Member("LightDirection", ref LightDirection, new Vector2(1, 0));
            serializer.Member("SampleCount", ref SampleCount, 6);
            serializer.Member("SampleArea", ref SampleArea, 6);
        }

        public override void OnColorEffect(ColorEvent e)
        {
            Pixel p = e.Pixel;
            PixelGrid grid = e.Grid;
            IntVec2 wp = e.WorldPosition;

            float dot = 0;

            // Seeding with the pixel Id keeps the sample offsets the same on every frame for a
            // given pixel, so the lighting does not flicker.
            FastRandomValue rand = new FastRandomValue(e.Pixel.Id);

            // Cast several lines to determine how much light we're getting
            for (int i = 0; i < SampleCount; i++)
            {
                int x = rand.RangeMaxIncluded(-SampleArea, SampleArea);
                int y = rand.RangeMaxIncluded(-SampleArea, SampleArea);

                IntVec2 pos = new IntVec2(x, y);
                Vector2 sample = pos.ToVector2();

                // Check to see if the pixel at the sample location is of the same archetype
                // If it isn't, then we use the sample position to count toward lighting
                Pixel scanned = grid.GetPixelAtPosition(wp + pos);
                if (scanned == null || scanned.Archetype != p.Archetype)
                {
                    // Samples pointing along the light direction add positive light and samples
                    // facing away subtract it. A zero offset adds nothing because NormalizedOrZero
                    // returns zero for it.
                    dot += Vector2.Dot(sample.NormalizedOrZero(), LightDirection.NormalizedOrZero());
                }
            }

            // A SampleCount of zero divides by zero here and gives NaN.
            dot /= SampleCount;
            // Example: with Intensity 0.5, a dot of 0.4 brightens the colour by 20%.
            e.Color *= 1f + dot * Intensity;
        }
    }
}
