/*
 * Simulates per-pixel temperature. Each frame a worker walks the chunk's temperature list. For
 * every component it samples random cells within three cells and pushes its own temperature into
 * neighbours that have one, weighted by distance. Sampling can also hop through pixels that carry
 * PixelTemperatureDistributorMeta. Update then drifts the component toward its standard
 * temperature. Once the change since the last report reaches TemperatureFidelity, Update asks each
 * registered handler for an action. PixelTemperatureReaction is one such handler: it runs a
 * sampler when a hot or cold threshold is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Mist
{
    public class PixelTemperature : PixelIntrusiveBase<PixelTemperature>
    {
        [Property]
        public float StandardTemperature;

        [Property]
        public float CurrentTemperature;
        /// <summary>
        /// Temperature at the last time handlers were notified; it is not serialized.
        /// </summary>
        public float LastTemperature;

        [Property]
        public float TemperatureFidelity;

        [Property]
        public float HeatResistance;

        [Property]
        public float ColdResistance;

        [Property]
        public float ColdDistribution;

        [Property]
        public float HotDistribution;

        [Property]
        public float AffinityToStandard;

        public const int RoomTemperature = 15;
        public const int GenerallyHotDifference = 200;
        public const int GenerallyColdDifference = 20;

        public InteractionRegistry<TemperatureInteractionDetails> Registry;

        public const float PixelUpdateOrder = 6.0f;

        public override string GetInfo(HashSet<Type> handledTypes)
        {
            // The labels are relative to RoomTemperature: a standard of 215 or more reads as hot,
            // and -5 or less as cold.
            float difference = StandardTemperature - RoomTemperature;
            if (difference >= GenerallyHotDifference)
                return "Generally hot";
            else if (difference <= -GenerallyColdDifference)
                return "Generally cold";
            return "Can get hot or cold";
        }

        public override float GetPerformanceCost()
        {
            return 10.0f;
        }

        /// <summary>
        /// Moves this component toward otherTemperature, with a lerp factor built from the other
        /// side's distribution and this side's resistance, scaled by scaleNormalized. For example,
        /// this at 20, other at 100, HotDistribution 0.1, HeatResistance 0 and scale 1 gives 20 +
        /// 0.1 × 80 = 28; a resistance of 1 blocks the change. Equal temperatures take the hot
        /// branch, but the lerp leaves the value as it is.
        /// </summary>
        public void ApplyTemperature(PixelTemperature otherTemperature, float scaleNormalized)
        {
            float distributedAmount;
            if (otherTemperature.CurrentTemperature < CurrentTemperature) // If the other temperature is colder, use the other temperature's ability to cool us down
                distributedAmount = otherTemperature.ColdDistribution * (1 - ColdResistance);
            else // If the other temperature is hotter, use the other temperature's ability to heat us up
                distributedAmount = otherTemperature.HotDistribution * (1 - HeatResistance);

            CurrentTemperature = MathHelper.Lerp(CurrentTemperature, otherTemperature.CurrentTemperature, distributedAmount * scaleNormalized);
        }

        public List<PixelActionFn> Update()
        {
            var rand = Pixel.Rand;
            // With the default AffinityToStandard of 0.01, a pixel at 155 with a standard of 55
            // moves to 154 in this update.
            CurrentTemperature = MathHelper.Lerp(CurrentTemperature, StandardTemperature, AffinityToStandard);

            var currentTemperature = CurrentTemperature;
            // Change is measured against the last notified value, so small steps add up. With
            // fidelity 5 and a last value of 55, a reading of 58 does nothing, while a later 60.2
            // notifies with Old 55 and New 60.2.
            if (Math.Abs(currentTemperature - LastTemperature) >= TemperatureFidelity)
            {
                var details = new TemperatureInteractionDetails
                {
                    OldTemperature = LastTemperature,
                    NewTemperature = currentTemperature,
                    Grid = Grid,
                    Rand = rand
                };

                // Handlers are asked in a random order drawn from rand, and every non-null action
                // is kept.
                var interactionListOrder = new IndexList(rand, Registry.Count);
                var resultingInteractions = new List<PixelActionFn>();
                while (interactionListOrder.Count > 0)
                {
                    var interactionIndex = interactionListOrder.PopRandomIndex();
                    var getInteractionCb = Registry.InteractionHandlers[interactionIndex].GetInteractionCallback;
                    var actionCb = getInteractionCb(details);
                    if (actionCb != null)
                       resultingInteractions.Add(actionCb);
                }

                LastTemperature = currentTemperature;
                return resultingInteractions;
            }
            return null;
        }

        static void PixelUpdate(PixelUpdateInfo info)
        {
            var chunk = info.Chunk;
            var grid = info.Grid;
            var temperatureList = chunk.TemperatureList;
            grid.UpdateList(
                chunk,
                temperatureList,
                info.FrameTime,
                UpdateTemperatureThread);
        }

        static void UpdateTemperatureThread(object threadContext)
        {
            var trueContext = (PixelThreadContext)threadContext;
            var chunk = trueContext.Chunk;
            var grid = trueContext.Grid;
            // Largest sampling distance, at the corner offset (3,3), about 4.243.
            var maxDistance = (float)Math.Sqrt(3 * 3 + 3 * 3);
            while (trueContext.HasPixels)
            {
                if (!trueContext.InUse)
                    throw new Exception("Somehow the context marked itself as no longer in use");

                var index = trueContext.GetNextIndex();
                var temperature = chunk.TemperatureList[index];

                var fromWorld = temperature.Pixel.Location.WorldPosition;

                // Up to five counted samples. Drawing (0,0) is redrawn without spending a try,
                // while an empty cell or a heat transfer spends one.
                var failedTries = 5;
                float distanceMultPercent = 1.0f;
                while (failedTries > 0)
                {
                    var xOffset = trueContext.Rand.RangeMaxIncluded(-3, 3);
                    var yOffset = trueContext.Rand.RangeMaxIncluded(-3, 3);

                    if (!(xOffset == 0 && yOffset == 0))
                    {
                        var sampleTemperaturePoint = fromWorld + new IntVec2(xOffset, yOffset);
                        var sampledPixel = grid.GetPixelAtPosition(sampleTemperaturePoint);
                        if (sampledPixel != null)
                        {
                            var sampledTemperature = sampledPixel.Get<PixelTemperature>();
                            if (sampledTemperature != null)
                            {
                                var distance = (float)Math.Sqrt(xOffset * xOffset + yOffset * yOffset);
                                // Maps distance 1 to weight 1 and the corner distance to 0. For
                                // example, offset (1,2) has distance about 2.236 and weight about
                                // 0.619.
                                var ratioDistance = 1.0f - (distance - 1.0f) / (maxDistance - 1.0f);
                                // The sampled neighbour is moved toward this pixel's temperature,
                                // not the other way round.
                                sampledTemperature.ApplyTemperature(temperature, ratioDistance * distanceMultPercent);
                            }
                            else
                            {
                                // A pixel without temperature but with distributor meta passes
                                // heat on. Sampling continues around that pixel's position, with
                                // the weight multiplied by its TemperaturePercent; with the
                                // default 0.7, two hops give 0.49.
                                var tempMeta = sampledPixel.PixelMeta.GetSameIndex<PixelTemperatureDistributorMeta>(temperature);
                                if (tempMeta != null)
                                {
                                    fromWorld = sampledPixel.Location.WorldPosition;
                                    distanceMultPercent *= tempMeta.TemperaturePercent;
                                }
                                else
                                    break; // Give up, just empty particle or something non-conductive
                            }
                        }
                        failedTries -= 1;
                    }
                }

                // Update runs after sampling, and its handler actions go to the checked
                // main-thread list.
                var result = temperature.Update();
                if (result != null)
                    trueContext.CheckedMainThreadActions.AddRange(result);
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("StandardTemperature", ref StandardTemperature, 55.0f);
            // CurrentTemperature is read after StandardTemperature, so its default can be the
            // standard value just loaded.
            serializer.Member("CurrentTemperature", ref CurrentTemperature, StandardTemperature);
            serializer.Member("TemperatureFidelity", ref TemperatureFidelity, 5.0f);
            serializer.Member("HeatResistance", ref HeatResistance, 0);
            serializer.Member("ColdResistance", ref ColdResistance, 0);
            serializer.Member("ColdDistribution", ref ColdDistribution, 0.1f);
            serializer.Member("HotDistribution", ref HotDistribution, 0.1f);
            serializer.Member("AffinityToStandard", ref AffinityToStandard, 0.01f);
        }

        protected override List<PixelTemperature> GetCurrentIntrusiveList()
        {
            return Chunk.TemperatureList;
        }
    }

    /// <summary>
    /// Snapshot handed to each temperature handler. OldTemperature is the last notified value, not
    /// the previous frame's value.
    /// </summary>
    public class TemperatureInteractionDetails
    {
        public float OldTemperature;
        public float NewTemperature;

        public FastRandom Rand;
        public PixelGrid Grid;
    }

    [Dependency(typeof(PixelMeta))]
    public class PixelTemperatureDistributorMeta : MetaDataComponent
    {
        /// <summary>
        /// Multiplier applied to the heat weight each time sampling passes through this pixel; the
        /// default is 0.7.
        /// </summary>
        [Property]
        public float TemperaturePercent;

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("TemperaturePercent", ref TemperaturePercent, 0.7f);
        }
    }

    [Dependency(typeof(PixelMeta))]
    public class PixelTemperatureReactionMeta : MetaDataComponent
    {
        /// <summary>
        /// Threshold compared with the reported NewTemperature; by default it is 100 in Hot mode.
        /// </summary>
        [Property]
        public float ChangeAtTemperature;

        [Property]
        public TemperatureMode Mode;

        [Property]
        public PixelSampler Sampler;

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("ChangeAtTemperature", ref ChangeAtTemperature, 100);
            serializer.Member("Mode", ref Mode, TemperatureMode.Hot);
            serializer.Member("Sampler", ref Sampler, new PixelSampler());
        }
    }

    [Dependency(typeof(PixelTemperature))]
    [Dependency(typeof(PixelTemperatureReactionMeta))]
    public class PixelTemperatureReaction : PixelComponent
    {
        PixelInteractionHandler<TemperatureInteractionDetails> InteractionHandler;

        public override string GetInfo(HashSet<Type> handledTypes)
        {
            var meta = PixelMeta.GetSameIndex<PixelTemperatureReactionMeta>(this);
            if (meta.Mode == TemperatureMode.Hot)
                return "When it gets hot:\n" + meta.Sampler.ComputeDescription();
            return "When it gets cold:\n" + meta.Sampler.ComputeDescription();
        }

        /// <summary>
        /// Hooks into the sibling PixelTemperature's registry, so this handler is asked each time
        /// that component's Update reports a change; Destroy unhooks it.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            var temp = Owner.Get<PixelTemperature>();
            InteractionHandler = temp.Registry.AddInteractionHandler(new GetInteractionThreadedFn<TemperatureInteractionDetails>(GetInteractionThreaded));
        }

        public override void Destroy()
        {
            base.Destroy();
            var temp = Owner.Get<PixelTemperature>();
            temp.Registry.RemoveInteractionHandler(InteractionHandler);
        }

        public override float GetPerformanceCost()
        {
            return 3.0f;
        }

        /// <summary>
        /// In Hot mode the sampler runs when the reported temperature is at or above the threshold,
        /// and in Cold mode when it is at or below it. This fires on every notification while past
        /// the threshold, not only on crossing it.
        /// </summary>
        PixelActionFn GetInteractionThreaded(TemperatureInteractionDetails details)
        {
            var meta = PixelMeta.GetSameIndex<PixelTemperatureReactionMeta>(this);
            // The sampler runs on this pixel, with empty extra arguments, only when the returned
            // action is executed.
            PixelActionFn mainThreadResult = delegate
            {
                meta.Sampler.Run(Pixel, null, default(Vector2), null);
            };

            if (meta.Mode == TemperatureMode.Hot)
            {
                if (details.NewTemperature >= meta.ChangeAtTemperature)
                    return mainThreadResult;
            }
            else
            {
                if (details.NewTemperature <= meta.ChangeAtTemperature)
                    return mainThreadResult;
            }

            return null;
        }
    }
}
