/*
 * Asks the activity's Jukebox to play the configured song at the configured volume. It does so
 * whenever a doodad with a Respawnable component starts colliding with this one, and optionally
 * once on the first space update after initialization.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    public class JukeboxTrigger : DoodadComponent
    {
        [Property]
        public bool PlayOnStartup;

        [LocallySaved, Property]
        public IHandle<ISoundResource> Song;

        [LocallySaved, Property]
        public float Volume;

        /// <summary>
        /// Kept only so the one-time startup handler can disconnect itself.
        /// </summary>
        private EventConnection SpaceUpdate;

        public override void Initialize()
        {
            base.Initialize();

            this.ConnectToSelf<CollisionEvent>(Collider.Events.CollisionStarted, OnCollisionStarted);

            if (PlayOnStartup)
            {
                this.SpaceUpdate = this.ConnectTo<SpaceUpdateEvent>(this.Space, Space.Events.Update, OnSpaceUpdate);
            }
        }

        private void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            // Disconnecting first limits startup playback to the first update, regardless of later
            // frames.
            this.SpaceUpdate.Disconnect();
            AttemptToPlaySong();
        }

        private void AttemptToPlaySong()
        {
            var jukebox = this.Activity.Get<Jukebox>();
            // Without a Jukebox on the activity, the request is silently dropped.
            if (jukebox != null)
            {
                jukebox.Play(this.Song, Volume);
            }
        }

        private void OnCollisionStarted(CollisionEvent e)
        {
            // Collisions with anything lacking a Respawnable component are ignored.
            if (e.OtherDoodad.Get<Respawnable>() != null)
            {
                AttemptToPlaySong();
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("PlayOnStartup", ref PlayOnStartup, false);
            serializer.Member("Song", ref Song, SoundAssets.DefaultSoundEffect);
            serializer.Member("Volume", ref Volume, 0.5f);
        }
    }
}
