/*
 * On every space update, resizes the sibling GraphicsArea to the linked viewport's size in pixels.
 * It also sets that doodad's orthographic camera size to the same pixel height, keeping the camera
 * size tied to the viewport's height.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency( typeof( Transform2D ) )]
    [Dependency( typeof( GraphicsArea ) )]
    public class ExactSizeToViewport : DoodadComponent
    {
        ComponentHandle<GraphicsArea> Area;
        ComponentHandle<Transform2D> Transform;
        [Property]
        public DoodadLink Viewport;

        public override void Initialize()
        {
            base.Initialize();

            ConnectTo<SpaceUpdateEvent>( Space, Mist.Space.Events.Update, OnSpaceUpdate );
        }

        private void OnSpaceUpdate( SpaceUpdateEvent e )
        {
            // Viewport must link to a doodad that holds both a CameraViewport and a
            // CameraOrthographic2D; both are fetched each frame rather than cached.
            CameraViewport viewport = Viewport.Doodad.Get<CameraViewport>();
            CameraOrthographic2D camera = Viewport.Doodad.Get<CameraOrthographic2D>();

            IntVec2 pix = viewport.PixelSize;

            GraphicsArea area = Area.Handle;
            area.Dimensions = MathEx.ToVector2( pix );
            camera.Size = area.Dimensions.Y;
        }

        /// <summary>
        /// Area is read through this handle each frame, so it must be re-bound whenever handles are
        /// refreshed.
        /// </summary>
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
        }
    }
}
