/*
 * Lets the user pair up to two serial ports with the RF1 and RF2 ports and sends the resulting
 * pairs under "RFportMatchInfo", where SettingViewModel copies them into its ListRFport2Com. The
 * constructor fills the RF list and a snapshot of the serial ports present at that moment. It also
 * registers for "RFportMatch" to receive a clone of the current settings. SaveSet builds the pairs
 * from the four combo box selections rather than from the received Setting.
 */
namespace EvriVan.ViewModel
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using EvriVan.Help;
    using EvriVan.Model;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO.Ports;
    using EldaVex;

    public class RFportMatchViewModel : ViewModelBase
    {
        // Fields
        private SettingModel setting;
        private ComboboxInfoModel m_combboxItemCOM_1;
        private ComboboxInfoModel m_combboxItemCOM_2;
        private ComboboxInfoModel m_combboxItemRF_1;
        private ComboboxInfoModel m_combboxItemRF_2;
        public ObservableCollection<ComboboxInfoModel> m_ListCOMport;
        public ObservableCollection<ComboboxInfoModel> m_ListRFport;
        private RelayCommand saveSetCommand;
        private RelayCommand cancelCommand;

        // Methods
        public RFportMatchViewModel()
        {
            this.Setting = new SettingModel();
            this.ListCOMport = new ObservableCollection<ComboboxInfoModel>();
            this.ListRFport = new ObservableCollection<ComboboxInfoModel>();
            // The RF entries are fixed: keys 1 and 2 with the texts "RF1" and "RF2".
            for (int i = 0; i < 2; i++)
            {
                ComboboxInfoModel item = new ComboboxInfoModel
                {
                    Key = i + 1,
                    Text = "RF" + ((i + 1)).ToString()
                };
                this.ListRFport.Add(item);
            }
            // COM keys count up from 1 in the order GetPortNames returns the ports, so COM3 and
            // COM7 get keys 1 and 2. Ports attached later are not listed until a new instance is
            // built.
            int key = 0;
            foreach (string str in SerialPort.GetPortNames())
            {
                ComboboxInfoModel model2 = new ComboboxInfoModel
                {
                    Key = ++key,
                    Text = str
                };
                this.ListCOMport.Add(model2);
            }
            Messenger.Default.Register<SettingModel>(this, "RFportMatch", delegate (SettingModel msg) {
                // A clone is kept, so edits here do not touch the sender's SettingModel. Only the
                // pairs sent by SaveSet reach the sender.
                this.Setting = msg.Clone<SettingModel>();
            });
        }

        /// <summary>
        /// Cancel has no body; because Setting is a clone, the sender changes only if SaveSet ran.
        /// </summary>
        private void Cancel()
        {
        }

        private void SaveSet()
        {
            // The list is replaced on each save, so pairs from an earlier save are dropped unless
            // they are selected again.
            this.Setting.ListRFport2Com = new List<RFport2Com>();
            // A pair is added only when both its COM and its RF selection are set; a half-filled
            // row is skipped without a message.
            if ((this.CombboxItemCOM_1 != null) && (this.CombboxItemRF_1 != null))
            {
                RFport2Com item = new RFport2Com
                {
                    COMnum = this.CombboxItemCOM_1.Text,
                    RFport = this.CombboxItemRF_1.Text
                };
                this.Setting.ListRFport2Com.Add(item);
            }
            if ((this.CombboxItemCOM_2 != null) && (this.CombboxItemRF_2 != null))
            {
                RFport2Com com2 = new RFport2Com
                {
                    COMnum = this.CombboxItemCOM_2.Text,
                    RFport = this.CombboxItemRF_2.Text
                };
                // The second pair is skipped when Contains reports an equal entry, which depends
                // on how RFport2Com defines equality.
                if (!this.Setting.ListRFport2Com.Contains(com2))
                {
                    this.Setting.ListRFport2Com.Add(com2);
                }
            }
            // The list is sent even when it is empty, and the receiver then replaces its pairs
            // with an empty list.
            Messenger.Default.Send<List<RFport2Com>>(this.Setting.ListRFport2Com, "RFportMatchInfo");
        }

        // Properties
        public SettingModel Setting
        {
            get
            {
                return this.setting;
            }
            set
            {
                this.setting = value;
                base.RaisePropertyChanged<SettingModel>(() => this.Setting);
            }
        }

        public ComboboxInfoModel CombboxItemCOM_1
        {
            get
            {
                return this.m_combboxItemCOM_1;
            }
            set
            {
                this.m_combboxItemCOM_1 = value;
                base.RaisePropertyChanged<ComboboxInfoModel>(() => this.CombboxItemCOM_1);
            }
        }

        public ComboboxInfoModel CombboxItemCOM_2
        {
            get
            {
                return this.m_combboxItemCOM_2;
            }
            set
            {
                this.m_combboxItemCOM_2 = value;
                base.RaisePropertyChanged<ComboboxInfoModel>(() => this.CombboxItemCOM_2);
            }
        }

        public ComboboxInfoModel CombboxItemRF_1
        {
            get
            {
                return this.m_combboxItemRF_1;
            }
            set
            {
                this.m_combboxItemRF_1 = value;
                base.RaisePropertyChanged<ComboboxInfoModel>(() => this.CombboxItemRF_1);
            }
        }

        public ComboboxInfoModel CombboxItemRF_2
        {
            get
            {
                return this.m_combboxItemRF_2;
            }
            set
            {
                this.m_combboxItemRF_2 = value;
                base.RaisePropertyChanged<ComboboxInfoModel>(() => this.CombboxItemRF_2);
            }
        }

        public ObservableCollection<ComboboxInfoModel> ListCOMport
        {
            get
            {
                return this.m_ListCOMport;
            }
            set
            {
                this.m_ListCOMport = value;
                base.RaisePropertyChanged<ObservableCollection<ComboboxInfoModel>>(() => this.ListCOMport);
            }
        }

        public ObservableCollection<ComboboxInfoModel> ListRFport
        {
            get
            {
                return this.m_ListRFport;
            }
            set
            {
                this.m_ListRFport = value;
                base.RaisePropertyChanged<ObservableCollection<ComboboxInfoModel>>(() => this.ListRFport);
            }
        }

        public RelayCommand SaveSetCommand
        {
            get
            {
                // When no command was assigned through the setter, each read builds a new
                // RelayCommand; CancelCommand works the same way.
                return (this.saveSetCommand ?? new RelayCommand(delegate {
                    this.SaveSet();
                }, false));
            }
            set
            {
                this.saveSetCommand = value;
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return (this.cancelCommand ?? new RelayCommand(delegate {
                    this.Cancel();
                }, false));
            }
            set
            {
                this.cancelCommand = value;
            }
        }
    }
}
