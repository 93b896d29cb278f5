/*
 * Holds the editable application settings, checks them, writes them as XML to the path from
 * FilePathHelp.SettingIniPath and then broadcasts the saved object under "GetSetData". Settings,
 * token info and RF-port pairs arrive through Messenger tokens registered in the constructor.
 * Instrument and pinboard sub-dialogs open modally after their view model is built and the current
 * Setting is sent to it. The pinboard dialog edits this same object, while Cancel replaces it by
 * reloading from the file.
 */
namespace EvriVan.ViewModel
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using EvriVan.Help;
    using EvriVan.Model;
    using EvriVan.View;
    using Panuon.UI.Silver;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Ports;
    using System.Windows.Forms;
    using EldaVex;

    public class SettingViewModel : ViewModelBase
    {
        #region 字段
        private SettingModel setting = null;
        private TokenInfoModel tokenInfo = null;
        /// <summary>
        /// Bound enable flag, set to the opposite of TokenInfo.ShowOrderMsg whenever non-null token
        /// info arrives.
        /// </summary>
        private bool isEnabled;
        private RelayCommand saveSetCommand;
        private RelayCommand cancelCommand;

        private RelayCommand tcpConnectCommand;
        private RelayCommand instrumentSettingCommand;
        private RelayCommand selectFileCommand;
        private RelayCommand autoPinboardSettingCommand;

        #endregion

        #region 属性

        public SettingModel Setting
        {
            get { return setting; }
            set { setting = value; RaisePropertyChanged<SettingModel>(() => Setting); }
        }
        public TokenInfoModel TokenInfo
        {
            get { return tokenInfo; }
            set { tokenInfo = value; RaisePropertyChanged(() => TokenInfo); }
        }
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; RaisePropertyChanged(() => IsEnabled); }
        }
        #endregion

        #region 构造函数

        public SettingViewModel()
        {
            // Any exception during registration or folder creation is caught and ignored: the
            // remaining steps are skipped, but the object is still constructed.
            try
            {
                // Defaults are set first, so bindings have an object before any "Setting" message
                // arrives.
                Setting = new SettingModel();
                Messenger.Default.Register<SettingModel>(this, "Setting", (msg) =>
                {
                    // Stored as a clone, so edits stay in this view model until SaveSet broadcasts
                    // them.
                    Setting = msg.Clone<SettingModel>();
                });
                Messenger.Default.Register<TokenInfoModel>(this, "SetTokenInfo", (msg) =>
                {
                    // A null message clears TokenInfo but leaves IsEnabled at its previous value.
                    TokenInfo = msg == null ? null : msg.Clone<TokenInfoModel>();
                    if (TokenInfo != null)
                    {
                        IsEnabled = !TokenInfo.ShowOrderMsg;
                    }
                });
                Messenger.Default.Register<List<RFport2Com>>(this, "RFportMatchInfo", (msg) =>
                {
                    // Pairs from RFportMatchViewModel replace the current list; the items are the
                    // sent objects themselves, and an empty message leaves the list empty.
                    Setting.ListRFport2Com = new List<RFport2Com>();
                    foreach (RFport2Com item in msg)
                    {
                        Setting.ListRFport2Com.Add(item);
                    }
                });

                // Creates the Calrebex folder and its SYLEVEX subfolder under the user's
                // ApplicationData folder when they are absent.
                if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Calrebex"))
                {
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Calrebex");
                }
                if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Calrebex\\SYLEVEX"))
                {
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Calrebex\\SYLEVEX");
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region 命令
        /// <summary>
        /// 保存配置命令
        /// </summary>
        public RelayCommand SaveSetCommand
        {
            get
            {
                // When no command was assigned through the setter, each read builds a new
                // RelayCommand; every command property below follows the same pattern.
                return saveSetCommand == null ? new RelayCommand(() => SaveSet()) : saveSetCommand;
            }
            set
            {
                saveSetCommand = value;
            }
        }
        /// <summary>
        /// 取消配置命令
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                return cancelCommand == null ? new RelayCommand(() => Cancel()) : cancelCommand;
            }
            set
            {
                cancelCommand = value;
            }
        }
        //tcp测试连接命令
        public RelayCommand TcpConnectCommand
        {
            get
            {
                return tcpConnectCommand == null ? new RelayCommand(() => TcpConnect()) : tcpConnectCommand;
            }
            set
            {
                tcpConnectCommand = value;
            }
        }
        /// <summary>
        /// 仪器配置窗体命令
        /// </summary>
        public RelayCommand InstrumentSettingCommand
        {
            get
            {
                return instrumentSettingCommand == null ? new RelayCommand(() => InstrumentSetForm()) : instrumentSettingCommand;
            }
            set
            {
                instrumentSettingCommand = value;
            }
        }
        /// <summary>
        /// 选择预烧录文件
        /// </summary>
        public RelayCommand SelectFileCommand 
        {
            get
            {
                return selectFileCommand == null ? new RelayCommand(() => SelectFile()) : selectFileCommand;
            }
            set
            {
                selectFileCommand = value;
            }
        }
        /// <summary>
        /// 自动化弹夹设置窗体
        /// </summary>
        public RelayCommand AutoPinboardSettingCommand
        {
            get
            {
                return autoPinboardSettingCommand == null ? new RelayCommand(AutoPinboardSetForm) : autoPinboardSettingCommand;
            }
            set
            {
                autoPinboardSettingCommand = value;
            }
        }


        #endregion

        #region 方法
        /// <summary>
        /// 选择预烧录文件
        /// </summary>
        void SelectFile()
        {
            // The single filter entry matches *.bin as well as any file. DefaultExt applies .bin
            // only to a name typed without an extension.
            OpenFileDialog ofileDialog = new OpenFileDialog
            {
                Title = "选择预烧录文件",
                Filter = "固件文件|*.bin;*.*",
                FileName = string.Empty,
                FilterIndex = 1,
                Multiselect = false,
                RestoreDirectory = true,
                DefaultExt = "bin"
            };
            // If the dialog is cancelled, the stored path is kept.
            if (ofileDialog.ShowDialog() == DialogResult.OK)
            {
                Setting.EspPreBurnFilepath = ofileDialog.FileName;
            }
        }
        /// <summary>
        /// 保存配置信息
        /// </summary>
        void SaveSet()
        {
            // Checks run in this order and stop at the first failure, and a failure saves nothing.
            // For example, QrAngleCheck on with all four angles off shows the direction error and
            // returns.
            if (Setting.QrAngleCheck && !Setting.QrAngle_0 && !Setting.QrAngle_90 && !Setting.QrAngle_180 && !Setting.QrAngle_270)
            {
                Function.BroadcastNoticeError("二维码检测方向未选", "提示", 4, Panuon.UI.Silver.MessageBoxIcon.Error);
                return;
            }
            // The lift time, IP and port are required only while automation is on. Here the port
            // is only checked for being non-empty; its number format is checked in TcpConnect.
            if (Setting.AutomationState)
            {
                if (Setting.ForcedLiftTime.IsNullOrEmpty())
                {
                    Function.BroadcastNoticeError("夹具强制抬起时间不能为空", "提示", 4, Panuon.UI.Silver.MessageBoxIcon.Error);
                    return;
                }
                if (Setting.AutomationIP.IsNullOrEmpty() || Setting.AutomationPort.IsNullOrEmpty())
                {
                    Function.BroadcastNoticeError("自动化已使能,IP及端口请输入完整", "提示", 4, Panuon.UI.Silver.MessageBoxIcon.Error);
                    return;
                }
            }
            string xmlStrSetting = Function.XmlSerialize(Setting);
            // FileMode.Create truncates any existing file, so the file holds only the latest XML
            // followed by one line break.
            var fs = new FileStream(FilePathHelp.SettingIniPath(), FileMode.Create);
            var sw = new StreamWriter(fs);
            sw.WriteLine(xmlStrSetting);
            sw.Close();
            fs.Close();

            // Sends the live Setting object rather than a copy, so receivers share it with this
            // view model.
            Messenger.Default.Send<SettingModel>(Setting, "GetSetData");
        }
        /// <summary>
        /// 取消配置
        /// </summary>
        void Cancel()
        {
            // Discards unsaved edits by reloading the file; when no file exists yet, the edits
            // stay in place.
            if (File.Exists(FilePathHelp.SettingIniPath()))
            {
                // The reload replaces the object, so a dialog still holding the old Setting
                // reference no longer changes this one.
                Setting = Function.ReadConfig<SettingModel>(FilePathHelp.SettingIniPath());
            }
        }
        /// <summary>
        /// 测试TCP连接
        /// </summary>
        void TcpConnect()
        {
            // An empty or non-numeric port is reported and the test is not run; the port must be
            // a valid number before the test is run.
            int port;
            if (!int.TryParse(this.setting.AutomationPort, out port))
            {
                Messenger.Default.Send<string>("端口格式不正确", "SettingViewShowMsg");
                return;
            }
            var parms = new Calrebex.Model.TCPClientParas() { HostName = this.setting.AutomationIP, Port = port };
            Calrebex.Module.CommunicationServer commutil = new Calrebex.Module.CommunicationServerBuilder()
                .UseTCPClient(parms)
                .Build<Calrebex.Module.CommunicationServer>();
            // The result of Start decides which message is sent, and a successful connection is
            // stopped at once, so this only probes whether the host and port can be reached.
            // Results go out as text under "SettingViewShowMsg".
            if (commutil.Start())
            {
                Messenger.Default.Send<string>("TCPClient连接成功", "SettingViewShowMsg");
                commutil.Stop();
            }
            else
            {
                Messenger.Default.Send<string>("TCPClient连接失败", "SettingViewShowMsg");
            }
        }

        void TcpConnectYTL()
        {
        }
        /// <summary>
        /// 配置仪器
        /// </summary>
        void InstrumentSetForm()
        {
            string[] myPortNames = SerialPort.GetPortNames();
            // Each mode opens its own modal dialog. The view model is built before the Send, so a
            // handler it registers in its constructor can receive the Setting. Modes that are not
            // listed open nothing.
            switch (Setting.RFInstrumentTestMode)
            {
                case RFTestMode.A_ForMCU:
                    {
                        var vmIQ = new IQRFSetViewModel();
                        Messenger.Default.Send<SettingModel>(Setting, "IQRFSetInfo");
                        new IQRFSetView()
                        {
                            DataContext = vmIQ
                        }.ShowDialog();
                        break;
                    }
                case RFTestMode.B_ForMCU:
                    {
                        var vmItest = new ItestRFSetViewModel();
                        Messenger.Default.Send<SettingModel>(Setting, "ItestRFSetInfo");
                        new ItestRFSetView()
                        {
                            DataContext = vmItest
                        }.ShowDialog();
                        break;
                    }
                // B_ForMCU2 and B_ForMCU3 open the same Itest dialog, with the same token, as
                // B_ForMCU.
                case RFTestMode.B_ForMCU2:
                    {
                        var vmItest = new ItestRFSetViewModel();
                        Messenger.Default.Send<SettingModel>(Setting, "ItestRFSetInfo");
                        new ItestRFSetView()
                        {
                            DataContext = vmItest
                        }.ShowDialog();
                        break;
                    }
                case RFTestMode.B_ForMCU3:
                    {
                        var vmItest = new ItestRFSetViewModel();
                        Messenger.Default.Send<SettingModel>(Setting, "ItestRFSetInfo");
                        new ItestRFSetView()
                        {
                            DataContext = vmItest
                        }.ShowDialog();
                        break;
                    }
                case RFTestMode.Xstream:
                    {
                        var vm = new IQxstreamRFSetViewModel();
                        Messenger.Default.Send<SettingModel>(Setting, "IQxstreamRFSetInfo");
                        new IQxstreamRFSetView()
                        {
                            DataContext = vm
                        }.ShowDialog();
                        break;
                    }
                // Both dongle modes share one dialog, and its token comes from
                // DongleRFSetViewModel.SetModelCmd.
                case RFTestMode.dongleBA_ForMCU:  //BA双模dongle
                case RFTestMode.dongleBLE_ForMCU: //BLE-dongle
                    {
                        var vmDongle = new DongleRFSetViewModel();
                        Messenger.Default.Send<SettingModel>(Setting, DongleRFSetViewModel.SetModelCmd);
                        new DongleRFSetView()
                        {
                            DataContext = vmDongle
                        }.ShowDialog();
                        break;
                    }
                case RFTestMode.IQSilicon_ForMCU:
                    {
                        var vmItest = new SiliconRFSetViewModel();
                        Messenger.Default.Send<SettingModel>(Setting, "SiliconRFSetInfo");
                        new SiliconRFSetView()
                        {
                            DataContext = vmItest
                        }.ShowDialog();
                        break;
                    }

            }
        }
        /// <summary>
        /// 配置自动化弹夹
        /// </summary>
        void AutoPinboardSetForm()
        {
            // PinboardSetViewModel registers for "AutoPinboardSetInfo" in its constructor, so it
            // must be built before the Send. It keeps this Setting reference itself, so channel
            // edits land here and reach disk only through SaveSet.
            var vmpinboard = new PinboardSetViewModel();
            Messenger.Default.Send<SettingModel>(Setting, "AutoPinboardSetInfo");
            // ShowDialog blocks until the pinboard window closes.
            new PinboardSetView()
            {
                DataContext = vmpinboard
            }.ShowDialog();
        }

        #endregion
    }
}
