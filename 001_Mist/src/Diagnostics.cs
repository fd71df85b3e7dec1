/*
 * An engine component that writes frame rate, timing and memory figures into the debug text of a
 * sibling Graphics component on every engine update. F7 and F8 toggle the two groups, and both
 * flags are serialized. The Graphics handle is filled through RefreshSibling as components come
 * and go, and the update handler reads it directly.
 */
using Microsoft.Xna.Framework.Input;
using System;

namespace Mist
{
    [Dependency(typeof(Graphics))]
    public class Diagnostics : EngineComponent
    {
        private ComponentHandle<Graphics> Graphics;

        [Property]
        public bool ShowFps;

        [Property]
        public bool ShowExtra;

        public override void Initialize()
        {
            base.Initialize();
            // Both subscriptions are made on Engine after the base initialization.
            ConnectTo<EngineUpdateEvent>(Engine, Mist.Engine.Events.Update, OnEngineUpdate);
            ConnectTo<RawKeyboardEvent>(Engine, InputKeyboard.Events.RawKeyTriggered, OnKeyTriggered);
        }

        public void OnKeyTriggered(RawKeyboardEvent e)
        {
            if (e.Key == Keys.F7)
            {
                ShowFps = !ShowFps;
            }

            if (e.Key == Keys.F8)
            {
                ShowExtra = !ShowExtra;
            }
        }

        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);
            // Only Sibling and You notices are acted on, so Graphics must be in the same
            // composition.
            Graphics.RefreshSibling(info);
        }

        void OnEngineUpdate(EngineUpdateEvent e)
        {
            // Requires a Graphics sibling, because Handle stays null until one has been found.
            DebugText debugText = Graphics.Handle.DebugText;

            if (ShowFps)
            {
                debugText.AddVariable("FPS", Engine.FramesPerSecond);
            }

            if (ShowExtra)
            {
                long totalMemory = BytesToMegabytes(PerformanceInfo.TotalMemory);
                long usedMemory = BytesToMegabytes(PerformanceInfo.UsedMemory);

                // Averages are in seconds and are scaled to whole milliseconds by truncation: an
                // average of 0.0167 shows as 16 MS.
                debugText.AddVariable("Draw", ((int)(Engine.Owner.DrawHistory.ComputeAverage() * 1000) + " MS"));
                debugText.AddVariable("Update", ((int)(Engine.Owner.UpdateHistory.ComputeAverage() * 1000) + " MS"));
                debugText.AddVariable("FrameTime", ((int)(Engine.FrameTime * 1000) + " MS"));
                debugText.AddVariable("Used Memory", usedMemory + " MB");
                debugText.AddVariable("Total Memory", totalMemory + " MB");
                debugText.AddVariable("Cores", Environment.ProcessorCount);

                // The <= bound lists every generation from 0 through GC.MaxGeneration.
                for (int i = 0; i <= GC.MaxGeneration; ++i)
                {
                    debugText.AddVariable("GC" + i, GC.CollectionCount(i));
                }

                debugText.AddVariable("GC Memory", BytesToMegabytes(GC.GetTotalMemory(false)) + " MB");
            }
        }

        static long BytesToMegabytes(long bytes)
        {
            // Integer division truncates, so 1,572,864 bytes gives 1 MB.
            return bytes / 1024 / 1024;
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("ShowFps", ref ShowFps);
            serializer.Member("ShowExtra", ref ShowExtra);
        }
    }
}
