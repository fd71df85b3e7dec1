/*
 * Event argument types that carry a tree node and, for moves, a target index.
 */
using System;

namespace Mist
{
    public class TreeItemEvent : EventArgs
    {
        public TreeNode Node;
    }

    public class TreeItemMoveEvent : EventArgs
    {
        public TreeNode Node;
        public int ToIndex;
    }
}
