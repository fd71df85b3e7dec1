/*
 * When the mouse is triggered, applies the current Options, including values that ButtonOption
 * buttons have only stored.
 */
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(Button))]
    public class ButtonOptionApply : DoodadComponent
    {
        public override void Initialize()
        {
            base.Initialize();
            ConnectToSelf(Clickable.Events.MouseTriggered, this.OnMouseTriggered);
        }

        private void OnMouseTriggered(ViewportMouseEvent e)
        {
            Options.GetOptions(Activity).Apply();
        }
    }

}
