/*
 * Runs a scripted, endlessly repeating sequence on the owner's transform and sprite as a
 * coroutine, started by the space's update event. Each cycle takes ten waited steps, each moving
 * the owner 20 units right or 20 units along Y, chosen at random. It then suspends until the
 * linked target is within 200 units or the link is empty. Next it shows red, then blue while
 * creeping toward the target for three seconds, and ends the cycle white.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Mist
{
    public class CoroutineTester : DoodadComponent
    {
        [Property]
        public DoodadLink Target;

        public override void Initialize()
        {
            base.Initialize();

            this.CoroutineOnEvent(this.Space, Space.Events.Update, OnSpaceUpdateCoroutine, CoroutineStart.OnFirstEvent);
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member("Target", ref Target, DoodadLink.Empty);
        }

        private System.Collections.Generic.IEnumerator<CoroutineAction> OnSpaceUpdateCoroutine(CoroutineEvent<SpaceUpdateEvent> e)
        {
            // Components and the random source are fetched once, when the coroutine first runs,
            // and reused on every later cycle.
            var tx = this.Owner.Get<Transform2D>();
            var sprite = this.Owner.Get<Sprite>();
            FastRandom rand = new FastRandom();

            while (true) // Whole coroutine loop
            {
                for (int j = 0; j < 10; ++j)
                {
                    yield return new Wait(1);
                    if (rand.CoinFlip())
                        tx.WorldPosition += new Vector2(0, 20);
                    else
                        tx.WorldPosition += new Vector2(20, 0);
                }

                // The predicate is rechecked while suspended; returning true when the link is
                // empty keeps a missing target from stalling the loop forever.
                yield return new WaitFor(() =>
                {
                    var targetDoodad = this.Target.Doodad;
                    if (targetDoodad == null)
                        return true;

                    return (Vector2.Distance(targetDoodad.Get<Transform2D>().WorldPosition, tx.WorldPosition) < 200f);
                });

                sprite.Color = Color.Red;
                yield return new Wait(2);
                sprite.Color = Color.Blue;

                // Each pass yields a single frame, and the normalized difference has length one,
                // so the owner moves one unit per frame toward the target. It does not move at all
                // when the two positions coincide.
                foreach (var t in new Seconds(3))
                {
                    var targetDoodad = this.Target.Doodad;
                    if (targetDoodad != null)
                    {
                        Vector2 diff = (targetDoodad.Get<Transform2D>().WorldPosition - tx.WorldPosition).NormalizedOrZero();
                        tx.WorldPosition += diff;
                    }
                    yield return Wait.OneFrame;
                }

                sprite.Color = Color.White;
            }
        }


    }
}
