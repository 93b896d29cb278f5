/*
 * View model for the dongle RF settings. A SettingModel sent through the messenger with the
 * SetModelCmd token becomes the bound Setting. Before that, the view model decides from the test
 * object whether the gold-plate SN field is editable. The save command rebuilds
 * Setting.ListRFport2Com from up to eight numbered pairs of DUT port and dongle port.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using EvriVan.Model;

namespace EvriVan.ViewModel
{
    public class DongleRFSetViewModel : ViewModelBase
    {
        /// <summary>
        /// Messenger token. Senders must use this exact string for the constructor's handler to
        /// receive their SettingModel.
        /// </summary>
        public static readonly string SetModelCmd = "DongleRFSetInfo";

        private SettingModel setting;

        public SettingModel Setting
        {
            get => setting;
            set
            {
                setting = value;
                RaisePropertyChanged(() => Setting);
            }
        }

        /// <summary>
        /// Bound flag that tells the view whether the gold-plate SN can be edited.
        /// </summary>
        private bool isGoldPlateEnabled;

        public bool IsGoldPlateEnabled
        {
            get { return isGoldPlateEnabled; }
            set
            {
                isGoldPlateEnabled = value;
                RaisePropertyChanged(() => IsGoldPlateEnabled);
            }
        }

        public DongleRFSetViewModel()
        {
            Setting = new SettingModel();
            Messenger.Default.Register<SettingModel>(this, SetModelCmd,
                msg =>
                {
                    // For the Donglet test object, the SN is cleared on the incoming model before
                    // it is adopted, and editing is turned off. Any other test object turns
                    // editing on.
                    if (msg.RFInstrumentTestObject.Key.Equals(EldaVex.TestObject.Donglet))
                    {
                        msg.GoldPlateSN = "";
                        IsGoldPlateEnabled = false;
                    }
                    else
                    {
                        IsGoldPlateEnabled = true;
                    }

                    // Assigned last, so the flag and SN are already set when the change notice for
                    // Setting is raised.
                    Setting = msg;
                });
        }

        private RelayCommand saveSetCommand;

        /// <summary>
        /// 保存设置.
        /// </summary>
        public RelayCommand SaveSetCommand
        {
            get
            {
                // Returns the assigned command if there is one, otherwise a new command bound to
                // SaveSet.
                return saveSetCommand
                    ?? new RelayCommand(SaveSet);
            }
            set { saveSetCommand = value; }
        }
        
        /// <summary>
        /// Only the port-pair list is rebuilt here. Other values on Setting stay as the bindings
        /// left them.
        /// </summary>
        private void SaveSet()
        {
            // A new list replaces the old one, so pairs removed since the last save do not linger.
            Setting.ListRFport2Com = new List<EldaVex.RFport2Com>();
            // A slot counts only when both its dongle port and DUT port are non-empty. If slot 1
            // has only a DUT port, it is skipped.
            if (!string.IsNullOrEmpty(setting.Dongle1Com) && !string.IsNullOrEmpty(setting.RFDut1Com))
            {
                // Each entry keeps its slot's RF name, so filled slots 1 and 3 give entries RF1
                // and RF3 with no RF2 between them.
                Setting.ListRFport2Com.Add(new EldaVex.RFport2Com
                {
                    COMnum = setting.RFDut1Com,
                    Donglecomnum = setting.Dongle1Com,
                    RFport = "RF1"
                });
            }

            if (!string.IsNullOrEmpty(setting.Dongle2Com) && !string.IsNullOrEmpty(setting.RFDut2Com))
            {
                Setting.ListRFport2Com.Add(new EldaVex.RFport2Com
                {
                    COMnum = setting.RFDut2Com,
                    Donglecomnum = setting.Dongle2Com,
                    RFport = "RF2"
                });
            }

            if (!string.IsNullOrEmpty(setting.Dongle3Com) && !string.IsNullOrEmpty(setting.RFDut3Com))
            {
                Setting.ListRFport2Com.Add(new EldaVex.RFport2Com
                {
                    COMnum = setting.RFDut3Com,
                    Donglecomnum = setting.Dongle3Com,
                    RFport = "RF3"
                });
            }

            if (!string.IsNullOrEmpty(setting.Dongle4Com) && !string.IsNullOrEmpty(setting.RFDut4Com))
            {
                Setting.ListRFport2Com.Add(new EldaVex.RFport2Com
                {
                    COMnum = setting.RFDut4Com,
                    Donglecomnum = setting.Dongle4Com,
                    RFport = "RF4"
                });
            }

            if (!string.IsNullOrEmpty(setting.Dongle5Com) && !string.IsNullOrEmpty(setting.RFDut5Com))
            {
                Setting.ListRFport2Com.Add(new EldaVex.RFport2Com
                {
                    COMnum = setting.RFDut5Com,
                    Donglecomnum = setting.Dongle5Com,
                    RFport = "RF5"
                });
            }

            if (!string.IsNullOrEmpty(setting.Dongle6Com) && !string.IsNullOrEmpty(setting.RFDut6Com))
            {
                Setting.ListRFport2Com.Add(new EldaVex.RFport2Com
                {
                    COMnum = setting.RFDut6Com,
                    Donglecomnum = setting.Dongle6Com,
                    RFport = "RF6"
                });
            }

            if (!string.IsNullOrEmpty(setting.Dongle7Com) && !string.IsNullOrEmpty(setting.RFDut7Com))
            {
                Setting.ListRFport2Com.Add(new EldaVex.RFport2Com
                {
                    COMnum = setting.RFDut7Com,
                    Donglecomnum = setting.Dongle7Com,
                    RFport = "RF7"
                });
            }

            // The last slot follows the same rule, so the list holds from zero to eight entries in
            // slot order.
            if (!string.IsNullOrEmpty(setting.Dongle8Com) && !string.IsNullOrEmpty(setting.RFDut8Com))
            {
                Setting.ListRFport2Com.Add(new EldaVex.RFport2Com
                {
                    COMnum = setting.RFDut8Com,
                    Donglecomnum = setting.Dongle8Com,
                    RFport = "RF8"
                });
            }
        }
    }
}
