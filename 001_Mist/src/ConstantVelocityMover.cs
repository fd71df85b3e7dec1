/*
 * Moves its doodad in a straight line by adding DirectionAndSpeed times the scaled frame time to
 * its local position on every space update. The vector is therefore in units per second and
 * defaults to moving along negative Y.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(Transform2D))]
    public class ConstantVelocityMover : DoodadComponent
    {
        [Property]
        public Vector2 DirectionAndSpeed;

        public override void Initialize()
        {
            base.Initialize();

            this.ConnectTo<SpaceUpdateEvent>(Space, Space.Events.Update, OnSpaceUpdate);
        }

        private void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            Owner.Get<Transform2D>().LocalPosition += DirectionAndSpeed * e.ScaledFrameTime;
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("DirectionAndSpeed", ref DirectionAndSpeed, new Vector2(0, -1));
        }
    }
}
