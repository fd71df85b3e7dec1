/*
 * ButtonEvent reports which message-box button was pressed. When the mouse is triggered,
 * ButtonMessageBox fills that event with its doodad, the doodad's name and the TextArea text. It
 * sends the event on its own space and then destroys that space, closing the box after one answer.
 */
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace Mist
{
    public class ButtonEvent : BaseEvent<ButtonEvent>
    {
        public Doodad Button;
        public string Name;
        public string Text;
    }

    [Dependency(typeof(Button))]
    public class ButtonMessageBox : DoodadComponent
    {
        public static class Events
        {
            public static readonly Event<ButtonEvent> ButtonPressed = new Event<ButtonEvent>();
        }

        public override void Initialize()
        {
            base.Initialize();
            ConnectToSelf(Clickable.Events.MouseTriggered, this.OnMouseTriggered);
        }

        private void OnMouseTriggered(ViewportMouseEvent e)
        {
            var buttonEvent = new ButtonEvent();
            buttonEvent.Button = this.Doodad;
            buttonEvent.Name = this.Doodad.Name;
            // Without a TextArea, Text stays null, so "Yes" checks made by listeners fail.
            if (Owner.Get<TextArea>() != null)
            {
                buttonEvent.Text = Owner.Get<TextArea>().Text;
            }

            // Listeners such as ButtonExit connect to this space, so the event goes out on it
            // before the space is destroyed.
            Space.SendEvent(this, Events.ButtonPressed, buttonEvent);
            Space.Destroy();
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
        }
    }
}
