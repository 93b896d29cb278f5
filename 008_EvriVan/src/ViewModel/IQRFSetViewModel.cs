/*
 * Backs a settings dialog that pairs up to two serial ports with RF ports and stores the result in
 * a shared SettingModel. The constructor fills the COM list from the ports the machine reports and
 * the RF list with two fixed entries. It then subscribes to SettingModel messages tagged
 * "IQRFSetInfo", and each message replaces Setting and decides whether the gold-plate field is
 * editable. When SaveSetCommand runs, SaveSet rebuilds Setting.ListRFport2Com from the IQCom/IQRF
 * pairs. Setting must arrive by message before saving, or the default model made in the
 * constructor is what gets written.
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
    public class IQRFSetViewModel : ViewModelBase
    {
        private SettingModel setting;
        private ComboboxInfoModel m_combboxItemCOM_1;
        private ComboboxInfoModel m_combboxItemCOM_2;
        private ComboboxInfoModel m_combboxItemRF_1;
        private ComboboxInfoModel m_combboxItemRF_2;
        public ObservableCollection<ComboboxInfoModel> m_ListCOMport;
        public ObservableCollection<ComboboxInfoModel> m_ListRFport;
        private bool isGoldPlateEnabled;
        private RelayCommand saveSetCommand;
        private RelayCommand cancelCommand;

        /// <summary>
        /// Replacing Setting raises a change notice, so every view binding into the model re-reads
        /// from the new instance.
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

        public ComboboxInfoModel CombboxItemRF_1
        {
            get
            {
                return m_combboxItemRF_1;
            }
            set
            {
                m_combboxItemRF_1 = value;
                RaisePropertyChanged(() => CombboxItemRF_1);
            }
        }

        public ComboboxInfoModel CombboxItemRF_2
        {
            get
            {
                return m_combboxItemRF_2;
            }
            set
            {
                m_combboxItemRF_2 = value;
                RaisePropertyChanged(() => CombboxItemRF_2);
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

        public IQRFSetViewModel()
        {
            Setting = new SettingModel();
            ListCOMport = new ObservableCollection<ComboboxInfoModel>();
            ListRFport = new ObservableCollection<ComboboxInfoModel>();
            // Builds two fixed RF choices with 1-based keys: Key 1 "RF1" and Key 2 "RF2".
            for (int i = 0; i < 2; i++)
            {
                ComboboxInfoModel comboxItem = new ComboboxInfoModel();
                comboxItem.Key = i + 1;
                comboxItem.Text = "RF" + (i + 1);
                ListRFport.Add(comboxItem);
            }
            // COM keys count from 1 in the order GetPortNames returns them, e.g. {"COM3","COM5"}
            // gives Key 1 "COM3" and Key 2 "COM5". The ports are read once, so ports plugged in
            // later are missing until a new instance is built.
            int cnt = 0;
            foreach (string portName in SerialPort.GetPortNames())
            {
                ComboboxInfoModel comboxItem = new ComboboxInfoModel();
                comboxItem.Key = ++cnt;
                comboxItem.Text = portName;
                ListCOMport.Add(comboxItem);
            }
            // The token means only sends made with "IQRFSetInfo" reach this handler. The final
            // false means subclasses of SettingModel sent on it are not received. A finished
            // product has its gold-plate serial blanked on the incoming object and the field
            // locked; any other test object unlocks it. Setting is assigned last, so the view
            // reads the already adjusted model.
            Messenger.Default.Register<SettingModel>(this, "IQRFSetInfo", msg =>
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
        /// If nothing was assigned through the setter, each read builds a fresh RelayCommand around
        /// SaveSet instead of caching one.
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
        /// Recreates the mapping list on every save, so earlier pairs are dropped and only the
        /// current fields count. A pair is kept only when both its COM and RF text are non-empty.
        /// For example, IQCom1 "COM3" and IQRF1 "RF1" with an empty IQCom2 yields one entry, (COM3,
        /// RF1).
        /// </summary>
        private void SaveSet()
        {
            Setting.ListRFport2Com = new List<RFport2Com>();
            if (!string.IsNullOrEmpty(Setting.IQCom1) && !string.IsNullOrEmpty(Setting.IQRF1))
            {
                RFport2Com corder = new RFport2Com();
                corder.COMnum = Setting.IQCom1;
                corder.RFport = Setting.IQRF1;
                Setting.ListRFport2Com.Add(corder);
            }
            if (!string.IsNullOrEmpty(Setting.IQCom2) && !string.IsNullOrEmpty(Setting.IQRF2))
            {
                RFport2Com corder = new RFport2Com();
                corder.COMnum = Setting.IQCom2;
                corder.RFport = Setting.IQRF2;
                // The second pair is skipped if the list already holds an equal entry. That test
                // uses RFport2Com's equality, which is reference-based unless that type overrides
                // it.
                if (!Setting.ListRFport2Com.Contains(corder))
                {
                    Setting.ListRFport2Com.Add(corder);
                }
            }
        }

        /// <summary>
        /// Runs through CancelCommand and changes nothing, so edits that bindings already pushed
        /// into Setting stay in place.
        /// </summary>
        private void Cancel()
        {
        }
    }
}
