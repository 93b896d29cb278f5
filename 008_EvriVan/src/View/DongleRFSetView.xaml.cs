/*
 * Code-behind for a settings window with three parts: a close button, a keystroke filter for
 * numeric text boxes, and a port combo box that is refilled from the machine's serial port names
 * each time its list opens.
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
    /// DongleRFSetView.xaml 的交互逻辑
    /// </summary>
    public partial class DongleRFSetView : MetroWindow
    {
        public DongleRFSetView()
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
            // Any piece of typed text holding a character other than a digit, '.' or '-' is
            // swallowed by setting Handled. For example, '7' and '-' pass and 'e' is blocked.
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
            if (cmb == null)
            {
                return;
            }

            cmb.Items.Clear();
            // A blank first entry keeps an empty choice available ahead of the port names.
            cmb.Items.Add(string.Empty);
            foreach (string item in SerialPort.GetPortNames())
            {
                cmb.Items.Add(item);
            }
        }
    }
}
