using System;
using System.Collections.Generic;
using System.Linq;

namespace Mist
{
  // Similar to connection events in C#.Net, but not the same!
  public class EventHandler
  {
    Dictionary<int, LinkedList<EventConnection>> EventIdToCallbacks = null;
    LinkedList<EventConnection> OutgoingConnections = null;

    // Call this to tell all connections to begin processing this given event
    // No need for locking or anything as this is assumed to be done on the owner \ main thread
    public void SendEvent<T>(Object sender, Event<T> eventType, T e) where T : BaseEvent<T>
    {
      // Checked against the exact runtime type, so a subclass of T is rejected.
      if (eventType.ArgumentType != e.GetType())
        throw new Exception(String.Format("The event was declared with the argument type '{0}', but the user attempted to send '{1}'", eventType.ArgumentType, e.GetType()));

      // cache the old values that might be overwritten if we recursively call SendEvent with a different e data type
      var oldSender = e.Sender;
      var oldEventType = e.EventType;
      var oldConnection = e.Connection;

      // Setup the event parameters
      e.Sender = sender;
      e.EventType = eventType;
      bool anyCallbacks = false;
      // Trigger all callbacks
      LinkedList<EventConnection> callbacks;
      if (EventIdToCallbacks != null && EventIdToCallbacks.TryGetValue(eventType.Guid, out callbacks))
      {
        // ToArray the list before calling it so the user can disconnect or add new connections to this very same event while processing it (without causing errors or anything)
        foreach (var currentConnection in callbacks.ToArray())
        {
          // This allows adding or removing connections mid-processing of the events!
          e.Connection = currentConnection;
          // Listeners whose lifespan has ended are skipped but stay connected.
          if (ObjectLife.IsAlive(currentConnection.EventListener))
          {
            if (BadState.ShouldCrash)
            {
              BaseEvent<T>.Invoke(e, currentConnection.Callback);
            }
            else
            {
              try
              {
                BaseEvent<T>.Invoke(e, currentConnection.Callback);
              }
              catch (Exception ex)
              {
                BadState.TriggerBadState(ex, currentConnection.EventListener.ToString(), currentConnection.Callback.Method.Name);
                currentConnection.BadBehavior += 1;
                // After BadBehaivorStrikeout failures (10 by default) the connection removes
                // itself.
                if (currentConnection.BadBehavior >= EventConnection.BadBehaivorStrikeout)
                {
                  currentConnection.Disconnect();
                }
              }
            }
            anyCallbacks = true;
          }
        }
      }
      // Reset the previous values
      e.Sender = oldSender;
      e.EventType = oldEventType;
      e.Connection = oldConnection;
    }

    // Connect this class instance's events to the passed in event handler.
    // Sender becomes the second Handler, and ToCallback becomes the function on Sender's handler to call when an event is invoked.
    public EventConnection ConnectTo<T>(EventHandler toHandler, Event<T> eventType, BaseEvent<T>.Fn callback, ILifespan target = null) where T : BaseEvent<T>
    {
      var parameters = callback.Method.GetParameters();
      if (parameters.Length != 1)
        throw new Exception(String.Format("The passed in delegate should only take one parameter, the event type '{0}'!", eventType.ArgumentType));

      if (parameters[0].ParameterType != eventType.ArgumentType)
        throw new Exception(String.Format("The passed in event callback needs to take the type '{0}'!", eventType.ArgumentType));

      // Start constructing all of the connection's data! Make the connections symmetric
      if (toHandler.EventIdToCallbacks == null)
        toHandler.EventIdToCallbacks = new Dictionary<int, LinkedList<EventConnection>>();

      LinkedList<EventConnection> callbacks;
      if (toHandler.EventIdToCallbacks.TryGetValue(eventType.Guid, out callbacks) == false)
      {
        callbacks = new LinkedList<EventConnection>();
        toHandler.EventIdToCallbacks.Add(eventType.Guid, callbacks);
      }

      if (target == null)
      {
        var self = callback.Target;
        target = (self as ILifespan);
        var selfType = self.GetType();
        // Lambdas and static methods need an explicit target, since their Target is not an
        // ILifespan.
        if (target == null)
          throw new Exception("Cannot connect an event handler to a delegate whose self/target '" + self + " (" + selfType.Name + ")' does not implement ILifespan, or the lifespan object must be passed in (especially for anonymous functions)");
      }


      var connection = new EventConnection() { Callback = callback, EventListener = target };
      // Make sure the connection has a link to itself in the list!
      connection.ToLink = new LinkedListNode<EventConnection>(connection);
      connection.FromLink = new LinkedListNode<EventConnection>(connection);

      // Construct symmetric links so the connections can easily be removed quickly
      callbacks.AddLast(connection.ToLink);

      // Also store the connection in the outgoing list (this is so when we get destoryed we can clean up all of the event connections)
      if (OutgoingConnections == null)
        OutgoingConnections = new LinkedList<EventConnection>();
      OutgoingConnections.AddLast(connection.FromLink);

      return connection;
    }

    // Disconnects all connections connected to and from this event handler.
    public void DisconnectAll()
    {
      if (OutgoingConnections != null)
      {
        while (OutgoingConnections.Count != 0)
          OutgoingConnections.Last.Value.Disconnect();
        OutgoingConnections.Clear();
        OutgoingConnections = null;
      }
      if (EventIdToCallbacks != null)
      {
        foreach (var callbackList in EventIdToCallbacks.Values)
        {
          while (callbackList.Count != 0)
            callbackList.Last.Value.Disconnect();
        }
        EventIdToCallbacks.Clear();
        EventIdToCallbacks = null;
      }
    }
  }
}
