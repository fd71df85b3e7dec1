/*
 * Provides two numeric editors built on Xceed up-down boxes: IntegerEditor for the integer types
 * from byte to ulong, and FloatEditor for float and double. Each keeps the property's declared
 * type and converts the box's value back to that type with Convert.ChangeType before raising
 * OnPropertyEdited. SetValue writes under the IgnoreValueChanges guard. Focus events keep
 * IsEditing up to date, and losing focus sends the current value again.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;
using Xceed.Wpf.Toolkit;

namespace Mist
{
    [DefaultEditorForType(Type = typeof(byte))]
    [DefaultEditorForType(Type = typeof(ushort))]
    [DefaultEditorForType(Type = typeof(uint))]
    [DefaultEditorForType(Type = typeof(ulong))]
    [DefaultEditorForType(Type = typeof(sbyte))]
    [DefaultEditorForType(Type = typeof(short))]
    [DefaultEditorForType(Type = typeof(int))]
    [DefaultEditorForType(Type = typeof(long))]
    public class IntegerEditor : ITypeEditor
    {
        private IntegerUpDown Box = new IntegerUpDown();

        private bool IgnoreValueChanges = false;
        private Type ForType;

        public IntegerEditor(Type forType)
        {
            ForType = forType;

            // MaxValue and MinValue are read by reflection from the static fields that each
            // integer type has. Because the box holds an int, they are clamped to int's range. For
            // example, ulong's maximum of 18446744073709551615 becomes 2147483647, while byte
            // keeps 0 to 255.
            ulong max = Convert.ToUInt64(forType.GetField("MaxValue").GetValue(null));
            if (max > int.MaxValue)
                max = int.MaxValue;

            long min = Convert.ToInt64(forType.GetField("MinValue").GetValue(null));
            if (min < int.MinValue)
                min = int.MinValue;

            Box.Maximum = (int)max;
            Box.Minimum = (int)min;
            Box.SelectAllOnGotFocus = true;
            Box.TextAlignment = TextAlignment.Left;

            Box.GotFocus += OnGotFocus;
            Box.LostFocus += OnLostFocus;
            Box.ValueChanged += OnValueChanged;
        }

        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!IgnoreValueChanges && OnPropertyEdited != null && Box.Value != null)
            { 
                // Box.Value is an int, and ChangeType turns it back into the declared type, such
                // as byte or ulong, before it is reported.
                object castedVal = Convert.ChangeType(Box.Value, ForType);
                OnPropertyEdited(castedVal);
            }
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            IsEditing = true;
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            IsEditing = false;
            // Losing focus sends the current value again with a null sender and null args, which
            // the handler does not read. Nothing is sent if the box is empty.
            OnValueChanged(null, null);
        }

        public void SetValue(object value)
        {
            IgnoreValueChanges = true;

            if (value != null)
            {
                // The box holds an int, so a wider value is clamped to its range as the limits are.
                int val = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, Convert.ToDecimal(value)));
                // A box that already shows the value is left untouched.
                if (Box.Value != val)
                    Box.Value = val;
            }
            else
            {
                // Null empties the box, and an empty box never raises OnPropertyEdited.
                Box.Value = null;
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
    [DefaultEditorForType(Type = typeof(float))]
    [DefaultEditorForType(Type = typeof(double))]
    public class FloatEditor : ITypeEditor
    {
        private DoubleUpDown Box = new DoubleUpDown();

        private Type ForType;
        private bool IgnoreValueChanges = false;

        public FloatEditor(Type forType)
        {
            ForType = forType;

            // Float properties are limited to float's range; double properties use double's range.
            if (forType == typeof(float))
            {
                Box.Maximum = float.MaxValue;
                Box.Minimum = float.MinValue;
            }
            else
            {
                Box.Maximum = double.MaxValue;
                Box.Minimum = double.MinValue;
            }

            // "F" is fixed-point format with the culture's default number of decimals; for
            // example, 1.5 shows as 1.50 under a culture that uses two digits.
            Box.FormatString = "F";
            Box.SelectAllOnGotFocus = true;
            Box.TextAlignment = TextAlignment.Left;
            Box.GotFocus += OnGotFocus;
            Box.LostFocus += OnLostFocus;
            Box.ValueChanged += OnValueChanged;
        }

        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!IgnoreValueChanges && OnPropertyEdited != null && Box.Value != null)
            { 
                //Cast to a valid type
                object castedVal = Convert.ChangeType(Box.Value, ForType);
                OnPropertyEdited(castedVal);
            }
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            IsEditing = true;
        }
        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            IsEditing = false;
            // As in IntegerEditor, losing focus sends the current value again, and nothing is sent
            // while the box is empty.
            OnValueChanged(null, null);
        }

        public void SetValue(object value)
        {
            IgnoreValueChanges = true;

            if (value != null)
            {
                // Float values are widened to double for the box; for example, 0.1f arrives as
                // 0.100000001490116.
                double val = Convert.ToDouble(value);
                if (Box.Value != val)
                    Box.Value = val;
            }
            else
            {
                Box.Value = null;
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
