/*
 * Moves a doodad's transform toward a followed point on every space update, then adds a capped
 * random shake that decays each update. The point is chosen in this order: a fixed TargetPosition
 * when UseTargetPosition is set, then the target doodad's Transform2D position plus Offset, then
 * the last remembered point. The controller adds itself to the space's CameraContainer when that
 * handle resolves, which is how ApplyShake reaches it. Handles are refreshed through the space's
 * OnRefreshHandles, which Initialize subscribes and Destroy unsubscribes.
 */
using Microsoft.Xna.Framework;
using Mist;
using System;

namespace Mist
{
	[Dependency(typeof(ICamera))]
	[Dependency(typeof(Transform2D))]
	public class CameraController : DoodadComponent
	{
		internal ComponentHandle<Transform2D> Transform;
		ComponentHandle<CameraContainer> Cameras;
		
		[Property]
		public float TranslationSmoothing;
		
		[Property]
		public float Shake;
		
		[Property]
		public float MaxShake;
		
		[Property]
		public float ShakeDissipation;
		
		[Property]
		public Vector2 Offset;
		
		[Property]
		public float MinimumMoveDistance;
		
		[Property]
		public float SnapAtDistance;
		
		[Property]
		public DoodadLink Target;
		
		[Property]
		public Vector2 TargetPosition;
		
		[Property]
		public bool UseTargetPosition;
		
		public FastRandom Rand = new FastRandom(435);
		
		/// <summary>
		/// Sentinel for "nothing recorded yet". The first update replaces it with the current
		/// position, so a camera with no target stays where it is.
		/// </summary>
		Vector2 LastTargetPosition = MathEx.InvalidVector2;

		public override void Initialize()
		{
			base.Initialize();
			
			this.ConnectTo<SpaceUpdateEvent>(Space, Space.Events.Update, OnSpaceUpdate);

			Space.OnRefreshHandles += RefreshHandles;

			// These two handlers keep the container's Controllers list in step with whether the
			// container handle is currently resolved.
			Cameras.OnFound += (cameras) => { cameras.Controllers.Add(this); };
			Cameras.OnLost += (cameras) => { cameras.Controllers.Remove(this); };
		}

		public override void Destroy()
		{
			base.Destroy();
			
			Space.OnRefreshHandles -= RefreshHandles;
		}

		void Update(Vector2 targetPosition)
		{
			var last = Transform.Handle.WorldPosition;
			float dist = Vector2.Distance(targetPosition, last);
			
			// small distances are counted as immobile to reduce lerping to ownself, which is slow, at least on windows (what?)
			if (dist >= MinimumMoveDistance)
			{
				if (dist < SnapAtDistance)
				{
					// The weight runs from the target back toward the current position. Smoothing
					// 0.5 moves halfway each update, 1 never moves and 0 jumps. Example: last
					// (0,0), target (10,0), smoothing 0.5 gives (5,0).
					Transform.Handle.WorldPosition = Vector2.Lerp(targetPosition, last, TranslationSmoothing);
				}
				else
				{
					// At or beyond SnapAtDistance (default 100) the camera jumps straight to the
					// target instead of easing.
					Transform.Handle.WorldPosition = targetPosition;
				}
			}
			
			// Only the offset applied this update is capped. The stored Shake keeps its
			// accumulated value and decays from there.
			float shake = Math.Min(MaxShake, Shake);
			
			Transform.Handle.WorldPosition += Rand.Vec2(shake);

			// Geometric decay: with the default dissipation of 0.5, a shake of 4 becomes 2, then
			// 1, then 0.5 on later updates.
			Shake *= ShakeDissipation;
		}

		void OnSpaceUpdate(SpaceUpdateEvent e)
		{
			var target = Target.Doodad;
			
			if (LastTargetPosition == MathEx.InvalidVector2)
			{
				LastTargetPosition = Transform.Handle.WorldPosition;
			}
			
			if (UseTargetPosition)
			{
				Update(TargetPosition + Offset);
				LastTargetPosition = TargetPosition;
				return;
			}
			
			bool handled = false;
			
			if (target != null)
			{
				var targetTransform = target.Get<Transform2D>();
				
				if (targetTransform != null)
				{
					var targetPosition = targetTransform.WorldPosition + Offset;
					
					Update(targetPosition);

					LastTargetPosition = targetPosition;
					
					handled = true;
				}
			}
			
			if (!handled)
			{
				// Used when there is no target doodad or it has no Transform2D. The camera keeps
				// easing and shaking toward the last known point instead of stopping.
				Update(LastTargetPosition);
			}
		}

		public override void RefreshHandles(RefreshInfo info)
		{
			base.RefreshHandles(info);
			
			Transform.RefreshSibling(info);
			Cameras.RefreshRemote(info, Space);
		}

		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);
			
			serializer.Member("TranslationSmoothing", ref TranslationSmoothing, 0.5f);
			serializer.Member("Shake", ref Shake, 0);
			serializer.Member("ShakeDissipation", ref ShakeDissipation, 0.5f);
			serializer.Member("Target", ref Target, DoodadLink.Empty);
			serializer.Member("TargetPosition", ref TargetPosition, Vector2.Zero);
			serializer.Member("UseTargetPosition", ref UseTargetPosition, false);
			serializer.Member("Offset", ref Offset, Vector2.Zero);
			serializer.Member("SnapAtDistance", ref SnapAtDistance, 100);
			serializer.Member("MinimumMoveDistance", ref MinimumMoveDistance, 0.25f);
			serializer.Member("MaxShake", ref MaxShake, 2f);
		}
	}
}
