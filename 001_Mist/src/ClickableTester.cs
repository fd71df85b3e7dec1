/*
 * Gives visual feedback for Clickable mouse events on the sibling sprite: blue on enter, red on
 * exit, and a fresh random colour on every hover event, built with the float Color constructor
 * whose channels run from 0 to 1.
 */
using Microsoft.Xna.Framework;
namespace Mist
{
    [Dependency(typeof(Sprite))]
    [Dependency(typeof(Clickable))]
    public class ClickableTester : DoodadComponent
    {
        ComponentHandle<Sprite> Sprite;
        /// <summary>
        /// One generator per component, reused across all hover events.
        /// </summary>
        FastRandom Rand = new FastRandom();
        public override void Initialize()
        {
            base.Initialize();
            ConnectToSelf(Clickable.Events.MouseEnter, OnMouseEnter);
            ConnectToSelf(Clickable.Events.MouseExit, OnMouseExit);
            ConnectToSelf(Clickable.Events.MouseHover, OnMouseHover);
        }
        void OnMouseEnter(ViewportMouseEvent e)
        {
            Sprite.Handle.Color = Color.Blue;
        }
        void OnMouseExit(ViewportMouseEvent e)
        {
            Sprite.Handle.Color = Color.Red;
        }
        void OnMouseHover(ViewportMouseEvent e)
        {
            float r = Rand.NextSingle();
            float g = Rand.NextSingle();
            float b = Rand.NextSingle();
            Sprite.Handle.Color = new Color(r, g, b);
        }
        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);
            Sprite.RefreshSibling(info);
        }
    }
}
