/*
 * On click, a button component kills the player doodad in the current level and toggles the pause
 * menu. When Confirm is set, it first shows a message box and waits for that box's ButtonPressed
 * event instead of acting at once.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    /// <summary>
    /// Button which respawns the player
    /// </summary>
    [Dependency(typeof(Button))]
    public class ButtonRespawn : DoodadComponent
    {
        [Property]
        public bool Confirm;
        [Property]
        public string ConfirmMessage;

        public override void Initialize()
        {
            base.Initialize();
            this.ConnectToSelf<ViewportMouseEvent>(Clickable.Events.MouseTriggered, OnMouseTriggered);
        }
        void OnMouseTriggered(ViewportMouseEvent e)
        {
            if (Confirm)
            {
                var space = Activity.Get<MainGame>().ShowMessageBox(ConfirmMessage);
                // The handler is connected to the message box's space, so the answer arrives later
                // as an event. Clicking again before answering opens another box with its own
                // connection.
                this.ConnectTo<ButtonEvent>(space, ButtonMessageBox.Events.ButtonPressed, OnMessageBoxButtonPressed);
            }
            else
            {
                RespawnAndExitPause();
            }
        }
        /// <summary>
        /// If no doodad named Player exists, or it has no Health, nothing is killed, but the pause
        /// menu is still toggled.
        /// </summary>
        private void RespawnAndExitPause()
        {
            var mainGame = Activity.Get<MainGame>();
            var player = mainGame.CurrentLevelSpace.FindDoodadByName("Player");
            if (player != null)
            {
                var health = player.Get<Health>();
                if (health != null)
                {
                    health.Kill();
                }
            }

            mainGame.TogglePauseMenu();
        }
        void OnMessageBoxButtonPressed(ButtonEvent e)
        {
            // An exact, case-sensitive match on the button text. Any other button closes nothing
            // here and does not respawn.
            if(e.Text == "Yes")
                RespawnAndExitPause();
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("Confirm", ref Confirm, true);
            serializer.Member("ConfirmMessage", ref ConfirmMessage, "Are you sure?");
        }
    }
}
