/*
 * Carries the engine, mode and starting space that Activity.Serialize copies while reading.
 */
namespace Mist
{
  public class ActivityContext : CloneableResourceContext<Activity>
  {
    public Engine Engine;
    public ActivityMode RunMode;
    public IHandle<CloneableResource<Space>> RecommendedStartingSpace;
  }
}
