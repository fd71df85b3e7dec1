using System.Windows.Controls;

namespace Mist
{
  public partial class MiniMapForm : UserControl
  {
    public MiniMapForm()
    {
      InitializeComponent();
    }
  }
}
