/*
 * Holds the per-archetype tuning read by PixelAttractor: the tag condition that attracts, the
 * impulse strength, the square search radius and the random probes per frame, which default to
 * anything, 300, 4 and 2.
 */
namespace Mist
{
  [Dependency(typeof(PixelMeta))]
  public class PixelAttractorMeta : MetaDataComponent
  {
    [Property]
    public TagExpression AttractTagCondition;

    [Property]
    public float AttractImpulse;

    [Property]
    public int SearchRadius;

    [Property]
    public int SearchesPerFrame;

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);
      serializer.Member("AttractTagCondition", ref AttractTagCondition, TagExpression.Anything);
      serializer.Member("AttractImpulse", ref AttractImpulse, 300.0f);
      serializer.Member("SearchRadius", ref SearchRadius, 4);
      serializer.Member("SearchesPerFrame", ref SearchesPerFrame, 2);
    }
  }
}
