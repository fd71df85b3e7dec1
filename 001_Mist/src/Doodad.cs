using Microsoft.Xna.Framework;

namespace Mist
{
  /// <summary>
  /// The game object of a space: a composition of doodad components with a name, kept unique by
  /// the DoodadList that holds it, and its own list of child doodads.
  /// </summary>
  public class Doodad : ActionComposition, IEngineReference, IActivityReference, ISpaceReference, IFromDataResource<Doodad>
  {
    public IHandle<CloneableResource<Doodad>> Archetype { get; set; }
    /// <summary>
    /// A doodad made from an archetype is saved as a DoodadArchetype unless this is set.
    /// </summary>
    public bool LocalCopy;

    // Written only by DoodadList, which keeps the names of a list unique.
    internal string NameInternal = string.Empty;
    internal DoodadList ParentList;
    internal int IntrusiveIndex = DoodadList.InvalidIntrusiveIndex;

    public DoodadList Children = new DoodadList();
    public Doodad Parent { get; private set; }
    public Space Space { get; private set; }
    public Activity Activity { get { return Space.Activity; } }
    public Engine Engine { get { return Space.Engine; } }

    /// <summary>
    /// Setting goes through the list: a name that is taken or not letters and digits is refused.
    /// </summary>
    public string Name
    {
      get { return NameInternal; }
      set { ParentList.ChangeName(this, value); }
    }

    public Doodad CreateAsChild(IHandle<CloneableResource<Doodad>> doodadResource)
    {
      DoodadContext context = new DoodadContext();
      context.Space = Space;
      context.Parent = this;
      context.Doodads = Children;

      return doodadResource.Value.CreateInstance(context);
    }

    public Vector2 GetWorldPositionOrZero()
    {
      return Gameplay.GetWorldPositionOrZero(this);
    }

    /// <summary>
    /// Children go first; the doodad then leaves its list, which DoodadList.DestroyAll relies on.
    /// </summary>
    public override void Destroy()
    {
      if (IsAlive)
      {
        Children.DestroyAll();
        base.Destroy();
        ParentList.Remove(this);
      }
    }

    /// <summary>
    /// Components of the children hear about this doodad's components as ParentComponent, which
    /// is what ParentHandle follows.
    /// </summary>
    protected override void RefreshAllHandles(Component component, RefreshAction action)
    {
      base.RefreshAllHandles(component, action);

      RefreshInfo info;
      info.Action = action;
      info.Context = RefreshContext.ParentComponent;
      info.Composition = this;
      info.ParentDistance = 1;

      foreach (var child in Children)
      {
        foreach (var cmp in child.Components)
        {
          cmp.RefreshHandles(info);
        }
      }
    }

    public override string ToString()
    {
      return Name;
    }

    public override void Serialize(SerialStream serializer)
    {
      DoodadContext ctx = null;
      if (serializer.Mode == SerialMode.Reading)
      {
        // When reading, the top of the context stack must be a DoodadContext.
        ctx = (DoodadContext)serializer.ContextStack.Peek();
        Space = ctx.Space;
        Parent = ctx.Parent;
        Archetype = ctx.Archetype;
      }

      serializer.Member("Name", ref NameInternal, string.Empty);

      // The name is read before the doodad joins the list, so the list can keep it unique.
      if (ctx != null)
        ctx.Doodads.Add(this);

      // Children are read before the components, so a component finds them in Initialize; the
      // children's handles on this doodad are filled as its components are added.
      DoodadContext childCtx = new DoodadContext();
      childCtx.Space = Space;
      childCtx.Parent = this;
      serializer.ContextStack.Push(childCtx);
      serializer.Member("Children", ref Children, Children);
      serializer.ContextStack.Pop();

      // Base serializes components
      base.Serialize(serializer);
    }
  }
}
