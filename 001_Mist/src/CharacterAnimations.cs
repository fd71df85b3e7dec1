/*
 * Chooses the owner's sprite clip and playback speed from the sibling CharacterMovement state each
 * time that component raises its update event on the owner. Initialize hooks that event and starts
 * on the Idle clip. Each update then flips the sprite to match the facing direction, scales speed
 * for dashing, and picks one clip by priority. LastUserInputTime records the last update that
 * chose a non-idle clip, so standing still for longer than TimeUntilUserIdleAnimation turns Idle
 * into UserIdle.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
    [Dependency(typeof(CharacterMovement))]
    [Dependency(typeof(Sprite))]
    public class CharacterAnimations : DoodadComponent
    {
        /// <summary>
        /// Sibling components read through .Handle on every update; both are re-resolved in
        /// RefreshHandles.
        /// </summary>
        private ComponentHandle<CharacterMovement> Character;
        private ComponentHandle<Sprite> Sprite;

        [Property]
        public IHandle<CharacterAnimationsResource> Animations;

        [Property]
        public float TimeUntilUserIdleAnimation;

        /// <summary>
        /// Scaled time of the last update that picked a non-idle clip, compared with
        /// ScaledTimeAlive to decide when to switch to UserIdle.
        /// </summary>
        private float LastUserInputTime;

        public override void Initialize()
        {
            base.Initialize();
            
            // Listens on the owner for CharacterMovement's update event, so animation follows each
            // movement update rather than the space update.
            this.ConnectTo< SpaceUpdateEvent >( this.Owner , CharacterMovement.Events.Update , this.OnCharacterMovementUpdate );
            
            // Starts on Idle so the sprite has a clip before the first movement update.
            this.Sprite.Handle.Source = this.Animations.Value.Idle;
        }

        private void OnCharacterMovementUpdate( SpaceUpdateEvent e )
        {
            // An inactive component skips the work but stays connected.
            if ( !this.Active )
                return;
            this.Update(e);
        }

        public void Update( SpaceUpdateEvent e )
        {
            CharacterMovement character         = this.Character.Handle;
            Sprite            sprite            = this.Sprite.Handle;

            sprite.Options = ( this.Character.Handle.FacingLeft ) ? SpriteEffects.FlipHorizontally : SpriteEffects.None;

            // Dashing multiplies speed: with ExternalSpeedScale 1 and DashSpeedScale 2 the clip
            // plays at double speed.
            if ( character.InputDash == true )
                sprite.AnimationSpeedModifier = character.ExternalSpeedScale * character.DashSpeedScale;
            else
                sprite.AnimationSpeedModifier = character.ExternalSpeedScale;

            // Walk is the fallback, and the chain below overrides it in priority order: air,
            // swimming, climbing, crouch, then no horizontal input.
            sprite.Source = this.Animations.Value.Walk;
            if ( character.FootStatus == FootMode.Air )
                sprite.Source = this.Animations.Value.Jump;
            else if ( character.FootStatus == FootMode.Swimming )
                sprite.Source = this.Animations.Value.Swim;
            else if ( character.FootStatus == FootMode.Climbing )
            {
                sprite.Source = this.Animations.Value.Climb;
                // Climbing with no input on either axis freezes the climb clip on its current
                // frame, overriding any dash speed.
                if ( (Math.Abs( character.InputMovement.X ) < 0.00001f) && (Math.Abs( character.InputMovement.Y ) < 0.00001f) )
                    sprite.AnimationSpeedModifier = 0;
            }
            else if ( character.InputCrouch == true )
            {
                sprite.Source = this.Animations.Value.Crouch;
            }
            else if ( (Math.Abs( character.InputMovement.X ) < 0.00001f) )
            {
                // Example: with the default delay of 5 and the last non-idle clip chosen at 12,
                // Idle plays until 17 and UserIdle after that.
                if ( ( e.ScaledTimeAlive - this.LastUserInputTime ) > this.TimeUntilUserIdleAnimation )
                    sprite.Source = this.Animations.Value.UserIdle;
                else
                    sprite.Source = this.Animations.Value.Idle;
            }
            // Any non-idle clip, Walk included, resets the idle timer; Idle and UserIdle leave it
            // running.
            if ( ( sprite.Source != this.Animations.Value.Idle ) && ( sprite.Source != this.Animations.Value.UserIdle ) )
            {
                this.LastUserInputTime = e.ScaledTimeAlive;
            }
        }

        #region Overridden

        public override void RefreshHandles( RefreshInfo info )
        {
            base.RefreshHandles(info);
            this.Character.RefreshSibling(info);
            this.Sprite.RefreshSibling(info);
        }
        #endregion

        #region Events

        public override void Serialize( SerialStream serializer )
        {
            base.Serialize(serializer);
            serializer.Member( "Animations"                , ref this.Animations                , PixelAssets.DefaultCharacterAnimations );
            serializer.Member( "TimeUntilUserIdleAnimation", ref this.TimeUntilUserIdleAnimation, 5f );
        }
        #endregion
    }
}
