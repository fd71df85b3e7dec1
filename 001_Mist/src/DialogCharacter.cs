/*
 * Makes a character face a touching doodad that has a PlayerDialog, and swaps its sprite between
 * the Talk and Idle images. On every space update it scans the collider's current contacts. The
 * first contact with both a PlayerDialog and a Transform2D sets the facing from the horizontal
 * sign of the offset, and that dialog's IsConversing picks the image. With no such contact, the
 * Idle image is shown.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
    [Dependency(typeof(DialogTrigger))]
    [Dependency(typeof(Collider))]
    [Dependency(typeof(Sprite))]
    public class DialogCharacter : DoodadComponent
    {
        [Property]
        public IHandle<IDisplay2DResource> Talk;

        [Property]
        public IHandle<IDisplay2DResource> Idle;

        [Property]
        public IHandle<IDisplay2DResource> Turn;

        public override void Initialize()
        {
            base.Initialize();

            this.ConnectTo<SpaceUpdateEvent>(this.Space, Space.Events.Update, OnSpaceUpdate);

            // The sprite starts flipped, the same facing used when the player stands to the left,
            // so the character has that facing before any contact is seen.
            this.Owner.Get<Sprite>().Options = SpriteEffects.FlipHorizontally;
        }

        private void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            var tx = this.Owner.Get<Transform2D>();
            var collider = this.Owner.Get<Collider>();
            var sprite = this.Owner.Get<Sprite>();
            var thisPos = tx.WorldPosition;
            bool isTalking = false;

            // Contacts whose doodad is gone are skipped. Contacts without a PlayerDialog or
            // Transform2D are passed over, so other touching objects never change facing or image.
            foreach (var otherCollider in collider.Contacts)
            {
                var other = otherCollider.Doodad;
                if (other == null)
                    continue;

                var dialog = other.Get<PlayerDialog>();
                var otherTx = other.Get<Transform2D>();
                if (dialog != null && otherTx != null)
                {
                    isTalking = dialog.IsConversing;

                    // Example: player at X 40, character at X 100 gives diff.X -60, so the sprite
                    // flips. At X 160 it is unflipped. At exactly X 100 the previous facing is
                    // kept.
                    var diff = otherTx.WorldPosition - thisPos;
                    if (diff.X < 0)
                    {
                        sprite.Options = SpriteEffects.FlipHorizontally;
                        break;
                    }
                    else if (diff.X > 0)
                    {
                        sprite.Options = SpriteEffects.None;
                        break;
                    }
                    // All three branches stop the scan, so only the first qualifying contact ever
                    // counts, even with several players touching.
                    break;
                }
            }

            if (isTalking)
            {
                sprite.Source = this.Talk;
            }
            else
            {
                sprite.Source = this.Idle;
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            // All three images default to the engine's default animation when absent from the
            // stream.
            serializer.Member("Talk", ref Talk, GraphicsAssets.DefaultAnimation);
            serializer.Member("Idle", ref Idle, GraphicsAssets.DefaultAnimation);
            serializer.Member("Turn", ref Turn, GraphicsAssets.DefaultAnimation);
        }
    }
}
