/*
 * Holds the settings shared by every pixel of one archetype: base color and recompute period,
 * spraying, sounds, infinite-instance cleanup, tags and help text. Color effect components
 * register themselves into ColorEffects during their Initialize. Pixel reads ColorEffects and
 * ObjectCollisions in list order. The static constructor teaches the serializer to read string
 * lists and sets from space- or comma-separated text. PixelSoundRamp is one serialized entry of
 * SoundRamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Vec2 = Microsoft.Xna.Framework.Vector2;
using Color = Microsoft.Xna.Framework.Color;

namespace Mist
{
	[Dependency(typeof(ItemMeta))]
	public class PixelMeta : MetaDataComponent
	{
		[Property]
		public PixelUseMode Usage;

		[Property]
		public Color Color;

		/// <summary>
		/// 0 means compute once; N means recompute every N + 1 UpdateColor calls, staggered per
		/// pixel.
		/// </summary>
		[Property]
		public uint RecomputeColorFrameCount;

		[Property]
		public bool ExcludeFromPixelList = false;

		[Property]
		public float SprayRate;
		[Property]
		public float SprayRadius;
		[Property]
		public float SprayMagnitude;
		[Property]
		public Vec2 SandboxSprayDirectionAndMagnitude = Vec2.Zero;

		[Property]
		public List<PixelSoundRamp> SoundRamps = new List<PixelSoundRamp>();
		[Property]
		public bool TrackInfiniteInstances;
		[Property]
		public float InfiniteDestroySeconds;
		[Property]
		public float InfiniteDestroyVariance;
		[Property]
		public float SoundPositionSmoothing;
		[Property]
		public float SoundVolumeSmoothing;

		[Property]
		public IHandle<CloneableResource<Pixel>> AppearAsOtherPixel;

		static char[] SplitChars = new[] { ' ', ',' };
		/// <summary>
		/// Group 1 captures the name between a backslash and a dot, e.g. "Art\Sand Grain.png" gives
		/// "Sand Grain"; the match is not anchored, so it may sit inside a longer string.
		/// </summary>
		static Regex ContentName = new Regex(@"[a-zA-Z0-9 _]+\\([a-zA-Z0-9 _]+)\.[a-zA-Z0-9 _]+", RegexOptions.Compiled);

		[Property]
		public Tags Tags;
		[Property]
		public TagExpression OverwriteTagCondition;

		[Property]
		[Nullable]
		public IHandle<PixelSoundEventResource> CreationSound;
		[Property]
		[Nullable]
		public IHandle<PixelSoundEventResource> DestructionSound;

		[Property]
		public float PenetrationScale;
		[Property]
		public string PreHelp;
		[Property]
		public string PostHelp;
		[Property]
		public string CustomHelp;

		/// <summary>
		/// Filled by effect components in their Initialize; registration order is the order
		/// UpdateColor applies them.
		/// </summary>
		public List<PixelColorEffect> ColorEffects = new List<PixelColorEffect>();
		public List<IObjectCollider> ObjectCollisions = new List<IObjectCollider>();


		/// <summary>
		/// Both primitives refuse to write, and they read by splitting on spaces and commas and
		/// dropping empties: "a, b  c" becomes a, b and c.
		/// </summary>
		static PixelMeta()
		{
			Factory.AddCollectionType<List<PixelSoundRamp>, PixelSoundRamp>("RampList");
			Factory.AddCollectionType<List<string>, string>("TagList");
			Factory.AddPrimitiveType(new Primitive<List<string>>()
			{
				ConvertToString = val => throw new Exception("Attempting to serialize a HashSet<String> as if it were a primitive!"),
				ConvertFromString = (value, defaultValue, context) => value.Split(SplitChars, StringSplitOptions.RemoveEmptyEntries).ToList()
			});
			Factory.AddCollectionType<HashSet<string>, string>("TagSet");
			Factory.AddPrimitiveType(new Primitive<HashSet<string>>()
			{
				ConvertToString = val => throw new Exception("Attempting to serialize a HashSet<String> as if it were a primitive!"),
				ConvertFromString = (value, defaultValue, context) => new HashSet<string>(value.Split(SplitChars, StringSplitOptions.RemoveEmptyEntries))
			});
		}

		/// <summary>
		/// Fills ItemMeta.CustomName from the archetype's spaced friendly name only when it is
		/// exactly the empty string; without an ItemMeta nothing happens.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			var itemMeta = Owner.Get<ItemMeta>();
			if (itemMeta == null)
				return;

			if (itemMeta.CustomName == String.Empty)
				itemMeta.CustomName = MetaData.Identifier.FriendlyNameWithSpaces;
		}

		/// <summary>
		/// Tries three forms in order: null gives "Unknown", a "Pixel" prefix is stripped
		/// ("PixelSand" gives "Sand"), then ContentName's captured name; anything else comes back
		/// unchanged.
		/// </summary>
		public static string GetFriendlyTagName(string tag)
		{
			if (tag == null)
				return "Unknown";

			if (tag.StartsWith("Pixel"))
				return tag.Substring("Pixel".Length);

			var match = ContentName.Match(tag);
			if (match != null && match.Success)
				return match.Groups[1].Value;

			return tag;
		}

		/// <summary>
		/// Keys absent from the data take the defaults given here, e.g. a 10-call recompute period
		/// and a white color.
		/// </summary>
		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);

			serializer.Member("Usage", ref Usage, PixelUseMode.Solid);
			serializer.Member("Color", ref Color, Color.White);
			serializer.Member("RecomputeColorFrameCount", ref RecomputeColorFrameCount, 10u);
			serializer.Member("ExcludeFromPixelList", ref ExcludeFromPixelList, false);
			serializer.Member("SprayRate", ref SprayRate, 100.0f);
			serializer.Member("SprayRadius", ref SprayRadius, 4.0f);
			serializer.Member("SprayMagnitude", ref SprayMagnitude, 1.0f);
			serializer.Member("SandboxSprayDirectionAndMagnitude", ref SandboxSprayDirectionAndMagnitude, Vec2.Zero);
			serializer.Member("SoundRamps", ref SoundRamps, new List<PixelSoundRamp>());
			serializer.Member("SoundPositionSmoothing", ref SoundPositionSmoothing, 0.05f);
			serializer.Member("SoundVolumeSmoothing", ref SoundVolumeSmoothing, 0.1f);
			serializer.Member("AppearAsOtherPixel", ref AppearAsOtherPixel, null);
			serializer.Member("TrackInfiniteInstances", ref TrackInfiniteInstances, true);
			serializer.Member("InfiniteDestroySeconds", ref InfiniteDestroySeconds, 30);
			serializer.Member("InfiniteDestroyVariance", ref InfiniteDestroyVariance, 10);
			serializer.Member("Tags", ref Tags, new Tags());
			serializer.Member("OverwriteTagCondition", ref OverwriteTagCondition, TagExpression.Nothing);
			serializer.Member("CreationSound", ref CreationSound, null);
			serializer.Member("DestructionSound", ref DestructionSound, null);
			serializer.Member("PenetrationScale", ref PenetrationScale, 1.0f);
			serializer.Member("PreHelp", ref PreHelp, null);
			serializer.Member("PostHelp", ref PostHelp, null);
			serializer.Member("CustomHelp", ref CustomHelp, null);
		}
	}

	/// <summary>
	/// Defaults to a 1 to 100 pixel range, zero pitch at both ends and volume 0.5.
	/// </summary>
	public class PixelSoundRamp : ISerialized
	{
		[Property]
		public int MinimumPixels;
		[Property]
		public int MaximumPixels;
		[Property]
		public float PitchAtMinimum = 0.0f;
		[Property]
		public float PitchAtMaximum = 0.0f;
		[Property]
		public float Volume;
		[Property]
		public IHandle<ISoundResource> Sound;

		public void Serialize(SerialStream serializer)
		{
			serializer.Member("MinimumPixels", ref MinimumPixels, 1);
			serializer.Member("MaximumPixels", ref MaximumPixels, 100);
			serializer.Member("PitchAtMinimum", ref PitchAtMinimum, 0.0f);
			serializer.Member("PitchAtMaximum", ref PitchAtMaximum, 0.0f);
			serializer.Member("Volume", ref Volume, 0.5f);
			serializer.Member("Sound", ref Sound, SoundAssets.DefaultSoundEffect);
		}
	}
}
