/*
 * Spawns a pixel of a configured type near this pixel when the sibling PixelAbsorber reports a
 * finished absorption. Initialize registers GetInteractionThreaded with the absorber's interaction
 * registry, and Destroy removes it again. The handler decides right away whether to grow. It
 * returns either null or an action that does the actual creation later. Growth needs three things:
 * a passed probability roll, no pixel of the same archetype at an optional offset or in a seeded
 * random cloud around that offset, and an empty target cell.
 */
using System;
using System.Collections.Generic;

namespace Mist
{
    [Dependency(typeof(PixelAbsorber))]
    public class PixelAbsorbGrower : PixelComponent
    {
        [Property]
        public IHandle<CloneableResource<Pixel>> TypeToCreate;

        [Property]
        public float CreateProbability;

        /// <summary>
        /// Inclusive range of offsets from this pixel for the growth target. The default
        /// (-1,-1)-(1,1) gives a 3x3 square whose centre is this pixel's own cell.
        /// </summary>
        [Property]
        IntAabb2 GrowthArea;

        /// <summary>
        /// When non-zero, growth is blocked if a pixel of the same archetype sits at this offset.
        /// Zero turns off both this check and the randomized one.
        /// </summary>
        [Property]
        IntVec2 DontGrowIfSamePixelExistsAtOffset;

        /// <summary>
        /// Half-extent of the random box around DontGrowIfSamePixelExistsAtOffset that is also
        /// probed. For example, offset (0,4) with (2,1) probes x from -2 to 2 and y from 3 to 5,
        /// relative to this pixel.
        /// </summary>
        [Property]
        IntVec2 DontGrowIfSamePixelExistsAtOffsetRandomized;

        private PixelInteractionHandler<AbsorbInteractionDetails> InteractionHandler;

        public override string GetInfo(HashSet<Type> handledTypes)
        {
            PixelAbsorber absorber = Owner.Get<PixelAbsorber>();
            return ("Grows when it absorbs " + absorber.TypeToAbsorb.Value.Identifier.FriendlyNameWithSpaces);
        }

        public override void Initialize()
        {
            base.Initialize();
            var absorber = Owner.Get<PixelAbsorber>();
            InteractionHandler = absorber.Registry.AddInteractionHandler(new GetInteractionThreadedFn<AbsorbInteractionDetails>(GetInteractionThreaded));
        }

        public override void Destroy()
        {
            base.Destroy();
            var absorber = Owner.Get<PixelAbsorber>();
            absorber.Registry.RemoveInteractionHandler(InteractionHandler);
        }

        public override float GetPerformanceCost()
        {
            return 3.0f;
        }

        PixelActionFn GetInteractionThreaded(AbsorbInteractionDetails details)
        {
            // Only react when absorption reaches exactly 100% and was distributed to this pixel
            // this frame; any other absorb update gives no action.
            if (details.NewAbsorbPercent != 1.0f || !details.WasDistributedToThisFrame)
                return null;
            if (!details.Rand.Chance(CreateProbability))
                return null;

            int x,y;
            if(DontGrowIfSamePixelExistsAtOffset != IntVec2.Zero)
            {
                var targetOffset = Pixel.Location.WorldPosition + DontGrowIfSamePixelExistsAtOffset;
                var targetOffsetPixel = details.Grid.GetPixelAtPosition(targetOffset);
                if (targetOffsetPixel != null && targetOffsetPixel.Archetype == Pixel.Archetype)
                    return null;

                // Test a few nearby points chosen by a random sequence seeded from the pixel's position,
                // so the result is deterministic per-pixel
                var reproducableRand = new FastRandom(Pixel.Location.WorldPosition.X * (13) ^ (Pixel.Location.WorldPosition.Y * 983459));
                // Fifteen probes, and any same-archetype hit stops growth. Both bounds can be
                // drawn, so a zero randomized extent makes every probe repeat the fixed offset.
                for(int i = 0; i < 15; i++)
                {
                    var dontGrowRandomMin = DontGrowIfSamePixelExistsAtOffsetRandomized;
                    var randomTest = new IntVec2(reproducableRand.RangeMaxIncluded(-dontGrowRandomMin.X, dontGrowRandomMin.X),
                        reproducableRand.RangeMaxIncluded(-dontGrowRandomMin.Y, dontGrowRandomMin.Y));

                    var targetPlusRandomOffset = Pixel.Location.WorldPosition + DontGrowIfSamePixelExistsAtOffset + randomTest;
                    var targetPlusRandomOffsetPixel = details.Grid.GetPixelAtPosition(targetPlusRandomOffset);

                    if (targetPlusRandomOffsetPixel != null && targetPlusRandomOffsetPixel.Archetype == Pixel.Archetype)
                        return null;
                }
            }

            // The target is drawn from GrowthArea with both ends included. It uses the shared
            // details.Rand rather than the position-seeded generator, so it varies between
            // attempts.
            x = details.Rand.RangeMaxIncluded(GrowthArea.Min.X, GrowthArea.Max.X);
            y = details.Rand.RangeMaxIncluded(GrowthArea.Min.Y, GrowthArea.Max.Y);

            var toGrow = Pixel.Location.WorldPosition + new IntVec2(x,y);

            // Don't grow if there's an existing pixel there
            if (details.Grid.GetPixelAtPosition(toGrow) != null)
                return null;

            // Creation is deferred into the returned action and passes
            // PixelCreateMode.DoNotOverwrite, because the cell checked above may change before the
            // action runs.
            return delegate
            {
                details.Grid.AttemptCreatePixelAtPosition(TypeToCreate, toGrow, PixelCreateMode.DoNotOverwrite);
            };
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("TypeToCreate", ref TypeToCreate, null);
            serializer.Member("CreateProbability", ref CreateProbability, 1.0f);
            serializer.Member("GrowthArea", ref GrowthArea, new IntAabb2(-1, -1, 1, 1));
            serializer.Member("DontGrowIfSamePixelExistsAtOffset", ref DontGrowIfSamePixelExistsAtOffset, IntVec2.Zero);
            serializer.Member("DontGrowIfSamePixelExistsAtOffsetRandomized", ref DontGrowIfSamePixelExistsAtOffsetRandomized, IntVec2.Zero);
        }
    }
}
