using System.Collections.Generic;
using System.Linq;

namespace Mist
{
  public static partial class ContainerEx
  {
    /// <summary>
    /// Does nothing for a null or unlinked node, so it can be called repeatedly.
    /// </summary>
    public static void SafeUnlink<T>(this LinkedListNode<T> node)
    {
      // To ignore constraints on non-class attributes, we check for a value like null then check IsLinked second
      if(node != null && node.IsLinked())
        node.Unlink();
    }

    public static void Unlink<T>(this LinkedListNode<T> node)
    {
      node.List.Remove(node);
    }

    /// <returns>True if this node has been added to a list</returns>
    public static bool IsLinked<T>(this LinkedListNode<T> node)
    {
      return node.List != null;
    }

    /// <returns>True if the node was added to the list</returns>
    public static bool AddIfUnlinked<T>(this LinkedList<T> list, LinkedListNode<T> node)
    {
      if(!node.IsLinked())
      {
        list.AddLast(node);
        return true;
      }
      return false;
    }

    /// <returns>True if the node was removed from the list</returns>
    public static bool RemoveIfLinked<T>(this LinkedList<T> list, LinkedListNode<T> node)
    {
      if(node.IsLinked())
      {
        node.Unlink();
        return true;
      }
      return false;
    }
  }

}
