/*
 * Places the doodad at a random world position when it initializes. NextDouble lies in [0,1), so
 * each coordinate lies in [-200, 200). The setter uses the sibling Transform2D handle.
 */
using System;
using Microsoft.Xna.Framework;

namespace Mist
{
    /// <summary>
    /// Moves the doodad to some place random in the world.
    /// </summary>
    public class RandomPos : DoodadComponent
    {
        ComponentHandle<Transform2D> Transform;

        /// <summary>
        /// One generator is shared by every instance.
        /// </summary>
        static Random Rand = new Random();

        public override void Initialize()
        {
            base.Initialize();

            Transform.Handle.WorldPosition = new Vector2((float)(Rand.NextDouble() - 0.5) * 400, (float)(Rand.NextDouble() - 0.5) * 400);
        }

        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);
            Transform.RefreshSibling(info);
        }
    }
}
