/*
 * Records a respawn point when a doodad carrying Respawnable first touches this checkpoint. The
 * collision handler stores the checkpoint's world position on that Respawnable and latches IsSet.
 * It also swaps the sprite from Unset to Set, spawns floating "Checkpoint!" text and plays
 * ActivateSound at the checkpoint. IsSet is serialized and Initialize uses it to pick the sprite,
 * so a saved, activated checkpoint reloads showing its Set image.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(Transform2D))]
    [Dependency(typeof(Collider))]
    [Dependency(typeof(Sprite))]
    public class Checkpoint : DoodadComponent
    {
        public IHandle<IDisplay2DResource> Unset;
        public IHandle<IDisplay2DResource> Set;

        ComponentHandle<Sprite> Sprite;
        ComponentHandle<Transform2D> Transform;

        [Property]
        public IHandle<ISoundResource> ActivateSound;

        /// <summary>
        /// Latches to true on first activation, after which later collisions return early, so only
        /// the first Respawnable to arrive receives this position.
        /// </summary>
        bool IsSet;

        public override void Initialize()
        {
            base.Initialize();
            ConnectToSelf(Collider.Events.CollisionStarted, OnCollisionStarted);
            if (IsSet)
            {
                Sprite.Handle.Source = Set;
            }
            else
            {
                Sprite.Handle.Source = Unset;
            }
        }

        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);
            Sprite.RefreshSibling(info);
            Transform.RefreshSibling(info);
        }
        void OnCollisionStarted(CollisionEvent e)
        {
            if (IsSet)
            {
                return;
            }
            // Collisions with doodads that lack Respawnable leave the checkpoint unset, so it can
            // still be activated later.
            var respawnable = e.OtherDoodad.Get<Respawnable>();
            if (respawnable != null)
            {
                respawnable.LastCheckpointPosition = Transform.Handle.WorldPosition;
                IsSet = true;
                Sprite.Handle.Source = Set;
                var floatText = Space.Create(PixelAssets.FloatingText);
                var floatTransform = floatText.Get<Transform2D>();
                var checkTransform = Owner.Get<Transform2D>();
                floatTransform.WorldPosition = checkTransform.WorldPosition;
                floatText.Get<TextArea>().Text = "Checkpoint!";

                var soundSpace = Space.Get<SoundSpace>();
                // Sound is optional: if the space has no SoundSpace or ActivateSound is null,
                // playback is skipped. The play position adds the transform's Z value to the 2D
                // world position.
                if (soundSpace != null && ActivateSound != null)
                {
                    soundSpace.PlayAt(ActivateSound, new Vector3(checkTransform.WorldPosition, checkTransform.ZValue));
                }
            }
        }
        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member(nameof(ActivateSound), ref ActivateSound, null);
            serializer.Member(nameof(Unset), ref Unset, GraphicsAssets.DefaultAnimation);
            serializer.Member(nameof(Set), ref Set, GraphicsAssets.DefaultAnimation);
            serializer.Member(nameof(IsSet), ref IsSet, false);
        }
    }
}
