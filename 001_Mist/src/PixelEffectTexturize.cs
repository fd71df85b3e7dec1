/*
 * Replaces each pixel's color and alpha with a texel from a tiling texture. The texel is chosen by
 * world position plus Scroll times the frame, so the texture is pinned to the world and can drift
 * over time.
 */
using Mist;
using Microsoft.Xna.Framework;

namespace Mist
{
    public class PixelEffectTexturize : PixelColorEffect
    {
        [Property] public IHandle<Texture2DResource> Texture;
        [Property] public Vector2 Scroll;

        public override void Initialize()
        {
            Engine.RequireMainThread();

            // Legacy loading, this texture needs to be calculated in thread data in order to get textures from a pixel context

            base.Initialize();
            MetaData.Get<PixelMeta>().ColorEffects.Add(this);
            Texture.Value.GetTextureData(true);
        }

        public override void OnColorEffect(ColorEvent e)
        {
            Pixel p = e.Pixel;
            PixelGrid grid = e.Grid;
            IntVec2 wp = e.WorldPosition + MathEx.ToIntVec2Rounded(Scroll * e.Frame);
            // World Y is negated before the lookup, so increasing world Y moves to lower texture
            // rows.
            wp.Y = -wp.Y;

            Texture2DResource texture = Texture.Value;
            var data = texture.GetTextureData(true);
            var size = texture.Size;

            wp %= size;

            // Negative coordinates that survive the modulo are wrapped into range: with width 64,
            // X = -5 stays -5 and then becomes 59.
            if (wp.X < 0)
            {
                wp.X += size.X;
            }
            if (wp.Y < 0)
            {
                wp.Y += size.Y;
            }

            // Texel data is indexed row-major with row width size.X.
            Vector4 color = data[wp.X + wp.Y * size.X].ToVector4();

            e.Color = new Vector3(color.X, color.Y, color.Z);
            e.Alpha = color.W;
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            Texture = serializer.Property("Texture", Texture, GraphicsAssets.DefaultTexture2D);
            serializer.Member("Scroll", ref Scroll, Vector2.Zero);
        }
    }
}
