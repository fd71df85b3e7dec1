/*
 * Decides when a pixel combusts and applies the blast around it. Two handlers, registered in
 * Initialize and removed in Destroy, only set HasCombusted. One fires on a hard enough collision,
 * the other on temperature crossing CombustionTemperature in the chosen direction. The update
 * thread adds its own spontaneous roll. UpdateFlammableThread then plays the sound and queues
 * destruction of the pixel and its neighbours as main-thread actions. It heats and pushes random
 * nearby pixels directly, and queues camera shake. Only a fizzle roll clears HasCombusted, so
 * every update that still sees it set repeats the blast.
 */
using System;
using System.Collections.Generic;

namespace Mist
{
  [Dependency(typeof(PixelTemperature))]
  [Dependency(typeof(PixelFlammableMeta))]
  public class PixelFlammable : PixelIntrusiveBase<PixelFlammable>
  {
    [Property]
    public float CombustionProbability;

    [Property]
    public float FizzleProbability;

    [Property]
    public float CombustionTemperature;

    [Property]
    public TemperatureMode CombustionTemperatureMode;

    [Property]
    public float SpontaneousCombustionProbability;

    [Property]
    public float CombustionImpactVelocity;

    [Property]
    public float CombustionHeatTransfer;

    [Property]
    public int CombustionHeatCount;

    [Property]
    public float CombustionVelocityTransfer;

    [Property]
    public int CombustionVelocityCount;

    [Property]
    public bool Instantaneous;

    /// <summary>
    /// Fallback radius for the destroy, heat and velocity queries whenever their own radius is not
    /// positive.
    /// </summary>
    [Property]
    public float Radius;

    [Property]
    public float CreateRadius;

    [Property]
    public float HeatRadius;

    [Property]
    public float DestroyRadius;

    [Property]
    public float VelocityRadius;

    [Property]
    public IHandle<CloneableResource<Pixel>> CreateType1;

    [Property]
    public float Type1Count;

    [Property]
    public IHandle<CloneableResource<Pixel>> CreateType2;

    [Property]
    public float Type2Count;

    [Property]
    public IHandle<CloneableResource<Pixel>> CreateType3;

    [Property]
    public float Type3Count;

    /// <summary>
    /// The probability that the center pixel is destroyed after combustion occurs (should be 100% generally).
    /// </summary>
    [Property]
    public float SelfDestructionProbability;

    /// <summary>
    /// The number of pixels destroyed around the center (also capped by Radius).
    /// </summary>
    [Property]
    public int DestroyPixelsCount;

    [Property]
    public float AddedCameraShake;

    [Property]
    public float CameraShakeMinRadius;

    [Property]
    public float CameraShakeMaxRadius;

    /// <summary>
    /// Set by either interaction handler or by a spontaneous roll, and read by the update thread;
    /// only a fizzle roll resets it to false.
    /// </summary>
    [Property]
    public bool HasCombusted;

    [Property]
    [Nullable]
    public IHandle<PixelSoundEventResource> Sound;

    /// <summary>
    /// Both handler instances are kept so that Destroy removes exactly the ones Initialize added.
    /// </summary>
    private PixelInteractionHandler<TemperatureInteractionDetails> TemperatureInteractionHandler;
    private PixelInteractionHandler<PixelInteractionDetails> PixelInteractionHandler;

    public const float PixelUpdateOrder = 8;

    /// <summary>
    /// Text depends on mode and a fixed split: Hot mode chooses between two texts at 500 degrees,
    /// the cold mode at -500.
    /// </summary>
    public override string GetInfo(HashSet<Type> handledTypes)
    {
      if (CombustionTemperatureMode == TemperatureMode.Hot)
      {
        if (CombustionTemperature > 500)
          return "Flammable / combustable";
        return "Flammable / combustable when extremely hot";
      }

      if (CombustionTemperature < -500)
        return "Combusts when extremely cold";

      return "Combusts when cold";
    }

    public override void Initialize()
    {
      base.Initialize();

      PixelInteractionHandler = Pixel.Registry.AddInteractionHandler(GetImpactInteractionThreaded);

      var temperature = Owner.Get<PixelTemperature>();
      // Registered on the sibling PixelTemperature's registry rather than the pixel's, so Destroy
      // looks that component up again through Owner to remove it.
      TemperatureInteractionHandler = temperature.Registry.AddInteractionHandler(GetTemperatureInteractionThreaded);
    }

    public override void Destroy()
    {
      base.Destroy();

      var temperature = Owner.Get<PixelTemperature>();
      temperature.Registry.RemoveInteractionHandler(TemperatureInteractionHandler);

      Pixel.Registry.RemoveInteractionHandler(PixelInteractionHandler);
    }

    public override float GetPerformanceCost()
    {
      return 5.0f;
    }

    /// <summary>
    /// Checks run in this order: probability roll, collision flag, a zero threshold that turns
    /// impact ignition off, then the impulse itself. For example, with a threshold of 5, an impulse
    /// of 4.9 does not ignite but 5 does. The method always returns null, so its only effect is the
    /// flag.
    /// </summary>
    private PixelActionFn GetImpactInteractionThreaded(PixelInteractionDetails details)
    {
      if (!details.Rand.Chance(CombustionProbability))
        return null;

      if ((details.Flags & InteractionFlags.IsCollision) == 0)
        return null;

      if (CombustionImpactVelocity == 0f)
        return null;

      var impact = details.ImpactImpulse;
      if (impact < CombustionImpactVelocity)
        return null;

      // We only truely know that we're combusting at this point. We find out what direction once we're on the main thread.
      HasCombusted = true;

      return null;
    }

    /// <summary>
    /// Hot mode ignites at or above the threshold and cold mode at or below it; with the default
    /// 150 in Hot mode, 150 ignites and 149.9 does not. Like the impact handler, it returns null
    /// and only sets the flag.
    /// </summary>
    private PixelActionFn GetTemperatureInteractionThreaded(TemperatureInteractionDetails details)
    {
      // Only combust if the dice say so.
      if (!details.Rand.Chance(CombustionProbability))
        return null;

      if (CombustionTemperatureMode == TemperatureMode.Hot)
      {
        var temp = details.NewTemperature;
        if (temp < CombustionTemperature)
          return null;
      }
      else
      {
        var temp = details.NewTemperature;
        if (temp > CombustionTemperature)
          return null;
      }

      // We only truely know that we're combusting at this point. We find out what direction once we're on the main thread.
      HasCombusted = true;

      return null;
    }

    /// <summary>
    /// Destroys this flammable pixel according to its self destruction probability.
    /// </summary>
    private void IgniteMainThread()
    {
      var pixel = Pixel;
      if (pixel.Rand.Chance(SelfDestructionProbability))
        pixel.Destroy();
    }

    private static void PixelUpdate(PixelUpdateInfo info)
    {
      var chunk = info.Chunk;
      // Each chunk's whole FlammableList is handed to the grid, which runs UpdateFlammableThread
      // over it.
      info.Grid.UpdateList(chunk, chunk.FlammableList, info.FrameTime, UpdateFlammableThread);
    }

    private static void UpdateFlammableThread(object threadContext)
    {
      var container = (PixelThreadContext)threadContext;
      var chunk = container.Chunk;
      var grid = container.Grid;

      while (container.HasPixels)
      {
        var index = container.GetNextIndex();

        var combust = chunk.FlammableList[index];
        var pixel = combust.Pixel;

        if (!combust.HasCombusted)
        {
          // Spontaneous ignition needs three passing rolls, so its chance per update is p times p
          // times CombustionProbability; with p = 0.1 and the default 1, that is 0.01.
          if (container.Rand.Chance(combust.SpontaneousCombustionProbability))
          {
            if (container.Rand.Chance(combust.SpontaneousCombustionProbability))
            {
              if (container.Rand.Chance(combust.CombustionProbability))
                combust.HasCombusted = true;
            }
          }
        }

        if (combust.HasCombusted)
        {
          pixel.SoundEventOccurred(combust.Sound);

          // If we DO self destruct, queue it up for ourselves on the main thread.
          if (container.Rand.Chance(combust.SelfDestructionProbability))
          {
            // The self-destruction roll happens on the worker, but the destroy is deferred to the
            // main thread. The alive check there skips a pixel that another queued action has
            // already destroyed.
            container.CheckedMainThreadActions.Add(() =>
            {
              if (!ObjectLife.IsAlive(pixel))
                return;
              pixel.Destroy();
            });
          }

          var position = pixel.Location.WorldPosition;

          // Destroy "DestroyPixelsCount" around the center (bigger radius)
          var destroyRadius = combust.DestroyRadius > 0 ? combust.DestroyRadius : combust.Radius;
          // DestroyRadius defaults to -1, so the default Radius of 10 is used; DestroyPixelsCount
          // defaults to 0, so by default nothing nearby is destroyed.
          grid.QueryRandomPointsInRadius(position, combust.DestroyPixelsCount, container.Rand, destroyRadius, PixelQueryMode.MustFindPixel, (foundPosition, foundPixel) =>
          {
            container.CheckedMainThreadActions.Add(() =>
            {
              if (!ObjectLife.IsAlive(foundPixel))
                return;
              foundPixel.Destroy();
            });
          });

          // Heat up "CombustionHeatCount" around the center (by "CombustionHeatTransfer")
          var heatRadius = combust.HeatRadius > 0 ? combust.HeatRadius : combust.Radius;
          // Heat is added directly on the worker thread rather than queued, and found pixels
          // without a PixelTemperature are skipped. With the defaults, 10 points each gain 10
          // degrees.
          grid.QueryRandomPointsInRadius(position, combust.CombustionHeatCount, container.Rand, heatRadius, PixelQueryMode.MustFindPixel, (foundPosition, foundPixel) =>
          {
            var heat = foundPixel.Get<PixelTemperature>();
            if (heat != null)
              heat.CurrentTemperature += combust.CombustionHeatTransfer;
          });

          // Apply a pixel velocity to "CombustionVelocityCount" pixels by "CombustionVelocityTransfer" (ie. to create an explosion effect).
          var velocityRadius = combust.VelocityRadius > 0 ? combust.VelocityRadius : combust.Radius;
          grid.QueryRandomPointsInRadius(position, combust.CombustionVelocityCount, container.Rand, velocityRadius, PixelQueryMode.MustFindPixel, (foundPosition, foundPixel) =>
          {
            var physics = foundPixel.Get<PixelMotion>();
            if (physics != null)
            {
              // The push points from the blast center to the found pixel; a pixel found at the
              // center gets a zero vector and so no push. With the defaults, 50 points each gain
              // 30 units of speed.
              var toPixel = MathEx.NormalizedOrZero(MathEx.ToVector2(foundPosition - position));
              physics.Velocity += toPixel * combust.CombustionVelocityTransfer;
            }
          });

          // Apply camera shake between the min and max radii.
          var cameras = grid.Space.Get<CameraContainer>();
          if (cameras != null)
          {
            var space = grid.Space;
            // The camera container is looked up on the worker, but the shake itself is queued
            // through the engine's threaded events. It is dropped if the space has died by the
            // time it runs.
            grid.Engine.ThreadedEvents.QueueThreadedDelegate(() =>
            {
              if (!ObjectLife.IsAlive(space))
                return;
              cameras.ApplyShake(grid.PixelToRealWorldPosition(position), combust.CameraShakeMinRadius, combust.CameraShakeMaxRadius, combust.AddedCameraShake);
            });
          }

          // Fizzle?
          if (container.Rand.Chance(combust.FizzleProbability))
            combust.HasCombusted = false;
        }
      }
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      serializer.Member("CombustionProbability", ref CombustionProbability, 1f);
      serializer.Member("FizzleProbability", ref FizzleProbability, 0f);

      serializer.Member("CombustionTemperature", ref CombustionTemperature, 150);
      serializer.Member("CombustionTemperatureMode", ref CombustionTemperatureMode, TemperatureMode.Hot);

      serializer.Member("SpontaneousCombustionProbability", ref SpontaneousCombustionProbability, 0f);
      serializer.Member("CombustionImpactVelocity", ref CombustionImpactVelocity, 0f);
      serializer.Member("CombustionHeatTransfer", ref CombustionHeatTransfer, 10f);
      serializer.Member("CombustionHeatCount", ref CombustionHeatCount, 10);
      serializer.Member("CombustionVelocityTransfer", ref CombustionVelocityTransfer, 30f);
      serializer.Member("CombustionVelocityCount", ref CombustionVelocityCount, 50);

      serializer.Member("Instantaneous", ref Instantaneous, false);

      // If either of these don't set a radius, use the flammable radius.
      serializer.Member("Radius", ref Radius, 10);
      // A value of -1 means the update thread falls back to Radius, since it only uses these radii
      // when they are above 0.
      serializer.Member("CreateRadius", ref CreateRadius, -1);
      serializer.Member("HeatRadius", ref HeatRadius, -1);
      serializer.Member("DestroyRadius", ref DestroyRadius, -1);
      serializer.Member("VelocityRadius", ref VelocityRadius, -1);

      serializer.Member("CreateType1", ref CreateType1, PixelAssets.DefaultBlock);
      serializer.Member("Type1Count", ref Type1Count, 20);

      serializer.Member("CreateType2", ref CreateType2, PixelAssets.DefaultBlock);
      serializer.Member("Type2Count", ref Type2Count, 0);

      serializer.Member("CreateType3", ref CreateType3, PixelAssets.DefaultBlock);
      serializer.Member("Type3Count", ref Type3Count, 0);

      serializer.Member("SelfDestructionProbability", ref SelfDestructionProbability, 1f);

      serializer.Member("DestroyPixelsCount", ref DestroyPixelsCount, 0);

      // Apply camera shake between the min and max radii.
      serializer.Member("AddedCameraShake", ref AddedCameraShake, 0.01f);
      serializer.Member("CameraShakeMinRadius", ref CameraShakeMinRadius, 100f);
      serializer.Member("CameraShakeMaxRadius", ref CameraShakeMaxRadius, 1000f);

      // HasCombusted can persist.
      serializer.Member("HasCombusted", ref HasCombusted, false);

      // Play this sound when it combusts.
      serializer.Member("Sound", ref Sound, null);
    }

    protected override List<PixelFlammable> GetCurrentIntrusiveList()
    {
      // There is no inactive list, so every flammable on the chunk is visited on each update,
      // burning or not.
      return Chunk.FlammableList;
    }
  }
}
