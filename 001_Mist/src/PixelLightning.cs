/*
 * Grows lightning bolts pixel by pixel. The meta supplies the samplers, jitter, branch chance and
 * branch cap. InitializeWithDirection places new pixels one step ahead, and each new pixel
 * inherits team, a decremented MaxChildren and the bolt's GrowthId before recursing into the same
 * method. So MaxChildren bounds the depth, and MaxBranches bounds the attempts per pixel. When
 * nothing spawns at the target, the bolt either re-ignites an older bolt of the same archetype or
 * reacts with the other pixel.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Mist
{
    [Dependency(typeof(PixelMeta))]
    public class PixelLightningMeta : MetaDataComponent
    {
        [Property]
        public PixelSampler BranchSampler;
        [Property]
        public PixelSampler ImpactSampler;
        [Property]
        public float Randomness;
        [Property]
        public float ChanceToBranch;
        [Property]
        public int MaxBranches;

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member(nameof(Randomness), ref Randomness, 1);
            serializer.Member(nameof(ChanceToBranch), ref ChanceToBranch, 0.05f);
            serializer.Member(nameof(MaxBranches), ref MaxBranches, 5);
            serializer.Member(nameof(BranchSampler), ref BranchSampler, new PixelSampler());
            serializer.Member(nameof(ImpactSampler), ref ImpactSampler, new PixelSampler());
        }
    }

    [Interface(typeof(IPixelDirection))]
    public class PixelLightning : PixelComponent, IPixelDirection
    {
        [Property]
        public Vector2 Direction;
        [Property]
        public int MaxChildren;

        public Vector2 DirectionWithMagnitude => Direction;

        /// <summary>
        /// -1 marks a root pixel; the root adopts its own pixel Id, and every descendant copies it.
        /// </summary>
        int GrowthId = -1;

        public override string GetInfo(HashSet<Type> handledTypes)
        {
            return "Shoots out in a direction";
        }

        public override float GetPerformanceCost()
        {
            return 4f;
        }

        public void InitializeWithDirection(Vector2 vector)
        {
            var meta = PixelMeta.GetSameIndex<PixelLightningMeta>(this);

            // Near-zero vectors keep the current Direction, which defaults to (0, -1).
            if (vector.LengthSquared() > 1e-06f)
            {
                Direction = MathEx.NormalizedOrZero(vector);
            }

            Pixel pixel = Pixel;

            if (GrowthId == -1)
            {
                GrowthId = pixel.Id;
            }

            // Each generation receives one less child, so the default of 100 caps a chain at about
            // 100 steps.
            if (MaxChildren <= 0)
            {
                return;
            }

            // Doubling weights the heading against the jitter. For example, (0, -2) plus an offset
            // of (0.7, 0.3) rounds to (1, -2) and clamps to (1, -1), a diagonal step into a
            // neighbouring cell.
            Vector2 directionMagnitude = Direction * 2;

            for (int i = 0; i < meta.MaxBranches; ++i)
            {
                IntVec2 direction = MathEx.ToIntVec2Rounded(directionMagnitude + pixel.Rand.Vec2(meta.Randomness));
                direction.X = MathEx.Clamp(direction.X, -1, 1);
                direction.Y = MathEx.Clamp(direction.Y, -1, 1);
                IntVec2 targetPosition = pixel.Location.WorldPosition + direction;

                // The sampler fills this list with the pixels it creates at the target.
                List<Pixel> newPixels = new List<Pixel>();
                meta.BranchSampler.Run(
                    pixel.ParentGrid,
                    targetPosition,
                    Vector2.Zero,
                    newPixels);

                foreach (var newPixel in newPixels)
                {
                    newPixel.Team = pixel.Team;
                    PixelLightning lightning = newPixel.Get<PixelLightning>();
                    lightning.MaxChildren = MaxChildren - 1;
                    lightning.GrowthId = GrowthId;
                    lightning.InitializeWithDirection(Direction);
                }

                if (newPixels.Count == 0)
                {
                    Pixel otherPixel = Grid.GetPixelAtPosition(targetPosition);

                    if (otherPixel != null)
                    {
                        if (otherPixel.Archetype == Pixel.Archetype)
                        {
                            if (pixel.Rand.Chance(meta.ChanceToBranch) == true)
                            {
                                PixelLightning lightning = otherPixel.Get<PixelLightning>();
                                // Re-ignites only pixels tagged with a smaller GrowthId, then
                                // retags them. A bolt therefore never re-triggers its own pixels,
                                // and any pixel is re-triggered at most once per newer bolt.
                                if (lightning != null && lightning.GrowthId < GrowthId)
                                {
                                    lightning.GrowthId = GrowthId;
                                    lightning.InitializeWithDirection(Direction);
                                }
                            }
                        }
                        else
                        {
                            // Registered interactions between the pair take precedence;
                            // ImpactSampler runs only when there are none.
                            var interactions = Grid.GetInteractions(Grid.Rand, pixel, otherPixel, null);

                            if(interactions.Count > 0)
                            {
                                foreach(var interaction in interactions)
                                {
                                    interaction.Invoke();
                                }
                            }
                            else
                            {
                                meta.ImpactSampler.Run(pixel, otherPixel, Vector2.Zero, null);
                            }
                        }
                    }
                }

                // Beyond the first attempt, each further one happens only with ChanceToBranch
                // (0.05 by default), so most calls make a single step.
                if (!pixel.Rand.Chance(meta.ChanceToBranch))
                {
                    break;
                }
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member(nameof(MaxChildren), ref MaxChildren, 100);
            serializer.Member(nameof(Direction), ref Direction, new Vector2(0, -1));
        }
    }
}
