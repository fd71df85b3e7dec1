/*
 * Describes one pixel effect as editable, serialized settings and applies it to a pixel grid. Run
 * rolls Probability, then for Create, Destroy and Convert it may destroy the self and other
 * pixels. It then works out a target cell from Target, Offset and a random jitter and packs it
 * into a PixelSamplerContext. That context goes either to SampleRandomPixel, RandomCount times, or
 * to SampleFilledShape, which visits every cell of the shape. Both call SamplePixel, which acts on
 * one cell according to Mode, and afterwards Run triggers the sound and camera shake. All
 * randomness comes from grid.Rand, and ComputeDescription turns the same settings into readable
 * text lines.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;

namespace Mist
{
 [AutoSerialize]
 public class PixelSample : ISerialized
 {
  [Property] [AutoSerialize]
  public PixelSamplerMode Mode = PixelSamplerMode.Create;
  /// <summary>
  /// For Create and Convert, Run returns early when this is null or NonePixel, while Destroy
  /// ignores it.
  /// </summary>
  [Property] [AutoSerialize]
  public IHandle<CloneableResource<Pixel>> PixelType = PixelAssets.NonePixel;
  [Property] [AutoSerialize]
  public PixelShapeMode ShapeMode;
  [Property] [AutoSerialize]
  public PixelShape Shape = PixelShape.SinglePixel;
  /// <summary>
  /// Sets the square's half-width after rounding up and the circle's radius, and it is the divisor
  /// in GetCircularVelocity.
  /// </summary>
  [Property] [AutoSerialize]
  public float Radius = 2.0f;
  [Property] [AutoSerialize]
  public List<IHandle<Texture2DResource>> Shapes = new List<IHandle<Texture2DResource>>();
  /// <summary>
  /// Used only in Random shape mode, where the whole part is a guaranteed number of samples and the
  /// fraction is the chance of one more, so 2.3 means two samples plus a 30% chance of a third.
  /// </summary>
  [Property] [AutoSerialize]
  public float RandomCount = 1.0f;
  /// <summary>
  /// Checked against the pixel in the target cell, together with the default expression below that
  /// matches the mode.
  /// </summary>
  [Property] [AutoSerialize]
  public TagExpression TagCondition = TagExpression.Default;
  [Property] [AutoSerialize]
  public PixelSamplerTarget Target;
  [Property] [AutoSerialize]
  public IntVec2 Offset = Mist.IntVec2.Zero;
  /// <summary>
  /// Inclusive bounds for a random jitter added after Offset, and a box that is all zero means no
  /// jitter.
  /// </summary>
  [Property] [AutoSerialize]
  public IntAabb2 RandomOffsetArea = Mist.IntAabb2.Zero;
  [Property] [AutoSerialize]
  public float Probability = 1.0f;
  /// <summary>
  /// Defaults passed with TagCondition, so for example Destroy and Convert use "!Indestructible"
  /// and Create uses Nothing.
  /// </summary>
  public static readonly TagExpression NotIndestructible = TagExpression.Parse("!Indestructible");
  public static readonly TagExpression NotInvisiBlock = TagExpression.Parse("!InvisiBlock");
  public static readonly TagExpression DefaultSample = TagExpression.Anything;
  public static readonly TagExpression DefaultCreate = TagExpression.Nothing;
  public static readonly TagExpression DefaultDestroy = NotIndestructible;
  public static readonly TagExpression DefaultConvert = NotIndestructible;
  public static readonly TagExpression DefaultVelocity = TagExpression.Anything;
  public static readonly TagExpression DefaultTemperature = TagExpression.Anything;
  [Property] [AutoSerialize]
  public Vector2 ConstantVelocity = Vector2.Zero;
  [Property] [AutoSerialize]
  public float GivenVelocityScale = 1.0f;
  [Property] [AutoSerialize]
  public float ShapeVelocityScale = 1.0f;
  /// <summary>
  /// Rolled in Run only for the Create, Destroy and Convert modes, and ComputeDescription treats
  /// exactly 1.0 as certain.
  /// </summary>
  [Property] [AutoSerialize]
  public float OtherDestructionProbability;
  [Property] [AutoSerialize]
  public float SelfDestructionProbability;
  [Property] [AutoSerialize]
  public bool OnlyWhenPixelDestroyed;
  [Property] [AutoSerialize]
  public float Temperature;
  [Property] [AutoSerialize]
  public float AddedCameraShake;
  [Property] [AutoSerialize]
  public float CameraShakeMinRadius = 100.0f;
  [Property] [AutoSerialize]
  public float CameraShakeMaxRadius = 1000.0f;
  [Property] [AutoSerialize]
  public IHandle<PixelSoundEventResource> Sound;
  [Property] [AutoSerialize]
  public int MaxPixelsInArea;
  /// <summary>
  /// When set, created pixels take the self pixel's team; otherwise they get Team.Neither.
  /// </summary>
  [Property] [AutoSerialize]
  public bool TransferTeam;
  /// <summary>
  /// When set, each pixel made by Create or Convert is mirrored through the level's connected
  /// NetworkClient, if one exists.
  /// </summary>
  [Property] [AutoSerialize]
  public bool Networked;

  static PixelSample()
  {
   // Registers the collection type used by Shapes with Factory under the name "TextureList".
   Factory.AddCollectionType<List<IHandle<Texture2DResource>>, IHandle<Texture2DResource>>("TextureList");
  }

  /// <summary>
  /// selfPixel and otherPixel may be null, and pixelsOut, when given, collects every pixel that is
  /// created, pushed, heated or sampled.
  /// </summary>
  internal void Run(PixelGrid grid, Pixel selfPixel, IntVec2 selfPosition, Pixel otherPixel, IntVec2 otherPosition, Vector2 velocity, List<Pixel> pixelsOut = null)
  {
   FastRandom rand = grid.Rand;
   // The probability roll comes first, so a failed roll skips the destruction, the sound and the
   // shake as well.
   if (!rand.Chance(Probability))
   {
    return;
   }

   if (Mode == PixelSamplerMode.Create || Mode == PixelSamplerMode.Destroy || Mode == PixelSamplerMode.Convert)
   {
    if (Mode != PixelSamplerMode.Destroy && (PixelType == null || PixelType == PixelAssets.NonePixel))
    {
     return;
    }

    // Both chances are rolled before either pixel is destroyed, so two random numbers are drawn
    // each time whatever the outcome.
    bool otherShouldBeDestroyed = rand.Chance(OtherDestructionProbability);
    bool selfShouldBeDestroyed = rand.Chance(SelfDestructionProbability);
    if (selfShouldBeDestroyed)
    {
     if (ObjectLife.IsAlive(selfPixel))
     {
      selfPixel.Destroy();
     }
    }

    if (otherShouldBeDestroyed)
    {
     if (ObjectLife.IsAlive(otherPixel))
     {
      otherPixel.Destroy();
     }
    }

    bool anyDestroyed = selfShouldBeDestroyed || otherShouldBeDestroyed;
    // Any destruction above has already happened before this early return.
    if (OnlyWhenPixelDestroyed && !anyDestroyed)
    {
     return;
    }
   }

   IntVec2 position = selfPosition;
   if (Target == PixelSamplerTarget.OtherPosition)
   {
    position = otherPosition;
   }

   position += Offset;

   IntAabb2 offsetArea = RandomOffsetArea;
   // An all-zero box skips both random rolls.
   if (offsetArea.Min != IntVec2.Zero || offsetArea.Max != IntVec2.Zero)
   {
    position.X += rand.RangeMaxIncluded(offsetArea.Min.X, offsetArea.Max.X);
    position.Y += rand.RangeMaxIncluded(offsetArea.Min.Y, offsetArea.Max.Y);
   }

   PixelSamplerContext context;
   context.Position = position;
   context.GivenVelocity = velocity;
   context.ShapeVelocity = Vector2.Zero;
   context.PixelsOut = pixelsOut;
   context.Grid = grid;
   if (selfPixel != null && TransferTeam)
   {
    context.Team = selfPixel.Team;
   }
   else
   {
    context.Team = Team.Neither;
   }

   if (ShapeMode == PixelShapeMode.Random)
   {
    int intCount = (int)RandomCount;
    float fractionCount = RandomCount - (float)System.Math.Truncate(RandomCount);
    // The loop runs intCount + 1 times, and only the last pass depends on the fractional chance.
    // For 2.3, passes 0 and 1 always sample and pass 2 samples with Chance(0.3).
    for (int i = 0; i <= intCount; i++)
    {
     if (i == intCount)
     {
      if (!rand.Chance(fractionCount))
      {
       break;
      }
     }

     SampleRandomPixel(ref context);
    }
   }
   else
   {
    SampleFilledShape(ref context);
   }

   // The sound goes to the self pixel, or to the other pixel when self is null.
   Pixel notifyPixel = selfPixel ?? otherPixel;
   if (notifyPixel != null)
   {
    notifyPixel.SoundEventOccurred(Sound);
   }

   if (AddedCameraShake != 0)
   {
    // The shake is centered on the final target cell after offset and jitter, converted to world
    // space.
    Vector2 effectPosition = grid.PixelToRealWorldPosition(position);
    var cameraContainer = grid.Space.Get<CameraContainer>();
    if (cameraContainer != null)
    {
     if (!ObjectLife.IsAlive(grid.Space))
     {
      return;
     }
     cameraContainer.ApplyShake(effectPosition, CameraShakeMinRadius, CameraShakeMaxRadius, AddedCameraShake);
    }
   }
  }

  /// <summary>
  /// Appends lines that start with "  + ". The mode-specific lines appear only when Shape is not
  /// the enum's default value, and a Create with a self-destruction chance of at least 0.1 reads
  /// "Turns into", which also suppresses the self-destruction line below.
  /// </summary>
  internal void ComputeDescription(StringBuilder builder)
  {
   bool done = false;
   if (Shape != default(PixelShape))
   {
    switch (Mode)
    {
     case PixelSamplerMode.Temperature:
      if (Temperature < 0.0f)
      {
       builder.AppendLine("  + Makes things cold");
      }
      else if (Temperature > 0.0f)
      {
       builder.AppendLine("  + Makes things hot");
      }

      if (TagCondition.IsNotBasic)
      {
       builder.AppendLine("  + Only applies to " + TagCondition.ToString(PixelMeta.GetFriendlyTagName));
      }

      break;
     case PixelSamplerMode.Create:
      if (SelfDestructionProbability >= 0.1f)
      {
       builder.AppendLine("  + Turns into " + PixelType.Value.Identifier.FriendlyNameWithSpaces);
       done = true;
      }
      else
      {
       builder.AppendLine("  + Creates " + PixelType.Value.Identifier.FriendlyNameWithSpaces);
      }

      if (TagCondition.IsNotBasic)
      {
       builder.AppendLine("  + Overwrties " + TagCondition.ToString(PixelMeta.GetFriendlyTagName));
      }

      break;
     case PixelSamplerMode.Destroy:
      // A single pixel destroying at its own position only removes itself, so no "other pixels"
      // line is written.
      if (!(Shape == PixelShape.SinglePixel && Target == PixelSamplerTarget.SelfPosition))
      {
       builder.AppendLine("  + Destroys other pixels");
      }

      if (TagCondition.IsNotBasic)
      {
       builder.AppendLine("  + Only applies to " + TagCondition.ToString(PixelMeta.GetFriendlyTagName));
      }

      break;
     case PixelSamplerMode.Convert:
      builder.AppendLine("  + Turns " + TagCondition.ToString(PixelMeta.GetFriendlyTagName) + " into " + PixelType.Value.Identifier.FriendlyNameWithSpaces);
      break;
     case PixelSamplerMode.Velocity:
      builder.AppendLine("  + Applies force to other pixels");
      if (TagCondition.IsNotBasic)
      {
       builder.AppendLine("  + Only applies to " + TagCondition.ToString(PixelMeta.GetFriendlyTagName));
      }

      break;
    }
   }

   if (!done)
   {
    if (SelfDestructionProbability == 1.0f)
    {
     builder.AppendLine("  + Destroys itself");
    }
    else if (SelfDestructionProbability > 0.0f)
    {
     builder.AppendLine("  + May destroy itself");
    }
   }

   if (OtherDestructionProbability == 1.0f)
   {
    builder.AppendLine("  + Destroys the other pixel");
   }
   else if (OtherDestructionProbability > 0.0f)
   {
    builder.AppendLine("  + May destroy the other pixel");
   }
  }

  /// <summary>
  /// Gives the unit direction from the center toward (x, y), or zero at the center; for example (3,
  /// 4) gives (0.6, 0.8).
  /// </summary>
  private Vector2 GetCircularVelocity(int x, int y)
  {
   return new Vector2((float)x / Radius, (float)y / Radius).NormalizedOrZero();
  }

  private void SampleFilledShape(ref PixelSamplerContext context)
  {
   // The copy keeps context.Position as the shape's center while newContext moves from cell to
   // cell.
   PixelSamplerContext newContext = context;
   if (Shape == PixelShape.SinglePixel)
   {
    SamplePixel(ref newContext);
   }
   else if (Shape == PixelShape.Square)
   {
    // For Radius 2.5 the extent is 3, so 7 × 7 = 49 cells are visited.
    int extent = (int)System.Math.Ceiling(Radius);
    for (int y = -extent; y <= extent; ++y)
    {
     for (int x = -extent; x <= extent; ++x)
     {
      newContext.ShapeVelocity = GetCircularVelocity(x, y);
      newContext.Position = context.Position + new IntVec2(x, y);
      SamplePixel(ref newContext);
     }
    }
   }
   else if (Shape == PixelShape.Circle)
   {
    int extent = (int)System.Math.Ceiling(Radius);
    float distanceLimit = Radius;
    for (int y = -extent; y <= extent; ++y)
    {
     for (int x = -extent; x <= extent; ++x)
     {
      Vector2 dirVect = new Vector2(x, y);
      // The strict test minus a small epsilon leaves out cells at exactly the radius. For Radius
      // 2, (2, 0) is excluded and 9 cells remain, the center plus the eight neighbors.
      if (dirVect.Length() < distanceLimit - 0.0001f)
      {
       newContext.ShapeVelocity = GetCircularVelocity(x, y);
       newContext.Position = context.Position + new IntVec2(x, y);
       SamplePixel(ref newContext);
      }
     }
    }
   }
   else if (Shape == PixelShape.Custom)
   {
    Texture2DResource texture = GetRandomShapeTexture(context.Grid);
    Color[] data = texture.GetTextureData(true);

    // The texture is centered on the target, and reading row yStart - y places the texture's
    // bottom row at the lowest grid y.
    IntVec2 halfSize = texture.Size / 2;
    IntVec2 offset = context.Position - halfSize;
    int yStart = texture.Size.Y - 1;
    for (int y = 0; y < texture.Size.Y; ++y)
    {
     for (int x = 0; x < texture.Size.X; ++x)
     {
      var color = data[x + (yStart - y) * texture.Size.X];
      float alpha = color.A / 254.0f;
      // Each texel is sampled with a chance taken from its alpha, so more transparent texels are
      // hit less often.
      if (context.Grid.Rand.Chance(alpha))
      {
       newContext.ShapeVelocity = GetShapeVelocity(color, x, y);
       newContext.Position = offset + new IntVec2(x, y);
       SamplePixel(ref newContext);
      }
     }
    }
   }
  }

  /// <summary>
  /// Picks one texture at random from Shapes and expects the list to hold at least one entry.
  /// </summary>
  Texture2DResource GetRandomShapeTexture(PixelGrid grid)
  {
   int index = grid.Rand.RangeMaxExcluded(0, Shapes.Count);
   return Shapes[index].Value;
  }

  /// <summary>
  /// Samples just one cell of the shape, chosen at random, for each call.
  /// </summary>
  private void SampleRandomPixel(ref PixelSamplerContext context)
  {
   PixelSamplerContext newContext = context;
   var rand = context.Grid.Rand;
   if (Shape == PixelShape.SinglePixel)
   {
    SamplePixel(ref newContext);
   }
   else if (Shape == PixelShape.Square)
   {
    int sampleExtent = (int)System.Math.Ceiling(Radius);
    // Both bounds are inclusive, so every cell of the square that SampleFilledShape would visit
    // can be picked.
    int relativeX = rand.RangeMaxIncluded(-sampleExtent, sampleExtent);
    int relativeY = rand.RangeMaxIncluded(-sampleExtent, sampleExtent);
    newContext.ShapeVelocity = GetCircularVelocity(relativeX, relativeY);
    newContext.Position = context.Position + new IntVec2(relativeX, relativeY);
    SamplePixel(ref newContext);
   }
   else if (Shape == PixelShape.Circle)
   {
    IntVec2 offset = rand.IntVec2(0.0f, Radius);
    newContext.ShapeVelocity = GetCircularVelocity(offset.X, offset.Y);
    newContext.Position = context.Position + offset;
    SamplePixel(ref newContext);
   }
   else if (Shape == PixelShape.Custom)
   {
    Texture2DResource texture = GetRandomShapeTexture(context.Grid);
    Color[] data = texture.GetTextureData(true);

    IntVec2 halfSize = texture.Size / 2;
    IntVec2 offset = context.Position - halfSize;
    int x = rand.RangeMaxExcluded(0, texture.Size.X);
    int y = rand.RangeMaxExcluded(0, texture.Size.Y);
    int yStart = texture.Size.Y - 1;
    var color = data[x + (yStart - y) * texture.Size.X];
    float alpha = color.A / 254.0f;
    if (rand.Chance(alpha))
    {
     newContext.ShapeVelocity = GetShapeVelocity(color, x, y);
     newContext.Position = offset + new IntVec2(x, y);
     SamplePixel(ref newContext);
    }
   }
  }

  /// <summary>
  /// A blue channel of 255 asks for the radial direction. Otherwise red and green hold the velocity
  /// centered on 127, so R = 255 gives 1.0 and R = 0 gives about -0.99.
  /// </summary>
  private Vector2 GetShapeVelocity(Color color, int x, int y)
  {
   if (color.B != 255)
   {
    float velX = (color.R - 127) / 128.0f;
    float velY = (color.G - 127) / 128.0f;
    return new Vector2(velX, velY);
   }
   else
   {
    return GetCircularVelocity(x, y);
   }
  }

  /// <summary>
  /// Given (2, 0) at scale 0.5, constant (0, 1) and shape (0.6, 0.8) at scale 1, the result is
  /// (1.6, 1.8).
  /// </summary>
  private Vector2 GetVelocity(ref PixelSamplerContext context)
  {
   return context.GivenVelocity * GivenVelocityScale
    + ConstantVelocity
    + context.ShapeVelocity * ShapeVelocityScale;
  }

  /// <summary>
  /// Acts on one cell according to Mode. It returns the created pixel for Create and Convert and
  /// the pixel found for Sample, and null in the other cases.
  /// </summary>
  private Pixel SamplePixel(ref PixelSamplerContext context)
  {
   if (Mode == PixelSamplerMode.Create)
   {
    // The grid decides, using TagCondition with DefaultCreate, whether a pixel already in the cell
    // may be overwritten, and it returns null if nothing was created.
    Pixel createdPixel = context.Grid.AttemptCreatePixelAtPositionUsingTags(PixelType, context.Position, TagCondition, DefaultCreate);
    if (createdPixel != null)
    {
     createdPixel.Team = context.Team;
     Vector2 velocity = GetVelocity(ref context);
     // A direction is set only when the velocity is non-zero and the pixel has an IPixelDirection
     // component.
     if (velocity != Vector2.Zero)
     {
      var direction = createdPixel.Get<IPixelDirection>();
      if (direction != null)
      {
       direction.InitializeWithDirection(velocity);
      }
     }
     if (Networked)
     {
      var client = NetworkClient.GetConnectedClientFromNetworkedLevel(context.Grid.Space);
      if (client != null)
      {
       client.CreateRemotePixel(createdPixel, velocity);
      }
     }
     if (context.PixelsOut != null)
     {
      context.PixelsOut.Add(createdPixel);
     }
    }
    return createdPixel;
   }
   else if (Mode == PixelSamplerMode.Destroy)
   {
    Pixel pixel = context.Grid.GetPixelAtPosition(context.Position);
    if (pixel != null)
    {
     if (TagCondition.Evaluate(pixel, DefaultDestroy))
     {
      pixel.Destroy();
     }
    }
   }
   else if (Mode == PixelSamplerMode.Convert)
   {
    Pixel pixel = context.Grid.GetPixelAtPosition(context.Position);
    if (pixel != null)
    {
     if (TagCondition.Evaluate(pixel, DefaultConvert))
     {
      // The old pixel is destroyed before the attempt to create, so if creation fails the cell is
      // left without it.
      pixel.Destroy();

      Pixel createdPixel = context.Grid.AttemptCreatePixelAtPositionUsingTags(PixelType, context.Position, TagCondition, DefaultConvert);
      if (createdPixel != null)
      {
       createdPixel.Team = context.Team;
       Vector2 velocity = GetVelocity(ref context);
       if (velocity != Vector2.Zero)
       {
        var direction = createdPixel.Get<IPixelDirection>();
        if (direction != null)
        {
         direction.InitializeWithDirection(velocity);
        }
       }
       if (Networked)
       {
        var client = NetworkClient.GetConnectedClientFromNetworkedLevel(context.Grid.Space);
        if (client != null)
        {
         client.CreateRemotePixel(createdPixel, velocity);
        }
       }
       if (context.PixelsOut != null)
       {
        context.PixelsOut.Add(createdPixel);
       }
       return createdPixel;
      }
     }
    }
   }
   else if (Mode == PixelSamplerMode.Velocity)
   {
    Pixel pixel = context.Grid.GetPixelAtPosition(context.Position);
    if (pixel != null)
    {
     if (TagCondition.Evaluate(pixel, DefaultVelocity))
     {
      var motion = pixel.Get<PixelMotion>();
      if (motion != null)
      {
       var startVelocity = GetVelocity(ref context);
       // The push adds to the pixel's current velocity and does not replace it.
       motion.Velocity += startVelocity;
       if (context.PixelsOut != null)
       {
        context.PixelsOut.Add(pixel);
       }
      }
     }
    }
   }
   else if (Mode == PixelSamplerMode.Temperature)
   {
    Pixel pixel = context.Grid.GetPixelAtPosition(context.Position);
    if (pixel != null)
    {
     if (TagCondition.Evaluate(pixel, DefaultTemperature))
     {
      var temperature = pixel.Get<PixelTemperature>();
      if (temperature != null)
      {
       // Each sampled cell adds Temperature again, so random mode can heat one cell several times.
       temperature.CurrentTemperature += Temperature;
       if (context.PixelsOut != null)
       {
        context.PixelsOut.Add(pixel);
       }
      }
     }
    }
   }
   else if (Mode == PixelSamplerMode.Sample)
   {
    Pixel pixel = context.Grid.GetPixelAtPosition(context.Position);
    if (pixel != null)
    {
     if (TagCondition.Evaluate(pixel, DefaultSample))
     {
      if (context.PixelsOut != null)
      {
       context.PixelsOut.Add(pixel);
      }
     }
    }
    // The pixel is returned even when TagCondition fails, but only matching pixels are added to
    // PixelsOut.
    return pixel;
   }
   return null;
  }

  public void Serialize(SerialStream serializer)
  {
  }
 }
}
