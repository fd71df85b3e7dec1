using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Mist
{
  /// <summary>
  /// Writes a dump of this process into a file through Windows' dbghelp (MiniDumpWriteDump). Where
  /// dbghelp does not exist (Mono on Linux) Write throws, and CrashHandler's catch carries on: the
  /// crash report goes out without a dump.
  /// </summary>
  public static class MiniDump
  {
    public enum Option { Normal = 0 }
    public enum ExceptionInfo { Present }

    /// <summary>
    /// MINIDUMP_EXCEPTION_INFORMATION: the thread and exception pointers of the exception being handled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    struct ExceptionInformation
    {
      public uint ThreadId;
      public IntPtr ExceptionPointers;
      public bool ClientPointers;
    }

    [DllImport("dbghelp.dll", SetLastError = true)]
    static extern bool MiniDumpWriteDump(IntPtr process, uint processId, SafeHandle file, Option dumpType, ref ExceptionInformation exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

    [DllImport("kernel32.dll")]
    static extern uint GetCurrentThreadId();

    public static bool Write(SafeHandle file, Option options, ExceptionInfo exceptionInfo)
    {
      var process = Process.GetCurrentProcess();
      var information = new ExceptionInformation { ThreadId = GetCurrentThreadId(), ExceptionPointers = Marshal.GetExceptionPointers() };
      return MiniDumpWriteDump(process.Handle, (uint)process.Id, file, options, ref information, IntPtr.Zero, IntPtr.Zero);
    }
  }
}
