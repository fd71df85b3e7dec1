/*
 * Lets a player paint pixels into the space's PixelGrid with the mouse. While the left or right
 * button is held, a disc around the spray cursor is filled with the primary or secondary pixel
 * type. A separate pixel-list HUD space, toggled by Tab, Enter or Space, sets those two types
 * through its selection event and is destroyed with this component. Each update makes the spray
 * cursor active and places it at the mouse's world position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Diagnostics;

namespace Mist
{
    [Dependency( typeof( CharacterCursors ) )]
    class SandboxMode : DoodadComponent
    {
        public PixelGrid Grid;
        public CharacterCursors Cursors;
        public CharacterCursor SprayCursor;
        public FastRandom Rand = new FastRandom();
        public Space PixelList;
        public PixelListHud PixelListHud;
        public IHandle<CloneableResource<Pixel>> PrimaryPixelType;
        public IHandle<CloneableResource<Pixel>> SecondaryPixelType;

        public override void Initialize()
        {
            ConnectTo<RawKeyboardEvent>( Engine, InputKeyboard.Events.RawKeyTriggered, OnKeyTriggered );
            ConnectTo<RawKeyboardEvent>( Engine, InputKeyboard.Events.RawKeyReleased, OnKeyReleased );
            base.Initialize();

            ConnectTo<ViewportMouseEvent>( Space, Clickable.Events.MouseHover, OnMouseHover );
            ConnectTo<ViewportMouseEvent>( Space, Clickable.Events.MouseTriggered, OnMouseTriggered );
            ConnectTo<ViewportMouseEvent>( Space, Clickable.Events.MouseReleased, OnMouseReleased );
            ConnectTo<SpaceUpdateEvent>( Space, Mist.Space.Events.Update, OnSpaceUpdate );

            Grid = Space.Get<PixelGrid>();
            Cursors = Owner.Get<CharacterCursors>();
            SprayCursor = Cursors.GetCursor( "SprayCursor" );
            Assets assets = Engine.Get<Assets>();

            // Created through the activity as its own space; the asset must contain a doodad named
            // PixelListHud.
            PixelList = Activity.Create( assets.LoadRequiredResource<CloneableResource<Space>>( @"Game\PixelListHud.space" ) );
            PixelListHud = PixelList.FindDoodadByName( "PixelListHud" ).Get<PixelListHud>();

            ConnectTo<PixelListEvent>( PixelList, PixelListHud.Events.PixelSelected, OnPixelSelected );
        }

        public override void Destroy()
        {
            base.Destroy();
            PixelList.Destroy();
        }

        private void OnPixelSelected( PixelListEvent e )
        {
            // The primary type paints with the left button, the secondary type with the right.
            if (e.IsPrimary)
                PrimaryPixelType = e.ChosenPixel;
            else
                SecondaryPixelType = e.ChosenPixel;
        }

        private void OnSpaceUpdate( SpaceUpdateEvent e )
        {
            Cursors.ActiveCursor = SprayCursor;

            Cursors.InputWorldPosition = Owner.Get<CameraViewport>().GetMouseDepthPosition( 0 );
        }

        private void OnKeyTriggered( RawKeyboardEvent e )
        {
            if( e.Key == Keys.Tab || e.Key == Keys.Enter || e.Key == Keys.Space )
                PixelListHud.Visible = !PixelListHud.Visible;
        }

        private void OnKeyReleased( RawKeyboardEvent e )
        {

        }

        /// <summary>
        /// Press and release run the same painting as hover, so a click paints even without mouse
        /// movement.
        /// </summary>
        private void OnMouseTriggered( ViewportMouseEvent e )
        {
            OnMouseHover( e );
        }

        private void OnMouseReleased( ViewportMouseEvent e )
        {
            OnMouseHover( e );
        }

        private void OnMouseHover( ViewportMouseEvent e )
        {
            if( !e.LeftButtonDown && !e.RightButtonDown )
                return;

            IntVec2 pos = SprayCursor.PixelPosition;

            // The radius 3.3 truncates to a 3-cell loop, and cells within distance 3.3 are
            // painted. For example, (3,0) at 3.0 is included and (2,3) at about 3.61 is skipped,
            // giving a 37-cell disc.
            float radius = 3.3f;

            int rad = (int)radius;
            for( int y = -rad; y <= rad; y++ )
            {
                for( int x = -rad; x <= rad; x++ )
                {
                    IntVec2 cellPosition = pos + new IntVec2( x, y );

                    float dist = (float)Math.Sqrt( x * x + y * y );

                    if (dist > radius)
                        continue;

                    var typeToSpawn = PrimaryPixelType;
                    // When both buttons are held, the right button's type wins.
                    if (e.RightButtonDown)
                        typeToSpawn = SecondaryPixelType;

                    Pixel existing = Grid.GetPixelAtPosition(cellPosition);
                    // Cells that already hold the same archetype handle, compared by reference,
                    // are skipped.
                    if (existing != null && ReferenceEquals(existing.Archetype, typeToSpawn))
                        continue;

                    Pixel p = Grid.AttemptCreatePixelAtPositionUsingTags( typeToSpawn, cellPosition, PixelSample.NotInvisiBlock );

                    // A null result means no pixel was created, so that cell gets no network sync
                    // and no direction.
                    if (p != null)
                    {
                        // Synchronize the creation of these pixels over the network if you're connected as a client
                        NetworkClient client = NetworkClient.GetConnectedClientFromNetworkedLevel( Space );
                        if (client != null)
                            client.CreateRemotePixel(p, Vector2.Zero);

                        // Pixels with a direction component take the archetype's sandbox spray
                        // direction and magnitude.
                        IPixelDirection pixDir = p.Get<IPixelDirection>();
                        if (pixDir != null)
                            pixDir.InitializeWithDirection( p.PixelMeta.SandboxSprayDirectionAndMagnitude );
                    }
                }
            }
        }
        public override void Serialize( SerialStream serializer )
        {
            base.Serialize( serializer );
            // Both types default to fire.
            serializer.Member( "PrimaryPixelType", ref PrimaryPixelType, PixelAssets.Fire );
            serializer.Member( "SecondaryPixelType", ref SecondaryPixelType, PixelAssets.Fire );
        }
    }
}
