/*
 * Recreates a dead Respawnable's doodad after a delay. Respawn serializes the doodad to a memory
 * stream immediately. It then schedules a space action that waits RespawnTime and queues loading
 * of the chunk at the last checkpoint. Once that chunk is loaded, it deserializes a new copy into
 * the space, refills its health, places it at the checkpoint and zeroes any PixelBody velocity.
 */
using System.IO;
using Microsoft.Xna.Framework;

namespace Mist
{
    public class RespawnManager : SpaceComponent
    {
        [Property]
        public float RespawnTime;

        public override void Initialize()
        {
            base.Initialize();
        }

        public void Respawn(Respawnable entity)
        {
            var stream = new MemoryStream();
            // The snapshot is taken at the moment of death, and the stream is rewound so the later
            // deserialize reads from the start.
            SerialStream.Serialize(entity.Doodad, stream);
            stream.Position = 0;
            var respawnPosition = entity.LastCheckpointPosition;

            var grid = Space.Get<PixelGrid>();
            Space.Actions.Add(new ActionDelayCall(RespawnTime, () =>
            {
                // Checked at both asynchronous steps, so a manager deactivated during the delay or
                // the chunk load spawns nothing.
                if (!Active)
                {
                    return;
                }

                var chunkPosition = grid.RealToChunkWorldPosition(respawnPosition);
                grid.SafeQueueLoadInMemoryChunk(chunkPosition, chunk =>
                {
                    if (!Active)
                    {
                        return;
                    }

                    var doodad = SerialStream.Deserialize<Doodad>(new StreamReader(stream), null, new DoodadContext()
                    {
                        Space = Space,
                        Parent = null,
                        Doodads = Space.Doodads,
                    });

                    // Every respawn starts at full health.
                    var health = doodad.Get<Health>();
                    health.Value = health.Total;

                    doodad.Get<Transform2D>().WorldPosition = respawnPosition;

                    var body = doodad.Get<PixelBody>();
                    if (body != null)
                    {
                        body.LinearVelocity = Vector2.Zero;
                        body.AngularVelocity = 0;
                    }
                });
            })
            );
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            // The delay defaults to 1.5 seconds.
            serializer.Member("RespawnTime", ref RespawnTime, 1.5f);
        }
    }
}
