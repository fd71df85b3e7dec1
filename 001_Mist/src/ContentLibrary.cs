/*
 * Describes one named content library: its directory or zip archive, an optional file watcher and
 * the resources it lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Mist
{
  public class ContentLibrary : IDisposable
  {
    public string Name;
    public Assets Manager;
    public DirectoryInfo Directory;
    public ZipArchive Zip;

    public FileSystemWatcher Watcher;
    public List<ResourceIdentifier> Resources = new List<ResourceIdentifier>();

    public string GetFullResourceName (FileInfo file)
    {
      // Joins the library name and file name with a backslash, so Name "Core" and file hero.png
      // give "Core\hero.png".
      return Name + "\\" + file.Name;
    }

    public void Dispose()
    {
      // Cleanup runs only when a watcher exists. The watcher is disposed first, then the manager
      // is asked to remove each listed resource file.
      if(Watcher != null)
      {
        Watcher.Dispose();
        foreach (var resource in Resources)
          Manager.AttemptRemoveFile(this, resource.File);
      }
    }
  }
}
