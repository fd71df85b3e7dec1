/*
 * A resource that holds a SpriteFont in a public field.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
    public class FontResource : Resource
    {
        public SpriteFont Font;
    }
}
