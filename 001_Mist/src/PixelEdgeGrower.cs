/*
 * When a pixel finishes absorbing and received a distribution this frame, this picks a random
 * nearby empty cell. If that cell borders a pixel of another archetype that matches a tag
 * condition, it schedules creation of a configured pixel type there. PixelAbsorbEdgeGrowerMeta
 * holds the per-type settings. PixelAbsorbEdgeGrower adds its handler to the same-index
 * PixelAbsorber's registry on Initialize and removes it on Destroy. The handler only reads the
 * grid and returns a closure (or null for no action), so the pixel is created only when the caller
 * runs that closure.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(PixelMeta))]
    public class PixelAbsorbEdgeGrowerMeta : MetaDataComponent
    {
        [Property]
        public TagExpression EdgeTagCondition;
        [Property]
        public IHandle<CloneableResource<Pixel>> TypeToCreate;
        /// <summary>
        /// Offsets relative to the pixel, inclusive at both ends. The default -1..1 covers the 3x3
        /// block around it.
        /// </summary>
        [Property]
        public IntAabb2 SearchArea;
        /// <summary>
        /// Chance tested once per qualifying absorb event. The default of 1 means every time.
        /// </summary>
        [Property]
        public float CreateProbability;

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("EdgeTagCondition", ref EdgeTagCondition, TagExpression.Anything);
            serializer.Member("TypeToCreate", ref TypeToCreate, null);
            serializer.Member("CreateProbability", ref CreateProbability, 1.0f);
            serializer.Member("SearchArea", ref SearchArea, new IntAabb2(-1, -1, 1, 1));
        }
    }
    /// <summary>
    /// Creates a new type on this pixel, along a border, when this pixel absorbs a certain type
    /// </summary>
    [Dependency(typeof(PixelAbsorbEdgeGrowerMeta))]
    [Dependency(typeof(PixelAbsorber))]
    public class PixelAbsorbEdgeGrower : PixelComponent
    {
        /// <summary>
        /// Kept so that Destroy removes exactly this registration from the absorber's registry.
        /// </summary>
        PixelInteractionHandler<AbsorbInteractionDetails> InteractionHandler;
        public override string GetInfo(HashSet<Type> handledTypes)
        {
            // Reads the absorber's TypeToAbsorb directly, so it must be set when the info text is
            // built.
            var absorber = this.GetSameIndex<PixelAbsorber>(this);
            return "Grow along edges when it absorbs " + absorber.TypeToAbsorb.Value.Identifier.FriendlyNameWithSpaces;
        }
        public override void Initialize()
        {
            base.Initialize();
            var absorber = this.GetSameIndex<PixelAbsorber>(this);
            InteractionHandler = absorber.Registry.AddInteractionHandler(GetInteractionThreaded);
        }
        public override void Destroy()
        {
            base.Destroy();
            var absorber = this.GetSameIndex<PixelAbsorber>(this);
            absorber.Registry.RemoveInteractionHandler(InteractionHandler);
        }
        public override float GetPerformanceCost()
        {
            return 3.0f;
        }

        PixelActionFn GetInteractionThreaded(AbsorbInteractionDetails details)
        {
            // Acts only on the event that brings absorption to exactly 1, and only when this pixel
            // received a distribution this frame.
            if (details.NewAbsorbPercent != 1 || details.WasDistributedToThisFrame == false)
                return null;

            var pixel = this.Pixel;
            var meta = pixel.PixelMeta.GetSameIndex<PixelAbsorbEdgeGrowerMeta>(this);
            if (details.Rand.Chance(meta.CreateProbability) == false)
                return null;

            var searchArea = meta.SearchArea;
            // One candidate cell is drawn from SearchArea with both bounds included. With the
            // default area that is one of 9 cells, including the pixel's own cell, which is
            // occupied and gets rejected just below.
            int deltaX = details.Rand.RangeMaxIncluded(searchArea.Min.X, searchArea.Max.X);
            int deltaY = details.Rand.RangeMaxIncluded(searchArea.Min.Y, searchArea.Max.Y);
            var worldPosition = this.Pixel.Location.WorldPosition;
            var center = worldPosition + new IntVec2(deltaX, deltaY);
            // An occupied candidate ends this attempt. No other cell is tried until the next
            // qualifying event.
            if (details.Grid.GetPixelAtPosition(center) != null)
                return null;

            //Brute force for border
            for (int y = searchArea.Min.Y; y <= searchArea.Max.Y; ++y)
            {
                for (int x = searchArea.Min.X; x <= searchArea.Max.X; ++x)
                {
                    // Offset 0,0 is the candidate itself, already known to be empty.
                    if (x == 0 && y == 0)
                        continue;
                    // The candidate plus -delta is exactly this pixel's own position.
                    if (x == -deltaX && y == -deltaY) //Ignore the result of the absorb (super hacky right now)
                        continue;

                    var offset = new IntVec2(x, y);
                    var position = center + offset;
                    var other = details.Grid.GetPixelAtPosition(position);

                    // Only a neighbour whose archetype differs from this pixel's and that passes
                    // EdgeTagCondition qualifies. The first such neighbour found ends the scan.
                    if (other != null && other.Archetype != Pixel.Archetype && 
                        meta.EdgeTagCondition.Evaluate(other) == true)
                    {
                        return () =>
                        {
                            // DoNotOverwrite leaves the cell as it is if it was filled after the
                            // emptiness check above.
                            details.Grid.AttemptCreatePixelAtPosition(meta.TypeToCreate, center, PixelCreateMode.DoNotOverwrite);
                        };
                    }
                }
            }

            return null;
        }
    }
}
