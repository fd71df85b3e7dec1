/*
 * Remembers a checkpoint for a doodad and asks the space's RespawnManager to respawn it when its
 * Health signals death. In game mode, the first local-properties override records the current
 * world position, unless a checkpoint already exists. Assigning LastCheckpointPosition sets one
 * explicitly. Both the position and the WasCheckpointHit flag are serialized, so the respawned
 * copy built from the snapshot keeps its checkpoint.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(Health))]
    [Dependency(typeof(Transform2D))]
    public class Respawnable : DoodadComponent
    {
        ComponentHandle<RespawnManager> Manager;
        internal ComponentHandle<Transform2D> Transform;

        Vector2 LastCheckpointPositionInternal;
        bool WasCheckpointHit;
        internal Vector2 LastCheckpointPosition
        {
            get
            {
                return LastCheckpointPositionInternal;
            }
            // Marks the checkpoint as hit, so later overrides do not replace it with the current
            // position.
            set
            {
                LastCheckpointPositionInternal = value;
                WasCheckpointHit = true;
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            this.ConnectToSelf<HealthEvent>(Health.Events.Death, OnDeath);
            Space.OnRefreshHandles += RefreshHandles;
        }

        public override void LocalPropertiesOverridden()
        {
            base.LocalPropertiesOverridden();

            // The first time this object is overridden, sometimes it's in the editor.
            // In the editor, we don't want to just copy the entire component map
            // of defaults preceeding it into the the respawn position.
            if (!WasCheckpointHit && Activity.RunMode == ActivityMode.Game)
            {
                // Only the first game-mode override records the position; after that the flag
                // blocks it.
                LastCheckpointPositionInternal = Transform.Handle.WorldPosition;
                WasCheckpointHit = true;
            }
        }

        public override void Destroy()
        {
            base.Destroy();

            Space.OnRefreshHandles -= RefreshHandles;
        }

        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);

            // The manager is looked up on the space rather than on this doodad; OnDeath uses it.
            Manager.RefreshRemote(info, Space);
            Transform.RefreshSibling(info);
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("LastCheckpointPosition", ref LastCheckpointPositionInternal, Vector2.Zero);

            // Saving from the editor writes the flag as false. The loaded game object then takes
            // its position at the first override.
            if (Activity.RunMode == ActivityMode.Editor)
            {
                WasCheckpointHit = false;
            }

            serializer.Member("WasCheckpointHit", ref WasCheckpointHit, false);
        }

        /// <summary>
        /// Passes this component; the manager reads its Doodad and its LastCheckpointPosition.
        /// </summary>
        private void OnDeath(HealthEvent e)
        {
            Manager.Handle.Respawn(this);
        }
    }
}
