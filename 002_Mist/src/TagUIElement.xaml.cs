/*
 * Shows one keyword group of commands in the search window. Pressing Enter on a selected command
 * runs it by name through the manager, closes the owning search window and marks the key handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mist
{
  public partial class TagUIElement : UserControl
  {
    CommandManager Manager;
    CommandSearch Search;

    public TagUIElement(CommandManager manager, CommandSearch search)
    {
      InitializeComponent();

      Manager = manager;
      Search = search;
    }


    private void Commands_KeyDown(object sender, KeyEventArgs e)
    {
      if(e.Key != Key.Return)
        return;

      var selectedCommand = (CommandUIElement)Commands.SelectedItem;
      if(selectedCommand == null)
        return;

      Manager.ExecuteCommand(selectedCommand.Source.Name);
      Search.Close();
      e.Handled = true;
    }
  }
}
