/*
 * Drives a player's heads-up display. In game mode it creates a separate HUD space; then, on every
 * update of the player's space, it lays out inventory slot proxies on a ring, shows the selected
 * item's name, shakes the HUD camera after damage, sizes the health bar and refreshes the coin
 * counter. A collected coin spawns an icon that flies from the pickup point to the coin counter,
 * and collecting every coin announces a secret through a space event. A pixel-info space can be
 * opened to describe a pixel, which pauses the player's space, and both created spaces are
 * destroyed with the component.
 */
using Mist;
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Mist
{
    [Dependency( typeof( Health ) )]
    [Dependency( typeof( CharacterCasting ) )]
    [Dependency( typeof( Inventory ) )]
    public class PlayerHud : DoodadComponent
    {
        [Property]
        public IHandle<CloneableResource<Space>> HudSpace;
        [Property]
        public IHandle<CloneableResource<Space>> PixelInfoSpace;
        /// <summary>
        /// Per-frame multiplier applied to both the shake amount and the camera offset; the default
        /// of 0.9 keeps 90% each update.
        /// </summary>
        [Property]
        public float HudShakeDissipation;
        /// <summary>
        /// Shake added per point of health lost; with the default 0.5, losing 4 health adds 2.
        /// </summary>
        [Property]
        public float ShakePerHealthLoss;
        /// <summary>
        /// Cap on accumulated shake, default 2.
        /// </summary>
        [Property]
        public float MaxShake;
        private ComponentHandle<Health> HealthComponent;
        private ComponentHandle<CharacterCasting> CastingComponent;
        /// <summary>
        /// Set only in game mode; in other run modes it and the cached HUD doodads stay null.
        /// </summary>
        internal Space CurrentHudSpace;
        private Space CurrentPixelInfoSpace;
        private Doodad Camera;
        private Doodad HealthBar;
        private Doodad HealthBarFill;
        /// <summary>
        /// One proxy per ring position; the list is rebuilt only when the inventory's slot count
        /// changes.
        /// </summary>
        private List<ItemProxy> Proxies = new List<ItemProxy>();
        /// <summary>
        /// Slot count seen in the previous update; it starts at 0, so a non-empty inventory builds
        /// proxies on the first update.
        /// </summary>
        private int LastInventoryCount;

        private float ShakeAmount = 0.0f;

        private FastRandom Random = new FastRandom();

        private ActionSequence HideSequence;

        public override void Initialize()
        {
            base.Initialize();

            // Other run modes get no HUD space and no event hookups.
            if (Activity.RunMode == ActivityMode.Game)
            {
                SpaceContext context = new SpaceContext();
                context.Activity = Activity;
                CurrentHudSpace = HudSpace.Value.CreateInstance( context );
          
                Camera = CurrentHudSpace.FindDoodadByName("Camera");
                HealthBar = CurrentHudSpace.FindDoodadByName( "HealthBar" );
                // The HudSpace asset must contain doodads named Camera and HealthBar, and
                // HealthBar needs a child named Fill.
                HealthBarFill = HealthBar.Children.FindChildByName("Fill");

                ConnectTo<SpaceUpdateEvent>( Space, Mist.Space.Events.Update, OnSpaceUpdate );
                ConnectTo<HealthEvent>( Doodad, Health.Events.Changed, OnHealthChanged );

                // Coin pickups arrive as events on the player's space, not on this doodad.
                ConnectTo<SimpleEvent<Vector2>>(Space, PlayerManager.Events.CoinCollected, OnCoinCollected);
            }
        }

        private void OnCoinCollected(SimpleEvent<Vector2> e)
        {
            var cameraDoodad = CurrentHudSpace.FindDoodadByName("Camera");

            ICamera camera = cameraDoodad.Get<ICamera>();
            CameraViewport viewport = cameraDoodad.Get<CameraViewport>();

            // Maps a value in -1..1 to 0..1 and flips Y so it grows downward like window
            // coordinates; e.g. (0.5, 0.5) becomes (0.75, 0.25).
            Vector2 uiLocalPosition = e.Value * 0.5f + new Vector2(0.5f, 0.5f);
            uiLocalPosition.Y = 1.0f - uiLocalPosition.Y;

            Vector2 windowPosition = new Vector2(uiLocalPosition.X * viewport.WindowArea.Width, uiLocalPosition.Y * viewport.WindowArea.Height);
            // Casts a ray from the HUD camera through that window point onto the z = 0 plane,
            // which gives the HUD-space start position of the flying coin.
            Ray ray = Graphics.GetRay(viewport, windowPosition);
            float? intersectionDistance = ray.Intersects(new Plane(Vector3.UnitZ, 0.0f));

            // A ray parallel to the plane yields null; then no coin flies, but the completion
            // check below still runs.
            if (intersectionDistance != null)
            {
                Vector3 intersection = ray.Position + (ray.Direction * intersectionDistance.Value);

                Doodad coinDisplay = CurrentHudSpace.Create(PixelAssets.HudCoin);
                Transform2D transform = coinDisplay.Get<Transform2D>();
                transform.WorldPosition = MathEx.ToVector2(intersection);
                transform.ZValue = 1.0f;

                GraphicsArea area = coinDisplay.Get<GraphicsArea>();
                Vector2 goalPosition = CurrentHudSpace.FindDoodadByName("CoinIcon").Get<Transform2D>().WorldPosition;

                // The sequence joins this doodad's action list, which OnSpaceUpdate advances each
                // frame. The group runs the move and the shrink together for a duration of 0.8,
                // and the call that follows destroys the coin.
                ActionSequence seq = new ActionSequence();
                Doodad.Actions.Add( seq );

                ActionGroup group = new ActionGroup();
                seq.Add( group );

                // The coin shrinks to half its starting dimensions while it flies.
                Vector2 scaleGoal = area.Dimensions * 0.5f;
                group.Add( new ActionProperty<Vector2>( () => transform.WorldPosition, (value) => { transform.WorldPosition = value; }, goalPosition, 0.8f, Ease.SmoothOut ) );
                group.Add( new ActionProperty<Vector2>( () => area.Dimensions, ( value) =>
                {
                    area.Dimensions = value;
                }, scaleGoal, 0.8f, Ease.SmoothOut ) );

                seq.Add( new ActionCall( () =>
                {
                    coinDisplay.Destroy();
                }) );
            }

            var playerManager = Space.Get<PlayerManager>();

            // Because this is an equality test, the announcement fires when the counter reaches
            // the total and not for counts above it.
            if (playerManager.CoinsCollected == playerManager.TotalCoins)
            {
                // Floating text appears 30 units above the owner, and a SpaceEvent named
                // SecretUnlocked goes out to trigger listeners.
                Space.Create(PixelAssets.FloatingText).Get<FloatingText>().SetPositionAndText(Owner.Get<Transform2D>().WorldPosition + new Vector2(0.0f, 30.0f), "100% Secret Unlocked!") ;
                SpaceEvent ev = new SpaceEvent("SecretUnlocked", Doodad);
                Space.SendEvent(Owner, Trigger.Events.SpaceEvent, ev);
            }

        }

        private void UpdateCoinHud()
        {
            var playerManager = Space.Get<PlayerManager>();
            // Reads as collected over total, e.g. "3 / 10".
            CurrentHudSpace.FindDoodadByName("CollectedCoins").Get<TextArea>().Text = string.Concat(playerManager.CoinsCollected, " / ", playerManager.TotalCoins);
        }

        public override void Destroy()
        {
            base.Destroy();

            // The HUD space is null outside game mode, and the pixel-info space stays null until a
            // pixel is shown.
            if (CurrentHudSpace != null)
                CurrentHudSpace.Destroy();

            if (CurrentPixelInfoSpace != null)
                CurrentPixelInfoSpace.Destroy();
        }

        public void AttemptShowPixelInfo( Pixel pixel )
        {
            if( pixel == null )
                return;

            AttemptShowPixelInfo( pixel.Archetype, pixel );
        }

        public void AttemptShowPixelInfo( IHandle<CloneableResource<Pixel>> pixelArchetype )
        {
            AttemptShowPixelInfo( pixelArchetype, null );
        }

        /// <summary>
        /// When the archetype's PixelMeta names another pixel to appear as, that archetype's name
        /// and infos are shown instead. When no live pixel is usable, a temporary instance is
        /// created in a throwaway grid and chunk just to read its infos. The icon still comes from
        /// the requested archetype's ItemMeta, not the displayed one.
        /// </summary>
        public void AttemptShowPixelInfo( IHandle<CloneableResource<Pixel>> pixelArchetype, Pixel originalPixel )
        {
            var meta = pixelArchetype.Value.Meta.Get<PixelMeta>();

            IHandle<CloneableResource<Pixel>> displayedArchetype = pixelArchetype;
            Pixel pixel = originalPixel;

            if (meta.AppearAsOtherPixel != null)
            {
                displayedArchetype = meta.AppearAsOtherPixel;
                // The live pixel belongs to the real archetype, so it is dropped and a temporary
                // pixel of the displayed archetype is created below.
                pixel = null;
            }
            
            if( pixel == null )
            {
                PixelGrid grid = new PixelGrid();
                PixelChunk chunk = new PixelChunk(grid, IntVec2.Zero);
                PixelContext context = new PixelContext();
                context.Grid = grid;
                context.Chunk = chunk;

                pixel = displayedArchetype.Value.CreateInstance(context);
            }

            Space.Paused = true;
            
            SpaceContext cont = new SpaceContext();
            cont.Activity = Activity;

            CurrentPixelInfoSpace = PixelInfoSpace.Value.CreateInstance( cont );
            TextArea text = CurrentPixelInfoSpace.FindDoodadByName( "InfoText" ).Get<TextArea>();
            CurrentPixelInfoSpace.FindDoodadByName( "PixelIcon" ).Get<Sprite>().Source = pixelArchetype.Value.Meta.Get<ItemMeta>().Icon;
            List<string> infos = pixel.GetInfos();
            StringBuilder builder = new StringBuilder();

            builder.AppendLine( displayedArchetype.Value.Identifier.FriendlyNameWithSpaces );
            foreach( string info in infos )
            {
                builder.Append( " - " );
                builder.AppendLine( info );
            }

            // The result is the friendly name followed by one " - info" line per entry; Trim drops
            // the final line break.
            text.Text = builder.ToString().Trim();
        }

        private void OnHealthChanged( HealthEvent e )
        {
            // Only losses add shake; healing leaves it unchanged.
            if( e.ChangeAmount < 0.0f )
            {
                // With the defaults, losing 3 health adds 1.5, and the total is capped at
                // MaxShake.
                ShakeAmount += ShakePerHealthLoss * ( -e.ChangeAmount );

                if( ShakeAmount > MaxShake )
                    ShakeAmount = MaxShake;
            }
        }

        private void CancelHideAction()
        {
            if( HideSequence != null )
            {
                HideSequence.Cancel();
                HideSequence = null;
            }
        }

        /// <summary>
        /// Sets the fill width to percent of the parent bar's width and keeps its height; e.g. 0.25
        /// of a 200-wide bar gives 50.
        /// </summary>
        private static void UpdateBar( Doodad parent, Doodad fill, float percent )
        {
            GraphicsArea parentInfo = parent.Get<GraphicsArea>();
            GraphicsArea fillInfo = fill.Get<GraphicsArea>();
            Transform2D fillTransform = fill.Get<Transform2D>();

            float maxWidth = parentInfo.Dimensions.X;
            Vector2 dim = fillInfo.Dimensions;
            dim.X = percent * maxWidth;
            fillInfo.Dimensions = dim;
        }

        private void ClearProxies()
        {
            foreach( ItemProxy proxy in Proxies )
                proxy.ProxyDoodad.Destroy();
            Proxies.Clear();
        }
        
        private void OnSpaceUpdate( SpaceUpdateEvent e )
        {
            Inventory inventory = Owner.Get<Inventory>();

            // Ring layout: horizontal radius 60 and vertical radius 25 around a centre offset by
            // (0, -130). There are 8 ring positions, and opacity falls off over 3 positions from
            // the centre.
            Vector2 radialOffset = new Vector2( 60.0f, 25.0f );
            Vector2 begin = new Vector2( 0.0f, -130.0f );
            int target = 8;
            int offset = 3;
            int multiplier = 1;
            int slotCount = inventory.Slots.Count;

            if( slotCount > 0 )
            {
                // Small inventories are repeated to fill the ring with ceil(8 / count) copies;
                // e.g. 3 slots gives multiplier 3 and 9 proxies.
                if( slotCount < target )
                {
                    multiplier = (int)Math.Ceiling( target / (float)inventory.Slots.Count );
                    slotCount *= multiplier;
                }

                // Rebuilds only when the raw slot count changes; the new proxy count equals
                // slotCount after the multiplier.
                if( LastInventoryCount != inventory.Slots.Count )
                {
                    ClearProxies();

                    for( int i = 0; i < slotCount; i++ )
                    {
                        ItemProxy proxy = new ItemProxy(CurrentHudSpace);
                        Proxies.Add( proxy );
                    }
                }

                for( int i = 0; i < slotCount; i++ )
                    Proxies[i].Slot = inventory.GetSlotByModdedIndexOrNull( i );
                
                for( int i = 0; i < slotCount; i++ )
                {
                    // Ring position i shows the proxy offset by i - 4 from the selected slot, so
                    // the selected item lands at position 4.
                    int center = target / 2;
                    int index = i - center + inventory.SelectedIndex;

                    // Convert to positive remainder
                    index = ( ( index % slotCount ) + slotCount ) % slotCount;

                    // Example: with 9 proxies, selection 1 and i = 0, the index is -3, which wraps
                    // to proxy 6.
                    ItemProxy proxy = Proxies[index];

                    Transform2D transform = proxy.ProxyDoodad.Get<Transform2D>();

                    // Only the first 8 positions lie on the ellipse; any extra proxies are parked
                    // at the same point as position 0.
                    if( i < target )
                    {
                        // The angle runs from 0 to 2π around the ring; position 0 maps to
                        // direction (0,-1) and the selected position 4 to (0,1).
                        double angle = ( i / (float)target ) * Math.PI * 2.0;

                        Vector2 about = new Vector2( -(float)Math.Sin( angle ), -(float)Math.Cos( angle ) );
                
                        // Each frame moves halfway from the proxy's previous direction toward its
                        // slot, so proxies glide when the selection changes. Normalizing keeps
                        // them on the ellipse, and exactly opposite directions give zero, which
                        // places the proxy at begin.
                        Vector2 direction = Vector2.Lerp( proxy.Direction, about, 0.5f );
                        direction = MathEx.NormalizedOrZero( direction );

                        proxy.Direction = direction;

                        transform.WorldPosition = (direction * radialOffset) + begin;
                    }
                    else
                    {
                        transform.WorldPosition = new Vector2( 0, -radialOffset.Y ) + begin;
                    }
                    
                    // Opacity is 1 at position 4 and drops by a third per step, reaching 0 three
                    // steps away.
                    proxy.Opacity = 1.0f - Math.Abs( i - (target / 2) ) / (float)offset;
                    
                    proxy.Refresh();
                }
            }
            else
                ClearProxies();

            LastInventoryCount = inventory.Slots.Count;

            InventorySlot item = inventory.SelectedItemOrNull;

            TextArea currentItemText = CurrentHudSpace.FindDoodadByName( "CurrentItemText" ).Get<TextArea>();
            currentItemText.Text = string.Empty;
            if( item != null )
            {
                var itemMeta = item.WorldArchetype.Value.Meta.Get<ItemMeta>();
                if( itemMeta != null )
                {
                    currentItemText.Text = itemMeta.CustomName;
                }
            }

            // Advances queued actions, such as flying-coin sequences, by the scaled frame time.
            Doodad.Actions.Run( e.ScaledFrameTime );
            
            Sprite fillSprite = HealthBarFill.Get<Sprite>();

            Transform2D cameraTransform = Camera.Get<Transform2D>();
            // The camera offset decays toward the origin every frame. While shake remains, a
            // random vector from Random.Vec2(ShakeAmount) is added and the health fill turns red.
            // With 0.9 dissipation, a shake of 2 falls below 0.000001 after about 138 updates.
            cameraTransform.WorldPosition *= HudShakeDissipation;
            if( ShakeAmount > 0.000001f )
            {
                cameraTransform.WorldPosition += Random.Vec2( ShakeAmount );
                fillSprite.Color = new Color( 1.0f, 0.1f, 0.1f );
            }
            else
            {
                fillSprite.Color = Color.White;
            }
            ShakeAmount *= HudShakeDissipation;       

            // Health percent is read through the sibling handle that RefreshHandles re-binds.
            UpdateBar( HealthBar, HealthBarFill, HealthComponent.Handle.Percent );

            UpdateCoinHud();
        }

        public override void Serialize( SerialStream serializer )
        {
            base.Serialize( serializer );
            serializer.Member( "HudSpace", ref HudSpace, EngineAssets.DefaultSpace );
            serializer.Member( "PixelInfoSpace", ref PixelInfoSpace, EngineAssets.DefaultSpace );
            serializer.Member( "HudShakeDissipation", ref HudShakeDissipation, 0.9f );
            serializer.Member( "ShakePerHealthLoss", ref ShakePerHealthLoss, 0.5f );
            serializer.Member( "MaxShake", ref MaxShake, 2.0f );
        }

        public override void RefreshHandles( RefreshInfo info )
        {
            base.RefreshHandles( info );

            HealthComponent.RefreshSibling( info );
            CastingComponent.RefreshSibling( info );
        }
    }

}
