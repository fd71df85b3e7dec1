/*
 * Draws an overview map of the editing space. Each editor update recomputes world bounds from
 * doodad positions. It then places the camera icon and a label for each titled note in proportion
 * to those bounds. Pressing or dragging with the left button moves the viewport camera to the
 * matching world point. Labels are pooled in Labels and reused across updates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xna.Framework;
using System.Windows.Media;

namespace Mist
{
  public class MiniMap : DockableWindow
  {
    MiniMapForm Form;
    public EditorViewport Viewport;

    public MiniMap(EditorDockManager editorDock, string name, EditorViewport viewport) : base(editorDock, name)
    {
      Viewport = viewport;
      Form = new MiniMapForm();
      Content = Form;

      // Both events share one handler, so a single click and a drag both move the camera.
      Form.MouseDown += OnMouseMove;
      Form.MouseMove += OnMouseMove;

      ConnectTo<EngineUpdateEvent>(editorDock.Engine.EventManager,
                                          Editor.Events.EditorUpdate,
                                          OnEditorUpdate);
    }

    void OnMouseMove(object sender, MouseEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        var pos = e.GetPosition(Form);
        var uvx = (float)(pos.X / Form.ActualWidth);
        var uvy = (float)(pos.Y / Form.ActualHeight);
        // Panel Y grows downward, so it is flipped to map the top of the panel to the bounds'
        // maximum Y.
        uvy = 1.0f - uvy;

        Aabb2D spaceBounds = GetSpaceAabb();
        Vector2 spaceDims = spaceBounds.Max - spaceBounds.Min;
        
        var camTransform = Viewport.CameraTransform;
        // With default bounds (-110,-110) to (110,110), a press at the panel's center (0.5, 0.5)
        // puts the camera at (0, 0).
        camTransform.WorldPosition = spaceBounds.Min + spaceDims * new Vector2(uvx, uvy);
        // Redraws at once instead of waiting for the next editor update.
        OnEditorUpdate(null);
      }
    }

    public const float ScreenBufferPercent = 0.05f;

    Aabb2D GetSpaceAabb()
    {
      var editor = EditorDock.Editor;
      // The bounds start as a 200-unit square and only grow, so the extent is never zero and the
      // divisions in ComputeMiniMapMarginPosition stay defined.
      var spaceMin = new Vector2(-100, -100);
      var spaceMax = new Vector2(100, 100);

      foreach (var doodad in editor.EditingSpace.Doodads)
      {
        // The camera is left out so moving it does not stretch the map.
        if (doodad == Viewport.CameraDoodad)
          continue;
        var transform = doodad.Get<Transform2D>();
        if(transform != null)
        {
          var pos = transform.WorldPosition;
          if (pos.X > spaceMax.X)
            spaceMax.X = pos.X;
          if (pos.Y > spaceMax.Y)
            spaceMax.Y = pos.Y;
          if (pos.X < spaceMin.X)
            spaceMin.X = pos.X;
          if (pos.Y < spaceMin.Y)
            spaceMin.Y = pos.Y;
        }
      }
      // Each side is padded by 5% of the extent. A doodad at x=300 gives a range of -100..300
      // (extent 400), padded to -120..320.
      var changeInAxis = (spaceMax - spaceMin) * ScreenBufferPercent;
      return new Aabb2D{ Min = spaceMin - changeInAxis, Max = spaceMax + changeInAxis };
    }

    Thickness ComputeMiniMapMarginPosition(Vector2 worldPosition, Aabb2D spaceAabb)
    {
      var uvx = (worldPosition.X - spaceAabb.Min.X) / (spaceAabb.Max.X - spaceAabb.Min.X);
      var uvy = (worldPosition.Y - spaceAabb.Min.Y) / (spaceAabb.Max.Y - spaceAabb.Min.Y);
      uvy = 1.0f - uvy;

      var miniMapForm = Form;

      // Subtracting half the camera icon size centers the icon on the point. Note labels use the
      // same offset.
      var marginX = uvx * miniMapForm.ActualWidth - miniMapForm.CameraIcon.Width / 2;
      var marginY = uvy * miniMapForm.ActualHeight - miniMapForm.CameraIcon.Height / 2;

      return new Thickness(marginX, marginY, 0, 0);
    }

    /// <summary>
    /// Labels are kept across updates. Extra labels are hidden rather than removed.
    /// </summary>
    List<Label> Labels = new List<Label>();

    void OnEditorUpdate(EngineUpdateEvent e)
    {
      var editor = EditorDock.Editor;

      var camPos = Viewport.CameraTransform.WorldPosition;
      var spaceBounds = GetSpaceAabb();
      Form.CameraIcon.Margin = ComputeMiniMapMarginPosition(camPos, spaceBounds);

      int labelCount = 0;
      foreach (var note in editor.EditingSpace.Doodads.GetComponents<Note>())
      {
        if(!string.IsNullOrEmpty(note.Title))
        {
          Label labelObj = null;
          // Reuses a pooled label if one is free; otherwise it creates one and adds it to the
          // grid.
          if (labelCount < Labels.Count)
          {
            labelObj = Labels[labelCount];
            labelObj.Visibility = Visibility.Visible;
          }
          else
          {
            labelObj = new Label();
            Form.Grid.Children.Add(labelObj);

            Labels.Add(labelObj);
          }

          var noteWorldPos = note.Get<Transform2D>().WorldPosition;
          labelObj.Content = note.Title;
          labelObj.FontSize = 8;
          labelObj.Foreground = Brushes.White;

          var margin = ComputeMiniMapMarginPosition(noteWorldPos, spaceBounds);
          labelObj.Margin = margin;
          ++labelCount;
        }
      }

      // Pooled labels not used in this pass are hidden.
      for(int i = labelCount; i < Labels.Count; ++i)
        Labels[i].Visibility = Visibility.Hidden;
    }
  }
}
