/*
 * Pulses a sprite's area size, and optionally its color, along a sine wave around values captured
 * at initialization. Each space update derives a scale factor from the space's scaled time alive
 * and applies it to the stored originals.
 */
using Microsoft.Xna.Framework;
using System;

namespace Mist
{
    [Dependency(typeof(Sprite))]
    [Dependency(typeof(GraphicsArea))]
    public class ItemAnimator : DoodadComponent
    {
        [Property]
        public float Period;

        [Property]
        public float Change;

        [Property]
        public bool AnimateColor;

        /// <summary>
        /// Baselines captured once; every frame scales these, so the pulse never drifts or
        /// compounds.
        /// </summary>
        private Vector2 OriginalDimensions;
        private Color OriginalColor;
        private GraphicsArea Area;
        private Sprite Sprite;

        public override void Initialize()
        {
            base.Initialize();

            this.ConnectTo<SpaceUpdateEvent>(this.Space, Space.Events.Update, OnSpaceUpdate);

            this.Area = this.Owner.Get<GraphicsArea>();
            this.Sprite = Owner.Get<Sprite>();

            this.OriginalDimensions = this.Area.Dimensions;
            this.OriginalColor = this.Sprite.Color;
        }
        
        public void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            // Phase in the cycle from 0 up to 1 for non-negative time and a positive Period.
            // Example: Period 1 and time 3.25 give 0.25.
            float percentAlong = (e.ScaledTimeAlive % this.Period) / this.Period;
            // Example: phase 0.25 gives sin 1, so the factor is 1 - 0.05 = 0.95. Phase 0.75 gives
            // 1.05.
            float change = 1.0f - (this.Change * (float)Math.Sin(percentAlong * MathHelper.TwoPi));

            this.Area.Dimensions = OriginalDimensions * change;

            if (this.AnimateColor)
            {
                // All four channels, alpha included, are multiplied by the same factor.
                var color = this.OriginalColor.ToVector4();
                this.Sprite.Color = new Color(color * change);
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("Period", ref Period, 1f);
            serializer.Member("Change", ref Change, 0.05f);
            serializer.Member("AnimateColor", ref AnimateColor, true);
        }
    }
}
