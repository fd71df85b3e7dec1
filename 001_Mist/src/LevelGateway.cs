/*
 * Moves the player to a named gateway when the player touches this collider, either inside the
 * current space or after loading another level. OnCollisionStarted pauses the space and asks
 * MainGame for a transition. Once the screen is black, TeleportToGateway places the player on the
 * doodad named ToGateway and unpauses. CollidingWithPlayers tracks overlapping players, and the
 * destination gateway's set is pre-filled with the arriving player so landing there does not send
 * them straight back.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Mist
{
    [Dependency(typeof(Collider))]
    public class LevelGateway : DoodadComponent
    {
        [Property]
        [LocallySaved]
        [Nullable]
        public IHandle<CloneableResource<Space>> ToLevel;
        [Property]
        [LocallySaved]
        public string ToGateway;
        [Property]
        [LocallySaved]
        public string DialogText;

        /// <summary>
        /// Players enter this set on collision start or on teleport arrival and leave it on
        /// collision end; a player already in the set cannot trigger this gateway.
        /// </summary>
        internal HashSet<Doodad> CollidingWithPlayers = new HashSet<Doodad>();

        public override void Initialize()
        {
            base.Initialize();
            ConnectToSelf(Collider.Events.CollisionStarted, OnCollisionStarted);
            ConnectToSelf(Collider.Events.CollisionEnded, OnCollisionEnded);
        }

        void OnCollisionEnded(CollisionEvent e)
        {
            var other = e.OtherDoodad;
            if (other.Get<PlayerInput>() != null)
            {
                CollidingWithPlayers.Remove(other);
            }
        }
        void OnCollisionStarted(CollisionEvent e)
        {
            var other = e.OtherDoodad;
            if (other.Get<PlayerInput>() != null && !CollidingWithPlayers.Contains(other))
            {
                CollidingWithPlayers.Add(other);
                Space.Paused = true;
                var game = Activity.Get<MainGame>();
                bool done = false;
                var currentLevel = ToLevel;
                // An unset, default or none ToLevel means the target is this same level. If the
                // named gateway exists in the current space, a transition teleports the player
                // without reloading; otherwise the same archetype is reloaded through LoadLevel.
                if (currentLevel == null || currentLevel == EngineAssets.DefaultSpace || currentLevel == EngineAssets.NoneSpace)
                {
                    currentLevel = Space.Archetype;
                    if (GetLevelGateway(Space) != null)
                    {
                        // ToGateway is passed as the level name with the dropdown shown, so the
                        // gateway's name appears on the transition screen.
                        game.CreateLevelTransition(ToGateway, false, DialogText, () =>
                         {
                             TeleportToGateway(Space);
                             return Space;
                         });
                        done = true;
                    }
                }
                if (!done)
                {
                    game.LoadLevel(currentLevel, null, DialogText, TeleportToGateway);
                }
            }
        }

        /// <summary>
        /// Returns null unless the space has a doodad named Player and ToGateway is non-empty; only
        /// then is the destination looked up by name.
        /// </summary>
        Doodad GetLevelGateway(Space space)
        {
            var player = space.FindDoodadByName("Player");
            if (player == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(ToGateway))
            {
                return null;
            }
            var gateway = space.FindDoodadByName(ToGateway);
            return gateway;
        }
        /// <summary>
        /// Receives the space that is active after the transition, which for a reload is the newly
        /// created level instance, so lookups happen in the destination level.
        /// </summary>
        void TeleportToGateway(Space space)
        {
            var player = space.FindDoodadByName("Player");
            if (player == null)
            {
                return;
            }
            var gateway = GetLevelGateway(space);
            if (gateway != null)
            {
                var other = gateway.Get<LevelGateway>();
                if (other != null)
                {
                    other.CollidingWithPlayers.Add(player);
                    CollidingWithPlayers.Remove(player);
                }
                var otherPos = gateway.Get<Transform2D>().WorldPosition;
                player.Get<Transform2D>().WorldPosition = otherPos;
            }
            space.Paused = false;
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member(nameof(ToLevel), ref ToLevel, EngineAssets.DefaultSpace);
            serializer.Member(nameof(ToGateway), ref ToGateway, "");
            serializer.Member(nameof(DialogText), ref DialogText, "");
        }
    }
}
