/*
 * Base for meta components that rewrite a pixel's ColorEvent during color recomputation.
 */
namespace Mist
{
	[Dependency(typeof(PixelMeta))]
	public abstract class PixelColorEffect : MetaDataComponent
	{
		protected static readonly FastRandom Rand = new FastRandom();

		public abstract void OnColorEffect(ColorEvent colorToModify);
	}
}
