/*
 * Stress-tests the pixel grid from a space component. Every update it loads each pixel resource
 * and writes one of each at a random position, overwriting what is there. Now and then it also
 * restarts the level or unloads every chunk.
 */
namespace Mist
{
    class StressTest : SpaceComponent
    {
        FastRandom Rand = new FastRandom();
        PixelGrid Grid;
        BorderCreator Creator;

        public override void Initialize()
        {
            base.Initialize();

            this.ConnectTo<SpaceUpdateEvent>(this.Space, Space.Events.Update, OnSpaceUpdate);

            Grid = this.Space.Get<PixelGrid>();
            Creator = this.Space.Get<BorderCreator>();
        }

        private int GetRandomX()
        {
            // Inclusive range over the BorderCreator's half extents, so edge cells can be chosen.
            return Rand.RangeMaxIncluded(-Creator.HalfExtentBounds.X, Creator.HalfExtentBounds.X);
        }

        private int GetRandomY()
        {
            return Rand.RangeMaxIncluded(-Creator.HalfExtentBounds.Y, Creator.HalfExtentBounds.Y);
        }

        private IntVec2 GetRandomPos()
        {
            return new IntVec2(GetRandomX(), GetRandomY());
        }

        /// <summary>
        /// Makes up to ten tries for an empty cell; if all ten are occupied, it returns an
        /// unchecked random position.
        /// </summary>
        private IntVec2 GetRandomMostlyEmptyPos()
        {
            for (int i = 0; i < 10; ++i)
            {
                var pos = GetRandomPos();
                if (Grid.GetPixelAtPosition(pos) == null)
                    return pos;
            }
            return GetRandomPos();
        }

        private void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            var assets = this.Engine.Get<Assets>();
            // Resources are enumerated and loaded again on every update; handles that fail to load
            // are skipped.
            foreach (var resource in assets.EnumerateResourcesOfType(typeof(CloneableResource<Pixel>)))
            {
                var handle = resource.Load<CloneableResource<Pixel>>();
                if (handle != null)
                {
                    var pos = GetRandomPos();
                    Grid.AttemptCreatePixelAtPosition(handle, pos, PixelCreateMode.AlwaysOverwrite);
                }
            }

            // A restart needs both Chance(0.01f) and Chance(0.1f) to pass; when only the first
            // passes, every chunk is unloaded instead.
            if (Rand.Chance(0.01f))
            {
                if (Rand.Chance(0.1f))
                {
                    this.Activity.Get<MainGame>().RestartLevel();
                }
                else
                {
                    Grid.UnloadAllChunks();
                }
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
        }
    }
}
