using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
	/// <summary>
	/// An object that is potentially associated with an <see cref="Activity" />.
	/// This interface is used in place of accessing an activity directly.
	/// </summary>
	public interface IActivityReference
	{
		Activity Activity {get; }
	}

	/// <summary>
	/// The camera interface, which can compute matrices based on a given aspect ration.
	/// </summary>
	public interface ICamera
	{
		/// <summary>
		/// The aspect ratio is width divided by height, for example 1920 / 1080 ≈ 1.78.
		/// </summary>
		CameraMatrices ComputeMatrices(float aspectRatio);

		/// <summary>
		/// When this is true, the camera wants its output aligned to whole pixels.
		/// </summary>
		bool SnapToPixels {get; }
	}

	/// <summary>
	/// Handles a message that has state of <see cref="BadState" />.
	/// </summary>
	public delegate void BadStateFn(Exception exception, bool firstTime, string[] clues);

	/// <summary>
	/// Interface that allows an object to support chunk transfer between client/servers.
	/// </summary>
	public interface IChunkTransfer
	{
		void UpdateChunkTransfer();
	}

	/// <summary>
	/// Interface to resources that are a handled object.
	/// </summary>
	/// <typeparam name="T">The wrapped type.</typeparam>
	public interface IHandle<out T>
	{
		/// <summary>
		/// T is covariant because of "out", so a handle of a derived type can be used where a
		/// handle of its base type is expected.
		/// </summary>
		T Value {get; }
	}

	/// <summary>
	/// Resource interface that is not used unless IInitializeAfterSerialization is implemented too.
	/// Provides the archetype handle for the resource.
	/// </summary>
	/// <typeparam name="CreatedType">The created from data resource type.</typeparam>
	public interface IFromDataResource<CreatedType>
		where CreatedType :
			class,
			ISerialized,
			IFromDataResource<CreatedType>
	{
		/// <summary>
		/// The constraint requires CreatedType to implement this interface for itself, so the
		/// archetype handle always clones the same type.
		/// </summary>
		IHandle<CloneableResource<CreatedType>> Archetype {get; set; }
	}

	/// <summary>
	/// Interface for all 2D display resources, which includes advancement, animation states, and attachment points.
	/// </summary>
	public interface IDisplay2DResource
	{
		/// <summary>
		/// Advance updates the state in place and appends any display events it produces to
		/// eventsOut. The caller owns that list.
		/// </summary>
		void Advance(ref Display2DState state, List<DisplayEvent> eventsOut);

		/// <summary>
		/// The source rectangle depends on the current animation state, which is why it takes the
		/// state.
		/// </summary>
		Rectangle GetSourceRect(ref Display2DState state);

		Texture2D Texture {get; }

		Vector2 Dimensions {get; }

		/// <summary>
		/// Gets the total amount of time required to loop the entirety of this resource.
		/// </summary>
		/// <value>
		/// The total time.
		/// </value>
		float TotalTime {get; }


		/// <summary>
		/// Given the current display state, returns the attachment point for the given color within the source rect, if it exists.
		/// </summary>
		/// <param name="state">The current state.</param>
		/// <param name="searchColor">Color of the search.</param>
		/// <returns></returns>
		Vector2? GetAttachmentPoint(ref Display2DState state, Color searchColor);
	}

	/// <summary>
	/// Interface for all data that can be drawn in the drawing pipeline.
	/// </summary>
	public interface IDrawn
	{
		void Draw(ref DrawInfo info);

		/// <summary>
		/// Priority is the value that was set. GeneratedPriority is a separate value exposed
		/// alongside it.
		/// </summary>
		int Priority {get; }

		int GeneratedPriority {get; }

		float LayerDepth {get; }

		bool Visible {get; }

		bool Active {get; }

		bool OnlyInEditor {get; }

		/// <summary>
		/// Each drawn object carries its own linked-list node, so it can be removed from the draw
		/// list without a search.
		/// </summary>
		LinkedListNode<IDrawn> Link {get; }

		DrawMode Mode {get; }
	}

	/// <summary>
	/// An object that has an <see cref="Mist.Engine" />.
	/// </summary>
	public interface IEngineReference
	{
		Engine	Engine {get; }
	}
	
	/// <summary>
	/// Interface that works with <see cref="Composition" />
	/// to provide data when an owning composition/component has changes to
	/// direct parent, remote parent, or children.
	/// </summary>
	public interface IHandleable<T>
	{
		IHandle<T> Handle { get; }
	}

	/// <summary>
	/// Practically just a delegate for a message of type <see cref="RefreshInfo" />,
	/// sent by <see cref="Composition" /> to direct components of a remote change.
	/// </summary>
	public delegate void RefreshHandlesDelegate(RefreshInfo info);

	/// <summary>
	/// Used by <see cref="Composition" /> to describe how and why <see cref="IHandleable" /> are updated.
	/// </summary>
	public struct RefreshInfo
	{
		/// <summary>
		/// Action and Context together tell the receiver what changed and where. ParentDistance
		/// gives how many levels up the change happened.
		/// </summary>
		public RefreshAction Action;
		public RefreshContext Context;
		public Composition Composition;
		public int ParentDistance;
	}

	/// <summary>
	/// Practically just a delegate for a message of type <see cref="HandleDelegate" />,
	/// sent by <see cref="Composition" /> upon <see cref="Component" /> initialization.
	/// </summary>
	public delegate void HandleDelegate<T>(T component);

	/// <summary>
	/// Object that is initialized after it has been serialized.
	/// </summary>
	public interface IInitializeAfterSerialization
	{
		void Initialize();
	}

	/// <summary>
	/// An interface for objects tester for a given tag.
	/// Cannot be enumerated.
	/// </summary>
	public interface ITagTester
	{
		/// <summary>
		/// There are two overloads, one for exact tag strings and one for regular-expression
		/// matches.
		/// </summary>
		bool HasTag(string tag);
		bool HasTag(Regex tag);
	}

	/// <summary>
	/// Interface for an object that has time to live.
	/// </summary>
	public interface ILifespan
	{
		bool IsAlive {get; }
	}

	/// <summary>
	/// An interface that "pixel objects" can use to do their own logic when intersecting with pixels.
	/// </summary>
	public interface IObjectCollider
	{
		void OnObjectCollision(ObjectPixelCollision e);
	}

	/// <summary>
	/// Provides a direction vector to objects that can read from a serialized vector, tuned for pixels.
	/// </summary>
	public interface IPixelDirection
	{
		[Property]
		void InitializeWithDirection(Vector2 vector);
		Vector2 DirectionWithMagnitude {get; }
	}

	/// <summary>
	/// Interface that can be applied to pixel shape objects and return info about them.
	/// </summary>
	public interface IPixelInfo
	{
		string GetInfo(HashSet<Type> handledTypes);
	}

	/// <summary>
	/// Delegate that allows a method to invoke a called stream after the called method returns.
	/// As to avoid mutex lock starvation inside the calling method!
	/// </summary>
	/// <param name="obj">The given object called with.</param>
	/// <returns>Object to be deserialized the requested type.</returns>
	public delegate ISerialized GetSerializerFn(object obj);

	/// <summary>
	/// An interface implemented by all assets to indicate 
	/// they can be serialized.
	/// </summary>
	public interface ISerialized
	{
		/// <summary>
		/// One Serialize method serves both reading and writing. The stream's mode decides which
		/// one happens.
		/// </summary>
		void Serialize(SerialStream serializer);
	}

	/// <summary>
	/// Resource interface for defining a sound resource.
	/// </summary>
	public interface ISoundResource
	{
		/// <summary>Creates an instance of the sound.</summary>
		SoundInstance CreateInstance(SoundActivity activity, SoundSpace space, SoundEmitter2D emitter);
		
		float BaseVolume {get; }
	}

	/// <summary>
	/// An interface objects can implement when a <see cref="Mist.Space">Space</see>
	/// is directly linked to the object, such as for Components, Compositions, and Gameplay Layers.
	/// </summary>
	public interface ISpaceReference
	{
		Space Space {get; }
	}
	
	/// <summary>
	/// Additional controls over the window.
	/// </summary>
	public interface IWindow
	{
		/// <summary>
		/// Subscribers are notified through this event when the window is resized.
		/// </summary>
		event WindowResize Resize;

		IntPtr Handle { get; }
		Rectangle ClientArea { get; }
		
		IntPtr CreateSubWindow();
		void DestroySubWindow(IntPtr window);

		bool Visible {get; set; }
		string Title {get; set; }
	}
}
