/*
 * Replays a sound through the owner's SoundEmitter2D every RepeatTime units of scaled time,
 * accumulating frame time between plays.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
    [Dependency(typeof(SoundEmitter2D))]
    public class RepeatingSound : DoodadComponent
    {
        [Property]
        public float RepeatTime;

        [Property]
        public IHandle<ISoundResource> Sound;

        private float Time;

        public override void Initialize()
        {
            base.Initialize();

            this.ConnectTo<SpaceUpdateEvent>(Space, Space.Events.Update, OnSpaceUpdate);
        }

        private void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            var emitter = Owner.Get<SoundEmitter2D>();

            this.Time += e.ScaledFrameTime;

            if (this.Time >= RepeatTime)
            {
                // Keeping the remainder avoids drift. Example: RepeatTime 1.0 and Time 1.03 leave
                // 0.03. A long frame spanning several periods still plays only once.
                this.Time %= RepeatTime;

                emitter.Play(Sound);
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("RepeatTime", ref RepeatTime, 1.0f);
            // The sound defaults to null when absent from the stream.
            serializer.Member("Sound", ref Sound, null);
        }
    }
}
