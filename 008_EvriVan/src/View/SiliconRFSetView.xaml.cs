/*
 * Code-behind for the RF settings window. It closes the window, keeps numeric boxes to digits, '.'
 * and '-', and fills a port combo box from the serial ports present each time its list opens.
 */
using System;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;

namespace EvriVan.View
{
    /// <summary>
    ///     SiliconRFSetView.xaml 的交互逻辑
    /// </summary>
    public partial class SiliconRFSetView : MetroWindow
    {
        public SiliconRFSetView()
        {
            InitializeComponent();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void UIElement_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any typed text holding a character other than digits, '.' or '-' is marked handled
            // and dropped.
            var regex = new Regex(@"[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void ComboBoxPort_OnDropDownOpened(object sender, EventArgs e)
        {
            var comboBox = sender as ComboBox;
            // The list is rebuilt on every opening, so it shows ports present now. The empty first
            // entry lets the user pick no port.
            comboBox?.Items.Clear();
            comboBox?.Items.Add(string.Empty);
            foreach (var portName in SerialPort.GetPortNames())
            {
                comboBox?.Items.Add(portName);
            }
        }
    }
}
