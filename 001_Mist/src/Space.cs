using System.Collections.Generic;

namespace Mist
{
  /// <summary>
  /// We pass in the activity to this context so that the created space can be
  /// added to the list of spaces. Often when deserializing doodads of a space,
  /// we need to know the activity so we can properly create and setup the space.
  /// </summary>
  public class SpaceContext : CloneableResourceContext<Space>
  {
    /// <summary>
    /// The activity the loaded space is added to, and used to create its doodads.
    /// </summary>
    public Activity Activity;
  }
  public class Space : ActionComposition, IEngineReference, IActivityReference,IFromDataResource<Space>
  {
    public static class Events
    {
      public static readonly Event<SpaceUpdateEvent> Update = new Event<SpaceUpdateEvent>(false);
      public static readonly Event<SpaceUpdateEvent> PostUpdate = new Event<SpaceUpdateEvent>(false);
    }

    /// <summary>
    /// This is set specially in the constructor. We basically take this
    /// if the space is an archetype instance. We do it this way to avoid
    /// giving CloneableResources an following reference to a parent.
    /// </summary>
    public IHandle<CloneableResource<Space>> Archetype
    {
      get;
      set;
    }
    /// <summary>
    /// The last update that the space had
    /// </summary>
    public SpaceUpdateEvent LastUpdate = new SpaceUpdateEvent();
    public Activity ParentActivity;
    private float TimeScaleInternal;

    [Property]
    public bool Paused = false;
    [Property]
    public bool AllowPausing;
    [Property]
    public float TimeScale
    {
      get
      {
        // Pausing only takes effect when AllowPausing is set; it does not change the stored scale.
        if (Paused && AllowPausing)
          return 0.0f;

        return TimeScaleInternal;
      }
      set
      {
        TimeScaleInternal = value;
      }
    }

    public DoodadList Doodads;
    LinkedListNode<Space> Link = null;

    public Engine Engine
    {
      get
      {
        return ParentActivity.ParentEngine;
      }
    }
    public Activity Activity
    {
      get
      {
        return ParentActivity;
      }
    }

    public delegate void AllObjectsLoadedFn(Space space);
    public event AllObjectsLoadedFn AllObjectsLoaded;

    public float ScaledTimeAlive
    {
      get;
      private set;
    }
    public float UnscaledTimeAlive
    {
      get;
      private set;
    }
    public float TrueTimeAlive
    {
      get;
      private set;
    }
    public int Frame
    {
      get;
      private set;
    }

    [Property] public bool UseFixedFrameTime;
    [Property] public float FixedFrameTime;
    [Property] public float MaxFrameTime;

    /// <summary>
    /// Runs once per engine frame. A paused space skips the whole update, including the Frame count
    /// and the time totals.
    /// </summary>
    void OnFrameUpdate(EngineUpdateEvent e)
    {
      if (Paused && AllowPausing)
        return;

      int frame = ++Frame;

      float frameTime = e.FrameTime;
      // Large frame times are capped; with the default 1/30 limit, a 0.1 s stall is simulated as
      // 0.0333 s. TrueFrameTime keeps the real value.
      if (frameTime > MaxFrameTime) frameTime = MaxFrameTime;

      SpaceUpdateEvent data = new SpaceUpdateEvent();
      data.Frame = frame;

      data.TrueFrameTime = e.FrameTime;
      data.UnscaledFrameTime = frameTime;
      data.ScaledFrameTime = frameTime * TimeScale;

      data.TrueTimeAlive = TrueTimeAlive;
      data.UnscaledTimeAlive = UnscaledTimeAlive;
      data.ScaledTimeAlive = ScaledTimeAlive;

      // With fixed frame time on (the default), the real frame length is replaced, so a replay is
      // identical whatever the frame rate.
      if (UseFixedFrameTime)
      {
        data.UnscaledFrameTime = FixedFrameTime;
        data.ScaledFrameTime = FixedFrameTime * TimeScale;
      }

      // Actions run before the Update events, using the same scaled time.
      Actions.Run(data.ScaledFrameTime);

      LastUpdate = data;

      SendEvent(this, Events.Update, data);
      SendEvent(this, Events.PostUpdate, data);

      // Totals grow after the events, so handlers see the time before this frame.
      TrueTimeAlive += e.FrameTime;
      UnscaledTimeAlive += data.UnscaledFrameTime;
      ScaledTimeAlive += data.ScaledFrameTime;
    }

    public override void Destroy()
    {
      if (IsAlive)
      {
        // Doodads are destroyed before the space leaves the activity's list.
        Doodads.DestroyAll();
        Link.SafeUnlink();
        base.Destroy();
      }
    }
    public Doodad Create(IHandle<CloneableResource<Doodad>> doodadResource)
    {
      DoodadContext context = new DoodadContext();
      context.Space = this;
      context.Parent = null;
      context.Doodads = Doodads;

      return doodadResource.Value.CreateInstance(context);
    }
    public bool Save()
    {
      return Engine.Get<Assets>().SaveDataType<Space>(this);
    }

    /// <summary>
    /// Convenience function to find a child doodad by their path of names.
    /// </summary>
    public Doodad FindDoodadByNames(params string[] names)
    {
      return Doodads.FindChildByNames(names);
    }
    /// <summary>
    /// Finds a doodad directly by a given name. This operation is fast.
    /// </summary>
    /// <param name="name">The name of the doodad to find.</param>
    /// <returns>The doodad. NULL if it does not exist.</returns>
    public Doodad FindDoodadByName(string name)
    {
      return Doodads.FindChildByName(name);
    }

    long GuidCounter = 0;

    /// <summary>
    /// Generates a unique id number that we can use for remote composition
    /// identification in networked games.
    /// </summary>
    public long GenerateGuid()
    {
      // Ids count up from 0 for each space and are not stored by Serialize.
      long guid = GuidCounter;
      ++GuidCounter;

      return guid;
    }
    public override void Serialize(SerialStream serializer)
    {
      if (serializer.Mode == SerialMode.Reading)
      {
        // When reading, the top of the context stack must be a SpaceContext; the space joins its
        // activity and the engine update here.
        SpaceContext ctx = (SpaceContext)serializer.ContextStack.Peek();

        ParentActivity = ctx.Activity;
        Archetype = ctx.Archetype;
        Link = new LinkedListNode<Space>(this);

        ParentActivity.Spaces.AddLast(Link);

        ConnectTo<EngineUpdateEvent>(Engine, Mist.Engine.Events.FrameUpdate, OnFrameUpdate);
      }

      // All-read/write members
      serializer.Member("TimeScale", ref TimeScaleInternal, 1.0f);
      serializer.Member("AllowPausing", ref AllowPausing, true);

      // Defaults: fixed frame time on at 1/60 s, frame time capped at 1/30 s, time scale 1,
      // pausing allowed.
      serializer.Member("UseFixedFrameTime", ref UseFixedFrameTime, true);
      serializer.Member("FixedFrameTime", ref FixedFrameTime, 1.0f / 60.0f);
      serializer.Member("MaxFrameTime", ref MaxFrameTime, 1.0f / 30.0f);
      
      ScaledTimeAlive = serializer.Property("ScaledTimeAlive", ScaledTimeAlive, 0.0f);
      UnscaledTimeAlive = serializer.Property("UnscaledTimeAlive", UnscaledTimeAlive, 0.0f);
      TrueTimeAlive = serializer.Property("TrueTimeAlive", TrueTimeAlive, 0.0f);

      Frame = serializer.Property("Frame", Frame, 0);

      // Base serializes components and actions
      base.Serialize(serializer);

      // Serialize root doodads
      DoodadContext doodadCtx = new DoodadContext();
      doodadCtx.Space = this;
      doodadCtx.Doodads = null;
      doodadCtx.Parent = null;

      // The context goes on the stack so each doodad read attaches to this space; DoodadList also
      // sets Doodads from it.
      serializer.ContextStack.Push(doodadCtx);

      serializer.Member("Doodads", ref Doodads, new DoodadList());

      serializer.ContextStack.Pop();

      // The handlers run once, after all doodads are read, and then the event is cleared so they
      // never fire again.
      if (serializer.Mode == SerialMode.Reading && AllObjectsLoaded != null)
      {
        AllObjectsLoaded(this);
        AllObjectsLoaded = null;
      }
    }
  }
}
