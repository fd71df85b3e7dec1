/*
 * Colours each pixel from a gradient according to how far it is through a repeating time cycle of
 * LengthSeconds. Per-pixel variance of the cycle length and a random start offset are optional.
 * Both are drawn from a value seeded by the pixel's id and position, so a given pixel gets the
 * same values every frame.
 */
using System;
using Microsoft.Xna.Framework;

namespace Mist
{
    public class PixelEffectCycleGradient : StandardEffect
    {
        #region Indexing/Cloning/Serialization
        [Property]
        public float LengthSeconds;
        [Property]
        public float LengthVariance;
        [Property]
        public bool RandomizeStart;
        [Property]
        public IHandle<GradientResource> Gradient;

        public PixelEffectCycleGradient()
        {

        }
        #endregion



        protected override ColorMode DefaultBlendMode => ColorMode.Override;

        protected override ColorMode DefaultAlphaMode => ColorMode.Override;

        public override void OnColorEffect(ColorEvent e)
        {
            float time = e.Time;
            var lengthSeconds = LengthSeconds;

            // Only used by variance and start randomization
            if (LengthVariance != 0 || RandomizeStart)
            {
                // Operator precedence makes the seed (Id + X * 894531) ^ (Y * 13). Multiplication
                // binds before addition, and addition before XOR.
                FastRandomValue random = new FastRandomValue(e.Pixel.Id + e.WorldPosition.X * 894531 ^ e.WorldPosition.Y * 13);
                lengthSeconds = random.Variance(lengthSeconds, LengthVariance);

                if (RandomizeStart)
                {
                    time += random.Range(0, lengthSeconds);
                }
            }

            // Example: time 7 with a 5-second cycle gives 2 / 5 = 0.4 of the way along the
            // gradient.
            float progress = (time % lengthSeconds) / lengthSeconds;

            Color newColor = Gradient.Value.Sampler.SampleColor(progress);

            ApplyColorEffect(e, newColor, 1f);

        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            // By default a 5-second cycle that starts in step for every pixel and has no variance.
            serializer.Member("Gradient", ref Gradient, GraphicsAssets.DefaultGradient);
            serializer.Member("LengthSeconds", ref LengthSeconds, 5f);
            serializer.Member("LengthVariance", ref LengthVariance, 0f);
            serializer.Member("RandomizeStart", ref RandomizeStart, false);

        }


    }
}
