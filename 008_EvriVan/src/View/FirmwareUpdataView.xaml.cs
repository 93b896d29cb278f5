/*
 * Code-behind for a firmware update window whose layout depends on a token type passed at
 * construction. The constructor first subscribes to Messenger tokens. It then pushes the token
 * type into the FirmwareUpdataViewModel that the XAML supplies as DataContext, clears its message
 * and adjusts tab visibility. Messages sent from elsewhere can show an error dialog, close the
 * window or start a timed progress dialog. Key presses and text edits empty the station combo's
 * list.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using EvriVan.Help;
using EvriVan.Model;
using EvriVan.Model.Enum;

namespace EvriVan.View
{
    /// <summary>
    /// FirmwareUpdataView.xaml 的交互逻辑
    /// </summary>
    public partial class FirmwareUpdataView : MetroWindow
    {
        private TokenTypeEnum tokenType;

        public FirmwareUpdataView(TokenTypeEnum _tokenTypeEnum = TokenTypeEnum.正常流程)
        {
            this.InitializeComponent();
            this.Register();
            tokenType = _tokenTypeEnum;
            ((ViewModel.FirmwareUpdataViewModel) this.DataContext).TokenType = this.tokenType;
            ((ViewModel.FirmwareUpdataViewModel) this.DataContext).FirmwareUpdata.ShowMsg = string.Empty;
            // This resolves to the private Show below, which hides Window.Show, so it only sets
            // tab visibility and does not display the window.
            this.Show();
        }

        /// <summary>
        /// 界面显示
        /// </summary>
        private new void Show()
        {
            // Normal flow shows the work order and token tabs. Any other token type selects the
            // old-token tab and shows only that one.
            if (this.tokenType == TokenTypeEnum.正常流程)
            {
                this.WorkOrder.Visibility = Visibility.Visible;
                this.TokenID.Visibility = Visibility.Visible;
                this.OldTokenID.Visibility = Visibility.Hidden;
                this.OldTokenID.IsSelected = false;
            }
            else
            {
                this.OldTokenID.IsSelected = true;
                this.WorkOrder.Visibility = Visibility.Hidden;
                this.TokenID.Visibility = Visibility.Hidden;
                this.OldTokenID.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 接收消息
        /// </summary>
        private void Register()
        {
            Messenger.Default.Register<string>(this, "MessageBox",
                msg =>
                {
                    // Invoke runs the dialog on the window's UI thread. ShowMessageAsync is not
                    // awaited, so the delegate returns once the dialog has started.
                    this.Dispatcher?.Invoke(
                        new Action(
                            () => { DialogManager.ShowMessageAsync(Window.GetWindow(this) as MetroWindow, "错误", msg); }));
                });
            Messenger.Default.Register<string>(this, "FirUpdataWindowClose",
                msg => { this.Close(); });
            // Null arguments are fine here because the handler never reads sender or e.
            Messenger.Default.Register<string>(this, "FirUpdataShowProgressDialog",
                msg => { ButtonBase_OnClick(null, null); });
        }

        /// <summary>
        /// 进度条
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            ProgressDialogController controller =
                await this.ShowProgressAsync("Please wait...", "We are baking some cupcakes!");
            controller.SetIndeterminate();
            await Task.Delay(5000);
            // Cancel is offered only after the indeterminate five-second wait.
            controller.SetCancelable(true);
            double count = 0;
            while (count < 6)
            {
                // Progress runs 0, 0.2, ..., 1.0 as count goes from 0 to 5; for example, count 3
                // gives 3/100*20 = 0.6. With the 2-second pauses the dialog stays open about 17
                // seconds unless it is cancelled.
                double value = (count / 100) * 20;
                // Update the progress bar
                controller.SetProgress(value);
                controller.SetMessage("Baking cupcake: " + count.ToString() + "...");
                // This stops the dialog if the user requests it
                if (controller.IsCanceled)
                    break;
                count++;
                await Task.Delay(2000);
            }

            await controller.CloseAsync();
            if (controller.IsCanceled)
                await this.ShowMessageAsync("No cupcakes!", "You stopped baking!");
            else
                await this.ShowMessageAsync("Cupcakes!", "Your cupcakes are finished! Enjoy!");
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // A null event is treated as Back. Any key other than Return clears the station list,
            // and Return leaves it.
            Key _a = e?.Key ?? Key.Back;
            if (_a != Key.Return)
                if (Stationcmb?.ItemsSource is ObservableCollection<CmbCraftLineModel>)
                    (Stationcmb?.ItemsSource as ObservableCollection<CmbCraftLineModel>)?.Clear();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any text change clears the station list, but only when its ItemsSource is an
            // ObservableCollection of CmbCraftLineModel.
            if (Stationcmb?.ItemsSource is ObservableCollection<CmbCraftLineModel>)
                (Stationcmb?.ItemsSource as ObservableCollection<CmbCraftLineModel>)?.Clear();
        }

        private void CheckSn_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The test reads as IsChecked == false, so the notice shows when the box is unchecked
            // but not when it is indeterminate (null).
            if (this.cksn.IsChecked ==! true)
            {
                Function.BroadcastNoticeError(Function.GetThemeDictionarytostring("Lang_NoCheckSnTip"), "提示", 10d);
            }
        }
    }
}
