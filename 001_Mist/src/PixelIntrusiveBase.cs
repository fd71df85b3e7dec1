/*
 * Base for pixel components that sit in a per-chunk list and remember their own index in it, so
 * removal is a swap-erase instead of a search. Subclasses choose the list through
 * GetCurrentIntrusiveList. Initialize adds the component and Destroy removes it. UpdateList, or a
 * chunk transfer, moves the component when that choice changes.
 */
using System;
using System.Collections.Generic;

namespace Mist
{
    public abstract class PixelIntrusiveBase<T> : PixelComponent, IChunkTransfer where T : PixelIntrusiveBase<T>
    {
        int IntrusiveIndex;
        List<T> IntrusiveList;

        protected abstract List<T> GetCurrentIntrusiveList();

        public override void Initialize()
        {
            base.Initialize();
            IntrusiveList = GetCurrentIntrusiveList();
            AddToCurrentList();
        }

        protected virtual void Validate()
        {
            if (GetCurrentIntrusiveList() != IntrusiveList)
                throw new Exception("We're in the wrong intrusive list");

            if (IntrusiveList[IntrusiveIndex] != this)
                throw new Exception(GetType().Name + " was not in proper place in its intrusive list");
        }

        public override void Destroy()
        {
            base.Destroy();
            RemoveFromCurrentList();
        }

        protected void AddToCurrentList()
        {
            IntrusiveIndex = IntrusiveList.Count;
            IntrusiveList.Add(this as T);
        }

        protected void RemoveFromCurrentList()
        {
            // The element returned by SwapErase takes over the vacated slot, so its stored
            // IntrusiveIndex is rewritten. For example, removing A at 0 from [A, B, C] leaves C at
            // index 0.
            ContainerEx.SwapErase(IntrusiveList, IntrusiveIndex).IntrusiveIndex = IntrusiveIndex;
        }

        protected void ChangeListTo(List<T> list)
        {
            if (IntrusiveList == list)
                return;

            RemoveFromCurrentList();
            IntrusiveList = list;
            AddToCurrentList();
        }

        public void UpdateList()
        {
            var list = GetCurrentIntrusiveList();
            ChangeListTo(list);
        }

        public void UpdateChunkTransfer()
        {
            UpdateList();
        }
    }
}
