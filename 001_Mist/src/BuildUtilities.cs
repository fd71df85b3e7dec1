using System.IO;

namespace Mist
{
  public static class BuildUtilities
  {
    /// <summary>
    /// Steam only when set so; MistGame drops back to Normal when Steam fails to start.
    /// </summary>
    public static BuildType CurrentBuild = BuildType.Normal;

    /// <summary>
    /// Copies the files of source into target, making target as needed; with recursive also the
    /// subfolders, and files already in target are replaced only with overwrite.
    /// </summary>
    public static void CopyDirectory(string source, string target, bool recursive, bool overwrite)
    {
      Directory.CreateDirectory(target);
      foreach (var file in Directory.GetFiles(source))
      {
        var targetFile = Path.Combine(target, Path.GetFileName(file));
        if (overwrite || !File.Exists(targetFile))
          File.Copy(file, targetFile, overwrite);
      }
      if (recursive)
        foreach (var dir in Directory.GetDirectories(source))
          CopyDirectory(dir, Path.Combine(target, Path.GetFileName(dir)), true, overwrite);
    }
  }
}
