/*
 * Fades a sprite in while a linked browser doodad is loading and out otherwise, and keeps it near
 * the bottom-left corner of that doodad's graphics area. Each space update recomputes the target
 * alpha and the position; only the current alpha carries over between updates.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    [AutoSerialize]
    [Dependency(typeof(Transform2D))]
    [Dependency(typeof(Sprite))]
    public class BrowserLoadingSprite : DoodadComponent
    {
        [Property]
        [AutoSerialize]
        public DoodadLink BrowserLink;
        [Property]
        [AutoSerialize]
        public Vector2 Padding = new Vector2(20, 20);
        Transform2D Transform;
        Sprite Sprite;
        float Alpha = 0.0f;

        public override void Initialize()
        {
            base.Initialize();
            Transform = Get<Transform2D>();
            Sprite = Owner.Get<Sprite>();
            ConnectTo(Space, Mist.Space.Events.Update, OnSpaceUpdate);
        }

        private void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            float targetAlpha = 0.0f;
            Doodad doodad = BrowserLink.Doodad;
            if (doodad != null)
            {
                Browser browser = doodad.Get<Browser>();
                if (browser != null && browser.Chrome.IsLoading == true)
                {
                    targetAlpha = 1.0f;
                }
                
                GraphicsArea graphicsArea = doodad.Get<GraphicsArea>();
                if (graphicsArea != null)
                {
                    // Graphics area is centered around a center of its local transform
                    Transform.WorldPosition = graphicsArea.WorldLeftBottom + Sprite.Area.Handle.HalfDimensions + Padding;
                }
            }

            // Moves 20% of the remaining distance on each update. Starting at 0 with a target of
            // 1, alpha runs 0.2, 0.36, 0.488 and so on, so the fade speed depends on the update
            // rate.
            Alpha = MathHelper.Lerp(Alpha, targetAlpha, 0.2f);
            Sprite.PostColor = new Color(Color.White, Alpha);
        }
    }
}
