/*
 * Runs the login window by reacting to messages from its view model. A true result closes it as a
 * successful dialog, text messages appear in MsgText, and a collapse message hides it without
 * closing it. On load, the view model's password is copied into the PasswordBox, and each edit is
 * copied back. Automatic login is requested only on the first open.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls;
using EvriVan.ViewModel;

namespace EvriVan.View
{
    /// <summary>
    /// 登录窗口（LoginViewModel）。在线登录成功后 DialogResult 为 true；离线登录时隐藏自己并打开来料检。
    /// 程序启动时（relogin 为 false）勾了自动登录就直接登录；退出登录后再打开（relogin 为 true）不自动登录。
    /// </summary>
    public partial class LogInView : MetroWindow
    {
        private readonly bool relogin;

        public LogInView(bool relogin)
        {
            this.relogin = relogin;
            InitializeComponent();
            Messenger.Default.Register<bool>(this, "LogInViewResult", result =>
            {
                if (result)
                {
                    DialogResult = true;
                }
            });
            // Dispatcher.Invoke lets the view model send text from a background thread, because
            // the text block is updated on the window's UI thread.
            Messenger.Default.Register<string>(this, "LogInViewShowMsg", msg => Dispatcher.Invoke(() => MsgText.Text = msg));
            Messenger.Default.Register<string>(this, "LoginMetroWindowCollapsed", msg => Visibility = Visibility.Collapsed);
        }

        private void LogInView_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is LoginViewModel vm)
            {
                // PasswordBox.Password cannot be data-bound, so the stored password is pushed in
                // here; this raises PasswordChanged, which writes the same value back.
                PasswordBox.Password = vm.LogIn.PassWord ?? string.Empty;
            }
            if (!relogin)
            {
                Messenger.Default.Send<string>("", "AutoLogin");
            }
        }

        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is LoginViewModel vm)
            {
                vm.LogIn.PassWord = PasswordBox.Password;
            }
        }

        private void LogInView_OnClosed(object sender, EventArgs e)
        {
            // Removes all three registrations so that messages sent after closing no longer reach
            // this window.
            Messenger.Default.Unregister(this);
        }
    }
}
