using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Mist
{
  /// <summary>
  /// The intruded container that Doodads use to store their children.
  /// I use an intrusive container because I need to store the parent with
  /// the doodad itself.
  /// </summary>
  public class DoodadList : ISerialized, IEnumerable<Doodad>
  {
    /// <summary>
    /// IntrusiveIndex is the doodad's slot in List, or -1 when it is in no list.
    /// </summary>
    public const int InvalidIntrusiveIndex = -1;

    Dictionary<string, Doodad> DoodadsByName = new Dictionary<string, Doodad>();

    List<Doodad> List = new List<Doodad>();

    public delegate void ChangedEventFn();
    public event ChangedEventFn OnDoodadsChanged;

    /// <summary>
    /// Recursively enumerates all the doodads in the list and their
    /// children.
    /// </summary>
    public IEnumerable<Doodad> GetDoodadsAndChildren()
    {
      foreach (var item in List)
      {
        yield return item;

        // Depth-first order: each doodad comes before its children.
        foreach (var child in item.Children.GetDoodadsAndChildren())
        {
          yield return child;
        }
      }
    }
    public IEnumerable<ComponentType> GetComponents<ComponentType>() where ComponentType : class
    {
      foreach (var item in List)
      {
        var c = item.Get<ComponentType>();

        if (c != null)
        {
          yield return c;
        }
      }
    }
    public IEnumerable<ComponentType> GetComponentsAndChildren<ComponentType>() where ComponentType : class
    {
      foreach (var item in GetDoodadsAndChildren())
      {
        ComponentType c = item.Get<ComponentType>();

        if (c != null)
        {
          yield return c;
        }
      }
    }
    public int Count { get { return List.Count; } }

    /// <summary>
    /// Destroys all the doodads in this list, and thus removes them.
    /// </summary>
    public void DestroyAll()
    {
      // Destroying a doodad is expected to remove it from this list; the last element is destroyed
      // each time, so no other elements shift.
      while (List.Count != 0)
      {
        List[List.Count - 1].Destroy();
      }
    }
    /// <summary>
    /// Adds a doodad to the container
    /// </summary>
    /// <param name="doodad">The doodad to add</param>
    public void Add(Doodad doodad)
    {
      // A doodad can be in only one list at a time.
      if (doodad.ParentList != null || doodad.IntrusiveIndex != InvalidIntrusiveIndex)
        throw new Exception("Attempting to link a doodad that already has a parent list");

      doodad.ParentList = this;
      doodad.IntrusiveIndex = List.Count;
      List.Add(doodad);
      AddNamedDoodad(doodad);

      HierarchyModified(doodad);
    }
    /// <summary>
    /// Removes a doodad from the container. This will cause the last
    /// doodad to be switched in position with the doodad you removed.
    /// </summary>
    /// <param name="doodad">The doodad to remove</param>
    public void Remove(Doodad doodad)
    {
      // Throws unless the doodad's stored index points back to it in this list.
      if (doodad.ParentList != this || List[doodad.IntrusiveIndex] != doodad)
        throw new Exception("Attempting to remove a doodad that isn't in a list (or isn't in the proper place)");

      var removedDoodad = ContainerEx.SwapErase(List, doodad.IntrusiveIndex);
      // The doodad moved into the gap takes the removed doodad's index, so all indexes stay
      // correct.
      removedDoodad.IntrusiveIndex = doodad.IntrusiveIndex;

      doodad.IntrusiveIndex = InvalidIntrusiveIndex;
      doodad.ParentList = null;

      if (doodad.NameInternal != string.Empty)
      {
        DoodadsByName.Remove(doodad.NameInternal);
      }

      HierarchyModified(doodad);
    }
    /// <summary>
    /// Convenience function to find a child doodad by their path of names.
    /// </summary>
    public Doodad FindChildByNames(params string[] names)
    {
      return FindDoodadByNames(names, 0);
    }

    public IEnumerator<Doodad> GetEnumerator()
    {
      return List.GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
      return List.GetEnumerator();
    }

    void HierarchyModified(Doodad related)
    {
      if (OnDoodadsChanged != null)
      {
        OnDoodadsChanged();
      }
      related.Activity.HierarchyModified();
    }

    /// <summary>
    /// Finds a doodad directly by a given name. This operation is fast.
    /// </summary>
    /// <param name="name">The name of the doodad to find.</param>
    /// <returns>The doodad. NULL if it does not exist.</returns>
    public Doodad FindChildByName(string name)
    {
      Doodad retDoodad;

      DoodadsByName.TryGetValue(name, out retDoodad);

      return retDoodad;
    }
    Doodad FindDoodadByNames(string[] names, int nameIndex)
    {
      // Returns null for an empty path, or when a name along the path does not exist.
      if (names.Length == 0)
        return null;

      string name = names[nameIndex];
      ++nameIndex;

      Doodad child = FindChildByName(name);

      if (child == null || nameIndex == names.Length)
      {
        return child;
      }

      return child.Children.FindDoodadByNames(names, nameIndex);
    }

    void RemoveAndSetName(Doodad doodad, string newName)
    {
      DoodadsByName.Remove(doodad.NameInternal);
      doodad.NameInternal = newName;
    }
    /// <summary>
    /// An empty name passes, since it has no characters to reject.
    /// </summary>
    static bool VerifyName(string name)
    {
      // Check for letters/digits only
      string str = name;

      for (int i = 0; i < str.Length; ++i)
      {
        if (Char.IsLetterOrDigit(str[i]) == false)
        {
          return false;
        }
      }

      return true;
    }
    /// <summary>
    /// Attempts to change the name of the doodad.
    /// The name given CANNOT match another doodad in the list,
    /// but names within other doodads may match.
    /// </summary>
    /// <param name="doodad">Doodad to change the name of</param>
    /// <param name="newName">The name to change it to</param>
    /// <returns>Returns true on success, false if the name is taken</returns>
    internal bool ChangeName(Doodad doodad, string newName)
    {
      bool worked = VerifyName(newName);

      if (worked == false)
        return false;

      // The empty name is also registered as a key below, unlike in Add.
      if (newName == string.Empty)
      {
        RemoveAndSetName(doodad, string.Empty);
        // We don't query the activity about hierarchy modifications here
        // as that's done at the end of the function.
      }
      if (DoodadsByName.ContainsKey(newName) == false)
      {
        // The new key is added before the old one is removed, so renaming a doodad to its current
        // name fails.
        DoodadsByName.Add(newName, doodad);
      }
      else
      {
        return false;
      }

      RemoveAndSetName(doodad, newName);

      HierarchyModified(doodad);

      return true;
    }

    void AddNamedDoodad(Doodad doodad)
    {
      if (doodad.NameInternal == string.Empty)
        return;

      // Do this lazily in case no names are used
      if (DoodadsByName == null)
        DoodadsByName = new Dictionary<string, Doodad>();

      string newName = doodad.NameInternal;
      int counter = 1;
      // Duplicate names get a numbered suffix: if "Box" and "Box_1" are taken, the new doodad
      // becomes "Box_2".
      while (true)
      {
        if (DoodadsByName.ContainsKey(doodad.NameInternal))
        {
          doodad.NameInternal = newName + "_" + counter;
        }
        else
        {
          DoodadsByName.Add(doodad.NameInternal, doodad);

          return;
        }

        ++counter;
      }
    }

    public void Serialize(SerialStream serializer)
    {
      if (serializer.Mode == SerialMode.Writing)
      {
        foreach (var doodad in List)
        {
          // Doodads flagged NotSaved are skipped. Archetype instances are written as references
          // unless they are local copies.
          if (doodad.Flags.HasFlag(CompositionFlags.NotSaved) == false)
          {
            if (doodad.Archetype == null || doodad.LocalCopy)
            {
              serializer.WriteValue(doodad);
            }
            else
            {
              var val = new DoodadArchetype();
              val.Archetype = doodad.Archetype;
              val.Doodad = doodad;

              serializer.WriteValue(val);
            }
          }
        }
      }
      else
      {
        DoodadContext ctx = (DoodadContext)serializer.ContextStack.Peek();

        // The list attaches itself to its parent or space before reading, so doodads read below
        // are added to it.
        if (ctx.Parent != null)
        {
          ctx.Parent.Children = this;
        }
        else if (ctx.Space != null)
        {
          ctx.Space.Doodads = this;
        }

        ctx.Doodads = this;

        // Each value read is expected to add itself to this list through the context.
        while (serializer.CanReadValue())
        {
          serializer.ReadValue<object>(null);
        }
      }
    }
  }
}
