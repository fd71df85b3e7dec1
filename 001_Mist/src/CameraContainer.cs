/*
 * Keeps the list of camera controllers in a space and passes each one within range of a world
 * point to a callback. ApplyShake gives full shake inside minDistance, fading linearly to zero at
 * maxDistance, and adds it to each controller's Shake.
 */
using Microsoft.Xna.Framework;

using System.Collections.Generic;

namespace Mist
{
	public class CameraContainer : SpaceComponent
	{
		public List<CameraController> Controllers = new List<CameraController>();
		
		public delegate void QueryFn(CameraController controller, float distance);

		public void Query(Vector2 positionWorld, float maxDistance, QueryFn callback)
		{
			foreach (var controller in Controllers)
			{
				float distWorld = Vector2.Distance(controller.Transform.Handle.WorldPosition, positionWorld);
				
				if (distWorld >= maxDistance)
					continue;
				
				callback(controller, distWorld);
			}
		}
		
		public void ApplyShake(Vector2 positionWorld, float minDistance, float maxDistance, float shakeAmount)
		{
			if (shakeAmount == 0)
				return;
			
			Query(positionWorld, maxDistance, (controller, distWorld) =>
			{
				// Example: min 50, max 400, distance 225 gives s = 1 - 175/350 = 0.5.
				var s = distWorld < minDistance ? 1 : 1 - (distWorld - minDistance) / (maxDistance - minDistance);
				controller.Shake += shakeAmount * s;
			});
		}
	}
}
