/*
 * On every space update, sizes the sibling GraphicsArea as fractions of the linked camera's
 * visible area and positions the doodad relative to the viewport, snapping the position to whole
 * units. Width uses camera size times aspect ratio and height uses camera size, so camera.Size is
 * treated as the visible height.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency( typeof( Transform2D ) )]
    [Dependency( typeof( GraphicsArea ) )]
    public class SizeToViewport : DoodadComponent
    {
        ComponentHandle<GraphicsArea> Area;
        ComponentHandle<Transform2D> Transform;
        [Property]
        public Vector2 ViewportPositionNormalized;
        [Property]
        public Vector2 AreaOffsetNormalized;
        [Property]
        public Vector2 AreaSizeNormalized;
        [Property]
        public DoodadLink Viewport;

        public override void Initialize()
        {
            base.Initialize();

            ConnectTo<SpaceUpdateEvent>( Space, Mist.Space.Events.Update, OnSpaceUpdate );
        }

        private void OnSpaceUpdate( SpaceUpdateEvent e )
        {
            CameraViewport viewport = Viewport.Doodad.Get<CameraViewport>();
            CameraOrthographic2D camera = Viewport.Doodad.Get<CameraOrthographic2D>();

            IntVec2 pix = viewport.PixelSize;
            Vector2 size = Area.Handle.Dimensions;

            // A non-positive fraction keeps the area's current size on that axis; e.g. camera size
            // 360, aspect 16/9 and fraction 0.5 give a width of 320.
            if( AreaSizeNormalized.X > 0 )
                size.X = camera.Size * viewport.AspectRatio * AreaSizeNormalized.X;

            if( AreaSizeNormalized.Y > 0 )
                size.Y = camera.Size * AreaSizeNormalized.Y;

            Area.Handle.Dimensions = size;
            // Offsets are in half-extents: a viewport position of (1,0) puts the doodad at the
            // viewport's right edge, and an area offset of (-1,0) then moves it left by half the
            // area width.
            Vector2 areaOffset = ( size / 2.0f ) * AreaOffsetNormalized;
            Vector2 viewportOffset = ( camera.Size / 2.0f ) * ViewportPositionNormalized;

            viewportOffset.X *= viewport.AspectRatio;
            
            Vector2 totalOffset = viewportOffset + areaOffset;
            // Integer snapping
            totalOffset = MathEx.ToVector2( MathEx.ToIntVec2( totalOffset ) );

            Transform.Handle.WorldPosition = totalOffset;
        }

        public override void RefreshHandles( RefreshInfo info )
        {
            base.RefreshHandles( info );
            Area.RefreshSibling( info );
            Transform.RefreshSibling( info );
        }

        public override void Serialize( SerialStream serializer )
        {
            base.Serialize( serializer );
            serializer.Member( "Viewport", ref Viewport, DoodadLink.Empty );
            serializer.Member( "ViewportPositionNormalized", ref ViewportPositionNormalized, Vector2.Zero );
            serializer.Member( "AreaOffsetNormalized", ref AreaOffsetNormalized, Vector2.Zero );
            serializer.Member( "AreaSizeNormalized", ref AreaSizeNormalized, Vector2.One );
        }
    }
}
