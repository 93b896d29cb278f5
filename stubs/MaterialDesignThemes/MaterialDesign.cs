// Stand-in for the MaterialDesignThemes package (not served): the label style 008 looks up by key
// (Themes/Styles.xaml) and the sample progress dialog of its demo application that a window keeps as a field.
using System.Windows.Controls;

namespace MaterialDesignColors.WpfExample.Domain
{
    /// <summary>进度对话框：一个忙碌的进度条</summary>
    public class SampleProgressDialog : UserControl
    {
        public SampleProgressDialog()
        {
            Content = new ProgressBar { IsIndeterminate = true, Height = 16 };
        }
    }
}
