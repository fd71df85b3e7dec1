/*
 * Describes one resource file: its library, its kind and display names derived from the file name.
 * It also caches a loaded handle. Load hands the work to the Assets manager with this identifier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Mist
{
  public class ResourceIdentifier
  {
    public FileInfo File { get; internal set; }
    public String FullLibraryName { get; internal set; }
    public ContentLibrary Library { get; internal set; }
    public ResourceKind ResourceType { get; internal set; }
    public Type ActualType { get { return ResourceType.ActualType; } }
    /// <summary>
    /// Strips the extension, so hero.png gives "hero".
    /// </summary>
    public String FriendlyName { get { return Path.GetFileNameWithoutExtension(File.Name); } }
    public String FriendlyNameWithSpaces { get { return Path.GetFileNameWithoutExtension(File.Name).AddSpacesToUpperCamelCase(); } }
    /// <summary>
    /// Adds the kind's FriendlyName in brackets; a kind named Texture gives "hero [Texture]".
    /// </summary>
    public String TypedName { get { return Path.GetFileNameWithoutExtension(File.Name) + " [" + ResourceType.FriendlyName + "]"; } }

    /// <summary>
    /// Volatile, so a handle written on one thread is seen by reads on other threads.
    /// </summary>
    public volatile IHandle<Resource> LoadedValue;

    public Assets Manager;
    /// <summary>
    /// Each thread has its own stack, and the value is null on a thread until a stack is assigned
    /// there.
    /// </summary>
    public static ThreadLocal<Stack<ResourceIdentifier>> CurrentlyLoadingIdentifier
      = new ThreadLocal<Stack<ResourceIdentifier>>();

    public IHandle<ResourceType> Load<ResourceType>(IHandle<ResourceType> defaultValue = null) where ResourceType : Resource
    {
      return Manager.LoadResource<ResourceType>(this, defaultValue);
    }
  }
}
