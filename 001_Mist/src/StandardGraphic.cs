/*
 * Base for drawable components that need a Transform2D and a GraphicsArea on the same doodad, with
 * subclasses supplying only Draw. Initialize subscribes to the space's handle refresh and to found
 * and lost events on the container and widget handles; Destroy removes the refresh subscription
 * and destroys those two handles. When its container is found, the graphic adds itself to that
 * container's drawn list. When a Widget sibling is found, its single Link node moves into that
 * widget's SiblingGraphics list, and it returns to the container when the widget is lost.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Mist
{
    [Dependency(typeof(Transform2D))]
    [Dependency(typeof(GraphicsArea))]
    public abstract class StandardGraphic : DoodadComponent, IDrawn
    {
        [Property]
        public Color Color;

        protected ComponentHandle<GraphicsContainer> Container;
        public ComponentHandle<GraphicsArea> Area;
        internal ComponentHandle<Transform2D> Transform;
        internal ComponentHandle<Widget> Widget;

        public abstract void Draw(ref DrawInfo info);

        #region IDrawn interface

        /// <summary>
        /// One node per graphic, created in the constructor, so the graphic sits in at most one
        /// LinkedList at a time.
        /// </summary>
        public LinkedListNode<IDrawn> Link { get; private set; }

        [Property]
        public bool Visible { get; set; }

        [Property]
        public bool OnlyInEditor { get; set; }

        [Property]
        public int Priority { get; set; }

        public int GeneratedPriority { get; set; }

        public DrawMode Mode { get; set; }

        public float LayerDepth
        {
            // Sprite depth comes from the transform's Z value, so the Transform handle must be
            // resolved before this is read.
            get { return Transform.Handle.ZValue; }
        }

        public StandardGraphic()
        {
            Link = new LinkedListNode<IDrawn>(this);
        }

        public override void Initialize()
        {
            base.Initialize();

            // GeneratedPriority hashes the archetype's content name, or the doodad name when there
            // is no archetype, so doodads sharing an archetype get the same value.
            var resourceHandle = Doodad.Archetype;

            if (resourceHandle != null)
                GeneratedPriority = resourceHandle.Value.ContentName.GetHashCode();
            else
                GeneratedPriority = Doodad.Name.GetHashCode();

            Space.OnRefreshHandles += RefreshHandles;
            Container.OnFound += OnGraphicsFound;
            Container.OnLost += OnGraphicsLost;
            Widget.OnFound += OnWidgetFound;
            Widget.OnLost += OnWidgetLost;
        }

        public override void Destroy()
        {
            base.Destroy();
            Space.OnRefreshHandles -= RefreshHandles;
            Container.Destroy();
            Widget.Destroy();
        }

        public override void RefreshHandles(RefreshInfo info)
        {
            base.RefreshHandles(info);
            Container.RefreshRemote(info, Space);
            Transform.RefreshSibling(info);
            Area.RefreshSibling(info);
            Widget.RefreshSibling(info);
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            Visible = serializer.Property("Visible", Visible, true);
            OnlyInEditor = serializer.Property("OnlyInEditor", OnlyInEditor, false);
            Priority = serializer.Property("Priority", Priority, 0);
            Mode = serializer.Property("Mode", Mode, DrawMode.AlphaBlended);

            serializer.Member("Color", ref Color, Color.White);
        }

        private void OnGraphicsFound(GraphicsContainer container)
        {
            container.AddDrawnInterface(this);
        }

        private void OnGraphicsLost(GraphicsContainer container)
        {
            container.RemoveDrawnInterface(this);
        }

        bool IDrawn.Active
        {
            get { return Active; }
        }

        private void OnWidgetFound(Widget component)
        {
            // LinkedList.AddLast throws if the node still belongs to a list, so the node is
            // unlinked from its current list first.
            ContainerEx.SafeUnlink(Link);
            component.SiblingGraphics.AddLast(Link);
        }

        private void OnWidgetLost(Widget component)
        {
            ContainerEx.SafeUnlink(Link);

            // add back to our container
            if (Container.Handle != null)
                Container.Handle.AddDrawnInterface(this);
        }

        #endregion
    }
}
