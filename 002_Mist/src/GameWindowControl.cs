/*
 * Shows or hides the game's own window to follow the Visible flag, checked on each engine update.
 * Hiding saves the current back buffer size, sets the preferred back buffer to 4096 by 4096, and
 * shrinks and hides the form. Showing restores the saved size, centres the form and applies the
 * size to the device. A close request while the game is not exiting is cancelled and passed to the
 * editor as a stop.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Mist
{
  public class GameWindowControl : EngineComponent
  {
    public bool Visible;

    int OriginalWidth = 1600;
    int OriginalHeight = 1200;

    Form GameForm;

    public override void Initialize()
    {
      base.Initialize();

      var game = Engine.Owner;

      ConnectTo<EngineUpdateEvent>(Engine, Engine.Events.Update, OnEngineUpdate);

      var window = WindowHelper.GetCrossPlatformWindowHandle(game.Window);
      GameForm = Control.FromHandle(window) as Form;
      // If the window handle does not belong to a WinForms Form, setup stops here and
      // OnEngineUpdate falls back to calling ShowWindow.
      if(GameForm == null)
        return;
      GameForm.FormClosing += OnGameFormClosing;
    
      if(!Visible)
        ForceHide();
    }

    void OnGameFormClosing(object sender, FormClosingEventArgs e)
    {
      if(!Engine.Owner.IsExiting)
      {
        e.Cancel = true;
        var editor = Get<Editor>();

        editor.OnStopGame();
      }
    }

    void ForceHide()
    {
      var form = GameForm;
      //Widging hacks
      form.Width = 1;
      form.Height = 1;
      form.FormBorderStyle = FormBorderStyle.None;

      //Actual hiding (with xna side affects, sizeable?)
      form.Visible = false;
      form.Hide();
    }

    void CenterToScreen()
    {
      var form = GameForm;
      var area = Screen.FromControl(form).WorkingArea;
      // Centres the form within the working area but never left of or above it: for a 1920-wide
      // area at X 0 and a 1600-wide form, X is 160, and a form wider than the area is pinned to
      // its left edge.
      form.Location = new System.Drawing.Point()
      {
        X = Math.Max(area.X, area.X + (area.Width - form.Width) / 2),
        Y = Math.Max(area.Y, area.Y + (area.Height - form.Height) / 2),
      };
    }

    void OnEngineUpdate(EngineUpdateEvent e)
    {
      var game = Engine.Owner;
      var form = GameForm;

      var presentParam = game.GraphicsDevice.PresentationParameters;

      if(form == null)
      {
        var window = WindowHelper.GetCrossPlatformWindowHandle(Engine.Owner.Window);
        if(Visible)
          Windows.ShowWindow(window, WindowShowStyle.Show);
        else
          Windows.ShowWindow(window, WindowShowStyle.Hide);
        return;
      }

      if(Visible)
      {
        // Resizing happens only on the hidden-to-shown transition, not on every update.
        if(!form.Visible)
        {
          form.ClientSize = new Size(OriginalWidth, OriginalHeight);
          form.FormBorderStyle = FormBorderStyle.Sizable;
          form.Visible = true;
          form.WindowState = FormWindowState.Normal;
          form.Show();

          CenterToScreen();

          game.DeviceManager.PreferredBackBufferWidth = OriginalWidth;
          game.DeviceManager.PreferredBackBufferHeight = OriginalHeight;
          game.DeviceManager.ApplyChanges();
        }
      }
      else
      {
        if(form.Visible)
        {
          // Remembers the live back buffer size so that the next show restores it.
          OriginalWidth = presentParam.BackBufferWidth;
          OriginalHeight = presentParam.BackBufferHeight;
          game.DeviceManager.PreferredBackBufferWidth = 4096;
          game.DeviceManager.PreferredBackBufferHeight = 4096;
          game.DeviceManager.ApplyChanges();

          ForceHide();
        }
      }

    }

  }
}
