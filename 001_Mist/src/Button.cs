/*
 * Handles mouse input on its own doodad through the Clickable events. Entering and leaving the
 * doodad swaps the hover and standard visuals: text color, bordered background and sprite. A
 * trigger either sends ButtonClicked and plays the click sound, or plays only the disabled sound
 * when Enabled is false. Initialize connects the three Clickable events and then calls
 * RevertColor, so the text has its resting color before any hover. Serialize supplies a default
 * for every visual and sound property.
 */
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Mist
{
    /// <summary>
    /// Carries the mouse event that triggered the click, so ButtonClicked listeners can read which
    /// mouse button was used and what was hovered.
    /// </summary>
    public class ButtonClickEvent : BaseEvent<ButtonClickEvent>
    {
        public ViewportMouseEvent ViewportMouseEvent;

        public ButtonClickEvent(ViewportMouseEvent e)
        {
            this.ViewportMouseEvent = e;
        }
    }

    [Dependency(typeof(Clickable))]
    public class Button : DoodadComponent
    {
        [Property] public Color StandardColor;
        [Property] public Color DisabledColor;
        [Property] public Color HoverColor;

        [Property] public IHandle<BorderedSpriteResource> StandardBackground;
        [Property] public IHandle<BorderedSpriteResource> HoverBackground;

        [Property] public IHandle<IDisplay2DResource> StandardSprite;
        [Property] public IHandle<IDisplay2DResource> HoverSprite;

        [Property] public IHandle<ISoundResource> ClickSound;
        [Property] public IHandle<ISoundResource> DisabledClickSound;

        // Needed because I don't have a great way to disable buttons and show that they are disabed (by making them gray) in the demo version
        // at the moment.
        [Property] public bool EnabledInDemo;

        /// <summary>
        /// Controls whether mouse input is actually passed along to the underlying subscriber.
        /// </summary>
        public bool Enabled = true;

        public static class Events
        {
            /// <summary>
            /// Sent from the button component itself, so listeners connect to the button's doodad,
            /// as LevelSelect does for its page buttons.
            /// </summary>
            public static readonly Event<ButtonClickEvent> ButtonClicked = new Event<ButtonClickEvent>();
        }

        public override void Initialize()
        {
            base.Initialize();

            ConnectToSelf(Clickable.Events.MouseEnter, this.OnMouseEnter);
            ConnectToSelf(Clickable.Events.MouseExit, this.OnMouseExit);
            ConnectToSelf(Clickable.Events.MouseTriggered, this.OnMouseTriggered);

            // Applies the standard or demo-disabled text color at once, instead of waiting for the
            // first mouse exit.
            RevertColor();
        }

        private void OnMouseTriggered(ViewportMouseEvent e)
        {
            // Enabled only decides whether ButtonClicked is sent and which sound plays. Components
            // that connect straight to Clickable.Events.MouseTriggered, such as ButtonChangeLevel
            // or ButtonExit, still run their handlers.
            if (Enabled)
            {
                var buttonClickEvent = new ButtonClickEvent(e);
                SendEvent(this, Button.Events.ButtonClicked, buttonClickEvent);

                // The click sound plays after the event has gone out to the listeners.
                Space.Get<SoundSpace>().PlayNon3D(ClickSound);
            }
            else
            {
                Space.Get<SoundSpace>().PlayNon3D(DisabledClickSound);
            }
        }

        private void OnMouseEnter(ViewportMouseEvent e)
        {
            var text = this.Doodad.Get<TextArea>();
            if (text != null)
            {
                // The hover color replaces whatever RevertColor set, including the demo-disabled
                // gray. It stays until OnMouseExit calls RevertColor.
                text.Color = HoverColor;
            }

            var bsprite = this.Doodad.Get<BorderedSprite>();
            if (bsprite != null)
            {
                bsprite.Resource = HoverBackground;
            }

            var sprite = this.Doodad.Get<Sprite>();
            // NoneTexture2D is the serialized default, and here it means no hover sprite was set,
            // so the current sprite is kept.
            if (sprite != null && HoverSprite != GraphicsAssets.NoneTexture2D)
            {
                sprite.Source = HoverSprite;
            }
        }

        public void RevertColor()
        {
            var text = this.Doodad.Get<TextArea>();
            if (text != null)
            {
                text.Color = StandardColor;
                // Demo builds gray out buttons whose EnabledInDemo is false. This only changes the
                // text color and does not touch Enabled.
                if (BuildUtilities.CurrentBuild == BuildType.Demo && !EnabledInDemo)
                {
                    text.Color = DisabledColor;
                }
            }
        }

        private void OnMouseExit(ViewportMouseEvent e)
        {
            // Uses the same color rule as Initialize, so a demo-disabled button returns to gray
            // rather than StandardColor.
            RevertColor();

            var bsprite = this.Doodad.Get<BorderedSprite>();
            if (bsprite != null)
            {
                bsprite.Resource = StandardBackground;
            }

            var sprite = this.Doodad.Get<Sprite>();
            if (sprite != null && StandardSprite != GraphicsAssets.NoneTexture2D)
            {
                sprite.Source = StandardSprite;
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            // Defaults are white text, gray when disabled and cadet blue on hover, with
            // EnabledInDemo true and both sounds null.
            serializer.Member("StandardColor", ref StandardColor, Microsoft.Xna.Framework.Color.White);
            serializer.Member("DisabledColor", ref DisabledColor, Microsoft.Xna.Framework.Color.Gray);
            serializer.Member("EnabledInDemo", ref EnabledInDemo, true);
            serializer.Member("HoverColor", ref HoverColor, Microsoft.Xna.Framework.Color.CadetBlue);
            serializer.Member("StandardBackground", ref StandardBackground, GraphicsAssets.DefaultBorderedSprite);
            serializer.Member("HoverBackground", ref HoverBackground, GraphicsAssets.DefaultBorderedSprite);
            serializer.Member("StandardSprite", ref StandardSprite, GraphicsAssets.NoneTexture2D);
            serializer.Member("HoverSprite", ref HoverSprite, GraphicsAssets.NoneTexture2D);
            serializer.Member("ClickSound", ref ClickSound, null);
            serializer.Member("DisabledClickSound", ref DisabledClickSound, null);
        }

    }
}
