/*
 * Drives a wolf at runtime from one coroutine that resumes on Space updates. It looks for food
 * pixels in the PixelGrid or for the nearest player, then spends at most 60 frames chasing what it
 * found before searching again. Food is reached by walking and jumping, then eaten by digging away
 * nearby food and diggable pixels, while a player is followed using a range that depends on
 * facing. Defaults for every tuning value are given in Serialize.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Mist
{
  [Dependency(typeof(PixelSprayer))]
  [Dependency(typeof(CharacterMovement))]
  public class Wolf : DoodadComponent
  {
    [Property] public float SearchForPlayerRange;
    [Property] public float SearchForFoodRange;
    [Property] public int SearchForFoodIterations;
    [Property] public float FoodJumpDistance;
    [Property] public float FoodJumpTime;
    [Property] public float DigEatTime;
    [Property] public float DigRadius;
    [Property] public Vector2 DigOffset;
    [Property] public int DigIterations;
    [Property] public float DigSmallHoleRadius;
    [Property] public float CloseToPlayerFollowRange;
    [Property] public float CloseToPlayerObeyRange;
    [Property] public float CloseToFoodRange;
    [Property] public int MaxFramesToGoWithoutDiggingAnything;

    [Property] public IHandle<IDisplay2DResource> DigAnimation;

    public override void Initialize()
    {
      base.Initialize();
      // In the editor no coroutine is started, so the wolf does nothing.
      if (Activity.RunMode == ActivityMode.Editor)
        return;

      CoroutineOnEvent(Space, Space.Events.Update, OnSpaceUpdateCoroutine, CoroutineStart.OnFirstEvent);
    }

    /// <summary>
    /// Probes up to SearchForFoodIterations random points offset from worldPosition by
    /// rand.Vec2(minRadius, maxRadius). It returns the first pixel whose archetype metadata has a
    /// FoodMeta, or null when no probe hits one.
    /// </summary>
    Pixel SearchForFoodPixel(FastRandom rand, PixelGrid grid, Vector2 worldPosition, float minRadius, float maxRadius)
    {
      for (int i = 0; i < SearchForFoodIterations; ++i)
      {
        IntVec2 worldPixelPosition = grid.RealToPixelWorldPosition(worldPosition + rand.Vec2(minRadius, maxRadius));
        Pixel pixel = grid.GetPixelAtPosition(worldPixelPosition);
        if (pixel != null)
        {
          CloneableResource<Pixel> archetype = pixel.Archetype.Value;
          if (archetype.Meta.Get<FoodMeta>() != null)
          {
            return pixel;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Destroys food or diggable pixels at random points around worldPosition plus DigOffset, and
    /// reports whether any pixel was destroyed.
    /// </summary>
    bool Dig(FastRandom rand, PixelGrid grid, Vector2 worldPosition)
    {
      bool somethingWasDug = false;

      for (int i = 0; i < DigIterations; ++i)
      {
        int smallHoleRadiusInt = (int)Math.Ceiling(DigSmallHoleRadius);
        for (int x = -smallHoleRadiusInt; x <= smallHoleRadiusInt; ++x)
          for (int y = -smallHoleRadiusInt; y <= smallHoleRadiusInt; ++y)
          {
            // x and y walk the disk of DigSmallHoleRadius, taking one random sample for each point
            // inside it. With 2.5 that is 21 samples per iteration, or 63 with the default 3
            // iterations.
            if (Math.Sqrt(x * x + y * y) >= DigSmallHoleRadius)
              continue;

            IntVec2 worldPixelPosition = grid.RealToPixelWorldPosition(worldPosition + DigOffset + rand.Vec2(0.0f, DigRadius));
            Pixel pixel = grid.GetPixelAtPosition(worldPixelPosition);
            if (pixel != null)
            {
              CloneableResource<Pixel> archetype = pixel.Archetype.Value;
              MetaData meta = archetype.Meta;
              if (meta.Get<FoodMeta>() != null || meta.Get<DiggableMeta>() != null)
              {
                pixel.Destroy();
                somethingWasDug = true;
              }
            }
          }
      }

      return somethingWasDug;
    }

    IEnumerator<CoroutineAction> OnSpaceUpdateCoroutine(CoroutineEvent<SpaceUpdateEvent> e)
    {
      FastRandom rand = new FastRandom();

      // Components are fetched once, when the coroutine starts.
      PlayerManager playerManager = Space.Get<PlayerManager>();
      PixelGrid grid = Space.Get<PixelGrid>();
      Transform2D tx = Owner.Get<Transform2D>();
      CharacterMovement movement = Owner.Get<CharacterMovement>();
      CharacterAnimations animations = Owner.Get<CharacterAnimations>();
      PixelSprayer sprayer = Owner.Get<PixelSprayer>();
      Sprite sprite = Owner.Get<Sprite>();

      while (true)
      {
        Pixel foodPixel;
        Doodad playerDoodad = null;

        // search for food/player mode
        while (true)
        {
          // Food takes priority: a player is looked for only when no food probe hit, and when
          // neither is found the search waits a frame and tries again.
          foodPixel = SearchForFoodPixel(rand, grid, tx.WorldPosition, 0.0f, SearchForFoodRange);
          if (foodPixel != null)
            break;

          playerDoodad = playerManager.FindClosestPlayer(tx.WorldPosition, SearchForPlayerRange).Player;
          if (playerDoodad != null)
            break;

          yield return null;
        }

        // chasing mode
        for (int numFrames = 0; numFrames < 60; ++numFrames)
        {
          // food mode
          if (foodPixel != null)
          {
            // A target destroyed since it was found is looked for again, and a food pixel 1 to
            // CloseToFoodRange from its old spot replaces it if one is found.
            if (!foodPixel.IsAlive)
            {
              Vector2 worldPosition = grid.PixelToRealWorldPosition(foodPixel.Location.WorldPosition);
              foodPixel = SearchForFoodPixel(rand, grid, worldPosition, 1.0f, CloseToFoodRange);
              if (foodPixel == null)
                continue;
            }

            Vector2 foodWorldPosition = grid.PixelToRealWorldPosition(foodPixel.Location.WorldPosition);
            Vector2 position = tx.WorldPosition;
            Vector2 positionToFood = foodWorldPosition - position;
            float distance = positionToFood.Length();

            // Horizontal distance is closed first, walking at full input and jumping when stuck.
            if (Math.Abs(positionToFood.X) > CloseToFoodRange)
            {
              if (positionToFood.X > 0.0f)
                movement.InputMovement = new Vector2(1.0f, 0.0f);
              else
                movement.InputMovement = new Vector2(-1.0f, 0.0f);

              if (movement.IsStuck)
                movement.StartJump();
            }
            else if (positionToFood.Y > FoodJumpDistance)
            {
              
              // One StartJump call and one yielded frame per pass over Seconds(FoodJumpTime);
              // after that the chase ends and searching restarts.
              foreach (var _ in new Seconds(FoodJumpTime))
              {
                movement.StartJump();
                yield return null;
              }

              break;
            }
            else
            {
              // Normal animations are switched off so the dig animation set on the sprite stays
              // shown until digging ends.
              animations.Active = false;

              sprite.Source = DigAnimation;
              int noDiggingFrames = 0;

              // Within DigRadius the target pixel is eaten at once, and digging then clears its
              // surroundings.
              if(distance <= DigRadius)
              {
                foodPixel.Destroy();
              }

              foreach (var _ in new Seconds(DigEatTime))
              {
                if (!Dig(rand, grid, tx.WorldPosition))
                {
                  // Counts consecutive frames that dug nothing, and any successful dig resets the
                  // count; reaching MaxFramesToGoWithoutDiggingAnything (20 by default) stops
                  // digging early.
                  if (++noDiggingFrames == MaxFramesToGoWithoutDiggingAnything)
                    break;
                }
                else
                {
                  noDiggingFrames = 0;
                }

                yield return null;
              }

              animations.Active = true;

              // A jump ends the meal, and the break sends the wolf back to searching.
              movement.StartJump();
              break;
            }
          }
          else
          {
            // player mode
            Difference difference = Gameplay.GetDifferenceFromTo(tx, playerDoodad);
            if (!difference.IsValid)
              break;

            CharacterMovement playerMovement = playerDoodad.Get<CharacterMovement>();
            // True when wolf and player face the same way.
            bool towardsPlayer = movement.FacingLeft == playerMovement.FacingLeft;

            bool move = false;
            // Facing the same way, the wolf moves when farther than CloseToPlayerFollowRange, and
            // otherwise when farther than CloseToPlayerObeyRange. With the defaults 160 and 60, a
            // player 100 away draws the wolf only when their facings differ.
            if (difference.HorizontalDistance > CloseToPlayerFollowRange && towardsPlayer)
              move = true;
            else if (difference.HorizontalDistance > CloseToPlayerObeyRange && !towardsPlayer)
              move = true;

            if (move)
            {
              if (difference.Vector.X > 0.0f)
                movement.InputMovement = new Vector2(1.0f, 0.0f);
              else
                movement.InputMovement = new Vector2(-1.0f, 0.0f);

              if (movement.IsStuck)
                movement.StartJump();

              // Animations are advanced here only while the wolf moves toward the player.
              animations.Update(e.Event);
            }
            else if (difference.Distance > SearchForPlayerRange)
            {
              break;
            }
          }

          yield return null;
        }

        // Yields once more, so a chase that ends by break still waits a frame before the next
        // search.
        yield return null;
      }
    }

    /// <summary>
    /// Each field is passed to Member under its quoted name together with a default value, e.g. 440
    /// for SearchForPlayerRange.
    /// </summary>
    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      serializer.Member("SearchForPlayerRange", ref SearchForPlayerRange, 440);
      serializer.Member("SearchForFoodRange", ref SearchForFoodRange, 140);
      serializer.Member("SearchForFoodIterations", ref SearchForFoodIterations, 60);
      serializer.Member("FoodJumpDistance", ref FoodJumpDistance, 150);
      serializer.Member("FoodJumpTime", ref FoodJumpTime, 1.0f);
      serializer.Member("CloseToPlayerFollowRange", ref CloseToPlayerFollowRange, 160);
      serializer.Member("CloseToPlayerObeyRange", ref CloseToPlayerObeyRange, 60);
      serializer.Member("CloseToFoodRange", ref CloseToFoodRange, 20);
      serializer.Member("DigAnimation", ref DigAnimation, GraphicsAssets.DefaultAnimation);
      serializer.Member("DigEatTime", ref DigEatTime, 5.0f);
      serializer.Member("DigRadius", ref DigRadius, 33.0f);
      serializer.Member("DigOffset", ref DigOffset, new Vector2(0.0f, -12.0f));
      serializer.Member("DigSmallHoleRadius", ref DigSmallHoleRadius, 2.5f);
      serializer.Member("DigIterations", ref DigIterations, 3);
      serializer.Member("MaxFramesToGoWithoutDiggingAnything", ref MaxFramesToGoWithoutDiggingAnything, 20);
    }
  }
}
