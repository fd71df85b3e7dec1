/*
 * Doodad component tagged with an ICamera dependency; its Initialize only calls the base.
 */
namespace Mist
{
  [Dependency(typeof(ICamera))]
  public class DefaultCamera : DoodadComponent
  {
    public override void Initialize()
    {
      base.Initialize();
    }
  }
}
