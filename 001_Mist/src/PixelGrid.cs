/*
 * Streams square pixel chunks in and out of memory around stream targets and steps the pixel
 * simulation on the loaded ones. Each frame update works out which chunk indices are near the
 * targets, queues loads for missing chunks and unloads for distant ones. Pool threads then read,
 * generate, save or network-sync the chunks and report back through the ChunkLoaded,
 * ChunkFailedToLoad and ChunkUnloaded events, whose handlers update InMemoryChunks and the two
 * queue sets. Each space post-update fades out sounds of unloaded chunks, updates chunks in random
 * order at a rate set by their distance, and trims tracked pixels. Pixel updates split a chunk's
 * component list across pool threads and block until all finish, and IsReadOnly is true during
 * that time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Mist
{
	//============================================================================
	[Dependency(typeof(Transform2D))]
	public class PixelGrid : SpaceComponent
	{
		/// <summary>
		/// World units per pixel: pixel coordinates are multiplied by it to get real positions, and
		/// real positions are divided by it on the way back.
		/// </summary>
		[Property] public float          Scale;
		/// <summary>
		/// Seconds a chunk must have existed, counted from its CreationDate, before a frame update
		/// may unload it for being far from every stream target.
		/// </summary>
		[Property] public float          MinimumChunkUnloadTime;
		[Property] public float          ChunkUploadInterval;
		[Property] public Vector2        PixelGravity;
		[Property] public float          ContinuousSoundVolume;
		[Property] public float          SoundEventVolume;

		/// <summary>
		/// Indices already passed to MainThreadGenerateChunk. It is serialized, so a chunk that is
		/// reloaded later, even after the grid is read back, is not generated on the main thread
		/// again.
		/// </summary>
		public HashSet<IntVec2> GeneratedChunks                                                 = new HashSet<IntVec2>();
		internal List<PixelBody>               Bodies                                           = new List<PixelBody>();
		internal List<PixelThreadContext>      Contexts                                         = new List<PixelThreadContext>();
		/// <summary>
		/// Chunks that are loaded and simulated, keyed by chunk index. Entries are added only in
		/// OnChunkLoaded and removed at the start of QueueUnloadInMemoryChunk, before the chunk is
		/// saved.
		/// </summary>
		public Dictionary<IntVec2, PixelChunk> InMemoryChunks                                   = new Dictionary<IntVec2, PixelChunk>();
		internal List<SubGridStreamer>         StreamTargets                                    = new List<SubGridStreamer>();
		/// <summary>
		/// Maps each chunk near a stream target to its update factor. A factor of 0 means the chunk
		/// updates on every pixel step, and a factor of n means once in n + 1 steps. The map is
		/// rebuilt every frame.
		/// </summary>
		internal Dictionary<IntVec2, int>      NearbyChunkIndices                               = new Dictionary<IntVec2, int>();
		/// <summary>
		/// Holds an index from QueueUnloadInMemoryChunk until the worker's ChunkUnloaded event is
		/// handled. Loads of these indices are refused meanwhile.
		/// </summary>
		public HashSet<IntVec2>                QueuedToUnloadChunkIndices                       = new HashSet<IntVec2>();
		/// <summary>
		/// Holds an index from QueueLoadInMemoryChunk until ChunkLoaded or ChunkFailedToLoad is
		/// handled, so the same chunk is not queued twice.
		/// </summary>
		public HashSet<IntVec2>                QueuedToLoadChunkIndices                         = new HashSet<IntVec2>();
		/// <summary>
		/// Callbacks waiting for a chunk index to finish loading. Each list is cleared after its
		/// callbacks run but stays in the map. A non-empty list makes OnChunkUnloaded queue the
		/// load again.
		/// </summary>
		Dictionary<IntVec2, List<Action<PixelChunk>>> ChunkLoadedCallbacks                          = new Dictionary<IntVec2, List<Action<PixelChunk>>>();

		/// <summary>
		/// Counts the pixel jobs of the current UpdateList call. It starts at zero, so it is set
		/// and IsReadOnly is false until the first batch is queued.
		/// </summary>
		internal CountdownEvent JobSync                                                         = new CountdownEvent(0);
		/// <summary>
		/// Seeded with a constant. It drives the chunk update order, the per-job seeds and the
		/// network pixel sampling.
		/// </summary>
		internal FastRandom     Rand                                                            = new FastRandom(12345);

		internal List<SoundInstance> SoundsToFadeOut                                            = new List<SoundInstance>();

		/// <summary>
		/// UpdateList makes one job per MinPixelsPerJob items, with at least one job and at most
		/// MaxJobCount.
		/// </summary>
		private const int MaxJobCount        = 100;
		private const int MinPixelsPerJob    = 12;

		/// <summary>
		/// Carries the fractional part of Space.TimeScale between post-updates. A TimeScale of 0.5
		/// gives one pixel step every second pass, and 2.0 gives two steps per pass.
		/// </summary>
		private float PixelUpdateTimeAccumulator;
		/// <summary>
		/// Number of queued chunk loads whose worker has not finished. It is changed only with
		/// Interlocked because the workers decrement it.
		/// </summary>
		private int LoadCount;

		/// <summary>
		/// Events sent by the chunk load and unload workers. Each carries the chunk index, and
		/// ChunkLoaded also carries the chunk.
		/// </summary>
		public static class Events
		{
			public static readonly Event<PixelChunkLoadedEvent> ChunkLoaded                     = new Event<PixelChunkLoadedEvent>(false);
			public static readonly Event<PixelChunkLoadedEvent> ChunkFailedToLoad               = new Event<PixelChunkLoadedEvent>(false);
			public static readonly Event<PixelChunkLoadedEvent> ChunkUnloaded                   = new Event<PixelChunkLoadedEvent>(false);
		}

		/// <summary>
		/// Raised on the load worker for each chunk that had no stored file, after the empty chunk
		/// is made. When it is set, the level counts as generated: its chunks are not saved in the
		/// editor, and SaveAllInMemoryChunks does nothing.
		/// </summary>
		public event Action<PixelContext> ThreadedGenerateChunk;
		/// <summary>
		/// Raised from OnChunkLoaded the first time an index is recorded in GeneratedChunks.
		/// </summary>
		public event Action<PixelChunk>   MainThreadGenerateChunk;

		/// <summary>
		/// True while UpdateList's pixel jobs are running, that is, while JobSync has not counted
		/// down to zero.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return !JobSync.IsSet;
			}
		}

		static PixelGrid()
		{
			Factory.AddCollectionType<HashSet<IntVec2>, IntVec2>( "ChunkIndices" );
		}

		public override void Initialize()
		{
			base.Initialize();

			// The load and unload workers report their results through the three chunk events. The
			// handlers connected here update the queue sets and InMemoryChunks.
			ConnectTo( ( Composition )Space, Space.Events.PostUpdate, OnSpacePostUpdate, null );
			ConnectTo( ( Composition )Engine, Engine.Events.FrameUpdate, OnFrameUpdate, null );
			ConnectTo( ( Composition )Space, Events.ChunkLoaded, OnChunkLoaded, null );
			ConnectTo( ( Composition )Space, Events.ChunkUnloaded, OnChunkUnloaded, null );
			ConnectTo( ( Composition )Space, Events.ChunkFailedToLoad, OnChunkFailedToLoad, null );
		}

		public class ChunkFile
		{
			public IntVec2 Index;
			public string FileName;
		}

		/// <summary>
		/// Lists the non-empty chunk files in the space's stream library whose names match
		/// GetChunkFileFilter, and yields each one with the index parsed from its last bracket
		/// pair. A name ending in "[3, -2]" plus the extension gives index (3, -2). A name whose
		/// bracket text does not split into two integers on ", " is skipped.
		/// </summary>
		public IEnumerable<ChunkFile> EnumerateChunkFiles()
		{
			var success = true;
			var assets = Engine.Get<Assets>();
			var filter = GetChunkFileFilter();
			var streamDirectory = Space.Archetype.Value.Identifier.Library;

			foreach ( var fileName in assets.EnumerateStreamedResources( streamDirectory, filter, Space ) )
			{
				var info = new FileInfo( fileName );
				if ( info.Length == 0 )
					continue;

				var begin      = fileName.LastIndexOf( '[' ) + 1;
				var end        = fileName.LastIndexOf( ']' );
				var indexTexts = fileName.Substring( begin, end - begin ).Split( new[] { ", " }, StringSplitOptions.RemoveEmptyEntries );
				var index      = new IntVec2();
				// The single & operators run both parses in every case, and the file is yielded
				// only when both succeed.
				if ( indexTexts.Length == 2 && success & Int32.TryParse( indexTexts[ 0 ], out index.X ) & Int32.TryParse( indexTexts[ 1 ], out index.Y ) )
					yield return new ChunkFile { FileName = fileName, Index = index };
			}
		}

		/// <summary>
		/// Computes a chunk's real-world bounds. The lower corner is its index times Size pixels
		/// times Scale, and one chunk width in real units is added to get the upper corner.
		/// </summary>
		private Aabb2D GetChunkAabb( PixelChunk chunk )
		{
			Aabb2D aabb;
			aabb.Min = chunk.Index * PixelChunk.Size * Scale;
			aabb.Max = aabb.Min + new Vector2( PixelChunk.Size, PixelChunk.Size ) * Scale;
			return aabb;
		}

		/// <summary>
		/// Rebuilds NearbyChunkIndices from the stream targets that run in this activity's run
		/// mode. Each target marks the square of chunks within its ChunkRadius on each axis around
		/// its own chunk. With UpdateDistantPixelsLess, a chunk's factor is its Chebyshev distance
		/// in chunks from the target's destination, and the smallest such factor wins. A target
		/// without the flag writes 0.
		/// </summary>
		public void ComputeChunkIndicesNearStreamSources()
		{
			NearbyChunkIndices.Clear();

			foreach ( var target in StreamTargets )
			{
				if ( target.RunMode != Activity.RunMode )
					continue;

				var position = RealToChunkWorldPosition( target.Transform.Handle.WorldPosition );
				var destination = position;
				// The destination defaults to the target's own chunk. A set
				// UpdateDistantPixelWorldPosition moves the point that distances are measured
				// from, while the marked square stays centred on the target.
				if ( target.UpdateDistantPixelWorldPosition != MathEx.InvalidVector2 )
				{
					destination = RealToChunkWorldPosition( target.UpdateDistantPixelWorldPosition );
				}

				for ( var j = position.Y - target.ChunkRadius.Y; j <= position.Y + target.ChunkRadius.Y; j++ )
				{
					for ( var i = position.X - target.ChunkRadius.X; i <= position.X + target.ChunkRadius.X; i++ )
					{
						var index = new IntVec2( i, j );

						var updateFactor = 0;
						if ( target.UpdateDistantPixelsLess )
						{
							// Example: destination (0, 0) and chunk (2, -3) give max(2, 3) = 3, so
							// the chunk updates once in four pixel steps.
							updateFactor = Math.Max( Math.Abs( i - destination.X ), Math.Abs( j - destination.Y ) );
							int currentFactor;
							if ( NearbyChunkIndices.TryGetValue( index, out currentFactor ) )
							{
								updateFactor = Math.Min( updateFactor, currentFactor );
							}
						}
						
						NearbyChunkIndices[ index ] = updateFactor;
					}
				}
			}
		}

		/// <summary>
		/// Runs every engine frame. Missing nearby chunks are queued to load, and loaded chunks
		/// that are no longer nearby are queued to unload once they are old enough. The second loop
		/// walks a copy because unloading removes entries from InMemoryChunks.
		/// </summary>
		private void OnFrameUpdate( EngineUpdateEvent e )
		{
			ComputeChunkIndicesNearStreamSources();

			foreach ( var index in NearbyChunkIndices.Keys )
			{
				if ( InMemoryChunks.ContainsKey( index ) )
				{
					continue;
				}

				QueueLoadInMemoryChunk( index );
			}

			foreach ( var loadedChunk in InMemoryChunks.ToArray() )
			{
				if ( NearbyChunkIndices.ContainsKey( loadedChunk.Key ) )
					continue;

				var time = DateTime.Now - loadedChunk.Value.CreationDate;
				if ( time.TotalSeconds < MinimumChunkUnloadTime )
					continue;

				QueueUnloadInMemoryChunk( loadedChunk.Value );
			}
		}

		/// <summary>
		/// Moves a finished chunk from the load queue into InMemoryChunks and runs main-thread
		/// generation the first time the index is seen. It then runs and clears any callbacks
		/// waiting on the index. Loaded is set only after all of these.
		/// </summary>
		private void OnChunkLoaded( PixelChunkLoadedEvent e )
		{
			var chunk = e.Chunk;

			QueuedToLoadChunkIndices.Remove( chunk.Index );
			InMemoryChunks.Add( chunk.Index, chunk );

			// HashSet.Add returns false for an index that is already present, so generation
			// happens once per index.
			if( MainThreadGenerateChunk != null && GeneratedChunks.Add( chunk.Index ) )
				MainThreadGenerateChunk.Invoke( chunk );

			List<Action<PixelChunk>> callbacks;
			if ( ChunkLoadedCallbacks.TryGetValue( e.ChunkIndex, out callbacks ) )
			{
				for ( int i = 0; i < callbacks.Count; ++i )
					callbacks[ i ].Invoke( e.Chunk );
				callbacks.Clear();
			}

			chunk.Loaded = true;
		}

		/// <summary>
		/// The index leaves the unload queue only here, after the worker has saved the chunk. If
		/// callbacks were registered while the unload was in flight, the chunk is loaded again now,
		/// because QueueLoadInMemoryChunk refused it before.
		/// </summary>
		private void OnChunkUnloaded( PixelChunkLoadedEvent e )
		{
			QueuedToUnloadChunkIndices.Remove( e.ChunkIndex );

			List<Action<PixelChunk>> callbacks;
			if ( ChunkLoadedCallbacks.TryGetValue( e.ChunkIndex, out callbacks ) && callbacks.Count != 0 )
				QueueLoadInMemoryChunk( e.ChunkIndex );
		}

		/// <summary>
		/// Clearing the index lets the next frame update queue the load again if the chunk is still
		/// nearby.
		/// </summary>
		private void OnChunkFailedToLoad( PixelChunkLoadedEvent e )
		{
			QueuedToLoadChunkIndices.Remove( e.ChunkIndex );
		}

		/// <summary>
		/// Runs on each space update. It fades out the sounds of unloaded chunks, steps the pixels,
		/// then trims tracked pixels down to MainGame.MaxTrackedPixels.
		/// </summary>
		private void OnSpacePostUpdate( SpaceUpdateEvent e )
		{
			// clear sounds
			for ( int i = 0; i < SoundsToFadeOut.Count; ++i )
			{
				var sound = SoundsToFadeOut[ i ];
				// Each pass lowers the volume by 0.04, so a sound at 1.0 is disposed after about
				// 25 passes. SwapErase moves another sound into slot i, so i is stepped back to
				// visit it.
				if ( sound.Volume - 0.04f <= 0.0f )
				{
					sound.Dispose();
					SoundsToFadeOut.SwapErase( i );
					--i;
				}
				else
				{
					sound.Volume -= 0.04f;
				}
			}

			UpdatePixels( e );

			var currentTrackedPixels = 0;
			foreach ( var chunk in InMemoryChunks.Values )
			{
				currentTrackedPixels += chunk.Trackers.Count;
			}

			var maxTrackedPixels = Activity.Get<MainGame>().MaxTrackedPixels;
			// Each pass compares the head of every chunk's tracker queue and removes the one with
			// the lowest pixel Id. The counter drops on each pass even when nothing is found, so
			// the loop always ends.
			while ( currentTrackedPixels > maxTrackedPixels )
			{
				--currentTrackedPixels;
				var oldestId = Int32.MaxValue;
				PixelChunk oldestChunk = null;
				Pixel oldestPixel = null;
				foreach ( var chunk in InMemoryChunks.Values )
				{
					if ( chunk.Trackers.Count == 0 )
						continue;

					var pixel = chunk.Trackers.Peek();
					var pixelId = pixel.Id;
					if ( pixelId < oldestId )
					{
						oldestId = pixelId;
						oldestPixel = pixel;
						oldestChunk = chunk;
					}
				}

				if ( oldestPixel != null )
				{
					oldestChunk.Trackers.Dequeue();
					// A tracked pixel may already be destroyed. It is still dequeued but is not
					// destroyed a second time.
					if ( ObjectLife.IsAlive( oldestPixel ) )
						oldestPixel.Destroy();
				}
			}
		}

		/// <summary>
		/// The PixelUpdate option minus 3 sets the rate. Option 3 gives one pass per space update.
		/// Option 5 gives setting 2 and three passes. Option 1 gives setting -2, so a single pass
		/// runs only on frames divisible by 3.
		/// </summary>
		private void UpdatePixels( SpaceUpdateEvent e )
		{
			var setting = Options.GetOptions( Activity ).PixelUpdate - 3;
			var nTimes = Math.Max(setting + 1, 1);
			var multipleFrames = -setting + 1;

			if ( setting < 0 && e.Frame % multipleFrames != 0 )
				return;

			for ( int count = 0; count < nTimes; count++ )
			{
				// Each pass adds TimeScale and runs one pixel step for every whole unit
				// accumulated.
				PixelUpdateTimeAccumulator += Space.TimeScale;
				while ( PixelUpdateTimeAccumulator >= 1.0f )
				{
					PixelUpdateTimeAccumulator -= 1.0f;
					// Chunks are drawn in random order without repeats, so the same chunk is not
					// always updated first.
					var chunksToUpdate = InMemoryChunks.Values.ToList();
					while ( chunksToUpdate.Count != 0 )
					{
						var index = Rand.RangeMaxExcluded( 0, chunksToUpdate.Count );
						var chunk = chunksToUpdate[ index ];
						chunksToUpdate.SwapErase( index );

						// Chunks not in NearbyChunkIndices default to factor 1, so they update
						// every other step. UpdateInterval is reduced modulo factor + 1, the chunk
						// runs when it is 0, and then it counts up. Example: factor 2 gives a
						// divisor of 3, so the chunk runs on one step in three.
						var updateFactor = NearbyChunkIndices.GetOrDefault( chunk.Index, 1 ) + 1;
						chunk.UpdateInterval %= updateFactor;
						if ( chunk.UpdateInterval == 0 )
						{
							UpdateChunk( chunk, e.ScaledFrameTime );
							chunk.UpdateSounds( e );
						}
						chunk.UpdateInterval++;
					}
				}
			}
		}

		/// <summary>
		/// Queues every loaded chunk for unload and returns a countdown with one count per chunk.
		/// The countdown reaches zero when all their save jobs have finished.
		/// </summary>
		public CountdownEvent UnloadAllChunks()
		{
			var chunkList = InMemoryChunks.Values.ToArray();
			var countdown = new CountdownEvent( chunkList.Length );
			foreach ( var chunk in chunkList )
			{
				// Each unload job signals this countdown once when it finishes. A chunk whose index
				// is still queued to unload is skipped by QueueUnloadInMemoryChunk, so it is
				// counted off here or Wait would block on it.
				if ( QueuedToUnloadChunkIndices.Contains( chunk.Index ) )
				{
					countdown.Signal();
					continue;
				}
				chunk.UnloadCountdownEvent = countdown;
				QueueUnloadInMemoryChunk( chunk );
			}

			return countdown;
		}

		/// <summary>
		/// Disposes the fading sounds, then blocks until every chunk unload queued here has
		/// finished saving.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();

			var countdown = UnloadAllChunks();

			foreach ( var sound in SoundsToFadeOut )
				sound.Dispose();

			countdown.Wait();
		}

		/// <summary>
		/// Sends PreUpdate, runs every registered pixel update for the chunk, then sends
		/// PostUpdate. With a networked client it also samples PixelsPerFrame random cells and
		/// mirrors each one. An occupied cell is sent with its direction, or zero if it has none,
		/// and an empty cell is sent as destroyed.
		/// </summary>
		private void UpdateChunk( PixelChunk chunk, float frameTime )
		{
			var chunkEvent = new ChunkEvent { Chunk = chunk };
			chunk.SendEvent( this, PixelChunk.Events.PreUpdate, chunkEvent );
			{
				var info = new PixelUpdateInfo
				{
					Chunk = chunk,
					FrameTime = frameTime,
					Grid = this
				};

				PixelRegistry.UpdateAllPixels( info );
			}

			chunk.SendEvent( this, PixelChunk.Events.PostUpdate, chunkEvent );



			var client = NetworkClient.GetConnectedClientFromNetworkedLevel( Space );
			if ( client != null )
			{
				for ( var i = 0; i < NetworkClient.PixelsPerFrame; ++i )
				{
					var indexRandom = Rand.NextInt32() % PixelChunk.PixelCount;
					var pixel = chunk.PixelArray2D[ indexRandom ];
					if ( pixel != null )
					{
						var move = pixel.Get<IPixelDirection>();
						if ( move != null)
							client.CreateRemotePixel( pixel, move.DirectionWithMagnitude );
						else
							client.CreateRemotePixel( pixel, Vector2.Zero );
					}
					else
					{
						client.DestroyRemotePixel( chunk, indexRandom );
					}
				}
			}
		}

		private void Diagnose( Color color, ListDiagnostic diag )
		{
		}

		/// <summary>
		/// Collects interaction callbacks between two pixels of different archetypes, and returns
		/// null when the archetypes are the same. The handlers of both pixels are asked in random
		/// order. Each handler gets details naming the other pixel and saying whether its own pixel
		/// is the source. The walk stops early once a returned action leaves IsFinalOut set.
		/// </summary>
		public List<PixelActionFn> GetInteractions( FastRandom rand, Pixel sourcePixel, Pixel targetPixel, float? impactImpulse )
		{
			if ( sourcePixel.Archetype == targetPixel.Archetype )
				return null;

			var details = new PixelInteractionDetails { Rand = rand, Grid = this };

			if ( impactImpulse != null )
			{
				details.Flags |= InteractionFlags.IsCollision;
				details.ImpactImpulse = ( float )impactImpulse;
			}

			var combinedCount = sourcePixel.Registry.Count + targetPixel.Registry.Count;
			var scratch = new List<uint>( combinedCount );

			// mark handler for source and target interactions by
			// whether the first bit of each uint in the scratch pad is set or not
			for ( uint i = 0; i < sourcePixel.Registry.Count; i++ )
				scratch.Add( i & 2147483647u );

			// Example: a source with 2 handlers and a target with 3 give 0, 1, 0x80000000,
			// 0x80000001 and 0x80000002. The top bit is stripped again below to index the target's
			// handlers.
			for ( uint i = 0; i < targetPixel.Registry.Count; i++ )
				scratch.Add( i | 2147483648u );

			var results = new List<PixelActionFn>();
			while ( scratch.Count > 0 )
			{
				var count = scratch.Count;
				var i = rand.RangeMaxExcluded( 0, count );
				var id = scratch[ i ];
				scratch.SwapErase( i );

				bool isSource = ( id & (1U << 31 ) ) == 0;
				PixelInteractionHandler<PixelInteractionDetails> handler;
				if ( isSource )
				{
					handler = sourcePixel.Registry.InteractionHandlers[ ( int )id ];
					details.OtherPixel = targetPixel;
					details.Flags |= InteractionFlags.IsSource;
				}
				else
				{
					id = id & 2147483647u;
					handler = targetPixel.Registry.InteractionHandlers[ ( int )id ];
					details.OtherPixel = sourcePixel;
					// The details are shared across the loop, so the IsSource bit is cleared
					// explicitly for target handlers. IsCollision, once set, stays set for every
					// handler.
					details.Flags &= unchecked ( ~InteractionFlags.IsSource );
				}

				var action = handler.GetInteractionCallback( details );
				if ( action != null )
				{
					results.Add( action );
					if ( details.IsFinalOut )
					{
						break;
					}
				}
			}

			return results;
		}

		/// <summary>
		/// Runs one UpdateList job on a pool thread. The job and the Signal are each wrapped so
		/// that an exception is reported as a bad state instead of escaping, unless
		/// BadState.ShouldCrash lets it propagate. A job that does not reach Signal leaves
		/// JobSync.Wait in UpdateList blocked.
		/// </summary>
		private void UpdateListWaitCallback( object context )
		{
			var tc = ( PixelThreadContext )context;
			if ( BadState.ShouldCrash )
			{
				tc.Job( context );
			}
			else
			{
				try
				{
					tc.Job( context );
				}
				catch ( Exception e )
				{
					BadState.TriggerBadState( e, "Pixel Thread", tc.Job.ToString()  );
				}
			}

			if ( BadState.ShouldCrash )
			{
				JobSync.Signal();
			}
			else
			{
				try
				{
					JobSync.Signal();
				}
				catch ( Exception e )
				{
					BadState.TriggerBadState( e, "Pixel Thread", tc.Job.ToString() );
				}
			}

		}

		/// <summary>
		/// Splits the list into contiguous slices for pool threads, waits for all of them, then
		/// runs their deferred actions on the calling thread. Example: 25 items give 25 / 12 = 2
		/// jobs, with a slice of 13 because the remainder rounds up. Job 0 takes items 0 to 12, and
		/// job 1 starts at 13 with its count cut to 12.
		/// </summary>
		public void UpdateList<Type>( PixelChunk chunk, List<Type> list, float frameTime, WaitCallback job )
			where Type : PixelComponent
		{
			if ( list.Count == 0 )
				return;


			var sw = new Stopwatch();

			sw.Start();
			var jobs = list.Count / MinPixelsPerJob;
			if ( jobs == 0 )
				jobs = 1;
			if ( jobs > MaxJobCount )
				jobs = MaxJobCount;

			var startingIndex = 0;
			var listPerJob = list.Count / jobs;
			if ( list.Count % jobs != 0 )
			{
				listPerJob++;
			}

			// A new countdown must be made before any job is queued, because each job signals once.
			// Resetting the old one could let the last batch's final Signal, still setting its
			// event after Wait saw the count at zero, release this Wait early.
			JobSync = new CountdownEvent( jobs );

			// Thread contexts are reused across calls and grown to the job count. Only the first
			// jobs entries are set up for this batch.
			var processors = Contexts;
			if ( jobs > processors.Capacity )
				processors.Capacity = jobs;

			while ( processors.Count < jobs )
				processors.Add( new PixelThreadContext() );

			for ( var i = 0; i < jobs; i++ )
			{
				var thread = processors[ i ];

				thread.Initialize();
				// Each job gets a distinct seed, offset by i from one shared random draw.
				thread.Rand.Seed = i + Rand.NextInt32();
				thread.FrameTime = 1.0f / 60.0f;
				thread.Grid = this;
				thread.Chunk = chunk;
				thread.Frame = Space.Frame;
				thread.Job = job;

				thread.PixelStartIndex = startingIndex;
				thread.PixelCount = listPerJob;

				startingIndex += listPerJob;
				if ( startingIndex > list.Count )
					thread.PixelCount = list.Count - thread.PixelStartIndex;

				ThreadPool.QueueUserWorkItem( UpdateListWaitCallback, thread );
			}

			JobSync.Wait();

			// Every job's safe actions run before any checked action, and each context is cleared
			// only after both passes.
			for ( var i = 0; i < jobs; i++ )
			{
				var thread = processors[ i ];
				var actions = thread.SafeMainThreadActions;
				for ( var j = 0; j < actions.Count; j++ )
				{
					actions[ j ]();
				}
			}
			for ( var i = 0; i < jobs; i++ )
			{
				var thread = processors[ i ];
				var actions = thread.CheckedMainThreadActions;
				for ( var j = 0; j < actions.Count; j++ )
				{
					actions[ j ]();
				}

				thread.Clear();
			}

			sw.Stop();

			var diagnostic = new ListDiagnostic
			{
				Jobs = jobs,
				PixelsUpdated = list.Count,
				FrameTimeTakenMs = ( int )sw.ElapsedMilliseconds,
				ElementType = typeof( Type )
			};
			Diagnose( ColorEx.RandomPastel( diagnostic.ElementType.GetHashCode() ), diagnostic );
		}

		private struct ListDiagnostic
		{
			public int PixelsUpdated;
			public int Jobs;
			public int FrameTimeTakenMs;
			public Type ElementType;
		}

		public delegate void PixelFoundFn( IntVec2 position, Pixel pixel );

		/// <summary>
		/// Draws count random offsets of random length up to radius around position and reports
		/// each one by mode. MustBeEmpty reports only empty cells, MustFindPixel reports only
		/// occupied ones, and any other mode reports both. Offsets that round to zero are skipped,
		/// so there may be fewer than count callbacks. A cell in an unloaded chunk counts as empty.
		/// </summary>
		public void QueryRandomPointsInRadius( IntVec2 position, int count, FastRandom rand, float radius, PixelQueryMode mode, PixelFoundFn callback )
		{
			for ( var i = 0; i < count; ++i )
			{
				var direction = MathEx.ToIntVec2( rand.Vec2( rand.Range( 0.0f, radius ) ) );
				if ( direction == IntVec2.Zero )
					continue;

				var target = position + direction;
				var pixel = GetPixelAtPosition( target );
				if ( pixel != null )
				{
					if ( mode != PixelQueryMode.MustBeEmpty )
						callback( target, pixel );
				}
				else if ( mode != PixelQueryMode.MustFindPixel )
				{
					callback( target, null );
				}
			}
		}

		public Vector2 PixelToRealWorldPosition( IntVec2 pixelWorldPosition )
		{
			return new Vector2( pixelWorldPosition.X * Scale, pixelWorldPosition.Y * Scale );
		}

		/// <summary>
		/// Math.Round rounds halves to even by default. With Scale 5, x = 12 gives 2.4 and then 2,
		/// x = 12.5 gives 2.5 and then 2, and x = 17.5 gives 3.5 and then 4.
		/// </summary>
		public IntVec2 RealToPixelWorldPosition( Vector2 realWorldPosition )
		{
			var worldUnitsPerPixel = Scale;
			return new IntVec2( ( int )Math.Round( realWorldPosition.X / worldUnitsPerPixel ), ( int )Math.Round( realWorldPosition.Y / worldUnitsPerPixel ) );
		}

		/// <summary>
		/// Divides to pixels and then by chunk size, truncating toward zero, and a negative
		/// coordinate is then stepped down one chunk. Example with Scale 5 and a Size of 64: x =
		/// -10 is -2 pixels, which truncates to chunk 0 and becomes -1.
		/// </summary>
		public IntVec2 RealToChunkWorldPosition( Vector2 realWorldPosition )
		{
			var chunkIndex = new IntVec2( ( int )( ( realWorldPosition.X / Scale ) / PixelChunk.Size ), ( int )( ( realWorldPosition.Y / Scale ) / PixelChunk.Size ) );
			if ( realWorldPosition.X < 0 ) --chunkIndex.X;
			if ( realWorldPosition.Y < 0 ) --chunkIndex.Y;
			return chunkIndex;
		}

		/// <summary>
		/// Returns the archetype of the removed pixel, or null when the cell is empty or its chunk
		/// is not loaded.
		/// </summary>
		public IHandle<CloneableResource<Pixel>> DestroyPixelAtPosition( IntVec2 worldPosition )
		{
			var pixel = GetPixelAtPosition( worldPosition );
			if ( pixel != null )
			{
				pixel.Destroy();
				return pixel.Archetype;
			}
			return null;
		}

		/// <summary>
		/// The old pixel is destroyed first, so the new archetype is created on an empty cell at
		/// the same position.
		/// </summary>
		public void ConvertPixelInto( Pixel pixel, IHandle<CloneableResource<Pixel>> archetype )
		{
			var worldPosition = pixel.Location.WorldPosition;
			pixel.Destroy();
			AttemptCreatePixelAtPosition( archetype, worldPosition, PixelCreateMode.AlwaysOverwrite );
		}

		/// <summary>
		/// While pixel jobs run, IsReadOnly is true and the call passes from any thread. Otherwise
		/// it requires the main thread.
		/// </summary>
		public void RequireMainThreadOrReadOnly()
		{
			if ( IsReadOnly )
				return;
			Engine.RequireMainThread();
		}

		/// <summary>
		/// Creates a pixel of the archetype at worldPosition inside a loaded chunk. It returns null
		/// when the chunk is not loaded, when the cell is occupied and shouldDestroyOld declines,
		/// or when CreateInstance returns null. In that last case, an old pixel that was already
		/// destroyed stays gone. On success it places the pixel in the chunk and fires its creation
		/// sound.
		/// </summary>
		public Pixel AttemptCreatePixelAtPositionHelper( IHandle<CloneableResource<Pixel>> archetype, IntVec2 worldPosition, Func<Pixel, bool> shouldDestroyOld )
		{
			PixelLocation location;
			var pixel = GetPixelAtPosition( worldPosition, out location );
			if ( location.Chunk == null )
				return null;

			if ( pixel != null )
			{
				if ( shouldDestroyOld( pixel ) )
					pixel.Destroy();
				else
					return null;
			}

			var instance = archetype.Value.CreateInstance( new PixelContext { Grid = this, Chunk = location.Chunk } );
			if ( instance == null )
			{
				return null;
			}

			instance.Location = location;
			SetPixelOnGridUsingPixelsLocation( instance );
			instance.SoundEventOccurred( instance.PixelMeta.CreationSound );
			return instance;
		}

		/// <summary>
		/// AlwaysOverwrite replaces an occupant, while any other mode fails on an occupied cell.
		/// </summary>
		public Pixel AttemptCreatePixelAtPosition( IHandle<CloneableResource<Pixel>> archetype, IntVec2 worldPosition, PixelCreateMode mode  )
		{
			return AttemptCreatePixelAtPositionHelper( archetype, worldPosition,
				oldPixel => mode == PixelCreateMode.AlwaysOverwrite );
		}

		/// <summary>
		/// An occupant is replaced if the new archetype's OverwriteTagCondition accepts it, or if
		/// overwriteTags is given and accepts it with defaultExpression.
		/// </summary>
		public Pixel AttemptCreatePixelAtPositionUsingTags( IHandle<CloneableResource<Pixel>> archetype, IntVec2 worldPosition, TagExpression overwriteTags = null, TagExpression defaultExpression = null )
		{
			return AttemptCreatePixelAtPositionHelper( archetype, worldPosition, 
				oldPixel => archetype.Value.Meta.Get<PixelMeta>().OverwriteTagCondition.Evaluate( oldPixel, null )
				|| ( overwriteTags != null && overwriteTags.Evaluate( oldPixel, defaultExpression )) );
		}

		/// <summary>
		/// Builds the wildcard pattern "&lt;space file name&gt;[*, *].&lt;ChunkExtension&gt;",
		/// which matches the names made by GetChunkIndexFileName.
		/// </summary>
		public string GetChunkFileFilter()
		{
			var name = new StringBuilder();
			name.Append( Space.Archetype.Value.Identifier.File.Name );
			name.Append( "[*, *]." );
			name.Append( PixelAssets.ChunkExtension );

			return name.ToString();
		}

		public string GetSpaceFileName()
		{
			return Space.Archetype.Value.Identifier.File.Name;
		}

		/// <summary>
		/// Example: index (3, -2) gives "[3, -2]." followed by ChunkExtension. EnumerateChunkFiles
		/// parses this form back.
		/// </summary>
		public static string GetChunkIndexEndFileName( IntVec2 chunkIndex )
		{
			return "[" + chunkIndex.X.ToString() + ", " + chunkIndex.Y.ToString() + "]." + PixelAssets.ChunkExtension;
		}
		public string GetChunkIndexFileName( IntVec2 chunkIndex )
		{
			var space = GetSpaceFileName();
			return space + GetChunkIndexEndFileName( chunkIndex );
		}

		/// <summary>
		/// The outcome of GetLocation, which says only whether the target chunk is loaded.
		/// </summary>
		enum LocationResult
		{
			OutsideNearbyIndicesOrInQueuedLoadChunk,
			Exists
		}

		private LocationResult GetLocation( IntVec2 positionWorld, out PixelLocation location )
		{
			AttemptGetLocation( positionWorld, out location );
			// A missing chunk is a failure: outside the nearby set, while its load is queued, after
			// a failed load until the next frame queues it again, or while its unload is saving.
			if ( location.Chunk == null )
			{
				return LocationResult.OutsideNearbyIndicesOrInQueuedLoadChunk;
			}
			return LocationResult.Exists;
		}

		/// <summary>
		/// Writes every loaded chunk that has pixels to the space's stream library. It does nothing
		/// for generated levels, where ThreadedGenerateChunk is set.
		/// </summary>
		private void SaveAllInMemoryChunks( object parent )
		{
			if ( ThreadedGenerateChunk != null )
				return;

			var assets = Engine.Get<Assets>();
			var library = Space.Archetype.Value.Identifier.Library;

			foreach ( var chunk in InMemoryChunks.Values )
			{
				var name = GetChunkIndexFileName( chunk.Index );
				if ( chunk.CheckHasPixels() )
					assets.SaveStreamed( library, name, chunk, parent, null, Activity.RunMode );
			}
		}

		/// <summary>
		/// Starts unloading a chunk. It marks the index as queued, hands the chunk's sound
		/// instances to the fade-out list, drops the chunk from InMemoryChunks and disposes its
		/// texture, then saves on a pool thread at lowest priority. A second call for the same
		/// index returns at once. The values the worker needs are read on the calling thread before
		/// queuing.
		/// </summary>
		public void QueueUnloadInMemoryChunk( PixelChunk chunk )
		{
			if ( QueuedToUnloadChunkIndices.Contains( chunk.Index ) )
				return;

			QueuedToUnloadChunkIndices.Add( chunk.Index );
			foreach ( var soundInfo in chunk.SoundInfoByArchetype.Values )
			{
				foreach( var sound in soundInfo.SoundInstances )
					if( sound != null )
						SoundsToFadeOut.Add( sound );
			}
			foreach ( var soundInfo in chunk.SoundInfoByEvent.Values )
			{
				if ( soundInfo.Instance != null )
					SoundsToFadeOut.Add( soundInfo.Instance );
			}

			// From here on, lookups treat the chunk's cells as missing while the save runs.
			InMemoryChunks.Remove( chunk.Index );

			if ( chunk.Texture != null )
				chunk.Texture.Dispose();

			var assets = Engine.Get<Assets>();
			var space = Space;
			var library = space.Archetype.Value.Identifier.Library;
			var name = GetChunkIndexFileName( chunk.Index );
			var runMode = Activity.RunMode;
			var isLevelGenerated = ThreadedGenerateChunk != null;
			var client = NetworkClient.GetConnectedClientFromNetworkedLevel( space );
			var serverShouldSaveChunks = NetworkClient.ShouldServerSaveChunks( space );
			var spaceContentName = Space.Archetype.Value.ContentName;

			// Pool threads are reused, so the lowered priority is restored in the finally block.
			ThreadPool.QueueUserWorkItem( objContext =>
			{
				try
				{
					Thread.CurrentThread.Priority = ThreadPriority.Lowest;
					
					System.Action job = () =>
					{
						// A failed upload or save still ends the unload, so Destroy does not wait
						// on it forever and the index leaves the unload queue.
						try
						{
							if ( client != null )
							{
								// With a networked client, the chunk text is uploaded before the
								// local save.
								client.UploadChunk( spaceContentName, chunk.Index, chunk.SaveToString(), serverShouldSaveChunks, true );
							}

							// In the editor, generated levels are not saved. In Game mode every chunk
							// is written, an empty one too; elsewhere an empty chunk deletes its file.
							if ( !( runMode == ActivityMode.Editor && isLevelGenerated ) )
							{
								if ( runMode == ActivityMode.Game || chunk.CheckHasPixels() )
									assets.SaveStreamed( library, name, chunk, space, null, runMode );
								else
									assets.DeleteStreamed( library, name, space, runMode );
							}
						}
						finally
						{
							if ( chunk.UnloadCountdownEvent != null )
								chunk.UnloadCountdownEvent.Signal();
							
							// The event is sent only if the space is still alive. Otherwise the
							// index stays in QueuedToUnloadChunkIndices.
							if( space.IsAlive )
							{
								space.SendThreadedEvent( Engine.ThreadedEvents, this, Events.ChunkUnloaded, new PixelChunkLoadedEvent { ChunkIndex = chunk.Index } );
							}
						}
					};

					if ( BadState.ShouldCrash )
					{
						job();
					}
					else
					{
						try
						{
							job();
						}
						catch ( Exception e )
						{
							BadState.TriggerBadState( e, name );
						}
					}
				}
				finally
				{
					Thread.CurrentThread.Priority = ThreadPriority.Normal;
				}
			} );
		}

		/// <summary>
		/// Requests a chunk and calls onFinished with it, at once if the chunk is loaded, otherwise
		/// from OnChunkLoaded. The index gets factor 1 in NearbyChunkIndices until the next frame
		/// update rebuilds the map.
		/// </summary>
		public void SafeQueueLoadInMemoryChunk( IntVec2 chunkIndex, Action<PixelChunk> onFinished )
		{
			NearbyChunkIndices[ chunkIndex ] = 1;

			PixelChunk chunk;
			if ( InMemoryChunks.TryGetValue( chunkIndex, out chunk ) )
			{
				if ( onFinished != null )
					onFinished( chunk );
				return;
			}

			if ( onFinished != null )
			{
				List<Action<PixelChunk>> callbacks;
				if ( !ChunkLoadedCallbacks.TryGetValue( chunkIndex, out callbacks ) )
				{
					callbacks = new List<Action<PixelChunk>>();
					ChunkLoadedCallbacks.Add( chunkIndex, callbacks );
				}
				callbacks.Add( onFinished );
			}

			QueueLoadInMemoryChunk( chunkIndex );
		}

		/// <summary>
		/// Marks the index as queued, captures the load inputs and any network request on the
		/// calling thread, and loads on a pool thread at lowest priority. The worker tries chunk
		/// data from the network client first, then the stream library. A missing file makes a new
		/// empty chunk, run through ThreadedGenerateChunk if set, and a file IO failure sends
		/// ChunkFailedToLoad.
		/// </summary>
		private void QueueLoadInMemoryChunk( IntVec2 chunkIndex )
		{
			// A chunk still being saved by its unload is not read until that save is done; the
			// next frame, or OnChunkUnloaded for a waiting callback, queues it then.
			if ( QueuedToLoadChunkIndices.Contains( chunkIndex ) || QueuedToUnloadChunkIndices.Contains( chunkIndex ) )
				return;

			Interlocked.Increment(ref LoadCount);

			QueuedToLoadChunkIndices.Add( chunkIndex );

			var data = PreAddChunkToGrid( chunkIndex );
			var client = NetworkClient.GetConnectedClientFromNetworkedLevel( Space );
			var request = client != null ? client.RequestChunk( data ) : null;
			var spaceContentName = Space.Archetype.Value.ContentName;
			var serverShouldSaveChunks = NetworkClient.ShouldServerSaveChunks( Space );

			ThreadPool.QueueUserWorkItem( objContext =>
			{
				try
				{
					Thread.CurrentThread.Priority = ThreadPriority.Lowest;

					System.Action job = () =>
					{
						PixelChunk chunk = null;
						if ( client != null )
						{
							// Blocks this pool thread until the network reply arrives. A null
							// ChunkData falls back to the local load below.
							request.Event.WaitOne();

							if ( request.ChunkData != null )
							{
								// deserialize
								chunk = SerialStream.Deserialize<PixelChunk>( new StreamReader( new MemoryStream( Encoding.UTF8.GetBytes( request.ChunkData ) ) ), null, data.Context );
							}
						}

						if ( chunk == null )
						{
							var loadResult = data.Assets.LoadStreamed<PixelChunk>( data.Library, data.FileName, null, data.Space, data.Context, data.RunMode );
							if ( loadResult.Result == StreamedResult.Success )
							{
								chunk = loadResult.Value;
							}
							else if ( loadResult.Result == StreamedResult.FailedFileIO )
							{
								data.Space.SendThreadedEvent( data.Engine.ThreadedEvents, this, Events.ChunkFailedToLoad, new PixelChunkLoadedEvent { ChunkIndex = chunkIndex } );
								return;
							}
							else if ( loadResult.Result == StreamedResult.FileDoesNotExist )
							{
								chunk = new PixelChunk( this, chunkIndex );
								if ( ThreadedGenerateChunk != null )
								{
									var context = new PixelContext { Grid = this, Chunk = chunk };
									ThreadedGenerateChunk( context );
								}
							}

							// A chunk that was read or made locally is also uploaded when a client
							// is connected.
							if ( chunk != null )
							{
								if ( client != null )
								{
									client.UploadChunk( spaceContentName, chunk.Index, chunk.SaveToString(), serverShouldSaveChunks, false );
								}
							}
						}

						if ( chunk != null )
						{
							// The chunk reaches InMemoryChunks only when OnChunkLoaded handles
							// this event.
							data.Space.SendThreadedEvent( data.Engine.ThreadedEvents, this, Events.ChunkLoaded, new PixelChunkLoadedEvent { Chunk = chunk, ChunkIndex = chunkIndex } );
						}
					};

					if ( BadState.ShouldCrash )
					{
						job();
					}
					else
					{
						try
						{
							job();
						}
						catch ( Exception e )
						{
							BadState.TriggerBadState( e, Path.GetFileName( data.FileName ) );
						}
					}

					// This decrement comes after the job's own try, so a caught exception still
					// lowers LoadCount.
					Interlocked.Decrement( ref LoadCount );
				}
				finally
				{
					Thread.CurrentThread.Priority = ThreadPriority.Normal;
				}
			} );
		}

		/// <summary>
		/// Bundles everything the load worker needs, read on the calling thread. The file name is
		/// the space file name plus "[x, y]." plus the extension.
		/// </summary>
		private ChunkAddData PreAddChunkToGrid( IntVec2 chunkIndex )
		{
			// get handles
			var assets = Engine.Get<Assets>();
			var spaceName = GetSpaceFileName();
			var fileNameEnding = GetChunkIndexEndFileName( chunkIndex );
			var chunkContext = new PixelChunkContext { Index = chunkIndex, Grid = this };

			var data = new ChunkAddData
			{
				Assets = assets,
				Context = chunkContext,
				FileName = spaceName + fileNameEnding,
				FileNameEnding = fileNameEnding,
				SpaceContentName = Space.Archetype.Value.ContentName,
				SpaceFileName = spaceName,
				Space = Space,
				Engine = Engine,
				RunMode = Activity.RunMode,
				Library = Space.Archetype.Value.Identifier.Library
			};

			return data;
		}

		/// <summary>
		/// Returns the chunk that contains a pixel coordinate, or null if it is not loaded.
		/// </summary>
		internal PixelChunk GetChunkAt( IntVec2 positionPixel )
		{
			PixelLocation location;
			ComputeLocationIndicesFromPosition( positionPixel, out location );
			PixelChunk chunk;
			InMemoryChunks.TryGetValue( location.ChunkIndex, out chunk );
			return chunk;
		}

		/// <summary>
		/// Rounds the real position to a pixel coordinate before the lookup.
		/// </summary>
		internal PixelChunk GetChunkAt( Vector2 positionWorld )
		{
			var position = RealToPixelWorldPosition( positionWorld );
			return GetChunkAt( position );
		}

		/// <summary>
		/// Fills the location and sets Chunk to the loaded chunk, or to null when none is loaded.
		/// </summary>
		internal void AttemptGetLocation( IntVec2 positionWorld, out PixelLocation location )
		{
			ComputeLocationIndicesFromPosition( positionWorld, out location );
			InMemoryChunks.TryGetValue( location.ChunkIndex, out location.Chunk );
		}

		/// <summary>
		/// Splits a pixel coordinate into a chunk index and a row-major inner index without looking
		/// up the chunk. Chunk is null on return.
		/// </summary>
		internal static void ComputeLocationIndicesFromPosition( IntVec2 positionWorld, out PixelLocation location )
		{
			location.WorldPosition = positionWorld;
			// ChunkIndex divides both axes by Size, as chunks are square.
			location.ChunkIndex = positionWorld / PixelChunk.Size;
			// InnerIndex is row-major within the chunk: row * Size + column. C# % keeps the sign
			// of the dividend, so a negative coordinate yields a negative remainder here,
			// corrected below.
			location.InnerIndex = ( positionWorld.Y % PixelChunk.Size ) * PixelChunk.Size + positionWorld.X % PixelChunk.Size;
			// For negative X not on a chunk edge, integer division truncates toward zero, so step
			// the chunk index down one and add Size to bring the column into 0..Size-1. Example
			// with Size 64: X = -1 gives chunk 0 then -1, column -1 then 63.
			if ( positionWorld.X < 0 && positionWorld.X % PixelChunk.Size != 0 )
			{
				location.ChunkIndex.X--;
				location.InnerIndex += PixelChunk.Size;
			}
			// Same correction for Y. Adding Size * Size moves the row term up by Size rows,
			// so with Size 64 a Y of -1 lands on row 63 of chunk -1.
			if ( positionWorld.Y < 0 && positionWorld.Y % PixelChunk.Size != 0 )
			{
				location.ChunkIndex.Y--;
				location.InnerIndex += PixelChunk.Size * PixelChunk.Size;
			}
			location.Chunk = null;
		}

		private void SetPixelOnGridUsingPixelsLocation( Pixel pixel )
		{
			pixel.Location.Chunk.SetPixelOnChunkUsingLocationThreaded( pixel );
		}

		/// <summary>
		/// Clears the pixel's cell and colour and, if the pixel is in its chunk's InnerPixels list,
		/// removes it. The pixel returned by SwapErase takes the freed index unless it is the
		/// removed pixel itself. The removed pixel's index becomes Int32.MaxValue - debugMode, so
		/// each caller leaves a different value.
		/// </summary>
		internal void RemovePixelThreaded( Pixel pixel, int debugMode )
		{
			var chunk = pixel.Location.Chunk;
			var index = pixel.Location.InnerIndex;
			chunk.PixelArray2D[ index ] = null;
			chunk.Colors[ index ] = Color.Transparent;
			if ( pixel.IntrusiveInnerIndex != -1 )
			{
				var swapped = chunk.InnerPixels.SwapErase( pixel.IntrusiveInnerIndex );
				if ( swapped != pixel )
					swapped.IntrusiveInnerIndex = pixel.IntrusiveInnerIndex;
				pixel.IntrusiveInnerIndex = Int32.MaxValue - debugMode;
			}
		}

		/// <summary>
		/// Moves a pixel to an empty cell. Across chunks, it is removed from the old chunk, set on
		/// the new one, and its component lists are refreshed. Within a chunk, only the two grid
		/// cells and the pixel's location change.
		/// </summary>
		private void ChangePixelLocation( Pixel pixel, ref PixelLocation toLocation )
		{
			var colors = pixel.Location.Chunk.Colors;
			var pixelIndex = pixel.Location.InnerIndex;
			// The colour is saved before the old cell is cleared, and written to the destination
			// afterwards. Within a chunk, the colour array is the same one, so the colors local
			// serves both cells.
			var oldColor = colors[ pixelIndex ];
			colors[ pixelIndex ] = Color.Transparent;
			if ( toLocation.Chunk != pixel.Location.Chunk )
			{
				RemovePixelThreaded( pixel, 1 );
				pixel.Location = toLocation;
				SetPixelOnGridUsingPixelsLocation( pixel );
				pixel.UpdateComponentIntrusiveLists();
				toLocation.Chunk.Colors[ toLocation.InnerIndex ] = oldColor;
				return;
			}
			// The new cell is written before the old one is cleared.
			toLocation.Chunk.PixelArray2D[ toLocation.InnerIndex ] = pixel;
			pixel.Location.Chunk.PixelArray2D[ pixel.Location.InnerIndex ] = null;
			pixel.Location = toLocation;
			colors[ toLocation.InnerIndex ] = oldColor;
		}
		
		/// <summary>
		/// Exchanges the cells of two pixels. When both are in InnerPixels, the list slots, stored
		/// indices, locations, grid cells and colours are swapped directly. Otherwise both are
		/// removed and set again at each other's old location. Component lists are refreshed only
		/// when the pixels end up in different chunks.
		/// </summary>
		public void SwapPixels( Pixel pixelA, Pixel pixelB )
		{
			var aHasIndex = pixelA.IntrusiveInnerIndex != -1;
			var bHasIndex = pixelB.IntrusiveInnerIndex != -1;
			if ( aHasIndex && bHasIndex )
			{
				pixelA.Location.Chunk.InnerPixels[ pixelA.IntrusiveInnerIndex ] = pixelB;
				pixelB.Location.Chunk.InnerPixels[ pixelB.IntrusiveInnerIndex ] = pixelA;
				var dummy = pixelA.IntrusiveInnerIndex;
				pixelA.IntrusiveInnerIndex = pixelB.IntrusiveInnerIndex;
				pixelB.IntrusiveInnerIndex = dummy;
				var locationDummy = pixelA.Location;
				pixelA.Location = pixelB.Location;
				pixelB.Location = locationDummy;

				var aIndex = pixelA.Location.InnerIndex;
				var bIndex = pixelB.Location.InnerIndex;

				var aPixelChunk = pixelA.Location.Chunk;
				var bPixelChunk = pixelB.Location.Chunk;
				aPixelChunk.PixelArray2D[ aIndex ] = pixelA;
				bPixelChunk.PixelArray2D[ bIndex ] = pixelB;

                var colorDummy            = aPixelChunk.Colors[ aIndex ];
				aPixelChunk.Colors[ aIndex ] = bPixelChunk.Colors[ bIndex ];
				bPixelChunk.Colors[ bIndex ] = colorDummy;
			}
			else
			{
				RemovePixelThreaded( pixelA, 2 );
				RemovePixelThreaded( pixelB, 3 );
				var dummy = pixelA.Location;
				pixelA.Location = pixelB.Location;
				pixelB.Location = dummy;
				SetPixelOnGridUsingPixelsLocation( pixelA );
				SetPixelOnGridUsingPixelsLocation( pixelB );
			}
			if ( pixelA.Location.Chunk != pixelB.Location.Chunk )
			{
				pixelA.UpdateComponentIntrusiveLists();
				pixelB.UpdateComponentIntrusiveLists();
			}
		}

		public Pixel GetPixelAtPosition( IntVec2 positionWorld )
		{
			PixelLocation location;
			return GetPixelAtPosition( positionWorld, out location );
		}
		/// <summary>
		/// Returns null when the chunk is not loaded, so an unloaded cell reads as empty.
		/// </summary>
		public Pixel GetPixelAtPosition( IntVec2 positionWorld, out PixelLocation location )
		{
			AttemptGetLocation( positionWorld, out location );
			return location.Chunk == null ? null : GetPixelAtLocation( ref location );
		}

		public Pixel GetPixelAtLocation( ref PixelLocation location )
		{
			return location.Chunk.PixelArray2D[ location.InnerIndex ];
		}

		/// <summary>
		/// Returns the occupant or null. The result separates an empty loaded cell from a missing
		/// chunk.
		/// </summary>
		private Pixel GetPixelAtOrCreatePosition( IntVec2 positionWorld, out PixelLocation location, out LocationResult result )
		{
			result = GetLocation( positionWorld, out location );
			if ( result == LocationResult.OutsideNearbyIndicesOrInQueuedLoadChunk )
				return null;
			return location.Chunk.PixelArray2D[ location.InnerIndex ];
		}

		/// <summary>
		/// Moves the pixel only when the target chunk is loaded and the cell is empty. It returns
		/// the blocking pixel, or null both after a move and when the chunk is missing.
		/// </summary>
		public Pixel AttemptMovePixelOrGetCollidingPixel( Pixel pixel, IntVec2 toWorld )
		{
			PixelLocation location;
			LocationResult result;
			var transferPixel = GetPixelAtOrCreatePosition( toWorld, out location, out result );
			if ( transferPixel == null && result == LocationResult.Exists )
			{
				ChangePixelLocation( pixel, ref location );
			}
			return transferPixel;
		}

		/// <summary>
		/// In a loaded chunk, moves into an empty cell or swaps with the occupant. It returns the
		/// previous occupant, or null.
		/// </summary>
		public Pixel MovePixelOrSwapWithCollidingPixel( Pixel pixel, IntVec2 toWorld )
		{
			PixelLocation location;
			LocationResult result;
			var otherPixel = GetPixelAtOrCreatePosition( toWorld, out location, out result );
			if ( result == LocationResult.Exists )
			{
				if ( otherPixel == null )
					ChangePixelLocation( pixel, ref location );
				else
					SwapPixels( pixel, otherPixel );
			}
			return otherPixel;
		}

		/// <summary>
		/// When writing, every loaded chunk with pixels is saved to its streamed file before the
		/// component's own members are written. Each Member call supplies that member's default
		/// value.
		/// </summary>
		public override void Serialize( SerialStream serializer )
		{
			base.Serialize( serializer );

			if ( serializer.Mode == SerialMode.Writing )
			{
				SaveAllInMemoryChunks( Space );
			}

			serializer.Member( "Scale", ref Scale, 5.0f );
			serializer.Member( "MinimumChunkUnloadTime", ref MinimumChunkUnloadTime, 3.0f );
			serializer.Member( "ChunkUploadInterval", ref ChunkUploadInterval, 10.0f );
			serializer.Member( "PixelGravity", ref PixelGravity, new Vector2( 0.0f, -64.0f ) );
			serializer.Member( "ContinuousSoundVolume", ref ContinuousSoundVolume, 1.0f );
			serializer.Member( "SoundEventVolume", ref SoundEventVolume, 1.0f );
			// GeneratedChunks is stored with the component, so main-thread generation is not
			// repeated after the grid is read back.
			serializer.Member( "GeneratedChunks", ref GeneratedChunks, new HashSet<IntVec2>() );
		}
	}
}
