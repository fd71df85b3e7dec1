/*
 * Flies a vehicle by applying its Movement input as a force on the pixel body every space update.
 * While controlled, gravity is switched off; once uncontrolled, gravity returns and Movement is
 * zeroed. The sprite is flipped to face the horizontal direction, and the body is tilted toward a
 * fixed angle by easing its world rotation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
    [Interface(typeof(Vehicle))]
    public class Helicopter : Vehicle
    {
        [Property]
        public float MaxForce;

        [Property]
        public float TiltAngleDegrees;

        [Property]
        public float Smoothing;

        public override void Initialize()
        {
            base.Initialize();

            this.ConnectTo<SpaceUpdateEvent>(this.Space, Space.Events.Update, OnSpaceUpdate);
        }

        private void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            var tx = this.Owner.Get<Transform2D>();
            var body = this.Owner.Get<PixelBody>();
            var collider = this.Owner.Get<Collider>();

            // Physics rotation is locked so that the only rotation comes from the tilt easing
            // below.
            body.FixedRotation = true;

            // The force uses Movement before it is cleared, so the last input is still applied for
            // the update in which control ends.
            body.ApplyForce(this.Movement * MaxForce);
            body.IgnoreGravity = this.Controlled;

            if (!this.Controlled)
                this.Movement = Vector2.Zero;

            var sprite = Owner.Get<Sprite>();
            float targetAngle = 0;
            // Moving right tilts by the negative angle and moving left by the positive one. With
            // no horizontal input the target is level, and the sprite keeps its last flip.
            if (Movement.X > 0)
            {
                sprite.Options = SpriteEffects.None;
                targetAngle = -TiltAngleDegrees;
            }
            else if (Movement.X < 0)
            {
                sprite.Options = SpriteEffects.FlipHorizontally;
                targetAngle = TiltAngleDegrees;
            }
            else
            {
                targetAngle = 0f;
            }
            // Eases a fixed fraction per update, not scaled by frame time. Example: Smoothing 0.1
            // from 0 toward -15 gives -1.5, then -2.85, then -4.065.
            tx.WorldRotationDegrees = MathHelper.Lerp(tx.WorldRotationDegrees, targetAngle, Smoothing);
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("MaxForce", ref MaxForce, 6000);
            serializer.Member("TiltAngleDegrees", ref TiltAngleDegrees, 15);
            serializer.Member("Smoothing", ref Smoothing, 0.1f);
        }
    }
}
