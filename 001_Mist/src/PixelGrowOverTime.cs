/*
 * Makes pixels spread into nearby empty cells. Each update, each chunk tests a random subset of
 * the pixels that carry this component. PixelGrowOverTimeMeta holds the per-type settings.
 * PixelGrowOverTime joins the chunk's GrowOverTimeList through its intrusive base, and the static
 * PixelUpdate samples that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(PixelMeta))]
    public class PixelGrowOverTimeMeta : MetaDataComponent
    {
        [Property]
        public IHandle<CloneableResource<Pixel>> TypeToCreate;
        [Property]
        public IntAabb2 GrowthArea;
        [Property]
        public float CreateProbability;
        /// <summary>
        /// Compared against a fixed noise value for the pixel's position, so the same cells stay
        /// inert on every test. Because Noise2D ranges from about -1 to 1, a threshold of 0 already
        /// makes cells with negative noise inert.
        /// </summary>
        [Property]
        public float InertGrowthProbability;

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("TypeToCreate", ref TypeToCreate, PixelAssets.NonePixel);
            serializer.Member("CreateProbability", ref CreateProbability, 1.0f);
            serializer.Member("InertGrowthProbability", ref InertGrowthProbability, 0.0f);
            serializer.Member("GrowthArea", ref GrowthArea, new IntAabb2(-1, -1, 1, 1));
        }
    }
    [Dependency(typeof(PixelGrowOverTimeMeta))]
    public class PixelGrowOverTime : PixelIntrusiveBase<PixelGrowOverTime>
    {
        /// <summary>
        /// Tests per update are one per this many listed pixels, plus one.
        /// </summary>
        public const int PixelsPerTest = 100;
        public const float PixelUpdateOrder = 20.0f;
        static void PixelUpdate(PixelUpdateInfo info)
        {
            var fullList = info.Chunk.GrowOverTimeList;

            // Example: 250 listed pixels gives 250 / 100 = 2, and the <= loop below runs 3 tests.
            // Fewer than 100 pixels still gets one test. Picks are made with replacement, so the
            // same pixel can be tested twice.
            int testsPerFrame = fullList.Count / PixelsPerTest;
            var grid = info.Grid;
            var rand = grid.Rand;
            if (fullList.Count == 0)
                return;

            for (int i = 0; i <= testsPerFrame; ++i)
            {
                int index = rand.RangeMaxExcluded(0, fullList.Count);
                var component = fullList[index];
                var pixel = component.Pixel;
                var meta = pixel.PixelMeta.GetSameIndex<PixelGrowOverTimeMeta>(component);
                if (rand.Chance(meta.CreateProbability) == false)
                    continue;

                var sourcePosition = pixel.Location.WorldPosition;
                if (Noise.Noise2D(sourcePosition.X, sourcePosition.Y) < meta.InertGrowthProbability)
                {
                    continue;
                }

                var area = meta.GrowthArea;

                int deltaX = rand.RangeMaxIncluded(area.Min.X, area.Max.X);
                int deltaY = rand.RangeMaxIncluded(area.Min.Y, area.Max.Y);
                var position = sourcePosition + new IntVec2(deltaX, deltaY);
                // Occupied targets, including the pixel's own cell at offset 0,0, are skipped
                // without a retry.
                if (grid.GetPixelAtPosition(position) != null)
                    continue;

                var type = meta.TypeToCreate;
                // A missing or None TypeToCreate means the pixel grows copies of its own
                // archetype.
                if (type == null || type == PixelAssets.NonePixel)
                    type = pixel.Archetype;

                grid.AttemptCreatePixelAtPosition(type, position, PixelCreateMode.DoNotOverwrite);
            }
        }

        public override string GetInfo(HashSet<Type> handledTypes)
        {
            return "Grows over time";
        }
        public override float GetPerformanceCost()
        {
            return 5.0f;
        }

        /// <summary>
        /// Points the intrusive base at the same chunk list that PixelUpdate samples.
        /// </summary>
        protected override List<PixelGrowOverTime> GetCurrentIntrusiveList()
        {
            return Chunk.GrowOverTimeList;
        }
    }
}
