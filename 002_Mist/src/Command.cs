/*
 * Describes a named editor action with its icon, shortcut, menu category and search keywords, and
 * runs its subscribed handlers when invoked. Command<T> adds handlers that take the context object
 * as a typed argument.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Xna.Framework;
using System.Windows.Controls;
using System.Windows;

namespace Mist
{
  public delegate void CommandFn();
  public delegate void CommandArgumentFn<T>(T arg);

  public class Command : IDisposable
  {
    public string Name;

    public Icon Icon;
    public Key ShortcutKey;
    public KeyModifiers ShortcutModifiers;

    public string Description = string.Empty;
    public string Category = string.Empty;
    public readonly HashSet<string> Keywords = new HashSet<string>();

    public Command() { }
    public Command(string name) {   Name = name; }

    public event CommandFn Handlers;

    internal CommandManager Manager;
    internal CommandBinding Binding;
    internal string InputGestureText;
    internal MenuItem MenuItem;

    /// <summary>
    /// Clears the handlers and, when a manager is attached, removes the command's name, shortcut
    /// binding and menu item, and removes the category menu once its last item is gone; Manager is
    /// then nulled so a second call does nothing more.
    /// </summary>
    public virtual void Dispose()
    {
      Handlers = null;

      if(Manager != null)
      {
        Manager.Commands.Remove(Name);
        Manager.EditorDock.Main.CommandBindings.Remove(Binding);

        var itemsControl = (ItemsControl)MenuItem.Parent;

        itemsControl.Items.Remove(MenuItem);

        if(itemsControl.Items.Count == 0)
        {
          Manager.Categories.Remove(itemsControl.Name);
          ((ItemsControl)itemsControl.Parent).Items.Remove(itemsControl);
        }
        
        Manager = null;
      }
    }

    internal virtual void Invoke(object obj)
    {
      if(Handlers != null)
        Handlers();
    }
  }

  public class Command<T> : Command
  {
    public Command(string name) { Name = name; }

    public event CommandArgumentFn<T> HandlersWithArguments;

    public override void Dispose()
    {
      base.Dispose();
      HandlersWithArguments = null;
    }

    /// <summary>
    /// Parameterless handlers run first; the context is then cast to T, which throws if it is not a
    /// T, or if it is null when T is a value type.
    /// </summary>
    internal override void Invoke(object obj)
    {
      base.Invoke(obj);
      if(HandlersWithArguments != null)
        HandlersWithArguments((T)obj);
    }
  }
}
