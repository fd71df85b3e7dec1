/*
 * Makes a component whose owner is an Activity. Its Engine comes from that activity.
 */
namespace Mist
{
  public class ActivityComponent : Component, IEngineReference, IActivityReference
  {
    public Engine Engine { get { return this.Activity.ParentEngine; } }
    public Activity Activity { get { return (Activity)Owner; } }

    public override void Serialize(SerialStream serializer)
    {
      if (serializer.Mode == SerialMode.Reading)
      {
        // When reading, the owner is taken from the top of the context stack and must be an
        // Activity, or the cast throws.
        Owner = (Activity) serializer.ContextStack.Peek();
      }
      base.Serialize(serializer);
    }
  }
}
