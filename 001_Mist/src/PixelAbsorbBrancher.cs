/*
 * Grows branch pixels from a pixel whenever its PixelAbsorber finishes an absorb. Initialize
 * registers GetInteractionThreaded with the absorber's registry, and Destroy removes it. The
 * handler rolls CreateProbability and picks an empty neighbouring cell nudged by BiasDirection. It
 * rejects that cell when too many TypeToCreate pixels are already nearby, and it may also pick
 * leaf cells. The handler only reads the grid. Pixel creation happens later, in the delegate it
 * returns.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Mist
{
    /// <summary>
    /// PixelAbsorbBrancher creates branches in the X portion of the grid every time it absorbs a pixel of type Y.
    /// </summary>
    [Dependency(typeof(PixelAbsorber))]
    public class PixelAbsorbBrancher : PixelComponent
    {
        #region Indexing/Cloning/Serialization
        /// <summary>
        /// The archetype placed as a branch. The crowding check counts pixels of this archetype.
        /// </summary>
        [Property]
        public IHandle<CloneableResource<Pixel>> TypeToCreate;
        [Property]
        public IHandle<CloneableResource<Pixel>> Leaf1;
        [Property]
        public float Leaf1Probability;
        [Property]
        public IHandle<CloneableResource<Pixel>> Leaf2;
        [Property]
        public float Leaf2Probability;
        [Property]
        public float CreateProbability;
        /// <summary>
        /// The crowding count at which a candidate cell is rejected. With the defaults (2, radius
        /// 1), two branch pixels among the 8 cells around the candidate are enough to block growth.
        /// </summary>
        [Property]
        public int MaxSurroundingPixels;
        [Property]
        public int SurroundingRadius;
        /// <summary>
        /// Added to the random offset before rounding. The default (0, 0.25) tilts growth toward
        /// positive Y.
        /// </summary>
        [Property]
        public Vector2 BiasDirection;

        public override string GetInfo(HashSet<Type> handledTypes)
        {
            PixelAbsorber absorber = Owner.Get<PixelAbsorber>();
            string info = $"Grows branches when it absorbs {absorber.TypeToAbsorb.Value.Identifier.FriendlyNameWithSpaces}";
            return info;
        }

        // Triggers only on a successful absorb

        PixelInteractionHandler<AbsorbInteractionDetails> InteractionHandler;

        public override void Initialize()
        {
            base.Initialize();
            // The handler is kept so Destroy can remove the same instance from the registry.
            InteractionHandler = Owner.Get<PixelAbsorber>().Registry.AddInteractionHandler(GetInteractionThreaded);
        }

        public override void Destroy()
        {
            base.Destroy();
            Owner.Get<PixelAbsorber>().Registry.RemoveInteractionHandler(InteractionHandler);
        }

        public override float GetPerformanceCost()
        {
            return 3f;
        }

        IntVec2? AttemptLeaf(IHandle<CloneableResource<Pixel>> leafType, float probability,
            IntVec2 pos, FastRandom rand, PixelGrid grid)
        {
            // A null or NonePixel leaf disables this leaf without drawing a random number. Both
            // leaves default to NonePixel.
            if (leafType == null || leafType == PixelAssets.NonePixel) return null;
            
            if(!rand.Chance(probability)) return null;

            // Rounding a value drawn between -1 and 1 gives an offset of -1, 0 or 1. The leaf is
            // placed around the absorbing pixel, not around the new branch cell. An offset of (0,
            // 0) lands on the pixel's own cell.
            int xOffset = (int)Math.Round(rand.Range(-1, 1));
            int yOffset = (int)Math.Round(rand.Range(-1, 1));

            IntVec2 leafPos = pos + new IntVec2(xOffset, yOffset);

            if (grid.GetPixelAtPosition(leafPos) == null)
            {
                return leafPos;
            }
            return null;
        }

        PixelActionFn GetInteractionThreaded(AbsorbInteractionDetails details)
        {
            // Runs only when the absorb has just reached 100% and was distributed to this frame.
            // Partial absorbs never grow branches.
            if (details.NewAbsorbPercent != 1 || !details.WasDistributedToThisFrame) 
                return null;


            var rand = details.Rand;

            
            //Check create chance
            if (!rand.Chance(CreateProbability)) return null;
            
            var grid = details.Grid;
            IntVec2 pos = Pixel.Location.WorldPosition;
           
            // Example with bias Y 0.25: a draw of 0.3 gives 0.55, which rounds to 1. A draw of
            // -0.6 gives -0.35, which rounds to 0. So the bias makes upward steps more likely than
            // downward ones.
            int BranchXAdder = (int)Math.Round(rand.Range(-1, 1) + BiasDirection.X);
            int BranchYAdder = (int)Math.Round(rand.Range(-1, 1) + BiasDirection.Y);
            IntVec2 testPos = pos + new IntVec2(BranchXAdder, BranchYAdder);
            // The branch is only grown into an empty cell.
            if (details.Grid.GetPixelAtPosition(testPos) != null)
            {
                return null;
            }
            //check surrounding radius
            int counter = 0;
            int radius = SurroundingRadius;
            // Scans the (2r+1)² square around the candidate, skipping its centre. It stops as soon
            // as the count reaches MaxSurroundingPixels. The absorbing pixel's own cell can fall
            // inside this window.
            for (int x = -radius; x <= radius; x++)
            {
                for (int y = -radius; y <= radius; y++)
                {
                    if (x == 0 && y == 0) continue;
                    IntVec2 newTarget = testPos + new IntVec2(x, y);
                    Pixel foundPixel = grid.GetPixelAtPosition(newTarget);
                    if (foundPixel != null && foundPixel.Archetype == TypeToCreate)
                    {
                        counter += 1;
                        if (counter >= MaxSurroundingPixels)
                        {
                            return null;
                        }
                    }

                }
            }

            // Leaf cells are checked for emptiness now but filled later. DoNotOverwrite protects
            // any cell that becomes occupied in between.
            IntVec2? leaf1 = AttemptLeaf(Leaf1, Leaf1Probability, pos, rand, grid);
            IntVec2? leaf2 = AttemptLeaf(Leaf2, Leaf2Probability, pos, rand, grid);
            
            // The returned action does all grid writes. It captures testPos and the leaf positions
            // chosen above. Any of the three creations may find its cell taken and do nothing.
            return () =>
            {

                grid.AttemptCreatePixelAtPosition(TypeToCreate, testPos, PixelCreateMode.DoNotOverwrite);
                if (leaf1.HasValue)
                {
                    grid.AttemptCreatePixelAtPosition(Leaf1, leaf1.Value, PixelCreateMode.DoNotOverwrite);
                }
                if (leaf2.HasValue)
                {
                    grid.AttemptCreatePixelAtPosition(Leaf2, leaf2.Value, PixelCreateMode.DoNotOverwrite);
                }
            };
        }

        #endregion

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            // Member defaults: growth is certain on each completed absorb, at most 2 neighbours
            // within radius 1 are allowed, and leaves are off.
            serializer.Member("TypeToCreate", ref TypeToCreate, null);
            serializer.Member("CreateProbability", ref CreateProbability, 1f);
            serializer.Member("MaxSurroundingPixels", ref MaxSurroundingPixels, 2);
            serializer.Member("SurroundingRadius", ref SurroundingRadius,1);
            serializer.Member("BiasDirection", ref BiasDirection, new Vector2(0,0.25f));
            serializer.Member("Leaf1", ref Leaf1, PixelAssets.NonePixel);
            serializer.Member("Leaf1Probability", ref Leaf1Probability, 0.1f);
            serializer.Member("Leaf2", ref Leaf2, PixelAssets.NonePixel);
            serializer.Member("Leaf2Probability", ref Leaf2Probability, 0.1f);

        }
    }
}
