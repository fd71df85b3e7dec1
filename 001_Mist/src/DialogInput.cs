/*
 * Listens for raw key and gamepad presses from the engine and advances the owner's PlayerDialog by
 * one line when Tab or Enter is pressed, or the gamepad's X button.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Mist
{
    [Dependency(typeof(PlayerDialog))]
    public class DialogInput : DoodadComponent
    {

        public override void Initialize()
        {
            base.Initialize();
            ConnectTo< RawKeyboardEvent >( ( Composition )Engine, InputKeyboard.Events.RawKeyTriggered, OnKeyTriggered );
            ConnectTo< RawGamePadEvent  >( ( Composition )Engine, InputGamePads.Events.RawGamePadTriggered, OnGamePadTriggered );
        }
        private void OnGamePadTriggered( RawGamePadEvent e )
        {
            if ( e.Button == Buttons.X )
                this.NextLine();
        }
        private void OnKeyTriggered( RawKeyboardEvent e )
        {
            if ( ( e.Key == Keys.Tab ) || ( e.Key == Keys.Enter ) )
                this.NextLine();
        }
        private void NextLine()
        {
            // Looks up PlayerDialog on the owner at each press rather than holding a handle.
            this.Owner.Get<PlayerDialog>().InputNextLine();
        }
    }
}
