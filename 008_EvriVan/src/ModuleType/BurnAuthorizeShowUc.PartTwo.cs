// 临时占位：界面部分（UC/BurnAuthorizeShowUc.xaml.cs）编入之前，模组流程只用到这四个成员。
// UC/ 编入构建时删除本文件（UC 里的同名成员即是它们）。
using System.Collections.ObjectModel;
using Calrebex.Module;
using Calrebex.Module.ProtocolServer.WiFiCom;
using EvriVan.Model;

namespace EvriVan.UC
{
    public partial class BurnAuthorizeShowUc : System.Windows.Controls.UserControl
    {
        public WiFiComServer wiFiComServer;
        public ICommunicationServer ComServer;
        public ObservableCollection<TestTimeModel> TestTimemodel;

        public void ComSet<T>() where T : class, ICommunicationServer, new()
        {
        }
    }
}
