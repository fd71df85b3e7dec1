/*
 * Runs a configurable set of actions when its gating conditions pass. Collisions with a doodad
 * that passes the name filter, key presses, named space events, a repeat timer and
 * AttemptRunTrigger events from other triggers all go through AttemptTrigger. AttemptTrigger
 * checks the remaining runs, the pixel test, the property condition and the dead-doodad condition
 * before calling ForceTrigger, and ForceRunTrigger events skip those checks. ForceTrigger queues a
 * hold release on the doodad's action list and runs DoTriggerActions either at once or after
 * WaitTime; those actions destroy, reset, chain, create, set, play sound and music, and load
 * levels in a fixed order. CurrentlyTriggering and HasRun are shared with UpdateSprite, which
 * swaps the owner's sprite, and in the editor only that sprite swap runs.
 */
using System;
using System.IO;
using System.Reflection;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Mist
{
  /**************************************************************************************************/
  [AutoSerialize]
  [Dependency(typeof(ActionUpdater))]
  [Dependency(typeof(Transform2D))]
  public class Trigger : DoodadComponent
  {
    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Constants.

    const int TriggerConditionReversed = 200;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Events.

    public static class Events
    {
      /// <summary>
      /// Sent to a trigger's doodad to run it through AttemptTrigger's full gating; ForceRunTrigger
      /// below skips gating and calls ForceTrigger directly. RunOtherTrigger chooses between the
      /// two.
      /// </summary>
      public static readonly Event<TriggerEvent> AttemptRunTrigger = new Event<TriggerEvent>();
      public static readonly Event<TriggerEvent> ForceRunTrigger = new Event<TriggerEvent>();
      /// <summary>
      /// Sent to the owner during DoTriggerActions, after the destroy, reset and pre-run steps and
      /// before anything is created.
      /// </summary>
      public static readonly Event<TriggerEvent> Triggered = new Event<TriggerEvent>();
      /// <summary>
      /// Sent to the ResetDoodad target; if a handler sets Handled, the default
      /// destroy-and-recreate reset is skipped.
      /// </summary>
      public static readonly Event<TriggerEvent> Reset = new Event<TriggerEvent>();
      /// <summary>
      /// Listened for on the whole space; only events whose Name equals ConditionSpaceEvent attempt
      /// this trigger.
      /// </summary>
      public static readonly Event<SpaceEvent> SpaceEvent = new Event<SpaceEvent>();
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Setup.

    [Property(Category = "Setup")]
    [AutoSerialize]
    public int NumberOfRuns = -1;

    [Property(Category = "Setup")]
    [AutoSerialize]
    public bool TriggerOnEnter = true;

    [Property(Category = "Setup")]
    [AutoSerialize]
    public bool TriggerOnExit = false;

    /// <summary>
    /// Delay before DoTriggerActions runs; zero or less runs the actions within the same
    /// ForceTrigger call.
    /// </summary>
    [Property(Category = "Setup")]
    [AutoSerialize]
    public float WaitTime = 0.0f;

    /// <summary>
    /// A negative value disables repetition, and Initialize then does not connect OnSpaceUpdate;
    /// zero or more is the interval, in scaled frame time, between repeat attempts.
    /// </summary>
    [Property(Category = "Setup")]
    [AutoSerialize]
    public float RepeatTime = -1.0f;

    /// <summary>
    /// Only read when RepeatTime is zero or more; if true, a repeat fires only while some collider
    /// contact passes the name filter.
    /// </summary>
    [Property(Category = "Setup")]
    [AutoSerialize]
    public bool RepeatOnlyWhenTouching = true;

    /// <summary>
    /// Keys.None disables key triggering, and Keys.ProcessKey makes any raw key press attempt the
    /// trigger.
    /// </summary>
    [Property(Category = "Setup")]
    [AutoSerialize]
    public Keys TriggerOnKey = Keys.None;

    [Property(Category = "Setup")]
    [AutoSerialize]
    public string SetupPython;

    /// <summary>
    /// Counts triggers whose HoldTime has not yet elapsed; the sprite shows Triggered while it is
    /// above zero.
    /// </summary>
    public int CurrentlyTriggering;
    /// <summary>
    /// Set by ForceTrigger as soon as a run starts, even before WaitTime elapses; UpdateSprite uses
    /// it to choose AfterTriggered.
    /// </summary>
    public bool HasRun = false;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // PixelCondition.

    [Property(Category = "PixelCondition")]
    [AutoSerialize]
    public PixelCondition TestPixelCondition = PixelCondition.NotTested;

    /// <summary>
    /// Compared by reference against the archetype of each pixel in the test circle; null or
    /// PixelAssets.NonePixel leaves this slot out of the test.
    /// </summary>
    [Property(Category = "PixelCondition")]
    [AutoSerialize]
    public IHandle<CloneableResource<Pixel>> TestForPixelA = PixelAssets.NonePixel;

    [Property(Category = "PixelCondition")]
    [AutoSerialize]
    public IHandle<CloneableResource<Pixel>> TestForPixelB = PixelAssets.NonePixel;

    [Property(Category = "PixelCondition")]
    [AutoSerialize]
    public IHandle<CloneableResource<Pixel>> TestForPixelC = PixelAssets.NonePixel;

    /// <summary>
    /// Clamped to 0..20 when tested, and 0 examines only the centre pixel.
    /// </summary>
    [Property(Category = "PixelCondition")]
    [AutoSerialize]
    public float TestRadius;

    /// <summary>
    /// When this path resolves to a doodad with a transform, that doodad replaces the owner as the
    /// origin for TestOffset.
    /// </summary>
    [Property(Category = "PixelCondition")]
    [AutoSerialize]
    public string TestAtTargetDoodad;

    [Property(Category = "PixelCondition")]
    [AutoSerialize]
    public Vector2 TestOffset;
    
    [Property(Category = "PixelCondition")]
    [AutoSerialize]
    public bool TestInWorldCoordinates = false;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Condition.

    [Property(Category = "Condition")]
    [AutoSerialize]
    public string ConditionDoodadA;

    /// <summary>
    /// A type alias looked up through Factory; when blank, the property is read from the doodad
    /// object itself.
    /// </summary>
    [Property(Category = "Condition")]
    [AutoSerialize]
    public string ConditionComponentA;

    [Property(Category = "Condition")]
    [AutoSerialize]
    public string ConditionPropertyA;

    [Property(Category = "Condition")]
    [AutoSerialize]
    public TriggerCondition Condition;

    [Property(Category = "Condition")]
    [AutoSerialize]
    public string ConditionPython;

    /// <summary>
    /// Parsed from text into the declared type of the A member before the comparison.
    /// </summary>
    [Property(Category = "Condition")]
    [AutoSerialize]
    public string ConditionValueB;

    /// <summary>
    /// The trigger is blocked while this path still resolves to a doodad, so it waits for that
    /// doodad to be gone.
    /// </summary>
    [Property(Category = "Condition")]
    [AutoSerialize]
    public string ConditionDeadDoodad;

    /// <summary>
    /// Applies when the A member can't be resolved, including when no condition is configured at
    /// all: false then blocks every attempt.
    /// </summary>
    [Property(Category = "Condition")]
    [AutoSerialize]
    public bool ContinueOnCriticalFailure = true;

    /// <summary>
    /// Collision and repeat checks compare the other doodad's Name to this value; a blank value
    /// accepts any doodad.
    /// </summary>
    [Property(Category = "Condition")]
    [AutoSerialize]
    public string OnlyTriggeredByDoodadName = "Player";

    [Property(Category = "Condition")]
    [AutoSerialize]
    public string ConditionSpaceEvent;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Create.

    [Property(Category = "Create")]
    [AutoSerialize]
    public IHandle<CloneableResource<Doodad>> CreateDoodad = EngineAssets.NoneDoodad;

    /// <summary>
    /// Applied only when non-empty.
    /// </summary>
    [Property(Category = "Create")]
    [AutoSerialize]
    public string CreateWithName;

    [Property(Category = "Create")]
    [AutoSerialize]
    public string FloatingText;

    [Property(Category = "Create")]
    [AutoSerialize]
    public string CreateAtTargetDoodad;

    /// <summary>
    /// Also decides where Sampler runs, since the same computed position feeds both steps.
    /// </summary>
    [Property(Category = "Create")]
    [AutoSerialize]
    public Vector2 CreateOffset;

    /// <summary>
    /// A nonzero value sets the created doodad's PixelBody velocity; the value is also passed to
    /// Sampler in every case.
    /// </summary>
    [Property(Category = "Create")]
    [AutoSerialize]
    public Vector2 CreateVelocity;
    
    [Property(Category = "Create")]
    [AutoSerialize]
    public bool CreateInWorldCoordinates = false;

    [Property(Category = "Create")]
    [AutoSerialize]
    public PixelSampler Sampler = new PixelSampler();

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Destroy.

    [Property(Category = "Destroy")]
    [AutoSerialize]
    public string DestroyDoodad;

    /// <summary>
    /// Destroyed as the last step of DoTriggerActions, after the post-run triggers and the level
    /// load.
    /// </summary>
    [Property(Category = "Destroy")]
    [AutoSerialize]
    public string PostDestroyDoodad;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Reset.

    [Property(Category = "Reset")]
    [AutoSerialize]
    public string ResetDoodad;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Load.

    [Property(Category = "Load")]
    [AutoSerialize]
    public IHandle<CloneableResource<Space>> Level = null;

    /// <summary>
    /// When true, the space's RespawnManager is deactivated after the trigger runs.
    /// </summary>
    [Property(Category = "Load")]
    [AutoSerialize]
    public bool DisableRespawn = false;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Set.

    [Property(Category = "Set")]
    [AutoSerialize]
    public string SetDoodad;

    /// <summary>
    /// Placeholder path meaning the doodad that caused the run; it is null for key and repeat runs,
    /// which leaves the member lookup invalid.
    /// </summary>
    public const string TriggeringDoodad = "(TriggeringDoodad)";

    /// <summary>
    /// Placeholder path meaning the doodad just created by this run; AttemptTrigger passes null for
    /// it, so only Set can use it.
    /// </summary>
    public const string CreatedDoodad = "(CreatedDoodad)";

    [Property(Category = "Set")]
    [AutoSerialize]
    public string SetComponent;

    [Property(Category = "Set")]
    [AutoSerialize]
    public string SetProperty;

    /// <summary>
    /// Converted into the target member's declared type by Factory.PrimitiveFromString before
    /// assignment.
    /// </summary>
    [Property(Category = "Set")]
    [AutoSerialize]
    public string SetValue;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Run.

    [Property(Category = "Run")]
    [AutoSerialize]
    public string PreRunOtherTrigger;

    /// <summary>
    /// Pre-run triggers fire before this trigger's Triggered event and creation step, and post-run
    /// ones fire after sound and music; the Forced variants bypass the target's conditions.
    /// </summary>
    [Property(Category = "Run")]
    [AutoSerialize]
    public string PreRunOtherTriggerForced;

    [Property(Category = "Run")]
    [AutoSerialize]
    public string PostRunOtherTrigger;

    [Property(Category = "Run")]
    [AutoSerialize]
    public string PostRunOtherTriggerForced;

    [Property(Category = "Run")]
    [AutoSerialize]
    public string RunPython;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Sprite.

    [Property(Category = "Sprite")]
    [AutoSerialize]
    public IHandle<IDisplay2DResource> Untriggered = GraphicsAssets.NoneTexture2D;

    [Property(Category = "Sprite")]
    [AutoSerialize]
    public IHandle<IDisplay2DResource> Triggered = GraphicsAssets.NoneTexture2D;

    /// <summary>
    /// How long each run keeps the Triggered sprite showing; overlapping runs stack through
    /// CurrentlyTriggering.
    /// </summary>
    [Property(Category = "Sprite")]
    [AutoSerialize]
    public float HoldTime = 1.0f;
    /// <summary>
    /// Scaled frame time accumulated toward the next repeat; leftover time carries over instead of
    /// being reset.
    /// </summary>
    float RepeatTimer;

    [Property(Category = "Sprite")]
    [AutoSerialize]
    public IHandle<IDisplay2DResource> AfterTriggered = GraphicsAssets.NoneTexture2D;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Sound.

    [Property(Category = "Sound")]
    [AutoSerialize]
    public IHandle<ISoundResource> Sound = SoundAssets.NoneSoundEffect;

    /// <summary>
    /// Multiplies the volume of the instance returned by SoundSpace.PlayAt.
    /// </summary>
    [Property(Category = "Sound")]
    [AutoSerialize]
    public float SoundVolume = 1.0f;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Music.

    [Property(Category = "Music")]
    [AutoSerialize]
    public IHandle<ISoundResource> Song = SoundAssets.NoneSoundEffect;

    [Property(Category = "Music")]
    [AutoSerialize]
    public float Volume = 0.5f;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Trigger.

    static Trigger()
    {
      // Registers the Keys enum type with Factory once, before any Trigger instance exists;
      // TriggerOnKey has that type.
      Factory.AddEnumType(typeof(Keys));
    }

    public override void Initialize()
    {
      base.Initialize();

      // In the editor only the sprite preview is kept current; none of the gameplay subscriptions
      // are made, so triggers never fire there.
      if (Activity.RunMode == ActivityMode.Editor)
      {
        ConnectTo<EngineUpdateEvent>(Engine, Mist.Engine.Events.Update, OnEditorEngineUpdate);

        return;
      }

      // Space events are subscribed only when a name is set.
      if (!String.IsNullOrWhiteSpace(ConditionSpaceEvent))
      {
        ConnectTo<SpaceEvent>(Space, Trigger.Events.SpaceEvent, OnSpaceEvent);
      }
      
      ConnectToSelf<TriggerEvent>(Events.AttemptRunTrigger, OnAttemptRunTrigger);
      ConnectToSelf<TriggerEvent>(Events.ForceRunTrigger, OnForceRunTrigger);
      ConnectToSelf<CollisionEvent>(Collider.Events.CollisionStarted, OnCollisionStarted);
      ConnectToSelf<CollisionEvent>(Collider.Events.CollisionEnded, OnCollisionEnded);
      ConnectTo<RawKeyboardEvent>(Engine, InputKeyboard.Events.RawKeyTriggered, OnKeyTriggered);

      // The repeat handler also updates the sprite, so the sprites-only handler is connected only
      // when repeating is off; with neither handler connected, the sprite is never swapped.
      if (RepeatTime >= 0.0f)
      {
        ConnectTo<SpaceUpdateEvent>(Space, Mist.Space.Events.Update, OnSpaceUpdate);
      }
      else if (HasValidSprites())
      {
        ConnectTo<SpaceUpdateEvent>(Space, Mist.Space.Events.Update, OnSpaceUpdateSpritesOnly);
      }
    }

    void OnKeyTriggered(RawKeyboardEvent e)
    {
      if (TriggerOnKey == Keys.None) return;

      // Key presses carry no doodad, so null is passed as the triggering doodad.
      if (e.Key == TriggerOnKey || TriggerOnKey == Keys.ProcessKey)
      {
        AttemptTrigger(null);
      }
    }

    void OnSpaceEvent(SpaceEvent e)
    {
      if (e.Name != ConditionSpaceEvent) return;

      AttemptTrigger(e.TriggeringDoodadOrNull);
    }

    public static bool IsValidSprite(IHandle<IDisplay2DResource> resource)
    {
      // Each of the four None handles counts as no sprite; any other handle, including null,
      // counts as set.
      return (resource != GraphicsAssets.NoneTexture2D &&
              resource != GraphicsAssets.NoneSpriteSheet &&
              resource != GraphicsAssets.NoneAnimation &&
              resource != GraphicsAssets.NoneBorderedSprite);
    }

    bool HasValidSprites()
    {
      var untriggered = IsValidSprite(Untriggered);
      var triggered = IsValidSprite(Triggered);
      var afterTriggered = IsValidSprite(AfterTriggered);
      return (untriggered || triggered || afterTriggered);
    }

    void UpdateSprite()
    {
      var sprite = Owner.Get<Sprite>();

      if (sprite == null) return;
      
      if (!HasValidSprites()) return;

      // Makes the sprite visible in game whenever at least one trigger sprite is configured.
      sprite.OnlyInEditor = false;

      // Priority: Triggered while any hold is active; then AfterTriggered once a run has happened
      // and it is set; otherwise Untriggered, which may itself be a None handle.
      if (CurrentlyTriggering == 0)
      {
        if (HasRun && IsValidSprite(AfterTriggered))
        {
          sprite.Source = AfterTriggered;
        }
        else
        {
          sprite.Source = Untriggered;
        }
      }
      else
      {
        sprite.Source = Triggered;
      }
    }

    /// <summary>
    /// Builds a DoodadLink relative to this doodad and returns what it points at; every caller here
    /// treats a null result as nothing to act on.
    /// </summary>
    public Doodad Resolve(string doodadPath)
    {
      var link = new DoodadLink(Doodad, doodadPath);
      return link.Doodad;
    }

    /// <summary>
    /// Starts from the offset, taken in the owner's local space unless inWorld is set. A resolvable
    /// target with a transform overrides that and transforms the offset by the target's ToWorld
    /// regardless of inWorld. For example, with pure translation, offset (0,-10) and the owner at
    /// (100,50) gives (100,40), and a target at (5,5) gives (5,-5).
    /// </summary>
    public Vector2 GetTargetPosition(Vector2 offset, bool inWorld, string targetDoodadPath)
    {
      var ret = offset;
      
      if (!inWorld)
      {
        var transform = Owner.Get<Transform2D>();
        
        if (transform != null)
        {
          ret = Vector2.Transform(offset, transform.ToWorld);
        }
      }

      if (!String.IsNullOrWhiteSpace(targetDoodadPath))
      {
        var targetDoodad = Resolve(targetDoodadPath);

        if (targetDoodad != null)
        {
          var targetTransform = targetDoodad.Get<Transform2D>();

          if (targetTransform != null)
          {
            ret = Vector2.Transform(offset, targetTransform.ToWorld);
          }
        }
      }

      return ret;
    }

    public void DoTriggerActions(Doodad triggeringDoodadOrNull)
    {
      // Nothing runs when the component has no owner, including when the call comes from a delayed
      // WaitTime action.
      if (Owner == null) return;

      if (!String.IsNullOrWhiteSpace(DestroyDoodad))
      {
        var doodad = Resolve(DestroyDoodad);

        if (doodad != null)
        {
          doodad.Destroy();
        }
      }
      
      if (!String.IsNullOrWhiteSpace(ResetDoodad))
      {
        var doodad = Resolve(ResetDoodad);

        if (doodad != null)
        {
          var resetEvent = new TriggerEvent(triggeringDoodadOrNull, this);
          doodad.SendEvent<TriggerEvent>(this, Events.Reset, resetEvent);

          // Default reset when no handler claimed the Reset event: the doodad is rebuilt from its
          // archetype if it has one, otherwise from a serialized copy of its current state.
          if (!resetEvent.Handled)
          {
            var archetype = doodad.Archetype;

            if (archetype != null)
            {
              var doodadTransform2D = doodad.Get<Transform2D>();
              // Read before Destroy so the recreated doodad lands where the old one was; without a
              // transform it falls back to the origin and a Z value of 0.
              var worldPosition = Vector2.Zero;
              var zValue = 0.0f;

              if (doodadTransform2D != null)
              {
                worldPosition = doodadTransform2D.WorldPosition;
                zValue = doodadTransform2D.ZValue;
              }

              doodad.Destroy();

              var resetDoodad = Space.Create(archetype);
              var transform2D = resetDoodad.Get<Transform2D>();

              if (transform2D != null)
              {
                transform2D.WorldPosition = worldPosition;
                transform2D.ZValue = zValue;
              }
            }
            else
            {
              // The current state must be written and the stream rewound before Destroy, then read
              // back into the space as a new doodad.
              var resetDoodadStream = new MemoryStream();

              SerialStream.Serialize(doodad, resetDoodadStream);
              resetDoodadStream.Position = 0;

              doodad.Destroy();

              var context = new DoodadContext() { Space = Space, Parent = null, Doodads = Space.Doodads };

              SerialStream.Deserialize<Doodad>(new StreamReader(resetDoodadStream), null, context);
            }
          }
        }
      }

      RunOtherTrigger(PreRunOtherTrigger, false, triggeringDoodadOrNull);
      RunOtherTrigger(PreRunOtherTriggerForced, true, triggeringDoodadOrNull);

      Owner.SendEvent<TriggerEvent>(this, Events.Triggered, new TriggerEvent(triggeringDoodadOrNull, this));

      // Computed even when nothing is created, because Sampler below also uses this position.
      var createPosition = GetTargetPosition(CreateOffset, CreateInWorldCoordinates, CreateAtTargetDoodad);
      Doodad createdDoodadOrNull = null;

      // Null and EngineAssets.NoneDoodad both mean nothing to create, and createdDoodadOrNull then
      // stays null for the Set step.
      if (CreateDoodad != null && CreateDoodad != EngineAssets.NoneDoodad)
      {
        createdDoodadOrNull = Space.Create(CreateDoodad);

        if (!String.IsNullOrEmpty(CreateWithName))
        {
          createdDoodadOrNull.Name = CreateWithName;
        }

        var createdTransform = createdDoodadOrNull.Get<Transform2D>();

        if (createdTransform != null)
        {
          createdTransform.WorldPosition = createPosition;
        }

        if(CreateVelocity != Vector2.Zero)
        {
          PixelBody createdBody = createdDoodadOrNull.Get<PixelBody>();
          if (createdBody != null)
          {
            createdBody.LinearVelocity = CreateVelocity;
          }
        }
      }

      var transform = Owner.Get<Transform2D>();

      if (!String.IsNullOrWhiteSpace(FloatingText))
      {
        // The floating text appears at the owner's position, not at createPosition.
        Space.Create(PixelAssets.FloatingText).Get<FloatingText>().SetPositionAndText(transform.WorldPosition, FloatingText);
      }
      
      // Sampler runs on every trigger whenever the space has a pixel grid, at createPosition
      // converted to pixel coordinates.
      var pixelGrid = Space.Get<PixelGrid>();
      if (pixelGrid != null)
      {
        IntVec2 pixelPosition = pixelGrid.RealToPixelWorldPosition(createPosition);
        Sampler.Run(pixelGrid, pixelPosition, CreateVelocity);
      }

      // Must follow creation, because the CreatedDoodad placeholder can make the new doodad the
      // Set target.
      var setMember = GetFieldOrProperty(SetDoodad, SetComponent, SetProperty, triggeringDoodadOrNull, createdDoodadOrNull);

      // An unresolved doodad, component or member leaves everything unchanged.
      if (setMember.IsValid)
      {
        var setMemberValue = Factory.PrimitiveFromString<object>(setMember.DeclaredType, SetValue);
        setMember.SetValue(setMemberValue);
      }

      // Either None handle, effect or cue, means no sound.
      if (Sound != SoundAssets.NoneSoundEffect && Sound != SoundAssets.NoneSoundCue)
      {
        var soundSpace = Space.Get<SoundSpace>();
        // Played at the owner's position, with its Z value as the third coordinate.
        var soundInstance = soundSpace.PlayAt(Sound, new Vector3(transform.WorldPosition, transform.ZValue));
        soundInstance.Volume *= SoundVolume;
      }

      if (Song != SoundAssets.NoneSoundEffect && Song != SoundAssets.NoneSoundCue)
      {
        // Music is skipped when the activity has no Jukebox.
        var jukebox = Activity.Get<Jukebox>();
        
        if (jukebox != null)
        {
          jukebox.Play(Song, Volume);
        }
      }

      RunOtherTrigger(PostRunOtherTrigger, false, triggeringDoodadOrNull);
      RunOtherTrigger(PostRunOtherTriggerForced, true, triggeringDoodadOrNull);

      var level = Level;
      // Null, DefaultSpace and NoneSpace all mean no level change; otherwise the current space is
      // paused before loading.
      if (level != null && level != EngineAssets.DefaultSpace && level != EngineAssets.NoneSpace)
      {
        Space.Paused = true;

        Activity.Get<MainGame>().LoadLevel(level, null, null);
      }

      if (DisableRespawn)
      {
        var spawner = Space.Get<Mist.RespawnManager>();

        if (spawner != null)
        {
          spawner.Active = false;
        }
      }

      if (!String.IsNullOrWhiteSpace(PostDestroyDoodad))
      {
        var destroyDoodad = Resolve(PostDestroyDoodad);

        if (destroyDoodad != null)
        {
          destroyDoodad.Destroy();
        }
      }
    }

    /// <summary>
    /// A blank path or an unresolved doodad does nothing. The event names this trigger as sender
    /// and forwards the triggering doodad, so chained triggers see the same cause.
    /// </summary>
    void RunOtherTrigger(string doodadPath, bool forced, Doodad triggeringDoodadOrNull)
    {
      if (String.IsNullOrWhiteSpace(doodadPath)) return;

      var doodad = Resolve(doodadPath);

      if (doodad != null)
      {
        var triggerEvent = new TriggerEvent(triggeringDoodadOrNull, this);

        if (forced)
        {
          doodad.SendEvent<TriggerEvent>(this, Events.ForceRunTrigger, triggerEvent);
        }
        else
        {
          doodad.SendEvent<TriggerEvent>(this, Events.AttemptRunTrigger, triggerEvent);
        }
      }
    }

    /// <summary>
    /// Returns an invalid MemberInstance when the path or property name is blank, the doodad is
    /// missing, the alias is unknown or the doodad lacks that component. Instance members are
    /// searched, both public and non-public.
    /// </summary>
    MemberInstance GetFieldOrProperty(string doodadPath, string componentName, string propertyName, Doodad triggeringDoodadOrNull, Doodad createdDoodadOrNull)
    {
      if (string.IsNullOrWhiteSpace(doodadPath) || string.IsNullOrWhiteSpace(propertyName))
        return new MemberInstance();

      Doodad doodad = null;

      if (doodadPath == TriggeringDoodad)
      {
        doodad = triggeringDoodadOrNull;
      }
      else if (doodadPath == CreatedDoodad)
      {
        doodad = createdDoodadOrNull;
      }
      else
      {
        doodad = Resolve(doodadPath);
      }

      if (doodad != null)
      {
        const BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        // Without a component name, the member is looked up on the doodad object itself.
        if (string.IsNullOrWhiteSpace(componentName))
        {
          return new MemberInstance(doodad, propertyName, bindingFlags);
        }
        else
        {
          var componentType = Factory.GetTypeFromAlias(componentName);

          if (componentType != null)
          {
            var component = doodad.Get(componentType);

            if (component != null)
            {
              return new MemberInstance(component, propertyName, bindingFlags);
            }
          }
        }
      }
      
      return new MemberInstance();
    }

    /// <summary>
    /// Runs without checking conditions. It counts the hold, marks the run and spends one from
    /// NumberOfRuns, then runs the actions now or after WaitTime. Both the hold release and any
    /// delayed actions are queued on the doodad's action list.
    /// </summary>
    public void ForceTrigger(Doodad triggeringDoodadOrNull)
    {
      // This is decremented by a separate action after HoldTime; the clamp guards against going
      // below zero.
      ++CurrentlyTriggering;

      {
        var releaseHoldAction = new ActionSequence();
        releaseHoldAction.Add(new ActionDelay(HoldTime));
        releaseHoldAction.Add(new ActionCall(delegate
        {
          --CurrentlyTriggering;
          if (CurrentlyTriggering < 0) CurrentlyTriggering = 0;
        }));
        Doodad.Actions.Add(releaseHoldAction);
      }

      HasRun = true;
      // -1 means unlimited and is never decremented; other values count down to 0, where
      // AttemptTrigger refuses to run. For example, 2 allows two gated runs.
      if (NumberOfRuns != -1) --NumberOfRuns;

      if (WaitTime <= 0.0f)
      {
        DoTriggerActions(triggeringDoodadOrNull);
      }
      else
      {
        var action = new ActionSequence();
        Doodad.Actions.Add(action);

        action.Add(new ActionDelay(WaitTime));
        // The triggering doodad is captured here, so the delayed actions act on the doodad from
        // the original attempt.
        action.Add(new ActionCall(delegate
        {
          DoTriggerActions(triggeringDoodadOrNull);
        }));
      }
    }

    static bool IsValidPixel(IHandle<CloneableResource<Pixel>> archetype)
    {
      return (archetype != null && archetype != PixelAssets.NonePixel);
    }

    /// <summary>
    /// Samples pixels within TestRadius of the target position and evaluates TestPixelCondition. If
    /// any sampled pixel's chunk is missing, the result is false whatever the condition.
    /// </summary>
    bool DoTestPixelCondition()
    {
      var targetPosition = GetTargetPosition(TestOffset, TestInWorldCoordinates, TestAtTargetDoodad);
      var pixelGrid = Space.Get<PixelGrid>();
      var radius = MathHelper.Clamp(TestRadius, 0.0f, 20.0f);
      var testForAIsValid = IsValidPixel(TestForPixelA);
      var testForBIsValid = IsValidPixel(TestForPixelB);
      var testForCIsValid = IsValidPixel(TestForPixelC);
      var hasA = false;
      var hasB = false;
      var hasC = false;
      var centerPixelPosition = pixelGrid.RealToPixelWorldPosition(targetPosition);
      // The loop scans a square of side 2*ceil(radius)+1 and skips cells outside the circle. For
      // radius 1.5, ceil gives 2 and a 5x5 square, but only the 9 cells with |x| and |y| at most 1
      // lie within 1.5.
      var circleBoundingBoxLength = (int)System.Math.Ceiling(radius);

      for (var y = -circleBoundingBoxLength; y <= +circleBoundingBoxLength; y++)
      for (var x = -circleBoundingBoxLength; x <= +circleBoundingBoxLength; x++)
      {
        var currentPosition = centerPixelPosition + new IntVec2(x, y);
        var currentDistance = (float)System.Math.Sqrt(x * x + y * y);

        if (currentDistance > radius) continue;

        {
          if (pixelGrid.GetChunkAt(currentPosition) == null)
          {
            // If the target pixel chunk doesn't exist, we don't want to trigger anything.

            return false;
          }

          var pixel = pixelGrid.GetPixelAtPosition(currentPosition);
          // An empty cell yields a null archetype.
          var pixelArchetype = (pixel != null) ? pixel.Archetype : null;
          var isA = (pixelArchetype == TestForPixelA);
          var isB = (pixelArchetype == TestForPixelB);
          var isC = (pixelArchetype == TestForPixelC);

          hasA |= isA;
          hasB |= isB;
          hasC |= isC;

          // NotABC and Empty can fail on a single pixel, so they exit early inside the loop;
          // AnyABC and AllABC need the whole circle.
          switch (TestPixelCondition)
          {
            case PixelCondition.NotABC:
            {
              if (isA && testForAIsValid) return false;
              if (isB && testForBIsValid) return false;
              if (isC && testForCIsValid) return false;
            } break;

            case PixelCondition.Empty:
            {
              if (pixel != null) return false;
            } break;
          }
        }
      }

      // Unset slots are made neutral: forced false for Any and Not, and forced true for All. With
      // all three unset, AllABC succeeds and AnyABC fails.
      switch (TestPixelCondition)
      {
        case PixelCondition.AnyABC:
        {
          if (!testForAIsValid) hasA = false;
          if (!testForBIsValid) hasB = false;
          if (!testForCIsValid) hasC = false;

          if (hasA || hasB || hasC) return true;
        } break;

        case PixelCondition.AllABC:
        {
          if (!testForAIsValid) hasA = true;
          if (!testForBIsValid) hasB = true;
          if (!testForCIsValid) hasC = true;

          if (hasA && hasB && hasC) return true;
        } break;

        case PixelCondition.NotABC:
        {
          if (!testForAIsValid) hasA = false;
          if (!testForBIsValid) hasB = false;
          if (!testForCIsValid) hasC = false;

          if (!hasA && !hasB && !hasC) return true;
        } break;

        // Reaching this point means the loop found no pixel.
        case PixelCondition.Empty:
        {
          return true;
        }
      }

      // Also reached when a check fails and for any condition value not listed above.
      return false;
    }

    /// <summary>
    /// Gates run in order: active flag, remaining runs, pixel test, property condition, then the
    /// dead-doodad check. The first failure returns without side effects.
    /// </summary>
    public void AttemptTrigger(Doodad triggeringDoodadOrNull)
    {
      if (Active == false) return;

      if (NumberOfRuns == 0) return;
      
      if (TestPixelCondition != PixelCondition.NotTested)
      {
        if (!DoTestPixelCondition()) return;
      }

      var conditionDoodadAMember = GetFieldOrProperty(ConditionDoodadA, ConditionComponentA, ConditionPropertyA, triggeringDoodadOrNull, null);

      // An invalid member skips the comparison, and ContinueOnCriticalFailure decides whether that
      // alone blocks the run.
      if (conditionDoodadAMember.IsValid)
      {
        var conditionAValue = conditionDoodadAMember.GetValue();
        var conditionBValue = Factory.PrimitiveFromString<object>(conditionDoodadAMember.DeclaredType, ConditionValueB);

        if (!TestCondition(Condition, conditionAValue, conditionBValue))
        {
          return;
        }
      }
      else if (!ContinueOnCriticalFailure)
      {
        return;
      }

      if (!String.IsNullOrWhiteSpace(ConditionDeadDoodad))
      {
        if (Resolve(ConditionDeadDoodad) != null)
        {
          return;
        }
      }

      ForceTrigger(triggeringDoodadOrNull);
    }

    /// <summary>
    /// Null maps to an empty string, so the string comparisons below never see null.
    /// </summary>
    public static string ToSafeString(object obj)
    {
      if (obj == null) return String.Empty;

      return obj.ToString();
    }

    /// <summary>
    /// Equals and NotEqual use object.Equals. Enum values from TriggerConditionReversed on are mapped
    /// to the base comparison with a and b swapped. When a is not IComparable, both operands are
    /// compared as strings.
    /// </summary>
    public static bool TestCondition(TriggerCondition condition, object a, object b)
    {
      if (condition == TriggerCondition.Equal)
      {
        return object.Equals(a, b);
      }
      if (condition == TriggerCondition.NotEqual)
      {
        return (object.Equals(a, b) == false);
      }

      // For example, value 201 becomes condition 101 evaluated as (b, a).
      if ((int)condition >= TriggerConditionReversed)
      {
        condition = (TriggerCondition)((int)condition - 100);

        var tmp = a;
        a = b;
        b = tmp;
      }

      var aString = ToSafeString(a);
      var bString = ToSafeString(b);
      var aComparable = a as IComparable;

      // Non-comparable values are compared by their string forms, so values whose strings are "10"
      // and "9" order with "10" first.
      if (aComparable == null)
      {
        aComparable = aString;
        a = aString;
        b = bString;
      }

      switch (condition)
      {
        case TriggerCondition.AIsLessThanB:       return (aComparable.CompareTo(b) < 0);
        case TriggerCondition.AIsLessOrEqualToB:  return (aComparable.CompareTo(b) <= 0);
        case TriggerCondition.AIsGreaterThanB:    return (aComparable.CompareTo(b) > 0);
        case TriggerCondition.AIsGreaterOrEqualToB:    return (aComparable.CompareTo(b) >= 0);
        // StartsWith, EndsWith and Contains always use the string forms, even for comparable
        // values.
        case TriggerCondition.AStartsWithB:       return (aString.StartsWith(bString));
        case TriggerCondition.AEndsWithB:         return (aString.EndsWith(bString));
        case TriggerCondition.AContainsB:         return (aString.Contains(bString));
      }

      return false;
    }

    void OnEditorEngineUpdate(EngineUpdateEvent e)
    {
      UpdateSprite();
    }

    void OnSpaceUpdateSpritesOnly(SpaceUpdateEvent e)
    {
      UpdateSprite();
    }

    void OnSpaceUpdate(SpaceUpdateEvent e)
    {
      if (!Active)
        return;

      UpdateSprite();

      // Uses scaled time, so the repeat interval follows the space's time scale.
      RepeatTimer += e.ScaledFrameTime;

      var collider = Owner.Get<Collider>();

      // Without a collider no repeat fires, though the sprite has already been updated.
      if (collider == null) return;

      var doRepeat = true;

      if (RepeatOnlyWhenTouching)
      {
        doRepeat = false;

        foreach (var contact in collider.Contacts)
        {
          if (CanDoodadTrigger(contact.Doodad))
          {
            doRepeat = true;
            break;
          }
        }
      }

      // The interval is subtracted rather than zeroed, so leftover time carries over: RepeatTime
      // 0.5 and a timer of 0.53 fires once and leaves 0.03. At most one attempt fires per frame,
      // and time keeps accumulating while nothing touches, so the first qualifying contact after a
      // long gap fires at once.
      if (doRepeat && RepeatTimer >= RepeatTime)
      {
        RepeatTimer -= RepeatTime;

        // Repeat attempts carry no triggering doodad.
        AttemptTrigger(null);
      }
    }

    void OnAttemptRunTrigger(TriggerEvent e)
    {
      AttemptTrigger(e.TriggeringDoodadOrNull);
    }

    void OnForceRunTrigger(TriggerEvent e)
    {
      ForceTrigger(e.TriggeringDoodadOrNull);
    }

    bool CanDoodadTrigger(Doodad doodad)
    {
      if (!String.IsNullOrWhiteSpace(OnlyTriggeredByDoodadName) && doodad.Name != OnlyTriggeredByDoodadName) return false;

      return true;
    }

    bool CanDoodadTrigger(CollisionEvent e)
    {
      return CanDoodadTrigger(e.OtherDoodad);
    }

    /// <summary>
    /// Entering and leaving contacts attempt the trigger with the other doodad as the cause, each
    /// gated by its own flag and the name filter.
    /// </summary>
    void OnCollisionStarted(CollisionEvent e)
    {
      if (!TriggerOnEnter) return;
      if (!CanDoodadTrigger(e)) return;

      AttemptTrigger(e.OtherDoodad);
    }

    void OnCollisionEnded(CollisionEvent e)
    {
      if (!TriggerOnExit) return;
      if (!CanDoodadTrigger(e)) return;

      AttemptTrigger(e.OtherDoodad);
    }
  }
}
