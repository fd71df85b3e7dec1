/*
 * Drives an enemy that hunts the nearest player in range, chases it and alternates between two
 * sprayed ranged attacks, with a punch inserted after it takes a hit. One coroutine, started on
 * the first space update outside the editor, keeps all its state in locals and waits on animation
 * events on its doodad. Fire pixels found near its rear during a fart attack cost it one of its
 * Hits. When Hits runs out, it shudders and sprays fire for two seconds, scatters bombs around
 * itself and destroys its doodad.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(PixelSprayer))]
    [Dependency(typeof(CharacterMovement))]
    [Dependency(typeof(FlashOnHealthChange))]
    public class Ogre : DoodadComponent
    {
        [Property]
        public float SearchForPlayerRange;
        [Property]
        public float AttackRange;
        [Property]
        public float PunchRange;
        [Property]
        public float PunchDamageRange;
        [Property]
        public IHandle<IDisplay2DResource> PunchAnimation;
        [Property]
        public float PunchDamage;
        [Property]
        public IHandle<IDisplay2DResource> AttackAnimation;

        [Property]
        public IHandle<CloneableResource<Pixel>> Booger;

        [Property]
        public IHandle<CloneableResource<Pixel>> Fart;

        [Property]
        public IHandle<ISoundResource> FartSound;

        [Property]
        public IHandle<ISoundResource> BoogerSound;

        [Property]
        public IHandle<ISoundResource> SightPlayerSound;

        /// <summary>
        /// Remaining fire hits; each hit decrements it, and the ogre dies on the hit that leaves it
        /// at zero or below.
        /// </summary>
        [Property]
        public int Hits;

        public override void Initialize()
        {
            base.Initialize();
            // The behavior runs only while playing, never in the editor.
            if (Activity.RunMode == ActivityMode.Editor)
            {
                return;
            }
            // The coroutine starts on the first update event, not here.
            CoroutineOnEvent<SpaceUpdateEvent>(Space, Space.Events.Update, OnSpaceUpdateCoroutine, CoroutineStart.OnFirstEvent);
        }

        IEnumerator<CoroutineAction> OnSpaceUpdateCoroutine(CoroutineEvent<SpaceUpdateEvent> e)
        {
            // Components and space services are fetched once, and the coroutine uses these
            // references for its whole life.
            FastRandom rand = new FastRandom();
            var playerManager = Space.Get<PlayerManager>();
            Transform2D transform = Owner.Get<Transform2D>();
            CharacterMovement movement = Owner.Get<CharacterMovement>();
            CharacterAnimations animations = Owner.Get<CharacterAnimations>();
            PixelSprayer sprayer = Owner.Get<PixelSprayer>();
            Sprite sprite = Owner.Get<Sprite>();
            SoundEmitter2D soundEmitter = Owner.Get<SoundEmitter2D>();
            PixelGrid grid = Space.Get<PixelGrid>();
            PixelBody body = Owner.Get<PixelBody>();

            // Both flags outlive a single chase. subAttackWithFart flips after every ranged
            // attack, starting with the booger. attackWithPunch stays set from a fire hit until
            // the next punch reaches its ApplyDamage event.
            bool attackWithPunch = false;
            bool subAttackWithFart = false;

            while (true)
            {
                var closestPlayerTuple = playerManager.FindClosestPlayer(transform.WorldPosition, SearchForPlayerRange);
                Doodad playerDoodad = closestPlayerTuple.Player;

                // No player in range: wait one frame and search again.
                if (playerDoodad == null)
                {
                    yield return null;
                    continue;
                }

                // Plays each time a player is acquired, which includes every return to this loop
                // after an attack finishes.
                soundEmitter.Play(SightPlayerSound);

                // Chase loop; every way out of it breaks back to the outer search, so the target
                // is chosen again after each attack.
                while (true)
                {
                    var playerDifference = Gameplay.GetDifferenceFromTo(transform, playerDoodad);

                    // Moves only horizontally toward the player; a difference of exactly zero
                    // counts as left.
                    if (playerDifference.Vector.X > 0)
                    {
                        movement.InputMovement = new Vector2(1, 0);
                    }
                    else
                    {
                        movement.InputMovement = new Vector2(-1, 0);
                    }

                    // A jump is the only response to being blocked.
                    if (movement.IsStuck)
                    {
                        movement.StartJump();
                    }

                    // CharacterAnimations is updated by hand here, and it is switched off whenever
                    // an attack animation must own sprite.Source.
                    animations.Update(e.Event);

                    // While a punch is pending, the ranged attack is never chosen; the ogre keeps
                    // chasing until it is within PunchRange and not airborne.
                    if (attackWithPunch)
                    {
                        if (playerDifference.Distance <= PunchRange && movement.FootStatus != FootMode.Air)
                        {
                            animations.Active = false;
                            sprite.Source = PunchAnimation;

                            yield return new WaitForAnimationEvent(Doodad, "ApplyDamage");

                            // Cleared before the damage check, so a missed punch still uses up the
                            // pending punch.
                            attackWithPunch = false;

                            if (ObjectLife.IsAlive(playerDoodad))
                            {
                                // The player may have moved during the windup, so the distance is
                                // measured again and must now be strictly below PunchRange. At
                                // exactly PunchRange the punch starts but deals no damage.
                                playerDifference = Gameplay.GetDifferenceFromTo(transform, playerDoodad);
                                var playerHealth = playerDoodad.Get<Health>();

                                if (playerHealth != null && playerDifference.Distance < PunchRange)
                                {
                                    // The amount is PunchDamage negated: the default of 30 gives
                                    // -30.
                                    DamageInfo damageInfo = new DamageInfo
                                    {
                                        Amount = -PunchDamage,
                                        Team = -1,
                                        StatusEffect = PixelAssets.PhyiscalStatusEffect,
                                        SourcePosition = transform.WorldPosition,
                                        Scale = 1.0f
                                    };

                                    playerHealth.Apply(damageInfo);
                                }
                            }

                            yield return new WaitForAnimationEvent(Doodad, DisplayEvent.EndOfAnimation);

                            animations.Active = true;
                            break;
                        }
                    }
                    else if (playerDifference.Distance <= AttackRange && movement.FootStatus != FootMode.Air)
                    {
                        animations.Active = false;
                        sprite.Source = AttackAnimation;

                        yield return new WaitForAnimationEvent(Doodad, "BeginAttack");

                        if (subAttackWithFart)
                        {
                            if (soundEmitter != null && FartSound != null)
                            {
                                soundEmitter.Play(FartSound);
                            }
                        }
                        else
                        {
                            if (soundEmitter != null && BoogerSound != null)
                            {
                                soundEmitter.Play(BoogerSound);
                            }
                        }

                        // The target is sampled once at BeginAttack; the booger stream aims at
                        // that point, not at where the player moves afterward.
                        Vector2 playerPosition = playerDoodad.GetWorldPositionOrZero();

                        // Created without being yielded, so the loop below keeps spraying every
                        // frame and only polls ReceivedEvent.
                        var endAttack = new WaitForAnimationEvent(Doodad, "EndAttack");

                        while (!endAttack.ReceivedEvent)
                        {
                            if (subAttackWithFart)
                            {
                                var attachmentPosition = sprite.GetAttachmentWorldPosition("AttackButt");
                                if (attachmentPosition != null)
                                {
                                    // X points away from the facing side: (-1, -0.5) unless facing
                                    // left, which gives (1, -0.5). Normalized, this is about
                                    // (±0.894, -0.447).
                                    var vectorNormal = new Vector2(-1f, -0.5f);
                                    if (movement.FacingLeft)
                                    {
                                        vectorNormal.X = 1f;
                                    }
                                    vectorNormal.Normalize();

                                    sprayer.Spray(e.Event.ScaledFrameTime, attachmentPosition.Value, vectorNormal, Fart, 1f, 40, 3, 4);
                                }
                            }
                            else
                            {
                                var attachmentPosition = sprite.GetAttachmentWorldPosition("AttackNose");
                                if (attachmentPosition != null)
                                {
                                    // Aims at the sampled point shifted 10 units along -Y, clamps
                                    // Y of the unit vector to [-0.5, 0.5], forces X to ±1 by
                                    // facing and normalizes again. Example: a target almost
                                    // straight along -Y gives about (0.1, -0.99), clamped to (0.1,
                                    // -0.5), then (1, -0.5) facing right, normalized to (0.894,
                                    // -0.447). The stream therefore stays within about 27 degrees
                                    // of horizontal, on the facing side.
                                    Vector2 directionVector = playerPosition - attachmentPosition.Value;
                                    directionVector.Y -= 10;
                                    directionVector = directionVector.NormalizedOrZero();
                                 

                                    if (directionVector.Y < -0.5f)
                                    {
                                        directionVector.Y = -0.5f;
                                    }
                                    if (directionVector.Y > 0.5f)
                                    {
                                        directionVector.Y = 0.5f;
                                    }

                                    if (movement.FacingLeft)
                                    {
                                        directionVector.X = -1f;
                                    }
                                    else
                                    {
                                        directionVector.X = 1f;
                                    }

                                    directionVector = directionVector.NormalizedOrZero();

                                    sprayer.Spray(e.Event.ScaledFrameTime, attachmentPosition.Value, directionVector, Booger, 2, 200, 4.3f, 2.6f);
                                }
                            }

                            yield return null;
                        }

                        // Same polling pattern for the recovery part of the animation, which is
                        // the only window in which the ogre can be hurt.
                        var endOfAnimation = new WaitForAnimationEvent(Doodad, "CompletedAttack");

                        // Limits a fart attack to one hit, however many fire pixels are found.
                        bool alreadyHit = false;

                        while (!endOfAnimation.ReceivedEvent)
                        {
                            // Only the fart attack exposes the ogre: each frame, up to 50 random
                            // points around the rear attachment are tested for a Fire pixel.
                            if (subAttackWithFart && !alreadyHit)
                            {
                                var buttPosition = sprite.GetAttachmentWorldPosition("AttackButt");
                                for (int i = 0; i < 50; ++i)
                                {
                                    var fartPosition = buttPosition.Value + rand.Vec2(1, 30);
                                    var pixelPosition = grid.RealToPixelWorldPosition(fartPosition);
                                    var firePixel = grid.GetPixelAtPosition(pixelPosition);

                                    if (firePixel != null && firePixel.Archetype == PixelAssets.Fire)
                                    {
                                        // Any hit makes the next attack a punch.
                                        Hits--;

                                        attackWithPunch = true;

                                        var flashOnHealthChange = Owner.Get<FlashOnHealthChange>();

                                        // With the default of 3 Hits, the first two hits leave 2
                                        // and then 1 and only flash; the third reaches 0 and runs
                                        // the death sequence below.
                                        if (Hits > 0)
                                        {
                                            alreadyHit = true;
                                            if (flashOnHealthChange != null)
                                            {
                                                flashOnHealthChange.TriggerHealthChange(-1);
                                            }
                                            // Stops sampling for this frame; alreadyHit keeps
                                            // later frames of this attack from counting again.
                                            break;
                                        }

                                        // Freezes the sprite on its current frame for the death
                                        // sequence.
                                        sprite.AnimateFrames = false;
                                        sprite.AnimationSpeedModifier = 0;

                                        if (flashOnHealthChange != null)
                                        {
                                            flashOnHealthChange.TriggerDeath();
                                        }

                                        // Runs once per frame for two seconds, yielding each time.
                                        // Each frame adds random jitter plus a small offset,
                                        // pushes along UpVector, and sprays fire opposite UpVector
                                        // from a point offset by 30% of the sprite height along
                                        // -Y.
                                        foreach (var time in new Seconds(2.0f))
                                        {
                                            transform.WorldPosition += rand.Vec2(1000 * 0.001f, 4000 * 0.001f) + new Vector2(0, 0.1f);

                                            body.LinearVelocity += movement.UpVector * 14;
                                            sprayer.Spray(e.Event.ScaledFrameTime, (transform.WorldPosition - new Vector2(0, sprite.Area.Handle.Dimensions.Y * 0.3f)), -movement.UpVector, PixelAssets.Fire, 10, 50, 6f, 0);
                                            
                                            yield return null;
                                        }

                                        // Fifty bomb pixels are attempted near the final position;
                                        // DoNotOverwrite leaves occupied cells alone, so fewer may
                                        // appear.
                                        for (int j = 0; j < 50; ++j)
                                        {
                                            var center = grid.RealToPixelWorldPosition(transform.WorldPosition + rand.Vec2(1, 100));
                                            grid.AttemptCreatePixelAtPosition(PixelAssets.InstaBomb, center, PixelCreateMode.DoNotOverwrite);
                                        }
                                        // The coroutine ends right after the doodad is destroyed,
                                        // so nothing below runs afterward.
                                        Owner.Destroy();

                                        yield break;
                                    }
                                }
                                

                            }

                            yield return null;
                        }

                        // Normal animation resumes, the other ranged attack is queued, and the
                        // search starts over.
                        animations.Active = true;
                        subAttackWithFart = !subAttackWithFart;
                        break;
                    }

                    // Beyond SearchForPlayerRange the chase ends, and the outer loop looks for a
                    // player again.
                    if (playerDifference.Distance > SearchForPlayerRange)
                    {
                        // player out of range!
                        break;
                    }

                    yield return null;
                }

                // One frame passes before searching again, so the outer loop never runs twice
                // without yielding.
                yield return null;
            }
        }
        
        /// <summary>
        /// Defaults: search 500, attack 200, punch 100, punch damage 30, 3 hits, Fire for both
        /// sprays and no sounds.
        /// </summary>
        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("SearchForPlayerRange", ref SearchForPlayerRange, 500);
            serializer.Member("AttackRange", ref AttackRange, 200);
            serializer.Member("AttackAnimation", ref AttackAnimation, GraphicsAssets.DefaultAnimation);
            serializer.Member("PunchAnimation", ref PunchAnimation, GraphicsAssets.DefaultAnimation);
            serializer.Member("PunchDamage", ref PunchDamage, 30);
            serializer.Member("Booger", ref Booger, PixelAssets.Fire);
            serializer.Member("Fart", ref Fart, PixelAssets.Fire);
            serializer.Member("FartSound", ref FartSound, null);
            serializer.Member("BoogerSound", ref BoogerSound, null);
            serializer.Member("SightPlayerSound", ref SightPlayerSound, null);
            serializer.Member("PunchRange", ref PunchRange, 100);
            serializer.Member("Hits", ref Hits, 3);
        }
    }
}
