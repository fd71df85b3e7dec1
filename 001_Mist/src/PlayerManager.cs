/*
 * Holds a space's list of player doodads and its coin counters, and answers distance queries
 * against the players' Transform2D world positions. FindClosestPlayers returns every player within
 * the radius, nearest first, while FindClosestPlayer returns only the nearest. Events declares the
 * coin events that other components connect to, such as the HUD's coin animation.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Mist
{
    public class PlayerManager : SpaceComponent
    {
        public static class Events
        {
            public static readonly Event<SimpleEvent<Vector2>> CoinCollected = new Event<SimpleEvent<Vector2>>( false );
            public static readonly Event<EmptyEvent> AllCoinsCollected = new Event<EmptyEvent>( false );
        }

        public List<Doodad> Players = new List<Doodad>();

        public int TotalCoins;
        public int CoinsCollected;

        public List<PlayerQueryResult> FindClosestPlayers( Vector2 searchWorldPosition, float searchRadius = float.MaxValue )
        {
            List<PlayerQueryResult> ret = new List<PlayerQueryResult>();
            foreach( Doodad player in Players )
            {
                float distance = Vector2.Distance( player.Get<Transform2D>().WorldPosition, searchWorldPosition );
        
                if( distance <= searchRadius )
                {
                    PlayerQueryResult result = new PlayerQueryResult();
                    result.Player = player;
                    result.Distance = distance;
                    ret.Add( result );
                }
            }

            // Sorted by ascending distance, so index 0 is the nearest; an empty list means no
            // player was in range.
            ret.Sort( (a, b) => a.Distance.CompareTo( b.Distance ) );

            return ret;
        }

        public PlayerQueryResult FindClosestPlayer( Vector2 searchWorldPosition, float searchRadius = float.MaxValue )
        {
            PlayerQueryResult closestResult;
            // Starting at the radius means only players at or within it qualify. If none do,
            // Player stays null and Distance equals the radius. On a tie, the later player in the
            // list wins because the test is <=.
            closestResult.Distance = searchRadius;
            closestResult.Player = null;
            foreach( Doodad player in Players )
            {
                float distance = Vector2.Distance( player.Get<Transform2D>().WorldPosition, searchWorldPosition );

                if( distance <= closestResult.Distance )
                {
                    closestResult.Distance = distance;
                    closestResult.Player = player;
                }
            }

            return closestResult;
        }
    }
}
