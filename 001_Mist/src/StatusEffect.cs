/*
 * Defines a status effect's data and the doodad components that act while it is attached.
 * StatusEffectResource carries an effect's settings with their serialized defaults.
 * DoodadPixelSampler runs a PixelSampler at an offset from its owner on initialize, every space
 * update or death, as configured. StatusEffectColor and StatusEffectMovement push their values
 * onto the parent's Sprite, CharacterMovement and MotionBlur each update and reset them on
 * Destroy.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Mist
{
  public class StatusEffectResource : DirectDataResource
  {
    [Property]
    public string Name;

    [Property]
    public bool IsAttachable;

    [Property]
    public bool IsNegative;

    [Property]
    public int MinimumAffectorsPerFrame;

    [Property]
    public float TimeUntilAttached;

    [Property]
    public float Duration; // seconds (-1 is forever)
    
    [Property]
    public float KnockbackPerDamage;

    [Property]
    public Vector2 KnockbackConstant;

    [Property]
    public IHandle<ISoundResource> Sound;

    [Property]
    public IHandle<CloneableResource<Doodad>> AttachArchetype;

    [Property]
    public HashSet<IHandle<StatusEffectResource>> CancelsOut;

    /// <summary>
    /// Registers the HashSet of effect handles as a collection type named StatusEffectSet when the
    /// class is first used, so it is in place before CancelsOut is serialized.
    /// </summary>
    static StatusEffectResource ()
    {
      Factory.AddCollectionType<HashSet<IHandle<StatusEffectResource>>, IHandle<StatusEffectResource>>("StatusEffectSet");
    }
    /// <summary>
    /// Defaults given here: attachable, 20 affectors per frame, 0.5 s until attached, lasting
    /// forever, no knockback per damage, a constant knockback of (0,1), and an empty CancelsOut
    /// set.
    /// </summary>
    public override void Serialize(SerialStream serializer)
    {
      serializer.Member("Name",        ref Name, "Effect");
      serializer.Member("IsAttachable", ref IsAttachable, true);
      serializer.Member("MinimumAffectorsPerFrame", ref MinimumAffectorsPerFrame, 20);
      serializer.Member("TimeUntilAttached", ref TimeUntilAttached, 0.5f);
      serializer.Member("Duration", ref Duration, -1f);
      serializer.Member("AttachArchetype", ref AttachArchetype, null);
      serializer.Member("KnockbackPerDamage", ref KnockbackPerDamage, 0f);
      serializer.Member("KnockbackConstant", ref KnockbackConstant, new Vector2(0, 1));
      serializer.Member("Sound", ref Sound, null);
      serializer.Member("IsNegative", ref IsNegative, false);
      serializer.Member("CancelsOut", ref CancelsOut, new HashSet<IHandle<StatusEffectResource>>());

    }

  }
  
  /// <summary>
  /// Run reads the owner's Transform2D to place the sample.
  /// </summary>
  [Dependency(typeof(Transform2D))]
  public class DoodadPixelSampler : DoodadComponent
  {
    [Property]
    public PixelSampler Sampler;

    [Property]
    public Vector2 Offset;

    [Property]
    public bool OnInitialize;

    [Property]
    public bool OnUpdate;

    [Property]
    public bool OnDeath;

    private Transform2D Transform;
    private PixelGrid   Grid;

    /// <summary>
    /// In editor mode it returns before fetching Transform and Grid, so no trigger is wired and Run
    /// never executes there.
    /// </summary>
    public override void Initialize()
    {
      base.Initialize();

      if (this.Activity.RunMode == ActivityMode.Editor)
      {
        return;
      }

      Transform = Owner.Get<Transform2D>();
      Grid      = this.Space.Get<PixelGrid>();

      if (OnInitialize)
      {
        Run();
      }

      if (OnUpdate)
      {
        this.ConnectTo<SpaceUpdateEvent>(Space, global::Mist.Space.Events.Update, OnSpaceUpdate, null);
      }

      if (OnDeath)
      {
        this.ConnectToSelf<HealthEvent>(Health.Events.Death, OnDoodadDeath);
      }
    }

    private void Run()
    {
      // Offset is in the owner's local space; it is moved to world space, then to pixel
      // coordinates, for the sampler.
      var worldPosition = Vector2.Transform(Offset, Transform.ToWorld);
      var pixelPosition = Grid.RealToPixelWorldPosition(worldPosition);

      Sampler.Run(Grid, pixelPosition);
    }

    private void OnSpaceUpdate(SpaceUpdateEvent e)
    {
      Run();
    }

    private void OnDoodadDeath(HealthEvent e)
    {
      Run();
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      serializer.Member("Sampler",            ref Sampler, new PixelSampler());
      serializer.Member("Offset",             ref Offset, Vector2.Zero);
      serializer.Member("OnInitialize",       ref OnInitialize, false);
      // OnUpdate defaults to true, so a sampler runs every space update unless turned off.
      serializer.Member("OnUpdate",           ref OnUpdate, true);
      serializer.Member("OnDeath",            ref OnDeath, false);
    }
  }

  public class StatusEffectColor : DoodadComponent
  {
    [Property]
    public Color Color;

    public override void Initialize()
    {
      base.Initialize();
      this.ConnectTo<SpaceUpdateEvent>(Space, global::Mist.Space.Events.Update, OnSpaceUpdate, null);
    }

    /// <summary>
    /// Reapplies the color every update while the component lives.
    /// </summary>
    private void OnSpaceUpdate(SpaceUpdateEvent e)
    {
      var sprite = Parent.Get<Sprite>();
      if (sprite != null)
      {
        sprite.Color = Color;
      }
    }

    /// <summary>
    /// Resets the sprite's color to white on removal.
    /// </summary>
    public override void Destroy()
    {
      base.Destroy();
      var sprite = Parent.Get<Sprite>();
      if (sprite != null)
      {
        sprite.Color = Color.White;
      }
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);
      serializer.Member("Color", ref Color, Color.Blue);
    }
  }

  public class StatusEffectMovement : DoodadComponent
  {
    [Property]
    public float SpeedScale;
    [Property]
    public float JumpScale;
    [Property]
    public bool MotionBlur;

    public override void Initialize()
    {
      base.Initialize();
      this.ConnectTo<SpaceUpdateEvent>(Space, global::Mist.Space.Events.Update, OnSpaceUpdate, null);
    }

    /// <summary>
    /// Writes the scales and blur state every update while the effect lasts.
    /// </summary>
    private void OnSpaceUpdate(SpaceUpdateEvent e)
    {
      var movement = Parent.Get<CharacterMovement>();
      if (movement != null)
      {
        movement.ExternalSpeedScale = SpeedScale;
        movement.ExternalJumpScale = JumpScale;
      }

      var blur = Parent.Get<MotionBlur>();
      if (blur != null)
      {
        blur.Active = MotionBlur;
      }
    }

    /// <summary>
    /// Puts both scales back to 1; the blur is switched off only when this effect had turned it on.
    /// </summary>
    public override void Destroy()
    {
      base.Destroy();

      var movement = Parent.Get<CharacterMovement>();
      if (movement != null)
      {
        movement.ExternalSpeedScale = 1;
        movement.ExternalJumpScale = 1;
      }

      if (MotionBlur)
      {
        var blur = Parent.Get<MotionBlur>();
        if (blur != null)
        {
          blur.Active = false;
        }
      }
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      serializer.Member("SpeedScale",       ref SpeedScale, 1.0f);
      serializer.Member("JumpScale",        ref JumpScale, 1.0f);
      serializer.Member("MotionBlur",       ref MotionBlur, false);
    }
  }
}
