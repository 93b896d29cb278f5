/*
 * Code-behind for an RF settings window: a close button, filtering of typed text to numeric
 * characters, and a port dropdown rebuilt from the current serial port list each time it opens.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;

namespace EvriVan.View
{
    /// <summary>
    /// IQxstreamRFSetView.xaml 的交互逻辑（IQxstream 仪器：DUT串口；DataContext 由打开者设）
    /// </summary>
    public partial class IQxstreamRFSetView : MetroWindow
    {
        public IQxstreamRFSetView()
        {
            InitializeComponent();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void UIElement_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typing "-1.5" passes character by character, while "a" or "e" is rejected because it
            // matches the negated character class.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// 打开下拉时列出当前串口，首项为空
        /// </summary>
        private void ComboBox_OnDropDownOpened(object sender, EventArgs e)
        {
            ComboBox cmb = sender as ComboBox;
            if (cmb == null)
            {
                return;
            }
            // Clearing first stops entries piling up across openings, and the empty first item
            // lets the user pick no port.
            cmb.Items.Clear();
            cmb.Items.Add(string.Empty);
            foreach (string item in SerialPort.GetPortNames())
            {
                cmb.Items.Add(item);
            }
        }
    }
}
