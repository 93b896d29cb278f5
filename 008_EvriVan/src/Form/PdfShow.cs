/*
 * A fixed 1000×800 WinForms window, centred on screen, that shows a PDF through a WebBrowser
 * control filling it.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace EvriVan.Form
{
    /// <summary>
    /// 文档查看：浏览器控件打开PDF
    /// </summary>
    public class PdfShow : System.Windows.Forms.Form
    {
        public PdfShow(string path)
        {
            Text = Path.GetFileNameWithoutExtension(path);
            Width = 1000;
            Height = 800;
            StartPosition = FormStartPosition.CenterScreen;
            WebBrowser browser = new WebBrowser { Dock = DockStyle.Fill };
            Controls.Add(browser);
            if (File.Exists(path))
            {
                // new Uri needs an absolute path, hence GetFullPath. A missing file shows only the
                // path text instead.
                browser.Navigate(new Uri(Path.GetFullPath(path)));
            }
            else
            {
                browser.DocumentText = "<p>" + path + "</p>";
            }
        }
    }
}
