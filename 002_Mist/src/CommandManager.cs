/*
 * Holds the editor's commands by name and builds their UI: a main menu docked at the top of the
 * editor panel, one submenu per category, shortcut bindings on the main window, and a Ctrl+E
 * binding that opens the command search window. CreateCommand validates a command and registers
 * it. Shortcuts, menu clicks and the search window all run commands through ExecuteCommand, which
 * looks them up by name. Dispose removes the menu and the bindings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mist
{
  public class CommandManager : IDisposable
  {
    internal Dictionary<string, Command> Commands = new Dictionary<string, Command>();
    internal Dictionary<string, MenuItem> Categories = new Dictionary<string, MenuItem>();

    Menu CommandMenu;

    internal EditorDockManager EditorDock;

    CommandBinding SearchBinding;

    public CommandManager(EditorDockManager editorDock)
    {
      EditorDock = editorDock;

      CommandMenu = new Menu();
      CommandMenu.IsMainMenu = true;
      DockPanel.SetDock(CommandMenu, Dock.Top);
      // Inserted as the panel's first child so that, docked to the top, it spans the full width
      // above the other docked content.
      editorDock.Panel.Children.Insert(0, CommandMenu);

      var ctrlECommand = new RoutedCommand();
      var gesture = new KeyGesture(Key.E, ModifierKeys.Control);
      ctrlECommand.InputGestures.Add(gesture);
      // Each Ctrl+E opens a new, non-modal search window owned by the main window.
      SearchBinding = new CommandBinding(ctrlECommand, 
        delegate(object sender, ExecutedRoutedEventArgs e) 
      {
        {
          var window = new CommandSearch(this);
          window.Owner = EditorDock.Main;
          window.Show();
        }
      });
      EditorDock.Main.CommandBindings.Add(SearchBinding);
    }

    public Command CreateCommand(Command command)
    {
      if(command.Manager != null)
        throw new Exception("You cannot register a command twice");

      var name = command.Name;

      // All checks, including the duplicate test, run before anything is stored, so a rejected
      // command leaves the manager unchanged.
      ValidateKeyword(name, "Name");
      if(command.Category != string.Empty)
        ValidateKeyword(command.Category, "Category");
      foreach(var keyword in command.Keywords)
        ValidateKeyword(keyword, "Keyword");

      if(Commands.ContainsKey(name))
        throw new Exception("Cannot have two commands by the same name '" + command.Name + "'");

      Commands.Add(name, command);

      var key = command.ShortcutKey;
      if(key != Key.None)
      {
        var shortcut = new RoutedCommand();
        var mods = command.ShortcutModifiers;
        // Translates the command's own modifier flags into WPF ModifierKeys, e.g. Control|Shift
        // with Key.S gives a Ctrl+Shift+S gesture.
        var gesture = new KeyGesture(key, (mods.HasFlag(KeyModifiers.Control) ? ModifierKeys.Control : 0) | (mods.HasFlag(KeyModifiers.Shift) ? ModifierKeys.Shift : 0) | (mods.HasFlag(KeyModifiers.Alt) ? ModifierKeys.Alt : 0));
        shortcut.InputGestures.Add(gesture);
        command.Binding = new CommandBinding(shortcut, 
          delegate(object sender, ExecutedRoutedEventArgs e)
        {
          ExecuteCommand(name);
        });

        // Gesture text for the current culture, reused below for the menu item and the tooltip; it
        // stays null when there is no shortcut.
        command.InputGestureText = gesture.GetDisplayStringForCulture(System.Globalization.CultureInfo.CurrentCulture);

        EditorDock.Main.CommandBindings.Add(command.Binding);
      }

      var category = command.Category;
      if(category != string.Empty)
      {
        MenuItem categoryItem;
        // Category submenus are created on first use and then reused; their Name is the validated
        // category text, so it holds only letters and digits and starts with a capital.
        if(!Categories.TryGetValue(category, out categoryItem))
        {
          categoryItem = new MenuItem();
          categoryItem.Header = category;
          categoryItem.Name = category;
          CommandMenu.Items.Add(categoryItem);
          Categories.Add(category, categoryItem);
        }

        var menuItem = new MenuItem();
        menuItem.Header = name;
        menuItem.Name = name;

        var description = command.Description;
        if(description != string.Empty)
        {
          // With a shortcut, the tooltip is the description followed by the gesture in brackets,
          // such as "Opens a level (Ctrl+O)".
          if(command.InputGestureText != null)
            menuItem.ToolTip = description + " (" + command.InputGestureText + ")";
          else
            menuItem.ToolTip = description;
        }

        menuItem.Click += delegate(Object sender, RoutedEventArgs e)
        {
          ExecuteCommand(name);
        };
        
        var icon = command.Icon;
        if(icon != Icon.None)
        {
          menuItem.Icon = new Image()
          {
            Source = IconLoader.Load(icon),
            Width = 16,
            Height = 16
          };
        }

        if(command.InputGestureText != null)
          menuItem.InputGestureText = command.InputGestureText;

        categoryItem.Items.Add(menuItem);
      }

      return command;
    }

    /// <summary>
    /// Enforces upper camel case: the text is non-empty, starts upper case, holds only letters and
    /// digits, and has no two upper-case letters in a row. A digit or lower-case letter resets the
    /// run, so NewProject and A1B pass, while AABB, newProject and "Open Level" throw.
    /// </summary>
    static void ValidateKeyword(string keyword, string type)
    {
      if(keyword == null || keyword.Length == 0)
        throw new Exception(type + " must contain text (cannot be null or empty)");

      if(char.IsUpper(keyword[0]) == false)
        throw new Exception(type + " must start with a capitol letter, in upper camel case form (NewProject, OpenLevel5, Aabb, Delete...)");

      var wasPrevCapitol = false;
      foreach(var ch in keyword)
      {
        if(char.IsLetterOrDigit(ch) == false)
          throw new Exception(type + " can only contain letters and numbers in upper camel case form (NewProject, OpenLevel5, Aabb, Delete...)");

        if(char.IsUpper(ch))
        {
          if(wasPrevCapitol)
            throw new Exception(type + " must not have two consecutive capitol letters in upper camel case form (NewProject, OpenLevel5, Aabb, Delete...)");
          
          wasPrevCapitol = true;
        }
        else
        {
          wasPrevCapitol = false;
        }
      }
    }

    public void ExecuteCommand(string name, object context = null)
    {
      // An unknown name makes the dictionary indexer throw KeyNotFoundException.
      var command = Commands[name];
      command.Invoke(context);
    }

    public void Dispose()
    {
      EditorDock.Panel.Children.Remove(CommandMenu);
      EditorDock.Main.CommandBindings.Remove(SearchBinding);
      foreach(var command in Commands.Values)
        EditorDock.Main.CommandBindings.Remove(command.Binding);
    }
  }
}
