// Stand-in for the WPF Toolkit chart (System.Windows.Controls.DataVisualization.Charting): the members the editor calls, compile-only.
using System.Collections;
using System.Collections.ObjectModel;

namespace System.Windows.Controls.DataVisualization.Charting
{
  public class Chart : Control { public Collection<DataPointSeries> Series = new Collection<DataPointSeries>(); }

  public abstract class DataPointSeries : FrameworkElement
  {
    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DataPointSeries));
    public string DependentValuePath, IndependentValuePath;
    public bool IsSelectionEnabled;
  }

  public class ColumnSeries : DataPointSeries { }
  public class BarSeries : DataPointSeries { }
  public class PieSeries : DataPointSeries { }
  public class LineSeries : DataPointSeries { }
  public class AreaSeries : DataPointSeries { }
}
