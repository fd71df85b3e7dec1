/*
 * Moves a text doodad at a constant velocity while fading its alpha along a quadratic curve. It
 * destroys the owner once the accumulated scaled time reaches FadeTime.
 */
using Microsoft.Xna.Framework;
using System;

namespace Mist
{
    [Dependency(typeof(TextArea))]
    public class FloatingText : DoodadComponent
    {
        [Property]
        public Vector2 Velocity;

        [Property]
        public float FadeTime;

        private float Time;
        /// <summary>
        /// Color the text had at initialization; each frame scales this stored value instead of the
        /// current one, so fading never compounds.
        /// </summary>
        Vector4 StartColor;

        public override void Initialize()
        {
            base.Initialize();

            this.ConnectTo<SpaceUpdateEvent>(Space, Space.Events.Update, OnSpaceUpdate);

            var textArea = this.Owner.Get<TextArea>();
            this.StartColor = textArea.Color.ToVector4();
        }

        /// <summary>
        /// Places the text in world space and replaces its string; it does not reset the elapsed
        /// fade time.
        /// </summary>
        public void SetPositionAndText(Vector2 position, string text)
        {
            this.Get<Transform2D>().WorldPosition = position;
            this.Get<TextArea>().Text = text;
        }

        private void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            var tx = this.Owner.Get<Transform2D>();
            var textArea = this.Owner.Get<TextArea>();

            this.Time += e.ScaledFrameTime;
            tx.WorldPosition = tx.WorldPosition + (this.Velocity * e.ScaledFrameTime);

            // Example: FadeTime 2.5 and Time 1.25 give a ratio of 0.5, squared 0.25, so alpha is
            // 75% of the start. At Time 2.5 alpha reaches zero.
            float percent = (1.0f - (float)Math.Pow(Time / FadeTime, 2));
            var color = this.StartColor;
            color.W *= percent;
            textArea.Color = new Color(color);

            // Destruction happens in the same update that passes FadeTime, after the color is set.
            if (Time >= FadeTime)
                this.Owner.Destroy();
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("Velocity", ref Velocity, new Vector2(0, 5));
            serializer.Member("FadeTime", ref FadeTime, 2.5f);
            // Elapsed time is part of the serialized state, so a stored text carries its fade
            // progress with it.
            serializer.Member("Time", ref Time, 0f);
        }
    }
}
