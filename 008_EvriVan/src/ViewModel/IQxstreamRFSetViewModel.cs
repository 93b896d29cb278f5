/*
 * Backs a settings dialog that assigns up to four serial ports to the fixed RF slots RF1 to RF4
 * and stores the result in a shared SettingModel. The constructor lists the machine's serial ports
 * and registers for SettingModel messages tagged "IQxstreamRFSetInfo". Each message becomes
 * Setting and decides whether the gold-plate field is editable. The ItestCom fields of Setting
 * hold the chosen ports, and SaveSetCommand turns them into Setting.ListRFport2Com. Each RF port
 * is implied by its slot number rather than picked, and ListRFport is created here but gets no
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using EvriVan.Model;
using System.IO.Ports;
using EldaVex;

namespace EvriVan.ViewModel
{
    public class IQxstreamRFSetViewModel : ViewModelBase
    {
        private SettingModel setting;
        private IQxstreamRFSetViewModel iqxstreamSet;
        private ComboboxInfoModel m_combboxItemCOM_1;
        private ComboboxInfoModel m_combboxItemCOM_2;
        private ComboboxInfoModel m_combboxItemCOM_3;
        private ComboboxInfoModel m_combboxItemCOM_4;
        public ObservableCollection<ComboboxInfoModel> m_ListCOMport;
        public ObservableCollection<ComboboxInfoModel> m_ListRFport;
        private bool isGoldPlateEnabled;
        private RelayCommand saveSetCommand;
        private RelayCommand cancelCommand;

        /// <summary>
        /// Replacing Setting raises a change notice, so bindings into the model switch to the new
        /// instance.
        /// </summary>
        public SettingModel Setting
        {
            get
            {
                return setting;
            }
            set
            {
                setting = value;
                RaisePropertyChanged(() => Setting);
            }
        }

        public IQxstreamRFSetViewModel IQxstreamSet
        {
            get
            {
                return iqxstreamSet;
            }
            set
            {
                iqxstreamSet = value;
                RaisePropertyChanged(() => IQxstreamSet);
            }
        }

        public ComboboxInfoModel CombboxItemCOM_1
        {
            get
            {
                return m_combboxItemCOM_1;
            }
            set
            {
                m_combboxItemCOM_1 = value;
                RaisePropertyChanged(() => CombboxItemCOM_1);
            }
        }

        public ComboboxInfoModel CombboxItemCOM_2
        {
            get
            {
                return m_combboxItemCOM_2;
            }
            set
            {
                m_combboxItemCOM_2 = value;
                RaisePropertyChanged(() => CombboxItemCOM_2);
            }
        }

        public ComboboxInfoModel CombboxItemCOM_3
        {
            get
            {
                return m_combboxItemCOM_3;
            }
            set
            {
                m_combboxItemCOM_3 = value;
                RaisePropertyChanged(() => CombboxItemCOM_3);
            }
        }

        public ComboboxInfoModel CombboxItemCOM_4
        {
            get
            {
                return m_combboxItemCOM_4;
            }
            set
            {
                m_combboxItemCOM_4 = value;
                RaisePropertyChanged(() => CombboxItemCOM_4);
            }
        }

        public ObservableCollection<ComboboxInfoModel> ListCOMport
        {
            get
            {
                return m_ListCOMport;
            }
            set
            {
                m_ListCOMport = value;
                RaisePropertyChanged(() => ListCOMport);
            }
        }

        public ObservableCollection<ComboboxInfoModel> ListRFport
        {
            get
            {
                return m_ListRFport;
            }
            set
            {
                m_ListRFport = value;
                RaisePropertyChanged(() => ListRFport);
            }
        }

        /// <summary>
        /// Controls whether the gold-plate serial can be edited; within this class only the message
        /// handler sets it.
        /// </summary>
        public bool IsGoldPlateEnabled
        {
            get
            {
                return isGoldPlateEnabled;
            }
            set
            {
                isGoldPlateEnabled = value;
                RaisePropertyChanged(() => IsGoldPlateEnabled);
            }
        }

        public IQxstreamRFSetViewModel()
        {
            Setting = new SettingModel();
            ListCOMport = new ObservableCollection<ComboboxInfoModel>();
            ListRFport = new ObservableCollection<ComboboxInfoModel>();
            // Port names are read once at construction. Keys count from 1 in the order returned,
            // so {"COM1","COM4"} gives Key 1 "COM1" and Key 2 "COM4".
            string[] portNames = SerialPort.GetPortNames();
            //可用端口名称
            int count = 0;
            foreach (string portName in portNames)
            {
                ComboboxInfoModel comboxItem = new ComboboxInfoModel();
                comboxItem.Key = ++count;
                comboxItem.Text = portName;
                ListCOMport.Add(comboxItem);
            }
            // Only sends made with the "IQxstreamRFSetInfo" token arrive here, and the final false
            // excludes SettingModel subclasses. A finished product gets its gold-plate serial
            // blanked on the incoming object and the field locked; other test objects unlock it.
            // Setting is assigned after that adjustment, so the view shows the adjusted model.
            Messenger.Default.Register<SettingModel>(this, "IQxstreamRFSetInfo", msg =>
            {
                if (msg.RFInstrumentTestObject.Key.Equals(TestObject.FinishedProduct))
                {
                    msg.GoldPlateSN = "";
                    IsGoldPlateEnabled = false;
                }
                else
                {
                    IsGoldPlateEnabled = true;
                }
                Setting = msg;
            }, false);
        }

        /// <summary>
        /// If nothing was assigned through the setter, each read returns a new RelayCommand
        /// wrapping SaveSet.
        /// </summary>
        public RelayCommand SaveSetCommand
        {
            get
            {
                if (saveSetCommand == null)
                    return new RelayCommand(SaveSet, false);
                return saveSetCommand;
            }
            set
            {
                saveSetCommand = value;
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                    return new RelayCommand(Cancel, false);
                return cancelCommand;
            }
            set
            {
                cancelCommand = value;
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch on each save. Each non-empty ItestCom field maps to the
        /// RF port with the same slot number. For example, ItestCom1 "COM3" and ItestCom3 "COM7"
        /// with the others empty give [(COM3, RF1), (COM7, RF3)]. Empty slots are skipped and leave
        /// no placeholder entry.
        /// </summary>
        private void SaveSet()
        {
            Setting.ListRFport2Com = new List<RFport2Com>();
            // The lowercase field and the Setting property hold the same object, so these reads
            // see the values the view bound into Setting.
            if (!string.IsNullOrEmpty(setting.ItestCom1))
            {
                RFport2Com corder = new RFport2Com();
                corder.COMnum = setting.ItestCom1;
                corder.RFport = "RF1";
                // Each slot writes a different RF name, so the same COM port chosen in two slots
                // still yields two entries unless RFport2Com's equality ignores RFport.
                if (!Setting.ListRFport2Com.Contains(corder))
                {
                    Setting.ListRFport2Com.Add(corder);
                }
            }
            if (!string.IsNullOrEmpty(setting.ItestCom2))
            {
                RFport2Com corder = new RFport2Com();
                corder.COMnum = setting.ItestCom2;
                corder.RFport = "RF2";
                if (!Setting.ListRFport2Com.Contains(corder))
                {
                    Setting.ListRFport2Com.Add(corder);
                }
            }
            if (!string.IsNullOrEmpty(setting.ItestCom3))
            {
                RFport2Com corder = new RFport2Com();
                corder.COMnum = setting.ItestCom3;
                corder.RFport = "RF3";
                if (!Setting.ListRFport2Com.Contains(corder))
                {
                    Setting.ListRFport2Com.Add(corder);
                }
            }
            // The fourth slot follows the same rule as the first three and always maps to "RF4".
            if (!string.IsNullOrEmpty(setting.ItestCom4))
            {
                RFport2Com corder = new RFport2Com();
                corder.COMnum = setting.ItestCom4;
                corder.RFport = "RF4";
                if (!Setting.ListRFport2Com.Contains(corder))
                {
                    Setting.ListRFport2Com.Add(corder);
                }
            }
        }

        /// <summary>
        /// Runs through CancelCommand and changes nothing, so values already bound into Setting
        /// remain as edited.
        /// </summary>
        private void Cancel()
        {
        }
    }
}
