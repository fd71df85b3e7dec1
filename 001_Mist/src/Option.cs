/*
 * Shows a pixel info overlay in its own space. On setup it finds four named doodads and fades in a
 * dark backdrop, an icon and two texts. Tab, Enter, Space or gamepad X then unpauses the level
 * space, fades everything out and destroys this space half a second later. Also declares an empty
 * marker attribute placed on the settings fields.
 */
using System;
using System.Runtime.Remoting.Messaging;

namespace Mist
{
    /// <summary>
    /// Carries no data; it only marks fields, as on the Options settings.
    /// </summary>
    public class OptionAttribute : Attribute
    {
        
    }

    public class PixelInfoHud : DoodadComponent
    {
        Sprite Blackout;
        Sprite PixelIcon;
        TextArea Text;
        TextArea ExitText;

        public override void Initialize()
        {
            base.Initialize();

            // Setup is queued on the doodad's actions rather than run during Initialize.
            Doodad.Actions.Add(new ActionCall(OnSetup));

            // Input comes from engine-wide raw events, not from a space.
            this.ConnectTo<RawKeyboardEvent>(Engine, InputKeyboard.Events.RawKeyTriggered, OnKeyTriggered);
            this.ConnectTo<RawGamePadEvent>(Engine, InputGamePads.Events.RawGamePadTriggered, OnGamePadTriggered);
        }

        private void OnGamePadTriggered(RawGamePadEvent e)
        {
            if (e.Button == Microsoft.Xna.Framework.Input.Buttons.X)
            {
                Close();
            }
        }

        void OnKeyTriggered(RawKeyboardEvent e)
        {
            if (e.Key == Microsoft.Xna.Framework.Input.Keys.Tab ||
                e.Key == Microsoft.Xna.Framework.Input.Keys.Enter ||
                e.Key == Microsoft.Xna.Framework.Input.Keys.Space)
            {
                Close();
            }
        }

        void Close()
        {
            // The level space is unpaused at once, while this overlay is still fading out.
            Activity.Get<MainGame>().CurrentLevelSpace.Paused = false;

            Fade(0);

            ActionSequence sequence = new ActionSequence();

            Doodad.Actions.Add(sequence);
            // The 0.5-second delay matches the fade duration, so the space is destroyed when the
            // fade-out ends.
            sequence.Add(new ActionDelay(0.5f));
            sequence.Add(new ActionCall(() =>
            {
                Space.Destroy();
            }));
        }
        
        void OnSetup()
        {
            // Each lookup expects a doodad with that exact name and that component in this space.
            Blackout = Space.FindDoodadByName("Blackout").Get<Sprite>();
            PixelIcon = Space.FindDoodadByName("PixelIcon").Get<Sprite>();
            Text = Space.FindDoodadByName("InfoText").Get<TextArea>();
            ExitText = Space.FindDoodadByName("ExitText").Get<TextArea>();

            Fade(1);
        }

        /// <summary>
        /// Tweens each element's color linearly over 0.5 seconds toward an alpha scaled by
        /// alphaScalar. A value of 1 gives 0.95 for the backdrop, 1 for the icon and info text, and
        /// 0.5 for the exit text; 0 fades all of them out.
        /// </summary>
        void Fade(float alphaScalar)
        {
            Doodad.Actions.Add(new ActionProperty<Microsoft.Xna.Framework.Color>(() => Blackout.Color, (value) =>
            {
                Blackout.Color = value;
            }, new Microsoft.Xna.Framework.Color(0f, 0f, 0f, 0.95f * alphaScalar), 0.5f, new EaseFn(Ease.Linear)));

            Doodad.Actions.Add(new ActionProperty<Microsoft.Xna.Framework.Color>(() => PixelIcon.Color, (value) =>
            {
                PixelIcon.Color = value;
            }, new Microsoft.Xna.Framework.Color(1, 1, 1, 1 * alphaScalar), 0.5f, new EaseFn(Ease.Linear)));

            Doodad.Actions.Add(new ActionProperty<Microsoft.Xna.Framework.Color>(() => Text.Color, (value) =>
            {
                Text.Color = value;
            }, new Microsoft.Xna.Framework.Color(1, 1, 1, 1 * alphaScalar), 0.5f, new EaseFn(Ease.Linear)));

            Doodad.Actions.Add(new ActionProperty<Microsoft.Xna.Framework.Color>(() => ExitText.Color, (value) =>
            {
                ExitText.Color = value;
            }, new Microsoft.Xna.Framework.Color(1, 1, 1, 0.5f * alphaScalar), 0.5f, new EaseFn(Ease.Linear)));
        }
    }
}
