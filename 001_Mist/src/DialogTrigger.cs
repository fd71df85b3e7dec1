/*
 * Shows a text to every doodad with a PlayerDialog that touches this doodad's collider, and
 * withdraws it when contact ends or a trigger reset arrives. Changing Text first removes the old
 * text from all current contacts, then sends the new one. Version is bumped on each full removal,
 * so every source added afterwards carries a new number. Full removal passes true to
 * AttemptRemoveSource, while a single contact ending passes false.
 */
using Microsoft.Xna.Framework.Media;

namespace Mist
{
    [Dependency( typeof( Collider ) )]
    public class DialogTrigger : DoodadComponent
    {
        private string TextInternal;

        [Property]
        [LocallySaved]
        public string Text
        {
            get => TextInternal;
            set
            {
                // Assigning the same text does nothing, so identical writes cause no removal or
                // version bump.
                if( value == TextInternal )
                    return;

                TextInternal = value;

                // Without an owner or collider only the backing field changes.
                if( Owner != null )
                {
                    Collider col = Owner.Get<Collider>();
                    if( col != null )
                    {
                        // Removal comes first because it increments Version, so the re-added
                        // sources carry the new version number.
                        RemoveAllVisibleDialog();
                        foreach( Collider collider in col.Contacts )
                        {
                            PlayerDialog dialog = collider.Doodad.Get<PlayerDialog>();
                            if( dialog != null )
                                dialog.AddSource( Doodad, Text, Version );
                        }
                    }
                }
            }
        }

        [Property]
        public IHandle<ISoundResource> DialogVoice;
        public int Version = 0;

        public override void Initialize()
        {
            base.Initialize();
            ConnectToSelf<CollisionEvent>( Collider.Events.CollisionStarted, OnCollisionStarted );
            ConnectToSelf<CollisionEvent>( Collider.Events.CollisionEnded, OnCollisionEnded );
            ConnectToSelf<TriggerEvent>( Trigger.Events.Reset, OnTriggerReset );
        }

        public void RemoveAllVisibleDialog()
        {
            foreach( Collider contact in Owner.Get<Collider>().Contacts )
            {
                PlayerDialog dialog = contact.Doodad.Get<PlayerDialog>();
                if( dialog != null )
                    dialog.AttemptRemoveSource( Doodad, true );
            }

            Version++;
        }

        void OnTriggerReset( TriggerEvent e )
        {
            RemoveAllVisibleDialog();
            e.Handled = true;
        }

        private PlayerDialog GetDialog( CollisionEvent e )
        {
            return e.OtherDoodad.Get<PlayerDialog>();
        }

        void OnCollisionStarted( CollisionEvent e )
        {
            PlayerDialog dialog = GetDialog( e );
            // Empty text shows nothing; the serializer's empty-string default keeps the backing
            // field non-null after loading.
            if( dialog != null && Text.Length > 0 )
                dialog.AddSource( Doodad, Text, Version );
        }

        void OnCollisionEnded( CollisionEvent e )
        {
            PlayerDialog dialog = GetDialog( e );
            if( dialog != null )
                dialog.AttemptRemoveSource( Doodad, false );
        }


        public override void Serialize( SerialStream serializer )
        {
            base.Serialize( serializer );
            // The backing field is serialized directly, so loading does not run the setter's
            // dialog refresh.
            serializer.Member( "Text", ref TextInternal, "" );
            serializer.Member( "DialogVoice", ref DialogVoice, SoundAssets.NoneSoundCue );
        }
    }
}
