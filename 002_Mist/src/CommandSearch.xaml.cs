/*
 * Runs the command search window. Every change to the search box rebuilds a ranked list of
 * matching commands and a list of matching keywords, each keyword grouping the commands that carry
 * it. Arrow keys move focus between the box and the list. Enter runs the selected command through
 * the manager and closes the window; Escape just closes it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mist
{
  public partial class CommandSearch : Window
  {
    CommandManager Manager;
    
    public CommandSearch(CommandManager manager)
    {
      InitializeComponent();

      Manager = manager;
      // An empty filter scores every command 1, so the window opens listing all commands.
      RebuildCommands(string.Empty);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      Search.Focus();
    }

    private void Commands_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Right expands the selected entry's description; any other key collapses it.
      var selectedCommand = (CommandUIElement)Commands.SelectedItem;
      if(selectedCommand != null)
        selectedCommand.ExpandTooltip.IsExpanded = e.Key == Key.Right;

      // Up from the first entry hands focus back to the search box.
      if(e.Key == Key.Up && Commands.SelectedIndex == 0)
        Search.Focus();
    }

    private void Search_TextChanged(object sender, TextChangedEventArgs e)
    {
      RebuildCommands(Search.Text);
    }

    /// <summary>
    /// Scores a name against the filter, ignoring case: 2 when the filter equals the name's capital
    /// letters, 1 when the name contains the filter, and 0 for no match. For NewProject, "np"
    /// scores 2, "proj" scores 1 and "xyz" scores 0; an empty filter always scores 1.
    /// </summary>
    static int GetFilterPriority(string filter, string name)
    {
      if(filter == string.Empty)
        return 1;

      var nameBuilder = new System.Text.StringBuilder();
      foreach(var ch in name)
      {
        if(char.IsUpper(ch))
          nameBuilder.Append(char.ToLower(ch));
      }
      var capitolName = nameBuilder.ToString();
      var cleanFilter = filter.ToLower();

      if(cleanFilter == capitolName)
        return 2;
      else if(name.ToLower().Contains(cleanFilter) == true)
        return 1;
      else
        return 0;
    }

    void RebuildCommands(string filter)
    {
      // Both lists are rebuilt from scratch on every change rather than filtered in place.
      Commands.Items.Clear();
      Tags.Items.Clear();

      var matchedCommands = new List<Tuple<int, Command>>();

      foreach(var command in Manager.Commands.Values)
      {
        var pri = GetFilterPriority(filter, command.Name);
        if(pri > 0)
        {
          var commandTuple = new Tuple<int, Command>(pri, command);
          matchedCommands.Add(commandTuple);
        }
      }

      // Descending sort by score, then ascending by name, so exact capital-letter matches (2)
      // come before substring matches (1).
      matchedCommands.Sort(delegate(Tuple<int, Command> a, Tuple<int, Command> b)
      {
        if(a.Item1 == b.Item1)
          return a.Item2.Name.CompareTo(b.Item2.Name);
        return b.Item1.CompareTo(a.Item1);
      });

      foreach(var commandTuple in matchedCommands)
      {
        var uiElem = new CommandUIElement(commandTuple.Item2, this);
        uiElem.CommandName.Text = commandTuple.Item2.Name;
        Commands.Items.Add(uiElem);
      }
      // Preselecting the top entry means the best match is already selected when focus moves into
      // the list.
      if(Commands.Items.Count > 0)
        Commands.SelectedIndex = 0;

      var matchedTags = new List<Tuple<int, string>>();

      {
        // Each keyword is scored once even when several commands share it, and it is marked as
        // seen whether or not it matched.
        var foundKeyword = new HashSet<string>();
        foreach(var command in Manager.Commands.Values)
        {
          foreach(var keyword in command.Keywords)
          {
            if(foundKeyword.Contains(keyword) == false)
            {
              var pri = GetFilterPriority(filter, keyword);
              if(pri > 0)
              {
                var matchTag = new Tuple<int, string>(pri, keyword);
                matchedTags.Add(matchTag);
              }

              foundKeyword.Add(keyword);
            }
          }
        }
      }

      matchedTags.Sort(delegate(Tuple<int, string> a, Tuple<int, string> b)
      {
        if(a.Item1 == b.Item1)
          return a.Item2.CompareTo(b.Item2);
        return b.Item1.CompareTo(a.Item1);
      });

      foreach(var foundTag in matchedTags)
      {
        var uiTagElem = new TagUIElement(Manager, this);
        uiTagElem.TagExpander.Header = foundTag.Item2;

        // Lists every command carrying this keyword; because Keywords is a set, a command appears
        // at most once per tag.
        foreach(var command in Manager.Commands.Values)
        {
          foreach(var keyword in command.Keywords)
          {
            if(keyword == foundTag.Item2)
            {
              var uiElem = new CommandUIElement(command, this);
              uiElem.CommandName.Text = command.Name;
              uiTagElem.Commands.Items.Add(uiElem);
            }
          }
        }

        Tags.Items.Add(uiTagElem);
      }

    }

    private void Commands_KeyDown(object sender, KeyEventArgs e)
    {
      if(e.Key == Key.Return)
      {
        var selectedCommand = (CommandUIElement)Commands.SelectedItem;
        if(selectedCommand != null)
        {
          Manager.ExecuteCommand(selectedCommand.Source.Name);
          Close();
          e.Handled = true;
        }
      }
      else if(e.Key == Key.Escape)
      {
        Close();
      }
    }


    private void Search_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Down, or Right with the caret at the end of the text, moves focus into the command list.
      if(e.Key == Key.Down || (e.Key == Key.Right && Search.SelectionStart == Search.Text.Length))
        Commands.Focus();
    }

  }
}
