/*
 * Extends the general property tree: when the root object is a Composition, each component is
 * added as a collapsed child node named after its type, and the inherited member population fills
 * in its members.
 */
using System;
using Microsoft.Xna.Framework;

namespace Mist
{
  public class ComponentPropertyProvider : GeneralPropertyProvider
  {
    public override PropertyNode GetPropertyTree(PropertyProviderInfo info)
    {
      var tree = base.GetPropertyTree(info);

      var composition = info.RootObject as Composition;
      if(composition != null)
      {
        foreach(var component in composition.Components)
          AddComponent(component, tree, info.IsMemberValid);
      }

      return tree;
    }

    void AddComponent(Component component, PropertyNode parent, PropertyCheckFn memberCheck)
    {
      var type = component.GetType();

      var node = new PropertyNode();
      node.Parent = parent;
      node.DefaultExpanded = false;
      node.OptionalName = type.Name;
      node.Type = type;
      // The getter ignores the owner and returns the captured component.
      node.Getter = owner => component;
      parent.Children.Add(node);

      PopulateMembers(node, component, memberCheck);
    }
  }
}
