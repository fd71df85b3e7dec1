/*
 * Represents one cell of a PixelGrid as a component composition whose shared per-archetype
 * settings live in a cached PixelMeta. PreInitialize ties the pixel to its grid and chunk and
 * staggers its color timer; deserialization also runs it. Archetype must be set before
 * PreInitialize, because PixelMeta is read there. UpdateColor reruns the meta's color effects on a
 * frame schedule and writes the result into the chunk's color array. CheckCollision decides how
 * bodies meet the pixel, and DoObjectCollision reports those contacts to colliders.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Color = Microsoft.Xna.Framework.Color;
using Vec2 = Microsoft.Xna.Framework.Vector2;
using Vec3 = Microsoft.Xna.Framework.Vector3;
using Vec4 = Microsoft.Xna.Framework.Vector4;

namespace Mist
{
	public class Pixel : Composition, IEngineReference, IActivityReference, ISpaceReference, IFromDataResource<Pixel>, ITagTester
	{
		/// <summary>
		/// Shared by all pixels and bumped atomically in PreInitialize, so the first pixel gets Id
		/// 1.
		/// </summary>
		public static int IdCounter = 0;

		public IHandle<CloneableResource<Pixel>> Archetype { get; set; }

		public int Id;

		public PixelGrid ParentGrid;
		internal int IntrusiveInnerIndex;
		public PixelLocation Location;

		/// <summary>
		/// Any nonzero value wins over every other check in CheckCollision's DeterminedByComponents
		/// mode.
		/// </summary>
		internal int NoCollisionCount;
		internal int GhostCollisionCount;

		public InteractionRegistry<PixelInteractionDetails> Registry;

		private PixelMeta InternalPixelMeta;

		/// <summary>
		/// Fetched from the archetype's meta on first read and cached; a null result is not cached,
		/// so the lookup repeats.
		/// </summary>
		public PixelMeta PixelMeta
		{
			get
			{
				if (InternalPixelMeta != null)
					return InternalPixelMeta;

				InternalPixelMeta = Archetype.Value.Meta.Get<PixelMeta>();
				return InternalPixelMeta;
			}
		}

		public Engine Engine { get { return ParentGrid.Engine; } }
		public Activity Activity { get { return ParentGrid.Activity; } }
		public Space Space { get { return ParentGrid.Space; } }

		#region Object Collisions

		[Property]
		public PixelCollision ObjectCollisionMode = PixelCollision.DeterminedByComponents;
		[Property]
		public float ObjectFriction;
		[Property]
		public float ObjectRestitution = 0.0f;

		public List<IObjectCollider> ObjectCollisions = new List<IObjectCollider>();

		[Property]
		public int Team = 0;

		#endregion

		/// <summary>
		/// Counts calls since the last recompute; PreInitialize starts it at a random offset so
		/// pixels of one archetype spread their recomputes over frames.
		/// </summary>
		internal uint ColorFrameCounter;

		public FastRandom Rand = new FastRandom();

		/// <summary>
		/// Checks the archetype's full and friendly names by exact equality, then whether a
		/// component of the tag's aliased type is present, then the meta's Tags; the first hit
		/// wins.
		/// </summary>
		public bool HasTag(string tag)
		{
			// Check archetype name first
			var identifier = Archetype.Value.Identifier;
			if (identifier.FullLibraryName == tag)
				return true;
			if (identifier.FriendlyName == tag)
				return true;

			// Then check if we have a component with that type
			var type = Factory.GetTypeFromAlias(tag);
			if (type != null && Get(type) != null)
				return true;

			// Then check our tags
			if (PixelMeta.Tags.HasTag(tag))
				return true;

			return false;
		}

		/// <summary>
		/// Regex.IsMatch finds a match anywhere in the text, so an unanchored pattern also matches
		/// longer names and aliases.
		/// </summary>
		public bool HasTag(Regex tag)
		{
			// Check archetype name first
			var identifier = Archetype.Value.Identifier;
			if (tag.IsMatch(identifier.FullLibraryName))
				return true;
			if (tag.IsMatch(identifier.FriendlyName))
				return true;

			// Then check all components
			foreach (var comp in Components)
			{
				var alias = Factory.GetAlias(comp.GetType());
				if (tag.IsMatch(alias))
					return true;
			}

			// Then check our tags
			if (PixelMeta.Tags.HasTag(tag))
				return true;

			return false;
		}

		/// <summary>
		/// In DeterminedByComponents mode the order sets priority: NoCollisionCount, then an awake
		/// PixelSleeper with StillFrameDecrement 0 (TemporaryGhost), then GhostCollisionCount, else
		/// Collidable. Modes other than the two explicit ones give NotCollidable.
		/// </summary>
		public TileCollision CheckCollision()
		{
			if (ObjectCollisionMode == PixelCollision.DeterminedByComponents)
			{
				if (NoCollisionCount != 0)
					return TileCollision.NotCollidable;

				var sleeper = Get<PixelSleeper>();
				if (sleeper != null && sleeper.IsSleeping == false && sleeper.StillFrameDecrement == 0)
					return TileCollision.TemporaryGhost;

				if (GhostCollisionCount != 0)
					return TileCollision.Ghost;

				return TileCollision.Collidable;
			}

			if (ObjectCollisionMode == PixelCollision.AlwaysCollide)
				return TileCollision.Collidable;
			if (ObjectCollisionMode == PixelCollision.GhostCollide)
				return TileCollision.Ghost;

			return TileCollision.NotCollidable;
		}

		/// <summary>
		/// One event object is shared by every instance collider and then every meta collider, so a
		/// listener that changes it changes what later listeners see.
		/// </summary>
		internal void DoObjectCollision(TileCollision tileCollision, PixelBody body, Vec2 worldPoint)
		{
			var collision = new ObjectPixelCollision();
			collision.Body = body;
			collision.Doodad = body.Doodad;
			collision.Grid = ParentGrid;
			collision.WorldPoint = worldPoint;
			collision.Pixel = this;
			collision.Update = Space.LastUpdate;
			collision.CollisionType = tileCollision;

			for (int i = 0; i < ObjectCollisions.Count; ++i)
				ObjectCollisions[i].OnObjectCollision(collision);

			var collisions = PixelMeta.ObjectCollisions;
			for (int i = 0; i < collisions.Count; ++i)
				collisions[i].OnObjectCollision(collision);
		}


		internal Color CurrentColor = NonComputedColor;
		public static readonly Color NonComputedColor = new Color(0, 0, 0, 1); // Note: (0, 0, 0, 1) is so close to (0, 0, 0, 0) that we don't expect anyone to notice

		/// <summary>
		/// With RecomputeColorFrameCount N above zero, calls increment ColorFrameCounter until it
		/// equals N, then recompute and reset it, so the color is recomputed every N + 1 calls;
		/// with N = 10 and a counter of 7, the fourth call recomputes. With N = 0 the color is
		/// computed once. The first computation keeps the random counter, so the stagger between
		/// pixels survives.
		/// </summary>
		public void UpdateColor(ref DrawInfo info)
		{
			var meta = PixelMeta;
			var notYetComputed = CurrentColor == NonComputedColor;

			// If we're not supposed to recompute the color and we've already got it right now
			if (meta.RecomputeColorFrameCount == 0 && !notYetComputed)
				return;

			// If we should recompute the color this frame or we haven't computed it yet
			if (ColorFrameCounter == meta.RecomputeColorFrameCount || notYetComputed)
			{
				// Simple case where no color effects are needed
				if (meta.ColorEffects.Count == 0)
				{
					CurrentColor = meta.Color;
				}
				else
				{
					// Run all our additional effects
					var e = new ColorEvent();
					// Every recompute restarts from the meta's base color, so effects never
					// compound across frames; each effect sees the previous one's output.
					e.Color = meta.Color.ToVector3();
					e.Alpha = meta.Color.FloatAlpha();
					e.FrameTime = info.UnsyncedFrameTime;
					e.Time = info.UnsyncedTime;
					e.Frame = info.UnsyncedFrame;
					e.WorldPosition = Location.WorldPosition;
					e.Pixel = this;
					e.Grid = ParentGrid;

					for (int i = 0; i < meta.ColorEffects.Count; ++i)
						meta.ColorEffects[i].OnColorEffect(e);

					var finalColor = e.Color;
					var finalAlpha = e.Alpha;

					CurrentColor = new Color(new Vec4(finalColor, finalAlpha));
				}

				if (!notYetComputed)
					ColorFrameCounter = 0;
				Location.Chunk.Colors[Location.InnerIndex] = CurrentColor;
			}
			else
			{
				// Not yet our time to compute
				++ColorFrameCounter;
			}
		}

		public void TrackUserPixel()
		{
			Location.Chunk.Trackers.Enqueue(this);
			Flags |= CompositionFlags.NotSaved;
		}

		public Vec2 ComputeSurfaceNormal(bool samePixelArchetypeOnly)
		{
			return ComputeSurfaceNormal(samePixelArchetypeOnly, Vec2.Zero);
		}

		/// <summary>
		/// Sums the unit direction toward each of the eight neighbours that is empty (or holds
		/// another archetype, when asked) and normalizes it: empty cells at (-1,1), (0,1) and (1,1)
		/// sum to about (0, 2.41), giving (0,1). A zero sum, such as from cancelling opposite
		/// neighbours, returns defaultIfZero.
		/// </summary>
		public Vec2 ComputeSurfaceNormal(bool samePixelArchetypeOnly, Vec2 defaultIfZero)
		{
			var pos = Location.WorldPosition;
			var diff = Vec2.Zero;
			for (int yOffset = -1; yOffset <= 1; ++yOffset)
			{
				for (int xOffset = -1; xOffset <= 1; ++xOffset)
				{
					var pixel = ParentGrid.GetPixelAtPosition(pos + new IntVec2(xOffset, yOffset));
					if (pixel == null || (samePixelArchetypeOnly==true && pixel.Archetype != Archetype))
						diff += new Vec2(xOffset, yOffset).NormalizedOrZero();
				}
			}

			if (diff != Vec2.Zero)
				return diff.Normalized();

			return defaultIfZero;
		}

		/// <summary>
		/// The color counter starts in [0, RecomputeColorFrameCount), e.g. 0 to 9 for a count of
		/// 10, and stays 0 when the count is 0.
		/// </summary>
		internal void PreInitialize(PixelGrid grid, PixelChunk chunk)
		{
			Id = Interlocked.Increment(ref IdCounter);
			ParentGrid = grid;
			Location.Chunk = chunk;
			Rand.Seed = grid.Rand.NextInt32();

			var recomputeFrameCount = PixelMeta.RecomputeColorFrameCount;
			if (recomputeFrameCount != 0)
				ColorFrameCounter = (uint)Rand.RangeMaxExcluded(0, (int)recomputeFrameCount);
		}

		internal void UpdateComponentIntrusiveLists()
		{
			for (int i = 0; i < Components.Count; ++i)
			{
				var pixelComponent = Components[i] as IChunkTransfer;
				if (pixelComponent != null)
					pixelComponent.UpdateChunkTransfer();
			}
		}

		#region External API

		public void SoundEventOccurred(IHandle<PixelSoundEventResource> soundEvent)
		{
			Location.Chunk.SoundEventOccurred(soundEvent, this);
		}

		/// <summary>
		/// CustomHelp alone replaces everything. Otherwise instance components and then meta
		/// components are visited back to front. Types already in processedComponentTypes are
		/// skipped, and GetInfo may add to that set, so instance components can claim a type first.
		/// After the reverse, instance [A, B] and meta [C, D] yield c, d, a, b, with PreHelp lines
		/// before and PostHelp lines after.
		/// </summary>
		public List<string> GetInfos()
		{
			var processedComponentTypes = new HashSet<Type>();
			var infos = new List<string>();

			var meta = PixelMeta;

			// Return only the custom help if it exists
			if (!String.IsNullOrWhiteSpace(meta.CustomHelp))
			{
				infos.AddRange(Regex.Split(meta.CustomHelp, "\r\n|\r|\n"));
				return infos;
			}

			// Allow components to add a help message
			Action<object> getInfo = component =>
			{
				var pixelInfo = component as IPixelInfo;
				if (pixelInfo == null)
					return;

				var type = component.GetType();
				if (processedComponentTypes.Contains(type))
					return;

				var componentInfo = pixelInfo.GetInfo(processedComponentTypes);
				if (componentInfo != null)
					infos.Add(componentInfo);
			};

			// First get the local info from the instance components (which have priority over ones in the meta)
			for (int i = Components.Count - 1; i >= 0; --i)
			{
				var component = Components[i];
				getInfo(component);
			}

			// Then get the info (if any) from the meta components
			var metaComponents = Archetype.Value.Meta.Components;
			for (int i = metaComponents.Count - 1; i >= 0; --i)
			{
				var component = metaComponents[i];
				getInfo(component);
			}

			// Reverse order so most important infos are first
			infos.Reverse();

			// Add before all other infos
			if (!String.IsNullOrWhiteSpace(meta.PreHelp))
			{
				infos.InsertRange(0, Regex.Split(meta.PreHelp, "\r\n|\r|\n"));
			}

			// Do our after infos
			if (!String.IsNullOrWhiteSpace(meta.PostHelp))
				infos.AddRange(Regex.Split(meta.PostHelp, "\r\n|\r|\n"));

			return infos;
		}

		#endregion

		#region Serialization

		/// <summary>
		/// When reading, the PixelContext on top of ContextStack supplies archetype, grid and
		/// chunk, and PreInitialize runs before base.Serialize so components are read into an
		/// already initialized pixel.
		/// </summary>
		public override void Serialize(SerialStream serializer)
		{
			serializer.Member("ObjectCollisionMode", ref ObjectCollisionMode, PixelCollision.DeterminedByComponents);
			serializer.Member("ObjectFriction", ref ObjectFriction, 1.0f);
			serializer.Member("ObjectRestitution", ref ObjectRestitution, 0.0f);

			if (serializer.Mode == SerialMode.Reading)
			{
				var context = (PixelContext)serializer.ContextStack.Peek();
				Archetype = context.Archetype;
				PreInitialize(context.Grid, context.Chunk);
			}

			base.Serialize(serializer);
		}

		#endregion

		/// <summary>
		/// Plays the meta's DestructionSound before removing the pixel; InternalDestroy removes it
		/// without the sound.
		/// </summary>
		public override void Destroy()
		{
			SoundEventOccurred(PixelMeta.DestructionSound);

			InternalDestroy();
		}

		public void InternalDestroy()
		{
			ParentGrid.RemovePixelThreaded(this, 0);
			base.Destroy();
		}
	}
}
