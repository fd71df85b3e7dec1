
/*
 * Event data holding a name and, optionally, the doodad that triggered it.
 */
namespace Mist
{
  public class SpaceEvent : BaseEvent<SpaceEvent>
  {
    public string Name;
    public Doodad TriggeringDoodadOrNull;

    public SpaceEvent()
    {
    }

    public SpaceEvent(string name, Doodad triggeringDoodad = null)
    {
      Name = name;
      TriggeringDoodadOrNull = triggeringDoodad;
    }
  }
}
