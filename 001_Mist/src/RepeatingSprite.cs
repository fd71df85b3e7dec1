/*
 * Tiles one texture around the doodad. It draws a main tile at the world position, optional
 * straight rows to the left, right, down and up, and filled corner blocks where two adjacent
 * directions are both enabled. Every tile is the size of the graphics area, is placed at whole
 * multiples of that size from the world position, and is rotated by the world rotation about its
 * own centre. Setting Texture resizes the area to the texture.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist {
    [ComponentDetails(Category = "Graphics")]
    [Interface(typeof(StandardGraphic))]
    public class RepeatingSprite : StandardGraphic {

        IHandle<Texture2DResource> TextureInternal;

        [Property]
        public IHandle<Texture2DResource> Texture {
            get {
                return TextureInternal;
            }
            set {
                TextureInternal = value;

                // Size texture -> transform will not affect area
                Area.Handle.Dimensions = MathEx.GetDimensions(TextureInternal.Value.Texture);
            }
        }

        [Property]
        public SpriteEffects Options;

        [Property]
        public SpriteRepeatDirections RepeatDirections;

        [Property]
        public int RepeatCount;

        public override void Draw(ref DrawInfo info) {
            var textureSize = Texture.Value.Dimensions;
            var origin = textureSize / 2;

            var drawSize = Area.Handle.Dimensions;

            var scale = drawSize;
            // Scale stretches the texture to the area. For example, a 32 by 32 texture in a 64 by
            // 32 area gives (2, -1) after the Y negation.
            scale /= textureSize;
            scale.Y = -scale.Y;

            // Draw main
            DrawPart(info, Vector2.Zero, scale, origin);
            
            // Draw horizontal and vertical
            RepeatLine(info, i => new Vector2(i * -drawSize.X, 0),  SpriteRepeatDirections.Left,  scale, origin);
            RepeatLine(info, i => new Vector2(i *  drawSize.X, 0),  SpriteRepeatDirections.Right, scale, origin);
            RepeatLine(info, i => new Vector2(0,  i * -drawSize.Y), SpriteRepeatDirections.Down,  scale, origin);
            RepeatLine(info, i => new Vector2(0,  i *  drawSize.Y), SpriteRepeatDirections.Up,    scale, origin);

            // Draw corner
            RepeatCorner(info, (x, y) => new Vector2(x * -drawSize.X, y * -drawSize.Y), SpriteRepeatDirections.Left  | SpriteRepeatDirections.Down, scale, origin);
            RepeatCorner(info, (x, y) => new Vector2(x *  drawSize.X, y * -drawSize.Y), SpriteRepeatDirections.Right | SpriteRepeatDirections.Down, scale, origin);

            RepeatCorner(info, (x, y) => new Vector2(x * -drawSize.X, y *  drawSize.Y), SpriteRepeatDirections.Left  | SpriteRepeatDirections.Up, scale, origin);
            RepeatCorner(info, (x, y) => new Vector2(x *  drawSize.X, y *  drawSize.Y), SpriteRepeatDirections.Right | SpriteRepeatDirections.Up, scale, origin);
        }

        private void RepeatLine(
            DrawInfo info, Func<int, Vector2> offsetter,
            SpriteRepeatDirections direction, Vector2 scale, Vector2 origin) 
        {
            // A line runs only when its direction flag is set. Left and Down begin at index 1, the
            // other directions at index 0, and each stops before RepeatCount.
            if ((RepeatDirections & direction) != 0) {
                int start = 0;
                if (direction == SpriteRepeatDirections.Left ||
                    direction == SpriteRepeatDirections.Down)
                {
                    start = 1;
                }

                // For example, RepeatCount 3 to the Left draws at offsets of -1 and -2 area
                // widths; to the Right it draws at 0, 1 and 2 widths.
                for (int i = start; i < RepeatCount; ++i) {
                    DrawPart(info, offsetter(i), scale, origin);
                }
            }
        }

        private void RepeatCorner(
            DrawInfo info, Func<int, int, Vector2> offsetter,
            SpriteRepeatDirections directions, Vector2 scale, Vector2 origin)
        {
            // Both flags of the pair must be set. Each corner fills a (RepeatCount - 1) by
            // (RepeatCount - 1) block: RepeatCount 3 draws 4 tiles at steps 1 and 2 on both axes,
            // and RepeatCount 1 or less draws none.
            if ((RepeatDirections & directions) == directions) {
                for (int y = 1; y < RepeatCount; ++y) {
                    for (int x = 1; x < RepeatCount; ++x) {
                        DrawPart(info, offsetter(x, y), scale, origin);
                    }
                }
            }
        }

        private void DrawPart(DrawInfo info, Vector2 positionOffset,
            Vector2 scale, Vector2 origin) 
        {
            var transform = Transform.Handle;
            // The offset is added in world axes and is not rotated with the transform, while each
            // tile itself is rotated about its origin.
            Vector2 displayPosition = transform.WorldPosition + positionOffset;

            displayPosition = MathEx.OptionalSnapToIntegers(displayPosition, info.SnapToPixels);
            origin = MathEx.OptionalSnapToIntegers(origin, info.SnapToPixels);

            info.Batch.Draw(
                Texture.Value.Texture,
                displayPosition,
                null,
                info.GetColor(Color),
                transform.WorldRotationRadians,
                origin,
                scale,
                Options,
                LayerDepth);
        }

        public override void Serialize(SerialStream serializer) {
            base.Serialize(serializer);

            serializer.Member(nameof(Texture), ref TextureInternal, GraphicsAssets.DefaultTexture2D);
            serializer.Member(nameof(Options), ref Options, SpriteEffects.None);
            serializer.Member(nameof(RepeatDirections), ref RepeatDirections, SpriteRepeatDirections.None);
            // RepeatCount defaults to 20 and RepeatDirections to none, so only the main tile draws
            // until directions are chosen.
            serializer.Member(nameof(RepeatCount), ref RepeatCount, 20);
        }
    }
}
