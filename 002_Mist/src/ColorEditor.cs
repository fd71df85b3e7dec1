/*
 * Edits XNA Color properties with a toolkit ColorPicker and converts between the XNA color and the
 * WPF media color in each direction. A change in the picker raises OnPropertyEdited with a new XNA
 * Color. While SetValue is writing, IgnoreValueChanges suppresses that report.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;
using Xceed.Wpf.Toolkit;
using Microsoft.Xna.Framework;

namespace Mist
{
    [DefaultEditorForType(Type = typeof(Color))]
    public class ColorEditor : ITypeEditor
    {
        private ColorPicker Picker = new ColorPicker();
        private bool IgnoreValueChanges = false;

        public ColorEditor(Type forType)
        {
            Picker.DisplayColorAndName = true;
            Picker.SelectedColorChanged += OnValueChanged;
        }

        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            if (!IgnoreValueChanges && OnPropertyEdited != null)
            {
                // The two color types order their channels differently: the XNA constructor takes
                // (r, g, b, a), while FromArgb below takes (a, r, g, b).
                Color result = new Color(e.NewValue.R, e.NewValue.G, e.NewValue.B, e.NewValue.A);
                OnPropertyEdited(result);
            }
        }
        public void SetValue(object value)
        {
            IgnoreValueChanges = true;

            if (value != null)
            {
                Color col = (Color)value;
                System.Windows.Media.Color mediaColor = System.Windows.Media.Color.FromArgb(col.A, col.R, col.G, col.B);
 
                Picker.SelectedColor = mediaColor;
            }
            else
            { 
                // A null value shows as white in the picker.
                Picker.SelectedColor = System.Windows.Media.Colors.White;
            }

            IgnoreValueChanges = false;
        }
        public bool IsEditing
        {
            get
            {
                // The editor counts as being in use while the drop-down is open or while the
                // picker has focus.
                return Picker.IsOpen || Picker.IsFocused;
            }
        }

        public event PropertyEditedFn OnPropertyEdited;
        public FrameworkElement Content
        {
            get
            {
                return Picker;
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
