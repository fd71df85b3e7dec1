namespace Mist
{
    /// <summary>
    /// Caches the first component of RequestedType found on the parent doodad and reports when it
    /// is found or lost. Like ComponentHandle it is a struct: keep it in a field and call it there.
    /// </summary>
    public struct ParentHandle<RequestedType> where RequestedType : class
    {
        public RequestedType Handle { get; private set; }

        /// <summary>
        /// A subscriber added after the handle is already set is called at once.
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
        /// The parent is searched when the holder is added, and again whenever the parent doodad
        /// gains a component (Doodad passes those on to its children as ParentComponent).
        /// </summary>
        public void RefreshParent(RefreshInfo info, Doodad self)
        {
            if (info.Action == RefreshAction.Added)
            {
                if (info.Context == RefreshContext.ParentComponent)
                {
                    CheckAndStoreValue(info.Composition.Get<RequestedType>());
                }
                else if (info.Context == RefreshContext.You && self.Parent != null)
                {
                    CheckAndStoreValue(self.Parent.Get<RequestedType>());
                }
            }
            else if (info.Action == RefreshAction.Removed)
            {
                // As in ComponentHandle, any removal in these contexts clears the handle.
                if (info.Context == RefreshContext.ParentComponent || info.Context == RefreshContext.You)
                {
                    ClearValue();
                }
            }
        }

        private void ClearValue()
        {
            if (Handle != null)
            {
                if (OnLost != null)
                {
                    OnLost(Handle);
                }

                Handle = null;
            }
        }

        private void CheckAndStoreValue(RequestedType value)
        {
            if (value != null && Handle == null)
            {
                Handle = value;

                if (OnFoundInternal != null)
                {
                    OnFoundInternal(Handle);
                }
            }
        }

        /// <summary>
        /// Drops the value and all subscribers without raising OnLost.
        /// </summary>
        public void Destroy()
        {
            Handle = null;
            OnFoundInternal = null;
            OnLost = null;
        }
    }
}
