/*
 * Holds the RF port setup for a settings view and rebuilds its RF-port-to-COM mapping list when
 * the user saves. The constructor starts with an empty SettingModel. It then registers with the
 * default MvvmLight messenger under the token "SiliconRFSetInfo", so a SettingModel sent there
 * replaces Setting. SaveSet runs through SaveSetCommand: it reads four COM/Honst pairs from that
 * Setting and writes the resulting list back into the same object. This class never reads the
 * combo box selections or the port lists; they are plain notifying properties for the view.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using EvriVan.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EldaVex;

namespace EvriVan.ViewModel
{
    public class SiliconRFSetViewModel : ViewModelBase
    {
        private SettingModel setting;
        public SettingModel Setting
        {
            get => setting;
            set
            {
                setting = value;
                // Notification covers only swapping the whole object, as the messenger handler
                // does; bindings then read the new instance's values.
                RaisePropertyChanged(() => Setting);
            }
        }

        private ComboboxInfoModel m_combboxItemCOM_1;

        public ComboboxInfoModel CombboxItemCOM_1
        {
            get => m_combboxItemCOM_1;
            set
            {
                m_combboxItemCOM_1 = value;
                RaisePropertyChanged(() => CombboxItemCOM_1);
            }
        }

        private ComboboxInfoModel m_combboxItemCOM_2;

        public ComboboxInfoModel CombboxItemCOM_2
        {
            get => m_combboxItemCOM_2;
            set
            {
                m_combboxItemCOM_2 = value;
                RaisePropertyChanged(() => CombboxItemCOM_2);
            }
        }
        private ComboboxInfoModel m_combboxItemRF_1;

        public ComboboxInfoModel CombboxItemRF_1
        {
            get => m_combboxItemRF_1;
            set
            {
                m_combboxItemRF_1 = value;
                RaisePropertyChanged(() => CombboxItemRF_1);
            }
        }
        private ComboboxInfoModel m_combboxItemRF_2;

        public ComboboxInfoModel CombboxItemRF_2
        {
            get => m_combboxItemRF_2;
            set
            {
                m_combboxItemRF_2 = value;
                RaisePropertyChanged(() => CombboxItemRF_2);
            }
        }

        /// <summary>
        /// Setting the property raises a change notification, while writing this public field
        /// directly does not.
        /// </summary>
        public ObservableCollection<ComboboxInfoModel> m_ListCOMport;
        public ObservableCollection<ComboboxInfoModel> ListCOMport
        {
            get => m_ListCOMport;
            set
            {
                m_ListCOMport = value;
                RaisePropertyChanged(() => ListCOMport);
            }
        }

        //端口
        public ObservableCollection<ComboboxInfoModel> m_ListRFport;
        public ObservableCollection<ComboboxInfoModel> ListRFport
        {
            get => m_ListRFport;
            set
            {
                m_ListRFport = value;
                RaisePropertyChanged(() => ListRFport);
            }
        }

      
        public SiliconRFSetViewModel()
        {
            Setting = new SettingModel();

            // Only SettingModel messages sent with exactly this token arrive. The received object
            // is stored by reference, so the list SaveSet writes is visible to any other holder of
            // that same instance.
            Messenger.Default.Register<SettingModel>(this, "SiliconRFSetInfo", msg =>
            {
                Setting = msg;
            });
        }

        private RelayCommand saveSetCommand;
        /// <summary>
        /// 保存
        /// </summary>
        public RelayCommand SaveSetCommand
        {
            get
            {
                // If nothing was assigned through the setter, each read builds and returns a fresh
                // RelayCommand wrapping SaveSet.
                if (saveSetCommand == null)
                {
                    return new RelayCommand(SaveSet);
                }
                return saveSetCommand;
            }
            set
            {
                saveSetCommand = value;
            }
        }

        private RelayCommand cancelCommand;
        /// <summary>
        /// 取消
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    return new RelayCommand(Cancel);
                }
                return cancelCommand;
            }
            set
            {
                cancelCommand = value;
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        private void SaveSet()
        {
            // A new list replaces any earlier one, so each save rebuilds the mapping from scratch
            // rather than appending to it.
            Setting.ListRFport2Com = new List<RFport2Com>();
            // A port is added only when both its COM value and its Honst value are non-null and
            // non-empty. For example, with ItestCom1 "COM3" and SiliconHonst1 set, but
            // SiliconHonst2 empty, the list ends up with one entry: RF1 on COM3.
            if(!string.IsNullOrEmpty(setting.ItestCom1) && !string.IsNullOrEmpty(Setting.SiliconHonst1))
            {
                RFport2Com rf = new RFport2Com();
                rf.COMnum = setting.ItestCom1;
                rf.Honst = Setting.SiliconHonst1;
                // The RF label depends on the slot, not on position in the list: pair 3 always
                // yields "RF3", even when slots 1 and 2 were skipped.
                rf.RFport = "RF1";
                Setting.ListRFport2Com.Add(rf);
            }
            if (!string.IsNullOrEmpty(setting.ItestCom2) && !string.IsNullOrEmpty(Setting.SiliconHonst2))
            {
                RFport2Com rf = new RFport2Com();
                rf.COMnum = setting.ItestCom2;
                rf.Honst = Setting.SiliconHonst2;
                rf.RFport = "RF2";
                Setting.ListRFport2Com.Add(rf);
            }
            if (!string.IsNullOrEmpty(setting.ItestCom3) && !string.IsNullOrEmpty(Setting.SiliconHonst3))
            {
                RFport2Com rf = new RFport2Com();
                rf.COMnum = setting.ItestCom3;
                rf.Honst = Setting.SiliconHonst3;
                rf.RFport = "RF3";
                Setting.ListRFport2Com.Add(rf);
            }
            if (!string.IsNullOrEmpty(setting.ItestCom4) && !string.IsNullOrEmpty(Setting.SiliconHonst4))
            {
                RFport2Com rf = new RFport2Com();
                rf.COMnum = setting.ItestCom4;
                rf.Honst = Setting.SiliconHonst4;
                rf.RFport = "RF4";
                Setting.ListRFport2Com.Add(rf);
            }
        }
        /// <summary>
        /// 取消
        /// </summary>
        private void Cancel()
        {

        }
    }
}
