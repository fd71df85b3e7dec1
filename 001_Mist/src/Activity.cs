/*
 * Holds a running activity: its engine, run mode, spaces and the archetype it came from. Reading
 * it through Serialize takes these values from an ActivityContext at the top of the serializer's
 * context stack. It also registers the activity in the engine's Activities list and keeps the list
 * node. Destroy tears down the spaces and unlinks that node.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Mist
{
  public class Activity : ActionComposition, IEngineReference, IFromDataResource<Activity>
  {
    public Engine ParentEngine;
    public Engine Engine { get { return ParentEngine; } }
    public ActivityMode RunMode { get; private set; }
    public LinkedList<Space> Spaces = new LinkedList<Space>();

    public IHandle<CloneableResource<Activity>> Archetype { get; set; }
    public IHandle<CloneableResource<Space>> RecommendedStartingSpace;
    LinkedListNode<Activity> Link;

    public delegate void HierarchyModifiedFn();
    public event HierarchyModifiedFn OnHierarchyModified;
    /// <summary>
    /// Raises OnHierarchyModified only when a handler is attached, so firing it with no subscribers
    /// does nothing.
    /// </summary>
    internal void HierarchyModified()
    {
      if(OnHierarchyModified != null)
        OnHierarchyModified();
    }
    
    public bool Save()
    {
      return Engine.Get<Assets>().SaveDataType(this);
    }

    public override void Serialize(SerialStream serializer)
    {
      if(serializer.Mode == SerialMode.Reading)
      {
        ActivityContext context = (ActivityContext)serializer.ContextStack.Peek();
        ParentEngine = context.Engine;
        RunMode = context.RunMode;
        RecommendedStartingSpace = context.RecommendedStartingSpace;
        Archetype = context.Archetype;

        // The node is kept so Destroy can remove this activity from the engine list without
        // searching it.
        Link = new LinkedListNode<Activity>(this);
        ParentEngine.Activities.AddLast(Link);
      }
      // Context fields are set before base serialization, so Engine and RunMode are available
      // while members and components are read.
      base.Serialize(serializer);
    }

    public Space Create (IHandle<CloneableResource<Space>> spaceResource)
    {
      SpaceContext context = new SpaceContext();
      context.Activity = this;
      // The new space gets this activity through its SpaceContext.
      return spaceResource.Value.CreateInstance(context);
    }

    public override void Destroy()
    {
      // Iterates over a copy so Spaces may change while each space is destroyed.
      foreach (var space in Spaces.ToArray())
        space.Destroy();
      Link.SafeUnlink();
      base.Destroy();
    }
  }
}
