/*
 * Moves the owner each space update from keyboard input: A and D on X, S and W on Y, with W being
 * +Y. Movement is MoveSpeed units per second of scaled frame time. Opposite keys cancel each
 * other. Because key directions add without normalizing, holding W and D moves about 1.41 times
 * MoveSpeed. MoveSpeed defaults to 500.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Mist
{
    [Dependency(typeof(Transform2D))]
    public class SimpleMover : DoodadComponent
    {
        /// <summary>
        /// Resolved from the sibling Transform2D in RefreshHandles and used on every update.
        /// </summary>
        ComponentHandle<Transform2D> Transform;

        //serialized
        [Property]
        public float MoveSpeed;

        public override void Initialize()
        {
            base.Initialize();
            ConnectTo<SpaceUpdateEvent>(Space, Space.Events.Update, OnSpaceUpdate, target: null);
        }

        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);

            Transform.RefreshSibling(info);
        }

        void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            // For example, 0.016 s at speed 500 moves 8 units along each held axis.
            float dt = e.ScaledFrameTime;

            //update position
            Transform2D transform = Transform.Handle;
            InputKeyboard keyboard = Engine.Get<InputKeyboard>();
            Vector2 direction = new Vector2();
            if (keyboard.State.IsKeyDown(Keys.A))
            {
                direction += new Vector2(-1, 0);
            }

            if (keyboard.State.IsKeyDown(Keys.D))
            {
                direction += new Vector2(1, 0);
            }

            if (keyboard.State.IsKeyDown(Keys.S))
            {
                direction += new Vector2(0, -1);
            }

            if (keyboard.State.IsKeyDown(Keys.W))
            {
                direction += new Vector2(0, 1);
            }
            if (keyboard.State.IsKeyDown(Keys.P))
            {
                // Force some computation.
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < 100000; ++i)
                {
                    builder.Append(i);
                }
                var box = builder.ToString();
            }
            // Assigning WorldPosition directly skips any physics or collision, so the owner can
            // pass through obstacles.
            transform.WorldPosition += direction * MoveSpeed * dt;
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member<float>(nameof(MoveSpeed), ref MoveSpeed, 500);
        }
    }
}
