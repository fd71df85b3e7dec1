namespace Mist
{
  /// <summary>
  /// Tells a doodad being read which space and parent it belongs to, and the list it joins.
  /// </summary>
  public class DoodadContext : CloneableResourceContext<Doodad>
  {
    public Space Space;
    public Doodad Parent;
    public DoodadList Doodads;
  }
}
