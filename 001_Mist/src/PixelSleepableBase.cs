/*
 * Extends the intrusive-list base so that a component lives in the chunk's active or sleeping
 * list, following its sibling PixelSleeper. Subclasses supply both lists. The Sleeper handle's
 * OnFound and OnLost callbacks move the component and subscribe to or unsubscribe from
 * OnSleepingChanged, so later sleep changes move it too. The movement helpers try a primary cell
 * and then a fallback cell. After a successful move, they wake this pixel and the nearby sleepers
 * gathered beforehand.
 */
using System.Collections.Generic;

namespace Mist
{
    public abstract class PixelSleepableBase<T> : PixelIntrusiveBase<T> where T : PixelSleepableBase<T>
    {
        internal ComponentHandle<PixelSleeper> Sleeper;

        protected abstract void GetIntrusiveLists(out List<T> activeList, out List<T> sleepingList);

        public override void Initialize()
        {
            base.Initialize();

            Sleeper.OnFound += OnSleeperFound;
            Sleeper.OnLost += OnSleeperLost;
        }

        public override void Destroy()
        {
            base.Destroy();
            // The handle is torn down only after base.Destroy has taken the component out of its
            // list.
            Sleeper.Destroy();
        }

        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);
            Sleeper.RefreshSibling(info);
        }

        public void MarkPixelAsActive()
        {
            var sleeper = Sleeper.Handle;
            if (sleeper != null)
                sleeper.MarkPixelAsActive();
        }

        /// <summary>
        /// Gathers the sleepers in the eight neighbouring cells. The list is created only on the
        /// first hit, so null means none were found.
        /// </summary>
        public List<PixelSleeper> AboutToMoveGetNearbySleepers(PixelGrid grid, FastRandom rand, ref IntVec2 worldPosition)
        {
            List<PixelSleeper> sleepersAround = null;
            for (int yOffset = -1; yOffset <= 1; ++yOffset) {
                for (int xOffset = -1; xOffset <= 1; ++xOffset)
                {
                    if (xOffset == 0 && yOffset == 0)
                        continue;
                    var sampleWorldPosition = worldPosition + new IntVec2(xOffset, yOffset);
                    var sampledPixel = grid.GetPixelAtPosition(sampleWorldPosition);
                    if (sampledPixel != null)
                    {
                        var sampledSleeper = sampledPixel.Get<PixelSleeper>();
                        if (sampledSleeper != null)
                        {
                            // Awake sleepers with FramesInState 0 have just changed state or been
                            // woken, so they are left out.
                            if (sampledSleeper.IsSleeping || sampledSleeper.FramesInState != 0)
                            {
                                if (sleepersAround == null)
                                    sleepersAround = new List<PixelSleeper>(8);
                                sleepersAround.Add(sampledSleeper);
                            }
                        }
                    }
                }
            }

            return sleepersAround;
        }

        void MarkPixelAsActiveAndWakeSleepers(List<PixelSleeper> sleepers)
        {
            MarkPixelAsActive();

            if (sleepers != null)
            {
                for (int i = 0; i < sleepers.Count; ++i)
                    sleepers[i].MarkPixelAsActive();
            }
        }

        public bool AttemptMovePixelOrFallbackMove(
            IntVec2 toWorld,
            IntVec2 toWorldFallback,
            List<PixelSleeper> sleepersToWake)
        {
            var pixel = Pixel;
            var grid = Grid;

            // Either successful move wakes this pixel and every sleeper in sleepersToWake. When
            // both attempts fail, nobody is woken and the result is false.
            if (grid.AttemptMovePixelOrGetCollidingPixel(pixel, toWorld) == null)
            {
                MarkPixelAsActiveAndWakeSleepers(sleepersToWake);
                return true;
            }
            else if (toWorldFallback != toWorld && // Don't double check the same cell twice
                // Don't check our current cell movement
                toWorldFallback != pixel.Location.WorldPosition &&
                grid.AttemptMovePixelOrGetCollidingPixel(pixel, toWorldFallback) == null)
            {
                MarkPixelAsActiveAndWakeSleepers(sleepersToWake);
                return true;
            }

            return false;
        }

        void OnSleepingChanged(PixelSleeper sleeper)
        {
            UpdateAndChangeList(sleeper);
        }

        void OnSleeperFound(PixelSleeper sleeper)
        {
            UpdateAndChangeList(sleeper);

            // Subscribing after the first list change means the event only covers later state
            // changes; OnSleeperLost removes this same handler.
            sleeper.OnSleepingChanged += OnSleepingChanged;
        }

        void OnSleeperLost(PixelSleeper sleeper)
        {
            List<T> activeList;
            List<T> sleepingList;
            GetIntrusiveLists(out activeList, out sleepingList);

            // With no sleeper, nothing can put the component back to sleep, so it returns to the
            // active list.
            ChangeListTo(activeList);

            sleeper.OnSleepingChanged -= OnSleepingChanged;
        }

        void UpdateAndChangeList(PixelSleeper sleeper)
        {
            List<T> activeList;
            List<T> sleepingList;
            GetIntrusiveLists(out activeList, out sleepingList);

            var newList = GetCurrentIntrusiveList(sleeper, activeList, sleepingList);
            ChangeListTo(newList);
        }

        /// <summary>
        /// With no sleeper attached yet, the active list is used; otherwise the sleeper's
        /// IsSleeping picks the list.
        /// </summary>
        protected override List<T> GetCurrentIntrusiveList()
        {
            List<T> activeList, sleepingList;
            GetIntrusiveLists(out activeList, out sleepingList);

            var sleeper = Sleeper.Handle;
            if (sleeper != null)
                return GetCurrentIntrusiveList(sleeper, activeList, sleepingList);
            return activeList;
        }

        List<T> GetCurrentIntrusiveList(PixelSleeper sleeper, List<T> activeList, List<T> sleepingList)
        {
            if (sleeper.IsSleeping)
                return sleepingList;
            return activeList;
        }
    }
}
