/*
 * Global crash handling: TriggerBadState counts each bad-state entry, drops a reserved 4 MB buffer
 * and forces a collection, then raises OnBadState with the exception, a first-call flag and the
 * clue strings. RecoverMode and whether a debugger is attached decide ShouldRecover.
 */
using System;

namespace Mist
{
  public static class BadState
  {
    public static RecoveryMode RecoverMode = RecoveryMode.RecoverOutOfDebugger;

    public static event BadStateFn OnBadState;

    private static byte[] ReservedMemory = new byte[4 * 1024 * 1024];// 4 mb is more than enough, should even handle PNB if ya do some work
    /// <summary>
    /// Raised atomically, so firstCall is true only for the one call that moves it from 0 to 1.
    /// </summary>
    private static int InBadStateIncrementor = 0;

    public static bool InBadState { get { return InBadStateIncrementor > 0; } }
    public static bool ShouldRecover { get {
      
        if( RecoverMode == RecoveryMode.RecoverAlways )
          return true;

        if(RecoverMode == RecoveryMode.RecoverOutOfDebugger && !System.Diagnostics.Debugger.IsAttached )
          return true;

        return false;
      
    } }
    public static bool ShouldCrash { get { return !ShouldRecover; } }

    public static void TriggerBadState(Exception e, params string[] clues)
    {
      try
      {
        bool firstCall = System.Threading.Interlocked.Increment(ref InBadStateIncrementor) == 1;

        // Releasing the buffer before collecting gives the handlers spare memory to work with.
        ReservedMemory = null;
        System.GC.Collect();

        if (e == null)
          e = new Exception();

        if (OnBadState != null)
          OnBadState(e, firstCall, clues);
      }
      catch
      {
        // do not allow this to break shit
      }
    }
  }
}
