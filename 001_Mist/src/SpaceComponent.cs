/*
 * Base for components owned by a Space, which reach Engine and Activity through that space. When
 * reading, the owner is taken from the space on top of the serializer's context stack before base
 * serialization runs.
 */
namespace Mist
{
  /// <summary>
  /// A component that leads a life of a space.
  /// </summary>
  public class SpaceComponent : Component, IEngineReference, IActivityReference, ISpaceReference
  {
    public Engine Engine
    {
      get
      {
        return Space.ParentActivity.ParentEngine;
      }
    }
    public Activity Activity
    {
      get
      {
        return Space.ParentActivity;
      }
    }
    public Space Space
    {
      get
      {
        return (Space)Owner;
      }
    }
    public override void Serialize(SerialStream serializer)
    {
      if (serializer.Mode == SerialMode.Reading)
      {
        Owner = (Space)serializer.ContextStack.Peek();
      }

      base.Serialize(serializer);
    }
  }
}
