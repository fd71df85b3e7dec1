/*
 * When the mouse is triggered, asks in a message box whether to quit. Engine.Shutdown runs only
 * when the pressed answer's text is "Yes".
 */
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(Button))]
    public class ButtonExit : DoodadComponent
    {
        public override void Initialize()
        {
            base.Initialize();
            ConnectToSelf(Clickable.Events.MouseTriggered, this.OnMouseTriggered);
        }

        private void OnMouseTriggered(ViewportMouseEvent e)
        {
            var spaceSpace = Activity.Get<MainGame>().ShowMessageBox("Are you sure you want to quit to the OS?");
            // Connects to the returned message-box space, because ButtonMessageBox sends
            // ButtonPressed there.
            ConnectTo(spaceSpace, ButtonMessageBox.Events.ButtonPressed, OnMessageBoxButtonPressed);
        }

        private void OnMessageBoxButtonPressed(ButtonEvent e)
        {
            if (e.Text == "Yes")
            {
                Engine.Shutdown();
            }
        }
    }
}
