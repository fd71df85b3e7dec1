namespace Mist
{
  using System;
  using System.Collections.Generic;
  using System.Threading;
  using Microsoft.Xna.Framework;

  /// <summary>The absorber details.</summary>
  public class AbsorbInteractionDetails
  {
    /// <summary>The old absorbance percent</summary>
    public float OldAbsorbPercent;

    /// <summary>The new absorb percent.</summary>
    public float NewAbsorbPercent;

    /// <summary>The was distributed.</summary>
    public bool WasDistributedToThisFrame;

    /// <summary>The rand.</summary>
    public FastRandom Rand;

    /// <summary>
    /// The grid.
    /// </summary>
    public PixelGrid Grid;
  }

  /// <summary>
  /// The pixel absorber component.
  /// </summary>
  public class PixelAbsorber : PixelIntrusiveBase<PixelAbsorber>
  {
    /// <summary>
    /// Gets or sets the type to absorb.
    /// </summary>
    [Property]
    public IHandle<CloneableResource<Pixel>> TypeToAbsorb;

    /// <summary>
    /// Gets or sets the absorb surface probability.
    /// </summary>
    [Property]
    public float AbsorbSurfaceProbability;

    /// <summary>
    /// Gets or sets the absorb distribute probability.
    /// </summary>
    [Property]
    public float AbsorbDistributeProbability;

    /// <summary>
    /// Gets or sets the absorbance.
    /// </summary>
    [Property]
    public float Absorbance;

    /// <summary>Gets or sets the decay.</summary>
    [Property]
    public float Decay
    {
      get
      {
        return this.DecayInternal;
      }
      set
      {
        // Negative decay is clamped to zero, so decay can never fill an absorber.
        if (value < 0)
        {
          value = 0;
        }

        this.DecayInternal = value;
      }
    }

    /// <summary>
    /// The decay internal.
    /// </summary>
    private float DecayInternal;

    /// <summary>
    /// Gets or sets the decay variance.
    /// </summary>
    [Property]
    public float DecayVariance;

    /// <summary>
    /// Gets or sets the distribution distance.
    /// </summary>
    [Property]
    public int DistributionDistance;

    /// <summary>
    /// Gets or sets the distribution scale.
    /// </summary>
    [Property]
    public float DistributionScale
    {
      get
      {
        // The scale is clamped to zero or above. The distributed share is Math.Pow(scale,
        // distance), so a negative scale would flip sign from one step to the next.
        return this.DistributionScaleInternal;
      }
      set
      {
        if (value < 0)
        {
          value = 0;
        }

        this.DistributionScaleInternal = value;
      }
    }

    /// <summary>
    /// The distribution scale internal.
    /// </summary>
    private float DistributionScaleInternal;

    /// <summary>
    /// Gets or sets the absorbed amount.
    /// </summary>
    [Property]
    public float AbsorbedAmount;

    /// <summary>
    /// Gets the absorbed percent.
    /// </summary>
    public float AbsorbedPercent
    {
      get
      {
        // The percent is clamped to the range 0 to 1. If Absorbance is 0 the division yields
        // infinity or NaN rather than throwing.
        return MathHelper.Clamp(this.AbsorbedAmount / this.Absorbance, 0, 1);
      }
    }

    /// <summary>
    /// Gets or sets the sound.
    /// </summary>
    [Property]
    [Nullable]
    public IHandle<PixelSoundEventResource> Sound;

    /// <summary>
    /// Gets or sets the last abosrb percent.
    /// </summary>
    internal float LastAbsorbedPercent;

    /// <summary>
    /// The registry
    /// </summary>
    public InteractionRegistry<AbsorbInteractionDetails> Registry;

    /// <summary>
    /// The interaction handler
    /// </summary>
    private PixelInteractionHandler<PixelInteractionDetails> InteractionHandler;

    /// <summary>
    /// The pixel update order
    /// </summary>
    public const float PixelUpdateOrder = 7;

    /// <summary>The get info.</summary>
    /// <param name="handledTypes">The handled types.</param>
    /// <returns>The GetInfo <see cref="string"/>.</returns>
    public override string GetInfo(HashSet<Type> handledTypes)
    {
      return "Absorbs " + this.TypeToAbsorb.Value.Identifier.FriendlyNameWithSpaces;
    }

    /// <summary>The initialize.</summary>
    public override void Initialize()
    {
      base.Initialize();

      this.InteractionHandler = this.Pixel.Registry.AddInteractionHandler(this.GetInteractionThreaded);
    }

    /// <summary>The destroy.</summary>
    public override void Destroy()
    {
      base.Destroy();

      this.Pixel.Registry.RemoveInteractionHandler(this.InteractionHandler);
    }

    /// <summary>The get performance cost.</summary>
    /// <returns>The GetPerformanceCost <see cref="float"/>.</returns>
    public override float GetPerformanceCost()
    {
      return 5.0f;
    }

    /// <summary>
    /// Updates the absorber.
    /// </summary>
    /// <param name="wasDistributedTo">
    /// If this is being called to simulate dispersion.
    /// </param>
    /// <returns>
    /// A list of UI thread actions to perform.
    /// </returns>
    public List<PixelActionFn> Update(bool wasDistributedTo)
    {
      var rand = this.Pixel.Rand;

      // When the percent has changed, or the absorber was just distributed to, listeners are
      // notified and no decay happens on this call.
      var dirtyAmount = this.AbsorbedPercent != this.LastAbsorbedPercent;
      dirtyAmount |= wasDistributedTo;

      if (dirtyAmount)
      {
        var absorberDetails = new AbsorbInteractionDetails
                                                 {
                                                   OldAbsorbPercent = this.LastAbsorbedPercent,
                                                   NewAbsorbPercent = this.AbsorbedPercent,
                                                   WasDistributedToThisFrame = wasDistributedTo,
                                                   Rand = rand,
                                                   Grid = this.Grid
                                                 };

        // Handlers are called in random order so that no single listener consistently acts first.
        var shuffler = new IndexList(rand, this.Registry.Count);
        var actionList = new List<PixelActionFn>();
        while (shuffler.Count > 0)
        {
          var i = shuffler.PopRandomIndex();
          var action = this.Registry.InteractionHandlers[i].GetInteractionCallback(absorberDetails);
          if (action != null)
          {
            actionList.Add(action);
          }
        }

        this.LastAbsorbedPercent = this.AbsorbedPercent;

        return actionList;
      }
      else
      {
        // The decay drawn from the variance is floored at zero, so a single sample can never add
        // to the amount.
        this.AbsorbedAmount -= Math.Max(rand.Variance(this.Decay, this.DecayVariance), 0);
        if (this.AbsorbedAmount < 0)
        {
          this.AbsorbedAmount = 0;
          // When the amount hits empty, the list is refreshed on the main thread so the absorber
          // can move to the inactive list.
          return new List<PixelActionFn> { () =>
                                             {
                                               if (!ObjectLife.IsAlive(this)) return;
                                               this.UpdateList();
                                             } };
        }
      }

      return null;
    }

    /// <summary>The pixel update.</summary>
    /// <param name="info">The info.</param>
    private static void PixelUpdate(PixelUpdateInfo info)
    {
      var chunk = info.Chunk;
      // Sources, meaning absorbers that have just absorbed a pixel, are distributed first and to
      // completion, before this frame's decay pass.
      UpdateAbsorbSources(chunk, info.Grid);
      info.Grid.UpdateList(chunk, chunk.AbsorbActiveList, info.FrameTime, UpdateAbsorbThread);
    }

    /// <summary>
    /// The update absorb sources.
    /// </summary>
    /// <param name="chunk">
    /// The chunk.
    /// </param>
    /// <param name="grid">
    /// The grid.
    /// </param>
    private static void UpdateAbsorbSources(PixelChunk chunk, PixelGrid grid)
    {
      if (chunk.AbsorbSources.Count == 0)
      {
        return;
      }

      var everything = new List<AbsorbSourceContext>();
      everything.Capacity = chunk.AbsorbSources.Count;
      for (var i = 0; i < chunk.AbsorbSources.Count; i++)
      {
        var source = chunk.AbsorbSources[i];
        if (!ObjectLife.IsAlive(source))
        {
          continue;
        }

        var sourceContext = new AbsorbSourceContext();
        sourceContext.Source = source;
        // Each job gets its own random generator seeded from the grid's generator, so jobs never
        // share random state across threads.
        sourceContext.Rand.Seed = grid.Rand.NextInt32();
        sourceContext.Chunk = chunk;
        everything.Add(sourceContext);
      }

      if (everything.Count == 0)
      {
        return;
      }

      // The new count must equal the number of queued jobs, because Wait returns only after
      // every job has signalled. It is a new countdown, as in PixelGrid.UpdateList.
      grid.JobSync = new CountdownEvent(everything.Count);
      for (var i = 0; i < everything.Count; i++)
      {
        var sourceContext = everything[i];
        System.Threading.ThreadPool.QueueUserWorkItem(UpdateAbsorbSourceThread, sourceContext);
      }

      grid.JobSync.Wait();

      // Sources are cleared only after all jobs have finished. A job's actions may add new
      // sources, and those are handled on the next update.
      chunk.AbsorbSources.Clear();

      for (var i = 0; i < everything.Count; i++)
      {
        // Actions run on this thread, one source after another, in the order the sources were
        // listed.
        var fns = everything[i].CheckedMainThreadActions;
        for (int count = fns.Count, j = 0; j < count; j++)
        {
          fns[j]();
        }
      }
    }

    /// <summary>
    /// The update absorb source thread.
    /// </summary>
    /// <param name="threadContext">
    /// The thread context.
    /// </param>
    private static void UpdateAbsorbSourceThread(object threadContext)
    {
      var jobSync = ((AbsorbSourceContext)threadContext).Source.Grid.JobSync;
      if (BadState.ShouldCrash)
      {
        UpdateAborbSourceWorker(threadContext);
      }
      else
      {
        try
        {
          UpdateAborbSourceWorker(threadContext);
        }
        catch (Exception e)
        {
          BadState.TriggerBadState(e, "Pixel Absorb Thread");
        }
      }

      // Signal runs even when the worker threw an exception. Otherwise Wait would block forever.
      if (BadState.ShouldCrash)
      {
        jobSync.Signal();
      }
      else
      {
        try
        {
          jobSync.Signal();
        }
        catch (Exception e)
        {
          BadState.TriggerBadState(e, "Absorb Source Thread");
        }
      }
    }

    /// <summary>The absorb graph info.</summary>
    private struct AbsorberGraphInfo
    {
      /// <summary>
      /// The absorber.
      /// </summary>
      public PixelAbsorber Absorber;

      /// <summary>
      /// The world position.
      /// </summary>
      public IntVec2 WorldPosition;

      /// <summary>
      /// The distance.
      /// </summary>
      public int Distance;

      /// <summary>
      /// The max distance.
      /// </summary>
      public int MaxDistance;

      /// <summary>
      /// The distribtuion scale.
      /// </summary>
      public float DistribtuionScale;
    }

    /// <summary>The update absorber source.</summary>
    /// <param name="threadContext">The thread context.</param>
    private static void UpdateAborbSourceWorker(object threadContext)
    {
      var sourceContext = (AbsorbSourceContext)threadContext;

      // Get initialized.
      var traversed = new HashSet<IntVec2>();
      var toCheck = new Stack<AbsorberGraphInfo>();
      // Distribution is a flood fill over four-neighbour connections, starting at the source
      // absorber.
      var info =
        new AbsorberGraphInfo
        { Absorber = sourceContext.Source,
          WorldPosition = sourceContext.Source.Pixel.Location.WorldPosition,
          Distance = 0,
          MaxDistance = sourceContext.Source.DistributionDistance,
          DistribtuionScale = sourceContext.Source.DistributionScale };

      toCheck.Push(info);

      // Don't need to check this, we know it absorbs its own source.
      traversed.Add(info.WorldPosition);

      // The source hands out a total of one unit across the whole fill.
      var fullAmount = 1f;
      var offsets = new[]
        { new IntVec2(-1, 0), new IntVec2(1, 0), new IntVec2(0, -1), new IntVec2(0, 1) };

      while (toCheck.Count != 0)
      {
        // A stack makes this a depth-first traversal. Its direction is randomised by the starting
        // offset chosen below.
        var check = toCheck.Pop();
        var absorber = check.Absorber;

        // Step 1: Transfer the absorption amount.
        lock (absorber)
        {
          // For example, with a scale of 0.5 and distance 2, the share is 0.25, capped by the
          // amount still left and by the absorber's free space.
          var amount = (float)Math.Pow(check.DistribtuionScale, check.Distance); // How much we're distributing.
          if (amount > fullAmount)
            amount = fullAmount;

          var dif = absorber.Absorbance - absorber.AbsorbedAmount; // How much this thing can hold.
          if (dif > 0)
          {
            if (amount > dif)
              amount = dif;

            absorber.AbsorbedAmount += amount;
            fullAmount -= amount;
          }

          // Passing true forces listeners to be notified even when the percent did not change.
          var changed = absorber.Update(true);
          absorber.Pixel.SoundEventOccurred(absorber.Sound);

          sourceContext.CheckedMainThreadActions.Add(
            () =>
            {
              if (!ObjectLife.IsAlive(absorber))
              {
                return;
              }

              absorber.UpdateList();
            });

          if (changed != null)
          {
            sourceContext.CheckedMainThreadActions.AddRange(changed);
          }
        }

        // Stop early.
        if (fullAmount == 0)
          return;

        // Step 2: Find other things that use this absorber.
        var startingPoint = sourceContext.Rand.NextInt32();
        for (var i = 0; i < offsets.Length; i++)
        {
          // For example, a start value of 6 visits the directions in the order 2, 3, 0, 1.
          var dir = (startingPoint + i) % offsets.Length;
          AttemptVisitAbsorber(sourceContext.Rand, ref check, traversed, toCheck, ref offsets[dir]);
        }
      }
    }

    /// <summary>The attempt visit absorber.</summary>
    /// <param name="rand">The rand.</param>
    /// <param name="from">The from.</param>
    /// <param name="alreadyVisited">The already visited.</param>
    /// <param name="toBeVisited">The to be visited.</param>
    /// <param name="offset">The offset.</param>
    private static void AttemptVisitAbsorber(
      FastRandom rand,
      ref AbsorberGraphInfo from,
      HashSet<IntVec2> alreadyVisited,
      Stack<AbsorberGraphInfo> toBeVisited,
      ref IntVec2 offset)
    {
      var grid = from.Absorber.Grid;
      var directionLoc = from.WorldPosition + offset;

      if (alreadyVisited.Contains(directionLoc))
        return;

      // A position is marked visited even if it is rejected below. A failed distribute roll
      // therefore excludes it for the rest of this fill.
      alreadyVisited.Add(directionLoc);

      if (from.Distance + 1 > from.MaxDistance)
        return;

      var directionPixel = grid.GetPixelAtPosition(directionLoc);
      if (directionPixel == null)
        return;

      var directionAbsorb = directionPixel.Get<PixelAbsorber>();
      if (directionAbsorb == null)
        return;

      if (directionAbsorb.TypeToAbsorb != from.Absorber.TypeToAbsorb)
        return;

      if (!rand.Chance(directionAbsorb.AbsorbDistributeProbability))
        return;

      toBeVisited.Push(
        new AbsorberGraphInfo
        {
          Absorber = directionAbsorb,
          WorldPosition = directionLoc,
          Distance = from.Distance + 1,
          MaxDistance = Math.Min(from.MaxDistance, directionAbsorb.DistributionDistance),
          DistribtuionScale = Math.Min(from.DistribtuionScale, directionAbsorb.DistributionScale)
        });
    }

    /// <summary>The absorb source context.</summary>
    private class AbsorbSourceContext
    {
      /// <summary>The rand.</summary>
      public FastRandom Rand = new FastRandom();

      /// <summary>The checked main thread actions.</summary>
      public List<PixelActionFn> CheckedMainThreadActions = new List<PixelActionFn>();

      /// <summary>The source.</summary>
      public PixelAbsorber Source;

      /// <summary>The chunk.</summary>
      public PixelChunk Chunk;
    }

    /// <summary>The update absorb.</summary>
    /// <param name="threadContext">The thread context.</param>
    private static void UpdateAbsorbThread(object threadContext)
    {
      var container = (PixelThreadContext)threadContext;
      var chunk = container.Chunk;

      while (container.HasPixels)
      {
        var index = container.GetNextIndex();

        var absorber = chunk.AbsorbActiveList[index];

        var fns = absorber.Update(false);
        if (fns != null)
        {
          container.CheckedMainThreadActions.AddRange(fns);
        }
      }
    }

    /// <summary>
    /// The get interaction threaded.
    /// </summary>
    /// <param name="details">
    /// The details.
    /// </param>
    /// <returns>
    /// The <see cref="PixelActionFn"/>.
    /// </returns>
    private PixelActionFn GetInteractionThreaded(PixelInteractionDetails details)
    {
      var chunk = this.Chunk;

      // Pixels are matched against the absorbed type by comparing archetypes.
      if (details.OtherPixel.Archetype != this.TypeToAbsorb)
        return null;

      if (!details.Rand.Chance(this.AbsorbSurfaceProbability))
        return null;

      // The pixel is claimed here. The main-thread action then destroys it and registers this
      // absorber as a source.
      details.IsFinalOut = true;
      var otherPixel = details.OtherPixel;

      return () =>
               {
                 // Another absorber's action may already have consumed the pixel.
                 if (!ObjectLife.IsAlive(otherPixel) || !ObjectLife.IsAlive(this))
                   return; // Someone else absorbed it.

                 otherPixel.Destroy();
                 chunk.AbsorbSources.Add(this);
               };
    }

    /// <summary>
    /// The serialize.
    /// </summary>
    /// <param name="serializer">
    /// The serializer.
    /// </param>
    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      serializer.Member("TypeToAbsorb", ref this.TypeToAbsorb, PixelAssets.DefaultBlock);
      serializer.Member("AbsorbSurfaceProbability", ref this.AbsorbSurfaceProbability, 1f);
      serializer.Member("AbsorbDistributeProbability", ref this.AbsorbDistributeProbability, 1f);
      serializer.Member("Absorbance", ref this.Absorbance, 1f);

      serializer.Member("DecayVariance", ref this.DecayVariance, 0f);

      serializer.Member("DistributionDistance", ref this.DistributionDistance, 10);

      // These are derived.
      serializer.Member("AbsorbedAmount", ref this.AbsorbedAmount, 0);
      serializer.Member("LastAbsorbedPercent", ref this.LastAbsorbedPercent, 0);
      serializer.Member("Sound", ref this.Sound, null);

      // Decay and DistributionScale are read through their setters, so clamping also applies to
      // loaded values.
      this.Decay = serializer.Property("Decay", this.Decay, 0f);
      this.DistributionScale = serializer.Property("DistributionScale", this.DistributionScale, 0.5f);
    }

    /// <summary>The get current intrusive list.</summary>
    /// <returns>The <see cref="List"/>.</returns>
    protected override List<PixelAbsorber> GetCurrentIntrusiveList()
    {
      // Only a partly full absorber with some decay needs updating every frame. All others stay on
      // the inactive list.
      if (this.AbsorbedAmount > 0.0f
          && (this.Decay != 0.0f || this.DecayVariance != 0.0f))
      {
        return this.Chunk.AbsorbActiveList;
      }

      return this.Chunk.AbsorbInactiveList;
    }
  }
}
