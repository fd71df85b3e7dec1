/*
 * Colours pixels by mapping world position linearly onto a gradient coordinate, bringing it into
 * 0..1, and sampling the gradient there.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    public class PixelEffectPositionGradient : StandardEffect
    {
        #region Indexing/Cloning/Serialization
        [Property]
        public Vector2 Scale;
        [Property]
        public Vector2 Offset;
        [Property]
        public IHandle<GradientResource> Gradient;

        public PixelEffectPositionGradient()
        {

        }
        #endregion

        protected override ColorMode DefaultBlendMode => ColorMode.Override;

        protected override ColorMode DefaultAlphaMode => ColorMode.Override;

        public override void OnColorEffect(ColorEvent e)
        {
            
            IntVec2 pos = e.WorldPosition;
            // Example with default Scale (0.03, 0.05) and zero Offset: position (10, 20) gives 0.3
            // + 1.0 = 1.3. The modulo below turns that into 0.3.
            float gradientPosition = ((pos.X + Offset.X) * Scale.X) + ((pos.Y + Offset.Y) * Scale.Y);
            // Negative values become 1 - value before the modulo. So -0.2 becomes 1.2, then 0.2,
            // which is the same colour as +0.2.
            if (gradientPosition < 0) gradientPosition = 1 - gradientPosition;
            gradientPosition = gradientPosition % 1f;

            gradientPosition = MathHelper.Clamp(gradientPosition, 0, 1);

            Color newColor = Gradient.Value.Sampler.SampleColor(gradientPosition);
            
            ApplyColorEffect(e, newColor, 1f);

        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("Gradient", ref Gradient, GraphicsAssets.DefaultGradient);
            serializer.Member("Scale", ref Scale, new Vector2(0.03f, 0.05f));
            serializer.Member("Offset", ref Offset, Vector2.Zero);

        }

        
    }
}
