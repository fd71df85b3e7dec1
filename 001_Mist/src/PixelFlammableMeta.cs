/*
 * Flammability metadata that requires PixelMeta and serializes only its base.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
  [Dependency(typeof(PixelMeta))]
  public class PixelFlammableMeta : MetaDataComponent
  {
    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);
    }

  }
}
