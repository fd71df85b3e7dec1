/*
 * Walks a character back and forth by feeding a horizontal input of Direction to CharacterMovement
 * and flipping that direction every TimeToChangeDirection seconds. The timer starts full at
 * Initialize, and Direction is locally saved along with the period.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    [AutoSerialize]
    [Dependency(typeof(CharacterMovement))]
    [Dependency(typeof(Health))]
    public class Hound : DoodadComponent
    {
        [AutoSerialize]
        [Property]
        [LocallySaved]
        public float Direction = 1.0f;
        [AutoSerialize]
        [Property]
        [LocallySaved]
        public float TimeToChangeDirection = 1;

        float Timer;

        public override void Initialize()
        {
            base.Initialize();

            Timer = TimeToChangeDirection;

            this.ConnectTo<SpaceUpdateEvent>(Space, Space.Events.Update, OnSpaceUpdate);
        }

        private void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            var movement = Owner.Get<CharacterMovement>();
            var health = Owner.Get<Health>();
            // Movement input and the timer only advance while Health reports an active status
            // effect. Otherwise InputMovement keeps whatever value it last had.
            if (health.IsStatusAnyEffectActive == true)
            {
                movement.InputMovement = new Vector2(Direction, 0.0f);

                Timer -= e.ScaledFrameTime;
                if (Timer < 0)
                {
                    // Adding the period, rather than resetting the timer, keeps the overshoot.
                    // With a period of 1, a timer at -0.1 becomes 0.9.
                    Timer += TimeToChangeDirection;
                    Direction = -Direction;
                }
            }
        }
    }
}
