/*
 * When the mouse is triggered, loads the Level resource or restarts the current level, optionally
 * behind a yes/no message box. With Confirm set, the click only opens the box and connects to its
 * ButtonPressed event. The level change then happens in OnMessageBoxButtonPressed, and only for a
 * "Yes" answer.
 */
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(Button))]
    public class ButtonChangeLevel : DoodadComponent
    {
        [Property()]
        public IHandle<CloneableResource<Space>> Level;

        [Property()]
        public bool RestartCurrent;

        [Property()]
        public bool Confirm;

        [Property()]
        public string ConfirmMessage;

        public override void Initialize()
        {
            base.Initialize();
            ConnectToSelf(Clickable.Events.MouseTriggered, this.OnMouseTriggered);
        }

        private void OnMouseTriggered(ViewportMouseEvent e)
        {
            if (Confirm)
            {
                var spaceSpace = Activity.Get<MainGame>().ShowMessageBox(ConfirmMessage);
                // ShowMessageBox returns the box's space, and ButtonMessageBox sends ButtonPressed
                // on that space, so the handler is connected to it.
                ConnectTo(spaceSpace, ButtonMessageBox.Events.ButtonPressed, OnMessageBoxButtonPressed);
            }
            else
            {
                LoadLevel();
            }
        }

        private void LoadLevel()
        {
            var game = Activity.Get<MainGame>();
            // RestartCurrent takes precedence, and Level is ignored while it is true.
            if (RestartCurrent)
            {
                game.RestartLevel();
            }
            else
            {
                game.LoadLevel(Level);
            }
        }

        private void OnMessageBoxButtonPressed(ButtonEvent e)
        {
            // The exact, case-sensitive text of the pressed button's TextArea decides the result.
            // Any other answer, or a button with no text, loads nothing.
            if (e.Text == "Yes")
            {
                LoadLevel();
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("Level", ref Level, EngineAssets.DefaultSpace);
            serializer.Member("RestartCurrent", ref RestartCurrent, false);
            // Confirm defaults to true with the message "Are you sure?".
            serializer.Member("Confirm", ref Confirm, true);
            serializer.Member("ConfirmMessage", ref ConfirmMessage, "Are you sure?");
        }
    }

}
