using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

namespace Mist
{
  // Similar to event handler but only ever allows events to be processed on owner thread. 
  // Essentially acts a wrapper for the base event handler, but enusring that everything is executed on the owner thread.
  // Send events from any thread, then call ExecuteAllPending to call the event handler.
  public class LocalEventHandler<T> where T : class
  {
  }

  // Similar to event handler but only ever allows events to be processed on the owner thread. This is like calling invoke in .net to properly execute a member on the correct thread.
  // Call QueueThreadedDelegate from a different thread and then call ExectuteAllPending to actually execute it all on the owner thread.
  public class ThreadedDelegateExecutor
  {
    // Turns out this is only acceptable since we're doing loops in the control loop anyways
    ConcurrentQueue<DelegateFn> ThreadedDelegates = new ConcurrentQueue<DelegateFn>();

    public delegate void DelegateFn();

    // Queue up a delegate to be processed later
    public void QueueThreadedDelegate(DelegateFn toCall)
    {
      ThreadedDelegates.Enqueue(toCall);
    }

    // Execute every queued event processing
    public void ExecuteAllPending()
    {
      if(ThreadedDelegates != null)
      {
        DelegateFn method;
        // Delegates queued while draining are also run in the same call.
        while(ThreadedDelegates.TryDequeue(out method))
          method();
      }
    }
  }
}
