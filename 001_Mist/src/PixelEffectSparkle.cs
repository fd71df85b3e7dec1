/*
 * Makes a fixed subset of pixels flash and fade. A repeatable per-position hash decides which
 * pixels take part, and it also offsets each pixel's cycle so the sparkles are not in step.
 */
using Mist;
using Microsoft.Xna.Framework;

namespace Mist
{
    public class PixelEffectSparkle : ColoredEffect
    {

        [Property] public float PercentOfPixelsThatSparkle;
        [Property] private int PeriodFrames;
        [Property] public int FadeFrames;

        public override void OnColorEffect(ColorEvent e)
        {
            float positionNoise = this.Noise2D(e.WorldPosition);
            if (positionNoise > this.PercentOfPixelsThatSparkle)
            {
                return;
            }

            int preOffsetFrame = e.Frame + 43587;
            float t = ((float)preOffsetFrame / (float)this.PeriodFrames + positionNoise) % 1f;
            float fadeFactor = (float)this.FadeFrames / (float)this.PeriodFrames;
            // t is the pixel's place in its cycle. With the defaults, fadeFactor is 200/1000 =
            // 0.2, so the effect starts at full strength at t = 0 and falls linearly to zero at t
            // = 0.2; for example, t = 0.1 gives 0.5.
            if (t <= fadeFactor)
            {
                float x = 1f - t / fadeFactor;
                this.ApplyColorEffect(e, x);
            }
        }

        private float Noise2D(IntVec2 pos)
        {
            int n = pos.X + pos.Y * 0x39 + 23096;
            n = (n << 0xD ^ n);
            return 1f - (float)((n * (n * n * 15731 + 789221) + 1376312589 & int.MaxValue)) / 1.0737418E+09f;
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("PercentOfPixelsThatSparkle", ref PercentOfPixelsThatSparkle, 1f);

            serializer.Member("PeriodFrames", ref PeriodFrames, 1000);
            serializer.Member("FadeFrames", ref FadeFrames, 200);
        }
    }
}
