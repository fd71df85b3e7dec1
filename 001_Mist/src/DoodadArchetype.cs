namespace Mist
{
  /// <summary>
  /// What a DoodadList writes for a doodad made from an archetype: the archetype, the name and
  /// the LocallySaved members of the components (named alias + member, e.g. Transform2DPosition).
  /// Reading it creates the doodad from the archetype into the DoodadContext on the context stack,
  /// then applies the name and those members.
  /// </summary>
  public class DoodadArchetype : ISerialized
  {
    public IHandle<CloneableResource<Doodad>> Archetype;
    public Doodad Doodad;

    public void Serialize(SerialStream serializer)
    {
      serializer.Member("Archetype", ref Archetype, null);

      if (serializer.Mode == SerialMode.Reading)
        Doodad = Archetype.Value.CreateInstance((DoodadContext)serializer.ContextStack.Peek());

      // The name is set through the list, which may have renamed the new doodad to keep it unique.
      var name = serializer.Property("Name", Doodad.Name, Doodad.Name);
      if (name != Doodad.Name)
        Doodad.Name = name;

      foreach (var component in Doodad.Components)
        LocallySavedDatabase.SerializeProperties(component, serializer);

      if (serializer.Mode == SerialMode.Reading)
        foreach (var component in Doodad.Components)
          component.LocalPropertiesOverridden();
    }
  }
}
