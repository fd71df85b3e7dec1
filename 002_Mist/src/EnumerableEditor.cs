/*
 * Shows a fixed list of option strings in a combo box and reports edits as the selected index, not
 * the string. SetValue likewise takes an index. Unlike the other editors, it has no
 * DefaultEditorForType attribute and is built from its options.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;
using Xceed.Wpf.Toolkit;
using Microsoft.Xna.Framework;

namespace Mist
{
    public class EnumerableEditor : ITypeEditor
    {
        private bool IgnoreValueChanges = false;
        private ComboBox Combo = new ComboBox();

        public EnumerableEditor(string[] options)
        {
            Combo.ItemsSource = options;
            Combo.SelectionChanged += OnSelectionChanged;
        }
        
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IgnoreValueChanges && OnPropertyEdited != null)
            { 
                // If the selection is cleared, SelectedIndex is -1 and that value is reported.
                OnPropertyEdited(Combo.SelectedIndex);
            }
        }
        public void SetValue(object value)
        {
            IgnoreValueChanges = true;
            if (value != null)
            {
                // The value must be a boxed int. A null value leaves the current selection as it
                // is.
                Combo.SelectedIndex = (int)value;
            }
            IgnoreValueChanges = false;
        }
        public bool IsEditing
        {
            get
            {
                return Combo.IsFocused;
            }
        }

        public event PropertyEditedFn OnPropertyEdited;
        public FrameworkElement Content
        {
            get
            {
                return Combo;
            }
        }
        public bool IsLarge
        {
            get
            {
                return false;
            }
        }
    }
}
