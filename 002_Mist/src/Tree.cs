/*
 * Shows an ITreeProvider's node hierarchy in a dockable window's TreeForm. Each new set of roots
 * is merged into the bound collection in place, so the view stays current. Selection changes,
 * double clicks and context-menu clicks become TreeItemEvents carrying the selected TreeNode.
 * Items can be selected in code by matching UserData, which requires walking the generated
 * TreeViewItem containers. Drag data started in TreeForm is read back under this window's Name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Mist
{
    public class Tree : DockableWindow
    {
        /// <summary>
        /// Raised on every selection change; Node is null when the selection is cleared.
        /// </summary>
        public event EventHandler<TreeItemEvent> OnItemSelected;
        public event EventHandler<TreeItemEvent> OnItemDoubleClicked;

        ITreeProvider ProviderInternal = null;
        /// <summary>
        /// Swapping providers moves the TreeChanged subscription, so only the current provider can
        /// trigger a rebuild.
        /// </summary>
        public ITreeProvider Provider {
            get { return ProviderInternal; }
            set {
                if (ProviderInternal != null)
                {
                    ProviderInternal.TreeChanged -= OnTreeChanged;
                }
                ProviderInternal = value;
                if (value == null)
                {
                    // Clearing the provider unbinds the view and forgets the roots, so the next
                    // provider starts with a fresh collection.
                    Form.View.ItemsSource = null;
                    Roots = null;
                    return;
                }
                else
                {
                    value.TreeChanged += OnTreeChanged;
                    // Loads the new provider's tree at once instead of waiting for its first
                    // change.
                    OnTreeChanged();
                }
            }
        }

        private void OnTreeChanged()
        {
            var newRoots = ProviderInternal.GetRoots();
            if (Roots != null)
            {
                // Later updates merge into the collection already bound as ItemsSource, so the
                // view keeps the same collection object and the same node objects.
                MergeTrees(ref Roots, null, ref newRoots, null);
            }
            else
            {
                Roots = newRoots;
                // Only the first load binds ItemsSource.
                Form.View.ItemsSource = Roots;
            }
        }

        TreeForm Form;
        ObservableCollection<TreeNode> Roots;

        public Tree(EditorDockManager editorDock, string name) : base(editorDock, name)
        {
            Form = new TreeForm(this);
            Content = Form;
            Form.View.SelectedItemChanged += OnSelectedItemChanged;
            Form.ItemDoubledClicked += OnMouseDoubleClick;
        }

        public TreeNode GetDragDropDataOrNull(DragEventArgs e)
        {
            // The format key is the window Name, the same key TreeForm uses when it starts a drag;
            // GetData gives null when that format is absent.
            return (TreeNode)e.Data.GetData(Name);
        }

        List<TreeViewItem> FindTreeViewItems()
        {
            return FindTreeViewItems(Form.View);
        }

        /// <summary>
        /// Depth-first walk of the visual tree that collects every TreeViewItem, nested ones
        /// included, in visit order.
        /// </summary>
        List<TreeViewItem> FindTreeViewItems(Visual visual)
        {
            var results = new List<TreeViewItem>();
            var fe = visual as FrameworkElement;
            if (fe != null)
            {
                // Applying the template first creates the element's template children so the walk
                // can reach them.
                fe.ApplyTemplate();
            }

            Visual target = null;
            for (int i = 0, n = VisualTreeHelper.GetChildrenCount(visual); i < n; ++i)
            {
                target = VisualTreeHelper.GetChild(visual, i) as Visual;

                var item = target as TreeViewItem;
                if (item != null)
                {
                    results.Add(item);
                }

                foreach (var sub in FindTreeViewItems(target))
                {
                    results.Add(sub);
                }
            }

            return results;
        }

        public void SelectByUserData(object userData)
        {
            // Forces a layout pass so item containers exist before they are searched.
            Form.View.UpdateLayout();
            foreach (TreeViewItem item in FindTreeViewItems())
            {
                var node = item.Header as TreeNode;
                // Matching is by reference; the first match in visit order is selected and the
                // loop stops.
                if (node != null && node.UserData == userData)
                {
                    item.IsSelected = true;
                    // After setting IsSelected, also calls TreeViewItem's non-public Select(bool)
                    // through reflection.
                    typeof(TreeViewItem).GetMethod("Select", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(item, new object[] { true });
                    item.BringIntoView();
                    break;
                }
            }
        }

        TreeNode FindNodeByUserData(object userData)
        {
            return FindNodeByUserData(Roots, userData);
        }

        TreeNode FindNodeByUserData(ObservableCollection<TreeNode> nodes, object userData)
        {
            // Depth-first search over node data rather than containers. It returns the first node
            // whose UserData is the same reference, or null.
            foreach (TreeNode node in nodes)
            {
                if (node.UserData == userData)
                {
                    return node;
                }
                var cand = FindNodeByUserData(node.Children, userData);
                if (cand != null) return cand;
            }

            return null;
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reports the selected item, not the element under the cursor, and does nothing when
            // nothing is selected.
            if (Form.View.SelectedItem != null)
            {
                var tie = new TreeItemEvent();
                tie.Node = (TreeNode)Form.View.SelectedItem;
                if (OnItemDoubleClicked != null) OnItemDoubleClicked(this, tie);
            }
        }

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var tie = new TreeItemEvent();
            tie.Node = (TreeNode)this.Form.View.SelectedItem;
            if (OnItemSelected != null) OnItemSelected(this, tie);
        }

        /// <summary>
        /// Merges by position. Old nodes keep their identity and take the data of the new node at
        /// the same index; extra old nodes are removed from the end and extra new nodes are
        /// appended. With old [A, B, C] and new [X, Y], C is removed, A takes X's fields and B
        /// takes Y's. Null new children null out the old list, and a null old list adopts the new
        /// one.
        /// </summary>
        private static void MergeTrees(ref ObservableCollection<TreeNode> oldChildren, TreeNode oldParent, ref ObservableCollection<TreeNode> newChildren, TreeNode newParent)
        {
            if (newChildren == null)
            {
                oldChildren = null;
                // Marks every property of the parent changed so bindings re-read its Children; at
                // root level oldParent is null and Refresh does nothing.
                TreeNode.Refresh(oldParent);
            }
            else if (oldChildren == null)
            {
                oldChildren = newChildren;
                TreeNode.Refresh(oldParent);
            }
            else
            {
                while (oldChildren.Count > newChildren.Count)
                    oldChildren.RemoveAt(oldChildren.Count - 1);

                for (int i = 0; i < newChildren.Count; i++)
                {
                    var newNode = newChildren[i];
                    if (i == oldChildren.Count)
                    {
                        oldChildren.Add(newNode);
                    }
                    else
                    {
                        var oldNode = oldChildren[i];
                        // Name is a plain property that raises no change of its own; the Refresh
                        // after the loop notifies the view.
                        oldNode.Name = newNode.Name;
                        oldNode.Icon = newNode.Icon;
                        oldNode.Index = newNode.Index;
                        // Icon's setter has just loaded a bitmap; BitmapIcon is then overwritten
                        // with the new node's.
                        oldNode.IconInternal = newNode.IconInternal;
                        oldNode.UserData = newNode.UserData;
                        oldNode.BitmapIcon = newNode.BitmapIcon;
                        oldNode.RenameSetting = newNode.RenameSetting;
                        // Passing the fields by ref lets a null or adopted child list replace
                        // oldNode's own list.
                        MergeTrees(ref oldNode.ChildrenInternal, oldNode, ref newNode.ChildrenInternal, newNode);
                    }
                }

                TreeNode.Refresh(oldParent);
            }
        }

        List<Command<TreeItemEvent>> ContextMenuCommands = new List<Command<TreeItemEvent>>();
        public void CreateContextCommand(Command<TreeItemEvent> node)
        {
            ContextMenuCommands.Add(node);
            var name = node.Name;

            if (Form.View.ContextMenu == null)
            {
                Form.View.ContextMenu = new ContextMenu();
            }

            var item = new MenuItem();
            // Captured before the item is added, so the click handler indexes ContextMenuCommands
            // with the menu position this item got.
            var index =  Form.View.ContextMenu.Items.Count;
            item.Name = name;
            item.Header = name;
            Form.View.ContextMenu.Items.Add(item);

            item.Click += (object sender, RoutedEventArgs e) =>
            {
                var tie = new TreeItemEvent();
                // Commands receive the selected node, which is null if nothing is selected.
                tie.Node = (TreeNode)this.Form.View.SelectedItem;
                ContextMenuCommands[index].Invoke(tie);
            };
        }
    }
}
