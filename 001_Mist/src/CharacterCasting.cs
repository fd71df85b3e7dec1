/*
 * Each space update, this component lets a character spend the selected inventory item as pixels.
 * The item must be a pixel archetype carrying both PixelMeta and ItemMeta. Spray and projectile
 * items go through UpdateSprayCursor, which puts out discs of pixels at a rate set by SprayRate.
 * Any other item goes through UpdateSolidCursor, which builds or breaks a SolidDimensions
 * rectangle at the solid cursor. InputCreateElements and InputDestroyElements are set from outside
 * and choose the action, with create winning when both are set. RefreshHandles must run before an
 * update reads Transform, Inventory or Grid.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Mist
{
  [Dependency(typeof(Transform2D))]
  [Dependency(typeof(CharacterCursors))]
  [Dependency(typeof(Inventory))]
  public class CharacterCasting : DoodadComponent
  {
    ComponentHandle<Transform2D> Transform;
    /// <summary>
    /// Unlike the sibling handles, Grid is resolved from the Space in RefreshHandles.
    /// </summary>
    ComponentHandle<PixelGrid> Grid;
    ComponentHandle<Inventory> Inventory;
    #region Properties
    /// <summary>
    /// Backing field for SprayMagnitude, which is assigned only through the setter in this file,
    /// including in Serialize.
    /// </summary>
    float SprayMagnitudeInternal;

    [Property]
    public float SprayMagnitude
    {
      get
      {
        return SprayMagnitudeInternal;
      }
      set
      {
        // Anything below 1, including negatives, is raised to 1, so 0.5 becomes 1.
        if (value < 1)
          value = 1;
        SprayMagnitudeInternal = value;
      }
    }

    [Property]
    public float MinDistance;

    [Property]
    public float MaxDistance;

    /// <summary>
    /// World position offset to spawn projectiles from origin.
    /// </summary>
    [Property]
    public Vector2 ProjectileOffset;

    [Property]
    public Vector2 CrouchOffset;

    /// <summary>
    /// Width and height of area to lay down blocks.
    /// </summary>
    [Property]
    public IntVec2 SolidDimensions;

    /// <summary>
    /// Speed to build with. Number of 1x1 blocks per second.
    /// </summary>
    [Property]
    public float ConstructSpeed;

    /// <summary>
    /// Speed to break blocks with. Number of 1x1 blocks per second.
    /// </summary>
    [Property]
    public float DestructSpeed;

    /// <summary>
    /// If true, and pixel permits, this caster causes the player to be the 
    /// owner of the placed pixels.
    /// </summary>
    [Property]
    public bool IsUser;

    /// <summary>
    /// Doodad for the spray to originate from. If null, Transform is used.
    /// </summary>
    [Property]
    public DoodadLink SprayFrom;

    #endregion

    #region Members

    /// <summary>
    /// Holds the fractional build or break progress carried between frames; an idle frame resets it
    /// to 0.
    /// </summary>
    float BuildAccumulator = 0;
    /// <summary>
    /// Holds the fractional spray bursts carried between frames; a value of 1.0 equals one burst.
    /// </summary>
    float SprayAccumulator = 0;
    /// <summary>
    /// Create is checked before destroy in both update paths, so setting both flags only creates.
    /// </summary>
    public bool InputCreateElements = false;
    public bool InputDestroyElements = false;
    /// <summary>
    /// Updates that find no usable slot return before this copy is taken.
    /// </summary>
    bool LastInputCreateElements = false;
    /// <summary>
    /// All three cursors are looked up by name in Initialize.
    /// </summary>
    CharacterCursor ProjectileCursor;
    CharacterCursor SprayCursor;
    CharacterCursor SolidCursor;
    long Guid;
    #endregion

    static CharacterCasting()
    {
      // A static constructor runs this once, before the type is first used, and registers the list
      // type under the name "ElementList".
      Factory.AddCollectionType<List<IHandle<CloneableResource<Pixel>>>, IHandle<CloneableResource<Pixel>>>("ElementList");
    }

    public override void Initialize()
    {
      base.Initialize();
      Guid = Space.GenerateGuid();
      ConnectTo<SpaceUpdateEvent>(Space, Mist.Space.Events.Update, OnSpaceUpdate);
      // get cursors
      var cursors = Owner.Get<CharacterCursors>();
      ProjectileCursor = cursors.GetCursor("ProjectileCursor");
      SprayCursor = cursors.GetCursor("SprayCursor");
      SolidCursor = cursors.GetCursor("SolidCursor");
    }

    /// <summary>
    /// Returns null when the component is inactive, nothing is selected, the selection is not a
    /// pixel archetype, or either meta is missing. Otherwise it bundles all four pieces so callers
    /// don't look them up again.
    /// </summary>
    PixelSlot GetCurrentSlot()
    {
      if (!Active)
        return null;

      var slot = Inventory.Handle.SelectedItemOrNull;
      if (slot == null)
        return null;

      var type = slot.WorldArchetype as IHandle<CloneableResource<Pixel>>;
      if (type == null)
        return null;

      var pixelMeta = type.Value.Meta.Get<PixelMeta>();
      if (pixelMeta == null)
        return null;

      var itemMeta = type.Value.Meta.Get<ItemMeta>();
      if (itemMeta == null)
        return null;

      return new PixelSlot()
      {
        PixelMeta = pixelMeta,
        ItemMeta = itemMeta,
        PixelType = type,
        Slot = slot
      };
    }

    void OnSpaceUpdate(SpaceUpdateEvent e)
    {
      var slot = GetCurrentSlot();
      if (slot == null)
        return;

      // is it a solid or spray
      if (slot.PixelMeta.Usage == PixelUseMode.Spray ||
        slot.PixelMeta.Usage == PixelUseMode.Projectile)
        UpdateSprayCursor(e, slot);
      else
        UpdateSolidCursor(e, slot);

      LastInputCreateElements = InputCreateElements;
    }

    void UpdateSolidCursor(SpaceUpdateEvent e, PixelSlot slot)
    {
      // Sets the solid cursor as the active one.
      Owner.Get<CharacterCursors>().ActiveCursor = SolidCursor;
      PixelGrid grid = Grid.Handle;
      IntVec2 pixelPosUpperLeft = SolidCursor.PixelPositionUpperLeft;
      if (InputCreateElements)
      {
        // Example: with ConstructSpeed 260 and a frame of 1/60 s the accumulator reaches 4.33, so
        // the loop runs 4 passes and carries 0.33 over. Each pass covers the whole rectangle.
        BuildAccumulator += ConstructSpeed * e.ScaledFrameTime;
        int loops = (int)BuildAccumulator;
        BuildAccumulator -= loops;
        for (int i = 0; i < loops; ++i)
          CreateSolidPixels(grid, pixelPosUpperLeft, slot);
      }
      else if (InputDestroyElements)
      {
        BuildAccumulator += DestructSpeed * e.ScaledFrameTime;
        int loops = (int)BuildAccumulator;
        BuildAccumulator -= loops;
        for (int i = 0; i < loops; ++i)
          ConsumeSolidPixels(grid, pixelPosUpperLeft, slot);
      }
      else
      {
        // On an idle frame the cursor is unlocked and partial progress is dropped, so the next
        // press starts from zero.
        SolidCursor.Locked = false;
        BuildAccumulator = 0;
      }
    }

    /// <summary>
    /// Uses the SprayFrom doodad's world position when it is linked and has a Transform2D, and the
    /// owner's own transform otherwise.
    /// </summary>
    public Vector2 SpawnPosition
    {
      get
      {
        var sprayFrom = SprayFrom.Doodad;
        if (sprayFrom != null)
        {
          var transform = sprayFrom.Get<Transform2D>();
          if (transform != null)
            return transform.WorldPosition;
        }

        return Transform.Handle.WorldPosition;
      }
    }

    void UpdateSprayCursor(SpaceUpdateEvent e, PixelSlot slot)
    {
      var cursors = Owner.Get<CharacterCursors>();
      // need real and pixel world coordinates for cursor
      Vector2 direction;
      Vector2 cursorWorld;
      if (slot.PixelMeta.Usage == PixelUseMode.Projectile)
      {
        cursorWorld = ProjectileCursor.WorldPosition;
        // Subtracting ProjectileOffset makes the direction run from the real launch point,
        // SpawnPosition plus ProjectileOffset, to the cursor.
        direction = ProjectileCursor.WorldPosition - SpawnPosition - ProjectileOffset;
        cursors.ActiveCursor = ProjectileCursor;
      }
      else
      {
        cursorWorld = SprayCursor.WorldPosition;
        direction = SprayCursor.WorldPosition - SpawnPosition;
        cursors.ActiveCursor = SprayCursor;
      }

      float distanceToCursor = direction.Length();

      PixelGrid grid = Grid.Handle;
      // In projectile mode CreateSprayPixels replaces this position with the launch point.
      // ConsumeSprayPixels always works around the cursor.
      IntVec2 pixelWorld = grid.RealToPixelWorldPosition(cursorWorld);
      if (InputCreateElements)
      {
        // straight-line spray toward the cursor
        Vector2 normDir = direction.NormalizedOrZero();

        // create spray of material projected from pos
        CreateSprayPixels(grid, pixelWorld, e.ScaledFrameTime, normDir, slot);
      }
      else if (InputDestroyElements)
      {
        ConsumeSprayPixels(grid, pixelWorld, slot);
      }
    }


    public override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);
      Transform.RefreshSibling(info);
      Inventory.RefreshSibling(info);
      // Transform and Inventory come from sibling components, while Grid is resolved through the
      // Space.
      Grid.RefreshRemote(info, Space);
    }

    Pixel AttemptCreatePixel(PixelGrid grid, IntVec2 pos, Vector2 normalizedDirection, PixelSlot slot, float sprayMagnitude)
    {
      // A finite stack must hold at least 2, so its last item is never placed. For example, a
      // StackCount of 2 places one pixel and leaves 1, and the next call returns null.
      if (!slot.Slot.IsInfinite && slot.Slot.StackCount <= 1)
        return null;

      var velocity = normalizedDirection * sprayMagnitude;
      var pixel = grid.AttemptCreatePixelAtPosition(slot.PixelType, pos, PixelCreateMode.DoNotOverwrite);
      if (pixel != null)
      {
        // The pixel is mirrored remotely only when a connected client is returned.
        var client = NetworkClient.GetConnectedClientFromNetworkedLevel(Space);
        if (client != null)
          client.CreateRemotePixel(pixel, velocity);

        if (!slot.Slot.IsInfinite)
          slot.Slot.StackCount--;

        // copy team
        pixel.Team = Health.GetTeam(Doodad);

        // set time to self destroy
        if (slot.Slot.IsInfinite)
        {
          // Pixels from an infinite stack placed by a user are either tracked as user pixels or
          // flagged NotSaved, depending on the pixel meta.
          if (IsUser)
          {
            if (slot.PixelMeta.TrackInfiniteInstances)
              pixel.TrackUserPixel();
            else
              pixel.Flags = pixel.Flags | CompositionFlags.NotSaved;
          }

          // A negative InfiniteDestroySeconds turns the timer off. A pixel that already has a
          // PixelTimer keeps its own.
          if (slot.PixelMeta.InfiniteDestroySeconds >= 0 &&
            pixel.Get<PixelTimer>() == null) // needed for infinite inventory
          {
            var timer = pixel.GetOrAddComponent<PixelTimer>();
            // Each pixel gets its own randomized lifetime from the base seconds and the variance.
            timer.ActualLength = pixel.Rand.Variance(
              slot.PixelMeta.InfiniteDestroySeconds, slot.PixelMeta.InfiniteDestroyVariance);
            timer.LengthSeconds = slot.PixelMeta.InfiniteDestroySeconds;
            timer.LengthVariance = slot.PixelMeta.InfiniteDestroyVariance;
            timer.DestroyOnFinish = true;
            timer.CurrentTime = 0.0f;
          }
        }

        var direction = pixel.Get<IPixelDirection>();
        // Solid and spray pixels are created with magnitude 0, so only projectile pixels get a
        // direction.
        if(direction != null && sprayMagnitude != 0)
          direction.InitializeWithDirection(velocity);
      }

      return pixel;
    }

    /// <summary>
    /// Only pixels whose archetype matches the selected type are taken. Ash is then tried at the
    /// same cell with DoNotOverwrite.
    /// </summary>
    void AttemptConsumePixel(PixelGrid grid, IntVec2 pixelPos, PixelSlot slot)
    {
      var pixel = grid.GetPixelAtPosition(pixelPos);
      if (pixel == null || pixel.Archetype != slot.PixelType)
        return;

      // Pixels flagged NotSaved are destroyed without being added to the inventory.
      if (pixel.Flags.HasFlag(CompositionFlags.NotSaved))
      {
        // this is user spawned, just destroy it
        var client = NetworkClient.GetConnectedClientFromNetworkedLevel(Space);
        if (client != null)
          client.DestroyRemotePixel(pixel);
        pixel.Destroy();
      }
      else if (!slot.Slot.IsInfinite)
      {
        // AddItem returns the amount it could not store, as ItemPickup also reads it, so 0 means
        // the single pixel fit and can be removed.
        if (Inventory.Handle.AddItem(pixel.Archetype, 1, false) == 0)
        {
          var client = NetworkClient.GetConnectedClientFromNetworkedLevel(Space);
          if (client != null)
            client.DestroyRemotePixel(pixel);
          pixel.Destroy();
        }
      }

      // put some ash back down
      var newOne = grid.AttemptCreatePixelAtPosition(PixelAssets.AcidAsh, pixelPos, PixelCreateMode.DoNotOverwrite);
      if(newOne != null)
        newOne.Flags |= CompositionFlags.NotSaved;
    }

    /// <summary>
    /// Counts the occupied cells in the SolidDimensions rectangle that starts at pixelPos. A null
    /// element counts every pixel.
    /// </summary>
    int CountPixelsInArea(PixelGrid grid, IntVec2 pixelPos, IHandle<CloneableResource<Pixel>> element)
    {
      int count = 0;
      for (int y = 0; y < SolidDimensions.Y; ++y)
      {
        for (int x = 0; x < SolidDimensions.X; ++x)
        {
          var p = grid.GetPixelAtPosition(pixelPos + new IntVec2(x, y));
          if (p != null)
          {
            if (element == null || p.Archetype == element)
              ++count;
          }
        }
      }
      return count;
    }

    void CreateSprayPixels(PixelGrid grid, IntVec2 pos, float frameTime, Vector2 normalizedDirection, PixelSlot slot)
    {
      // Example: with a SprayRate of 30 and a frame of 1/60 s, each frame adds 0.5. The second
      // frame reaches exactly 1.0, which is not above 1, so no burst fires yet. The third frame
      // reaches 1.5, fires one burst and keeps 0.5.
      SprayAccumulator += frameTime * slot.PixelMeta.SprayRate;
      // only create so many pixels, based on spray rate
      while (SprayAccumulator > 1.0f)
      {
        SprayAccumulator -= 1.0f;

        // The strength is this component's SprayMagnitude times the item's own. Spray items then
        // zero it, so their pixels get no velocity.
        float pixelSprayMagnitude = SprayMagnitude * slot.PixelMeta.SprayMagnitude;
        if (slot.PixelMeta.Usage == PixelUseMode.Projectile)
          pos = grid.RealToPixelWorldPosition(this.SpawnPosition + ProjectileOffset);
        else
          pixelSprayMagnitude = 0;

        // Scans the bounding square and skips cells outside the circle. A SprayRadius of 1.5 gives
        // rad 2 and a 5x5 scan, in which 9 cells lie within 1.5. A radius of 0 covers one cell.
        int rad = (int)Math.Ceiling(slot.PixelMeta.SprayRadius);
        for (int y = -rad; y <= rad; ++y)
        {
          for (int x = -rad; x <= rad; ++x)
          {
            var currPos = pos + new IntVec2(x, y);

            // optimization, checking distance in pixel space is faster
            if (((float)Math.Sqrt(x * x + y * y)) > slot.PixelMeta.SprayRadius)
              continue;

            AttemptCreatePixel(grid, currPos, normalizedDirection, slot, pixelSprayMagnitude);
          }
        }
      }
    }

    /// <summary>
    /// Fills from the highest x and y offsets down to (0,0) relative to pixelPos, with zero
    /// velocity.
    /// </summary>
    void CreateSolidPixels(PixelGrid grid, IntVec2 pixelPos, PixelSlot slot)
    {
      // loops built based on image orientation -- upperleft is (0, 1), lower right is (1, 0)
      for (int y = SolidDimensions.Y - 1; y >= 0; --y)
      {
        for (int x = SolidDimensions.X - 1; x >= 0; --x)
        {
          var cursorPixel = pixelPos + new IntVec2(x, y);
          AttemptCreatePixel(grid, cursorPixel, Vector2.Zero, slot, 0);
        }
      }
    }

    /// <summary>
    /// Clears the same disc shape the spray uses, around the cursor.
    /// </summary>
    void ConsumeSprayPixels(PixelGrid grid, IntVec2 pixelPos, PixelSlot slot)
    {
      float rad = slot.PixelMeta.SprayRadius;
      int iRad = (int)Math.Ceiling(rad);
      for (int y = -iRad; y <= iRad; ++y)
      {
        for (int x = -iRad; x <= iRad; ++x)
        {
          var currPos = pixelPos + new IntVec2(x, y);

          // optimization, checking distance in pixel space is faster
          if (((float)Math.Sqrt(x * x + y * y)) > rad)
            continue;

          AttemptConsumePixel(grid, currPos, slot);
        }
      }
    }

    /// <summary>
    /// Visits every cell from pixelPos to pixelPos plus SolidDimensions minus one. The default
    /// 16x16 gives 256 cells per pass.
    /// </summary>
    void ConsumeSolidPixels(PixelGrid grid, IntVec2 pixelPos, PixelSlot slot)
    {
      for (int y = 0; y < SolidDimensions.Y; ++y)
      {
        for (int x = 0; x < SolidDimensions.X; ++x)
        {
          var pix = pixelPos + new IntVec2(x, y);
          AttemptConsumePixel(grid, pix, slot);
        }
      }
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);
      // Goes through the property, so a loaded value below 1 is clamped.
      SprayMagnitude = serializer.Property("SprayMagnitude", SprayMagnitude, 50);

      serializer.Member("MinDistance", ref MinDistance, 50);
      serializer.Member("MaxDistance", ref MaxDistance, 200);
      serializer.Member("SolidDimensions", ref SolidDimensions, new IntVec2(16, 16));
      serializer.Member("ConstructSpeed", ref ConstructSpeed, 260);
      serializer.Member("DestructSpeed", ref DestructSpeed, 100);
      serializer.Member("ProjectileOffset", ref ProjectileOffset, Vector2.Zero);
      serializer.Member("CrouchOffset", ref CrouchOffset, Vector2.Zero);
      serializer.Member("IsUser", ref IsUser, false);
      serializer.Member("SprayFrom", ref SprayFrom, DoodadLink.Empty);
    }
  }

  /// <summary>
  /// Built fresh for each update by GetCurrentSlot, it groups the selected slot with its pixel type
  /// and both metas.
  /// </summary>
  internal class PixelSlot
  {
    public InventorySlot Slot;
    public IHandle<CloneableResource<Pixel>> PixelType;
    public PixelMeta PixelMeta;
    public ItemMeta ItemMeta;
  }
}
