// Stand-in for Xceed.Wpf.Toolkit (Extended WPF Toolkit): the members the editor calls, compile-only.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
  public class NumericUpDown<T> : Control where T : struct
  {
    public T? Value, Maximum, Minimum;
    public string FormatString;
    public bool SelectAllOnGotFocus;
    public TextAlignment TextAlignment;
    public event RoutedPropertyChangedEventHandler<object> ValueChanged;
  }

  public class IntegerUpDown : NumericUpDown<int> { }
  public class DoubleUpDown : NumericUpDown<double> { }

  public class ColorPicker : Control
  {
    public bool DisplayColorAndName, IsOpen;
    public Color SelectedColor;
    public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged;
  }
}
