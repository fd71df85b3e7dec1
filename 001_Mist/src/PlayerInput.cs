/*
 * Turns keyboard, mouse and one chosen gamepad into actions for the player character. Movement,
 * crouch and jump go to CharacterMovement, create and destroy go to CharacterCasting, the cursor
 * position goes to CharacterCursors, and slot changes go to Inventory. OnUpdate runs on every
 * space update: it first syncs the player with any ridden vehicle, then calls ProcessInputs, which
 * runs ProcessCursor and ProcessMovement and handles pixel info mode. Discrete presses arrive
 * through raw key, button and mouse events, and all of these except F1 act only while AllowInput
 * is set, the space is not paused, and the activity runs in Game mode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace Mist
{
    [Dependency(typeof(CharacterMovement))]
    [Dependency(typeof(CharacterCasting))]
    [Dependency(typeof(PlayerHud))]
    [Dependency(typeof(Inventory))]
    public class PlayerInput : DoodadComponent
    {
        /// <summary>
        /// Sibling components read through .Handle; each one is re-resolved in RefreshHandles.
        /// </summary>
        ComponentHandle< CharacterMovement  > Character;
        ComponentHandle< CharacterCasting  > Caster;
        ComponentHandle< CharacterCursors > Cursors;
        ComponentHandle< PlayerHud  > Hud;
        ComponentHandle<Inventory> Inventory;

        #region Fields

        /// <summary>
        /// Camera doodad whose Transform2D anchors the gamepad cursor, whose viewport maps the
        /// mouse, and whose CameraController offset follows crouching.
        /// </summary>
        [Property]
        public DoodadLink Camera;
        /// <summary>
        /// The ridden vehicle, or a null Doodad when on foot; ToggleVehicle sets it and
        /// ReleaseVehicle clears it.
        /// </summary>
        [Property]
        public DoodadLink Vehicle;
        [Property]
        public Vector2 CameraOffsetWhenNormal;
        [Property]
        public Vector2 CameraOffsetWhenCrouched;
        /// <summary>
        /// Scale passed to ForceJump when dismounting a vehicle whose vertical velocity is high
        /// enough.
        /// </summary>
        [Property]
        public float DismountJumpScale;
        [Property]
        public int GamePadIndex;
        [Property]
        public float GamePadCursorSpeed;
        /// <summary>
        /// Half extents of the box around the camera that holds the gamepad cursor offset; the
        /// default (350, 200) allows up to ±350 horizontally and ±200 vertically.
        /// </summary>
        [Property]
        public Vector2 GamePadCursorBoundaries;

        /// <summary>
        /// When false, ProcessInputs and the gated event handlers ignore input; F1 still works.
        /// </summary>
        public bool         AllowInput = true;
        public InputGamePad GamePad;
        /// <summary>
        /// Cursor offset from the camera, built up by the right stick across updates and reset to
        /// zero while the mouse drives the cursor.
        /// </summary>
        public Vector2      GamePadCursorLocalOffset;

        /// <summary>
        /// Player collider size captured in Initialize and restored whenever the player is on foot
        /// or about to die.
        /// </summary>
        float   InitialColliderRadius;
        Vector2 InitialColliderOffset;

        public CharacterCursor InfoCursor;
        public bool PixelInfoMode;
        
        /// <summary>
        /// The device that positions the cursor. Mouse events set Mouse, and a right-stick tilt
        /// past 0.1 sets Controller, which then stays until the next mouse event.
        /// </summary>
        public CursorInput CursorInputMode;

        #endregion

        #region Overridden

        public override void Initialize( )
        {
            base.Initialize( );
            this.ConnectTo< RawKeyboardEvent >( ( Composition )this.Engine, InputKeyboard.Events.RawKeyTriggered , OnKeyTriggered  );
            this.ConnectTo< RawKeyboardEvent >( ( Composition )this.Engine, InputKeyboard.Events.RawKeyReleased , OnKeyReleased );
            // The pad is looked up by GamePadIndex before its events are connected, and its button
            // events are hooked on that pad object; keyboard and mouse events come from the
            // engine.
            this.GamePad = this.Engine.Get< InputGamePads >( ).GetGamePadSafe( this.GamePadIndex );
            
            this.ConnectTo< RawGamePadEvent  >( ( EventHandler )this.GamePad, InputGamePads.Events.RawGamePadTriggered , OnGamePadTriggered  );
            this.ConnectTo< RawGamePadEvent  >( ( EventHandler )this.GamePad, InputGamePads.Events.RawGamePadReleased , OnGamePadReleased );

            this.ConnectTo< RawMouseEvent >( ( Composition )this.Engine, InputMouse.Events.RawMouseTriggered , OnMouseTriggered  );
            this.ConnectTo< RawMouseEvent >( ( Composition )this.Engine, InputMouse.Events.RawMouseMoved     , OnMouseMoved     );
            this.ConnectTo< RawMouseEvent >( ( Composition )this.Engine, InputMouse.Events.RawMouseReleased  , OnMouseReleased  );
            this.ConnectTo< RawMouseEvent >( ( Composition )this.Engine, InputMouse.Events.RawMouseScrolled  , OnMouseScrolled  );
            
            
            this.ConnectTo< SpaceUpdateEvent >( ( Composition )this.Space  , global::Mist.Space.Events.Update, OnUpdate );
            this.ConnectTo< HealthEvent      >( this.Owner, global::Mist.Health.Events.PreDeath , OnPreDeath );
            // The owner must have a CircleCollider at this point; its size is the baseline that
            // riding a vehicle overrides.
            CircleCollider collider = this.Owner.Get< CircleCollider >( );
            
            this.InitialColliderRadius = collider.Radius;
            this.InitialColliderOffset = collider.Offset;
            this.InfoCursor = this.Cursors.Handle.GetCursor( "InfoCursor" );

            // Registers with the space's PlayerManager; Destroy removes the same doodad.
            this.Space.Get< PlayerManager >( ).Players.Add( this.Doodad );
        }

        public override void Destroy()
        {
            base.Destroy();
            this.Space.Get< PlayerManager >().Players.Remove( this.Doodad );
        }

        // === Refresh all handles
        public override void RefreshHandles( RefreshInfo info )
        {
            base.RefreshHandles( info );
            this.Character.RefreshSibling     ( info );
            this.Caster.RefreshSibling      ( info );
            this.Cursors.RefreshSibling   ( info );
            this.Inventory.RefreshSibling ( info );
            this.Hud.RefreshSibling             ( info );
        }
        #endregion

        #region Events
        public override void Serialize( SerialStream serializer )
        {
            base.Serialize( serializer );
            // Defaults: dismount jump at half strength, pad 0, cursor moving 10 units per update
            // at full stick, camera offset (0, 40) normally and (0, -40) when crouched.
            serializer.Member< float       >( "DismountJumpScale"        , ref this.DismountJumpScale        , 0.5f                      );
            serializer.Member< int         >( "GamePadIndex"             , ref this.GamePadIndex             , 0                         );
            serializer.Member< float       >( "GamePadCursorSpeed"       , ref this.GamePadCursorSpeed       , 10f                       );
            serializer.Member< Vector2     >( "GamePadCursorBoundaries"  , ref this.GamePadCursorBoundaries  , new Vector2( 350, 200 )   );
            serializer.Member< DoodadLink  >( "Camera"                   , ref this.Camera                   , DoodadLink.Empty          );
            serializer.Member< DoodadLink  >( "Vehicle"                  , ref this.Vehicle                  , DoodadLink.Empty          );
            serializer.Member< Vector2     >( "CameraOffsetWhenNormal"   , ref this.CameraOffsetWhenNormal   , new Vector2( 0, 40 )      );
            serializer.Member< Vector2     >( "CameraOffsetWhenCrouched" , ref this.CameraOffsetWhenCrouched , new Vector2( 0, -40 )     );
        }

        #endregion

        #region Handling

        /// <summary>
        /// Positions the cursor, sets create and destroy from mouse buttons or triggers, and
        /// updates the eye and orb child sprites. It expects children named OrbActive, OrbInactive
        /// and Eyes, with Eyes carrying MotionBlur and a Sprite.
        /// </summary>
        void ProcessCursor()
        {
            // === Init buffers and prepare data
            MouseState       mouseState = this.Engine.Get< InputMouse >().State;
            InputGamePad           gamePad    = this.GamePad;
            GamePadThumbSticks gpThumbSticks = gamePad.NewState.ThumbSticks;
            Doodad           camera = this.Camera.Doodad;
            Transform2D      cameraTransform = camera.Get< Transform2D     >();
            CameraViewport   viewport = camera.Get< CameraViewport >();
            CharacterCursors cursors  = this.Cursors.Handle;

            // The stick needs to be tilted only once; after that this branch runs on every update
            // until a mouse event resets the mode.
            if ( ( this.CursorInputMode == CursorInput.Controller ) ||
                 ( gpThumbSticks.Right.Length() > 0.1f ) )
            {
                this.CursorInputMode = CursorInput.Controller;
                // === Offsets cursor in the direction pointed by the GamePad
                Vector2 cursorLocalOffset           = this.GamePadCursorLocalOffset + gpThumbSticks.Right * this.GamePadCursorSpeed;
                Vector2 cursorLocalOffsetBoundaries = this.GamePadCursorBoundaries;

                // Example: an offset of (345, 0) plus a full right stick (1, 0) times speed 10
                // gives (355, 0), which is clamped to (350, 0).
                cursorLocalOffset.X      = MathHelper.Clamp( cursorLocalOffset.X, -cursorLocalOffsetBoundaries.X, cursorLocalOffsetBoundaries.X );
                cursorLocalOffset.Y      = MathHelper.Clamp( cursorLocalOffset.Y, -cursorLocalOffsetBoundaries.Y, cursorLocalOffsetBoundaries.Y );
                this.GamePadCursorLocalOffset   = cursorLocalOffset;
                cursors.InputWorldPosition      = cameraTransform.WorldPosition + cursorLocalOffset;
            }
            if ( this.CursorInputMode == CursorInput.Mouse )
            {
                // === Position cursor normally (at the same depth as HUD)
                Vector2 mouseWorldPosition = viewport.GetMouseDepthPosition( 0 );

                // Mouse mode uses the viewport's mouse position at depth 0 and drops any stick
                // offset, so switching back to the stick starts from the camera centre.
                cursors.InputWorldPosition      = mouseWorldPosition;
                this.GamePadCursorLocalOffset   = Vector2.Zero;
            }
            // Set after both branches so the streamer gets the final cursor position, whichever
            // device set it.
            camera.Get< SubGridStreamer >().UpdateDistantPixelWorldPosition = cursors.InputWorldPosition;

            // Both read held state, so casting repeats on every update while a button is held or a
            // trigger is past half travel; IsUsingHeldItem then stops AddItem from moving the
            // selection.
            this.Caster.Handle.InputCreateElements       = ( mouseState.LeftButton  == ButtonState.Pressed ) || ( gamePad.NewState.Triggers.Right > 0.5f );
            this.Caster.Handle.InputDestroyElements      = ( mouseState.RightButton == ButtonState.Pressed ) || ( gamePad.NewState.Triggers.Left  > 0.5f );
            this.Inventory.Handle.IsUsingHeldItem = ( this.Caster.Handle.InputCreateElements || this.Caster.Handle.InputDestroyElements );

            Sprite orbActiveSprite    = this.Doodad.Children.FindChildByName( "OrbActive" )
                                                            .Get< Sprite >();
            Sprite orbInactiveSprite  = this.Doodad.Children.FindChildByName( "OrbInactive" )
                                                            .Get< Sprite >();
            Doodad eyesDoodad         = this.Doodad.Children.FindChildByName( "Eyes" );
            MotionBlur motionBlur     = eyesDoodad.Get<MotionBlur>();
            Sprite eyesSprite         = eyesDoodad.Get< Sprite >();
            Sprite bodySprite         = this.Doodad.Get<Sprite>();

            // The eyes copy the body's current frame and flip so they stay lined up with its
            // animation.
            eyesSprite.CurrentFrame = bodySprite.CurrentFrame;
            eyesSprite.Options = bodySprite.Options;

            //  _______________________________
            //  Logic

            if ( this.Vehicle.Doodad == null )
            {
                eyesSprite.Visible      = true;
                orbActiveSprite.Visible   = true;
                orbInactiveSprite.Visible = true;

                Color activeColor   = Color.White;
                InventorySlot selectedItem  = this.Inventory.Handle.SelectedItemOrNull;

                if ( selectedItem != null )
                {
                    PixelMeta pixelMeta = selectedItem.WorldArchetype.Value.Meta.Get< PixelMeta >();

                    if ( pixelMeta != null )
                    {
                        activeColor = pixelMeta.Color;
                        // Each channel is raised to at least 100 so that dark pixels still tint
                        // the orbs visibly: (20, 180, 40) becomes (100, 180, 100).
                        if ( activeColor.R < 100 ) activeColor.R  = 100;
                        if ( activeColor.G < 100 ) activeColor.G  = 100;
                        if ( activeColor.B < 100 ) activeColor.B  = 100;
                    }
                }

                Color inactiveColor = activeColor;

                if ( this.Inventory.Handle.IsUsingHeldItem )
                {
                    orbActiveSprite.Visible   = true;
                    orbInactiveSprite.Visible = false;
                    motionBlur.Active = true;

                }
                else
                {
                    // When not casting, the eyes fade toward a fully transparent copy of the orb
                    // colour.
                    inactiveColor.A           = 000;
                    orbActiveSprite.Visible   = false;
                    orbInactiveSprite.Visible = true;
                    motionBlur.Active = false;
                }
                // Each update moves a tenth of the remaining distance toward the target, so an
                // alpha going from 0 to 255 reaches about 25 after one update and eases in from
                // there.
                eyesSprite.Color        = ColorEx.Lerp( eyesSprite       .Color, inactiveColor, 0.1f );
                orbActiveSprite.Color   = ColorEx.Lerp( orbActiveSprite  .Color, activeColor  , 0.1f );
                orbInactiveSprite.Color = ColorEx.Lerp( orbInactiveSprite.Color, activeColor  , 0.1f );
            }
            else
            {
                // While riding, these overlays are hidden, and OnUpdate hides the body sprite as
                // well.
                eyesSprite.Visible      = false;
                orbActiveSprite.Visible   = false;
                orbInactiveSprite.Visible = false;
            }
        }

        /// <summary>
        /// Builds a direction of whole steps from keys, D-pad and left stick, sets crouch and the
        /// camera offset, and, with cheats on, moves the player directly.
        /// </summary>
        void ProcessMovement()
        {
            KeyboardState keyboardState  = this.Engine.Get< InputKeyboard >().State;
            InputGamePad        gamePad    = this.GamePad;
            GamePadThumbSticks  gpThumbSticks = gamePad.NewState.ThumbSticks;

            // Crouch needs the stick below -0.75, while moving down needs only -0.5, so a stick at
            // Y -0.6 moves down without crouching.
            this.Character.Handle.InputCrouch = ( ( keyboardState.IsKeyDown( Keys.S ) || keyboardState.IsKeyDown( Keys.Down  ) ) ||
                                                 ( gamePad.NewState.DPad.Down == ButtonState.Pressed ) ||
                                                 ( gpThumbSticks.Left.Y < -0.75f ) );
            
            CameraController cameraController = this.Camera.Doodad.Get<CameraController>();

            if ( cameraController != null )
            {
                // The crouched camera offset applies only when crouching on the ground.
                if ( this.Character.Handle.InputCrouch && ( this.Character.Handle.FootStatus == FootMode.Ground ) )
                    cameraController.Offset       = this.CameraOffsetWhenCrouched;
                else
                    cameraController.Offset       = this.CameraOffsetWhenNormal;
            }
            
            Vector2 movementDirection   = Vector2.Zero;

            // Opposite inputs cancel, so holding A and D gives X = 0; each axis ends up as -1, 0
            // or 1.
            if ( keyboardState.IsKeyDown( Keys.A ) || keyboardState.IsKeyDown( Keys.Left  ) || ( ( gamePad.NewState.DPad.Left == ButtonState.Pressed ) || ( gpThumbSticks.Left.X < -0.5f ) ) )
                movementDirection.X--;
            if ( keyboardState.IsKeyDown( Keys.D ) || keyboardState.IsKeyDown( Keys.Right ) || ( ( gamePad.NewState.DPad.Right == ButtonState.Pressed ) || ( gpThumbSticks.Left.X > 0.5f  ) ) )
                movementDirection.X++;

            if ( keyboardState.IsKeyDown( Keys.S ) || keyboardState.IsKeyDown( Keys.Down  ) || ( ( gamePad.NewState.DPad.Down  == ButtonState.Pressed ) || ( gpThumbSticks.Left.Y < -0.5f ) ) )
                movementDirection.Y--;
            if ( keyboardState.IsKeyDown( Keys.W ) || keyboardState.IsKeyDown( Keys.Up    ) || ( ( gamePad.NewState.DPad.Up    == ButtonState.Pressed ) || ( gpThumbSticks.Left.Y > 0.5f  ) ) )
                movementDirection.Y++;

            // Stored before the cheat scaling below, so the character always gets the unscaled
            // direction.
            this.Character.Handle.InputMovement    = movementDirection;

            // Cheat flight with RightAlt held moves the position 10 units per axis per update, or
            // 50 with LeftShift too; body velocities are zeroed so physics adds no motion.
            if ( ( this.Engine.Owner.CheatsEnabled == true ) && ( keyboardState.IsKeyDown( Keys.RightAlt ) == true ) )
            {
                movementDirection *= 10;
                if ( keyboardState.IsKeyDown( Keys.LeftShift ) )
                    movementDirection *= 5;

                Transform2D transform = this.Owner.Get< Transform2D >( );
                PixelBody body = this.Owner.Get<PixelBody>( );
                body.LinearVelocity  = Vector2.Zero;
                body.AngularVelocity = 0;
                transform.WorldPosition += movementDirection;
            }
        }

        #endregion

        /// <summary>
        /// Before death, restores the on-foot collider and leaves any vehicle so that control of it
        /// is given back.
        /// </summary>
        private void OnPreDeath( HealthEvent e )
        {
            CircleCollider collider = this.Owner.Get< CircleCollider >();

            collider.Radius = this.InitialColliderRadius;
            collider.Offset = this.InitialColliderOffset;
            ReleaseVehicle();
        }

        /// <summary>
        /// Runs on each space update. While riding, the player is hidden, given the vehicle's
        /// collider size when it has one, pinned to the vehicle's position with zero velocity, and
        /// its movement input is passed to the vehicle.
        /// </summary>
        private void OnUpdate( SpaceUpdateEvent e )
        {
            Doodad       vehicleDoodad = this.Vehicle.Doodad;
            PixelBody    body = this.Owner.Get< PixelBody  >();
            Transform2D  transform = this.Owner.Get< Transform2D>();
            Sprite       sprite = this.Owner.Get< Sprite   >();
            CircleCollider ownerCollider = this.Owner.Get< CircleCollider >();

            if ( vehicleDoodad != null )
            {
                CircleCollider collider = vehicleDoodad.Get< CircleCollider >();

                if ( collider != null )
                {
                    ownerCollider.Radius = collider.Radius;
                    ownerCollider.Offset = collider.Offset;
                }
                sprite.Visible = false;
                var          vehicle = vehicleDoodad.Get< Vehicle   >();
                Transform2D  vehicleTransform = vehicleDoodad.Get< Transform2D >();

                transform.WorldPosition = vehicleTransform.WorldPosition;
                body.LinearVelocity     = Vector2.Zero;
                body.AngularVelocity    = 0;
                // Casting is cleared and crouch forced before ProcessInputs; when ProcessInputs
                // does handle input, ProcessCursor and ProcessMovement set these again from live
                // input.
                this.Caster.Handle.InputCreateElements       = false;
                this.Caster.Handle.InputDestroyElements      = false;
                this.Character.Handle.InputCrouch = true;
                ProcessInputs();
                // Read after ProcessInputs so the vehicle gets this update's direction; the last
                // value is kept when input was not handled.
                vehicle.Movement   = Character.Handle.InputMovement;
                vehicle.Controlled = true;
            }
            else
            {
                // On foot, the collider is reset on every update to the sizes captured in
                // Initialize.
                sprite.Visible = true;
                ownerCollider.Radius = this.InitialColliderRadius;
                ownerCollider.Offset = this.InitialColliderOffset;
                ProcessInputs();
            }
        }

        private void ProcessInputs()
        {
            // The cursor is processed before movement, and both run only while input is allowed,
            // the space is not paused and the activity is in Game mode.
            if ( this.AllowInput == true && this.Space.Paused == false && this.Activity.RunMode == ActivityMode.Game )
            {
                ProcessCursor();
                ProcessMovement();
                InputMouse    inputMouse    = this.Engine.Get< InputMouse    >();
                KeyboardState keyboardState = this.Engine.Get< InputKeyboard >().State;
                bool          gamePadStart  = ( this.GamePad.NewState.Buttons.Start == ButtonState.Pressed );
                bool          mouseMiddle   = ( inputMouse.State.MiddleButton == ButtonState.Pressed );

                // Info mode lasts while LeftControl, the middle mouse button or Start is held, and
                // it disables casting for that time.
                this.PixelInfoMode = keyboardState.IsKeyDown( Keys.LeftControl ) || mouseMiddle || gamePadStart;
                this.Caster.Handle.Active = !this.PixelInfoMode;
                if ( this.PixelInfoMode == true )
                {
                    Cursors.Handle.ActiveCursor = this.InfoCursor;

                    // This checks held state, not a press event, so the lookup and
                    // AttemptShowPixelInfo run on every update while a button is held.
                    if ( ( inputMouse.State.LeftButton == ButtonState.Pressed ) || mouseMiddle || gamePadStart )
                    {
                        PixelGrid pixelGrid = this.Space.Get< PixelGrid >();
                        IntVec2 pixelPosition = pixelGrid.RealToPixelWorldPosition( Cursors.Handle.InputWorldPosition );
                        Pixel pixel = pixelGrid.GetPixelAtPosition( pixelPosition );

                        if ( pixel == null )
                        {
                            // With no pixel under the cursor, the 3x3 area around it is searched
                            // row by row from offset (-1, -1) to (1, 1), stopping at the first
                            // pixel found; if none is found, null is passed to the HUD.
                            for ( int yOffset = -1; yOffset <= 1 && pixel == null; yOffset++ )
                            {
                                for ( int xOffset = -1; xOffset <= 1; xOffset++ )
                                {
                                    pixel = pixelGrid.GetPixelAtPosition( pixelPosition + new IntVec2( xOffset, yOffset ) );
                                    if ( pixel != null )
                                        break;
                                }
                            }
                        }

                        this.Hud.Handle.AttemptShowPixelInfo( pixel );
                    }
                }
            }
        }
        void OnMouseTriggered ( RawMouseEvent e )
        {
            if ( this.AllowInput == true && this.Space.Paused == false && this.Activity.RunMode == ActivityMode.Game )
            {
                // Any mouse click, release or move gives the cursor back to the mouse.
                this.CursorInputMode    = CursorInput.Mouse;
            }
        }
        void OnMouseReleased ( RawMouseEvent e )
        {
            if ( this.AllowInput == true && this.Space.Paused == false && this.Activity.RunMode == ActivityMode.Game )
            {
                this.CursorInputMode    = CursorInput.Mouse;
            }
        }
        void OnMouseMoved ( RawMouseEvent e )
        {
            if ( this.AllowInput == true && this.Space.Paused == false && this.Activity.RunMode == ActivityMode.Game )
            {
                this.CursorInputMode    = CursorInput.Mouse;
            }
        }
        void OnMouseScrolled ( RawMouseEvent e )
        {
            if ( this.AllowInput == true && this.Space.Paused == false && this.Activity.RunMode == ActivityMode.Game )
            {
                // The scroll delta is added without bounds; Inventory wraps the index when it is
                // read.
                this.Inventory.Handle.SelectedIndex += e.ScrollWheelIntegerDelta;
            }
        }

        /// <summary>
        /// Stops the vehicle from taking input and clears the link; does nothing when on foot.
        /// </summary>
        private void ReleaseVehicle()
        {
            Doodad vehicleDoodad = this.Vehicle.Doodad;

            if ( vehicleDoodad != null )
            {
                vehicleDoodad.Get< Vehicle >().Controlled = false;
                this.Vehicle.Doodad = null;
            }
        }

        /// <summary>
        /// Mounts a vehicle the player is touching, or dismounts the current one. When several
        /// contacts are vehicles, each match overwrites the last, so the last one found wins.
        /// </summary>
        private void ToggleVehicle()
        {
            Doodad vehicleDoodad = this.Vehicle.Doodad;

            if ( vehicleDoodad == null )
            {
                var contacts = this.Owner.Get<Collider>().Contacts;

                foreach ( Collider contact in contacts )
                {
                    Doodad contactingDoodad = contact.Doodad;

                    if ( ( contactingDoodad != null ) && ( contactingDoodad.Get<Vehicle>() != null ) )
                    {
                        this.Vehicle.Doodad = contact.Doodad;
                    }
                }
            }
            else
            {
                // The local vehicleDoodad still holds the vehicle after ReleaseVehicle clears the
                // link, so its body can still be read below.
                ReleaseVehicle();
                PixelBody vehicleBody = vehicleDoodad.Get< PixelBody >();
                if ( vehicleBody != null )
                {
                    CharacterMovement character = this.Character.Handle;
                    Vector2 vehicleVelocity = vehicleBody.LinearVelocity;

                    PixelBody characterBody = character.Get<PixelBody>();

                    // Example: with JumpVelocity 300 the threshold is 30. A vehicle Y velocity of
                    // 40 forces a jump at DismountJumpScale with the vehicle's velocity added on
                    // top, while 20 just hands that velocity to the player.
                    if ( vehicleVelocity.Y >= character.JumpVelocity * 0.1f )
                    {
                        characterBody.LinearVelocity = Vector2.Zero;
                        character.ForceJump( this.DismountJumpScale );
                        characterBody.LinearVelocity += vehicleVelocity;
                    }
                    else
                        characterBody.LinearVelocity = vehicleVelocity;
                }
            }
        }

        /// <summary>
        /// Jump start and jump end go to the vehicle while riding and to the character otherwise.
        /// </summary>
        void StartJump()
        {
            Doodad vehicleDoodad = this.Vehicle.Doodad;

            if ( vehicleDoodad != null )
            {
                var vehicle = vehicleDoodad.Get< Vehicle >();
                vehicle.StartJump();
            }
            else
                this.Character.Handle.StartJump( );
        }

        void EndJump()
        {
            Doodad vehicleDoodad = this.Vehicle.Doodad;

            if ( vehicleDoodad != null )
            {
                var vehicle = vehicleDoodad.Get< Vehicle >();
                vehicle.EndJump();
            }
            else
                this.Character.Handle.EndJump( );
        }

        void OnKeyTriggered( RawKeyboardEvent e )
        {
            // F1 is checked before the input gate, so it works while paused or with input off;
            // each step of the lookup may yield null, and the toggle is then skipped.
            if ( e.Key == Keys.F1 )
            {
                CameraViewport camera = this.Hud.Handle?.CurrentHudSpace?.FindDoodadByName("Camera")?.Get<CameraViewport>();

                if ( camera != null )
                    camera.Visible = !camera.Visible;
                return;
            }
            if ( this.AllowInput == true && this.Space.Paused == false && this.Activity.RunMode == ActivityMode.Game )
            {
                if ( e.Key >= Keys.D0 && e.Key <= Keys.D9 )
                {
                    // Top-row digits map 1 to slot 0 through 9 to slot 8, and 0 to slot 9; D0
                    // first computes -1 before being replaced.
                    int slot = ( int )e.Key - ( int )Keys.D1;

                    if ( e.Key == Keys.D0 )
                        slot = 9;
                    this.Inventory.Handle.SelectedIndex = slot;
                }
                else if ( e.Key >= Keys.NumPad0 && e.Key <= Keys.NumPad9 )
                {
                    int slot = ( int )e.Key - ( int )Keys.NumPad1;

                    if ( e.Key == Keys.NumPad0 )
                        slot = 9;
                    this.Inventory.Handle.SelectedIndex = slot;
                }

                // Digit keys also reach this switch but match no case in it.
                switch ( e.Key )
                {
                    case Keys.OemComma       :
                    case Keys.OemMinus       :
                    case Keys.OemOpenBrackets:
                        this.Inventory.Handle.SelectedIndex--;
                        break;

                    case Keys.OemPlus        :
                    case Keys.OemPeriod      :
                    case Keys.OemCloseBrackets:
                        this.Inventory.Handle.SelectedIndex++;
                        break;

                    // These jump keys are the same W and Up keys that ProcessMovement reads for
                    // upward movement.
                    case Keys.Space:
                    case Keys.Up   :
                    case Keys.W    :
                        StartJump();
                        break;

                    case Keys.P:

                        if ( this.Engine.Owner.CheatsEnabled == true )
                        {
                            Health health = this.Owner.Get< Health >();

                            if ( health != null )
                            {
                                // Each flag flips on its own, so the two toggle in step only if
                                // they started equal.
                                health.ImmuneToHealthChanges = !health.ImmuneToHealthChanges;
                                health.ImmuneToStatusEffects = !health.ImmuneToStatusEffects;
                            }
                        }
                        break;

                    case Keys.F:
                        ToggleVehicle();
                        break;
                }
            }
        }
        void OnGamePadTriggered( RawGamePadEvent e )
        {
            if ( this.AllowInput == true && this.Space.Paused == false && this.Activity.RunMode == ActivityMode.Game )
            {
                // The shoulder buttons and stick clicks step the selection by one, and Inventory
                // wraps it into range.
                switch ( e.Button )
                {
                    case Buttons.LeftStick                  :
                    case Buttons.LeftShoulder               :
                        this.Inventory.Handle.SelectedIndex--;
                        break;

                    case Buttons.RightStick                 :
                    case Buttons.RightShoulder              :
                        this.Inventory.Handle.SelectedIndex++;
                        break;

                    case Buttons.DPadUp                     :
                    case Buttons.A                          :
                        StartJump();
                        break;

                    case Buttons.Y                          :
                        // Y is the gamepad counterpart of the F key for mounting or dismounting.
                        ToggleVehicle();
                        break;
                }
            }
        }
        void OnKeyReleased( RawKeyboardEvent e )
        {
            if ( this.AllowInput == true && this.Space.Paused == false && this.Activity.RunMode == ActivityMode.Game )
            {
                // Releasing Space, Up or W ends a jump, matching the keys that start one.
                switch ( e.Key )
                {
                    case Keys.Space:
                    case Keys.Up   :
                    case Keys.W    :
                        EndJump();
                        break;
                }
            }
        }
        void OnGamePadReleased ( RawGamePadEvent e )
        {
            if ( this.AllowInput == true && this.Space.Paused == false && this.Activity.RunMode == ActivityMode.Game )
            {
                switch ( e.Button )
                {
                    // Releasing A ends a gamepad jump.
                    case Buttons.A                          :
                        EndJump();
                        break;
                }
            }
        }
    }
}
