
/*
 * Event data naming the Trigger that fired and, optionally, the doodad that set it off, with a
 * Handled flag.
 */
namespace Mist
{
  public class TriggerEvent : BaseEvent<TriggerEvent>
  {
    public Trigger SourceTrigger;
    public Doodad TriggeringDoodadOrNull;
    public bool Handled;

    public TriggerEvent()
    {
    }

    public TriggerEvent(Doodad triggeringDoodad, Trigger sourceTrigger)
    {
      TriggeringDoodadOrNull = triggeringDoodad;
      SourceTrigger = sourceTrigger;
    }
  }
}
