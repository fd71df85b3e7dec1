/*
 * Contact data that Pixel.DoObjectCollision fills and passes to every object collider.
 */
using Vec2 = Microsoft.Xna.Framework.Vector2;

namespace Mist
{
	public class ObjectPixelCollision
	{
		public PixelBody Body;
		public Doodad Doodad;
		public PixelGrid Grid;
		public Vec2 WorldPoint;
		public Pixel Pixel;
		public SpaceUpdateEvent Update;
		public TileCollision CollisionType;
	}
}
