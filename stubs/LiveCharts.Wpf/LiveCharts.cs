// Stand-in for the LiveCharts.Wpf chart library, which NuGet does not serve here. A chart library
// is a renderer, so this is a plain stand-in: it holds only the types and members that Charts and
// SingleEmailPage use, and its charts keep the series and axes they are given and draw nothing.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts
{
    public enum LegendLocation
    {
        None,
        Top,
        Bottom,
        Left,
        Right
    }

    /// <summary>
    /// A plain list here, as is ChartValues below: items added after a chart takes it raise no
    /// change notice, whereas LiveCharts' SeriesCollection and ChartValues notify the chart so it
    /// redraws.
    /// </summary>
    public class SeriesCollection : List<LiveCharts.Wpf.Series>
    {
    }

    public class ChartValues<T> : List<T>
    {
        public ChartValues()
        {
        }

        public ChartValues(IEnumerable<T> values) : base(values)
        {
        }
    }

    public class ChartPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}

namespace LiveCharts.Defaults
{
    public class ObservablePoint
    {
        public ObservablePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }
}

namespace LiveCharts.Wpf
{
    public abstract class Chart : Control
    {
        public SeriesCollection Series { get; set; } = new SeriesCollection();
        public LegendLocation LegendLocation { get; set; }
    }

    public class PieChart : Chart
    {
    }

    public class CartesianChart : Chart
    {
        public List<Axis> AxisX { get; set; } = new List<Axis>();
        public List<Axis> AxisY { get; set; } = new List<Axis>();
    }

    public abstract class Series
    {
        public string Title { get; set; }
        public System.Collections.IEnumerable Values { get; set; }
        public Brush Fill { get; set; }
        public bool DataLabels { get; set; }
        public Func<ChartPoint, string> LabelPoint { get; set; }
    }

    public class PieSeries : Series
    {
    }

    public class ColumnSeries : Series
    {
    }

    public class LineSeries : Series
    {
        public Geometry PointGeometry { get; set; }
        public double PointGeometrySize { get; set; }
        public double StrokeThickness { get; set; }
        public double LineSmoothness { get; set; }
    }

    public class ScatterSeries : Series
    {
        public double MinPointShapeDiameter { get; set; }
        public double MaxPointShapeDiameter { get; set; }
    }

    public class Axis
    {
        public string Title { get; set; }
        public IList<string> Labels { get; set; }
        public Func<double, string> LabelFormatter { get; set; }
        public double LabelsRotation { get; set; }
        public double MinValue { get; set; } = double.NaN;
    }

    public static class DefaultGeometries
    {
        public static readonly Geometry Circle = new EllipseGeometry(new System.Windows.Point(0.5, 0.5), 0.5, 0.5);
        public static readonly Geometry Square = new RectangleGeometry(new System.Windows.Rect(0, 0, 1, 1));
    }
}
