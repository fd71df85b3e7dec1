/*
 * Breaks pixels apart when they are hit hard enough. The registered handler rejects impulses below
 * MinimumImpact and clamps the rest to MaximumImpact. It then maps the impulse onto a 0–1 shatter
 * fraction and emits the sound immediately. It returns a deferred action that clears a disc of
 * same-archetype pixels and walks randomly, accumulating ShatterAmount on same-archetype pixels
 * until they break. PixelEffectShatter reads ShatterAmount to tint damaged pixels.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Mist
{
    public class PixelShatter : PixelComponent
    {
        [Property]
        public float MinimumImpact;
        [Property]
        public float MaximumImpact;
        [Property]
        public float DestroyRadius;
        [Property]
        public float MaxAffectedPixels;
        [Property]
        public float ShatterScale;
        [Property]
        public IHandle<PixelSoundEventResource> Sound;

        /// <summary>
        /// Accumulated damage; a pixel reaching 1.0 is destroyed.
        /// </summary>
        public float ShatterAmount;

        PixelInteractionHandler<PixelInteractionDetails> InteractionHandler;

        public override string GetInfo(HashSet<Type> handledTypes)
        {
            return "Shatters when impacted"; 
        }

        public override void Initialize()
        {
            base.Initialize();
            InteractionHandler = Pixel.Registry.AddInteractionHandler(GetInteractionThreaded);
        }

        public override void Destroy()
        {
            base.Destroy();
            Pixel.Registry.RemoveInteractionHandler(InteractionHandler);
        }

        public override float GetPerformanceCost()
        {
            return 3f;
        }

        PixelActionFn GetInteractionThreaded(PixelInteractionDetails details)
        {
            if (details.ImpactImpulse < MinimumImpact)
            {
                return null;
            }

            float impulse = details.ImpactImpulse;
            if (impulse > MaximumImpact)
            {
                impulse = MaximumImpact;
            }

            Pixel me = Pixel;
            PixelGrid grid = me.ParentGrid;
            // With the defaults 30 and 200, an impulse of 115 gives 0.5, so 51 pixels are affected
            // and each gains 0.125, meaning eight such hits break one. At 200 or more, the
            // fraction is 1, giving 101 pixels at 0.25 each.
            float shatter = (impulse - MinimumImpact) /
                (MaximumImpact - MinimumImpact);

            int pixelsAffected = (int)(shatter * MaxAffectedPixels) + 1;
            var otherPixel = details.OtherPixel;

            // The sound fires when the interaction is evaluated, before the returned action runs.
            me.SoundEventOccurred(Sound);

            return () =>
            {
                // The action may run after this component or the other pixel has gone, in which
                // case it does nothing.
                if (!ObjectLife.IsAlive(this) || !ObjectLife.IsAlive(otherPixel))
                {
                    return;
                }

                Pixel pixel = Pixel;
                var archetype = pixel.Archetype;
                IntVec2 position = pixel.Location.WorldPosition;
  
                // The default 4.5 becomes 5, so offsets span -5 to 4 and are then filtered by
                // distance. The centre cell is included, so a same-archetype pixel found there is
                // destroyed as well.
                int radius = (int)Math.Ceiling(DestroyRadius);
                for (int y = -radius; y < radius; ++y)
                {
                    for (int x = -radius; x < radius; ++x)
                    {
                        if (Math.Sqrt(x * x + y * y) > DestroyRadius)
                        {
                            continue;
                        }

                        Pixel around = grid.GetPixelAtPosition(position + new IntVec2(x, y));

                        if (around != null && around.Archetype == archetype)
                        {
                            around.Destroy();
                        }
                    }
                }

                // The walk starts from the original position even if the disc cleared it, and the
                // random steps can land on empty cells.
                for (int i = 0; i < pixelsAffected; ++i)
                {
                    // Can be set to 'null'
                    Pixel target = grid.GetPixelAtPosition(position);

                    if (target != null && target.Archetype == archetype)
                    {
                        var otherShatter = target.Get<PixelShatter>();
                        if (otherShatter != null)
                        {
                            otherShatter.ShatterAmount += shatter * ShatterScale;
                            if (otherShatter.ShatterAmount >= 1.0)
                            {
                                target.Destroy();
                            }
                        }
                    }
                    
                    position += pixel.Rand.IntVec2(1, 1.5f);
                }
            };
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member(nameof(MinimumImpact), ref MinimumImpact, 30);
            serializer.Member(nameof(MaximumImpact), ref MaximumImpact, 200);
            serializer.Member(nameof(MaxAffectedPixels), ref MaxAffectedPixels, 100);
            serializer.Member(nameof(ShatterScale), ref ShatterScale, 0.25f);
            serializer.Member(nameof(DestroyRadius), ref DestroyRadius, 4.5f);
            serializer.Member(nameof(Sound), ref Sound);
        }
    }
}
