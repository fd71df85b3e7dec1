/*
 * When the mouse is triggered, hands the Command string to Process.Start. If ForceWindowedMode is
 * set, it first sets the Options Screen value to 1 and applies it.
 */
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace Mist
{
    /// <summary>
    /// There is no Serialize override, so the fields marked AutoSerialize are the ones persisted.
    /// </summary>
    [Dependency(typeof(Button))]
    [AutoSerialize]
    public class ButtonExecute : DoodadComponent
    {
        [AutoSerialize()]
        [Property()]
        public string Command = "https://www.google.com";

        [AutoSerialize()]
        [Property()]
        public bool ForceWindowedMode = true;

        public override void Initialize()
        {
            base.Initialize();
            ConnectToSelf(Clickable.Events.MouseTriggered, this.OnMouseTriggered);
        }

        private void OnMouseTriggered(ViewportMouseEvent e)
        {
            // A null, empty or whitespace command does nothing at all, including no change to the
            // screen setting.
            if (string.IsNullOrWhiteSpace(Command))
            {
                return;
            }

            if (ForceWindowedMode)
            {
                Options options = Options.GetOptions(Activity);
                if (options != null)
                {
                    // The new screen setting is applied before the external process starts.
                    options.Screen = 1;
                    options.Apply();
                }
            }

            // The whole string is passed as the file name, with no separate argument list.
            System.Diagnostics.Process.Start(Command);
        }
    }
}
