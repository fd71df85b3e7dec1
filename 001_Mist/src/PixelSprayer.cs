/*
 * Sprays pixels of a given type from a world position as discs of new pixels, at a rate
 * accumulated across frames. Spray adds dt times the type's SprayRate times rate to a carry-over
 * accumulator, and each whole unit emits one disc through CreateSprayPixel. That method fills only
 * empty cells and gives each new pixel the sprayer's team, a launch direction and an optional
 * lifetime.
 */
using Microsoft.Xna.Framework;
using System;

namespace Mist
{
    [Dependency(typeof(Transform2D))]
    public class PixelSprayer : DoodadComponent
    {
        float SprayAccumulator;

        public void Spray(float dt, Vector2 worldPosition, Vector2 directionOrZero, IHandle<CloneableResource<Pixel>> pixelType, float rate,
            float magnitude, float radiusOrZero, float lifetimeOrZero)
        {
            Vector2 normalizedDirection = directionOrZero.NormalizedOrZero();
            PixelMeta meta = pixelType.Value.Meta.Get<PixelMeta>();
            PixelGrid grid = Space.Get<PixelGrid>();
            IntVec2 pos = grid.RealToPixelWorldPosition(worldPosition);
            // The fraction carries over between calls: SprayRate 30, rate 1 and dt 0.05 add 1.5,
            // giving one disc now and 0.5 toward the next.
            SprayAccumulator += dt * meta.SprayRate * rate;
            float radius = meta.SprayRadius;
            if (radiusOrZero > 0) radius = radiusOrZero;
            while (SprayAccumulator >= 1.0f)
            {
                //Number to drop
                SprayAccumulator--;

                //Generate spray
                int intRadius = (int)Math.Ceiling(radius);
                // Scans the bounding square and keeps offsets within the radius: radius 1.5 covers
                // the 3 by 3 block, since (1, 1) is about 1.41 away but (2, 0) is 2.
                for (int y = -intRadius; y <= intRadius; ++y)
                {
                    for (int x = -intRadius; x <= intRadius; ++x)
                    {
                        float distance = (float)Math.Sqrt(x * x + y * y);
                        if (distance <= radius)
                        {
                            CreateSprayPixel(grid, pos + new IntVec2(x, y), normalizedDirection, pixelType, magnitude, lifetimeOrZero);
                        }
                    }
                }
            }
        }

        void CreateSprayPixel(PixelGrid grid, IntVec2 pos, Vector2 normalizedDirection, IHandle<CloneableResource<Pixel>> element, float magnitude,
            float lifetimeOrZero)
        {
            Pixel p = grid.AttemptCreatePixelAtPosition(element, pos, PixelCreateMode.DoNotOverwrite);
            if (p != null)
            {
                p.Team = Health.GetTeam(Doodad);
                IPixelDirection direction = p.Get<IPixelDirection>();
                if (direction != null)
                {
                    // A zero direction gives a zero launch vector.
                    direction.InitializeWithDirection(normalizedDirection * magnitude * p.PixelMeta.SprayMagnitude);
                }
                if (lifetimeOrZero > 0)
                {
                    PixelTimer timer = p.GetOrAddComponent<PixelTimer>();
                    timer.ActualLength = lifetimeOrZero;
                    timer.DestroyOnFinish = true;
                    timer.CurrentTime = 0;
                }
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
        }

    }
}
