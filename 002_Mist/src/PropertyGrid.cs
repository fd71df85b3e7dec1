/*
 * A dockable window that shows the reflected properties of the current selection. The selection
 * setters store the objects and the provider, then rebuild the trees and refresh the values, and
 * every editor update event does the same. UpdateTree builds one tree per live object but rebinds
 * the PropertyGridControl only when the new trees differ from the current ones, so the UI is not
 * rebuilt on each update. UpdatePropertyValues reads values through the node getters and pushes
 * them to the editors. User edits come back through UserSetValue, which records an undo and writes
 * through the node's setter.
 */
using AvalonDock;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Mist
{
	public class PropertyGrid : DockableWindow
	{
		List<PropertyTree> Trees = new List<PropertyTree>();
		public static IEnumerable<object> NoObjects() { yield break; }
		IEnumerable<object> Objects = NoObjects();
		IPropertyProvider Provider = new GeneralPropertyProvider();
		PropertyGridControl PropGrid;

		public void SetSelection(object value, IPropertyProvider propertyProvider = null)
		{
			UpdateSelection(propertyProvider, value != null ? value.ToEnumerable() : NoObjects());
		}
		public void SetSelection(IEnumerable<object> values, IPropertyProvider propertyProvider = null)
		{
			UpdateSelection(propertyProvider, values != null ? values : NoObjects());
		}
		public void ClearSelection()
		{
			UpdateSelection(null, NoObjects());
		}
		void UpdateSelection(IPropertyProvider provider, IEnumerable<object> objects)
		{
			// A null provider means the default reflection provider.
			if (provider == null)
				provider = new GeneralPropertyProvider();

			Objects = objects;
			Provider = provider;
			UpdateTree();
			UpdatePropertyValues();
		}

		/// <summary>
		/// Two sets of trees match only when they have equal counts and, index by index, the same
		/// object reference and flattened hierarchies whose nodes are Equal in the same order.
		/// </summary>
		static bool AreTargetsTheSame(List<PropertyTree> forrest1, List<PropertyTree> forrest2)
		{
			if (forrest1 == forrest2)
				return true;
			if (forrest1 == null || forrest2 == null)
				return false;
			if (forrest1.Count != forrest2.Count)
				return false;

			for (int i = 0; i < forrest1.Count; ++i)
			{
				var tree1 = forrest1[i];
				var tree2 = forrest2[i];

				// Objects must be the same
				if (tree1.Object != tree2.Object)
					return false;

				List<PropertyNode> flattenedHierarchy1 = tree1.FlattenedHierarchy;
				List<PropertyNode> flattenedHierarchy2 = tree2.FlattenedHierarchy;

				// Hierarchies must be of same size
				if (flattenedHierarchy1.Count != flattenedHierarchy2.Count)
					return false;

				// Every node in a hierarchy must be equal
				for (int j = 0; j < flattenedHierarchy1.Count; ++j)
					if (!flattenedHierarchy1[j].Equals(flattenedHierarchy2[j]))
						return false;
			}

			return true;
		}
		/// <summary>
		/// Static cache shared by every grid, keyed by MemberInfo, so each member's attributes are
		/// inspected only once.
		/// </summary>
		static Dictionary<MemberInfo, bool> MemberIsProperty = new Dictionary<MemberInfo, bool>();
		public static bool PropertyMembersOnly(MemberInfo member)
		{
			bool isProperty;
			if (MemberIsProperty.TryGetValue(member, out isProperty))
				return isProperty;

			// Inherited attributes are not considered, so only a PropertyAttribute placed on this
			// member counts.
			isProperty = member.GetCustomAttributes(typeof(PropertyAttribute), false).Length > 0;
			MemberIsProperty.Add(member, isProperty);
			return isProperty;
		}

		public PropertyGrid(Mist.EditorDockManager editorDock, String name)
			: base(editorDock, name)
		{
			PropGrid = new PropertyGridControl(this);
			Content = PropGrid;

			// editorDock.Engine must already be set when the grid is constructed.
			ConnectTo<EngineUpdateEvent>(editorDock.Engine.EventManager, Editor.Events.EditorUpdate, OnEditorUpdate);
		}

		void OnEditorUpdate(EngineUpdateEvent e)
		{
			UpdateTree();
			UpdatePropertyValues();
		}

		void UpdatePropertyValues()
		{
			foreach (var tree in Trees)
			{
				UpdatePropertyValues(tree.Object, tree.Root);
			}

			PropGrid.UpdatePropertyValues();
		}

		/// <summary>
		/// owner is the object that holds the children of parent. Method nodes are skipped.
		/// Enumerable nodes store the option index in CurrentValue instead of the value. Expandable
		/// nodes recurse with their own value as the new owner.
		/// </summary>
		void UpdatePropertyValues(object owner, PropertyNode parent)
		{
			foreach (var n in parent.Children)
			{
				if (n.Kind == NodeKind.Method)
					continue;
				object value = n.Getter(owner);

				n.CurrentValue = value;

				if (n.Kind == NodeKind.Enumerable)
				{
					n.CurrentValue = TypeFactory.GetInfoFromEnumerableType(n.Type).ToIndex(value);
				}
				else if (n.Kind == NodeKind.Expandable)
					UpdatePropertyValues(value, n);
			}
		}

		public void UpdateTree()
		{
			List<PropertyTree> forrest = new List<PropertyTree>();
			foreach (object obj in Objects)
			{
				// Objects that are no longer alive get no tree.
				if (!ObjectLife.IsAlive(obj))
					continue;

				var info = new PropertyProviderInfo() { RootObject = obj, IsMemberValid = PropertyMembersOnly };
				var tree = Provider.GetPropertyTree(info);
				// The root keeps the selected object, so UserSetValue can use parent.CurrentValue
				// as the owner for top-level members.
				tree.CurrentValue = obj;

				forrest.Add(new PropertyTree() { FlattenedHierarchy = FlattenTree(tree), Root = tree, Object = obj });
			}

			// When nothing changed, the old trees and their editors are kept, and the old nodes go
			// on receiving value refreshes.
			if (AreTargetsTheSame(Trees, forrest))
				return;

			Trees = forrest;

			// Only the first tree is shown, even when several objects are selected.
			if (Trees.Count > 0)
				PropGrid.SetRoot(Trees[0].Root);
			else
				PropGrid.SetRoot(null);
		}

		/// <summary>
		/// For a root node only CurrentValue is updated. Otherwise an enumerable index is mapped
		/// back to its value, an undo is recorded only when it represents a change, and then the
		/// value is written through the setter with the parent's value as owner.
		/// </summary>
		internal void UserSetValue(PropertyNode node, object value)
		{
			if(node.Parent == null)
			{
				node.CurrentValue = value;
				return;
			}
			
			PropertyNode parent = node.Parent;
			if (node.Kind == NodeKind.Enumerable)
			{
				var info = TypeFactory.GetInfoFromEnumerableType(node.Type);
				int index = (int)value;
				value = info.FromIndex(index);
			}
			
			object owner = parent.CurrentValue;
			// An enumerable's CurrentValue holds an index, so its old value is read through the
			// getter instead.
			object oldValue = node.Kind == NodeKind.Enumerable ? node.Getter(owner) : node.CurrentValue;
			var undo = new PropertyUndo() { OldValue = oldValue, NewValue = value, Node = node, Target = owner };
			if (undo.RepresentsChange)
				EditorDock.Editor.Undos.Add(undo);

			node.CurrentValue = value;
			node.Setter(owner, value);
		}

		/// <summary>
		/// Depth-first pre-order without the root: for root{A{A1},B} the list is [A, A1, B].
		/// </summary>
		static List<PropertyNode> FlattenTree(PropertyNode root)
		{
			List<PropertyNode> flat = new List<PropertyNode>();
			FlattenTreeRecursive(root, flat);
			return flat;
		}
		static void FlattenTreeRecursive(PropertyNode branch, List<PropertyNode> flat)
		{
			if (branch.Children == null) return;
			foreach(PropertyNode node in branch.Children)
			{
				flat.Add(node);
				FlattenTreeRecursive(node, flat);
			}
		}
	}
}
