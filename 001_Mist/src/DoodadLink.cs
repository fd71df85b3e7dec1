namespace Mist
{
  /// <summary>
  /// A reference to a doodad, saved as its path of names such as [Window/TextArea]. The path is
  /// looked up when the doodad is asked for: among the children of the doodad that holds the
  /// link, then of each of its parents, then from the root of the space.
  /// </summary>
  public struct DoodadLink
  {
    public static readonly DoodadLink Empty;

    Doodad From;
    string PathInternal;
    Doodad DoodadInternal;

    public DoodadLink(Doodad doodad)
    {
      From = null;
      PathInternal = null;
      DoodadInternal = doodad;
    }

    public DoodadLink(Doodad from, string path)
    {
      From = from;
      PathInternal = path;
      DoodadInternal = null;
    }

    /// <summary>
    /// A path with a name that finds nothing gives null and is looked up again on the next call.
    /// </summary>
    public Doodad Doodad
    {
      get
      {
        if (DoodadInternal == null && From != null && !string.IsNullOrEmpty(PathInternal))
          DoodadInternal = Resolve(From, PathInternal.Split('/'));
        return DoodadInternal;
      }
      set
      {
        DoodadInternal = value;
        PathInternal = null;
      }
    }

    /// <summary>
    /// The text form: the path read, or for a doodad set directly its path from the space root.
    /// </summary>
    internal string Path { get { return PathInternal ?? PathOf(DoodadInternal); } }

    public T Get<T>() where T : class
    {
      return Doodad.Get<T>();
    }

    static string PathOf(Doodad doodad)
    {
      if (doodad == null)
        return null;
      return doodad.Parent == null ? doodad.Name : PathOf(doodad.Parent) + "/" + doodad.Name;
    }

    static Doodad Resolve(Doodad from, string[] names)
    {
      for (var scope = from; scope != null; scope = scope.Parent)
      {
        if (scope.Children.FindChildByName(names[0]) != null)
          return scope.Children.FindChildByNames(names);
      }
      return from.Space.FindDoodadByNames(names);
    }
  }
}
