/*
 * Shows a scrollable grid of icons for every pixel type that is user-visible and usable. The grid
 * is built on the first space update. After that, each update scrolls the list by the mouse wheel
 * within clamped bounds, pushes icons near the mouse slightly away from it, and fades in the name
 * of the icon closest to the mouse. Clicking an icon sends PixelSelected with the pixel type and
 * its metas. Visibility is read from and written to the linked camera's viewport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Mist
{
    /// <summary>
    /// Carries the picked pixel type and its metas. IsPrimary is true only for a left-button click.
    /// </summary>
    public class PixelListEvent : BaseEvent<PixelListEvent>
    {
        public IHandle<CloneableResource<Pixel>> ChosenPixel;
        public PixelMeta ChosenPixelMeta;
        public ItemMeta ChosenItemMeta;

        public bool IsPrimary;
    }

    /// <summary>
    /// Like item list hud, but for pixel types
    /// </summary>
    public class PixelListHud : DoodadComponent
    {
        #region Fields and Properties
        /// <summary>
        /// Shifts the row index in the vertical layout. Row 0 sits at -(0 - 1.55) * RowHeight,
        /// which is +99.2 with a height of 64.
        /// </summary>
        public float InitalScroll = -1.55f;
        /// <summary>
        /// These two multipliers set the scroll clamp bounds used in OnSpaceUpdate, measured in
        /// rows.
        /// </summary>
        public float TopMarginRowHeightMultipier = -1f;
        public float BottomMarginRowHeightMultiplier = -3.4f;

        [Property]
        public int ElementsPerRow;

        [Property]
        public float RowWidth;

        [Property]
        public float RowHeight;

        /// <summary>
        /// Set after the icons are spawned. It is zero until then, which narrows the scroll clamp.
        /// </summary>
        public float FullHeight;

        public bool Visible { get => Camera.Doodad.Get<CameraViewport>().Visible; set => Camera.Doodad.Get<CameraViewport>().Visible = value; }

        [Property]
        public IHandle<CloneableResource<Doodad>> Slot;

        [Property]
        public IHandle<CloneableResource<Doodad>> Proxy;

        [Property]
        public IHandle<CloneableResource<Doodad>> Text;

        [Property]
        public DoodadLink Camera;

        public List<PixelIcon> Slots = new List<PixelIcon>();
        /// <summary>
        /// Spawning is deferred to the first update rather than done in Initialize.
        /// </summary>
        bool FirstUpdate = true;

        #endregion

        #region New Constructors
        public override void Initialize()
        {
            base.Initialize();



            ConnectTo(Space, Space.Events.Update, OnSpaceUpdate, null);
            ConnectTo(Engine, InputKeyboard.Events.RawKeyTriggered, OnKeyTriggered, null);
        }



        private void OnKeyTriggered(RawKeyboardEvent e)
        {
            
        }
        #endregion

        #region More Methods
        /// <summary>
        /// Both metas must be present. Types with AppearAsOtherPixel set are hidden, because they
        /// display as a different pixel.
        /// </summary>
        public static bool IsPixelUserVisible(IHandle<CloneableResource<Pixel>> pixelType)
        {
            ItemMeta item = pixelType.Value.Meta.Get<ItemMeta>();
            PixelMeta pixelMeta = pixelType.Value.Meta.Get<PixelMeta>();

            return item.UserVisible && pixelMeta.AppearAsOtherPixel == null;
        }
        void SpawnElementIcons()
        {



            var assets = Engine.Get<Assets>();

            // Build icons
            int x = 0;
            int y = 0;

            // Pixels within list
            foreach (var it in assets.EnumerateResourcesOfType(typeof(CloneableResource<Pixel>)))
            {
                var pixelType = it.Load<CloneableResource<Pixel>>();
                if (pixelType != null && IsPixelUserVisible(pixelType) && MainGame.IsUsablePixel(pixelType))
                {
                    

                    ItemMeta meta = pixelType.Value.Meta.Get<ItemMeta>();
                    // Maps the column to -1..1. With 8 per row, column 0 gives -1 and column 7
                    // gives 1. Max(..., 1) prevents division by zero when there is one column per
                    // row, in which case every icon sits at -1. Multiplied by 0.5 * RowWidth, this
                    // spans -225..225 with the default width of 450.
                    float xPos = ((float)x) / System.Math.Max(ElementsPerRow - 1, 1) * 2 - 1;

                    Vector2 localPosition = new Vector2(xPos * 0.5f * RowWidth, -(y + InitalScroll) * RowHeight);
                    var slot = Doodad.CreateAsChild(Slot);

                    slot.Get<Transform2D>().WorldPosition = localPosition;
                    var itemProxy = slot.CreateAsChild(Proxy);
                    itemProxy.Get<Sprite>().Source = meta.Icon;
                    // Every slot connects to the same handler, which works out which slot was
                    // clicked by comparing against Hover.
                    ConnectTo(slot, Clickable.Events.MouseTriggered, OnItemClicked, null);

                    var itemName = slot.CreateAsChild(Text);
                    var slotDimensions = slot.Get<GraphicsArea>().Dimensions;
                    itemName.Get<Transform2D>().LocalPosition = new Vector2(0, slotDimensions.Y);
                    TextArea nameText = itemName.Get<TextArea>();
                    nameText.Text = meta.CustomName;
                    // Names start fully transparent and are faded in by the update loop.
                    nameText.Color = new Color(1, 1, 1, 0);

                    Slots.Add(new PixelIcon()
                    {
                        LocalAssignedPosition = localPosition,
                        PixelType = pixelType,
                        ItemSlot = slot,
                        ItemProxy = itemProxy,
                        ItemName = itemName
                    });

                    x++;
                    if (x >= ElementsPerRow)
                    {
                        y++; x = 0;
                    }
                }
            }

            // Integer division counts only full rows. With 17 icons at 8 per row this gives 2 *
            // RowHeight, so the partial last row is not counted.
            this.FullHeight = (Slots.Count / this.ElementsPerRow) * this.RowHeight;
        }

        private void OnItemClicked(ViewportMouseEvent e)
        {

            PixelIcon slotClicked = null;
            
            // A linear search that keeps the last slot matching the hovered doodad.
            for (int i = 0; i < Slots.Count; i++)
            {
                var it = Slots[i];
                if (it.ItemSlot == e.Hover)
                {
                    slotClicked = it;
                }
            }

            if (slotClicked == null)
                return;

            this.Space.SendEvent(this, Events.PixelSelected, new PixelListEvent()
            {
                ChosenPixel = slotClicked.PixelType,
                ChosenItemMeta = slotClicked.PixelType.Value.Meta.Get<ItemMeta>(),
                ChosenPixelMeta = slotClicked.PixelType.Value.Meta.Get<PixelMeta>(),
                IsPrimary = e.Button == MouseButton.Left
            });
        }

        void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            if (FirstUpdate)
            {
                FirstUpdate = false;
                // Icons are built even while the viewport is hidden, because the visibility check
                // comes after this.
                SpawnElementIcons();
            }


            var viewport = Camera.Doodad.Get<CameraViewport>();
            if (!viewport.Visible)
                return;
            var mouse = Engine.Get<InputMouse>();

            Transform2D myTransform = this.Owner.Get<Transform2D>();
            // The wheel moves the list by RowHeight / 3 per delta unit, in the opposite sign. A
            // delta of 3 at height 64 moves it by -64.
            Vector2 delta = new Vector2(0, mouse.ScrollDelta * this.RowHeight / -3f);

            var next = delta + myTransform.WorldPosition;
            // With the defaults, the list's Y is clamped between -64 and FullHeight - 217.6.
            next.Y = MathHelper.Clamp(next.Y, this.TopMarginRowHeightMultipier * this.RowHeight, this.FullHeight + this.BottomMarginRowHeightMultiplier * this.RowHeight);
            myTransform.WorldPosition = next;

            // The inverse world matrix brings the mouse into the list's local space, the same
            // space as LocalAssignedPosition.
            var inv = Matrix.Invert(myTransform.ToWorld);

            var worldMouse = viewport.GetPixelDepthPosition(mouse.PixelPosition, 0);
            var mouseLocalPosition = Vector2.Transform(worldMouse, inv);
            PixelIcon selectedIcon = null;
            float selectedDistance = float.MaxValue;
            foreach (var it in Slots)
            {
                var localPosition = it.LocalAssignedPosition;
                var slotTransform = it.ItemSlot.Get<Transform2D>();
                var offset = it.LocalAssignedPosition - mouseLocalPosition;
                var localDirection = MathEx.NormalizedOrZero(offset);
                var localDist = offset.Length();

                // Within 100 units, the icon's target moves away from the mouse by 10% of the
                // distance. An icon 50 units away is pushed 5 units further out.
                if (localDist < 100)
                {
                    localPosition = it.LocalAssignedPosition + localDirection * localDist * 0.1f;
                }

                if (localDist < selectedDistance)
                {
                    selectedIcon = it; selectedDistance = localDist;
                }

                // Moving 20% of the remaining distance each update eases icons toward their target
                // instead of snapping them there.
                slotTransform.LocalPosition = Vector2.Lerp(slotTransform.LocalPosition, localPosition, 0.2f);
            }

            // The nearest icon is null only when no slots exist.
            if (selectedIcon == null) return;
            foreach (var it in Slots)
            {
                var textArea = it.ItemName.Get<TextArea>();
                if (it == selectedIcon)
                    textArea.Color = Color.Lerp(textArea.Color, Color.White, 0.2f);
                else
                {
                    textArea.Color = Color.Lerp(textArea.Color, new Color(1, 1, 1, 0), 0.2f);
                }
            }
        }
        #endregion
        #region Indexing/Cloning/Serialization
        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("ElementsPerRow", ref ElementsPerRow, 8);
            serializer.Member("RowWidth", ref RowWidth, 450f);
            serializer.Member("RowHeight", ref RowHeight, 64f);
            serializer.Member("Camera", ref Camera, DoodadLink.Empty);
            serializer.Member("Slot", ref Slot, EngineAssets.DefaultDoodad);
            serializer.Member("Proxy", ref Proxy, EngineAssets.DefaultDoodad);
            serializer.Member("Text", ref Text, EngineAssets.DefaultDoodad);
        }
        #endregion

        public static class Events
        {
            /// <summary>
            /// The event sent to the Space when an icon is clicked.
            /// </summary>
            public static readonly Event<PixelListEvent> PixelSelected = new Event<PixelListEvent>(false);
        }
    }
    /// <summary>
    /// Links one pixel type to its slot, icon and name doodads. It also stores the layout position
    /// that hover displacement is measured from.
    /// </summary>
    public class PixelIcon
    {
        public Doodad ItemProxy;
        public Doodad ItemSlot;
        public Doodad ItemName;
        public Vector2 LocalAssignedPosition;
        public IHandle<CloneableResource<Pixel>> PixelType;
    }
}
