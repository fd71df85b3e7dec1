using System.IO;

namespace Mist
{
  /// <summary>
  /// The machine's physical memory in bytes, from /proc/meminfo: all of it, and what is not
  /// available to new programs.
  /// </summary>
  public static class PerformanceInfo
  {
    public static long TotalMemory => MemInfo("MemTotal:");
    public static long UsedMemory => MemInfo("MemTotal:") - MemInfo("MemAvailable:");

    // Lines read "MemTotal:       16318488 kB".
    static long MemInfo(string name)
    {
      foreach (var line in File.ReadLines("/proc/meminfo"))
        if (line.StartsWith(name))
          return long.Parse(line.Substring(name.Length).Trim().Split(' ')[0]) * 1024;
      return 0;
    }
  }
}
