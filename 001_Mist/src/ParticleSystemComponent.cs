/*
 * Base for components that work on a sibling ParticleSystem. It caches handles to the sibling
 * particle system, graphics area and 2D transform, all refreshed together in RefreshHandles.
 */
namespace Mist {
    [ComponentDetails(Category = "Graphics")]
    [Dependency(typeof(ParticleSystem))]
    public abstract class ParticleSystemComponent : DoodadComponent {

        protected ComponentHandle<ParticleSystem> System;
        protected ComponentHandle<GraphicsArea> Area;
        protected ComponentHandle<Transform2D> Transform;

        public override void RefreshHandles(RefreshInfo info) {
            base.RefreshHandles(info);

            System.RefreshSibling(info);
            Area.RefreshSibling(info);
            Transform.RefreshSibling(info);
        }
    }
}
