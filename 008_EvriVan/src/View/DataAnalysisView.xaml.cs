/*
 * Code-behind that only loads the window's XAML; nothing here sets the DataContext or loads data.
 */
using MahApps.Metro.Controls;

namespace EvriVan.View
{
    /// <summary>
    /// 数据分析：按工单查本地测试记录，饼图（成功/失败）、各通道柱状图、前四错误码（DataAnalysisViewModel）
    /// </summary>
    public partial class DataAnalysisView : MetroWindow
    {
        public DataAnalysisView()
        {
            InitializeComponent();
        }
    }
}
