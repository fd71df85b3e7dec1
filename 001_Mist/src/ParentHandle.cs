namespace Mist
{
    /// <summary>
    /// A ComponentHandle whose remote composition is the parent doodad. Like ComponentHandle it is a
    /// struct: keep it in a field and call it there.
    /// </summary>
    public struct ParentHandle<RequestedType> where RequestedType : class
    {
        private ComponentHandle<RequestedType> Inner;

        public RequestedType Handle { get { return Inner.Handle; } }

        public event HandleDelegate<RequestedType> OnFound
        {
            add { Inner.OnFound += value; }
            remove { Inner.OnFound -= value; }
        }

        public event HandleDelegate<RequestedType> OnLost
        {
            add { Inner.OnLost += value; }
            remove { Inner.OnLost -= value; }
        }

        /// <summary>
        /// The parent is searched when the holder is added, and again whenever the parent doodad
        /// gains or loses a component (Doodad passes those on to its children as ParentComponent).
        /// </summary>
        public void RefreshParent(RefreshInfo info, Doodad self)
        {
            if (info.Context == RefreshContext.ParentComponent)
            {
                info.Context = RefreshContext.Remote;
                Inner.RefreshRemote(info, self.Parent);
            }
            else if (info.Context == RefreshContext.You && self.Parent != null)
            {
                Inner.RefreshRemote(info, self.Parent);
            }
        }

        public void Destroy()
        {
            Inner.Destroy();
        }
    }
}
