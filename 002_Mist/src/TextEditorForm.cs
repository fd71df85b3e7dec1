using System.Windows;
using System.Windows.Controls;

namespace Mist
{
    /// <summary>
    /// Interaction logic for TextEditorForm.xaml
    /// </summary>
    public partial class TextEditorForm : UserControl
    {
        /// <summary>
        /// Hosts the editor control named Editor, which TextEditorWindow reaches directly.
        /// </summary>
        public TextEditorForm()
        {
            InitializeComponent();
        }
    }
}
