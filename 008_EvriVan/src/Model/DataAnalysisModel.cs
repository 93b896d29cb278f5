/*
 * Holds chart data for an analysis view as bindable properties: a work order code, a pie series, a
 * bar series with its axis labels, and a second series with its own labels. Each setter stores the
 * value and raises PropertyChanged through MvvmLight's ObservableObject so WPF bindings refresh.
 * Setters raise the event even when the value is unchanged.
 */
using GalaSoft.MvvmLight;
using LiveCharts;
using LiveCharts.Defaults;
using EvriVan.Common;

namespace EvriVan.Model
{
    public class DataAnalysisModel : ObservableObject
    {

        #region Private Member

        private string workOrderCode;
        private SeriesCollection series;
        private SeriesCollection cartesianChartseries;
        private string[] cartesianChartLabals;
        private SeriesCollection errorTopSeries;
        private string[] errorTopChartLabals;

        #endregion

        #region Public Property
        /// <summary>
        /// 工单号
        /// </summary>
        public string WorkOrderCode
        {
            get { return workOrderCode; }
            set
            {
                workOrderCode = value;
                this.RaisePropertyChanged(() => WorkOrderCode);
            }
        }
        /// <summary>
        /// 工序类型饼图
        /// </summary>
        public SeriesCollection Series
        {
            get { return series; }
            set
            {
                series = value;
                this.RaisePropertyChanged(() => Series);
            }
        }
        /// <summary>
        /// 柱状图
        /// </summary>
        public SeriesCollection CartesianChartSeries
        {
            get { return cartesianChartseries; }
            set
            {
                cartesianChartseries = value;
                this.RaisePropertyChanged(() => CartesianChartSeries);
            }
        }
        /// <summary>
        /// 柱状图Labal
        /// </summary>
        public string[] CartesianChartLabals
        {
            get { return cartesianChartLabals; }
            set
            {
                cartesianChartLabals = value;
                this.RaisePropertyChanged(() => CartesianChartLabals);
            }
        }

        /// <summary>
        /// ErrorTopSeries pairs with ErrorTopChartLabals the same way CartesianChartSeries pairs
        /// with CartesianChartLabals. Replacing only one of a pair notifies only that property's
        /// binding.
        /// </summary>
        public SeriesCollection ErrorTopSeries
        {
            get { return errorTopSeries; }
            set
            {
                errorTopSeries = value;
                this.RaisePropertyChanged(() => ErrorTopSeries);
            }
        }

        public string[] ErrorTopChartLabals
        {
            get { return errorTopChartLabals; }
            set
            {
                errorTopChartLabals = value;
                this.RaisePropertyChanged(() => ErrorTopChartLabals);
            }
        }
        #endregion

        #region ctor

        /// <summary>
        /// Creates empty SeriesCollection instances for the three charts, so bindings and any code
        /// adding series never meet null. The two label arrays and WorkOrderCode stay null until
        /// they are set.
        /// </summary>
        public DataAnalysisModel()
        {
            this.Series = new SeriesCollection();
            this.CartesianChartSeries = new SeriesCollection();
            this.ErrorTopSeries = new SeriesCollection();
        }

        #endregion
    }
}
