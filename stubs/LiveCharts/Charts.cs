// Stand-in for the LiveCharts and LiveCharts.Wpf packages (not served): the series and values 008 fills, and two
// chart controls that show each series as a line of text (title, values; a pie slice's label and share) instead
// of drawing it.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace LiveCharts
{
    /// <summary>一个序列的值</summary>
    public interface IChartValues : IList, INotifyCollectionChanged
    {
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
    }

    /// <summary>一个序列：标题与值</summary>
    public interface ISeriesView
    {
        string Title { get; }

        IChartValues Values { get; }
    }

    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
    }

    /// <summary>序列中的一点：所属序列、值、在全部序列之和中的占比</summary>
    public class ChartPoint
    {
        public ISeriesView SeriesView { get; set; }

        public double Y { get; set; }

        public double Participation { get; set; }
    }
}

namespace LiveCharts.Wpf
{
    public abstract class Series : ISeriesView
    {
        public string Title { get; set; }

        public IChartValues Values { get; set; }

        public bool DataLabels { get; set; }

        public Func<ChartPoint, string> LabelPoint { get; set; }
    }

    public class ColumnSeries : Series
    {
    }

    public class PieSeries : Series
    {
    }

    /// <summary>图表：把 Series 写成文字（饼图每块一行：LabelPoint 或 标题 值 占比；柱状图每序列一行，按 Labels 标注）</summary>
    public abstract class Chart : ContentControl
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(Chart), new PropertyMetadata(null, OnChanged));
        public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register(nameof(Labels), typeof(string[]), typeof(Chart), new PropertyMetadata(null, OnChanged));

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public string[] Labels
        {
            get { return (string[])GetValue(LabelsProperty); }
            set { SetValue(LabelsProperty, value); }
        }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (Chart)d;
            if (e.OldValue is INotifyCollectionChanged old) old.CollectionChanged -= chart.Refresh;
            if (e.NewValue is INotifyCollectionChanged now) now.CollectionChanged += chart.Refresh;
            chart.Refresh(null, null);
        }

        private void Refresh(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Series != null)
                foreach (var s in Series.Where(s => s.Values != null))
                {
                    s.Values.CollectionChanged -= Refresh;
                    s.Values.CollectionChanged += Refresh;
                }
            Content = new TextBlock { Text = Series == null ? "" : Describe() };
        }

        protected abstract string Describe();

        protected static double Sum(IChartValues values)
        {
            return values == null ? 0 : values.Cast<object>().Sum(v => Convert.ToDouble(v));
        }
    }

    public class PieChart : Chart
    {
        protected override string Describe()
        {
            double total = Series.Sum(s => Sum(s.Values));
            var text = new StringBuilder();
            foreach (ISeriesView s in Series)
            {
                var point = new ChartPoint { SeriesView = s, Y = Sum(s.Values) };
                point.Participation = total == 0 ? 0 : point.Y / total;
                // DataLabels is never read here, so a LabelPoint on a PieSeries sets the slice's
                // text whether or not DataLabels is on, unlike LiveCharts, which shows point
                // labels only when DataLabels is true.
                var label = (s as Series)?.LabelPoint;
                text.AppendLine(label != null ? label(point) : string.Format("{0} {1} ({2:P})", s.Title, point.Y, point.Participation));
            }
            return text.ToString();
        }
    }

    public class CartesianChart : Chart
    {
        protected override string Describe()
        {
            var text = new StringBuilder();
            foreach (ISeriesView s in Series)
            {
                var values = s.Values?.Cast<object>().Select((v, i) => (Labels != null && i < Labels.Length ? Labels[i] + ": " : "") + v) ?? Enumerable.Empty<string>();
                text.AppendLine(s.Title + "  " + string.Join("  ", values));
            }
            return text.ToString();
        }
    }
}

namespace LiveCharts.Defaults
{
    /// <summary>带观察的数值点</summary>
    public class ObservableValue
    {
        /// <summary>
        /// Setting Value raises no change event in this stub, so a chart showing it is not
        /// refreshed, unlike LiveCharts, whose ObservableValue notifies its chart when the value
        /// changes.
        /// </summary>
        public double Value { get; set; }
    }
}
