/*
 * Moves and rotates the owning doodad's Transform2D from held keys. Initialize subscribes to the
 * engine keyboard's RawKeyHeld event. Each event adds one step of MoveSpeed along an axis (arrow
 * keys or WASD), or RotateSpeed radians (Q/E), to the transform's local position or rotation. The
 * handler reads the sibling Transform2D that RefreshHandles resolves.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Mist
{
    public class Mover : DoodadComponent
    {
        ComponentHandle<Transform2D> Transform;

        [Property]
        public float MoveSpeed;

        [Property]
        public float RotateSpeed;

        public override void Initialize()
        {
            base.Initialize();

            var input = Engine.Get<InputKeyboard>();
            this.ConnectTo<RawKeyboardEvent>(input, InputKeyboard.Events.RawKeyHeld, OnKeyHeld);
        }

        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);
            // Resolves the Transform2D on the same doodad; OnKeyHeld dereferences it.
            Transform.RefreshSibling(info);
        }

        /// <summary>
        /// Each event carries one key, so the move is a single unit axis or zero. Up adds +Y and Q
        /// turns positive. For example, with MoveSpeed 5, each held-D event adds 5 to
        /// LocalPosition.X. Unlisted keys add zero.
        /// </summary>
        private void OnKeyHeld(RawKeyboardEvent e)
        {
            var moveDir = Vector2.Zero;
            float rotateDir = 0;

            switch (e.Key)
            {
                case Keys.Left:
                case Keys.A:
                    moveDir += new Vector2(-1, 0);
                    break;
                case Keys.Right:
                case Keys.D:
                    moveDir += new Vector2(1, 0);
                    break;
                case Keys.Up:
                case Keys.W:
                    moveDir += new Vector2(0, 1);
                    break;
                case Keys.Down:
                case Keys.S:
                    moveDir += new Vector2(0, -1);
                    break;
                case Keys.Q:
                    rotateDir += 1;
                    break;
                case Keys.E:
                    rotateDir += -1;
                    break;
            }

            Transform.Handle.LocalPosition += moveDir * MoveSpeed;
            Transform.Handle.LocalRotationRadians += rotateDir * RotateSpeed;
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            // Both speeds default to 5 units per key event.
            serializer.Member("MoveSpeed", ref MoveSpeed, 5);
            serializer.Member("RotateSpeed", ref RotateSpeed, 5);
        }
    }
}
