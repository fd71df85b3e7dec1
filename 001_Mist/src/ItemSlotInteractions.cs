/*
 * Swaps its owner's sprite among three images in response to mouse events. The normal image is
 * used at start and on exit, the hover image on enter and on release, and the pressed image on
 * trigger. All three default to the default texture when not serialized.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    public class ItemSlotInteractions : DoodadComponent
    {
        [Property]
        public IHandle<IDisplay2DResource> NormalSprite;
        [Property]
        public IHandle<IDisplay2DResource> HoverSprite;
        [Property]
        public IHandle<IDisplay2DResource> PressedSprite;

        public Sprite Sprite;

        public override void Initialize()
        {
            base.Initialize();
            this.ConnectToSelf<ViewportMouseEvent>(Clickable.Events.MouseEnter, OnMouseEnter);
            this.ConnectToSelf<ViewportMouseEvent>(Clickable.Events.MouseExit, OnMouseExit);
            this.ConnectToSelf<ViewportMouseEvent>(Clickable.Events.MouseTriggered, OnMouseTriggered);
            this.ConnectToSelf<ViewportMouseEvent>(Clickable.Events.MouseReleased, OnMouseReleased);
            // The Sprite is fetched once here, so the owner must already have one at Initialize.
            Sprite = Owner.Get<Sprite>();
            Sprite.Source = NormalSprite;
        }

        void OnMouseTriggered(ViewportMouseEvent e)
        {
            Sprite.Source = PressedSprite;
        }
        void OnMouseReleased(ViewportMouseEvent e)
        {
            // Release shows the hover image, not the normal one. Only MouseExit returns the sprite
            // to normal.
            Sprite.Source = HoverSprite;
        }
        void OnMouseEnter(ViewportMouseEvent e)
        {
            Sprite.Source = HoverSprite;
        }
        void OnMouseExit(ViewportMouseEvent e)
        {
            Sprite.Source = NormalSprite;
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("NormalSprite", ref NormalSprite, GraphicsAssets.DefaultTexture2D);
            serializer.Member("HoverSprite", ref HoverSprite, GraphicsAssets.DefaultTexture2D);
            serializer.Member("PressedSprite", ref PressedSprite, GraphicsAssets.DefaultTexture2D);
        }
    }
}
