/*
 * Bindable tree item data. Its Icon setter loads a bitmap, and change notification is raised only
 * through Refresh, which marks all properties changed at once.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace Mist
{
    public class TreeNode : INotifyPropertyChanged
    {
        public string Name { get; set; }
        internal Icon IconInternal;
        public Icon Icon
        {
            get { return IconInternal; }
            set
            {
                IconInternal = value;
                // Setting Icon also replaces BitmapIcon with the bitmap IconLoader returns.
                BitmapIcon = IconLoader.Load(value);
            }
        }

        public RenameMode RenameSetting;
        public BitmapSource BitmapIcon { get; set; }

        public int Index = 0;
        public object UserData = null;

        /// <summary>
        /// Backing field visible to the assembly so Tree.MergeTrees can pass it by ref, which a
        /// property cannot be.
        /// </summary>
        internal ObservableCollection<TreeNode> ChildrenInternal;
        public ObservableCollection<TreeNode> Children
        {
            get { return ChildrenInternal; }
            set { ChildrenInternal = value; }
        }

        internal static void Refresh(TreeNode node)
        {
            if (node != null && node.PropertyChanged != null)
            {
                // An empty property name tells WPF bindings that every property of the node may
                // have changed.
                node.PropertyChanged(node, new PropertyChangedEventArgs(string.Empty));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
