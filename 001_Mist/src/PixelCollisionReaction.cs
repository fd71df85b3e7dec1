/*
 * Makes a pixel run a configurable sampler when it interacts with another pixel that matches a tag
 * condition. The per-archetype settings live in the meta component, whose defaults are Anything
 * and an empty sampler. The pixel component registers an interaction handler on the registry when
 * initialized and removes it on destroy. The handler decides immediately whether to react and
 * returns the work as a deferred action, or null for no reaction.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(PixelMeta))]
    public class PixelCollisionReactionMeta : MetaDataComponent
    {
        [Property]
        public TagExpression ReactWithCondition;
        [Property]
        public PixelSampler Sampler;

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member(nameof(ReactWithCondition), ref ReactWithCondition, TagExpression.Anything);
            serializer.Member(nameof(Sampler), ref Sampler, new PixelSampler());
        }
    }

    [Dependency(typeof(PixelCollisionReactionMeta))]
    public class PixelCollisionReaction : PixelComponent
    {
        PixelInteractionHandler<PixelInteractionDetails> InteractionHandler;

        public override string GetInfo(HashSet<Type> handledTypes)
        {
            // The settings come from the meta component at the same index as this component.
            var meta = PixelMeta.GetSameIndex<PixelCollisionReactionMeta>(this);
 
            string friendlyTags = meta.ReactWithCondition.ToString(PixelMeta.GetFriendlyTagName);
            return $"Reacts with {friendlyTags}:\n{meta.Sampler.ComputeDescription()}";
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
            PixelCollisionReactionMeta meta = PixelMeta.GetSameIndex<PixelCollisionReactionMeta>(this);
            Pixel otherPixel = details.OtherPixel;

            // A null result tells the caller there is no reaction for this pair.
            if (meta.ReactWithCondition.Evaluate(otherPixel) == false)
            {
                return null;
            }

            // The lambda captures meta and otherPixel now, but it reads Pixel only when invoked,
            // so the sampler runs against whatever pixel this component holds at that time.
            return () =>
            {
                meta.Sampler.Run(Pixel, otherPixel, Vector2.Zero, null);
            };
        }
    }
}
