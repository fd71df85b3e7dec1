/*
 * Drives the owning doodad's CharacterMovement rightward by setting InputMovement to (1, 0) on
 * every space update.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    public class IntroPlayer : DoodadComponent
    {
        public override void Initialize()
        {
            base.Initialize();
            ConnectTo(Space, Space.Events.Update, OnUpdate, null);
        }

        private void OnUpdate(SpaceUpdateEvent e)
        {
            Owner.Get<CharacterMovement>().InputMovement = new Vector2(1,0);
        }
    }
}
