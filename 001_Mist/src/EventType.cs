using System;
using System.Threading;

namespace Mist
{
  public class EventType
  {
    private static int GuidCounter = 0;

    internal Int32 Guid;
    internal Type ArgumentType;
    // Indicates that we should not just silently ignore the event, but that this event should be treated as an error if it isn't handled.
    public bool MustBeRecieved = false;

    public EventType(Type argumentType, bool mustBeRecieved)
    {
      MustBeRecieved = mustBeRecieved;
      // Interlocked keeps ids unique across threads; ids start at 1.
      Guid = Interlocked.Increment(ref GuidCounter);
      ArgumentType = argumentType;
    }
  }
}
