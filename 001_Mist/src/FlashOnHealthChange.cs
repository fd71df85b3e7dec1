/*
 * Flashes a sibling sprite's colour and plays a sound whenever this doodad's health changes, and
 * plays a positional sound when it dies. Health events on the owner call the trigger methods,
 * which only reset a hurt or heal timer and start a sound. Each space update then drives the
 * actual colour from those timers. Hurt has priority over heal, and FlashTimer is shared by both.
 * The sprite returns to DefaultColor once both timers run out.
 */
using Microsoft.Xna.Framework;

namespace Mist
{

    [Dependency(typeof(Sprite))]
    public class FlashOnHealthChange : DoodadComponent
    {
        /// <summary>
        /// Resolved in RefreshHandles; Initialize and every update read the Sprite through it.
        /// </summary>
        private ComponentHandle<Sprite> Sprite;
        
        #region Public Members
        [Property]
        public Color DefaultColor;
        [Property]
        public Color HurtColor;
        [Property] 
        public Color HealColor;

        [Property]
        public float SecondsPerFlash;
        [Property]
        public float FlashLengthSeconds;

        [Property]
        public IHandle<ISoundResource> HealSound;
        [Property]
        public IHandle<ISoundResource> HurtSound;
        [Property]
        public IHandle<ISoundResource> DeathSound;
        #endregion

        /// <summary>
        /// Shared by the hurt and heal branches, so a sound of either kind blocks the next sound of
        /// either kind until it finishes.
        /// </summary>
        private SoundInstance LastSoundInstance;
        /// <summary>
        /// Seconds of flashing left; the update loop counts these down, and a value at or below
        /// zero means idle.
        /// </summary>
        private float HurtTimer;
        private float HealTimer;
        /// <summary>
        /// Position within the current flash period; it carries over from a hurt flash into a
        /// following heal flash and is only zeroed once both are idle.
        /// </summary>
        private float FlashTimer;

        public override void Initialize()
        {
            base.Initialize();

            ConnectToSelf<HealthEvent>(Health.Events.Changed, OnHealthChanged);
            ConnectToSelf<HealthEvent>(Health.Events.Death, OnDeath);
            ConnectTo<SpaceUpdateEvent>(Space, Space.Events.Update, OnSpaceUpdate, target: null);

            // Transparent is the serialized default and acts as "not set", so an unconfigured
            // component adopts the sprite's existing colour as its resting colour.
            if (DefaultColor == Color.Transparent)
            {
                DefaultColor = Sprite.Handle.Color;
            }

        }

        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);
            // Re-resolves the Sprite handle from the same owner; the class-level Dependency
            // attribute names Sprite.
            Sprite.RefreshSibling(info);
        }

        void OnDeath(HealthEvent e)
        {
            TriggerDeath();
        }

        void OnHealthChanged(HealthEvent e)
        {
            TriggerHealthChange(e.ChangeAmount);
        }

        public void TriggerDeath()
        {
            // Uses the space's SoundSpace at the owner's world position and Z value rather than
            // the optional SoundEmitter2D.
            SoundSpace soundSpace = Space.Get<SoundSpace>();
            var transform = Owner.Get<Transform2D>();
            soundSpace.PlayAt(DeathSound, new Vector3(transform.WorldPosition, transform.ZValue));
        }

        public void TriggerHealthChange(float changeAmount)
        {
            // The emitter is optional; without one, damage and healing still flash but make no
            // sound.
            SoundEmitter2D emitter = Owner.Get<SoundEmitter2D>();
            //taking damage
            if (changeAmount < 0)
            {
                // Each hit restarts the window at FlashLengthSeconds instead of adding to it, so
                // repeated hits never stack beyond one window.
                HurtTimer = FlashLengthSeconds;

                if (emitter != null && !SoundInstance.IsPlaying(LastSoundInstance))
                {
                    LastSoundInstance = emitter.Play(HurtSound);
                }
            }
            //healing
            else if (changeAmount > 0)
            {
                HealTimer = FlashLengthSeconds;

                if (emitter != null && !SoundInstance.IsPlaying(LastSoundInstance))
                {
                    LastSoundInstance = emitter.Play(HealSound);
                }
            }
        }

        /// <summary>
        /// Example with SecondsPerFlash 0.15: FlashTimer from 0 to 0.075 shows HurtColor, from
        /// 0.075 to 0.15 shows DefaultColor, and then it wraps by subtracting 0.15. With
        /// FlashLengthSeconds 0.8, that gives about five flashes.
        /// </summary>
        void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            //hurt
            if (HurtTimer > 0)
            {
                HurtTimer -= e.ScaledFrameTime;
                FlashTimer += e.ScaledFrameTime;

                if (FlashTimer > SecondsPerFlash * 0.5f)
                {
                    Sprite.Handle.Color = DefaultColor;
                }
                else
                {
                    Sprite.Handle.Color = HurtColor;
                }

                if (FlashTimer > SecondsPerFlash)
                {
                    FlashTimer -= SecondsPerFlash;
                }

                // Returning early keeps the reset below from overwriting the flash colour, and it
                // stops a heal flash from running while a hurt flash is active.
                return;
            }
            //heal
            else if (HealTimer > 0)
            {
                HealTimer -= e.ScaledFrameTime;
                FlashTimer += e.ScaledFrameTime;

                if (FlashTimer > SecondsPerFlash * 0.5f)
                {
                    Sprite.Handle.Color = DefaultColor;
                }
                else
                {
                    Sprite.Handle.Color = HealColor;
                }

                if (FlashTimer > SecondsPerFlash)
                {
                    FlashTimer -= SecondsPerFlash;
                }

                return;
            }
                
            // Zeroing the timer makes the next flash start in its coloured half.
            FlashTimer = 0f;
            Sprite.Handle.Color = DefaultColor;
        }
        
        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            // Defaults are red hurt, green heal, 0.15 s per flash, 0.8 s total, and Transparent as
            // the unset DefaultColor.
            serializer.Member<Color>(nameof(HurtColor), ref HurtColor, Color.Red);
            serializer.Member<Color>(nameof(HealColor), ref HealColor, Color.Green);
            serializer.Member<float>(nameof(SecondsPerFlash), ref SecondsPerFlash, 0.15f);
            serializer.Member<float>(nameof(FlashLengthSeconds), ref FlashLengthSeconds, 0.8f);
            serializer.Member<Color>(nameof(DefaultColor), ref DefaultColor, Color.Transparent);
            serializer.Member(nameof(HealSound), ref HealSound);
            serializer.Member(nameof(HurtSound), ref HurtSound);
            serializer.Member(nameof(DeathSound), ref DeathSound);
        }
    }
}
