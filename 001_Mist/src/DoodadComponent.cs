namespace Mist
{
  /// <summary>
  /// A component that leads a life of a doodad.
  /// </summary>
  public class DoodadComponent : Component, IEngineReference, IActivityReference, ISpaceReference
  {
    public Engine Engine { get { return Doodad.Engine; } }
    public Activity Activity { get { return Doodad.Activity; } }
    public Space Space { get { return Doodad.Space; } }
    public Doodad Doodad { get { return (Doodad)Owner; } }
    public Doodad Parent { get { return Doodad.Parent; } }

    public override void Serialize(SerialStream serializer)
    {
      // On read, the owning Doodad is on top of the context stack.
      if (serializer.Mode == SerialMode.Reading)
        Owner = (Doodad)serializer.ContextStack.Peek();

      base.Serialize(serializer);
    }
  }
}
