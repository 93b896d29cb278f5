/*
 * Collects a package count and code for an order, checks them with
 * CalrebexCloudHelp.GetPackCodeInfo and, on success, broadcasts the request under the
 * "PackingCodeViewClose" token; on failure it shows the service's error text through
 * PackingCodeViewInfo.MsgShow. Ordercode must be set before OKCommand runs Save, because it is
 * copied into the request as is.
 */
namespace EvriVan.ViewModel
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using EvriVan.Help;
    using EvriVan.Model;

    public class PackingCodeViewModel : ViewModelBase
    {
        // Fields
        private PackingCodeModel _packingCodeViewInfo;
        private RelayCommand oKCommand;

        // Methods
        public PackingCodeViewModel()
        {
            this.PackingCodeViewInfo = new PackingCodeModel();
        }

        public void Save()
        {
            // PackageType is always tape here; only the count and code come from the bound model.
            PackCodeInfoReq req = new PackCodeInfoReq
            {
                OrderCode = this.Ordercode,
                PackageType = PackageTypeEnum.tape,
                PackageNum = this.PackingCodeViewInfo.PackNum,
                PackageCode = this.PackingCodeViewInfo.PackCode
            };
            PackCodeInfoRsp packCodeInfo = CalrebexCloudHelp.GetPackCodeInfo(req);
            // A null response ends Save silently: no message is shown and nothing is sent.
            if (packCodeInfo != null)
            {
                if (packCodeInfo.success)
                {
                    // The broadcast request carries the code returned by the service, which
                    // replaces the code the user entered.
                    req.PackageCode = packCodeInfo.result.PackageCode;
                    Messenger.Default.Send<PackCodeInfoReq>(req, "PackingCodeViewClose");
                }
                else
                {
                    this.PackingCodeViewInfo.MsgShow = packCodeInfo.errorMsg;
                }
            }
        }

        // Properties
        public PackingCodeModel PackingCodeViewInfo
        {
            get
            {
                return this._packingCodeViewInfo;
            }
            set
            {
                this._packingCodeViewInfo = value;
                base.RaisePropertyChanged<PackingCodeModel>(() => this.PackingCodeViewInfo);
            }
        }

        public string Ordercode { get; set; }

        public RelayCommand OKCommand
        {
            get
            {
                // When no command was assigned through the setter, each read builds a new
                // RelayCommand that calls Save.
                return (this.oKCommand ?? new RelayCommand(delegate
                {
                    this.Save();
                }, false));
            }
            set
            {
                this.oKCommand = value;
            }
        }
    }
}
