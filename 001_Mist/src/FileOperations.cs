using System;
using System.Threading;

namespace Mist
{
  public static class FileOperations
  {
    /// <summary>
    /// Runs action up to attempts times, sleeping delayMs between tries (files held open by
    /// another process usually free up soon). Returns null on success, otherwise the last error,
    /// which is thrown instead when throwOnFail is set.
    /// </summary>
    public static Exception Retry(System.Action action, bool throwOnFail, int attempts, int delayMs)
    {
      for (int i = 1; ; ++i)
      {
        try
        {
          action();
          return null;
        }
        catch (Exception e)
        {
          if (i >= attempts)
          {
            if (throwOnFail)
              throw;
            return e;
          }
          Thread.Sleep(delayMs);
        }
      }
    }
  }
}
