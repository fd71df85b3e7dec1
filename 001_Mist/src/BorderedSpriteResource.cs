/*
 * Splits a texture into a nine-slice layout around ClientArea: four corner rectangles and four
 * edge rectangles, with ClientArea itself as the centre. Setting either ClientArea or
 * TextureResource recomputes all eight regions, so they follow the latest pair. Serialize assigns
 * through both setters. While no texture handle is set, the regions keep their previous values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
    public class BorderedSpriteResource : DirectDataResource
    {
        Rectangle ClientAreaInternal;
        IHandle<Texture2DResource> TextureInternal;

        public Rectangle LeftTop
        {
            get; private set;
        }

        public Rectangle RightTop
        {
            get; private set;
        }

        public Rectangle LeftBottom
        {
            get; private set;
        }

        public Rectangle RightBottom
        {
            get; private set;
        }

        public Rectangle Top
        {
            get; private set;
        }

        public Rectangle Bottom
        {
            get; private set;
        }

        public Rectangle Left
        {
            get; private set;
        }

        public Rectangle Right
        {
            get; private set;
        }

        [Property]
        public Rectangle ClientArea
        {
            get
            {
                return ClientAreaInternal;
            }
            set
            {
                ClientAreaInternal = value;

                // Negative sizes are clamped to 0 before the regions are rebuilt, so edge widths
                // are never computed from a reversed client area.
                if (ClientAreaInternal.Width < 0)
                {
                    ClientAreaInternal.Width = 0;
                }
                if (ClientAreaInternal.Height < 0)
                {
                    ClientAreaInternal.Height = 0;
                }

                ComputeRegions();
            }
        }

        [Property]
        public IHandle<Texture2DResource> TextureResource
        {
            get
            {
                return TextureInternal;
            }
            set
            {
                TextureInternal = value;
                ComputeRegions();
            }
        }

        /// <summary>
        /// Example: for a 32×32 texture and a ClientArea of (8,8,16,16), Right and Bottom are 24.
        /// That gives LeftTop (0,0,8,8), RightTop (24,0,8,8), Top (8,0,16,8) and Left (0,8,8,16).
        /// </summary>
        private void ComputeRegions()
        {
            if (TextureInternal == null)
            {
                return;
            }

            var width = TextureInternal.Value.Texture.Width;
            var height = TextureInternal.Value.Texture.Height;

            LeftTop     = new Rectangle(0, 0, ClientArea.Left, ClientArea.Top);
            RightTop    = new Rectangle(ClientArea.Right, 0, width - ClientArea.Right, ClientArea.Top);
            LeftBottom  = new Rectangle(0, ClientArea.Bottom, ClientArea.Left, height - ClientArea.Bottom);
            RightBottom = new Rectangle(ClientArea.Right, ClientArea.Bottom, width - ClientArea.Right, height - ClientArea.Bottom);

            Left        = new Rectangle(0, ClientArea.Top, ClientArea.Left, ClientArea.Bottom - ClientArea.Top);
            Right       = new Rectangle(ClientArea.Right, ClientArea.Top, width - ClientArea.Right, ClientArea.Bottom - ClientArea.Top);

            Top         = new Rectangle(ClientArea.Left, 0, ClientArea.Right - ClientArea.Left, ClientArea.Top);
            Bottom      = new Rectangle(ClientArea.Left, ClientArea.Bottom, ClientArea.Right - ClientArea.Left, height - ClientArea.Bottom);
        }

        public override void Serialize(SerialStream serializer)
        {
            // ClientArea is set first; its recompute is skipped while the texture is still null.
            // The texture setter that follows then recomputes using the new client area.
            ClientArea = serializer.Property<Rectangle>("ClientArea", ClientArea, new Rectangle());
            TextureResource = serializer.Property("Texture", TextureResource, GraphicsAssets.DefaultTexture2D);
        }
    }
}
