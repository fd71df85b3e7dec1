/*
 * Pixel metadata that changes the health of doodads touching the pixel, and may then spawn pixels
 * nearby or destroy its own pixel. Initialize adds it to PixelMeta's object-collision list,
 * through which OnObjectCollision is called. GetInfo builds a short description of these effects.
 */
using System;
using System.Collections.Generic;

namespace Mist
{
  public class PixelHealthChanger : MetaDataComponent, IObjectCollider, IPixelInfo
  {

    [Property]
    public float HealthPerSecond;
    [Property]
    public float SelfDestructionProbability;
    [Property]
    public IHandle<CloneableResource<Pixel>> TypeToCreate;
    [Property]
    public int CreateRadius;
    [Property]
    public int CreateCount;
    [Property]
    public float CreateProbability;

    [Property]
    public IHandle<StatusEffectResource> StatusEffect;

    [Property]
    public float StatusEffectScale;

    /// <summary>
    /// Returns null when HealthPerSecond is 0 and the status effect is null or the default. With -1
    /// and a named effect, the result reads "Hurts things and causes &lt;name&gt; effects".
    /// </summary>
    public string GetInfo(HashSet<Type> handledTypes)
    {
      string info = null;
      if (HealthPerSecond < 0)
      {
        info = "Hurts things";
      }
      else if (HealthPerSecond > 0)
      {
        info = "Heals things";
      }

      if (StatusEffect != null && StatusEffect != PixelAssets.DefaultStatusEffect)
      {
        if (info != null)
        {
          info += " and causes " + StatusEffect.Value.Name + " effects";
        }
        else
        {
          info = "Causes status effect " + StatusEffect.Value.Name;
        }
      }
      return info;
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);
      serializer.Member("HealthPerSecond", ref HealthPerSecond, -1);
      serializer.Member("SelfDestructionProbability", ref SelfDestructionProbability, 0);
      serializer.Member("TypeToCreate", ref TypeToCreate, null);
      serializer.Member("CreateRadius", ref CreateRadius, 3);
      serializer.Member("CreateCount", ref CreateCount, 1);
      serializer.Member("CreateProbability", ref CreateProbability, 0.25f);
      serializer.Member("StatusEffect", ref StatusEffect, PixelAssets.DefaultStatusEffect);
      serializer.Member("StatusEffectScale", ref StatusEffectScale, 1f);
    }

    public override void Initialize()
    {
      base.Initialize();
      MetaData.Get<PixelMeta>().ObjectCollisions.Add(this);
    }

    public void OnObjectCollision(ObjectPixelCollision e)
    {
      var health = e.Doodad.Get<Health>();
      if (health != null)
      {
        var info = new DamageInfo
        {
          Amount = HealthPerSecond * e.Update.ScaledFrameTime,
          Team = e.Pixel.Team,
          StatusEffect = StatusEffect,
          SourcePosition = e.WorldPoint,
          Scale = StatusEffectScale
        };

        // If Apply rejects the change, nothing is spawned and the pixel is not destroyed.
        if (!health.Apply(info))
        {
          return;
        }

        // There are CreateCount attempts, each with CreateProbability. Offsets fall within
        // ±CreateRadius on each axis, so a radius of 3 covers a 7×7 square, and occupied cells are
        // not overwritten. The random offsets are drawn even when TypeToCreate is null.
        for (var i = 0; i < CreateCount; ++i)
        {
          if (e.Grid.Rand.Chance(CreateProbability))
          {
            int ox = e.Grid.Rand.RangeMaxIncluded(-CreateRadius, CreateRadius);
            int oy = e.Grid.Rand.RangeMaxIncluded(-CreateRadius, CreateRadius);
            if (TypeToCreate != null)
            {
              e.Grid.AttemptCreatePixelAtPosition(TypeToCreate, e.Pixel.Location.WorldPosition + new IntVec2(ox, oy), PixelCreateMode.DoNotOverwrite);
            }
          }
        }
        if (e.Grid.Rand.Chance(SelfDestructionProbability))
        {
          e.Pixel.Destroy();
        }
      }
    }

  }
}
