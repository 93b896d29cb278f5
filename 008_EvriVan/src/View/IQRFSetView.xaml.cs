/*
 * Code-behind for a settings window with a close button, a digit/dot/minus keystroke filter and a
 * serial port combo box that is refilled on each drop-down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using System.IO.Ports;

namespace EvriVan.View
{
    /// <summary>
    /// IQRFSetView.xaml 的交互逻辑
    /// </summary>
    public partial class IQRFSetView : MetroWindow
    {
        public IQRFSetView()
        {
            InitializeComponent();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 输入过滤：文本框只允许小数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UIElement_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text with any character outside 0-9, '.' and '-' is rejected by marking the
            // event handled.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// 加载串口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_OnDropDownOpened(object sender, EventArgs e)
        {
            ComboBox cmb = sender as ComboBox;
            // With the null-conditional calls, a sender that is not a ComboBox gets nothing added,
            // though port names are still read. The blank first item keeps an empty choice.
            cmb?.Items.Clear();
            cmb?.Items.Add(string.Empty);
            foreach (string item in SerialPort.GetPortNames())
            {
                cmb?.Items.Add(item);
            }
        }
    }
}
