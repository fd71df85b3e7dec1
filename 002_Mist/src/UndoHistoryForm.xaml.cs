using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Mist
{
  /// <summary>
  /// Interaction logic for UndoHistoryForm.xaml
  /// </summary>
  public partial class UndoHistoryForm : UserControl
  {
    /// <summary>
    /// Builds the list control declared in the XAML.
    /// </summary>
    public UndoHistoryForm()
    {
      InitializeComponent();
    }
  }

}
