/*
 * Keeps a health value under a maximum and raises Changed, Revive, PreDeath and Death events as
 * the value crosses zero. It also manages status effects per resource. Apply takes damage and
 * healing. It filters by immunities, AffectedBy, team and death, builds up exposure toward
 * activating a status effect, applies knockback and sound, then changes Value. Each space update
 * advances the timers of active effects and decays the exposure of inactive ones. It also resets
 * the per-frame counters, so all Apply calls within one frame add up against them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Mist
{
  public class Health : DoodadComponent
  {
    /// <summary>
    /// Starts at 0 until Total is set or loaded, and Percent divides by it.
    /// </summary>
    float TotalInternal = 0;
    float ValueInternal = 0;
    [Property]
    public float Total
    {
      get { return TotalInternal; }
      set
      {
        // Zero or negative values are ignored and the old total is kept.
        if (value <= 0)
          return; // can't have negative or 0 max health
        TotalInternal = value;
      }
    }

    [Property]
    public float Value
    {
      get { return ValueInternal; }
      set
      {
        // our value can't exceed total
        if (value > Total)
          value = Total;

        // Assigning the current value raises no events at all.
        if (ValueInternal != value)
        {
          // Dead or alive is read before the write, so crossing zero can be detected in either
          // direction.
          bool wasDead = IsDead;

          // health event
          var delta = value - ValueInternal;
          ValueInternal = value;
          this.SendEvent<HealthEvent>(this, Events.Changed,
            new HealthEvent()
            {
              ChangeAmount = delta,
              Health = this
            });

          // check need to revive
          if (wasDead)
          {
            if (!IsDead)
            {
              this.SendEvent<HealthEvent>(this, Events.Revive,
                new HealthEvent()
                {
                  ChangeAmount = delta,
                  Health = this
                });
            }
          }
          else
          {
            // check need to die
            if (IsDead)
            {
              var ev = new HealthEvent()
              {
                ChangeAmount = delta,
                Health = this
              };
              // Active effects are switched off before the death events, so listeners see none
              // still active. PreDeath and Death then receive the same event object.
              foreach (var state in StatusEffectStates.Values)
                if (state.Active)
                  DeactivateStatusEffect(state.StatusEffect);

              this.SendEvent<HealthEvent>(this, Events.PreDeath, ev);
              this.SendEvent<HealthEvent>(this, Events.Death, ev);

              if (DestroyOnDeath)
                Owner.Destroy();
            }
          }
        }
      }
    }

    public void Kill()
    {
      // Goes through the setter. At exactly 0 nothing happens. At -5 the value moves to 0 and
      // Changed fires, but neither Revive nor Death does.
      this.Value = 0;
    }

    [Property]
    public bool DestroyOnDeath = false;

    [Property]
    public int Team = 0;

    [Property]
    public bool ImmuneToHealthChanges = false;

    [Property]
    public bool ImmuneToStatusEffects = false;

    /// <summary>
    /// Zero health counts as dead.
    /// </summary>
    public bool IsDead { get { return ValueInternal <= 0; } }
    /// <returns>Gets value percent between 0 and 1.0f, inclusive.</returns>
    public float Percent
    {
      // With Total 100 and Value 25 this reads 0.25, and setting 0.5 makes Value 50.
      get { return Value / Total; }
      set { Value = Total * value; }
    }

    /// <summary>
    /// Holds one state per effect resource. An entry stays after it is deactivated and is reused
    /// later.
    /// </summary>
    Dictionary<IHandle<StatusEffectResource>, StatusEffectState> StatusEffectStates = 
      new Dictionary<IHandle<StatusEffectResource>, StatusEffectState>();
    /// <summary>
    /// Kept so that a new effect sound starts only after the previous one has stopped or been
    /// disposed.
    /// </summary>
    SoundInstance EffectSoundInstance = null;

    /// <summary>
    /// An empty list accepts every effect, while a non-empty one limits Apply to the effects it
    /// lists.
    /// </summary>
    public List<IHandle<StatusEffectResource>> AffectedBy;

    public List<IHandle<StatusEffectResource>> Immunities;

    static Health()
    {
      // Registers the list type under "StatusEffectList" once, before the type is first used.
      Factory.AddCollectionType<List<IHandle<StatusEffectResource>>, IHandle<StatusEffectResource>>("StatusEffectList");
    }

    public static class Events
    {
      public static readonly Event<HealthEvent> PreDeath = new Event<HealthEvent>(false);
      public static readonly Event<HealthEvent> Death = new Event<HealthEvent>(false);
      public static readonly Event<HealthEvent> Revive = new Event<HealthEvent>(false);
      public static readonly Event<HealthEvent> Changed = new Event<HealthEvent>(false);

      public static readonly Event<StatusEffectEvent> StatusEffectActivated = new Event<StatusEffectEvent>(false);
      public static readonly Event<StatusEffectEvent> StatusEffectDeactivated = new Event<StatusEffectEvent>(false);
    }

    public override void Initialize()
    {
      base.Initialize();
      ConnectTo<SpaceUpdateEvent>(Space, Mist.Space.Events.Update, this.OnSpaceUpdate);
      
    }

    public void OnSpaceUpdate(SpaceUpdateEvent e)
    {
      // Each Deactivate call changes only the state object and never the dictionary itself, so
      // enumerating the values stays valid.
      foreach(var state in StatusEffectStates.Values)
      {
        // check for destruction of effect doodad
        if (state.DoodadEffect != null && state.DoodadEffect.IsAlive == false)
          DeactivateStatusEffect(state.StatusEffect);

        // update timers
        if (state.Active)
        {
          state.TimeAttached += Space.LastUpdate.ScaledFrameTime;
          float duration = state.StatusEffect.Value.Duration;
          // if duration is negative, is considered infinite (until something destroys it).
          if (duration >= 0 && state.TimeAttached >= duration)
            DeactivateStatusEffect(state.StatusEffect);
          
          // reset for next update
          state.AffectorsThisFrame = 0;
          state.AffectedThisFrame = false;
          state.AccumulatedApplyTime = 0;
        }
        else
        {
          state.TimeAttached = 0;
          // don't apply while not inside affectors (it's a long countdown)
          if (!state.AffectedThisFrame)
          {
            // Exposure decays while no affector hits the effect. For example, 0.3 minus a frame of
            // 0.016 gives 0.284, and the value never drops below 0.
            state.AccumulatedApplyTime -= e.ScaledFrameTime;
            if (state.AccumulatedApplyTime < 0)
              state.AccumulatedApplyTime = 0;
          }

          // reset for next update
          state.AffectorsThisFrame = 0;
          state.AffectedThisFrame = false;
        }
      }
    }


    public bool IsStatusAnyEffectActive
    {
      get
      {
        foreach (var state in StatusEffectStates.Values)
          if (state.Active)
            return true;
        return false;
      }
    }
    public bool IsStatusEffectActive(IHandle<StatusEffectResource> statusEffect)
    {
      if (StatusEffectStates.ContainsKey(statusEffect))
        return StatusEffectStates[statusEffect].Active;
      return false;
    }

    public void ActivateStatusEffect(IHandle<StatusEffectResource> statusEffect)
    {
      // A state is created on first use and kept in the dictionary afterwards, whether active
      // or not.
      var state = StatusEffectStates.GetOrInsertNew(statusEffect);
      state.StatusEffect = statusEffect;

      // check if is already active
      if (state.Active)
        return;

      // check for existing effects that cancels this one out
      bool someCanceled = false;
      // If any active effect appears in this effect's CancelsOut, both end up inactive. Only the
      // other effect gets a deactivation event.
      foreach(var stateCompare in StatusEffectStates.Values)
      {
        if (stateCompare.Active &&
            statusEffect.Value.CancelsOut.Contains(stateCompare.StatusEffect))
        {
          DeactivateStatusEffect(stateCompare.StatusEffect);
          someCanceled = true;
        }
      }
      if (someCanceled)
        return; // don't activate this one -- it would cancel itself out

      // create the doodad effect
      var attachArchetype = statusEffect.Value.AttachArchetype;
      if (statusEffect.Value.AttachArchetype != null)
      {
        // The visual is created as a child of this doodad, and Deactivate or the update loop
        // destroys it.
        state.DoodadEffect = Doodad.CreateAsChild(attachArchetype);
      }
      else
      {
        state.DoodadEffect = null;
      }

      // mark as active
      state.Active = true;
      state.AccumulatedApplyTime = 0;
      state.AffectorsThisFrame = 0;
      state.AffectedThisFrame = false;

      // send off events
      Owner.SendEvent<StatusEffectEvent>(this, Events.StatusEffectActivated,
        new StatusEffectEvent()
        {
          Health = this,
          StatusEffect = statusEffect
        });
    }

    public void DeactivateStatusEffect(IHandle<StatusEffectResource> statusEffect)
    {
      // Unknown or already inactive effects are ignored, so repeated calls are harmless.
      if (!StatusEffectStates.ContainsKey(statusEffect))
        return;

      var state = StatusEffectStates[statusEffect];

      if (!state.Active)
        return;

      // mark as inactive
      state.Active = false;
      state.AccumulatedApplyTime = 0;
      state.AffectorsThisFrame = 0;
      state.AffectedThisFrame = false;

      // destroy child
      if (state.DoodadEffect != null &&
        state.DoodadEffect.IsAlive)
        state.DoodadEffect.Destroy();

      // send off events
      Owner.SendEvent<StatusEffectEvent>(this, Events.StatusEffectDeactivated,
        new StatusEffectEvent()
        {
          Health = this,
          StatusEffect = statusEffect
        });
    }

    #region Combat & Health Methods
    public bool Apply(DamageInfo info)
    {
      // A null effect is replaced on the caller's DamageInfo itself, so later code always has an
      // effect.
      if (info.StatusEffect == null)
        info.StatusEffect = PixelAssets.DefaultStatusEffect;

      // check immunities
      if (Immunities.Contains(info.StatusEffect))
        return false;

      // check if we're affected by this
      if (AffectedBy.Count != 0 && !AffectedBy.Contains(info.StatusEffect))
        return false;

      // check if negative/positive and dead
      if (info.Amount > 0)
        if (IsDead && info.Options != HealthOptions.AllowRevival)
          return false;

      bool affected = false;
      var statusEffectRes = info.StatusEffect.Value;

      // apply status effect if applicable
      if (!ImmuneToStatusEffects &&
          !IsDead && // cannot be affected by status if we're dead. 
          statusEffectRes.IsAttachable)
      {
        // don't apply if its negative and on my team.
        if (!statusEffectRes.IsNegative || Team != info.Team)
        {

          // apply status effect
          var state = StatusEffectStates.GetOrInsertNew(info.StatusEffect);
          state.StatusEffect = info.StatusEffect;
          // In each frame, exposure counts only until the threshold is first met. Example: with
          // MinimumAffectorsPerFrame 2 and Scale 1, the first call reaches 1 and the second
          // reaches 2, which sets the flag and adds dt*Scale. With TimeUntilAttached 0.5 and dt
          // 1/60, about 30 such frames attach the effect.
          if (!state.Active && !state.AffectedThisFrame)
          {
            state.AffectorsThisFrame += info.Scale;
            // if affectors dont pass minimum, reset the timer
            if (state.AffectorsThisFrame >= info.StatusEffect.Value.MinimumAffectorsPerFrame)
            {
              state.AffectedThisFrame = true;
              state.AccumulatedApplyTime += Space.LastUpdate.ScaledFrameTime * info.Scale;
              if (state.AccumulatedApplyTime >= info.StatusEffect.Value.TimeUntilAttached)
                ActivateStatusEffect(info.StatusEffect);
            }
          }
          // This is set even when the per-frame minimum was not reached.
          affected = true;
        }
      }

      // don't hurt our pals.
      if (info.Amount < 0 &&
          Team == info.Team)
        return false;

      // apply damage if applicable
      if (!ImmuneToHealthChanges && 
        info.Amount != 0)
      {
        // knockback
        Vector2 knockback = Vector2.Zero;
        var transform = Owner.Get<Transform2D>();
        // A SourcePosition of exactly (0,0) means no direction, so knockback stays zero.
        if (transform != null && info.SourcePosition != Vector2.Zero)
        {
          // Example: target at (10,0), source at (5,0) and KnockbackConstant (0,1) give (1,1),
          // which normalizes to about (0.707,0.707). A KnockbackPerDamage of 2 and an Amount of
          // -10 scale it by 20, giving about (14.1,14.1).
          knockback = (transform.WorldPosition - info.SourcePosition).NormalizedOrZero();
          knockback += info.StatusEffect.Value.KnockbackConstant;
          knockback = knockback.NormalizedOrZero();
        }
        knockback *= info.StatusEffect.Value.KnockbackPerDamage * Math.Abs(info.Amount);
        var body = Owner.Get<PixelBody>();
        if (body != null)
          body.LinearVelocity += knockback;


        affected = true;

        // sound
        var sound = info.StatusEffect.Value.Sound;
        if (sound != null)
          if (sound != SoundAssets.NoneSoundCue && sound != SoundAssets.NoneSoundEffect)
          {
            // A new effect sound plays only when none is playing, so rapid hits don't stack
            // sounds.
            if (EffectSoundInstance == null ||
              EffectSoundInstance.IsDisposed ||
              EffectSoundInstance.State == Microsoft.Xna.Framework.Audio.SoundState.Stopped)
            {
              var soundEmitter = Owner.Get<SoundEmitter2D>();
              if (soundEmitter != null)
                EffectSoundInstance = soundEmitter.Play(sound);
            }
          }

        // Goes through the setter, so clamping, events, death and revival all apply here.
        Value += info.Amount;
      }

      return affected;
    }

      public override void Serialize(SerialStream serializer)
      {
        base.Serialize(serializer);

        // don't want value serlized while having ctor inited... if you find problems with health
        // serialization, blame this. (or better find a solution)
        Total = serializer.Property("Total", Total, 100);
        // Writes the backing field directly, so loading skips the clamp to Total and raises no
        // health or death events.
        ValueInternal = serializer.Property("Value", ValueInternal, 100);
        // The default here is true, while the field initializer is false.
        serializer.Member("DestroyOnDeath", ref DestroyOnDeath, true);
        serializer.Member("Team", ref Team, 0);
        serializer.Member("AffectedBy", ref AffectedBy, new List<IHandle<StatusEffectResource>>());
        serializer.Member("Immunities", ref Immunities, new List<IHandle<StatusEffectResource>>());
        serializer.Member("ImmuneToHealthChanges", ref ImmuneToHealthChanges, false);
        serializer.Member("ImmuneToStatusEffects", ref ImmuneToStatusEffects, false);
        
      }

    #endregion

    #region Extension Methods
    /// <summary>
    /// Gets team the doodad belongs to, or 0 if the doodad has no Health component.
    /// </summary>    
    public static int GetTeam(Doodad doodad)
    {
      var health = doodad.Get<Health>();
      if (health != null)
        return health.Team;
      return 0;
    }

    #endregion
  }

  public class HealthEvent : BaseEvent<HealthEvent>
  {
    /// <summary>
    /// Holds the new value minus the old one after clamping. With Value 90, Total 100 and +20, this
    /// is 10.
    /// </summary>
    public float ChangeAmount;
    public Health Health;
  }

  public class StatusEffectEvent : BaseEvent<StatusEffectEvent>
  {
    public IHandle<StatusEffectResource> StatusEffect;
    public Health Health;
  }

  /// <summary>
  /// Per-effect record. AccumulatedApplyTime is the exposure toward attaching, TimeAttached is the
  /// time spent active, and the two frame fields are cleared every update.
  /// </summary>
  public class StatusEffectState
  {
    public IHandle<StatusEffectResource> StatusEffect;
    public bool Active = false;
    public float AccumulatedApplyTime = 0;
    public float TimeAttached = 0;
    public float AffectorsThisFrame = 0;
    public bool AffectedThisFrame = false;
    public Doodad DoodadEffect;
  }

}
