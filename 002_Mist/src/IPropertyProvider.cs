using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Mist
{
  // Property Provider

  // A DoodadProvider can return a completely custom property tree instead
  // of the doodad getting one from the reflection
  public interface IPropertyProvider
  {
    /// <summary>
    /// Returns a custom tree that is used in place of the one built by reflection.
    /// </summary>
    PropertyNode GetPropertyTree(PropertyProviderInfo info);
  }

	/// <summary>
	/// Decides whether a member is included in a property tree.
	/// </summary>
	public delegate bool PropertyCheckFn(MemberInfo member);

	public delegate void PropertyEditedFn(object newValue);


	/// <summary>
	/// A root node together with all of its nodes in one flat list.
	/// </summary>
	public struct PropertyTree
	{
		public object Object;
		public PropertyNode Root;
		public List<PropertyNode> FlattenedHierarchy;
	}

	public struct PropertyProviderInfo
	{
		public object RootObject;
		/// <summary>
		/// Filter applied to members while the tree is built.
		/// </summary>
		public PropertyCheckFn IsMemberValid;
	}
}
