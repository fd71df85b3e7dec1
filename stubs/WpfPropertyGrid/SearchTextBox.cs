// Stand-in for WpfPropertyGrid's SearchTextBox (used from XAML only).
namespace System.Windows.Controls.WpfPropertyGrid.Controls
{
  public class SearchTextBox : TextBox { }
}
