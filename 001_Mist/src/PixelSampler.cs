/*
 * Runs a list of PixelSample entries as one group. A single Probability roll decides whether the
 * whole group runs. The position-only and pixel-based Run overloads fill in the grid and
 * positions, then call the full overload. Serialize writes the list items, and Probability is
 * marked for AutoSerialize.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Text;

namespace Mist
{
    /// <summary>
    /// PixelSampler runs a list of PixelSamples.
    /// </summary>
    [AutoSerialize]
    public class PixelSampler : List<PixelSample>, ISerialized
    {
        #region Indexing/Cloning/Serialization

        [Property]
        [AutoSerialize]
        public float Probability = 1;

        public void Serialize(SerialStream serializer)
        {
            
            // Only the list items are written here.
            CollectionSerializer<PixelSample>.Serialize(serializer, this);
            
        }
        #endregion
        #region Methods

        /// <summary>
        /// Position-only runs pass no pixels.
        /// </summary>
        public void Run(PixelGrid grid, IntVec2 position, Vector2 velocity = default, List<Pixel> pixelsOut = null)
        {
            // With no pixels, self and other share the same position.
            Run(grid, null, position, null, position, velocity, pixelsOut);
        }
        public void Run(Pixel selfPixel, Pixel otherPixel = null, Vector2 velocity = default, List<Pixel> pixelsOut = null)
        {
            bool hasSelfPixel = ObjectLife.IsAlive(selfPixel);
            bool hasOtherPixel = ObjectLife.IsAlive(otherPixel);
            // A dead or null pixel is treated as absent. With neither pixel present, nothing runs
            // and no random number is drawn.
            if (!hasSelfPixel && !hasOtherPixel) return;

            PixelGrid grid = null;
            if (hasSelfPixel && hasOtherPixel)
            {
                var selfPosition = selfPixel.Location.WorldPosition;
                var otherPosition = otherPixel.Location.WorldPosition;
                grid = selfPixel.ParentGrid;
                Run(grid, selfPixel, selfPosition, otherPixel, otherPosition, velocity, pixelsOut);
            }
            else if (hasSelfPixel)
            {
                var position = selfPixel.Location.WorldPosition;
                grid = selfPixel.ParentGrid;
                // With a single live pixel, its position serves as both the self and other
                // position, and its grid is used.
                Run(grid, selfPixel, position, otherPixel, position, velocity, pixelsOut);
            }
            else
            {
                var position = otherPixel.Location.WorldPosition;
                grid = otherPixel.ParentGrid;
                Run(grid, selfPixel, position, otherPixel, position, velocity, pixelsOut);
            }
        }

        public void Run(PixelGrid grid, Pixel selfPixel, IntVec2 selfPosition,
            Pixel otherPixel, IntVec2 otherPosition, Vector2 velocity, List<Pixel> pixelsOut = null)
        {
            // One roll for the whole list. With Probability 0.5, either every sample runs or none
            // does.
            if (!grid.Rand.Chance(this.Probability)) return;
            foreach (PixelSample sample in this)
            {
                sample.Run(grid, selfPixel, selfPosition, otherPixel, otherPosition, velocity, pixelsOut);
            }
        }

        public string ComputeDescription()
        {
            var sb = new StringBuilder();
            foreach (var sample in this)
            {
                sample.ComputeDescription(sb);
            }
            // Only carriage returns and newlines at either end are removed. Line breaks between
            // samples are kept.
            return sb.ToString().Trim('\r', '\n');
        }
        #endregion
    }
}
