/*
 * Makes its pixel body wobble under a time-driven force and sprays pixels toward the nearest
 * player within range. Outside the editor it subscribes to space updates. Each update applies a
 * force built from cos(t) and sin(2t + π/2) scaled by Force, then asks PlayerManager for the
 * closest player within PlayerDistance. It only sprays when one is found.
 */
using System;
using Microsoft.Xna.Framework;

namespace Mist
{
    /// <summary>
    /// Electrode, when the player nears it they get shocked
    /// </summary>
    [AutoSerialize]
    [Dependency(typeof(PixelBody))]
    [Dependency(typeof(PixelSprayer))]
    public class Electrode : DoodadComponent
    {
        [AutoSerialize]
        [Property]
        public float Force = 150.0f;
        [AutoSerialize]
        [Property]
        public float PlayerDistance = 200.0f;
        [AutoSerialize]
        [Property]
        public IHandle<CloneableResource<Pixel>> PixelType = PixelAssets.Lightning;
        [AutoSerialize]
        [Property]
        public float PixelRate = 0.02f;
        [AutoSerialize]
        [Property]
        public float PixelMagnitude = 1.0f;

        public override void Initialize()
        {
            base.Initialize();
            // In the editor no update handler is connected, so placed electrodes neither move nor
            // spray.
            if (Activity.RunMode == ActivityMode.Editor)
            {
                return;
            }

            this.ConnectTo<SpaceUpdateEvent>(Space, Space.Events.Update, OnSpaceUpdate);
        }

        private void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            var body = this.Get<PixelBody>();
            var sprayer = this.Get<PixelSprayer>();
            var playerManager = this.Space.Get<PlayerManager>();
            var transform = Owner.Get<Transform2D>();

            var timeAlive = e.ScaledTimeAlive;
            // sin(2t + π/2) equals cos(2t), so Y oscillates twice as fast as X. At t = 0 the force
            // is (1, 1) times Force, and at t = π/2 it is (0, -1) times Force.
            var forceX = (float)Math.Cos(timeAlive);
            var forceY = (float)Math.Sin(timeAlive * 2.0f + Math.PI / 2.0);
            body.ApplyForce(new Vector2(forceX, forceY) * Force);

            var playerResult = playerManager.FindClosestPlayer(transform.WorldPosition, PlayerDistance);
            var playerDoodad = playerResult.Player;
            // Spraying is skipped entirely when no player lies within PlayerDistance of the
            // electrode.
            if (playerDoodad != null)
            {
                var directionDifference = Gameplay.GetDifferenceFromTo(transform, playerDoodad);
                var directionToPlayer = directionDifference.Vector;
                // Spray receives this frame's scaled time together with PixelRate and
                // PixelMagnitude. It is aimed from the electrode's own world position along the
                // vector toward the player.
                sprayer.Spray(e.ScaledFrameTime,
                              transform.WorldPosition,
                              directionToPlayer,
                              PixelType, PixelRate,
                              PixelMagnitude,
                              0,
                              0);
            }
        }
    }
}
