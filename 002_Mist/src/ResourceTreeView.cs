/*
 * Builds the resource tree: one folder node per primary resource type, holding a page node for
 * each resource of that type. Asset changes raise TreeChanged immediately, unlike
 * ActivityTreeView, which waits for a poll. Resource nodes carry the resource as UserData for the
 * editor's selection, double-click and drag handlers.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Mist
{
	public class ResourceTreeView : ITreeProvider
	{
		Assets AssetManager;
		public event TreeChangedFn TreeChanged;

		public ResourceTreeView(Assets assets)
		{
			AssetManager = assets;

			assets.OnResourcesChanged += () =>
			{
				if (TreeChanged != null) TreeChanged();
			};
		}

		public ObservableCollection<TreeNode> GetRoots()
		{
			var roots = new ObservableCollection<TreeNode>();
			var resourceTypes = AssetManager.EnumeratePrimaryResourceTypes();
			foreach (var type in resourceTypes)
			{
				var node = new TreeNode();
				node.Icon = Icon.Open;
				node.Name = type.FriendlyName;
				node.UserData = type;
				node.Children = new ObservableCollection<TreeNode>();

				foreach (var resource in AssetManager.EnumerateResourcesOfType(type.ActualType))
				{

					var resourceNode = new TreeNode();
					resourceNode.Icon = Icon.PageOrLayer;
					resourceNode.Name = resource.FriendlyName;
					resourceNode.UserData = resource;
					node.Children.Add(resourceNode);
				}

				roots.Add(node);
			}
			return roots;
		}
	}
}
