/*
 * Moves its doodad toward a linked target's world position plus Offset once per space PostUpdate.
 * The step is a base LinearSpeed per second plus a catch-up term that grows with how far the
 * follower lags beyond LerpUntilDistance. The Transform2D is cached at Initialize before the
 * handler is connected.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Mist
{
    [AutoSerialize]
    [Dependency(typeof(Transform2D))]
    public class Follower : DoodadComponent
    {
        [AutoSerialize]
        [Property]
        public DoodadLink Target = DoodadLink.Empty;
        [AutoSerialize]
        [Property]
        public Vector2 Offset;
        [AutoSerialize]
        [Property]
        public float LinearSpeed = 100;
        [AutoSerialize]
        [Property]
        public float LerpSpeed = 0.1f;
        [AutoSerialize]
        [Property]
        public float LerpUntilDistance = 200;

        private Transform2D Transform;

        public override void Initialize()
        {
            base.Initialize();
            Transform = Owner.Get<Transform2D>();

            this.ConnectTo<SpaceUpdateEvent>(Space, Space.Events.PostUpdate, OnSpacePostUpdate);
        }

        private void OnSpacePostUpdate(SpaceUpdateEvent e)
        {
            var doodad = Target.Doodad;
            // A missing target, or a target without Transform2D, leaves the follower where it is
            // for this frame.
            if (doodad != null)
            {
                var doodadTranform = doodad.Get<Transform2D>();
                if (doodadTranform != null)
                {
                    var desiredPosition = doodadTranform.WorldPosition + Offset;

                    var differenceVector = desiredPosition - Transform.WorldPosition;
                    // Example: at 300 units away, with LerpUntilDistance 200 and LerpSpeed 0.1,
                    // the catch-up is (300 - 200) * 0.1 = 10 extra units this frame. Within 200
                    // units it adds nothing.
                    float lengthOver = Math.Max(differenceVector.Length() - LerpUntilDistance, 0) * LerpSpeed;

                    var speed = LinearSpeed * e.ScaledFrameTime;
                    speed += lengthOver;
                    // The step is capped at speed. When the remaining gap is shorter, the full
                    // difference is applied, so the follower lands exactly on the desired position
                    // rather than overshooting.
                    if (differenceVector.Length() > speed)
                    {
                        differenceVector = differenceVector.NormalizedOrZero() * speed;
                    }

                    Transform.WorldPosition += differenceVector;
                }
            }
        }
    }
}
