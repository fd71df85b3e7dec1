using System;

namespace Mist
{
  // Simply a wrapper class so we can specify what type of data is sent
  public class Event<T> : EventType where T : BaseEvent
  {
    /// <summary>
    /// Each instance gets its own Guid, so two Event&lt;T&gt; objects of the same T are separate
    /// channels.
    /// </summary>
    public Event(bool mustBeRecieved = false) : base(typeof(T), mustBeRecieved)
    {

    }
  }

  // Used by templates to reference the events
  public abstract class BaseEvent
  {

  }

  // Extended by other classes which can be sent through events
  public abstract class BaseEvent<T> : BaseEvent where T : BaseEvent<T>
  {
    /// <summary>
    /// The callback must be a BaseEvent&lt;T&gt;.Fn; any other delegate type throws an invalid
    /// cast.
    /// </summary>
    static public void Invoke(T self, Delegate callback)
    {
      ((Fn)callback)(self);
    }

    public delegate void Fn(T e);

    // The object that composed us
    public object Sender { get; internal set; }
    public EventConnection Connection { get; internal set; }
    public Event<T> EventType { get; set; }
  }

  public class SimpleEvent<Type> : BaseEvent<SimpleEvent<Type>>
  {
    public readonly Type Value;

    public SimpleEvent(Type value)
    {
      Value = value;
    }
  }
  public class EmptyEvent : BaseEvent<EmptyEvent>
  {
    public static readonly EmptyEvent Null = new EmptyEvent();
  }
}
