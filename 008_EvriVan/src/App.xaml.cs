/*
 * Starts the WPF application by showing the login dialog modally and, on success, opening the main
 * window. Static helpers clear the logged-in user held in SingletonInfo and pump pending
 * dispatcher work. The shutdown mode changes from explicit to main-window-close only once the main
 * window exists.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using EvriVan.Help;
using EvriVan.View;

namespace EvriVan
{
    /// <summary>
    /// 程序入口：先登录，在线登录成功后打开主窗口；离线登录打开来料检窗口；退出登录回到登录窗口
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 登录成功后是否新开主窗口。主窗口建好后置false，退出登录后再登录沿用原主窗口
        /// </summary>
        private static bool newLogin = true;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // 登录窗口关闭时不能结束程序
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            LogInView logInView = new LogInView(false);
            // The main window opens only when the dialog returns true and newLogin is still set.
            // Any other outcome, including a cancelled dialog, shuts the application down.
            if (logInView.ShowDialog() == true && newLogin)
            {
                MainWindow mainWindow = new MainWindow();
                MainWindow = mainWindow;
                // Set after MainWindow is assigned, so closing that window now ends the process.
                ShutdownMode = ShutdownMode.OnMainWindowClose;
                mainWindow.Show();
            }
            else
            {
                Shutdown();
            }
        }

        /// <summary>
        /// 设置登录成功后是否新开主窗口
        /// </summary>
        public static void NewLoginRelease(bool value)
        {
            newLogin = value;
        }

        /// <summary>
        /// 退出登录：清掉登录用户与工厂
        /// </summary>
        public static void Cancellation()
        {
            SingletonInfo.GetInstance().username = null;
            SingletonInfo.GetInstance().factoryCode = null;
            SingletonInfo.GetInstance().factoryName = null;
        }

        /// <summary>
        /// 处理完界面线程上排队的消息（先画出刚设的内容）
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            // The Background-priority callback runs only after higher-priority queued work such as
            // rendering. Clearing Continue then ends the nested loop started by PushFrame.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }
    }
}
