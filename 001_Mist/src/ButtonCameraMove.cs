/*
 * When the mouse is triggered, points a linked camera's CameraController at another linked doodad
 * and plays a move sound. It listens to Clickable directly, so it acts whether or not the Button
 * is Enabled.
 */
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(Button))]
    public class ButtonCameraMove : DoodadComponent
    {
        [Property()]
        public DoodadLink Camera;

        [Property()]
        public DoodadLink Target;

        [Property]
        public IHandle<ISoundResource> MoveSound;

        public override void Initialize()
        {
            base.Initialize();
            ConnectToSelf(Clickable.Events.MouseTriggered, this.OnMouseTriggered);
        }

        private void OnMouseTriggered(ViewportMouseEvent e)
        {
            // Only the controller's target link is changed. The Camera link must resolve to a
            // doodad that carries a CameraController.
            Camera.Doodad.Get<CameraController>().Target.Doodad = Target.Doodad;

            Space.Get<SoundSpace>().PlayNon3D(MoveSound);

        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            // Both links default to DoodadLink.Empty, and MoveSound defaults to null.
            serializer.Member("Camera", ref Camera, DoodadLink.Empty);
            serializer.Member("Target", ref Target, DoodadLink.Empty);
            serializer.Member("MoveSound", ref MoveSound, null);
        }
    }

}
