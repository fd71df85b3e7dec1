using System.Runtime.InteropServices;

namespace Mist
{
  /// <summary>
  /// Process dumps need Windows' dbghelp, which this platform lacks: Write writes nothing and
  /// returns false, so the crash report goes out without a dump.
  /// </summary>
  public static class MiniDump
  {
    public enum Option { Normal }
    public enum ExceptionInfo { Present }

    public static bool Write(SafeHandle file, Option options, ExceptionInfo exceptionInfo) => false;
  }
}
