/*
 * Code-behind for the tree's view. It forwards item double clicks, turns a quick click on an
 * already selected item's text box into an in-place rename, and starts drag-and-drop of an item's
 * TreeNode. A rename takes three steps: a press on a selected item's text box stores that box and
 * the time, a release on the same box within QuickClickMs makes it editable, and losing focus
 * writes the new name back and raises ItemRenamed. Dragging records the pressed TreeViewItem and
 * start point on press, then begins DoDragDrop once the mouse passes the system drag threshold;
 * leaving the view or releasing the button cancels it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Mist
{
    /// <summary>
    /// Interaction logic for TreeForm.xaml
    /// </summary>
    public partial class TreeForm : UserControl
    {
        public event EventHandler<MouseButtonEventArgs> ItemDoubledClicked;
        public event EventHandler<ItemRenamedEventArgs> ItemRenamed;

        /// <summary>
        /// Maximum time in milliseconds from the press to the release on a selected item's text box
        /// for the release to start editing.
        /// </summary>
        const long QuickClickMs = 500;
        DateTime LastTextBoxClickTime = DateTime.Now;
        TextBox LastTextBoxClicked = null;
        Point DragStart;
        TreeViewItem DragItem = null;
        Tree Owner;

        public TreeForm(Tree owner)
        {
            Owner = owner;
            InitializeComponent();
        }

        private void OnItemDoubleClick(object sender, MouseButtonEventArgs args)
        {
            if (ItemDoubledClicked != null) ItemDoubledClicked(sender, args);
        }

        private void OnTextMouseDown(object sender, MouseButtonEventArgs e)
        {
            var textBox = sender as TextBox;
            // Expects the text box's templated parent to be templated in turn by the TreeViewItem.
            var tvi = ((textBox.TemplatedParent as FrameworkElement).TemplatedParent as TreeViewItem);
            if (tvi.IsSelected)
            {
                LastTextBoxClicked = textBox;
                LastTextBoxClickTime = DateTime.Now;
                // Only presses on already selected items are marked handled; a press on an
                // unselected item is left unhandled and clears the stored box.
                e.Handled = true;
            }
            else
            {
                LastTextBoxClicked = null;
            }
        }

        private void OnTextMouseUp(object sender, MouseButtonEventArgs e)
        {
            var textBox = sender as TextBox;
            var tvi = ((textBox.TemplatedParent as FrameworkElement).TemplatedParent as TreeViewItem);
            // Requires the release to land on the same text box that was pressed while selected;
            // releases on other items never start editing.
            if (tvi.IsSelected && textBox == LastTextBoxClicked)
            {
                // A press at 0 ms and a release at 300 ms enters edit mode; a release at 600 ms
                // does not.
                if ((DateTime.Now - LastTextBoxClickTime).TotalMilliseconds < QuickClickMs)
                {
                    textBox.Focusable = true;
                    textBox.Cursor = null;
                    textBox.IsReadOnly = false;
                    textBox.Background = Brushes.White;
                    textBox.SelectAll();
                    textBox.Focus();
                    e.Handled = true;
                    textBox.Padding = new Thickness(0);

                    // This doesn't work unless I do this!
                    (textBox.Parent as StackPanel).UpdateLayout();
                }
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            var node = (((textBox.TemplatedParent as FrameworkElement).TemplatedParent as TreeViewItem).DataContext as TreeNode);
            var oldName = node.Name;
            var newName = textBox.Text;
            // Only an actual text change updates the node and raises ItemRenamed, carrying the
            // node's Index.
            if (newName != oldName)
            {
                node.Name = newName;
                if (ItemRenamed != null) ItemRenamed(this, new ItemRenamedEventArgs { Index = node.Index, Name = node.Name });
            }

            // Restores the read-only look whether or not the name changed.
            textBox.Focusable = false;
            textBox.BorderThickness = new Thickness(0);
            textBox.IsReadOnly = true;
            textBox.Background = null;
            textBox.Cursor = Cursors.Arrow;
            textBox.Select(0, 0);
        }

        /// <summary>
        /// Walks visual parents from the start element, itself included, and returns the first of
        /// type T, or null at the root.
        /// </summary>
        private static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        private void View_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Start point in window coordinates, matching the coordinates used in View_MouseMove.
            DragStart = e.GetPosition(null);
            var pos = e.GetPosition(View);
            // Hit-tests the view at the press point and keeps the enclosing TreeViewItem, if any,
            // as the drag candidate.
            IInputElement result = View.InputHitTest(pos);
            TreeViewItem treeViewItem = result as DependencyObject != null
                ? FindAnchestor<TreeViewItem>(result as DependencyObject) : null;
            if (treeViewItem != null)
            {
                DragItem = treeViewItem;
            }
            else
            {
                DragItem = null;
            }
        }

        private void View_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && DragItem != null)
            {
                Point position = e.GetPosition(null);
                Vector diff = DragStart - position;
                // Starts a drag only after the pointer travels further than the system minimum
                // drag distance on either axis, so ordinary clicks do not start drags.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    TreeNode data = DragItem.DataContext as TreeNode;
                    if (data != null)
                    {
                        // Data is stored under the owning Tree's Name, which
                        // Tree.GetDragDropDataOrNull reads back.
                        DataObject dataObj = new DataObject(Owner.Name, data);
                        // DoDragDrop blocks until the drop finishes or is cancelled.
                        DragDrop.DoDragDrop(this, dataObj, DragDropEffects.All);
                    }
                }
            }
        }

        private void View_MouseLeave(object sender, MouseEventArgs e)
        {
            DragItem = null;
        }

        private void View_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DragItem = null;
        }
    }

    public class ItemRenamedEventArgs : EventArgs
    {
        /// <summary>
        /// Index is the renamed node's Index and Name is its new text.
        /// </summary>
        public int Index;
        public string Name;
    }
}
