using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Mist
{

    //! Base class for all components which are attachable to a Doodad
    public abstract class Component : ISerialized, ILifespan
    {
        protected internal Composition Owner = null;
        public bool IsAlive { get; private set; }
        [Property]
        [LocallySaved]
        public bool Active;

        public Component()
        {
            // IsAlive is set false only by Destroy. Queued and asynchronous callbacks check it to
            // skip components that have been destroyed.
            IsAlive = true;
        }

        // Finds a component by the given interface type or component type
        public FindType Get<FindType>() where FindType : class
        {
            // Every Get and Connect helper goes through Owner, so the component must already be
            // attached.
            return Owner.Get<FindType>();
        }

        // Finds the same component index of the requested type as this one,
        // If I am a component type, then return the requested component type,
        // If I represent an interface, then find the specific component type
        // attached to the doodad which I use to represent the interface
        // This function is useful when you need many of a type of component and you
        // want to connect to a specific component. For example, Foo; can accept 3 sprites, but
        // the Foo requested a specific sprite from Bar, you would connect 3 events and do:
        // void OnEvent(FooEvent e) { Foo.GetSameIndex<Sprite>(e.Bar) }
        // Never fails, so long as at least one object of the type is attached to the Doodad
        public FindType GetSameIndex<FindType>(Component searchFrom) where FindType : class
        {
            return Owner.GetSameIndex<FindType>(searchFrom);
        }

        // Used to get the index corresponding to which component represents the requested interface
        // For example if you attached two Sprites, then the later is the one which represents the interface
        public int GetInterfaceIndex()
        {
            return Owner.GetInterfaceIndex(this);
        }

        public override string ToString()
        {
            if (Owner != null)
                return Owner.ToString() + "." + base.ToString();
            return base.ToString();
        }

        public virtual void DebugDraw()
        {
        }

        // Refreshing handles can only be done from the engine only on Load(), IndexOf(), and Create()
        // Objects are pulled from components and portions of the data are copied onto the component
        public virtual void RefreshHandles(RefreshInfo info)
        {
        }

        // Any actions to construct, typically meant when adding a component to a
        // live game object
        // Called at the end of OnLoad() or after AddComponent in a live game object
        public virtual void Initialize()
        {
        }

        // Called whenever we get a local property changed event
        // When a ClassEntry is destroyed via removal or removing a definition 
        // this is used to trigger local overrides to be removed if it is no longer possible
        // to override them
        public virtual void LocalPropertiesOverridden()
        {
        }

        // Any actions to destruct, typically meant for when removing a component from a
        // live game object or a game object is destroyed
        // Called when a live game object removes a component or the live game object is destroyed
        public virtual void Destroy()
        {
            IsAlive = false;
        }

        // Called for any game objects created from a definition after OnLoad, this could be within Child.Create or a level
        // This function is typically used to hook up events and things which do not require all the other components
        // to be created
        public virtual void OnAllComponentsInitialized()
        {
        }

        public virtual void Serialize(SerialStream serializer)
        {
            serializer.Member("Active", ref Active, true);
        }

        public delegate IEnumerator<CoroutineAction> CoroutineFn<T>(CoroutineEvent<T> e) where T : BaseEvent<T>;

        public void SendEvent<T>(object sender, Event<T> eventType, T e) where T : BaseEvent<T>
        {
            // The sender argument is ignored; this component is always the one passed on as
            // sender.
            Owner.SendEvent<T>(this, eventType, e);
        }

        public void SendSimpleEvent<SimpleType>(object sender, Event<SimpleEvent<SimpleType>> eventType, SimpleType e)
        {
            SendEvent(this, eventType, new SimpleEvent<SimpleType>(e));
        }

        public EventConnection ConnectTo<T>(Component component, Event<T> eventType, BaseEvent<T>.Fn callback, ILifespan target = null) where T : BaseEvent<T>
        {
            return Owner.ConnectTo(component.Owner, eventType, callback, target);
        }

        public EventConnection ConnectTo<T>(Composition composition, Event<T> eventType, BaseEvent<T>.Fn callback, ILifespan target = null) where T : BaseEvent<T>
        {
            return Owner.ConnectTo(composition, eventType, callback, target);
        }

        public EventConnection ConnectTo<T>(EventHandler toHandler, Event<T> eventType, BaseEvent<T>.Fn callback, ILifespan target = null) where T : BaseEvent<T>
        {
            return Owner.ConnectTo(toHandler, eventType, callback, target);
        }

        public EventConnection ConnectToSelf<T>(Event<T> eventType, BaseEvent<T>.Fn callback, ILifespan target = null) where T : BaseEvent<T>
        {
            // Listens to events sent on the owner itself, which includes those sent by sibling
            // components.
            return Owner.ConnectTo(Owner, eventType, callback, target);
        }

        /// <summary>
        /// Drives a coroutine with events. With OnFirstEvent, nothing runs until the first event
        /// arrives. With Immediately, the coroutine runs to its first yield now, and if it ends
        /// there an empty connection is returned. On each event, a pending action that cannot run
        /// yet causes that event to be skipped; otherwise the coroutine advances one step. When it
        /// ends, the connection disconnects itself.
        /// </summary>
        public EventConnection CoroutineOnEvent<T>(Composition composition, Event<T> eventType, CoroutineFn<T> callback, CoroutineStart start = CoroutineStart.OnFirstEvent) where T : BaseEvent<T>
        {
            var coroutineEvent = new CoroutineEvent<T>();
            var coroutine = callback(coroutineEvent);

            if (start == CoroutineStart.Immediately && !coroutine.MoveNext())
                return new EventConnection();

            CoroutineAction currentAction = start == CoroutineStart.Immediately ? coroutine.Current : null;

            return ConnectTo(composition, eventType, (e) =>
            {
                // The event is stored before advancing, so the coroutine can read it through
                // coroutineEvent.Event.
                coroutineEvent.Event = e;
                if (currentAction != null)
                {
                    if (!currentAction.CanRun())
                        return;
                    // An action holds back only one advance. Once it can run, it is cleared.
                    currentAction = null;
                }

                if (!coroutine.MoveNext())
                {
                    e.Connection.Disconnect();
                    return;
                }

                // A null yield means the coroutine advances on the next event without any
                // condition.
                currentAction = coroutine.Current;
            }, this);
        }
    }
}
