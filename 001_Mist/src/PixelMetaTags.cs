/*
 * Empty meta components that each declare a dependency on PixelMeta.
 */
namespace Mist
{
	[Dependency(typeof(PixelMeta))]
	public class FoodMeta : MetaDataComponent { }
	[Dependency(typeof(PixelMeta))]
	public class DiggableMeta : MetaDataComponent { }
}
