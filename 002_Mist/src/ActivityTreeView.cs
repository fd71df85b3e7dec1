/*
 * Builds the editor's object tree from an activity: one read-only root for the activity, a child
 * per space, and each space's doodads nested recursively beneath it. Hierarchy changes only set
 * Dirty, and the tree is rebuilt when a caller polls AttemptRefresh, which clears the flag and
 * raises TreeChanged once.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Mist
{
	public class ActivityTreeView : ITreeProvider
	{
		Activity Activity;
		public bool Dirty;

		public ActivityTreeView(Activity activity)
		{
			this.Activity = activity;

			activity.OnHierarchyModified += () => Dirty = true;
		}

		public void AttemptRefresh()
		{
			// With no listener attached, Dirty stays set, so the refresh still happens on a later
			// poll once one subscribes.
			if(Dirty && TreeChanged != null)
			{
				Dirty = false;
				TreeChanged();
			}
		}

		public event TreeChangedFn TreeChanged;

		static ObservableCollection<TreeNode> GetNodes(DoodadList doodads)
		{
			var nodes = new ObservableCollection<TreeNode>();
			foreach (var doodad in doodads)
			{
				// Skipping here also drops the hidden doodad's whole subtree, since its children
				// are only reached through it.
				if ((doodad.Flags & CompositionFlags.Hidden) != 0)
					continue;

				var node = new TreeNode();
				node.Name = doodad.ToString();
				node.Icon = Icon.Circle;
				node.Children = GetNodes(doodad.Children);
				node.UserData = doodad;
				nodes.Add(node);
			}
			return nodes;
		}

		public ObservableCollection<TreeNode> GetRoots()
		{
			var rootNode = new TreeNode();
			rootNode.Icon = Icon.Globe;
			rootNode.Name = "Activity";
			rootNode.RenameSetting = RenameMode.ReadOnly;
			rootNode.UserData = Activity;
			rootNode.Children = new ObservableCollection<TreeNode>();
			foreach (var space in Activity.Spaces)
			{
				var node = new TreeNode();
				node.Name = space.Archetype.Value.Identifier.FriendlyName;
				node.Icon = Icon.GreenCircle;
				node.Children = GetNodes(space.Doodads);
				node.UserData = space;
				rootNode.Children.Add(node);
			}
			var roots = new ObservableCollection<TreeNode>();
			roots.Add(rootNode);
			return roots;
		}
	}
}
