/*
 * A borderless, always-on-top 300×100 box with one centred label that callers fill with the wait
 * message. It stays out of the taskbar.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EvriVan.Form
{
    /// <summary>
    /// 等待框：连接仪器、检查穴位时显示，label1 为提示文字
    /// </summary>
    public class Waiting : System.Windows.Forms.Form
    {
        /// <summary>
        /// Public so callers can change the text while the box is shown.
        /// </summary>
        public Label label1;

        public Waiting()
        {
            label1 = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 14f) };
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(300, 100);
            TopMost = true;
            ShowInTaskbar = false;
        }
    }
}
