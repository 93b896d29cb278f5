/*
 * Shows a notice title and text; the caller reads the public checkbox field after the window
 * closes.
 */
using System.Windows;
using MahApps.Metro.Controls;

namespace EvriVan.View
{
    /// <summary>
    /// 云端公告：标题、内容，勾选“不再提示”时 checkbox 为 true
    /// </summary>
    public partial class MessageShow : MetroWindow
    {
        /// <summary>
        /// Stays false unless the window is closed through the OK button, because only
        /// ButtonOk_OnClick sets it.
        /// </summary>
        public bool checkbox;

        public MessageShow(string title, string content)
        {
            InitializeComponent();
            Title = title;
            ContentText.Text = content;
        }

        private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            checkbox = NoPrompt.IsChecked == true;
            Close();
        }
    }
}
