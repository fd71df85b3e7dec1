/*
 * Declares the shared pieces for tree-shaped editors. These are node kinds, rename modes, delegate
 * signatures for reading and writing a value on an owner, listing child types, adding and removing
 * children, and a change callback. It also declares a provider interface that hands out the root
 * nodes and raises TreeChanged.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Mist
{
  public enum NodeKind : byte
  {
    Expandable,
    Enumerable,
    Primitive,
    Method
  }

  public enum RenameMode
  {
    SetByControl,
    CanRename,
    ReadOnly
  }

  public delegate object GetPropertyFn(object owner);
  public delegate void SetPropertyFn(object owner, object value);

  public delegate string[] EnumerateChildTypesFn();

  public delegate void AddChildFn(object owner, int enumeratedIndex);
  /// <summary>
  /// Unlike AddChildFn, removal receives no owner, only a position.
  /// </summary>
  public delegate void RemoveChildFn(int index);

  public delegate void TreeChangedFn();

  public interface ITreeProvider
  {
    event TreeChangedFn TreeChanged;
    ObservableCollection<TreeNode> GetRoots();
  }
}
