/*
 * Holds one space's drawables, widgets and lighting and god-ray settings. Graphics.RenderViewport
 * reads all of these each frame. It sorts a copy of Drawables by LayerDepth, then Priority, then
 * GeneratedPriority. It then draws Widgets in list order inside a scissored batch. The DebugDrawer
 * is created in Initialize, and RenderViewport calls its DrawAll without a null check, so
 * Initialize must run before rendering.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
  public class GraphicsContainer : SpaceComponent
  {
    internal LinkedList<IDrawn> Drawables = new LinkedList<IDrawn>();
    internal LinkedList<Widget> Widgets = new LinkedList<Widget>();
    public DebugDrawer DebugDrawer;

    [Property]
    public bool EnableLighting;

    [Property]
    public Color AmbientLight;

    [Property]
    public bool EnableGodRays;

    /// <summary>
    /// Only drawables whose LayerDepth lies strictly between GodRaysMinZ and GodRaysMaxZ are
    /// painted black into the god-ray mask.
    /// </summary>
    [Property]
    public float GodRaysMinZ;

    [Property]
    public float GodRaysMaxZ;

    [Property]
    public Color GodRaysTint;

    /// <summary>
    /// RenderViewport divides by this for both the brightness per pass and the scale step. With the
    /// defaults of 30 and 4, the scale grows by (4-1)/30 = 0.1 each pass, from 1 up to 3.9. The
    /// alpha falls along a half cosine from 1 toward 0.
    /// </summary>
    [Property]
    public int GodRaysIterations;

    [Property]
    public float GodRaysTargetScale;

    /// <summary>
    /// In normalized device coordinates (so ranges from -1 to 1), ala 
    /// (-1, -1) is the bottom left corner (+x goes right, +y goes up).
    /// </summary>
    [Property]
    public Vector2 GodRayLightNdcPosition;

    public void AddDrawnInterface(IDrawn drawn)
    {
      // Adds the link node that the drawn item carries itself, rather than a new node.
      Drawables.AddIfUnlinked(drawn.Link);
    }

    public void RemoveDrawnInterface(IDrawn drawn)
    {
      Drawables.RemoveIfLinked(drawn.Link);
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      serializer.Member("EnableLighting", ref EnableLighting, false);
      serializer.Member("AmbientLight", ref AmbientLight, Color.Gray);
      serializer.Member("EnableGodRays", ref EnableGodRays, false);
      serializer.Member("GodRaysMinZ", ref GodRaysMinZ, -300);
      serializer.Member("GodRaysMaxZ", ref GodRaysMaxZ, 300);
      serializer.Member("GodRaysTint", ref GodRaysTint, Color.White);
      serializer.Member("GodRaysIterations", ref GodRaysIterations, 30);
      serializer.Member("GodRaysTargetScale", ref GodRaysTargetScale, 4);
      serializer.Member("GodRayLightNdcPosition", ref GodRayLightNdcPosition, Vector2.Zero);
    }

    public override void Initialize()
    {
      base.Initialize();

      var g = Engine.Get<Graphics>();
      var assets = Engine.Get<Assets>();

      DebugDrawer = new DebugDrawer(g.Device, assets);
    }
  }

}
