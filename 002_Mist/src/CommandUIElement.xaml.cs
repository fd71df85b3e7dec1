/*
 * Shows one command in the search window's lists. Expanding its expander collapses the other
 * entries of the main command list and opens a popup with the command's description, and
 * collapsing it closes the popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mist
{
  public partial class CommandUIElement : UserControl
  {
    internal Command Source;
    internal CommandSearch Searcher;

    public CommandUIElement(Command source, CommandSearch searcher)
    {
      InitializeComponent();

      Source = source;
      Searcher = searcher;
    }

    private void Expander_Expanded(object sender, RoutedEventArgs e)
    {
      // Only the main list is walked, so entries inside keyword groups stay as they are.
      foreach(CommandUIElement ele in Searcher.Commands.Items)
      {
        if(ele != this)
          ele.ExpandTooltip.IsExpanded = false;
      }

      DescriptionPopup.IsOpen = true;

      if(Source.Description == string.Empty)
        Description.Text = "(No Description)";
      else
        Description.Text = Source.Description;
    }

    private void ExpandTooltip_Collapsed(Object sender, RoutedEventArgs e)
    {
      DescriptionPopup.IsOpen = false;
    }

  }
}
