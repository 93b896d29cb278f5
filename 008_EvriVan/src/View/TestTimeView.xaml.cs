/*
 * Code-behind that only builds the test-time window from its XAML.
 */
using MahApps.Metro.Controls;

namespace EvriVan.View
{
    /// <summary>
    ///     TestTimeView.xaml 的交互逻辑
    /// </summary>
    public partial class TestTimeView : MetroWindow
    {
        public TestTimeView()
        {
            InitializeComponent();
        }
    }
}
