/*
 * Steers a character toward, or away from, the behaviour's target on each update by writing
 * movement and dash input into the sibling CharacterMovement. UpdateBehavior turns the offset to
 * the target into a unit direction, which can be flattened to horizontal and reversed. It then
 * decides dashing by comparing the event's Distance with DashDistance. A tether keeps the
 * character near where it stood on its first update: once it is beyond TeatherLength, it may only
 * move in directions that lead back.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(Transform2D))]
    [Dependency(typeof(CharacterMovement))]
    [Dependency(typeof(Ai))]
    public class AiFollower : AiBehavior
    {
        ComponentHandle<Transform2D> Transform;
        ComponentHandle<CharacterMovement> Character;

        [Property]
        public float DashDistance;
        [Property]
        public bool CanMoveUp;
        [Property]
        public bool MoveAway;
        [Property]
        [LocallySaved]
        public float TeatherLength;

        /// <summary>
        /// MathEx.InvalidVector2 marks a start position that has not been captured yet; it is set on the
        /// first behaviour update.
        /// </summary>
        Vector2 StartPosition = MathEx.InvalidVector2;

        public override bool FaceTargetDefault
        {
            get
            {
                return true;
            }
        }
        public override void Initialize()
        {
            base.Initialize();
        }

        public override void UpdateBehavior(BehaviorEvent e)
        {
            base.UpdateBehavior(e);
            // The anchor is captured on the first behaviour update rather than in Initialize, so
            // the tether centres on wherever the doodad stands when the behaviour first runs.
            if (StartPosition == MathEx.InvalidVector2)
            {
                StartPosition = Owner.Get<Transform2D>().WorldPosition;
            }
            Vector2 myPosition = Transform.Handle.WorldPosition;
            Vector2 diff = e.TargetWorldPosition - myPosition;
            if (!CanMoveUp)
            {
                // With the vertical offset dropped, a target straight above gives a zero diff, and
                // NormalizedOrZero then yields no movement.
                diff.Y = 0;
            }
            Vector2 direction = diff.NormalizedOrZero();
            if (MoveAway)
            {
                direction = -direction;
                // Fleeing dashes while the target is close (Distance <= DashDistance), and
                // following dashes while it is far. Distance comes from the event, so flattening
                // diff does not change this test.
                Character.Handle.InputDash = e.Distance <= DashDistance;
            }
            else
            {
                Character.Handle.InputDash = e.Distance >= DashDistance;
            }
            // A TeatherLength of 0, the serialized default, disables the tether.
            if (TeatherLength > 0)
            {
                if (Vector2.Distance(StartPosition, myPosition) > TeatherLength)
                {
                    Vector2 generalDirection = (StartPosition - myPosition).NormalizedOrZero();
                    // Outside the tether, a direction is kept only if it has a positive component
                    // toward the start. Example: start (0,0), position (150,0), tether 100,
                    // direction (1,0) gives generalDirection (-1,0) and a dot of -1, so the
                    // character stops; a perpendicular direction gives a dot of 0 and also stops.
                    if (Vector2.Dot(direction, generalDirection) <= 0)
                    {
                        direction = Vector2.Zero;
                    }
                }
            }
            Character.Handle.InputMovement = direction;
        }
        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member(nameof(DashDistance), ref DashDistance, 200);
            serializer.Member(nameof(CanMoveUp), ref CanMoveUp, false);
            serializer.Member(nameof(MoveAway), ref MoveAway, false);
            serializer.Member(nameof(TeatherLength), ref TeatherLength, 0f);
        }
        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);
            Character.RefreshSibling(info);
            Transform.RefreshSibling(info);
        }
    }
}
