/*
 * This fills pixel-grid chunks procedurally through two callbacks hooked onto the PixelGrid in
 * Initialize. The threaded callback picks a pixel type for every cell from Perlin noise, a depth
 * gradient and sine bands, then adds occasional per-chunk solid layers and a fixed cloud band. The
 * main-thread callback may spawn one item pickup per chunk outside the editor. Both callbacks seed
 * FastRandom from the chunk index with the same formula and draw Chance(0.1f) first, so the chunks
 * that roll a solid layer are the same ones that roll a pickup.
 */
using System.Collections.Generic;

namespace Mist
{
	[AutoSerialize]
	[Dependency(typeof(PixelGrid))]
	public class BasicWorldGenerator : SpaceComponent
	{
		[AutoSerialize][Property] public List<IHandle<CloneableResource<Pixel>>> GeneratedLayerSolids = new List<IHandle<CloneableResource<Pixel>>>();
		[AutoSerialize][Property] public List<IHandle<CloneableResource<Pixel>>> GeneratedPickups = new List<IHandle<CloneableResource<Pixel>>>();

		static BasicWorldGenerator()
		{
			// The static constructor registers the list-of-element-handles type with Factory as a
			// collection named ElementList, once for the type.
			Factory.AddCollectionType<List<IHandle<CloneableResource<Pixel>>>, IHandle<CloneableResource<Pixel>>>("ElementList");
		}

		public override void Initialize()
		{
			base.Initialize();
			var grid = Owner.Get<PixelGrid>();
			grid.ThreadedGenerateChunk += ThreadedGenerateChunk;
			grid.MainThreadGenerateChunk += MainThreadGenerateChunk;
		}

		void MainThreadGenerateChunk(PixelChunk chunk)
		{
			// In editor mode no pickups are spawned.
			if(Activity.RunMode == ActivityMode.Editor)
			{
				return;
			}

			var random = new FastRandom(chunk.Index.X * 23485 + chunk.Index.Y * 1938245);

			if(random.Chance(0.1f) && GeneratedPickups.Count > 0)
			{
				var element = GeneratedPickups[random.RangeMaxExcluded(0, GeneratedPickups.Count)];
				
				var itemPickup = chunk.Space.Create(PixelAssets.ItemElement);
				// The pickup is placed at the chunk center plus a random Vec2 offset whose
				// argument is 128 times the grid scale.
				itemPickup.Get<Transform2D>().WorldPosition = chunk.WorldCenter + random.Vec2(128f * chunk.Grid.Scale);
				itemPickup.Get<ItemPickup>().IsInfinite = false;
				itemPickup.Get<PixelPickup>().PixelType = element;
			}
		}

		public void ThreadedGenerateChunk(PixelContext context)
		{
			var chunk = context.Chunk;
			// A cell (xIdx, yIdx) maps to world pixel offset + (xIdx, yIdx), where offset is the
			// chunk index times PixelChunk.Size.
			var offset = chunk.Index * PixelChunk.Size;

			var random = new FastRandom(chunk.Index.X * 23485 + chunk.Index.Y * 1938245);

			int solidLayerIdx = -1;
			if(random.Chance(0.1f) && GeneratedLayerSolids.Count > 0)
			{
				solidLayerIdx = random.RangeMaxExcluded(0, GeneratedLayerSolids.Count);
			}

			// Generate the tiles for this chunk
			for (int yIdx = 0; yIdx < PixelChunk.Size; ++yIdx)
			{
				for (int xIdx = 0; xIdx < PixelChunk.Size; ++xIdx)
				{
					var pos = offset + new IntVec2(xIdx, yIdx);

					// Perlin noise
					var noise1 = Noise.PerlinNoise2D(pos.X * 0.01, pos.Y * 0.01, 10, 0.5);
					var noise2 = Noise.PerlinNoise2D((pos.X + 20353) * 0.02, (pos.Y - 7134) * 0.02, 10, 0.5);
					// value acts as a depth measure. It falls by 0.02 per unit of pos.Y, so with
					// noise1 at 0.3, Y of -50 gives 1.3 and the cell becomes shale. The checks
					// below run in order and later ones override earlier ones: 0 or more gives
					// dirt, [0,0.05) may give grass, 1 or more gives shale, and 20 or more gives
					// solid stone.
					var value = noise1 - pos.Y * 0.02;

					// Cells in 8-pixel column band 6 of every 50, with Y below 200, start as wood.
					// Any later check may replace that.
					int position = MathEx.GridDivide(pos.X, 8);
					IHandle<CloneableResource<Pixel>> pixelType = null;

					if (MathEx.PositiveMod(position, 50) == 6 && pos.Y < 200)
						pixelType = PixelAssets.Wood;

					if (value >= 0) pixelType = PixelAssets.Dirt;

					if (value >= 0 && value < 0.05 && (System.Math.Sin(pos.X * 0.01 + 3420.93) + value * 0.5) > 0) pixelType = PixelAssets.Grass;

					if (value >= 1) pixelType = PixelAssets.Shale;

					// Where both noise conditions hold, shallow empty cells in [-0.5,0) become
					// sand and cells in [0,1.5) become sandstone.
					if(System.Math.Sin(pos.X * 0.01) * noise1 + noise2 > 0.4
						&& System.Math.Abs(pos.X * 0.0005) + noise1 > 1)
					{
						if (value >= -0.5 && value < 0) pixelType = PixelAssets.Sand;
						if (value >= 0 && value < 1.5) pixelType = PixelAssets.SandStone;
					}

					if (value >= 20) pixelType = PixelAssets.SolidStone;

					// Carve out cave entrances
					if (value > 0.3 && System.Math.Sin(value * 6.0 - 0.5) > -0.75)
					{
						pixelType = null;
					}

					// Make solid layers
					if(solidLayerIdx != -1 && pixelType != null && value >= 4)
					{
						// The noise here uses chunk-local coordinates. borderMult ramps from 0 at
						// the chunk edge to 1 at 20 cells in, so edge cells never pass, and at 5
						// cells in (borderMult 0.25) noiseValue would have to exceed 2.
						double noiseValue = Noise.PerlinNoise2D0To1(xIdx * 0.1, yIdx * 0.1, 10, 0.5);
						int borderSize = 20;
						int xDistanceToBorder = System.Math.Min(System.Math.Min(xIdx, PixelChunk.Size - xIdx - 1), borderSize);
						int yDistanceToBorder = System.Math.Min(System.Math.Min(yIdx, PixelChunk.Size - yIdx - 1), borderSize);
						double borderMult = System.Math.Min(xDistanceToBorder, yDistanceToBorder) / (double)borderSize;
						if (noiseValue * borderMult > 0.5)
						{
							pixelType = GeneratedLayerSolids[solidLayerIdx];
						}
					}

					// Make cloud layer
					if(pos.Y > 640 && pos.Y < 680)
					{
						// heightMult is 0.5 at Y 650, 0 at Y 660 and 0.5 at Y 670. The middle of
						// the band is therefore always cloud, and near its edges only low noise
						// gives cloud.
						double heightMult = 0.0;
						if(pos.Y <= 660)
						{
							heightMult = 1 - ((pos.Y - 640) / 20.0);
						}
						else
						{
							heightMult = ((pos.Y - 660) / 20.0);
						}
						if(((noise1 * 0.5 + 0.5))*heightMult < 0.2)
						{
							pixelType = PixelAssets.SolidCloud;
						}
					}

					if (pixelType != null)
					{
						context.ThreadedCreatePixel(pixelType, pos);
					}
				}

				// Sleep after every row generation to allow other threads to work
				System.Threading.Thread.Sleep(1);
			}
		}
	}
}
