/*
 * Tracks one component of the requested type in a composition and notifies subscribers when it is
 * found or lost. The owning component forwards each refresh notice to RefreshRemote or
 * RefreshSibling. An added notice looks the value up and stores it. A removed notice clears it.
 * Only the first non-null value is kept until it is cleared. Destroy drops the value and every
 * subscriber.
 */
using System;

namespace Mist
{
    public struct ComponentHandle<RequestedType> where RequestedType : class
    {
        public RequestedType Handle { get; private set; }

        /// <summary>
        /// A subscriber added while a value is held is called at once, so late subscribers still
        /// see the current component.
        /// </summary>
        public event HandleDelegate<RequestedType> OnFound
        {
            add
            {
                OnFoundInternal += value;

                if (Handle != null)
                {
                    value(Handle);
                }
            }

            remove
            {
                OnFoundInternal -= value;
            }
        }

        public event HandleDelegate<RequestedType> OnLost;

        private event HandleDelegate<RequestedType> OnFoundInternal;

        /// <summary>
        /// For a Remote add, the value is read from the composition that changed. For You, it is
        /// read from target. A Removed notice in either context clears the held value without
        /// checking which component was removed.
        /// </summary>
        public void RefreshRemote(RefreshInfo info, Composition target)
        {
            if (info.Action == RefreshAction.Added)
            {
                if (info.Context == RefreshContext.Remote)
                {
                    RequestedType value = info.Composition.Get<RequestedType>();
                    CheckAndStoreValue(value);
                }
                else if(info.Context == RefreshContext.You)
                {
                    RequestedType value = target.Get<RequestedType>();
                    CheckAndStoreValue(value);
                }
            }
            else if(info.Action == RefreshAction.Removed)
            {
                if (info.Context == RefreshContext.Remote || info.Context == RefreshContext.You)
                {
                    ClearValue();
                }
            }
        }

        /// <summary>
        /// Sibling and You adds both read from info.Composition, the composition that raised the
        /// notice.
        /// </summary>
        public void RefreshSibling(RefreshInfo info)
        {
            if (info.Action == RefreshAction.Added)
            {
                if(info.Context == RefreshContext.Sibling)
                {
                    RequestedType value = info.Composition.Get<RequestedType>();
                    CheckAndStoreValue(value);
                }
                else if(info.Context == RefreshContext.You)
                {
                    RequestedType value = info.Composition.Get<RequestedType>();
                    CheckAndStoreValue(value);
                }
            }
            else if(info.Action == RefreshAction.Removed)
            {
                if (info.Context == RefreshContext.Sibling || info.Context == RefreshContext.You)
                {
                    ClearValue();
                }
            }
        }

        /// <summary>
        /// OnLost receives the old value before it is nulled. With no value held, nothing is
        /// raised.
        /// </summary>
        private void ClearValue()
        {
            if(Handle != null)
            {
                if(OnLost != null)
                {
                    OnLost(Handle);
                }

                Handle = null;
            }
        }

        private void CheckAndStoreValue(RequestedType value)
        {
            // A new value is ignored while one is held, so the first one found wins until
            // ClearValue runs.
            if(value != null && Handle == null)
            {
                Handle = value;

                if(OnFoundInternal != null)
                {
                    OnFoundInternal(Handle);
                }
            }
        }

        public void Destroy()
        {
            Handle = null;
            OnFoundInternal = null;
            OnLost = null;
        }
    }
}
