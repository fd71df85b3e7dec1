/*
 * When the mouse is triggered, toggles MainGame's pause menu, whether or not the Button is
 * Enabled.
 */
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(Button))]
    public class ButtonPause : DoodadComponent
    {
        public override void Initialize()
        {
            base.Initialize();
            ConnectToSelf(Clickable.Events.MouseTriggered, this.OnMouseTriggered);
        }

        private void OnMouseTriggered(ViewportMouseEvent e)
        {
            Activity.Get<MainGame>().TogglePauseMenu();
        }
    }
}
