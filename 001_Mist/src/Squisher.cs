using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Mist
{
    public class Squisher : DoodadComponent
    {
        ComponentHandle<Transform2D> Transform;

        [Property]
        public float Speed;

        public override void Initialize()
        {
            base.Initialize();

            var input = Engine.Get<InputKeyboard>();
            this.ConnectTo<RawKeyboardEvent>(input, InputKeyboard.Events.RawKeyHeld, OnKeyHeld);
        }

        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);
            Transform.RefreshSibling(info);
        }

        private void OnKeyHeld(RawKeyboardEvent e)
        {
            var moveDir = Vector2.Zero;

            switch (e.Key)
            {
                case Microsoft.Xna.Framework.Input.Keys.J:
                    moveDir += new Vector2(-1, 0);
                    break;
                case Microsoft.Xna.Framework.Input.Keys.L:
                    moveDir += new Vector2(1, 0);
                    break;
                case Microsoft.Xna.Framework.Input.Keys.I:
                    moveDir += new Vector2(0, 1);
                    break;
                case Microsoft.Xna.Framework.Input.Keys.K:
                    moveDir += new Vector2(0, -1);
                    break;
            }

            // GraphicsArea is looked up again on every event; keys outside the switch add zero.
            var graphicsArea = Owner.Get<GraphicsArea>();
            graphicsArea.Dimensions += moveDir * Speed;
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            // Speed defaults to 5 units per key event.
            serializer.Member("Speed", ref Speed, 5);
        }
    }
}
