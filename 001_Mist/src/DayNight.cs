/*
 * Runs a looping day/night lighting cycle for the space. On each space update it advances
 * CurrentTimeSeconds by the scaled frame time and wraps it into one day. It then samples the
 * ambient-light and god-ray gradients at the resulting 0-to-1 fraction and writes them into the
 * sibling GraphicsContainer.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(GraphicsContainer))]
    public class DayNight : SpaceComponent
    {
        ComponentHandle<GraphicsContainer> Graphics;

        [Property]
        public float DayLengthSeconds;
        [Property]
        public float CurrentTimeSeconds;

        [Property]
        public IHandle<GradientResource> AmbientLightGradient;
        [Property]
        public IHandle<GradientResource> GodRayLightGradient;

        public override void Initialize()
        {
            base.Initialize();
            ConnectToSelf(Space.Events.Update, OnSpaceUpdate);
        }
        void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            GraphicsContainer gc = Graphics.Handle;
            CurrentTimeSeconds += e.ScaledFrameTime;
            // Wrapping keeps the time in [0, DayLengthSeconds), which requires DayLengthSeconds to
            // be above zero. Example: a day of 60, a time of 59.5 and a frame of 1.0 give 60.5 %
            // 60 = 0.5, so progress is about 0.008, near the start of both gradients.
            CurrentTimeSeconds %= DayLengthSeconds;
            float dayProgress = CurrentTimeSeconds / DayLengthSeconds;
            gc.AmbientLight = AmbientLightGradient.Value.Sampler.SampleColor(dayProgress);
            gc.GodRaysTint = GodRayLightGradient.Value.Sampler.SampleColor(dayProgress);
            var sun = Space.FindDoodadByNames("Sun");
        }
        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);
            Graphics.RefreshSibling(info);
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member(nameof(DayLengthSeconds), ref DayLengthSeconds, 60);
            serializer.Member(nameof(CurrentTimeSeconds), ref CurrentTimeSeconds, 0);
            serializer.Member(nameof(AmbientLightGradient), ref AmbientLightGradient, GraphicsAssets.DefaultGradient);
            serializer.Member(nameof(GodRayLightGradient), ref GodRayLightGradient, GraphicsAssets.DefaultGradient);
        }
    }
}
