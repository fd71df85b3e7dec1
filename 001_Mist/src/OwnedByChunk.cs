/*
 * Freezes a pixel-physics body while any probed point of its area lies over an unloaded chunk, and
 * wakes it once all of them are loaded again. After each space update it probes the owner's world
 * position and the four points half of Dimensions away along each axis. If the grid has no chunk
 * at any of them, the body is deactivated and its motion cleared, and an attached sound emitter is
 * turned down. Otherwise the body is reactivated and the sound restored.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(PixelBody))]
    public class OwnedByChunk : DoodadComponent
    {
        [Property]
        public Vector2 Dimensions;

        public override void Initialize()
        {
            base.Initialize();
            ConnectTo(Space, Space.Events.PostUpdate, OnSpacePostUpdate);
        }

        bool IsChunkUnloaded(PixelGrid grid, Vector2 position)
        {
            return grid.GetChunkAt(position) == null;
        }

        void OnSpacePostUpdate(SpaceUpdateEvent e)
        {
            PixelGrid grid = Space.Get<PixelGrid>();
            PixelBody body = Owner.Get<PixelBody>();
            Transform2D transform = Owner.Get<Transform2D>();
            SoundEmitter2D emitter = Owner.Get<SoundEmitter2D>();
            // With the default Dimensions of (100, 100), the probes sit 50 units left, right,
            // above and below the center; corners are not checked.
            if (IsChunkUnloaded(grid, transform.WorldPosition) ||
                IsChunkUnloaded(grid, transform.WorldPosition - new Vector2(Dimensions.X / 2, 0)) ||
                IsChunkUnloaded(grid, transform.WorldPosition - new Vector2(-Dimensions.X / 2, 0)) ||
                IsChunkUnloaded(grid, transform.WorldPosition - new Vector2(0, Dimensions.Y / 2)) ||
                IsChunkUnloaded(grid, transform.WorldPosition - new Vector2(0, -Dimensions.Y / 2)))
            {
                body.Active = false;
                // The velocity is cleared so the body does not resume with stale momentum when its
                // chunk loads again, and so are the forces that pile up while the body is stopped.
                body.LinearVelocity = Vector2.Zero;
                body.AngularVelocity = 0;
                body.ExternalForces = Vector2.Zero;
                if (emitter != null)
                {
                    emitter.PostVolumeTarget = 0;
                }
            }
            else
            {
                body.Active = true;
                if (emitter != null)
                {
                    emitter.PostVolumeTarget = 1;
                }
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("Dimensions", ref Dimensions, new Vector2(100, 100));
        }
    }
}
