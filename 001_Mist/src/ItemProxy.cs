/*
 * Holds a spawned proxy doodad that shows an inventory slot's item icon and stack count.
 * Constructing with a space loads the ItemProxy doodad resource and creates it there, then calls
 * Refresh. Refresh copies Slot's item icon, Opacity and count onto the doodad, and hides both
 * sprite and text when Slot is null.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    /// <summary>
    /// A special object that contains an icon and text that follows a slot around (or the mouse if not held
    /// by any slot).
    /// </summary>
    public class ItemProxy
    {
        public InventorySlot Slot;
        public Doodad ProxyDoodad;
        public Vector2 Direction;
        public float Opacity = 1.0f;

        /// <summary>
        /// Creates no doodad, so Refresh cannot run until ProxyDoodad has been assigned.
        /// </summary>
        public ItemProxy()
        {
        }

        public ItemProxy(Space space)
            :this(null, space)
        {
        }

        public ItemProxy(InventorySlot slot, Space space)
        {
            var proxyAssets = space.Engine.Get<Assets>();

            var proxyDoodadRef = proxyAssets.LoadRequiredResource<CloneableResource<Doodad>>("Game\\ItemProxy.doodad");

            //Instantiate that doodad resource into our current space
            ProxyDoodad = space.Create(proxyDoodadRef);
            Slot = slot;
            Refresh();
        }

        /// <summary>
        /// Only the constructor calls this here. It must be called again after Slot, Opacity or the
        /// slot's stack changes for the display to follow.
        /// </summary>
        public void Refresh()
        {
            var sprite = ProxyDoodad.Get<Sprite>();
            // Requires the proxy doodad to have a child named StackCount carrying a TextArea.
            var stackCountText = ProxyDoodad.Children.FindChildByNames("StackCount").Get<TextArea>();

            var visible = Slot != null;
            sprite.Visible = visible;
            stackCountText.Visible = visible;
            if (visible)
            {
                // Opacity becomes the alpha of a white tint shared by the icon and the count text.
                var color = new Color(1f, 1f, 1f, Opacity);
                sprite.Color = color;
                stackCountText.Color = color;
                var meta = Slot.WorldArchetype.Value.Meta.Get<ItemMeta>();
                sprite.Source = meta.Icon;
                // Infinite slots skip this block, so the text keeps whatever it was last set to.
                if (!Slot.IsInfinite)
                {
                    string text;
                    // Integer division truncates, so 1,500,000 shows as 1M and 2,999 as 2K.
                    if (Slot.StackCount >= 1000000)
                        text = "" + (Slot.StackCount / 1000000) + "M";
                    else if (Slot.StackCount >= 1000)
                        text = "" + (Slot.StackCount / 1000) + "K";
                    else
                        text = Slot.StackCount.ToString();
                    stackCountText.Text = text;
                }
            }
        }
    }
}
