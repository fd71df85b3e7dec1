/*
 * Runs the game from inside WPF startup and, once Run returns, disposes it and shuts down. Each
 * game update pumps queued WPF dispatcher work so the editor windows stay responsive, or exits the
 * game when no application is left.
 */
using Mist;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Mist
{
  public partial class App : Application
  {
    MistGame Game;

    protected override void OnStartup(StartupEventArgs e)
    {
      base.OnStartup(e);

      using (var game = new MistGame(true))
      {
        Game = game;
        Game.OnUpdate += Game_OnUpdate;
        game.Run();
      }

      Shutdown();
    }

    static public void DoEvents()
    {
      if(Current != null)
        Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(delegate { }));
    }

    void Game_OnUpdate()
    {
      if(Current != null)
        DoEvents();
      else
        Game.Exit();
    }
  }
}
