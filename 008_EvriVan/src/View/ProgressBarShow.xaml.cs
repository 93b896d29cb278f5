/*
 * Shows a progress window whose XAML binds to the window itself; the setters raise PropertyChanged
 * so new value and text appear, and CloseWin lets any thread end it with a dialog result.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace EvriVan.View
{
    /// <summary>
    /// ProgressBarShow.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressBarShow : Window, INotifyPropertyChanged
    {
        private double progressValue;
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public double ProgressValue
        {
            get { return progressValue; }
            set
            {
                progressValue = value;
                NotifyPropertyChanged("ProgressValue");
            }
        }
       
        public string ProgressText
        {
            get { return progressText; }
            set
            {
                progressText = value;
                NotifyPropertyChanged("ProgressText");
            }
        }
        private string progressText = "检查烧录是否完成中..."; 

        public ProgressBarShow()
        {
            // Making the window its own DataContext lets the XAML bindings find ProgressValue and
            // ProgressText.
            this.DataContext = (this);
            InitializeComponent();
        }

        public void CloseWin(bool ret)
        {
            // Invoke runs on the window's UI thread, which DialogResult and Close require; setting
            // DialogResult throws unless the window was opened with ShowDialog.
            this.Dispatcher.Invoke(new Action(()=> 
            {
                DialogResult = ret; Close(); 
            })); 
        }
    }
}
