using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mist
{
	/// <summary>
	/// Delegate signature for an <see cref="Action" />.
	/// </summary>
	public delegate void ActionFn();
	
	/// <summary>
	/// Describes the result of an <see cref="ActionFn ActionFn" />.
	/// </summary>
	public enum ActionResult
	{
		/// <summary>
		/// The <see cref="ActionFn ActionFn" /> was run on normal conditions.
		/// </summary>
		Success,

		/// <summary>
		/// The <see cref="ActionFn ActionFn" /> did not run due to early cancelling.
		/// </summary>
		Cancelled,
	}
	
	/// <summary>
	/// Delegate for when a coroutine condition is evaluated, returns if the coroutine should stop.
	/// </summary>
	/// <returns>If the coroutine should stop.</returns>
	public delegate bool CoroutineConditionFn();

	/// <summary>
	/// Delegate for when a coroutine condition made for waiting on events is checked.
	/// </summary>
	/// <param name="e">The event that might cause the coroutine to resume.</param>
	/// <returns>If the coroutine should wake after this event.</returns>
	public delegate bool CoroutineEventConditionFn<T>(T e);
	
	/// <summary>
	/// When to start a <see cref="Coroutine" />.
	/// </summary>
	public enum CoroutineStart
	{
		/// <summary>
		/// Start the coroutine on the first frame where first <see cref="GameEvent">event</see> call is made.
		/// </summary>
		OnFirstEvent,

		/// <summary>
		/// Start the coroutine immediately after creation.
		/// </summary>
		Immediately,
	}

	/// <summary>
	/// Delegate for an easing function to control an animation.
	/// </summary>
	/// <param name="t">The linear input time of the animation - goes from 0 to 1.</param>
	/// <returns>The output based on the easing.</returns>
	public delegate float EaseFn(float t);

	/// <summary>
	/// Describes the kinds of information that will be collected when recording a crash.
	/// No data beyond SystemInformation, Message, Stack, Log, Assemblies, and CustomData will be sent without user involvement.
	/// </summary>
	public enum CrashInfo
	{
		//General
		//UserName, Manufacturer, and Model are identifiable information

		/// <summary>
		/// System Time Zone, ex: Pacific Standard Time
		/// </summary>
		TimeZone,
		/// <summary>
		/// Members are numbered by position, so inserting one in the middle shifts the value of
		/// every member after it.
		/// </summary>
		Region,

		Os,
		Osx64,
		Appx64,
		//32 or 64 bit OS

		Processors,
		Processor,
		/// <summary>
		/// Manufacturer, Model and UserName are marked above as identifiable information.
		/// </summary>
		Manufacturer,
		Model,


		//System Info
		Version,
		Machine,
		UserName,
		Domain,
		SystemRunTime,
		AppRunTime,

		//Memory
		MemoryWorkingSet,
		MemoryUsed,

		//Directories
		CommandLine,
		CurrentDirectory,
		SystemDirectory,

		//Application Info
		AppVersion,
		AppName,
		AppProduct,
		CustomVersion,
		CustomData,


		//Exception Info
		Message,
		Stack,
		ExceptionSource,
		ExceptionSourceMethod,

		//Log
		Log,

		//Loaded Assemblies
		Assemblies,

		//Screenshot of game at exception
		Screenshot,

		//Crash dump of entire game
		Dump,
	}

	/// <summary>
	/// Enumeration of available cursor types.  Not all platforms will use these, but each platform will make an attempt.
	/// </summary>
	public enum Cursor
	{
		/// <summary>
		/// Values are positional, so add new cursor types after Help to keep the existing numbers
		/// unchanged.
		/// </summary>
		Arrow,
		IBeam,
		Wait,
		Cross,
		UpArrow,
		Size,
		Icon,
		SizeNWSE,
		SizeNESW,
		SizeWE,
		SizeNS,
		SizeAll,
		No,
		Hand,
		Loading,
		Help
	}

	/// <summary>
	/// Enumeration that describes how the Cursor is being input.
	/// </summary>
	public enum CursorInput
	{
		Mouse,
		Controller,
	}

	/// <summary>
	/// Structure for Pixel Location.  Basically made for Lua so you can get access to this info.
	/// </summary>
	public struct PixelLocation
	{
		/// <summary>
		/// The chunk and the index inside it locate the pixel, and WorldPosition gives the same
		/// location in world coordinates.
		/// </summary>
		public PixelChunk Chunk;
		public IntVec2 ChunkIndex;
		/// <summary>
		/// This is an index into the chunk. It is not a coordinate.
		/// </summary>
		public int InnerIndex;
		public IntVec2 WorldPosition;
	};

	public delegate void PixelActionFn();

	/// <summary>
	/// Delegate for a <see cref="IFSM" /> to convert an event into an appropriate <see cref="PixelActionFn">PixelActionFn</see> object.
	/// </summary>
	/// <returns></returns>
	public delegate PixelActionFn GetInteractionThreadedFn<DetailsType>(DetailsType details);

	/// <summary>
	/// Delegate for when an exception is caught from an outside thread is to be rethrown onto the main thread.
	/// </summary>
	public delegate void ExceptionHandlerFn(Exception e);

	/// <summary>
	/// 	Enumeration to control result a frame of animation has.
	/// </summary>
	public enum FrameResult
	{
		/// <summary>
		/// A frame advanced normally.
		/// </summary>
		Advanced,

		/// <summary>
		/// The frame was probably on a freeze or pause frame, and did not advance.
		/// </summary>
		Static,
	}

	/// <summary>
	/// Delegate for the Editor Get command.
	/// </summary>
	/// <returns>The result of the command.</returns>
	public delegate T GetFn<T>();

	/// <summary>
	/// The parameter t weights a against b. The easing functions in this file use a time range of 0
	/// to 1.
	/// </summary>
	public delegate T LerpFn<T>(T a, T b, float t);

	/// <summary>
	/// Handles how to react to async exceptions on load.
	/// </summary>
	public enum RecoveryMode
	{
		/// <summary>
		/// Normally will continue running with active Engine.
		/// </summary>
		RecoverAlways,

		/// <summary>
		/// Recover safely, but crash if a debugger is attached.
		/// </summary>
		RecoverOutOfDebugger,
		
		/// <summary>
		/// Do not attempt to recover anything.
		/// </summary>
		RecoverNever,
	}

	/// <summary>
	/// Delegate for when the engine is reloading resources and needs to reload a resource.
	/// </summary>
	/// <param name="resource">The resource to reload.</param>
	public delegate void ReloadFn(IHandle<Resource> resource);

	/// <summary>
	/// Delegate for loading a resource from a given resource identifier.  Can take the previous version to help speed loading.
	/// </summary>
	/// <param name="identifier">The identifier of the resource to load.</param>
	/// <param name="previous">The previous version of the resource.</param>
	/// <returns>The loaded resource.</returns>
	public delegate IHandle<Resource> ResourceLoadFn(
		ResourceIdentifier identifier, 
		Assets assets,
		IHandle<Resource> previous);

	/// <summary>
	/// Delegate for when a set of resources have changed.  May or may not be called on main thread.
	/// </summary>
	public delegate void ResourcesChangedFn();
	
	/// <summary>
	/// Delegate for the Editor Set command.
	/// </summary>
	/// <param name="value">The value to set.</param>
	public delegate void SetFn<T>(T value);

	/// <summary>
	/// A struct to describe a string in binary that need to be re-written later.
	/// </summary>
	public struct RewritableString
	{
		/// <summary>
		/// How far back in the data stream the length is written.
		/// </summary>
		public int BeforeDataLengthBits;

		/// <summary>
		/// The string value that will be written later.
		/// </summary>
		public string String;
	}

	/// <summary>
	/// Key information to be used in indicating a cursor should be drawn in a certain color at a given time.
	/// </summary>
	public struct ColorKey
	{
		/// <summary>
		/// The color of the cursor.
		/// </summary>
		public Color Color;

		/// <summary>
		/// When to set the color.
		/// </summary>
		public float When;
	}

	/// <summary>
	/// Delegate for validating a resource, whose result will come as an exception from the calls to Validate!
	/// </summary>
	public delegate void ValidateFn();

	/// <summary>
	/// PixelSampler state passed to per-pixel sampler functions.
	/// </summary>
	internal struct PixelSamplerContext
	{
		public PixelGrid Grid;
		public List<Pixel> PixelsOut;
		/// <summary>
		/// Two velocities are carried, one given to the sampler and one from the shape, so the
		/// per-pixel functions can use either.
		/// </summary>
		public Vector2 GivenVelocity, ShapeVelocity;
		public IntVec2 Position;
		public int Team;
	}

	/// <summary>
	/// How strongly an absorber takes in pixels.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum AbsorberMode
	{
		/// <summary>
		/// Unnumbered members take their position as their value. Add new members at the end so
		/// existing values stay the same.
		/// </summary>
		High,
		Low,
	}

	/// <summary>
	/// The mode an activity is running in.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum ActivityMode
	{
		Editor,
		Game,
	}

	/// <summary>
	/// The shape of the area an emitter emits in.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum AreaEmitShape
	{
		Ellipse,
		Rectangle,
	}

	/// <summary>
	/// A 2D axis.
	/// </summary>
	public enum Axis2D
	{
		X,
		Y,
	}

	/// <summary>
	/// How a drawn color is blended with what is beneath it.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum BlendMode
	{
		Additive,
		Subtractive,
		Multiplicative,
		AlphaBlend,
	}

	/// <summary>
	/// The kinds of builds of the game.
	/// </summary>
	[SerializedEnum]
	[Flags]
	public enum BuildType
	{
		/// <summary>
		/// Each kind uses its own bit, so a build description can combine them, for example Steam |
		/// Demo = 6.
		/// </summary>
		Normal = 1,
		Steam = 2,
		/// <summary>
		/// This is the combination Normal | Steam, so it equals 1 | 2 = 3. A test against it with
		/// HasFlag needs both bits set, while a bitwise AND that is nonzero matches either one.
		/// </summary>
		NormalOrSteam = 3,
		/// <summary>
		/// Demo takes the next free bit, 4. Any new kind should take 8 so it does not overlap the
		/// existing bits.
		/// </summary>
		Demo = 4,
	}

	/// <summary>
	/// The matrices computed by a <see cref="ICamera" />.
	/// </summary>
	public struct CameraMatrices
	{
		public Matrix View;
		public Matrix Projection;
		public Matrix ViewProjection;
	}

	/// <summary>
	/// A character position within a text.
	/// </summary>
	public struct CharacterPosition
	{
		public int Character;
		public bool NextLine;
	}

	/// <summary>
	/// How a color is combined with another color.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum ColorMode
	{
		Additive,
		Subtractive,
		Multiplicative,
		Override,
		Ignore,
	}

	/// <summary>
	/// Flags for a <see cref="Composition" />.
	/// </summary>
	[Flags]
	[SerializedEnum]
	public enum CompositionFlags
	{
		/// <summary>
		/// Hidden and NotSaved are independent bits, so a composition can have both (value 3).
		/// </summary>
		None = 0,
		Hidden = 1,
		NotSaved = 2,
	}

	/// <summary>
	/// How the cursor snaps its position.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum CursorSnapMode
	{
		None,
		ToPixels,
		ToCursorSizeAndPixels,
	}

	/// <summary>
	/// Delegate for creating an object of the given type.
	/// </summary>
	/// <param name="type">The type to create.</param>
	/// <returns>The created object.</returns>
	public delegate object CustomCreateFn(Type type);

	/// <summary>
	/// Describes damage being dealt.
	/// </summary>
	public struct DamageInfo
	{
		/// <summary>
		/// Amount is the base damage. Scale is a separate multiplier.
		/// </summary>
		public float Amount;
		public Vector2 SourcePosition;
		public HealthOptions Options;
		public int Team;
		public IHandle<StatusEffectResource> StatusEffect;
		public float Scale;
	}

	/// <summary>
	/// The side a dialog is shown on.
	/// </summary>
	public enum DialogDirection
	{
		None,
		Left,
		Right,
	}

	/// <summary>
	/// Remembers how far a dialog has progressed.
	/// </summary>
	public struct DialogMemory
	{
		public int Line;
		public int Version;
	}

	/// <summary>
	/// Which axes are used when measuring a distance.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum DistanceMode
	{
		Normal,
		Horizontal,
		Vertical,
	}

	/// <summary>
	/// How an <see cref="IDrawn" /> is drawn.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum DrawMode
	{
		AlphaBlended,
		Additive,
		Subtractive,
		Multaplicative,
		AdditiveLight,
		SubtractiveLight,
	}

	/// <summary>
	/// What the feet of a character are currently on.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum FootMode
	{
		NotSet,
		Air,
		Climbing,
		Ground,
		Sliding,
		Swimming,
	}

	/// <summary>
	/// Options when changing health.
	/// </summary>
	public enum HealthOptions
	{
		/// <summary>
		/// This enum has no Flags attribute, so its values are alternatives and are not meant to be
		/// combined.
		/// </summary>
		None,
		AllowRevival,
	}

	/// <summary>
	/// Horizontal alignment.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum HorizontalAlignment
	{
		Left,
		Right,
		Center,
	}

	/// <summary>
	/// Flags describing an interaction.
	/// </summary>
	[Flags]
	public enum InteractionFlags
	{
		/// <summary>
		/// IsCollision and IsSource are independent bits, and an interaction can be both (value 3).
		/// </summary>
		None = 0,
		IsCollision = 1,
		IsSource = 2,
	}

	/// <summary>
	/// The result of an intersection test.
	/// </summary>
	public enum IntersectResult
	{
		Inside,
		Outside,
		Touching,
	}

	/// <summary>
	/// Modifier keys held down.
	/// </summary>
	[Flags]
	public enum KeyModifiers
	{
		/// <summary>
		/// Modifiers combine, so Control | Shift = 3. None is the zero value for a key pressed with
		/// no modifiers.
		/// </summary>
		None = 0,
		Shift = 1,
		Control = 2,
		Alt = 4,
	}

	/// <summary>
	/// The kinds of typed keys.
	/// </summary>
	[Flags]
	public enum KeyTypedModes
	{
		/// <summary>
		/// This enum has no member with the value 0, so its default value matches no named mode.
		/// Check that a value has been assigned before testing its bits.
		/// </summary>
		UnicodeCharacter = 1,
		Special = 2,
	}

	/// <summary>
	/// Whether the mouse is locked.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum MouseLocked
	{
		Unlocked,
		Locked,
		DontCare,
	}

	/// <summary>
	/// Whether the mouse is visible.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum MouseVisibility
	{
		Visible,
		Invisible,
		DontCare,
	}

	/// <summary>
	/// Who owns an object created over the network.
	/// </summary>
	public enum NetworkCreationType
	{
		LocallyOwned,
		LocallyOwnedPlayer,
		Transferable,
	}

	/// <summary>
	/// The types of messages sent over the network.
	/// </summary>
	public enum NetworkMessageType
	{
		/// <summary>
		/// Members have no explicit values, so each one is numbered by its position starting at 0.
		/// Inserting or reordering members changes the number of every member after it.
		/// </summary>
		CreateDoodad,
		DestroyDoodad,
		SyncProperty,
		RequestChunk,
		ReplyChunk,
		UploadChunk,
		LeaveChunk,
		CreatePixelsInChunk,
		DestroyPixelsInChunk,
		StringPool,
	}

	/// <summary>
	/// Describes a pixel created over the network.
	/// </summary>
	public struct NetworkPixelCreateInfo
	{
		/// <summary>
		/// The space is identified by its content name as a string, so the receiving peer can
		/// resolve it without sharing references.
		/// </summary>
		public string SpaceContentName;
		public IntVec2 ChunkIndex;
		public int InnerIndex;
		public string Archetype;
		public Vector2 Velocity;
	}

	/// <summary>
	/// Describes a pixel destroyed over the network.
	/// </summary>
	public struct NetworkPixelDestroyInfo
	{
		/// <summary>
		/// This holds the same location fields as the create info, without an archetype or a
		/// velocity, because a destroy only needs the position.
		/// </summary>
		public string SpaceContentName;
		public IntVec2 ChunkIndex;
		public int InnerIndex;
	}

	/// <summary>
	/// How a notification is shown.
	/// </summary>
	public enum NotifyMode
	{
		Critical,
		ShowToUsers,
		ShowToDevelopers,
		LogOnly,
	}

	/// <summary>
	/// A contact between a pixel body and a pixel.
	/// </summary>
	public struct PixelBodyContact
	{
		public IntVec2 Offset;
		public Vector2 Penetration;
		public IntVec2 PixelPosition;
		public Vector2 WorldPosition;
		public Vector2 LocalPosition;
		public int ShapeIndex;
		public Pixel Pixel;
		public float Restituation;
		public float Friction;
		public TileCollision Collision;
	}

	/// <summary>
	/// How an object collides with pixels.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum PixelCollision
	{
		DeterminedByComponents,
		AlwaysCollide,
		NeverCollide,
		GhostCollide,
	}

	/// <summary>
	/// A condition tested against pixels.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum PixelCondition
	{
		NotTested,
		AnyABC,
		AllABC,
		NotABC,
		Empty,
	}

	/// <summary>
	/// Whether creating a pixel overwrites an existing one.
	/// </summary>
	public enum PixelCreateMode
	{
		AlwaysOverwrite,
		DoNotOverwrite,
	}

	/// <summary>
	/// What a pixel query requires.
	/// </summary>
	public enum PixelQueryMode
	{
		MustFindPixel,
		MustBeEmpty,
		Either,
	}

	/// <summary>
	/// What a pixel sampler does.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum PixelSamplerMode
	{
		Sample,
		Create,
		Destroy,
		Convert,
		Velocity,
		Temperature,
	}

	/// <summary>
	/// Where a pixel sampler samples.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum PixelSamplerTarget
	{
		OtherPosition,
		SelfPosition,
	}

	/// <summary>
	/// The shape of a group of pixels.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum PixelShape
	{
		None,
		SinglePixel,
		Square,
		Circle,
		Custom,
	}

	/// <summary>
	/// How a pixel shape is filled.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum PixelShapeMode
	{
		Filled,
		Random,
	}

	/// <summary>
	/// Delegate for updating a pixel.
	/// </summary>
	public delegate void PixelUpdateFn(PixelUpdateInfo info);

	/// <summary>
	/// How pixels are used.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum PixelUseMode
	{
		Solid,
		Spray,
		Projectile,
	}

	/// <summary>
	/// The result of querying for a player.
	/// </summary>
	public struct PlayerQueryResult
	{
		/// <summary>
		/// The distance is returned together with the player so callers do not recompute it.
		/// </summary>
		public Doodad Player;
		public float Distance;
	}

	/// <summary>
	/// Whether power continues to spread.
	/// </summary>
	public enum PowerResult
	{
		ContinueSpreading,
		Handled,
	}

	/// <summary>
	/// Delegate for parsing a primitive from a string.
	/// </summary>
	public delegate T PrimitiveFromString<T>(string value, T defaultValue, object context);

	/// <summary>
	/// Delegate for writing a primitive to a string.
	/// </summary>
	public delegate string PrimitiveToString<T>(T value);

	/// <summary>
	/// Whether something was added or removed in a <see cref="RefreshInfo" />.
	/// </summary>
	public enum RefreshAction
	{
		Added,
		Removed,
	}

	/// <summary>
	/// Where the change in a <see cref="RefreshInfo" /> came from.
	/// </summary>
	public enum RefreshContext
	{
		Sibling,
		You,
		Remote,
		ParentComponent,
		ParentComposition,
	}

	/// <summary>
	/// Flags controlling serialization.
	/// </summary>
	[Flags]
	public enum SerialFlags
	{
		/// <summary>
		/// Binary and IgnoreNames combine freely. None (0) is the default for flags that are not
		/// set.
		/// </summary>
		None = 0,
		Binary = 1,
		IgnoreNames = 2,
	}

	/// <summary>
	/// Whether a serializer is reading or writing.
	/// </summary>
	public enum SerialMode
	{
		Reading,
		Writing,
	}

	/// <summary>
	/// Special keys used when typing.
	/// </summary>
	public enum SpecialKey
	{
		NewLine,
		Backspace,
		Delete,
		Tab,
		Left,
		Right,
		Up,
		Down,
		Home,
		End,
		PageDown,
		PageUp,
	}

	/// <summary>
	/// Directions a sprite repeats in.
	/// </summary>
	[Flags]
	[SerializedEnum]
	public enum SpriteRepeatDirections
	{
		/// <summary>
		/// Directions are separate bits, so Right | Left = 3 means the sprite repeats both ways
		/// horizontally. None being 0 means no repetition.
		/// </summary>
		None = 0,
		Right = 1,
		Left = 2,
		Up = 4,
		/// <summary>
		/// Add any new direction at 16 or higher. A value that is not a power of two would overlap
		/// the existing directions.
		/// </summary>
		Down = 8,
	}

	/// <summary>
	/// The result of a streamed read or write.
	/// </summary>
	public enum StreamedResult
	{
		Success,
		FileDoesNotExist,
		FailedFileIO,
		FailedSerailization,
	}

	/// <summary>
	/// The result of a sweep.
	/// </summary>
	public struct SweepResult
	{
		/// <summary>
		/// Requested is the offset that was asked for, NonPenetrating is how far the body can move
		/// without overlapping, and Penetrating is the first offset that overlaps.
		/// </summary>
		public IntVec2 RequestedOffset;
		public IntVec2 NonPenetratingOffset;
		public IntVec2 PenetratingOffset;
		public bool Collided;
	}

	/// <summary>
	/// Whether something is cold or hot.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum TemperatureMode
	{
		/// <summary>
		/// There are only two values, so a temperature is either cold or hot with nothing in
		/// between.
		/// </summary>
		Cold,
		Hot,
	}

	/// <summary>
	/// Effects applied to text.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum TextEffect
	{
		None,
		Uppercase,
		Lowercase,
	}

	/// <summary>
	/// How a tile collides.
	/// </summary>
	public enum TileCollision
	{
		/// <summary>
		/// Members are ordered from least to most solid.
		/// </summary>
		NotCollidable,
		TemporaryGhost,
		Ghost,
		Collidable,
	}

	/// <summary>
	/// The comparison a trigger makes between A and B.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum TriggerCondition
	{
		/// <summary>
		/// Equal and NotEqual keep the low values so they stay distinct from the ordered and string
		/// comparisons below.
		/// </summary>
		Equal = 0,
		NotEqual = 1,
		/// <summary>
		/// The hundreds digit groups the comparisons: 100 to 106 test A against B, and 200 to 206
		/// are the same tests with the operands swapped. For example, 102 (A greater than B) and
		/// 202 (B greater than A) differ only in which operand comes first.
		/// </summary>
		AIsLessThanB = 100,
		AIsLessOrEqualToB = 101,
		AIsGreaterThanB = 102,
		AIsGreaterOrEqualToB = 103,
		AStartsWithB = 104,
		AEndsWithB = 105,
		AContainsB = 106,
		/// <summary>
		/// Keep each 2xx value equal to its 1xx counterpart plus 100 so the two blocks stay
		/// aligned.
		/// </summary>
		BIsLessThanA = 200,
		BIsLessOrEqualToA = 201,
		BIsGreaterThanA = 202,
		BIsGreaterOrEqualToA = 203,
		BStartsWithA = 204,
		BEndsWithA = 205,
		BContainsA = 206,
	}

	/// <summary>
	/// Vertical alignment.
	/// </summary>
	[SerializedEnum]
	[PropertyEnum]
	public enum VerticalAlignment
	{
		Top,
		Bottom,
		Center,
		/// <summary>
		/// TrueCenter is kept as a separate value from Center, so the two alignments are not
		/// interchangeable.
		/// </summary>
		TrueCenter,
	}
}
