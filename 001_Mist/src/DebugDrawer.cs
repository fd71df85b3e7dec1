/*
 * Queues colored 3D line segments, each with a lifetime, and renders them in one line-list draw
 * call. DrawLineSegment and DrawBox only append to the list. DrawAll copies entries, up to the
 * vertex limit, into a reused array, uploads it to a dynamic vertex buffer and draws with the
 * first pass of the DebugDraw effect. UpdateAll ages the entries and removes expired ones, so a
 * zero-duration line is drawn only if DrawAll runs before the next UpdateAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
  public class DebugDrawer
  {
    private struct DebugVertex
    {
      public Vector3 Position;
      public Color Color;
    }

    private class DebugLine
    {
      public Vector3 P1;
      public Vector3 P2;
      public Color Color;
      public float Duration;
    }

    private List<DebugDrawer.DebugLine> DebugLines = new List<DebugDrawer.DebugLine>();

    private const int MaxVertexCount = 65536;

    private DynamicVertexBuffer DebugVertexBuffer;
    private Effect DebugDrawEffect;
    private EffectParameter TransformParameter;
    private GraphicsDevice Device;
    private VertexDeclaration VertexDeclaration;
    /// <summary>
    /// Allocated once and overwritten on each DrawAll, so drawing allocates no array per frame.
    /// </summary>
    DebugDrawer.DebugVertex[] Vertices = new DebugDrawer.DebugVertex[MaxVertexCount];
    public DebugDrawer(GraphicsDevice device, Assets assets)
    {
      Device = device;
      // The layout mirrors DebugVertex: a 12-byte Vector3 position at offset 0, followed by a
      // packed Color at offset 12.
      VertexDeclaration = new VertexDeclaration(new[]{
      new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
      new VertexElement(12, VertexElementFormat.Color, VertexElementUsage.Color, 0)
    });
      DebugVertexBuffer = new DynamicVertexBuffer(device, VertexDeclaration, MaxVertexCount, BufferUsage.WriteOnly);
      DebugDrawEffect = assets.Content.Load<Effect>("DebugDraw");
      TransformParameter = DebugDrawEffect.Parameters["Transform"];
    }

    public void DrawLineSegment(Vector3 p1, Vector3 p2, Color color, float duration = 0)
    {
      var newLine = new DebugLine();
      newLine.P1 = p1;
      newLine.P2 = p2;
      newLine.Color = color;
      newLine.Duration = duration;
      DebugLines.Add(newLine);
    }

    public void DrawBox(Vector2 min, Vector2 max, float zValue, bool justCorners, Color color, float duration)
    {
      // The box lies in the plane z = zValue, with min and max giving its X and Y extents.
      Vector3 left_top = new Vector3(min.X, max.Y, zValue);
      Vector3 right_top = new Vector3(max.X, max.Y, zValue);
      Vector3 right_bottom = new Vector3(max.X, min.Y, zValue);
      Vector3 left_bottom = new Vector3(min.X, min.Y, zValue);

      // Corner mode draws two ticks per corner, each a quarter of the adjoining edge, for eight
      // segments; otherwise it draws the four full edges.
      if (justCorners)
      {
        DrawLineSegment(left_top, Vector3.Lerp(left_top, right_top, .25f), color, duration);
        DrawLineSegment(right_top, Vector3.Lerp(right_top, left_top, .25f), color, duration);

        DrawLineSegment(right_top, Vector3.Lerp(right_top, right_bottom, .25f), color, duration);
        DrawLineSegment(right_bottom, Vector3.Lerp(right_bottom, right_top, .25f), color, duration);

        DrawLineSegment(right_bottom, Vector3.Lerp(right_bottom, left_bottom, .25f), color, duration);
        DrawLineSegment(left_bottom, Vector3.Lerp(left_bottom, right_bottom, .25f), color, duration);

        DrawLineSegment(left_bottom, Vector3.Lerp(left_bottom, left_top, .25f), color, duration);
        DrawLineSegment(left_top, Vector3.Lerp(left_top, left_bottom, .25f), color, duration);
      }
      else
      {

        DrawLineSegment(left_top, right_top, color, duration);
        DrawLineSegment(right_top, right_bottom, color, duration);
        DrawLineSegment(right_bottom, left_bottom, color, duration);
        DrawLineSegment(left_bottom, left_top, color, duration);
      }
    }



    public void UpdateAll(float frameTime)
    {
      int i = 0;
      while (i < DebugLines.Count)
      {
        DebugLine current = DebugLines[i];
        // Duration counts down in the same units as frameTime, and an entry is removed once it
        // reaches zero or below.
        current.Duration -= frameTime;

        // remove old debug entries
        if (current.Duration <= 0)
        {
          // i is not advanced after a removal, so the entry now at index i is checked too.
          DebugLines.SwapErase(i);
          continue;
        }
        ++i;
      }
    }

    public void DrawAll(Matrix worldToProjectionTransform)
    {
      int num = 0;
      for (int i = 0; i < DebugLines.Count; ++i)
      {
        var line = DebugLines[i];

        // Copying stops when two more vertices would reach the limit, so at most 65534 vertices
        // (32767 lines) are drawn per call; later lines stay in the list.
        if (num + 2 >= MaxVertexCount)
          break;

        Vertices[num].Position = line.P1;
        Vertices[num].Color = line.Color;
        Vertices[num + 1].Position = line.P2;
        Vertices[num + 1].Color = line.Color;
        num += 2;
      }

      if (num > 0)
      {
        // The transform is set before the pass is applied, so the applied pass uses it.
        TransformParameter.SetValue(worldToProjectionTransform);

        DebugDrawEffect.CurrentTechnique.Passes[0].Apply();

        DebugVertexBuffer.SetData<DebugDrawer.DebugVertex>(Vertices, 0, num);
        Device.SetVertexBuffer(DebugVertexBuffer);
        // Each line contributes two vertices, so num / 2 is the primitive count.
        Device.DrawPrimitives(PrimitiveType.LineList, 0, num / 2);
      }
    }
  }
}
