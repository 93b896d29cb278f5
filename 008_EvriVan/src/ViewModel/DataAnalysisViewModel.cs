/*
 * Builds three LiveCharts views for one work order from all stored test records. Search reads the
 * work order from the command parameter and stores it in a field. It then loads every
 * TestRecordChild and, only if some record carries that work order, refills the error-code
 * columns, the success/failure pie and the per-way columns on DataAnalysisM. The three chart
 * methods filter by the stored work order rather than a parameter, so they must run after Search
 * has set it.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using LiveCharts;
using LiveCharts.Wpf;
using GalaSoft.MvvmLight.Command;
using System.Linq;
using EvriVan.Log;
using Calrebex.Module.LogTool.Models;
using System;
using System.Windows;
using EvriVan.Help;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;
using Panuon.UI.Silver;
using EvriVan.Model;

namespace EvriVan.ViewModel
{
    public class DataAnalysisViewModel : ViewModelBase
    {
        private DataAnalysisModel dataanalysismode;

        public DataAnalysisModel DataAnalysisM
        {
            get { return dataanalysismode; }
            set
            {
                dataanalysismode = value;
                RaisePropertyChanged(() => DataAnalysisM);
            }
        }

        /// <summary>
        /// Shared filter value, written by Search and read inside every chart query.
        /// </summary>
        string workorder = string.Empty;
        public DataAnalysisViewModel()
        {
            SearchCommand = new RelayCommand<object>(Search);
            DataAnalysisM = new DataAnalysisModel();
        }

        public RelayCommand<object> SearchCommand { get; set; }

        void Search(object obj)
        {
            workorder  = obj as string;
            if (string.IsNullOrWhiteSpace(workorder))
            {
                Function.BroadcastNoticeError("工单不可为空","提示",4,MessageBoxIcon.Warning);
                return;
            }
            // All records are loaded and filtered in memory, and the same full list is passed to
            // every chart method.
            IList<TestRecordChild> testRecordChilds= TestRecordContainer.QueryAll<TestRecordChild>();
           if (testRecordChilds.Where(Item => Item.WorkOrder == workorder).Any())
           {
                // The charts are only redrawn when the work order has data. Otherwise the previous
                // charts stay on screen and a warning is shown.
                ErrorTopColumn(testRecordChilds);
                Piechart(testRecordChilds);
                Column(testRecordChilds);
            }
           else
            {
                Function.BroadcastNoticeError("该工单数据为空", "提示", 4, MessageBoxIcon.Warning);
            }
        }

        void ErrorTopColumn(IList<TestRecordChild> testRecords)
        {
            try
            {
                // The series is cleared and one empty series is re-added, so index 0 always exists
                // for the Add calls below.
                DataAnalysisM.ErrorTopSeries.Clear();
                DataAnalysisM.ErrorTopSeries.Add(new ColumnSeries
                {
                    Title = "错误",
                    Values = new ChartValues<double>()
                }); ;
                // Labels are fixed at four slots. With only two distinct codes, slots 2 and 3 stay
                // null.
                DataAnalysisM.ErrorTopChartLabals = new string[4];

                // Distinct error codes are taken from failures of the current work order. The
                // first four met in record order are used, not the four most frequent.
                var TestRecordChilds = testRecords.Where(Item=>!Item.IsSuccess && Item.WorkOrder == workorder).
                    DistinctBy(p => p.ErrorCode);
                int k = 0;
                foreach (var item in TestRecordChilds)
                {
                    // Counts failures of this work order with the same code, e.g. three failed
                    // records with code E1 give a column value of 3.
                    var temp = testRecords.Where(Item => !Item.IsSuccess && Item.ErrorCode == item.ErrorCode && Item.WorkOrder == workorder).Select(Item => Item.ErrorCode).Count();
                    DataAnalysisM.ErrorTopSeries[0].Values.Add((double)temp);
                    DataAnalysisM.ErrorTopChartLabals[k] = item.ErrorCode;
                    k++;
                    if (k >= 4)
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error is written out and then rethrown, so Search stops and the pie and way
                // charts are not updated.
                Console.WriteLine(ex);
                throw;
            }
            
        }
        void Piechart(IList<TestRecordChild> testRecords)
        {
            // Two slices are drawn: successes and failures for the work order. With 30 successes
            // and 10 failures, the labels show each title, its count and its share, 0.75 and 0.25,
            // formatted as percentages.
            DataAnalysisM.Series.Clear();
            DataAnalysisM.Series.Add(new PieSeries
            {
                Title = "成功次数",
                Values = new ChartValues<int> { testRecords.Where(Item=>Item.IsSuccess && Item.WorkOrder ==workorder).Select(Item=>Item.IsSuccess).Count() 
                    },
                DataLabels = true,
                LabelPoint = chartPoint => string.Format("{0}{1} ({2:P})",
                                      chartPoint.SeriesView.Title,
                                      chartPoint.Y,
                                      chartPoint.Participation)
            });
            DataAnalysisM.Series.Add(new PieSeries
            {
                Title = "失败次数",
                Values = new ChartValues<int>
                 { testRecords.Where(Item=>!Item.IsSuccess && Item.WorkOrder==workorder).Select(Item => Item.IsSuccess).Count() },
                DataLabels = true,
                LabelPoint = chartPoint => string.Format("{0}{1} ({2:P})",
                                      chartPoint.SeriesView.Title,
                                      chartPoint.Y,
                                      chartPoint.Participation)
            });
        }
        void Column(IList<TestRecordChild> testRecords)
        {
            DataAnalysisM.CartesianChartSeries.Clear();
            DataAnalysisM.CartesianChartSeries.Add(new ColumnSeries
            {
                Title = "成功",
                Values = new ChartValues<double>()
            });
            DataAnalysisM.CartesianChartSeries.Add(new ColumnSeries
            {
                Title = "失败",
                Values = new ChartValues<double>()
            });
            // The label count comes from distinct WaysID over all records, not just this work
            // order. A way with no records here still gets a label and two zero columns.
            DataAnalysisM.CartesianChartLabals = new string[testRecords.DistinctBy(p => p.WaysID).Count()];
            int i = 0;
            // Ways are sorted ascending, so labels and both series stay in the same order by
            // index.
            foreach (var DistinctItem in testRecords.DistinctBy(p => p.WaysID).OrderBy(t => t.WaysID))
            {
                // Per way, e.g. way 2 with 5 passes and 1 fail for the work order adds 5 to the
                // success series and 1 to the failure series.
                int temp = testRecords.Where(testRecordChild => testRecordChild.WaysID == DistinctItem.WaysID && testRecordChild.IsSuccess && testRecordChild.WorkOrder == workorder).Select(testRecordChild => testRecordChild.IsSuccess).Count();
                DataAnalysisM.CartesianChartSeries[0].Values.Add((double)temp);
                int l_temp = testRecords.Where(testRecordChild => testRecordChild.WaysID == DistinctItem.WaysID && testRecordChild.IsSuccess == false && testRecordChild.WorkOrder == workorder).Select(testRecordChild => testRecordChild.IsSuccess).Count();
                DataAnalysisM.CartesianChartSeries[1].Values.Add((double)l_temp);
                DataAnalysisM.CartesianChartLabals[i] = DistinctItem.WaysID.ToString();
                i = i + 1;
            }
        }
    }
}
