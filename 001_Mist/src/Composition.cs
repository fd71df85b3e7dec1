/*
 * Holds an ordered list of components, resolves type lookups through the shared Composer, and runs
 * their add and remove sequence. AddComponent and RemoveComponent change the list, fetch the
 * Composer for the new layout, and broadcast a refresh in three steps. The notice goes first to
 * outside listeners as Remote, then to each other component as Sibling, then to the changed
 * component as You. Unless BadState.ShouldCrash is set, exceptions from component callbacks go to
 * BadState.TriggerBadState instead of propagating. Serialize writes the components in order. On
 * read it re-adds them one by one and then calls AllComponentsInitialized.
 */
using System;
using System.Collections.Generic;

namespace Mist
{
    public abstract class Composition : ISerialized, ILifespan
    {
        public bool IsAlive { get; set; }

        public readonly List<Component> Components = new List<Component>();
        public readonly EventHandler EventManager = new EventHandler();

        public event RefreshHandlesDelegate OnRefreshHandles;

        /// <summary>
        /// Null before the first component is added and again after Destroy. While null, lookups
        /// return null or 0.
        /// </summary>
        private Composer Composer;

        public CompositionFlags Flags;

        public Composition()
        {
            IsAlive = true;
        }

        public void DebugDraw()
        {
            foreach (Component cmp in Components)
            {
                cmp.DebugDraw();
            }
        }

        /// <summary>
        /// Meant to run after a batch of components has been added; Serialize calls it at the end
        /// of a read.
        /// </summary>
        public virtual void AllComponentsInitialized()
        {
            foreach (Component cmp in Components)
            {
                if (BadState.ShouldCrash == true)
                {
                    cmp.OnAllComponentsInitialized();
                }
                else
                {
                    try
                    {
                        cmp.OnAllComponentsInitialized();
                    }
                    catch (Exception e)
                    {
                        BadState.TriggerBadState(e, cmp.ToString(), this.ToString());
                    }
                }
            }
        }

        public FindType Get<FindType>() where FindType : class
        {
            if (Composer != null)
            {
                return Composer.GetComponent(typeof(FindType), Components) as FindType;
            }
            else
            {
                return null as FindType;
            }
        }

        /// <summary>
        /// Takes searchFrom's rank among components of its own type and returns the FindType match
        /// at the same rank, or the first match when there is no such rank.
        /// </summary>
        public FindType GetSameIndex<FindType>(Component searchFrom) where FindType : class
        {
            if (Composer != null)
            {
                return Composer.GetComponent(typeof(FindType), Components, searchFrom.GetInterfaceIndex()) as FindType;
            }
            else
            {
                return null as FindType;
            }
        }

        public int GetInterfaceIndex(Component component)
        {
            if(Composer != null)
            {
                return Composer.GetInterfaceIndex(component, Components);
            }
            else
            {
                return 0;
            }
        }

        public Component Get(Type findType)
        {
            if(Composer != null)
            {
                return Composer.GetComponent(findType, Components);
            }
            else
            {
                return null;
            }
        }

        public List<FindType> GetAll<FindType>() where FindType : class
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// When no match exists, creates a default instance through SerialStream for this
        /// composition and adds it with a null context.
        /// </summary>
        public T GetOrAddComponent<T>() where T : Component
        {
            T component = Get<T>();

            if(component != null)
            {
                return component;
            }

            component = SerialStream.CreateDefaultInstance<T>(this);
            AddComponent(component, null);

            return component;
        }

        protected void AddComponent(Component component, object context)
        {
            // The owner, the list and the Composer are all updated before the refresh, so handles
            // that call Get during it can find the new component.
            component.Owner = this;
            Components.Add(component);
            Composer = ComposerManager.GetComposer(Components);

            if (BadState.ShouldCrash == false)
            {
                try
                {
                    InternalAddComponent(component, context);
                }
                catch(Exception e)
                {
                    BadState.TriggerBadState(e, component.ToString(), this.ToString());
                }
            }
            else
            {
                InternalAddComponent(component, context);
            }
        }

        void InternalAddComponent(Component component, object context)
        {
            // Handles are refreshed before Initialize, so the new component's own handles are
            // already filled when Initialize runs.
            RefreshAllHandles(component, RefreshAction.Added);

            component.Initialize();
        }

        void RemoveComponent(Component component)
        {
            int index = Components.IndexOf(component);
            RemoveComponent(index);
        }

        /// <summary>
        /// The refresh and Destroy run while the component is still in the list, and the Composer
        /// is rebuilt only after removal. An exception caught here does not stop the removal.
        /// </summary>
        public void RemoveComponent(int componentIndex)
        {
            Component component = Components[componentIndex];

            if(BadState.ShouldCrash == false)
            {
                try
                {
                    InternalRemoveComponent(component);
                }
                catch(Exception e)
                {
                    BadState.TriggerBadState(e, component.ToString(), this.ToString());
                }
            }
            else
            {
                InternalRemoveComponent(component);
            }

            component.Owner = null;

            Components.RemoveAt(componentIndex);
            Composer = ComposerManager.GetComposer(Components);
        }

        void InternalRemoveComponent(Component component)
        {
            RefreshAllHandles(component, RefreshAction.Removed);

            component.Destroy();
        }

        public virtual void Destroy()
        {
            IsAlive = false;

            EventManager.DisconnectAll();

            // Removing from the end keeps the remaining indices valid, so components are torn down
            // in reverse order of addition.
            while (Components.Count > 0)
            {
                RemoveComponent(Components.Count - 1);
            }

            Composer = null;
        }

        /// <summary>
        /// ParentDistance stays 0 and only Context changes between the three phases.
        /// </summary>
        protected virtual void RefreshAllHandles(Component component, RefreshAction action)
        {
            RefreshInfo info;
            info.Action = action;
            info.Composition = this;
            info.ParentDistance = 0;

            if (OnRefreshHandles != null)
            {
                info.Context = RefreshContext.Remote;
                OnRefreshHandles(info);
            }

            // The changed component is skipped here, so it receives only the You notice.
            info.Context = RefreshContext.Sibling;

            foreach (Component cmp in Components)
            {
                if (cmp != component)
                {
                    cmp.RefreshHandles(info);
                }
            }

            info.Context = RefreshContext.You;
            component.RefreshHandles(info);
        }

        public virtual void Serialize(SerialStream serializer)
        {
            serializer.Member("Flags", ref Flags, CompositionFlags.None);

            // Writing throws for a composition flagged NotSaved, after Flags itself has been
            // written.
            if (serializer.Mode == SerialMode.Writing)
            {
                if (Flags.HasFlag(CompositionFlags.NotSaved))
                {
                    throw new Exception("This object should not be saved!");
                }

                foreach (Component component in Components)
                {
                    serializer.WriteValue(component);
                }
            }
            else
            {
                // The outer context is peeked before this composition is pushed, and each
                // component added is handed that outer context. ContextStack must not be empty.
                // Null values read from the stream are skipped.
                object prevContext = serializer.ContextStack.Peek();
                serializer.ContextStack.Push(this);

                while (serializer.CanReadValue())
                {
                    Component component = serializer.ReadValue<Component>();

                    if (component != null)
                    {
                        AddComponent(component, prevContext);
                    }
                }

                AllComponentsInitialized();
                serializer.ContextStack.Pop();
            }
        }

        public void SendEvent<T>(object sender, Event<T> eventType, T e) where T : BaseEvent<T>
        {
            EventManager.SendEvent<T>(this, eventType, e);
        }

        public void SendThreadedEvent<T>(ThreadedDelegateExecutor executor, object sender, Event<T> eventType, T e) where T : BaseEvent<T>
        {
            // The lambda captures sender, eventType and e, and sends only when executor runs its
            // queued delegates.
            executor.QueueThreadedDelegate(() => EventManager.SendEvent<T>(sender, eventType, e));
        }

        public EventConnection ConnectTo<T>(Composition composition, Event<T> eventType, BaseEvent<T>.Fn callback, ILifespan target = null) where T : BaseEvent<T>
        {
            // Events from this composition's handler are connected to the other composition's
            // handler. target is passed through unchanged.
            return EventManager.ConnectTo<T>(composition.EventManager, eventType, callback, target);
        }

        public EventConnection ConnectTo<T>(EventHandler toHandler, Event<T> eventType, BaseEvent<T>.Fn callback, ILifespan target = null) where T : BaseEvent<T>
        {
            return EventManager.ConnectTo<T>(toHandler, eventType, callback, target);
        }

        public EventConnection ConnectToSelf<T>(Event<T> eventType, BaseEvent<T>.Fn callback, ILifespan target = null) where T : BaseEvent<T>
        {
            return EventManager.ConnectTo<T>(EventManager, eventType, callback, target);
        }

        public void DisconnectAllEvents()
        {
            EventManager.DisconnectAll();
        }
    }
}
