/*
 * Backs a settings view that pairs tester serial ports with RF port labels. At construction it
 * fills two option lists, one with eight fixed RF entries and one with the COM ports the machine
 * reports, and subscribes to SettingModel messages sent with the token "ItestRFSetInfo". Each such
 * message replaces Setting and turns gold-plate input on or off depending on the RF test object.
 * The view edits that shared Setting, and the save command turns its eight COM/RF string pairs
 * into Setting.ListRFport2Com. Until a message arrives, a save works on the blank SettingModel
 * made in the constructor.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using EvriVan.Model;
using EldaVex;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;

namespace EvriVan.ViewModel
{
    /// <summary>
    /// 射频配置界面
    /// </summary>
    public class ItestRFSetViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for Setting; SaveSet reads it directly and reaches the same object as the
        /// property.
        /// </summary>
        private SettingModel setting;
        /// <summary>
        /// 配置信息
        /// </summary>
        public SettingModel Setting { get => setting; set { setting = value; RaisePropertyChanged(() => Setting); } }

        private ItestRFSetModel itestSet;
        public ItestRFSetModel ItestSet { get => itestSet; set { itestSet = value; RaisePropertyChanged(() => ItestSet); } }


        /// <summary>
        /// Selected-item holders for the four COM combo boxes; each setter raises change
        /// notification so bound controls refresh.
        /// </summary>
        private ComboboxInfoModel m_combboxItemCOM_1;
        public ComboboxInfoModel CombboxItemCOM_1 { get { return m_combboxItemCOM_1; } set { m_combboxItemCOM_1 = value; RaisePropertyChanged(() => CombboxItemCOM_1); } }

        private ComboboxInfoModel m_combboxItemCOM_2;
        public ComboboxInfoModel CombboxItemCOM_2 { get { return m_combboxItemCOM_2; } set { m_combboxItemCOM_2 = value; RaisePropertyChanged(() => CombboxItemCOM_2); } }

        private ComboboxInfoModel m_combboxItemCOM_3;
        public ComboboxInfoModel CombboxItemCOM_3 { get { return m_combboxItemCOM_3; } set { m_combboxItemCOM_3 = value; RaisePropertyChanged(() => CombboxItemCOM_3); } }

        private ComboboxInfoModel m_combboxItemCOM_4;
        public ComboboxInfoModel CombboxItemCOM_4 { get { return m_combboxItemCOM_4; } set { m_combboxItemCOM_4 = value; RaisePropertyChanged(() => CombboxItemCOM_4); } }
        

        /// <summary>
        /// Selected-item holders for the four RF combo boxes, following the same notify-on-set
        /// pattern as the COM ones.
        /// </summary>
        private ComboboxInfoModel m_combboxItemRF_1;
        public ComboboxInfoModel CombboxItemRF_1 { get { return m_combboxItemRF_1; } set { m_combboxItemRF_1 = value; RaisePropertyChanged(() => CombboxItemRF_1); } }

        private ComboboxInfoModel m_combboxItemRF_2;
        public ComboboxInfoModel CombboxItemRF_2 { get { return m_combboxItemRF_2; } set { m_combboxItemRF_2 = value; RaisePropertyChanged(() => CombboxItemRF_2); } }

        private ComboboxInfoModel m_combboxItemRF_3;
        public ComboboxInfoModel CombboxItemRF_3 { get { return m_combboxItemRF_3; } set { m_combboxItemRF_3 = value; RaisePropertyChanged(() => CombboxItemRF_3); } }

        private ComboboxInfoModel m_combboxItemRF_4;
        public ComboboxInfoModel CombboxItemRF_4 { get { return m_combboxItemRF_4; } set { m_combboxItemRF_4 = value; RaisePropertyChanged(() => CombboxItemRF_4); } }

        //作为数据源主动申明

        /// <summary>
        /// COM串口
        /// </summary>
        public ObservableCollection<ComboboxInfoModel> m_ListCOMport;

        /// <summary>
        /// Assign through this property rather than the public field above, because only the
        /// property setter tells the view that the collection was replaced.
        /// </summary>
        public ObservableCollection<ComboboxInfoModel> ListCOMport { get => m_ListCOMport; set { m_ListCOMport = value; RaisePropertyChanged(() => ListCOMport); } }
        /// <summary>
        /// 射频选项
        /// </summary>
        public ObservableCollection<ComboboxInfoModel> m_ListRFport;
        /// <summary>
        /// 射频串口
        /// </summary>
        public ObservableCollection<ComboboxInfoModel> ListRFport { get => m_ListRFport; set { m_ListRFport = value; RaisePropertyChanged(() => ListRFport); } }

        /// <summary>
        /// Changed only by the message handler in the constructor, so it reflects the last received
        /// SettingModel.
        /// </summary>
        private bool isGoldPlateEnabled;
        /// <summary>
        /// 是否启用金板
        /// </summary>
        public bool IsGoldPlateEnabled { get => isGoldPlateEnabled; set { isGoldPlateEnabled = value; RaisePropertyChanged(() => IsGoldPlateEnabled); } }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ItestRFSetViewModel()
        {
            // Created up front so bindings have a non-null object before any "ItestRFSetInfo"
            // message replaces it.
            Setting = new SettingModel();
            ListCOMport = new ObservableCollection<ComboboxInfoModel>();
            ListRFport = new ObservableCollection<ComboboxInfoModel>();

            //获取当前系统串口
            string[] portArray = SerialPort.GetPortNames();
            int i;

            // Builds a fixed list of eight RF choices with Keys 1 to 8 and Texts "RF1" to "RF8",
            // matching the eight slot pairs that SaveSet reads.
            for (int j = 0; j < 8; j++)
            {
                ComboboxInfoModel cModel = new ComboboxInfoModel();
                cModel.Key = j + 1;
                cModel.Text = "RF" + (j + 1); ;
                ListRFport.Add(cModel);
            }

            // Key numbering for COM entries starts again at 1, separately from the RF keys.
            i = 0;
            foreach (var item in portArray)
            {
                ComboboxInfoModel cModel = new ComboboxInfoModel();
                // Pre-increment gives 1-based keys in the order GetPortNames returned them; ports
                // {"COM3","COM5"} become Key 1 "COM3" and Key 2 "COM5". No ports leaves the list
                // empty, and the list is not refreshed after construction.
                cModel.Key = ++i;
                cModel.Text = item;
                ListCOMport.Add(cModel);
            }
            //注册接受消息
            Messenger.Default.Register<SettingModel>(this, "ItestRFSetInfo", (msg) =>
            {
                // For the rkTester object the gold-plate serial is cleared on the incoming message
                // before it becomes Setting, so that object carries an empty GoldPlateSN; any
                // other test object re-enables gold-plate input.
                if (msg.RFInstrumentTestObject.Key.Equals(TestObject.rkTester))
                {
                    msg.GoldPlateSN = "";
                    IsGoldPlateEnabled = false;
                }
                else
                {
                    IsGoldPlateEnabled = true;
                }
                // Replaces the edited object with the received one, so later view edits and saves
                // act on the message's SettingModel instead of the one made in the constructor.
                Setting = msg;
            });
        }


        /// <summary>
        /// The getter returns the assigned command when there is one, and otherwise a RelayCommand
        /// that runs SaveSet.
        /// </summary>
        private RelayCommand saveSetCommand;
        /// <summary>
        /// 保存配置
        /// </summary>
        public RelayCommand SaveSetCommand { get => saveSetCommand ?? (new RelayCommand(SaveSet)); set => saveSetCommand = value; }

        private RelayCommand cancelCommand;
        /// <summary>
        /// 撤销更改
        /// </summary>
        public RelayCommand CancelCommand { get => cancelCommand ?? (new RelayCommand(Cancel)); set => cancelCommand = value; }

        /// <summary>
        /// 保存配置
        /// </summary>
        private void SaveSet()
        {
            // The mapping list is rebuilt from scratch on each save, so pairs cleared in the view
            // since the last save do not survive.
            Setting.ListRFport2Com = new List<RFport2Com>();
            // A slot is kept only when both its COM and RF strings are non-empty. With ItestCom1
            // "COM3", ItestRF1 "RF2" and ItestCom2 "COM4" but ItestRF2 empty, only the first pair
            // is added.
            if (!string.IsNullOrEmpty(setting.ItestCom1) && !string.IsNullOrEmpty(setting.ItestRF1))
            {
                RFport2Com RF1 = new RFport2Com();
                RF1.COMnum = setting.ItestCom1;
                RF1.RFport = setting.ItestRF1;
                // The Contains check uses RFport2Com's own equality to keep an entry from being
                // added twice; the seven blocks below repeat this check for slots 2 to 8.
                if (!Setting.ListRFport2Com.Contains(RF1))
                {
                    Setting.ListRFport2Com.Add(RF1);
                }
            }
            if (!string.IsNullOrEmpty(setting.ItestCom2) && !string.IsNullOrEmpty(setting.ItestRF2))
            {
                RFport2Com RF2 = new RFport2Com();
                RF2.COMnum = setting.ItestCom2;
                RF2.RFport = setting.ItestRF2;
                if (!Setting.ListRFport2Com.Contains(RF2))
                {
                    Setting.ListRFport2Com.Add(RF2);
                }
            }
            if (!string.IsNullOrEmpty(setting.ItestCom3) && !string.IsNullOrEmpty(setting.ItestRF3))
            {
                RFport2Com RF3 = new RFport2Com();
                RF3.COMnum = setting.ItestCom3;
                RF3.RFport = setting.ItestRF3;
                if (!Setting.ListRFport2Com.Contains(RF3))
                {
                    Setting.ListRFport2Com.Add(RF3);
                }
            }
            if (!string.IsNullOrEmpty(setting.ItestCom4) && !string.IsNullOrEmpty(setting.ItestRF4))
            {
                RFport2Com RF4 = new RFport2Com();
                RF4.COMnum = setting.ItestCom4;
                RF4.RFport = setting.ItestRF4;
                if (!Setting.ListRFport2Com.Contains(RF4))
                {
                    Setting.ListRFport2Com.Add(RF4);
                }
            }
            if (!string.IsNullOrEmpty(setting.ItestCom5) && !string.IsNullOrEmpty(setting.ItestRF5))
            {
                RFport2Com RF5 = new RFport2Com();
                RF5.COMnum = setting.ItestCom5;
                RF5.RFport = setting.ItestRF5;
                if (!Setting.ListRFport2Com.Contains(RF5))
                {
                    Setting.ListRFport2Com.Add(RF5);
                }
            }
            if (!string.IsNullOrEmpty(setting.ItestCom6) && !string.IsNullOrEmpty(setting.ItestRF6))
            {
                RFport2Com RF6 = new RFport2Com();
                RF6.COMnum = setting.ItestCom6;
                RF6.RFport = setting.ItestRF6;
                if (!Setting.ListRFport2Com.Contains(RF6))
                {
                    Setting.ListRFport2Com.Add(RF6);
                }
            }
            if (!string.IsNullOrEmpty(setting.ItestCom7) && !string.IsNullOrEmpty(setting.ItestRF7))
            {
                RFport2Com RF7 = new RFport2Com();
                RF7.COMnum = setting.ItestCom7;
                RF7.RFport = setting.ItestRF7;
                if (!Setting.ListRFport2Com.Contains(RF7))
                {
                    Setting.ListRFport2Com.Add(RF7);
                }
            }
            // Slot 8 is the last pair; entries end up in slot order 1 to 8, with unfilled slots
            // skipped rather than left as gaps.
            if (!string.IsNullOrEmpty(setting.ItestCom8) && !string.IsNullOrEmpty(setting.ItestRF8))
            {
                RFport2Com RF8 = new RFport2Com();
                RF8.COMnum = setting.ItestCom8;
                RF8.RFport = setting.ItestRF8;
                if (!Setting.ListRFport2Com.Contains(RF8))
                {
                    Setting.ListRFport2Com.Add(RF8);
                }
            }
        }
            

        /// <summary>
        /// 撤销更改
        /// </summary>
        private void Cancel()
        {

        }
    }
}
