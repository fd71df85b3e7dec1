/*
 * Shows a rolling series of key/value points in a charting control hosted in a dock window. Values
 * is the chart's data context, and the single series made by SetChartType binds its items to it.
 * Add and ClearAllValues therefore update the chart directly, and the oldest points are dropped
 * once MaxValues is exceeded.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Data;
using System.Collections.Generic;

namespace Mist
{
  public class Chart : DockableWindow
  {
    System.Windows.Controls.DataVisualization.Charting.Chart Ui;

    public uint MaxValues
    {
      get
      {
        return MaxValuesInternal;
      }
      set
      {
        // Clamped to at least 1; lowering the limit drops the oldest points at once, e.g. 100
        // points with a new limit of 60 removes the first 40.
        if(value < 1)
          value = 1;
        while(Values.Count > value)
          Values.RemoveAt(0);
        
        MaxValuesInternal = value;
      }
    }

    uint MaxValuesInternal = 100;

    ObservableCollection<KeyValuePair<object, object>> Values = 
      new ObservableCollection<KeyValuePair<object, object>>();

    public Chart(EditorDockManager editorDock, string name) : base(editorDock, name)
    {
      Ui = new System.Windows.Controls.DataVisualization.Charting.Chart();

      Ui.Background = Brushes.White;
      Ui.Margin = new Thickness(0);
      Ui.Padding = new Thickness(10, 0, 0, 0);

      Ui.DataContext = Values;

      Content = Ui;

      SetChartType(ChartType.BarsVertical);
    }

    public void ClearAllValues()
    {
      Values.Clear();
    }

    public void Add(object key, object value)
    {
      Values.Add(new KeyValuePair<object, object>(key, value));

      // Keeps a first-in, first-out window: with the default limit of 100, the 101st point pushes
      // out the point at index 0.
      if(Values.Count > MaxValues)
        Values.RemoveAt(0);
    }

    static DataPointSeries CreateChart(ChartType type)
    {
      switch(type)
      {
        case ChartType.BarsVertical:
          return new ColumnSeries();
        case ChartType.BarsHorizontal:
          return new BarSeries();
        case ChartType.Pie:
          return new PieSeries();
        case ChartType.LineThin:
          return new LineSeries();
        case ChartType.LineArea:
          return new AreaSeries();
      }

      return null;
    }

    public void SetChartType(ChartType type)
    {
      DataPointSeries chart = CreateChart(type);

      // An empty Binding binds ItemsSource to the inherited DataContext, the Values collection;
      // Key and Value read each KeyValuePair.
      chart.DependentValuePath = "Value";
      chart.IndependentValuePath = "Key";

      chart.SetBinding(DataPointSeries.ItemsSourceProperty, new Binding());

      Ui.Series.Clear();
      Ui.Series.Add(chart);
      chart.IsSelectionEnabled = true;
    }
  }
}
