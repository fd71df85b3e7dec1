/*
 * Describes a resource type: its CLR type, a display name, load and reload delegates, and whether
 * it can be cloned.
 */
using System;

namespace Mist
{
  public class ResourceKind
  {
    public Type ActualType { get; internal set; }
    public String FriendlyName { get; internal set; }
    internal ResourceLoadFn Load;
    internal ReloadFn Reload;
    internal bool IsClonable;
  }
}
