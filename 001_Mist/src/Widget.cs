/*
 * Arranges widgets into a draw tree. Each widget owns one list node that sits either in its parent
 * widget's ChildWidgets or, with no parent, in the GraphicsContainer's Widgets list. The found and
 * lost callbacks move it between those lists. Draw lays out children, draws this widget's
 * graphics, then recurses into child widgets under an optional scissor clip.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Windows.Forms;
using System.Drawing;

namespace Mist
{
  //***************************************************************************
  [Dependency(typeof(GraphicsArea))]
  public class Widget : DoodadComponent
  {
    public Widget()
    {
      // A LinkedListNode can be in only one list at a time, which is why the found and lost
      // handlers unlink it before re-adding.
      Link = new LinkedListNode<Widget>(this);
    }

    /// <summary>Allows placing margins around the children.</summary>
    [Property]
    public Margin ChildMargins;
    /// <summary>Allows placing padding between sibling children.</summary>
    [Property]
    public Margin ChildPadding;
    /// <summary>Clip children widget and graphics outside this widget.</summary>
    [Property]
    public bool ClipChildren;

    LinkedListNode<Widget> Link;
    // Object the widget is contained within.
    internal ParentHandle<Widget> ParentWidget;
    internal ComponentHandle<GraphicsContainer> Container;
    internal ComponentHandle<GraphicsArea> Area;
    // List of widgets that belong to this widget
    // This is required because the Widget isn't attached to the nodes that it contains
    internal LinkedList<IDrawn> SiblingGraphics = new LinkedList<IDrawn>();
    internal LinkedList<Widget> ChildWidgets = new LinkedList<Widget>();

    public override void Initialize()
    {
      base.Initialize();

      // Setup events
      Space.OnRefreshHandles += RefreshHandles;
      Container.OnFound += OnGraphicsFound;
      Container.OnLost += OnGraphicsLost;
      ParentWidget.OnFound += OnWidgetFound;
      ParentWidget.OnLost += OnWidgetLost;
    }

    public override void Destroy()
    {
      base.Destroy();
      Space.OnRefreshHandles -= RefreshHandles;
      Container.Destroy();
      ParentWidget.Destroy();
    }

    public override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);
      Container.RefreshRemote(info, Space);
      ParentWidget.RefreshParent(info, Doodad);
      Area.RefreshSibling(info);
    }

    public void Draw(DrawInfo info)
    {
      // Layout runs before any drawing so children are drawn at their updated areas.
      var layout = Doodad.Get<Layout>();
      var area = Area.Handle;

      if(layout != null)
        layout.ApplyToChildren(this, area);

      // Saved so the scissor rectangle can be put back after the children are drawn.
      var currentRenderArea = info.RenderArea;
      // Draw graphics
      foreach(var graphic in SiblingGraphics)
      {
        graphic.Draw(ref info);
      }

      // Clipping is done after drawing this widget's graphics
      if(ClipChildren)
      {
        info.RenderArea = Graphics.GenerateGraphicRectangle(area, ChildMargins, info);
        // Set clipping rectangle
        info.Graphics.Device.ScissorRectangle = info.RenderArea;
      }

      // Draw widgets
      foreach(var childWidget in ChildWidgets)
      {
        childWidget.Draw(info);
      }

      // Restore clipping rectangle
      if(ClipChildren)
      {
        info.Graphics.Device.ScissorRectangle = currentRenderArea;
      }
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);
      serializer.Member("ChildMargins", ref ChildMargins, Margin.Zero);
      serializer.Member("ChildPadding", ref ChildPadding, Margin.Zero);
      // ClipChildren defaults to true when absent from the stream.
      serializer.Member("ClipChildren", ref ClipChildren, true);
    }

    void OnGraphicsFound(GraphicsContainer container)
    {
      // AddIfUnlinked leaves the node alone when a parent widget already holds it, so a parented
      // widget is never listed at the container's top level.
      container.Widgets.AddIfUnlinked(Link);
    }

    void OnGraphicsLost(GraphicsContainer container)
    {
      container.Widgets.RemoveIfLinked(Link);
    }

    void OnWidgetFound(Widget component)
    {
      // Unlinking first moves the node out of the container list or an old parent before it joins
      // the new parent.
      Link.SafeUnlink();
      component.ChildWidgets.AddLast(Link);
    }

    void OnWidgetLost(Widget component)
    {
      Link.SafeUnlink();
      // Falls back to the container's top-level list when a container is still known; otherwise
      // the node stays in no list.
      if(Container.Handle != null)
        Container.Handle.Widgets.AddIfUnlinked(Link);
    }
  }
}
