/*
 * Mutable working color plus context that Pixel.UpdateColor hands to each color effect in turn.
 */
using Vec2 = Microsoft.Xna.Framework.Vector2;
using Vec3 = Microsoft.Xna.Framework.Vector3;

namespace Mist
{
	public class ColorEvent
	{
		public Vec3 Color;
		public float Alpha;
		public float FrameTime;
		public float Time;
		public int Frame;
		public IntVec2 WorldPosition;
		public Pixel Pixel;
		public PixelGrid Grid;
	}
}
