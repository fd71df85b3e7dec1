/*
 * Edits bool properties with a check box and is registered by attribute as the default editor for
 * bool. Checking or unchecking raises OnPropertyEdited with the box's state. While SetValue is
 * writing a value into the box, IgnoreValueChanges is set, so loading a value is not reported back
 * as an edit.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;
using Xceed.Wpf.Toolkit;

namespace Mist
{
    [DefaultEditorForType(Type = typeof(bool))]
    public class BoolEditor : ITypeEditor
    {
        private bool IgnoreValueChanges = false;
        private CheckBox Box = new CheckBox();

        public BoolEditor(Type forType)
        {
            Box.Checked += OnValueChanged;
            Box.Unchecked += OnValueChanged;
        }

        private void OnValueChanged(object sender, RoutedEventArgs e)
        {
            if (!IgnoreValueChanges && OnPropertyEdited != null)
            {
                // IsChecked is a nullable bool, so the edit is reported as a bool? and not as a
                // plain bool.
                bool? value = Box.IsChecked;
                OnPropertyEdited(value);
            }
        }

        public void SetValue(object value)
        {
            IgnoreValueChanges = true;

            if (value != null)
            {
                Box.IsChecked = (bool)value;
            }
            else
            { 
               // A null value shows as unchecked, the same as false.
               Box.IsChecked = false;
            }

            IgnoreValueChanges = false;
        }
        public bool IsEditing
        {
            get
            {
                return false;
            }
        }

        public event PropertyEditedFn OnPropertyEdited;
        public FrameworkElement Content
        {
            get
            {
                return Box;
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
