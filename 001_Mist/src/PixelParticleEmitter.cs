/*
 * A pixel component that adds nothing to the PixelComponent base.
 */
namespace Mist
{
	public class PixelParticleEmitter : PixelComponent { }
}
