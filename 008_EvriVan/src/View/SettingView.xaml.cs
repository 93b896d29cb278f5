/*
 * Code-behind for the settings window. It closes the window, filters typed text in numeric boxes,
 * and shows messages that arrive on the "SettingViewShowMsg" channel as dialogs once the window
 * has loaded. It also keeps the scanning-trigger and auto-run flags on the bound SettingViewModel
 * from both being on at once, and warns when per-port ID display is switched on.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using EvriVan.ViewModel;

namespace EvriVan.View
{
    /// <summary>
    ///     SettingView.xaml 的交互逻辑
    /// </summary>
    public partial class SettingView : MetroWindow
    {
        public SettingView()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Closes only this window and saves nothing itself.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }


        /// <summary>
        ///     输入框输入判断，防止csv文件注入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UIElement_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of characters other than digits, '.' and '-'. Typing "7"
            // or "-" gets through, while "a" or "7x" matches, so the key press is swallowed.
            var regex = new Regex(@"[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        ///     设置页面加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handler is registered only after the window has loaded, so messages sent on this
            // token before then show no dialog here.
            Messenger.Default.Register<string>(this, "SettingViewShowMsg", msg =>
            {
                // The dialog task is not awaited, so the handler returns while the dialog is still
                // open.
                DialogManager.ShowMessageAsync(GetWindow(this) as MetroWindow, "提示信息", msg);
            });
        }

        /// <summary>
        ///     自动读作模式和触发模式判断，多个选项只可以选一个
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            // The flags are read from the view model rather than from the sender. Turning the
            // trigger on clears AutoRun, so only one mode stays on.
            if (DataContext is SettingViewModel vm && vm.Setting.ScanningTrigger)
                vm.Setting.AutoRun = false;
        }
        /// <summary>
        ///     自动读作模式和触发模式判断，多个选项只可以选一个
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToggleButton_OnChecked2(object sender, RoutedEventArgs e)
        {
            // This is the mirror of the handler above: when AutoRun is on, the scanning-trigger
            // flag is cleared.
            if (DataContext is SettingViewModel vm && vm.Setting.AutoRun)
                vm.Setting.ScanningTrigger = false;
        }

        private void ComShowCheck_OnChecked(object sender, RoutedEventArgs e)
        {
            // The warning only appears when the flag is on after the check.
            if (DataContext is SettingViewModel vm && vm.Setting.ComPortIDShow)
            {
                DialogManager.ShowMessageAsync(GetWindow(this) as MetroWindow, "提示",
                    "该选择开启后，请保证每个串口号的串口ID不一致,\n以免引发异常情况,程序会以每次串口ID记住串口号！");
            }
        }
    }
}
