using System.Windows.Controls;

namespace Mist
{
  public partial class TerminalForm : UserControl
  {
    public TerminalForm()
    {
      InitializeComponent();
    }
  }
}
