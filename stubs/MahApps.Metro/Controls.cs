// Stand-in for the MahApps.Metro package (not served): the window, progress ring and the message/progress dialogs
// that 008 uses, shown as plain WPF windows. The XAML namespace below maps "mah:"/"controls:" to these types.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>主题窗口：一个普通的 WPF 窗口</summary>
    public class MetroWindow : Window
    {
    }

    /// <summary>忙碌指示：IsActive 时显示</summary>
    public class ProgressRing : ProgressBar
    {
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(ProgressRing), new PropertyMetadata(true, (d, e) => ((ProgressRing)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public ProgressRing()
        {
            IsIndeterminate = true;
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogResult
    {
        Canceled = -1,
        Negative = 0,
        Affirmative = 1
    }

    /// <summary>对话框：消息框与进度窗口</summary>
    public static class DialogManager
    {
        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message)
        {
            // MessageBox.Show blocks until the box is closed and the task is returned already
            // completed, unlike MahApps, which shows the dialog inside the window and completes
            // the task when it is dismissed; with the box's single OK button the result comes back
            // Affirmative.
            MessageBoxResult r = window == null ? MessageBox.Show(message, title) : MessageBox.Show(window, message, title);
            return Task.FromResult(r == MessageBoxResult.OK ? MessageDialogResult.Affirmative : MessageDialogResult.Negative);
        }

        public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message)
        {
            return Task.FromResult(new ProgressDialogController(window, title, message));
        }
    }

    /// <summary>进度窗口的控制：进度、消息、可取消</summary>
    public class ProgressDialogController
    {
        private readonly Window dialog;
        private readonly ProgressBar bar = new ProgressBar { Height = 16, Maximum = 1 };
        private readonly TextBlock text = new TextBlock();
        private readonly Button cancel = new Button { Content = "Cancel", Visibility = Visibility.Collapsed };

        internal ProgressDialogController(Window owner, string title, string message)
        {
            text.Text = message;
            cancel.Click += (s, e) => IsCanceled = true;
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(text);
            panel.Children.Add(bar);
            panel.Children.Add(cancel);
            dialog = new Window { Title = title, Content = panel, Width = 360, SizeToContent = SizeToContent.Height, Owner = owner };
            dialog.Show();
        }

        public bool IsCanceled { get; private set; }

        public void SetIndeterminate()
        {
            dialog.Dispatcher.Invoke(() => bar.IsIndeterminate = true);
        }

        public void SetCancelable(bool value)
        {
            dialog.Dispatcher.Invoke(() => cancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed);
        }

        public void SetProgress(double value)
        {
            dialog.Dispatcher.Invoke(() => { bar.IsIndeterminate = false; bar.Value = value; });
        }

        public void SetMessage(string message)
        {
            dialog.Dispatcher.Invoke(() => text.Text = message);
        }

        public Task CloseAsync()
        {
            dialog.Dispatcher.Invoke(() => dialog.Close());
            return Task.CompletedTask;
        }
    }
}
