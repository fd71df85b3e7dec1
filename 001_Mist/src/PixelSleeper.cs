/*
 * Tracks whether a pixel is asleep by counting frames in its current state. Each frame a worker
 * raises FramesInState. An awake sleeper falls asleep after enough frames without being woken, and
 * a sleeping one wakes itself every SleepCheckFrames to check again. Each of those wakes shortens
 * the next still period. Real activity goes through MarkPixelAsActive, which resets both the count
 * and the shortening. State changes are queued as main-thread actions, and IsSleeping raises
 * OnSleepingChanged, whose handlers in PixelSleepableBase move components between lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mist
{
    public class PixelSleeper : PixelIntrusiveBase<PixelSleeper>
    {
        // How many frames we stay asleep before checking again
        [Property]
        public int SleepCheckFrames;

        // How many frames should be still to say we're asleep
        [Property]
        public int StillFramesUntilSleep;

        internal int FramesInState = 0;

        // Each periodic wake-up lets the pixel go back to sleep sooner next time
        internal int StillFrameDecrement = 0;

        public const float PixelUpdateOrder = 0.0f;

        bool IsSleepingInternal;
        /// <summary>
        /// A real change resets FramesInState and raises OnSleepingChanged; assigning the current
        /// value does nothing.
        /// </summary>
        public bool IsSleeping {
            get {
                return IsSleepingInternal;
            }
            set {
                if (value != IsSleepingInternal) {
                    FramesInState = 0;
                    IsSleepingInternal = value;

                    if (OnSleepingChanged != null)
                        OnSleepingChanged.Invoke(this);
                }
            }
        }

        static void PixelUpdate(PixelUpdateInfo info)
        {
            var chunk = info.Chunk;
            var sleeperList = chunk.SleeperList;
            var grid = info.Grid;
            grid.UpdateList(
                chunk,
                sleeperList,
                info.FrameTime,
                UpdateSleeperThread);
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override float GetPerformanceCost() {
            return 1.1f;
        }

        public void MarkPixelAsActive()
        {
            WakeUp();
            StillFrameDecrement = 0;
        }

        /// <summary>
        /// Also clears FramesInState when the pixel is already awake, so activity restarts the
        /// count toward sleep.
        /// </summary>
        internal void WakeUp()
        {
            IsSleeping = false;
            FramesInState = 0;
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            // IsSleepingInternal is written directly, so loading never raises OnSleepingChanged.
            serializer.Member("IsSleeping", ref IsSleepingInternal, false);
            serializer.Member("SleepCheckFrames", ref SleepCheckFrames, 30);
            serializer.Member("StillFramesUntilSleep", ref StillFramesUntilSleep, 18);
            serializer.Member("FramesInState", ref FramesInState, 0);
            serializer.Member("StillFrameDecrement", ref StillFrameDecrement, 0);
        }

        public delegate void SleepFn(PixelSleeper sleeper);
        public event SleepFn OnSleepingChanged;

        protected override List<PixelSleeper> GetCurrentIntrusiveList()
        {
            return Chunk.SleeperList;
        }

        static void UpdateSleeperThread(object threadContext)
        {
            var trueContext = (PixelThreadContext)threadContext;
            var chunk = trueContext.Chunk;
            while (trueContext.HasPixels)
            {
                var index = trueContext.GetNextIndex();
                var sleeper = chunk.SleeperList[index];
                var pixel = sleeper.Pixel;

                // We're always in some state
                sleeper.FramesInState += 1;
                // With a 1% chance per frame, a sleeper counts an extra frame and reaches its
                // threshold a frame early.
                if(trueContext.Rand.Chance(0.01f))
                {
                    // Randomly increment by more
                    sleeper.FramesInState += 1;
                }

                if (sleeper.IsSleeping)
                {
                    // Check if we don't need to sleep anymore
                    if (sleeper.FramesInState >= sleeper.SleepCheckFrames) {
                        // Each periodic wake adds one to StillFrameDecrement. With the default
                        // SleepCheckFrames of 30, this happens after about 30 sleeping frames.
                        trueContext.SafeMainThreadActions.Add(delegate {
                            sleeper.WakeUp();
                            sleeper.StillFrameDecrement += 1;
                        });
                    }
                }
                else
                {
                    // Check if we need to sleep
                    if (sleeper.FramesInState >= Math.Max(sleeper.StillFramesUntilSleep - sleeper.StillFrameDecrement, 1))
                    {
                        // The threshold is StillFramesUntilSleep minus StillFrameDecrement, never
                        // below 1. With the default 18, a pixel sleeps after 15 frames once it has
                        // had three periodic wakes, and after 1 frame once it has had 17 or more.
                        trueContext.SafeMainThreadActions.Add(delegate {
                            sleeper.IsSleeping = true;
                        });
                    }
                }
            }
        }
    }
}
