/*
 * Drives a character's PixelBody from input that is set before each space update and cleared at
 * the end of OnSpaceUpdate. Each update first picks a foot mode. It is climbing when a sibling
 * Climber allows it, swimming when a Swimmer reports water, and otherwise ground, sliding or air,
 * judged from the body's contacts with a short buffer before falling to air. It then steers
 * velocity through ApplyAcceleration, undoes small drift, counts stuck frames and raises its own
 * Update event for animations. Finally it drives the air, footstep and splash sounds and the
 * camera shake.
 */
using Microsoft.Xna.Framework;

using System;




namespace Mist
{
	[Dependency(typeof(PixelBody))]
	public class CharacterMovement : DoodadComponent
	{
		ComponentHandle<Swimmer> Swimmer;
		ComponentHandle<Climber> Climber;

		#region Serialized Members

		[Property]
		public IHandle<ISoundResource> JumpSound;
		/// <summary>
		/// Kept so the IsPlaying check can stop a new jump sound from starting while the previous
		/// one still plays.
		/// </summary>
		SoundInstance JumpSoundInstance = null;

		[Property]
		public IHandle<ISoundResource> SwimSplashSound;
		SoundInstance SwimSplashSoundInstance = null;
		
		[Property]
		public IHandle<ISoundResource> FootstepSound;
		
		[Property]
		public IHandle<ISoundResource> AirSound;
		SoundInstance AirSoundInstance = null;
		
		[Property]
		public float CameraShakeMinDistance;
		
		[Property]
		public float CameraShakeMaxDistance;
		
		[Property]
		public float CameraShakeAmount;
		
		[Property]
		public float FootstepSoundRepeatTime;
		float FootstepSoundAccumulator;
		
		[Property]
		public float MoveSpeed;
		
		[Property]
		public float SwimSpeed;
		
		[Property]
		public float ClimbSpeed;
		
		[Property]
		public float ExternalSpeedScale;
		
		[Property]
		public float ExternalJumpScale;
		
		[Property]
		public float DashSpeedScale;

		[Property]
		public float GroundMoveAcceleration;
		
		[Property]
		public float GroundBreakAcceleration;
		
		[Property]
		public float ClimbMoveAcceleration;
		
		[Property]
		public float ClimbBreakAcceleration;

		[Property]
		public float AirMoveAcceleration;
		
		[Property]
		public float AirBreakAcceleration;
		
		[Property]
		public float SwimMoveAcceleration;
		
		[Property]
		public float SwimBreakAcceleration;
		
		[Property]
		public float SteepMoveAcceleration;
		
		[Property]
		public float SteepBreakAcceleration;
		
		[Property]
		public bool VariableHeightJump;
		
		[Property]
		public float LowFrictionSlide;
		
		[Property]
		public float LowFrictionSlidingVelocity;

		/// <summary>
		/// Unit-length input direction, or zero when there is no input.
		/// </summary>
		Vector2 MovementInternal;
		
		/// <summary>
		/// Unit up direction in the body's local frame. It splits input into vertical and
		/// along-surface parts and grades contact normals.
		/// </summary>
		Vector2 UpInternal;
		
		[Property]
		public float FootDistanceDown;
		
		/// <summary>
		/// Contacts whose normal has a dot with up above this value count as ground; the default
		/// 0.75 is roughly within 41 degrees of up.
		/// </summary>
		[Property]
		public float SteepAngleCos;
		
		/// <summary>
		/// Contacts at or below this cosine never give support; those between it and SteepAngleCos
		/// count as sliding.
		/// </summary>
		[Property]
		public float RejectAngleCos;
		
		[Property]
		public float JumpVelocity;
		
		[Property]
		public float GroundJumpOffFaceNormalPercentage;
		
		[Property]
		public float SteepJumpOffFaceNormalPercentage;
		
		/// <summary>
		/// Seconds the last supported foot mode is kept after contact is lost, before switching to
		/// Air.
		/// </summary>
		[Property]
		public float GroundToAirBufferTime;
		
		[Property]
		public bool InputDash;

		[Property]
		public bool InputCrouch;

		/// <summary>
		/// Copies of the previous update's inputs, taken just before the inputs are cleared.
		/// </summary>
		public bool LastInputDash;
		public bool LastInputCrouch;
		public Vector2 LastInputMovement;

		[Property]
		[LocallySaved]
		public bool FacingLeft;
		
		/// <summary>
		/// Set to GroundToAirBufferTime whenever support is found, and zeroed by ForceJump so a
		/// jump becomes airborne at once.
		/// </summary>
		float CurrentBufferTime;
		
		[Property]
		public int StuckFrames;
		
		[Property]
		public float StuckDistance;
		
		Vector2 LastPosition;
		int InternalStuckFrames;

		const float Epsilon = 0.00001f;
		#endregion
		
		/// <summary>
		/// On ground with no along-surface input and speed below this, small drift along the
		/// surface is undone each update.
		/// </summary>
		float AntiSlidingVelocityThreshold = 20;
		float AntiSlidingPositionDeltaThreshold = 0.5f;
		/// <summary>
		/// Force pushed into the surface on every grounded update.
		/// </summary>
		float AntiPoppingVelocityMagnitude = 50;

		[Property]
		public Vector2 InputMovement
		{
			get { return MovementInternal; }
			set
			{
				// Zero input stays zero; any other input becomes unit length. Facing only changes
				// on a clearly nonzero X, so vertical or zero input keeps the previous facing.
				MovementInternal = MathEx.NormalizedOrZero(value);
				
				if (MovementInternal.X > Epsilon)
					FacingLeft = false;
				else if (MovementInternal.X < -Epsilon)
					FacingLeft = true;
			}
		}

		[Property]
		public Vector2 UpVector
		{
			get { return UpInternal; }
			set
			{
				// Stored normalized so that dot products with unit normals give cosines directly.
				UpInternal = value; UpInternal.Normalize();
			}
		}
		
		Vector2 LastSurfaceNormalLocal;
		/// <summary>
		/// Friction of the last supporting contact, clamped to 0..1. It scales the ground and
		/// sliding accelerations.
		/// </summary>
		float LastSurfaceFriction;

		[Property]
		public FootMode FootStatus { get; set; }

		public bool IsStuck
		{
			get
			{
				// True after StuckFrames consecutive updates (default 25) with input but with
				// travel under StuckDistance.
				return InternalStuckFrames >= StuckFrames;
			}
		}

		public float TargetSpeed
		{
			get
			{
				float speed;
				
				if (FootStatus == FootMode.Swimming)
					speed = SwimSpeed;
				else if (FootStatus == FootMode.Climbing)
					speed = ClimbSpeed;
				else
					speed = MoveSpeed;
				
				// Example: MoveSpeed 200, DashSpeedScale 2 and ExternalSpeedScale 1 give 400.
				if (InputDash)
					speed *= DashSpeedScale;

				speed *= ExternalSpeedScale;

				return speed;
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			
			FootstepSoundAccumulator = FootstepSoundRepeatTime;

			this.ConnectTo<SpaceUpdateEvent>(Space, Space.Events.Update, OnSpaceUpdate);
		}

		public override void RefreshHandles(RefreshInfo info)
		{
			base.RefreshHandles(info);

			Swimmer.RefreshSibling(info);
			Climber.RefreshSibling(info);
		}

		float GetBreakAcceleration()
		{
			switch (FootStatus)
			{
				case FootMode.Air: return AirBreakAcceleration;
				case FootMode.Climbing: return ClimbBreakAcceleration;
				case FootMode.Swimming: return SwimBreakAcceleration;
				// Ground and Sliding scale by surface friction, so on a friction-0 surface there
				// is neither steering nor braking.
				case FootMode.Ground: return GroundBreakAcceleration * LastSurfaceFriction;
				case FootMode.Sliding: return SteepBreakAcceleration * LastSurfaceFriction;
				default: return 0;
			}
		}

		float GetMoveAcceleration()
		{
			switch (FootStatus)
			{
				case FootMode.Air: return AirMoveAcceleration;
				case FootMode.Climbing: return ClimbMoveAcceleration;
				case FootMode.Swimming: return SwimMoveAcceleration;
				case FootMode.Ground: return GroundMoveAcceleration * LastSurfaceFriction;
				case FootMode.Sliding: return SteepMoveAcceleration * LastSurfaceFriction;
				default: return 0;
			}
		}

		void OnSpaceUpdate(SpaceUpdateEvent e)
		{
			var body = Owner.Get<PixelBody>();
			var transform = Owner.Get<Transform2D>();
			var soundEmitter = Owner.Get<SoundEmitter2D>();

			// move the perpendicular axis:
			// inputMovementDotUp * Up + inputMovementDotPlane * Plane
			var planeNormal = new Vector2(UpInternal.Y, -UpInternal.X);
			
			var localToWorld = transform.ToWorld;

			var inputMovementDotUp = Vector2.Dot(InputMovement, UpInternal) * UpInternal;
			var inputMovementDotPlane = InputMovement - inputMovementDotUp;
			
			bool climbable = Climber.Handle != null && Climber.Handle.CanClimb;
			bool isClimbingFootStatus = FootStatus == FootMode.Climbing;
			bool isAir = FootStatus == FootMode.Air;
			bool isSwimming = FootStatus == FootMode.Swimming;
			// Only the vertical part of the input counts here. Pressing up or down on a climbable
			// spot starts a climb, while sideways input alone does not.
			bool hasInput = inputMovementDotUp.Length() > 0.5f;

			// Once climbing, it stays climbing while climbable. A climb can also start from
			// vertical input or while airborne.
			if (climbable && (isClimbingFootStatus || hasInput || isAir))
			{
				FootStatus = FootMode.Climbing;
					
				body.IgnoreGravity = true;
									
				// With no input, both axes brake toward zero; since gravity is ignored, this holds
				// the character in place.
				if (InputMovement.LengthSquared() < Epsilon)
				{
					var breakAcceleration = GetBreakAcceleration();
					ApplyAcceleration(body, ref localToWorld, planeNormal, 0, breakAcceleration);
					ApplyAcceleration(body, ref localToWorld, UpInternal, 0, breakAcceleration);
				}
				else
				{
					var movement = MathEx.Normalized(InputMovement);
					// The perpendicular to the input; driving it to zero removes sideways drift
					// while climbing.
					var movement90 = new Vector2(movement.Y, -movement.X);
									
					var speed = TargetSpeed;
					
					// move with
					ApplyAcceleration(body, ref localToWorld, movement, speed, GetMoveAcceleration());

					// break for right angles
					ApplyAcceleration(body, ref localToWorld, movement90, 0, GetMoveAcceleration());
				}
			}
			else if (Swimmer.Handle != null && Swimmer.Handle.Swimming)
			{
				// The splash plays only when entering water from another mode, and not while the
				// previous splash is still playing.
				if (FootStatus != FootMode.Swimming && soundEmitter != null)
				{
					if (SwimSplashSound != null && !SoundInstance.IsPlaying(SwimSplashSoundInstance))
						SwimSplashSoundInstance = soundEmitter.Play(SwimSplashSound);
				}

				FootStatus = FootMode.Swimming;
					
				body.IgnoreGravity = true;
									
				if (InputMovement.LengthSquared() < Epsilon)
				{
					var breakAcceleration = GetBreakAcceleration();
					ApplyAcceleration(body, ref localToWorld, planeNormal, 0, breakAcceleration);
					ApplyAcceleration(body, ref localToWorld, UpInternal, 0, breakAcceleration);
				}
				else
				{
					var movement = MathEx.Normalized(InputMovement);
					var speed = TargetSpeed;
									
					// move towards input
					ApplyAcceleration(body, ref localToWorld, movement, speed, GetMoveAcceleration());
				}
			}
			else // in the air, supports (temporary or permanent), or some combination of both
			{
				if (FootStatus == FootMode.Swimming || FootStatus == FootMode.Climbing)
				{
					// Leaving water or a climb with upward input above 0.5 launches a jump.
					if (InputMovement.Y > 0.5f)
					{
						ForceJump();
					}
				}
				
				// set as air, check for support
				var newFootStatus = FootMode.Air;

				body.IgnoreGravity = false;

				foreach (var contact in body.Contacts)
				{
					if (contact.Collision != TileCollision.Collidable) // only support from solid surfaces
						continue;
					
					if (Vector2.Dot(contact.LocalPosition, -UpInternal) < FootDistanceDown) // only support from the foot
						continue;
						
					// The contact point relative to the body, negated and normalized, points from
					// the surface into the body.
					var localSpaceNormal = -MathEx.NormalizedOrZero(contact.LocalPosition); // normal into body
										
					if (Vector2.Dot(localSpaceNormal, body.LinearVelocity) >= 0.1f) // stop jumping from walls!  outward normal, only <0
						continue;
	
					float up = Vector2.Dot(localSpaceNormal, UpInternal);
					if (up <= RejectAngleCos) // if not rejected angle
						continue;
					
					LastSurfaceNormalLocal = localSpaceNormal;
					LastSurfaceFriction = MathHelper.Clamp(contact.Friction, 0, 1);
					
					// A ground contact ends the search at once. A steep contact sets Sliding but
					// keeps looking for a flatter one.
					if (up > SteepAngleCos)
					{
						newFootStatus = FootMode.Ground;
						break;
					}
					
					// peek, steep area, can support
					newFootStatus = FootMode.Sliding;
				}

				if (newFootStatus != FootMode.Air)
				{
					// if we can support the body be it momentarily, we can jump
					
					if (newFootStatus == FootMode.Ground && LastSurfaceFriction < LowFrictionSlide && body.LinearVelocity.Length() > LowFrictionSlidingVelocity)
						newFootStatus = FootMode.Sliding;
						
					FootStatus = newFootStatus;
					
					// and reset buffer
					CurrentBufferTime = GroundToAirBufferTime;
				}
				else
				{
					// otherwise, stay our current foot status for a buffer period
					if (CurrentBufferTime > 0)
					{
						// During the buffer the previous mode persists, so StartJump and ground
						// control still work just after leaving an edge.
						CurrentBufferTime -= e.ScaledFrameTime;
					}
					else
					{
						FootStatus = FootMode.Air;
					}
				}
				
				var inputMovementXZProjOnPlane = inputMovementDotPlane;
				
				// Crouching brakes along-surface movement only while supported; in the air it is
				// ignored.
				if (inputMovementXZProjOnPlane.LengthSquared() < Epsilon || (FootStatus != FootMode.Air && InputCrouch))
				{
					ApplyAcceleration(body, ref localToWorld, planeNormal, 0, GetBreakAcceleration());
				}
				else
				{
					var movementDirection = MathEx.Normalized(inputMovementXZProjOnPlane);
					float moveSpeed = TargetSpeed;
					
					if (FootStatus == FootMode.Ground)
					{
						var dotToSurfaceNormal = Vector2.Dot(movementDirection, LastSurfaceNormalLocal);
						// Removing the component along the surface normal makes movement follow
						// the slope.
						movementDirection -= dotToSurfaceNormal * LastSurfaceNormalLocal;
						
						// Dividing by the projected length keeps horizontal speed at the target.
						// Example: a projected length of 0.8 turns speed 200 into 250.
						moveSpeed *= (1 / movementDirection.Length());
						movementDirection = MathEx.NormalizedOrZero(movementDirection);
					}

					ApplyAcceleration(body, ref localToWorld, movementDirection, moveSpeed, GetMoveAcceleration());
				}
			}
			
			// With no along-surface input, or while crouching, a slow grounded body has drift
			// under 0.5 along the surface since the last update pulled back.
			if (inputMovementDotPlane.LengthSquared() < Epsilon || InputCrouch)
			{
				if (FootStatus == FootMode.Ground && body.LinearVelocity.Length() < AntiSlidingVelocityThreshold)
				{
					// constrain most movement while sticking to surface / no movement
					var lastPosition = Vector2.Dot(LastPosition, planeNormal) * planeNormal;
					var currentPosition = Vector2.Dot(transform.WorldPosition, planeNormal) * planeNormal;
					
					if (Vector2.Distance(lastPosition, currentPosition) < AntiSlidingPositionDeltaThreshold)
					{
						var newPositionOffset = (currentPosition - lastPosition);

						transform.WorldPosition -= newPositionOffset;
					}
				}
			}

			// Extra anti popping when moving, apply force into the body
			if (FootStatus == FootMode.Ground)
			{
				body.ApplyForce(-UpVector * AntiPoppingVelocityMagnitude);
			}

			var sanitizedWorldPosition = transform.WorldPosition;
			
			// Counts updates that had input but travelled less than StuckDistance. Any update
			// without input, or with enough travel, resets the count.
			if ((MovementInternal.LengthSquared() > Epsilon) && (Vector2.Distance(LastPosition, sanitizedWorldPosition) < StuckDistance))
				InternalStuckFrames++;
			else
				InternalStuckFrames = 0;
			
			// Sent once foot status and velocity are final, but before the inputs are cleared, so
			// listeners still see this update's input.
			this.SendEvent(this, CharacterMovement.Events.Update, e); // let animations bind

			if (!body.Active)
			{
				if (SoundInstance.IsPlaying(AirSoundInstance))
				{
					AirSoundInstance.Stop();
					AirSoundInstance = null;
				}
			}
			else if (FootStatus == FootMode.Air)
			{
				if (soundEmitter != null && !SoundInstance.IsPlaying(AirSoundInstance))
				{
					AirSoundInstance = soundEmitter.Play(AirSound);
				}
			}
			else
			{
				if (SoundInstance.IsPlaying(AirSoundInstance))
				{
					AirSoundInstance.Stop();
					AirSoundInstance = null;
				}
			}

			// Footsteps need ground, input above 0.1 with a nonzero along-surface part, and no
			// crouch.
			if (FootStatus == FootMode.Ground && InputMovement.Length() > 0.1 && Vector2.Dot(InputMovement, planeNormal) != 0 && !InputCrouch)
			{
				if (soundEmitter != null && FootstepSound != null)
				{
					// start playing footsteps
					
					float dt = e.ScaledFrameTime * ExternalSpeedScale;
				
					if (InputDash)
						dt *= DashSpeedScale;
				
					FootstepSoundAccumulator += dt;
					
					if (FootstepSoundAccumulator > FootstepSoundRepeatTime)
					{
						soundEmitter.Play(FootstepSound);
						
						// The modulo keeps the overshoot, so the step rhythm does not drift.
						FootstepSoundAccumulator %= FootstepSoundRepeatTime;
					}
				}
				
				if (CameraShakeAmount != 0)
				{
					var cameras = Space.Get<CameraContainer>();
					if (cameras != null)
					{
						cameras.ApplyShake(sanitizedWorldPosition, CameraShakeMinDistance, CameraShakeMaxDistance, CameraShakeAmount);
					}
				}
			}

			// isSwimming was read before the mode changed, so this fires when the character left
			// the water this update.
			if (isSwimming && FootStatus != FootMode.Swimming && soundEmitter != null && SwimSplashSound != null && !SoundInstance.IsPlaying(SwimSplashSoundInstance))
			{
				SwimSplashSoundInstance = soundEmitter.Play(SwimSplashSound);
			}
			
			LastInputMovement = InputMovement;
			LastInputCrouch = InputCrouch;
			LastInputDash = InputDash;
			
			// Inputs last for a single update; callers must set them again before the next one.
			InputMovement = Vector2.Zero;
			InputCrouch = false;
			InputDash = false;
			
			// Saved for the next update's anti-drift and stuck checks.
			LastPosition = transform.WorldPosition;
		}
		
		static void ApplyAcceleration(PixelBody body, ref Matrix localToWorld, Vector2 directionLocal, float speed, float acceleration)
		{
			var directionWorld = Vector2.TransformNormal(directionLocal, localToWorld);
			
			// base acceleration only on existing speed
			// lerp(lastSpeed, targetSpeed, acceleration)
			//	-lastProj + lerp(lastSpeed, targetSpeed, acceleration)
			// could use body.ApplyForce, but this gives us some control over it, and also seems easier to predict
			
			var dot = Vector2.Dot(body.LinearVelocity, directionWorld);
			// The acceleration is a lerp fraction per update, not a rate. Example: 100 along the
			// direction, target 200 and acceleration 0.5 give 150. Only that component changes;
			// perpendicular velocity is untouched.
			var destSpeed = MathHelper.Lerp(dot, speed, acceleration);
			var delta = -directionWorld * dot + directionWorld * destSpeed;

			body.LinearVelocity += delta;
		}
		
		public void StartJump()
		{
			// Because FootStatus persists through the buffer time, this also allows a jump shortly
			// after leaving an edge.
			if (FootStatus != FootMode.Ground)
				return;
				
			ForceJump();
		}
		
		public void ForceJump(float scale = 1)
		{
			var soundEmitter = Owner.Get<SoundEmitter2D>();
			if (soundEmitter != null && JumpSound != null && !SoundInstance.IsPlaying(JumpSoundInstance))
			{
				JumpSoundInstance = soundEmitter.Play(JumpSound);
			}

			var body = Owner.Get<PixelBody>();
			// Only the Y velocity is replaced and X is kept. Example: JumpVelocity 20 with both
			// scales at 1 sets Y to 20.
			body.LinearVelocity = new Vector2(body.LinearVelocity.X, JumpVelocity * ExternalJumpScale * scale);
			
			FootStatus = FootMode.Air;
			CurrentBufferTime = 0;
		}
		
		public void EndJump()
		{
			if (!VariableHeightJump)
				return;
				
			// Cutting a jump short caps upward speed at half the full jump velocity (10 with the
			// defaults). It does nothing when already slower or falling.
			var maxVelocity = JumpVelocity * ExternalJumpScale * 0.5f;
			
			var body = Owner.Get<PixelBody>();

			if (FootStatus == FootMode.Air && body.LinearVelocity.Y > maxVelocity)
			{
				body.LinearVelocity = new Vector2(body.LinearVelocity.X, maxVelocity);
			}
		}

		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);
			
			serializer.Member("CameraShakeMinDistance", ref CameraShakeMinDistance, 50f);
			serializer.Member("CameraShakeMaxDistance", ref CameraShakeMaxDistance, 400);
			serializer.Member("CameraShakeAmount", ref CameraShakeAmount, 0f);

			serializer.Member("FootstepSoundRepeatTime", ref FootstepSoundRepeatTime, 0.5f);
			serializer.Member("FootstepSound", ref FootstepSound, null);
			serializer.Member("AirSound", ref AirSound, null);
			serializer.Member("JumpSound", ref JumpSound, null);
			serializer.Member("SwimSplashSound", ref SwimSplashSound, null);
			serializer.Member("FacingLeft", ref FacingLeft, false);
			serializer.Member("MoveSpeed", ref MoveSpeed, 200f);
			serializer.Member("SwimSpeed", ref SwimSpeed, 100f);
			serializer.Member("ClimbSpeed", ref ClimbSpeed, 150f);
			serializer.Member("DashSpeedScale", ref DashSpeedScale, 2);
			serializer.Member("ExternalSpeedScale", ref ExternalSpeedScale, 1);
			serializer.Member("ExternalJumpScale", ref ExternalJumpScale, 1);
			serializer.Member("GroundMoveAcceleration", ref GroundMoveAcceleration, 0.5f);
			serializer.Member("GroundBreakAcceleration", ref GroundBreakAcceleration, 0.7f);
			serializer.Member("ClimbMoveAcceleration", ref ClimbMoveAcceleration, 0.6f);
			serializer.Member("ClimbBreakAcceleration", ref ClimbBreakAcceleration, 0.8f);
			serializer.Member("SwimMoveAcceleration", ref SwimMoveAcceleration, 0.1f);
			serializer.Member("SwimBreakAcceleration", ref SwimBreakAcceleration, 0.03f);
			serializer.Member("AirMoveAcceleration", ref AirMoveAcceleration, 0.15f);
			serializer.Member("AirBreakAcceleration", ref AirBreakAcceleration, 0.05f);
			serializer.Member("SteepMoveAcceleration", ref SteepMoveAcceleration, 0);
			serializer.Member("SteepBreakAcceleration", ref SteepBreakAcceleration, 0);
			serializer.Member("LowFrictionSlide", ref LowFrictionSlide, 0.1f);
			serializer.Member("LowFrictionSlidingVelocity", ref LowFrictionSlidingVelocity, 50);
			serializer.Member("FootDistanceDown", ref FootDistanceDown, 0);
			serializer.Member("RejectAngleCos", ref RejectAngleCos, 0.1f);
			serializer.Member("SteepAngleCos", ref SteepAngleCos, 0.75f);
			serializer.Member("JumpVelocity", ref JumpVelocity, 20);
			serializer.Member("VariableHeightJump", ref VariableHeightJump, true);
			serializer.Member("GroundJumpOffFaceNormalPercentage", ref GroundJumpOffFaceNormalPercentage, 0.2f);
			serializer.Member("SteepJumpOffFaceNormalPercentage", ref SteepJumpOffFaceNormalPercentage, 0.8f);
			serializer.Member("GroundToAirBufferTime", ref GroundToAirBufferTime, 0.2f);
			serializer.Member("StuckFrames", ref StuckFrames, 25);
			serializer.Member("StuckDistance", ref StuckDistance, 2);

			// Goes through the UpVector setter, so the loaded value is normalized.
			UpVector = serializer.Property("UpVector", UpVector, Vector2.UnitY);
		}

		public static class Events
		{
			/// <summary>
			/// Raised every update after movement is resolved, for animation code to bind to.
			/// </summary>
			public static readonly Event<SpaceUpdateEvent> Update = new Event<SpaceUpdateEvent>(false);

		}
	}
}
