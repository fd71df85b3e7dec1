/*
 * Edits an XNA Vector2 with two up-down boxes, for X and Y, placed side by side in a one-row,
 * two-column UniformGrid that serves as the editor's content. A change in either box raises
 * OnPropertyEdited with a vector built from both, but only when both hold a value. SetValue fills
 * the boxes under the IgnoreValueChanges guard, and IsLarge is true.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;
using Xceed.Wpf.Toolkit;
using Microsoft.Xna.Framework;

namespace Mist
{
    [DefaultEditorForType(Type = typeof(Vector2))]
    public class Vector2Editor : ITypeEditor
    {
        private bool IgnoreValueChanges = false;

        private DoubleUpDown X = new DoubleUpDown();
        private DoubleUpDown Y = new DoubleUpDown();
        private UniformGrid Horizontal = new UniformGrid();
        
        
        
        public Vector2Editor(Type forType)
        {
            X.FormatString = "F";
            X.SelectAllOnGotFocus = true;
            X.TextAlignment = TextAlignment.Left;
            X.GotFocus += OnGotFocus;
            X.LostFocus += OnLostFocus;
            X.ValueChanged += OnValueChanged;
            // The 2-unit margins on facing sides leave a 4-unit gap between the two boxes.
            X.Margin = new Thickness(0, 0, 2, 0);

            Y.FormatString = "F";
            Y.SelectAllOnGotFocus = true;
            Y.TextAlignment = TextAlignment.Left;
            Y.GotFocus += OnGotFocus;
            Y.LostFocus += OnLostFocus;
            Y.ValueChanged += OnValueChanged;          
            Y.Margin = new Thickness(2, 0, 0, 0);

            Horizontal.Rows = 1;
            Horizontal.Columns = 2;
            Horizontal.Children.Add(X);
            Horizontal.Children.Add(Y);
        }

        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!IgnoreValueChanges && OnPropertyEdited != null && X.Value.HasValue && Y.Value.HasValue)
            {
                // The box values are doubles and are narrowed to float; for example, 0.1 becomes
                // 0.1f.
                var value = new Microsoft.Xna.Framework.Vector2(
                        (float)X.Value.Value,
                        (float)Y.Value.Value);
                OnPropertyEdited(value);
            }   
        }
        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            IsEditing = true;
        }
        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            IsEditing = false;
            // Losing focus sends the vector again, as long as both boxes hold a value.
            OnValueChanged(null, null);

        }
        public void SetValue(object value)
        {
            IgnoreValueChanges = true;

            if (value != null)
            {
                Microsoft.Xna.Framework.Vector2 vec = (Microsoft.Xna.Framework.Vector2)value;
                // Each float is widened to compare with the box's double, and a box that already
                // shows its component is left as it is.
                if (X.Value != vec.X)
                    X.Value = vec.X;
                if (Y.Value != vec.Y)
                    Y.Value = vec.Y;
            }
            else
            {
                // Null clears both boxes, after which no edit is sent until both hold values
                // again.
                X.Value = null;
                Y.Value = null;
            }

            IgnoreValueChanges = false;
        }
        public bool IsEditing
        {
            get;
            set;
        }

        public event PropertyEditedFn OnPropertyEdited;
        public FrameworkElement Content
        {
            get
            {
                return Horizontal;
            }
        }
        public bool IsLarge
        {
            get
            {
                return true;
            }
        }
    }
}
