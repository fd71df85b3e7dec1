/*
 * Reports whether the doodad may climb. CanClimb needs ClimbablePixelCount above
 * ClimbablePixelThreshhold (default 30), and a LastFrameId from this or the previous space frame,
 * so an old count stops allowing climbing.
 */
using Microsoft.Xna.Framework;


namespace Mist
{
	public class Climber : DoodadComponent
	{
		[Property]
		public int ClimbablePixelThreshhold;
		
		internal int ClimbablePixelCount = 0;
		internal int LastFrameId = -1;

		public bool CanClimb
		{
			get
			{
				var thisFrame = LastFrameId == Space.Frame;
				var lastFrame = LastFrameId == Space.Frame - 1;
				var timely = thisFrame || lastFrame;
				
				return ClimbablePixelCount > ClimbablePixelThreshhold && timely;
			}
		}

		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);
			
			serializer.Member("ClimbablePixelThreshhold", ref ClimbablePixelThreshhold, 30);
		}
	}
}
