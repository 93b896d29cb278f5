/*
 * Code-behind for the license import window; it only loads the layout defined in XAML and adds no
 * logic.
 */
using MahApps.Metro.Controls;

namespace EvriVan.View
{
    /// <summary>
    /// License导入：选文件、激活（LicenseUpdataViewModel）
    /// </summary>
    public partial class LicenseUpdataView : MetroWindow
    {
        public LicenseUpdataView()
        {
            InitializeComponent();
        }
    }
}
