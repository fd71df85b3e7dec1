using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Mist
{
	public class EngineUpdateEvent : BaseEvent<EngineUpdateEvent>
	{
		public Int32 Frame;
		public Single FrameTime;
		public Single TimeAlive;
	}

	public class FpsEvent : BaseEvent<FpsEvent>
	{
		public Single FramesPerSecond;
		public Int32 Frame;
		public Single TimeAlive;
	}
	/// <summary>
	/// Each construction overwrites the static Instance and makes the constructing thread the main
	/// thread.
	/// </summary>
	public class Engine : ActionComposition, IEngineReference
	{
		public static class Events
		{
			public static readonly Event<EngineUpdateEvent> Update = new Event<EngineUpdateEvent>(false);
			public static readonly Event<EngineUpdateEvent> Draw = new Event<EngineUpdateEvent>(false);
			public static readonly Event<EngineUpdateEvent> FrameUpdate = new Event<EngineUpdateEvent>(false);
			public static readonly Event<FpsEvent> FpsUpdated = new Event<FpsEvent>(false);
			public static readonly Event<EmptyEvent> StopGame = new Event<EmptyEvent>(false);
		}

		/// <summary>
		/// Managed thread IDs are positive, so IsMainThread is false until an Engine has been
		/// constructed.
		/// </summary>
		private static Int32 MainThreadId = -1;

		public static Engine Instance;

		public MistGame Owner { get; private set; }
		public Boolean IsRunning { get; private set; }

		public static bool IsMainThread
		{
			get
			{
				return Thread.CurrentThread.ManagedThreadId == MainThreadId;
			}
		}
		public static void RequireMainThread()
		{
			if (!IsMainThread)
			{
				throw new Exception("This function was supposed to be invoked by the main thread only");
			}
		}

		Engine IEngineReference.Engine 
		{ 
			get
			{
				return this;
			}
		}

		public Single TimeAlive { get; private set; }
		public Int32 Frame { get; private set; }
		public Single FramesPerSecond { get; private set; }
		public Single FrameTime { get; private set; }


		public LinkedList<Activity> Activities = new LinkedList<Activity>();
		public ThreadedDelegateExecutor ThreadedEvents = new ThreadedDelegateExecutor();
		public Dictionary<Object, HashSet<String>> PerFrameObjectTags = new Dictionary<object, HashSet<string>>();
		EngineUpdateEvent LastUpdate = new EngineUpdateEvent();

		public Engine()
		{
			Instance = this;
			ThreadedEvents.QueueThreadedDelegate(DebugEx.EarlyNotices.ExecuteAllPending);
			MainThreadId = Thread.CurrentThread.ManagedThreadId;
			IsRunning = true;
		}

		public override void Destroy()
		{
			if (IsAlive)
			{
				// Iterates a copy so the list can change while activities are destroyed.
				foreach (var act in Activities.ToArray())
				{
					act.Destroy();
				}
				base.Destroy();
			}
		}

		Single SecondCounter = 0;
		Int32 FramesPerSecondCount = 0;

		public void Update(Single frameTime)
		{
			// Delegates queued from other threads run first, so this frame's handlers see their
			// effects.
			ThreadedEvents.ExecuteAllPending();

			FrameTime = frameTime;


			// Whole seconds are removed and the fraction is kept. Example: 1.02 s with 60 frames
			// gives 60 FPS and leaves 0.02. A 2.5 s window with 61 frames gives 30.5 FPS and
			// leaves 0.5.
			SecondCounter += frameTime;
			if (SecondCounter > 1)
			{
				var removed = (Int32)SecondCounter;
				FramesPerSecond = (Single)FramesPerSecondCount / removed;
				var fpsupdated = new FpsEvent();
				fpsupdated.Frame = Frame;
				fpsupdated.TimeAlive = TimeAlive;

				fpsupdated.FramesPerSecond = FramesPerSecond;
				this.SendEvent(this, Events.FpsUpdated, fpsupdated);

				FramesPerSecondCount = 0;
				SecondCounter -= removed;
			}
			// The current frame is counted after the check, so it falls in the next window.
			FramesPerSecondCount++;

			TimeAlive += frameTime;

			var eventargs = new EngineUpdateEvent();
			eventargs.Frame = Frame;
			eventargs.TimeAlive = TimeAlive;
			eventargs.FrameTime = frameTime;
			

			// Order per frame: Update, then actions, then FrameUpdate, all sharing one event
			// object.
			this.SendEvent(this, Events.Update, eventargs);

			Actions.Run(frameTime);

			this.SendEvent(this, Events.FrameUpdate, eventargs);

			// Draw resends this object. Before the first Update it holds zero defaults.
			LastUpdate = eventargs;

			Frame++;
			// Tags last only until the end of the frame that added them.
			PerFrameObjectTags.Clear();
		}

		public bool IsPerFrameObjectTagPresent(Object obj, string tag)
		{
			HashSet<string> set;
			if (PerFrameObjectTags.TryGetValue(obj, out set))
			{
				return set.Contains(tag);
			}
			return false;
		}

		public void AddPerFrameObjectTag(Object obj, string tag)
		{
			HashSet<string> set;
			if (!PerFrameObjectTags.TryGetValue(obj, out set))
			{
				set = new HashSet<string>();
				PerFrameObjectTags.Add(obj, set);
			}
			set.Add(tag);
		}

		public void Draw()
		{
			this.SendEvent(this, Events.Draw, LastUpdate);
		}

		public override void Serialize(SerialStream serializer)
		{
			// The top of ContextStack must be an EngineContext, otherwise the cast throws.
			var context = (EngineContext)serializer.ContextStack.Peek();
			Owner = context.Owner;

			base.Serialize(serializer);
		}

		public void Shutdown()
		{
			// Only clears the flag; nothing is stopped here.
			IsRunning = false;
		}
	}
}
