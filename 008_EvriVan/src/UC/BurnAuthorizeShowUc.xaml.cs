// ReSharper disable All
using EvriVan.Help;
using EvriVan.Help.ToolingBoard;
using EvriVan.ModuleModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Model.Enum;
using EvriVan.ModuleType;
using EvriVan.ModuleType.WiFi;
using EvriVan.Style;
using System.Drawing;
using System.Windows.Media.Animation;
using EvriVan.Model.Attribute;
using EvriVan.View;
using Newtonsoft.Json;
using Calrebex.Model;
using EldaVex;
using Color = System.Drawing.Color;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using Calrebex.Module.ProtocolServer.WiFiCom;
using Calrebex.Module;
using System.ComponentModel;
using Calrebex.Module.ProtocolServer.BleCom;
using EvriVan.ModuleType.NB_IOT;
using PortBind;

namespace EvriVan.UC
{
    /// <summary>
    /// BurnAuthorizeShowUc.xaml 的交互逻辑
    /// </summary>
    public partial class BurnAuthorizeShowUc : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Elapsed run time in seconds for the on-screen timer. DispatcherTimer() and TaskRun reset
        /// it to 1 and timer_Tick adds 1 per tick, so one second after a run starts the label reads
        /// 2s.
        /// </summary>
        int AllTime;
        /// <summary>
        /// Clone of the settings from the ChangeSetModel or RunBurnAuthorize message. Most handlers
        /// and steps read it without a null check, so one of those messages has to arrive before
        /// scans, token changes or runs. TaskRun changes RssiTest and PlatformName on this copy,
        /// and those changes last until the next settings message replaces it.
        /// </summary>
        SettingModel setModel;
        public WiFiComServer wiFiComServer;
        /// <summary>
        /// Serial connection to the fixture for this slot. Run and ComSet stop it and build a new
        /// one from portName and the configured baud rate, and in AutoRun mode SerilaChange is
        /// hooked to its pin-change events. RelayOpen and RelayClose write through it, and the
        /// Unloaded handler stops it and sets it to null.
        /// </summary>
        public Calrebex.Module.ICommunicationServer ComServer;
        /// <summary>
        /// Clone of the token from the TokenInfo message. Its result.Type chooses both the server
        /// type passed to Run&lt;T&gt; and the BurnAuthorize subclass built in TaskRun. Its
        /// ModuleModelChip picks chip-specific steps, and ShowOrderMsg decides whether results go
        /// to TestLogToCloud and the station status.
        /// </summary>
        TokenInfoModel tokenInfo;
        /// <summary>
        /// Serial port name for this slot, read from ComboBoxPort when a run starts or scan data
        /// arrives. With ComPortIDShow the items have the form port-serial and only the text before
        /// the first '-' is kept, so COM5-123 gives COM5. It also keys the RF port lookup in IQRF
        /// and IQCable and every pinboard call.
        /// </summary>
        String portName;
        /// <summary>
        /// Slot identifier. Register appends it to message tokens, snData entries are matched on
        /// it, and the RF flows read the text from its third character on as a number, so an Id of
        /// SN3 gives 3 for the start delays.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Task that runs Run&lt;T&gt; off the UI thread. The RunBurnAuthorize and GetSnData
        /// handlers check its status so that they do not start a second run while one is still
        /// Running.
        /// </summary>
        Task t;

        /// <summary>
        /// Clone of the last scan data. The entry whose KeyName equals Id supplies this slot's SN,
        /// its QR angle and the SnId sent by CheckAutoMationStat.
        /// </summary>
        SnDataModel snData;
        /// <summary>
        /// View model bound as DataContext. SetContent, the DSR display code and timer_Tick write
        /// the colour, message, progress, DSR label, arrow image and elapsed time into it.
        /// </summary>
        public ShowModel ShowModel;
        /// <summary>
        /// Worker for the current run, rebuilt in TaskRun from tokenInfo.result.Type. It receives
        /// the port, the SN and clones of the station and settings, and every step method (burn,
        /// authorize, checks, cloud log, station status) is called on it.
        /// </summary>
        BurnAuthorize BurnAuthorize;
        /// <summary>
        /// Clone from the WorkOrderInfo message. TaskRun and pack forward it on BllWorkOrderInfo,
        /// IQRF puts its OrderCode into the cloud RF log, pack requires the SN to contain that
        /// code, and Auth searches its craft lines for the second-check station.
        /// </summary>
        WorkOrderInfoModel WorkOrderInfo;
        /// <summary>
        /// Clone from the CurStationInfo message. Each TaskRun hands the worker a fresh clone, so
        /// the worker can switch stations, as Auth does for the second check, without changing this
        /// copy.
        /// </summary>
        StationInfo CurStationInfo;
        /// <summary>
        /// Details of the latest failure, shown by ShowFailMsg. TaskRun replaces it with an empty
        /// instance at the start of each run, failing steps overwrite it or its Msg, and the
        /// ErrorMsgInfo message for this slot can replace it by reference.
        /// </summary>
        ErrorMsgInfoModel errorMsgInfo;
        /// <summary>
        /// RF tester for chips whose name contains esp. Every TaskRun creates it anew with this
        /// slot's LabelNo text; RFTest runs it and its ErrorMsg() supplies the failure details.
        /// </summary>
        WiFiRFTest wiFiRfTest;
        public LocalDataState LocalDataState { get; set; }
        /// <summary>
        /// Packing worker, created fresh by each pack() call.
        /// </summary>
        Pack packing;

        //计时器
        DispatcherTimer timer;
        /// <summary>
        /// Per-run timing records. RunBurnAuthorize gives it a new collection, TaskRun clears it on
        /// the UI dispatcher, and Button_Click sends it to TestTimeView.
        /// </summary>
        public ObservableCollection<TestTimeModel> TestTimemodel;

        //叠板号
        public int PinBoardId;
        private static readonly object oblock = new object();

        /// <summary>
        /// 二维码角度
        /// </summary>
        private int? QRAngle = default;

        /// <summary>
        /// 合站读取本站信息
        /// </summary>
        private bool localJointStation = false;
        /// <summary>
        /// 工位是否合格
        /// </summary>
        private bool packstate;

        /// <summary>
        /// Creates one slot identified by id. ShowModel is created after Register, but the handlers
        /// only touch it once messages arrive. The slot starts with a yellow background, the Ready
        /// text, zero progress and an up-arrow DSR image.
        /// </summary>
        public BurnAuthorizeShowUc(string id)
        {
            InitializeComponent();


            // Must run before Register: the ErrorMsgInfo, SetComPort, SuccessMsgShow and
            // ErrorMsgShow tokens end with this Id, so assigning it later would subscribe to the
            // wrong token names.
            this.Id = id;
            this.Register();

            //初始化
            errorMsgInfo = new ErrorMsgInfoModel();
            ShowModel = new ShowModel();
            //初始化背景颜色为黄色
            this.DataContext = this.ShowModel;
            // Hex colour string for the first display. SetContent later replaces it with the
            // ColorTranslator.ToHtml text of each status colour.
            this.ShowModel.GridBackround = "#f9d423";
            this.ShowModel.Msg = Function.GetThemeDictionarytostring("Lang_Ready");
            this.ShowModel.ProgressBarValue = 0d;
            this.ShowModel.LabelDsr = "DSR:";
            this.ShowModel.ImageDsr = "../res/向上箭头.png";

            //页面关闭时卸载事件
            Unloaded += BurnAuthorizeShowUc_Unloaded;
        }

        /// <summary>
        /// Unregisters every messenger subscription of this instance, so a removed slot stops
        /// reacting to broadcasts such as StopRun. It then stops an open port and drops the server,
        /// so the next run builds a new connection. The relay is not switched here, unlike the
        /// StopRun handler.
        /// </summary>
        private void BurnAuthorizeShowUc_Unloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister(this);
            if (this.ComServer != null)
            {
                if (this.ComServer.ConnectEntity.IsOpen)
                {
                    this.ComServer.Stop();
                }
                this.ComServer = null;
            }
        }

        /// <summary>
        /// 注册
        /// </summary>
        private void Register()
        {
            // Subscribes the slot to every messenger token it reacts to. The try covers only the
            // act of subscribing: an exception there is logged and rethrown, which fails the
            // constructor. Exceptions thrown later inside a handler are not caught by it; handlers
            // such as StopRun carry their own catch.
            try
            {
                // Global stop. RelayClose has to run before Stop because it writes its command
                // through the still-open port; after Stop it would skip the write. Errors are only
                // logged.
                Messenger.Default.Register<string>(this, "StopRun", msg =>
                {
                    try
                    {
                        if (this.ComServer != null && this.ComServer.ConnectEntity.IsOpen)
                        {
                            if (setModel.RelaySwitch)
                            {
                                RelayClose();
                            }
                            this.ComServer.Stop();
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Log.SetInfo("RegisterStopRun：" + exception);
                    }
                });
                // Incoming models are cloned, so later changes by the sender do not alter this
                // slot's copy; a null message clears it.
                Messenger.Default.Register<WorkOrderInfoModel>(this, "WorkOrderInfo", (msg) =>
                {
                    WorkOrderInfo = (msg != null) ? msg.Clone() : null;
                });
                Messenger.Default.Register<StationInfo>(this, "CurStationInfo", (msg) =>
                {
                    CurStationInfo = (msg != null) ? msg.Clone() : null;
                });
                // Applies a new token and adapts the slot's option panels to the module type.
                // setModel must be set and MultipleSwitch must hold a '*', or the parsing below
                // throws inside this handler. The type checks run in order and the first two
                // visibility blocks return, so the later blocks do not override them.
                Messenger.Default.Register<TokenInfoModel>(this, "TokenInfo", tokenInfo =>
                {
                    this.tokenInfo = (tokenInfo != null) ? tokenInfo.Clone() : null;
                  
                    // MultipleSwitch has the form rows*columns, and the part after '*' is read as
                    // the column count. For 2*8 it gives 8, which is above 6, so the JLink and
                    // channel controls are regrouped into two stacked rows; for 1*1 the designed
                    // layout stays.
                    if (Convert.ToInt32(setModel.MultipleSwitch.Split('*')[1].Trim())>6)
                    {
                        // Runs on the UI thread through the dispatcher, as the message may come
                        // from another thread. A WPF element can have only one parent panel, so
                        // each control is detached from wherever it sits before it is added to a
                        // new row panel.
                        this.Dispatcher?.Invoke(() =>
                        {
                            this.StackPanel.Children.Clear();
                            (LabelJink.Parent as Panel)?.Children.Remove(LabelJink);
                            (this.ComboBoxJink.Parent as Panel)?.Children.Remove(this.ComboBoxJink);
                            (LabelChannel.Parent as Panel)?.Children.Remove(LabelChannel);
                            (this.TxtChannel.Parent as Panel)?.Children.Remove(this.TxtChannel);
                            this.StackPanel.Orientation = Orientation.Vertical;
                            // Row one: the JLink label and combo box, restyled from the
                            // application resources.
                            var sp_10 = new StackPanel();
                            sp_10.Orientation = Orientation.Horizontal;
                            LabelJink.Style = this.FindResource("MaterialDesignLabel") as System.Windows.Style;
                            LabelJink.Content = "JLink";
                            LabelJink.FontSize = 20;
                            LabelJink.Margin = new Thickness(2, 0, 3, 0);
                            sp_10.Children.Add(LabelJink);
                            this.ComboBoxJink.Style = this.FindResource("MetroComboBox") as System.Windows.Style;
                            this.ComboBoxJink.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            this.ComboBoxJink.FontSize = 14;
                            this.ComboBoxJink.DropDownOpened += ComboBoxJink_OnDropDownOpened;
                            this.ComboBoxJink.Width = 110;
                            sp_10.Children.Add(this.ComboBoxJink);
                            this.StackPanel.Children.Add(sp_10);

                            // Row two: the channel label and text box. TaskRun reads the zigbee
                            // and ty-smesh channel number from TxtChannel.
                            var sp_11 = new StackPanel();
                            sp_11.Orientation = Orientation.Horizontal;
                            LabelChannel.Style = this.FindResource("MaterialDesignLabel") as System.Windows.Style;
                            LabelChannel.Content = Function.GetThemeDictionarytostring("Lang_Channel");
                            LabelChannel.FontSize = 20;
                            LabelChannel.Margin = new Thickness(2, 0, 3, 0);
                            sp_11.Children.Add(LabelChannel);
                            this.TxtChannel.Style = this.FindResource("MetroTextBox") as System.Windows.Style;
                            this.TxtChannel.Height = 20;
                            this.TxtChannel.Width = 110;
                            this.TxtChannel.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                            this.TxtChannel.FontSize = 16;
                            sp_11.Children.Add(this.TxtChannel);
                            this.StackPanel.Children.Add(sp_11);
                        });
                    }
                    // Zigbee and ty-smesh tokens: the channel panel is shown, the JLink controls
                    // are hidden for the two chips named here, and the BLE panel appears only for
                    // the one named chip when the token's BleBurnWay is EvkMonitor.
                    if (tokenInfo?.result?.Type == "zigbee" || tokenInfo?.result?.Type == "ty-smesh")
                    {
                        this.Dispatcher?.Invoke(() =>
                        {
                            StackPanelBle.Visibility = Visibility.Collapsed;
                            StackPanel.Visibility = Visibility.Visible;
                            if (tokenInfo.result.ModuleModelChip != "JN5189" && tokenInfo.result.ModuleModelChip != "TLSR8258")
                            {
                                LabelJink.Visibility = Visibility.Visible;
                                ComboBoxJink.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                LabelJink.Visibility = Visibility.Collapsed;
                                ComboBoxJink.Visibility = Visibility.Collapsed;
                            }
                            if (tokenInfo.result.ModuleModelChip == "TLSR8258" && tokenInfo?.BleBurnWay == SettingModel.bleBurn.EvkMonitor)
                            {
                                // This already runs on the UI thread, where Dispatcher.Invoke
                                // executes the delegate directly.
                                this.Dispatcher?.Invoke(() =>
                                {
                                    StackPanelBle.Visibility = Visibility.Visible;
                                });
                            }
                            else
                            {
                                this.Dispatcher?.Invoke(() =>
                                {
                                    StackPanelBle.Visibility = Visibility.Collapsed;
                                });
                            }
                        });
                        return;
                    }
                    // Bluetooth with EvkMonitor burning shows only the BLE panel; other bluetooth
                    // tokens fall through to the chip check below.
                    if (tokenInfo?.result?.Type == "bluetooth")
                    {
                        if (tokenInfo?.BleBurnWay == SettingModel.bleBurn.EvkMonitor)
                        {
                            this.Dispatcher?.Invoke(() =>
                            {
                                StackPanel.Visibility = Visibility.Collapsed;
                                StackPanelBle.Visibility = Visibility.Visible;
                            });
                            return;
                        }
                    }
                    // Remaining tokens: the JLink controls and the channel panel are shown when
                    // the chip name contains efr32 in any letter case; otherwise all optional
                    // panels are collapsed.
                    if (tokenInfo?.result != null && tokenInfo?.result?.ModuleModelChip?.ToLower().Contains("efr32") == true)
                    {
                        this.Dispatcher?.Invoke(() =>
                        {
                            StackPanel.Visibility = Visibility.Visible;
                            LabelJink.Visibility = Visibility.Visible;
                            ComboBoxJink.Visibility = Visibility.Visible;
                            StackPanelBle.Visibility = Visibility.Collapsed;
                        });
                    }
                    else
                    {
                        this.Dispatcher?.Invoke(() =>
                        {
                            LabelJink.Visibility = Visibility.Collapsed;
                            ComboBoxJink.Visibility = Visibility.Collapsed;
                            StackPanel.Visibility = Visibility.Collapsed;
                            StackPanelBle.Visibility = Visibility.Collapsed;
                        });
                    }
                });

                // Settings update outside a run. When ComIsEnable is set the port combo box is
                // locked, so the selected port cannot be changed.
                Messenger.Default.Register<SettingModel>(this, "ChangeSetModel", (msg) =>
                {
                    this.setModel = (msg != null) ? msg.Clone() : null;
                    if (this.setModel != null)
                    {
                        this.ComboBoxPort.IsEnabled = !this.setModel.ComIsEnable;
                    }
                });
                // Start request. It resolves portName, marks the pack state as passed, prepares a
                // fresh timing list and the timer, then picks the server type from the token and
                // starts Run<T> on a new task. It stops early when no token is loaded or a run
                // task is still Running, and a missing port leaves the slot in the Ready state.
                Messenger.Default.Register<SettingModel>(this, "RunBurnAuthorize", (msg) =>
                {
                    this.setModel = (msg != null) ? msg.Clone() : null;
                    if (this.setModel?.ComPortIDShow == true)
                    {
                        if (this.ComboBoxPort.SelectedItem != null && this.ComboBoxPort.SelectedItem?.ToString().Contains("-") == true)
                        {
                            // A port-serial item such as COM5-123 is cut to COM5; an item without
                            // '-' is used as it stands.
                            this.portName = this.ComboBoxPort.SelectedItem?.ToString().Split('-')[0];

                        }
                        else
                        {
                            this.portName = this.ComboBoxPort.SelectedItem?.ToString();
                        }
                    }
                    else
                    {
                        this.portName = this.ComboBoxPort.SelectedItem?.ToString();
                    }

                    // Reset to passed so that, in Pack mode with the relay, the next TaskRun opens
                    // the relay unless CheckAutoMationStat records a failure first.
                    this.packstate = true;
                    this.TestTimemodel = new ObservableCollection<TestTimeModel>();
                    // Configured before the token check, so the timer exists for TaskRun and
                    // CheckAutoMationStat.
                    this.DispatcherTimer();
                    if (this.tokenInfo == null) return;

                    // Only one run per slot: a second start request while the task is Running is
                    // dropped.
                    if (t?.Status == TaskStatus.Running) return;
                    this.SetContent(Function.GetThemeDictionarytostring("Lang_Ready"), 0d, BackgroundColor.DarkOrangeColor);
                    if (!string.IsNullOrEmpty(this.portName))
                    {
                        // wifi and nbIot both use WiFiComServer, the Pack platform also uses it
                        // for any other type, and any other type shows the chip type error
                        // followed by the type name.
                        if (tokenInfo?.result?.Type == "wifi")
                        {
                            // The run goes to a thread-pool task, which is why Run and the steps
                            // reach UI elements only through Dispatcher.Invoke.
                            t = new Task(() =>
                              {
                                  this.Run<WiFiComServer>();
                              });
                            t.Start();
                        }
                        else if (tokenInfo?.result?.Type == "nbIot")
                        {
                            t = new Task(() =>
                              {
                                  this.Run<WiFiComServer>();
                              });
                            t.Start();
                        }
                        else if (tokenInfo?.result?.Type == "bluetooth")
                        {
                            t = new Task(() =>
                              {
                                  this.Run<BleComServer>();
                              });
                            t.Start();
                        }
                        else if (tokenInfo?.result?.Type == "zigbee")
                        {
                            t = new Task(() =>
                              {
                                  this.Run<ModuleType.Zigbee.ZigbeeComServer>();
                              });
                            t.Start();
                        }
                        else if (tokenInfo?.result?.Type == "ty-smesh")
                        {
                            // ty-smesh needs a channel because TaskRun parses TxtChannel for this
                            // type without a default, while zigbee falls back to channel 11.
                            if (string.IsNullOrEmpty(TxtChannel.Text))
                            {
                                return;
                            }
                            t = new Task(() =>
                              {
                                  this.Run<ModuleType.SubG.SubGComServer>();
                              });
                            t.Start();
                        }
                        else if (setModel.PlatformName == "Pack")
                        { 
                            t = new Task(() =>
                              {
                                  this.Run<WiFiComServer>();
                              });
                            t.Start();
                        }
                        else
                        {
                            SetContent(Function.GetThemeDictionarytostring("Lang_ChlipTypeError") + tokenInfo.result.Type + "！", 0d, BackgroundColor.RedColor);
                        }
                    }
                });

                // New scan data. While a run task is Running new scans are ignored, except in
                // relay mode where scans feed the packing flow. The rest runs on the UI thread: it
                // fills the SN box, stores the QR angle, resets the display, triggers the scan
                // path and, in AutoRun mode without AutomationState, starts a run.
                Messenger.Default.Register<SnDataModel>(this, "GetSnData", msg =>
                {
                    if (t?.Status == TaskStatus.Running && setModel.RelaySwitch == false)
                    {
                        return;
                    }
                    // A null message clears snData and nothing else happens.
                    snData = (msg != null) ? msg.Clone() : null;
                    if (snData != null)
                    {
                        this.Dispatcher?.Invoke(() =>
                         {
                             // Find returns null when no entry has this slot's Id; the SN box then
                             // keeps its text and QRAngle becomes null. A null angle fails any
                             // enabled QR angle check, because a null int? compared with != to 0,
                             // 90, 180 or 270 is true.
                             string sn = this.snData.Datas.Find(p => p.KeyName == Id)?.KeyValue;
                             if (sn != null)
                             {
                                 SnTextBox.Text = sn;
                             }
                             QRAngle = this.snData.Datas.Find(p => p.KeyName == Id)?.Angle;
                             SetContent(Function.GetThemeDictionarytostring("Lang_Ready"), 0d, BackgroundColor.DarkOrangeColor);
                             // Lets the UI repaint the new SN and the Ready state before the
                             // synchronous call below.
                             App.DoEvents();

                             // A null sender selects the programmatic branch of
                             // SnTextBox_OnKeyDown: the Pack platform runs pack() right here, and
                             // ScanningTrigger without AutoRun starts Run<T>(true).
                             this.SnTextBox_OnKeyDown(null, null);

                             if (setModel.ComPortIDShow)
                             {
                                 if (this.ComboBoxPort.SelectedItem != null && this.ComboBoxPort.SelectedItem?.ToString().Contains("-") == true)
                                 {
                                     this.portName = this.ComboBoxPort.SelectedItem?.ToString().Split('-')[0];
                                 }
                                 else
                                 {
                                     this.portName = this.ComboBoxPort.SelectedItem?.ToString();
                                 }
                             }
                             else
                             {
                                 this.portName = this.ComboBoxPort.SelectedItem?.ToString();
                             }

                             //是否开启中继模式
                             if (setModel.RelaySwitch)
                             {
                                 // In relay mode runs are driven by the packing path above and the
                                 // fixture's DSR signal, so no run is started here.
                                 return;
                             }

                             if (string.IsNullOrEmpty(this.portName)) return;
                             // Manual mode: runs are started by RunBurnAuthorize or the scan
                             // trigger instead.
                             if (!setModel.AutoRun) return;
                             if (tokenInfo != null)
                             {
                                 // tokenInfo.result is dereferenced without a null check from here
                                 // on, so a loaded token is expected to carry a result.
                                 if (tokenInfo.result.Type == "wifi")
                                 {
                                     // With AutomationState set, this handler starts no run for
                                     // any type.
                                     if (!setModel.AutomationState)
                                     {
                                         t = new Task(() => { this.Run<WiFiComServer>(); });
                                         t.Start();
                                     }
                                 }
                                 else if (tokenInfo.result.Type == "bluetooth")
                                 {
                                     if (!setModel.AutomationState)
                                     {
                                         this.t = new Task(() => { this.Run<BleComServer>(); });
                                         this.t.Start();
                                     }
                                 }
                                 else if (tokenInfo.result.Type == "zigbee")
                                 {
                                     if (!setModel.AutomationState)
                                     {
                                         // Zigbee needs a channel on this path; an empty box
                                         // leaves the slot in the Ready state.
                                         if (string.IsNullOrEmpty(TxtChannel.Text)) return;
                                         this.t = new Task(() => { this.Run<ModuleType.Zigbee.ZigbeeComServer>(); });
                                         this.t.Start();
                                     }
                                 }
                                 else if (tokenInfo.result.Type == "ty-smesh")
                                 {
                                     if (!setModel.AutomationState)
                                     {
                                         if (string.IsNullOrEmpty(TxtChannel.Text)) return;
                                         this.t = new Task(() => { this.Run<ModuleType.SubG.SubGComServer>(); });
                                         this.t.Start();
                                     }
                                 }
                                 else
                                 {
                                     SetContent(Function.GetThemeDictionarytostring("Lang_ChlipTypeError") + "！", 0d, BackgroundColor.RedColor);
                                 }
                             }
                         });
                    }
                });

                // Lets another component supply this slot's failure details for ShowFailMsg; the
                // object is stored as sent, not cloned.
                Messenger.Default.Register<ErrorMsgInfoModel>(this, "ErrorMsgInfo" + this.Id, msg =>
                {
                    errorMsgInfo = msg;
                });

                // Broadcast to every slot; the -1 keeps the current progress value.
                Messenger.Default.Register<string>(this, "ShowMsg", msg =>
                {
                    SetContent(msg, -1, BackgroundColor.RedColor);
                });

                // Outcome of the joint-station check, accepted only in automation with
                // Autodoublecheck. TaskRun refuses to run in that mode while this flag is false.
                Messenger.Default.Register<bool>(this, "localJointStationCheck", msg =>
                {
                    if (this.setModel.AutomationState && this.setModel.Autodoublecheck)
                    {
                        this.localJointStation = msg;
                    }
                });

                // Refills the port list with a blank entry and the plain port names, then selects
                // the sent port. Unlike the drop-down handler it does not add port-serial pairs.
                Messenger.Default.Register<string>(this, "SetComPort" + this.Id, msg =>
                {
                    this.ComboBoxPort.Items.Clear();
                    this.ComboBoxPort.Items.Add(string.Empty);
                    foreach (var s in SerialPort.GetPortNames())
                    {
                        this.ComboBoxPort.Items.Add(s);
                    }
                    this.ComboBoxPort.SelectedItem = msg;
                });

                // Per-slot status display: the message is shown with the progress reset to 0, on
                // green for success here and on red for errors below.
                Messenger.Default.Register<string>(this, "SuccessMsgShow" + this.Id, msg =>
                {
                    SetContent(msg, 0, BackgroundColor.DarkGreenColor);
                });

                Messenger.Default.Register<string>(this, "ErrorMsgShow" + this.Id, msg =>
                {
                    SetContent(msg, 0, BackgroundColor.RedColor);
                });
            }
            catch (Exception e)
            {
                Log.Log.SetInfo("Register：" + e.Message);
                throw;
            }
        }

        /// <summary>
        /// com口连接
        /// </summary>
        /// <returns></returns>
        private T Connect<T>()
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            // Builds a serial communication server of type T for portName, with the baud rate
            // parsed from AuthorizeBaudRate. Any exception, such as a non-numeric baud rate, is
            // logged and null is returned; the callers use the result straight away, so the
            // failure then surfaces in their own catch.
            try
            {
                var builder = new Calrebex.Module.CommunicationServerBuilder();
                var para = new ComPortParas()
                {
                    PortName = this.portName,
                    BaudRate = int.Parse(this.setModel.AuthorizeBaudRate),
                };
                return builder.UseSerialPort(para).Build<T>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Log.Log.SetInfo("Connect：" + e.Message);
                return default;
            }
        }

        /// <summary>
        /// 授权
        /// </summary>
        private void Run<T>(bool checkScan = false)
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            // Opens the port for a run. Without checkScan, a set ScanningTrigger makes it return,
            // because scans then start runs through SnTextBox_OnKeyDown with checkScan true. The
            // port is reopened and the DSR state shown; then either the DSR handler is armed
            // (AutoRun) or the run executes at once. Exceptions, a null server from Connect
            // included, are only logged.
            try
            {
                if (!checkScan)
                {
                    if (setModel.ScanningTrigger == true) return;
                }

                // A server is created first only so that Stop has something to release; the port
                // is then rebuilt so the current portName and baud rate take effect.
                if (this.ComServer == null)
                {
                    this.ComServer = this.Connect<T>();
                }
                Thread.Sleep(5);
                this.ComServer.Stop();

                this.ComServer = this.Connect<T>();
                Thread.Sleep(5);
                // Start is tried only when the new server is not open yet; a failed start shows
                // the port error with suffix 2 and ends the run.
                if (ComServer.ConnectEntity.IsOpen == false)
                {
                    if (!this.ComServer.Start())
                    {
                        SetContent(Function.GetThemeDictionarytostring("Lang_PortException") + "2", 0d, BackgroundColor.RedColor);
                        return;
                    }
                }
                if (this.ComServer.ConnectEntity.IsOpen)
                {
                    // Shows the fixture's current DSR level: high gives DSR:1 with the down-arrow
                    // image, low gives DSR:0 with the up-arrow image.
                    this.ShowModel.LabelDsr = this.ComServer.GetConnectExtensions<Calrebex.Module.IComPortSignal>().GetSignal(SignalType.DSR) ? "DSR:1" : "DSR:0";
                    if (this.ShowModel.LabelDsr == "DSR:1")
                    {
                        this.ShowModel.ImageDsr = "../res/向下箭头.png";
                    }
                    else
                    {
                        this.ShowModel.ImageDsr = "../res/向上箭头.png";
                    }
                }
                else
                {
                    SetContent(Function.GetThemeDictionarytostring("Lang_PortException") + "2", 0d, BackgroundColor.RedColor);
                    return;
                }
                if (this.setModel != null && this.setModel.AutoRun)
                {
                    // Removing before registering keeps a single subscription when Run is called
                    // again: delegates for the same instance and method compare equal, so the old
                    // handler is taken off.
                    this.ComServer.GetConnectExtensions<Calrebex.Module.IComPortSignal>()
                        .RemoveSerialPinChangedEventHandler(this.SerilaChange<T>);
                    this.ComServer.GetConnectExtensions<Calrebex.Module.IComPortSignal>()
                        .RegisterSerialPinChangedEventHandler(this.SerilaChange<T>);
                    Log.Log.SetInfo("Run：等待检测Dsr信号");
                }
                else
                {
                    // Manual mode: no pin-change handler; the run executes now on this task's
                    // thread, and the timer is stopped when it returns.
                    this.ComServer.GetConnectExtensions<Calrebex.Module.IComPortSignal>()
                        .RemoveSerialPinChangedEventHandler(this.SerilaChange<T>);
                    this.TaskRun<T>();
                    // With CancelSecondTest the helper powers the module off through the port
                    // after the run.
                    if(setModel.CancelSecondTest == true)
                    {
                        ToolingBoardHelper.PowerOff(ComServer);
                    }
                    timer.Stop();
                }
            }
            catch (Exception ex)
            {
                Log.Log.SetInfo("Run：" + ex.Message);
            }


        }

        /// <summary>
        /// 改变ShowModel
        /// </summary>
        /// <param name="showMsg"></param>
        /// <param name="proBar"></param>
        private void SetContent(string showMsg, double proBar, Color color)
        {
            // Updates the status area. The colour becomes an HTML string through
            // ColorTranslator.ToHtml, an empty message keeps the current text and a negative
            // proBar keeps the current progress, so SetContent with an empty text, -1 and red only
            // turns the background red. Exceptions are logged, not thrown.
            try
            {
                this.ShowModel.GridBackround = System.Drawing.ColorTranslator.ToHtml(color);
                if (!string.IsNullOrEmpty(showMsg))
                {
                    this.ShowModel.Msg = showMsg;
                }
                if (proBar >= 0)
                {
                    this.ShowModel.ProgressBarValue = proBar;
                }

            }
            catch (Exception ex)
            {
                Log.Log.SetInfo("SetContent：" + ex.Message);
            }
        }

        /// <summary>
        /// 通过更改授权速率来重连
        /// </summary>
        public void ComSet<T>()
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            // Reconnects with the settings now in setModel: stops an open server, builds a new
            // one, waits 10 ms, starts it if needed and, in AutoRun mode, hooks the DSR handler to
            // the new server. Steps call it after anything that stopped or switched the port, so
            // the slot listens to the fixture again. A failed start shows the port error with
            // suffix 1.
            try
            {
                if (this.ComServer != null && this.ComServer.ConnectEntity.IsOpen)
                {
                    this.ComServer.Stop();
                }
                this.ComServer = this.Connect<T>();
                Thread.Sleep(10);
                if (ComServer.ConnectEntity.IsOpen == false)
                {
                    if (!this.ComServer.Start())
                    {
                        SetContent(Function.GetThemeDictionarytostring("Lang_PortException") + "1", 0d, BackgroundColor.RedColor);
                        return;
                    }
                }

                // The handler must be hooked again because it was attached to the previous server
                // instance.
                if (this.setModel != null && this.setModel.AutoRun)
                {
                    this.ComServer.GetConnectExtensions<Calrebex.Module.IComPortSignal>()
                        .RemoveSerialPinChangedEventHandler(this.SerilaChange<T>);
                    this.ComServer.GetConnectExtensions<Calrebex.Module.IComPortSignal>()
                        .RegisterSerialPinChangedEventHandler(this.SerilaChange<T>);
                }
            }
            catch (Exception e)
            {
                Log.Log.SetInfo("ComSet：" + e.Message);
            }
        }

        public void ServerLog(object s, ComLogInfo info)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 信号监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerilaChange<T>(object sender, SerialSignalChangedEventArgs e)
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            // Pin-change handler for AutoRun mode. It ignores events while the port is closed and
            // reacts only to DSR. DSR high runs TaskRun synchronously on the event's thread, then
            // the optional power-off and the timer stop. DSR low clears the SN box, focuses it on
            // slot SN1, shows the up arrow and, with EndProcess set, ends every process with the
            // name given below.
            try
            {
                if (ComServer.ConnectEntity.IsOpen == false)
                {
                    return;
                }
                if (e.EventType == SerialSignalChange.SerialSignal_DSR)
                {
                    if (this.ComServer.GetConnectExtensions<Calrebex.Module.IComPortSignal>().GetSignal(SignalType.DSR))
                    {
                        Log.Log.SetInfo(this.portName + "runSerilaChange:dsr 1");
                        this.ShowModel.ImageDsr = "../res/向下箭头.png";
                        this.ShowModel.LabelDsr = "DSR:1";
                        // The whole run executes inside this handler.
                        TaskRun<T>();

                        if(setModel.CancelSecondTest == true)
                        {
                            ToolingBoardHelper.PowerOff(ComServer);
                        }
                        timer.Stop();

                    }
                    else
                    {
                        Log.Log.SetInfo(this.portName + "runSerilaChange:dsr 0");
                        this.Dispatcher?.Invoke(() =>
                         {
                             // The SN box is a UI element, so it is cleared through the
                             // dispatcher; only slot SN1 takes focus, ready for the next scan.
                             this.SnTextBox.Text = string.Empty;
                             App.DoEvents();
                             if (Id == "SN1")
                             {
                                 this.SnTextBox.Focus();
                             }
                         });
                        this.ShowModel.ImageDsr = "../res/向上箭头.png";
                        this.ShowModel.LabelDsr = "DSR:0";
                        if (setModel.EndProcess)
                        {
                            Process[] process = Process.GetProcessesByName("esptool");
                            foreach (Process p in process)
                            {
                                p.Kill();
                            }
                        }
                    }
                }
                else
                {
                    Log.Log.SetInfo(this.portName + "rundsr 信号无改变");
                }
            }
            catch (Exception exception)
            {
                Log.Log.SetInfo("SerilaChange：" + exception);
            }
        }

        /// <summary>
        /// 任务线程
        /// </summary>
        private void TaskRun<T>()
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            // Executes one complete run for the slot: builds the worker for the token type, hands
            // it port, SN, station and settings, checks QR angle, joint station and SN, optionally
            // pre-burns, then dispatches on setModel.PlatformName to the burn, RF, authorize,
            // check, replacement, panel or NewWay flow. Flows report through CheckAutoMationStat;
            // exceptions show in red, go to errorMsgInfo and stop the timer.
            try
            { 
                Log.Log.SetInfo(this.portName + "TaskRunstart");

                // The timer counts whole seconds from 1, so the label reads 2s after the first
                // tick.
                timer.Start();
                AllTime = 1;

                // Pack with relay: no worker is built. After 500 ms the relay is opened only if
                // the last pack() result, kept in packstate, passed.
                if (this.setModel.PlatformName == "Pack" && setModel.RelaySwitch)
                {
                    Thread.Sleep(500);
                    if (packstate)
                    {
                        RelayOpen(); 
                    }
                    return;
                }

                if (this.tokenInfo?.result?.Type == "wifi")
                {
                    BurnAuthorize = new NewWiFiBurnAuthorize(this, SetContent, this.Id);
                }
                else if (this.tokenInfo?.result?.Type == "nbIot")
                {
                    BurnAuthorize = new EvriVan.ModuleType.NB_IOT.NBBurnAuthorize(this, SetContent, this.Id);
                }
                else if (this.tokenInfo?.result?.Type == "bluetooth")
                {
                    // Bluetooth reads the JLink choice and the BLE id on the UI thread; an empty
                    // BLE id text leaves 0.
                    int bleID = 0;
                    string JLink = string.Empty;
                    this.Dispatcher?.Invoke(() =>
                    {
                        JLink = ComboBoxJink.SelectionBoxItem.ToString();
                        if (!string.IsNullOrEmpty(ComboBoxBleID.SelectionBoxItem.ToString()))
                        {
                            bleID = int.Parse(ComboBoxBleID.SelectionBoxItem.ToString());
                        }
                    });
                    BurnAuthorize = new ModuleType.Ble.BleBurnAuthorize(this, SetContent, bleID, Id, JLink);
                }
                else if (this.tokenInfo?.result?.Type == "zigbee")
                {
                    // Zigbee channel: the typed number, or 11 when the box is empty; non-numeric
                    // text throws and ends in the catch below.
                    int channel = 0;
                    this.Dispatcher?.Invoke(() =>
                    {
                        if (!string.IsNullOrEmpty(TxtChannel.Text))
                        {
                            channel = int.Parse(TxtChannel.Text);
                        }
                        else
                        {
                            channel = 11;
                        }
                    });
                    string JLink = string.Empty;

                    int bleID = 0;
                    this.Dispatcher?.Invoke(() =>
                    {
                        if (!string.IsNullOrEmpty(ComboBoxBleID.SelectionBoxItem.ToString()))
                        {
                            bleID = int.Parse(ComboBoxBleID.SelectionBoxItem.ToString());
                        }
                    });
                    this.Dispatcher?.Invoke(() =>
                    {
                        JLink = ComboBoxJink.SelectionBoxItem.ToString();
                    });
                    BurnAuthorize = new ModuleType.Zigbee.ZigbeeBurnAuthorize(this, SetContent, channel, JLink, Id, bleID);
                }
                else if (this.tokenInfo?.result?.Type == "ty-smesh")
                {
                    // ty-smesh has no default: int.Parse on an empty or non-numeric channel throws
                    // and the run ends in the catch below.
                    int channel = 0;
                    this.Dispatcher?.Invoke(() =>
                    {
                        channel = int.Parse(TxtChannel.Text);
                    });
                    string JLink = string.Empty;
                    this.Dispatcher?.Invoke(() =>
                    {
                        JLink = ComboBoxJink.SelectionBoxItem.ToString();
                    });
                    BurnAuthorize = new ModuleType.SubG.SubGZBurnAuthorize(this, SetContent, channel, JLink, Id);
                }
                // Starts the run with empty failure details, so ShowFailMsg does not show those of
                // a previous run.
                this.errorMsgInfo = new ErrorMsgInfoModel();

                this.Dispatcher?.Invoke(() =>
                {
                    // Created on the UI thread because it reads LabelNo's content.
                    wiFiRfTest = new WiFiRFTest(this.SetContent, LabelNo.Content.ToString());
                });


                // Clears the timing list on the UI dispatcher, where a bound ObservableCollection
                // has to be changed. The clear is posted from a pool thread without waiting, so it
                // can land after the run has moved on.
                ThreadPool.QueueUserWorkItem(new WaitCallback(a =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        TestTimemodel.Clear();
                    }, null);
                }));

                this.BurnAuthorize.PortName = this.portName;
                // The SN comes from the text box, which can only be read on the UI thread.
                this.Dispatcher?.Invoke(() => { this.BurnAuthorize.Sn = this.SnTextBox.Text; });
                // In automation, esp chips skip the RSSI test. This changes setModel itself,
                // before it is cloned into the worker below.
                if (setModel.AutomationState && tokenInfo.result.ModuleModelChip.ToLower().Contains("esp"))
                {
                    this.setModel.RssiTest = false;
                }

                // Shares the token and work order of this run with other listeners.
                Messenger.Default.Send<TokenInfoModel>(this.tokenInfo, "BllTokenInfo");
                Messenger.Default.Send<WorkOrderInfoModel>(this.WorkOrderInfo, "BllWorkOrderInfo");
                // Clones, so the worker's own changes, such as the test switches turned off in
                // Auth, do not reach this slot's settings.
                this.BurnAuthorize.CurStationInfo = (this.CurStationInfo != null) ? this.CurStationInfo.Clone() : null;
                this.BurnAuthorize._setModel = (setModel != null) ? setModel.Clone() : null;
                // Fresh connection before the first step.
                this.ComSet<T>();

                // Result item for the QR angle failures; its KeyName and KeyValue stay unset,
                // unlike the items of the flows below.
                EvriVan.Model.DatasItem datasItem = new DatasItem();
                
                //二维码角度判断
                if (setModel.QrAngleCheck)
                {
                    if (setModel.QrAngle_0)
                    {
                        if (QRAngle != 0)
                        {
                            Thread.Sleep(200);
                            SetContent("标签二维码方向错误", -1, BackgroundColor.RedColor);
                            datasItem.Result = false;
                            CheckAutoMationStat(datasItem, "");
                            return;
                        }
                    }
                    else if (setModel.QrAngle_90)
                    {
                        if (QRAngle != 90)
                        {
                            Thread.Sleep(200);
                            SetContent("标签二维码方向错误", -1, BackgroundColor.RedColor);
                            datasItem.Result = false;
                            CheckAutoMationStat(datasItem, "");
                            return;
                        }
                    }
                    else if (setModel.QrAngle_180)
                    {
                        if (QRAngle != 180)
                        {
                            SetContent("标签二维码方向错误", -1, BackgroundColor.RedColor);
                            datasItem.Result = false;
                            CheckAutoMationStat(datasItem, "");
                            return;
                        }
                    }
                    else if (setModel.QrAngle_270)
                    {
                        if (QRAngle != 270)
                        {
                            SetContent("标签二维码方向错误", -1, BackgroundColor.RedColor);
                            datasItem.Result = false;
                            CheckAutoMationStat(datasItem, "");
                            return;
                        }
                    }

                }

                #region 合站checkbox

                // Joint-station mode runs only the worker's joint check: it shows pass or fail,
                // stores the outcome in localJointStation and ends the run without
                // CheckAutoMationStat.
                if (setModel.JointStationCheck)
                {
                    SetContent("合站校验准备", -1, BackgroundColor.DarkOrangeColor);
                    if (BurnAuthorize.JointStationCheck())
                    {
                        SetContent("二次检合站标准版校验成功", 1, BackgroundColor.DarkGreenColor);
                        this.localJointStation = true;
                        return;
                    }
                    SetContent("二次检合站标准版校验失败", 0, BackgroundColor.RedColor);
                    this.localJointStation = false;
                    return;
                }
                // In automation with Autodoublecheck and order data, a slot that has not passed
                // the joint check is refused.
                if (setModel.Autodoublecheck && tokenInfo.ShowOrderMsg && setModel.AutomationState && !this.localJointStation)
                {
                    SetContent("该路没有做合站校验", 0, BackgroundColor.RedColor);
                    return;
                }

                #endregion

                // SN check with order data. With RF testing enabled the SN is checked only when a
                // real instrument is selected; line-loss calibration (null_test) needs no SN. An
                // empty SN shows the SN-empty error, stops the timer and ends the run without a
                // report; a failed CheckSn reports a failed result.
                if (this.setModel.CheckSN && this.tokenInfo.ShowOrderMsg)
                {                   
                    if (this.setModel.RFtestEnable)
                    {
                        if(this.setModel.RFInstrumentTestObject.Key != TestObject.null_test)
                        {
                            EvriVan.Model.DatasItem datasItem_SN = new EvriVan.Model.DatasItem();
                            datasItem_SN.KeyName = Id;
                            datasItem_SN.KeyValue = this.BurnAuthorize.Sn;
                            if (!string.IsNullOrEmpty(this.BurnAuthorize.Sn))
                            {
                                SetContent(Function.GetThemeDictionarytostring("Lang_ReadyCheckSN"), 0, BackgroundColor.DarkOrangeColor);
                                if (BurnAuthorize.CheckSn() == false)
                                {
                                    datasItem_SN.Result = false;
                                    CheckAutoMationStat(datasItem_SN, "");
                                    return;
                                }
                            }
                            else
                            {
                                SetContent(Function.GetThemeDictionarytostring("Lang_SnIsEmpty"), 0, BackgroundColor.RedColor);
                                timer.Stop();
                                return;
                            }
                        }                        
                    }
                    else
                    {
                        EvriVan.Model.DatasItem datasItem_SN = new EvriVan.Model.DatasItem();
                        datasItem_SN.KeyName = Id;
                        datasItem_SN.KeyValue = this.BurnAuthorize.Sn;
                        if (!string.IsNullOrEmpty(this.BurnAuthorize.Sn))
                        {
                            SetContent(Function.GetThemeDictionarytostring("Lang_ReadyCheckSN"), 0, BackgroundColor.DarkOrangeColor);
                            if (BurnAuthorize.CheckSn() == false)
                            {
                                datasItem_SN.Result = false;
                                CheckAutoMationStat(datasItem_SN, "");
                                return;
                            }
                            Log.Log.SetInfo("SN校验成功");
                        }
                        else
                        {
                            SetContent(Function.GetThemeDictionarytostring("Lang_SnIsEmpty"), 0, BackgroundColor.RedColor);
                            timer.Stop();
                            return;
                        }
                    }


   

                }
                else if (this.setModel.CheckSN && !this.tokenInfo.ShowOrderMsg)
                {
                    if (this.setModel.RFtestEnable)
                    {
                        if(this.setModel.RFInstrumentTestObject.Key != TestObject.null_test)
                        {
                            if (!string.IsNullOrEmpty(this.BurnAuthorize.Sn))
                            {
                                SetContent(Function.GetThemeDictionarytostring("Lang_ReadyCheckSN"), 0, BackgroundColor.DarkOrangeColor);
                            }
                            else
                            {
                                SetContent(Function.GetThemeDictionarytostring("Lang_SnIsEmpty"), 0, BackgroundColor.RedColor);
                                return;
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(this.BurnAuthorize.Sn))
                        {
                            SetContent(Function.GetThemeDictionarytostring("Lang_ReadyCheckSN"), 0, BackgroundColor.DarkOrangeColor);
                        }
                        else
                        {
                            SetContent(Function.GetThemeDictionarytostring("Lang_SnIsEmpty"), 0, BackgroundColor.RedColor);
                            return;
                        }
                    }

                    
                }

          
                //预烧录
                if (BurnAuthorize is NewWiFiBurnAuthorize newWiFiBurn && setModel.RTLPreBurn
                    && setModel.RFInstrumentTestObject.Key != TestObject.null_test && ComServer.Stop())
                {
                    DatasItem datasItem_READY = new DatasItem();
                    datasItem_READY.KeyName = Id;
                    datasItem_READY.KeyValue = this.BurnAuthorize.Sn;
                    if (this.setModel.AutopinboardEnable)
                    {
                        string msg = string.Empty;
                        string debugMsg = string.Empty;
                        // Puts the pinboard into pre-burn mode; any non-zero return counts as
                        // failure, which is reported before reconnecting.
                        if (SingletonInfo.GetInstance().Pinboard.PreBurnMode(this.portName, ref msg, ref debugMsg) != 0)
                        {
                            datasItem_READY.Result = false;
                            CheckAutoMationStat(datasItem_READY);
                            ComSet<T>();
                            return;
                        }
                    }
                    // Chip-specific preparation for the two chip names below; other chips only
                    // reconnect.
                    if (this.tokenInfo.result.ModuleModelChip == "RTL8720CF")
                    {
                        if (!newWiFiBurn.RTL_CF_PrepareBurn())
                        {
                            datasItem_READY.Result = false;
                            CheckAutoMationStat(datasItem_READY);
                            ComSet<T>();
                            return;
                        }
                    }
                    else if (this.tokenInfo.result.ModuleModelChip == "XR809")
                    {
                        if (!newWiFiBurn.PrepareBurn())
                        {
                            datasItem_READY.Result = false;
                            CheckAutoMationStat(datasItem_READY);
                            ComSet<T>();
                            return;
                        }
                    }
                    ComSet<T>();
                }
                // In automation with order data, Auth for esp chips is turned into AuthAndRF. The
                // change is made on setModel, so it stays until the next settings message, while
                // the worker keeps the clone taken earlier.
                if(this.setModel.AutomationState && this.tokenInfo.ShowOrderMsg && this.setModel.PlatformName == "Auth" && tokenInfo.result.ModuleModelChip.ToLower().Contains("esp"))
                {
                    this.setModel.PlatformName = "AuthAndRF";
                }
                //烧录
                if (setModel.PlatformName == "Burn")
                {
                    // Burn flow: download the firmware and report; Burn fills errormsg on failure.
                    DatasItem datasItem_Burn = new EvriVan.Model.DatasItem();
                    datasItem_Burn.KeyName = Id;
                    datasItem_Burn.KeyValue = this.BurnAuthorize.Sn;
                    string errormsg = string.Empty;
                    if (Burn<T>(ref errormsg))
                    {
                        datasItem_Burn.Result = true;
                    }
                    else
                    {
                        datasItem_Burn.Result = false;
                    }
                    CheckAutoMationStat(datasItem_Burn,errormsg);
                }
                else if (setModel.PlatformName == "RF")//射频
                {
                    DatasItem datasItem_RF = new EvriVan.Model.DatasItem();
                    datasItem_RF.KeyName = Id;
                    datasItem_RF.KeyValue = this.BurnAuthorize.Sn;
                    // esp chips: the port is released and the start is delayed by the slot number
                    // in seconds, so SN3 waits 3000 ms before the RF test. Both outcomes reconnect
                    // and report, while a failed Stop reconnects and ends without a report.
                    if (tokenInfo.result.ModuleModelChip.ToLower().Contains("esp"))
                    {
                        string msg = string.Empty;
                        if (ComServer.Stop())
                        {
                            Thread.Sleep(int.Parse(Id.Substring(2)) * 1000);
                            if (RFTest(wiFiRfTest))
                            {
                                SetContent(Function.GetThemeDictionarytostring("Lang_Success"), 1, BackgroundColor.DarkGreenColor);
                                // A pass is reported with the success text left empty as the error
                                // message.
                                datasItem_RF.Result = true;
                                this.ComSet<T>();
                            }
                            else
                            {
                                SetContent(Function.GetThemeDictionarytostring("Lang_Failed"), -1, BackgroundColor.RedColor);
                                datasItem_RF.Result = false ;
                                errorMsgInfo = wiFiRfTest.ErrorMsg();
                                msg = Function.GetThemeDictionarytostring("Lang_Failed");
                                ComSet<T>();
                            }

                        }
                        else
                        {
                            ComSet<T>();
                            SetContent(Function.GetThemeDictionarytostring("Lang_Failed"), 0, BackgroundColor.RedColor);
                            msg = Function.GetThemeDictionarytostring("Lang_Failed");
                            datasItem_RF.Result = false;
                            return;
                        }
                        CheckAutoMationStat(datasItem_RF, msg);
                    }
                    else
                    {
                        // Other chips: one chip type is booted through BootModel first, then
                        // IQRFTest runs the instrument test.
                        if (tokenInfo.result.ModuleModelChip.ToLower() == "bk7231s")
                        {
                            SetContent("BK预烧录中",0, BackgroundColor.DarkOrangeColor);
                            if (!BootModel(ComServer as WiFiComServer))
                            {
                                SetContent("BK预烧录失败",0,BackgroundColor.RedColor);
                                datasItem_RF.Result = false;
                                CheckAutoMationStat(datasItem_RF);
                                return;
                            }
                        }
                        string messageBox = string.Empty;
                        if (IQRFTest<T>(ref messageBox))
                        {
                            datasItem_RF.Result = true;
                            // null_test means a line-loss calibration ran, so the run ends without
                            // a report.
                            if (setModel.RFInstrumentTestObject.Key == TestObject.null_test)
                            {
                                return;
                            }
                            SetContent(Function.GetThemeDictionarytostring("Lang_RFTestSuccess"), 1, BackgroundColor.DarkGreenColor);
                        }
                        else
                        {
                            datasItem_RF.Result = false;
                        }

                        CheckAutoMationStat(datasItem_RF,messageBox);
                    }
                }
                else if (setModel.PlatformName == "AuthAndRF")//授权
                {
                    // AuthAndRF: the run continues only when the port can be stopped, otherwise it
                    // ends silently.
                    if (ComServer.Stop())
                    {
                        // Slot number minus one seconds: SN1 starts at once, SN3 after 2000 ms.
                        int delayStationNumber = int.Parse(Id.Substring(2))-1;
                        DatasItem datasItem_Auth = new EvriVan.Model.DatasItem();
                        datasItem_Auth.KeyName = Id;
                        datasItem_Auth.KeyValue = this.BurnAuthorize.Sn;

                        Thread.Sleep(delayStationNumber * 1000);

                        if (tokenInfo.result.ModuleModelChip.ToLower().Contains("esp"))
                        {
                            if (!RFTest(wiFiRfTest))
                            {
                                ComSet<T>();
                                SetContent(Function.GetThemeDictionarytostring("Lang_RFTestFailed"), 0, BackgroundColor.RedColor);
                                datasItem_Auth.Result = false;
                                errorMsgInfo = wiFiRfTest.ErrorMsg();
                                CheckAutoMationStat(datasItem_Auth, Function.GetThemeDictionarytostring("Lang_RFTestFailed"));
                                return;
                            }
                            if (this.BurnAuthorize is NewWiFiBurnAuthorize newWiFiBurnAuthorize)
                            {
                                // Puts the RF tester's message into the wifi worker's result and
                                // item records so it goes into its log.
                                newWiFiBurnAuthorize.testResult.EspRFtest = wiFiRfTest.ErrorMsg().Msg;
#pragma warning disable CS0618 // 类型或成员已过时
                                newWiFiBurnAuthorize.record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord { Item = "RF测试结果", UsedTime = 0, Result = Calrebex.Module.LogTool.Models.TestItemResult.None, Data = wiFiRfTest.ErrorMsg().Msg });
#pragma warning restore CS0618 // 类型或成员已过时
                            }
                        }
                        else if (setModel.RFtestEnable)
                        {
                            if (tokenInfo.result.ModuleModelChip.ToLower().Contains("bk7231s"))
                            {
                                // The boot sequence drives the port's control lines, so the port
                                // is opened again first.
                                ComServer.ConnectEntity.Open();
                                SetContent("BK预烧录中", 0, BackgroundColor.DarkOrangeColor);
                                if (!BootModel(ComServer as WiFiComServer))
                                {
                                    SetContent("BK预烧录失败", 0, BackgroundColor.RedColor);
                                    ComSet<T>();
                                    return;
                                }
                            }

                            string msg = string.Empty;
                            //射频测试
                            if (this.IQRFTest<T>(ref msg))
                            {
                                datasItem_Auth.Result = true;
                                if (setModel.RFInstrumentTestObject.Key == TestObject.null_test)
                                {
                                    // A line-loss calibration ends the run here, without
                                    // authorizing or reporting.
                                    return;
                                }
                                else
                                {
                                    SetContent(Function.GetThemeDictionarytostring("Lang_RFTestSuccess"), 1, BackgroundColor.DarkOrangeColor);
                                }
                            }
                            else
                            {
                                datasItem_Auth.Result = false;
                                CheckAutoMationStat(datasItem_Auth,msg);
                                return;
                            }
                        }
                        // Authorization needs the normal connection again after the RF step.
                        this.ComSet<T>();

                        string _msg = string.Empty;
                        if (this.Auth<T>(ref _msg))
                        {
                            datasItem_Auth.Result = true;
                        }
                        else
                        {
                            datasItem_Auth.Result = false;
                        }

                        this.CheckAutoMationStat(datasItem_Auth,_msg);
                    }
                    else
                    {
                        return;
                    }

                }
                else if (setModel.PlatformName == "Auth")//授权
                {
                    // Auth flow: download and authorize in Auth<T>, which also writes the cloud
                    // log and station status.
                    DatasItem datasItem_Auth = new EvriVan.Model.DatasItem();
                    datasItem_Auth.KeyName = Id;
                    datasItem_Auth.KeyValue = this.BurnAuthorize.Sn;

                    string _msg = string.Empty;
                    if (this.Auth<T>(ref _msg))
                    {
                        datasItem_Auth.Result = true;
                    }
                    else
                    {
                        datasItem_Auth.Result = false;
                    }

                    this.CheckAutoMationStat(datasItem_Auth,_msg);
                }
                else if (setModel.PlatformName == "DoubleCheck")//二次检
                {
                    // Double check flow. Without order data only the result is reported. With
                    // order data a pass needs the cloud log and then the station status to
                    // succeed; a fail is uploaded and the station marked failed.
                    DatasItem datasItem_DoubleCheck = new EvriVan.Model.DatasItem();
                    datasItem_DoubleCheck.KeyName = Id;
                    datasItem_DoubleCheck.KeyValue = BurnAuthorize.Sn;
                    string msg = string.Empty;
                    if (BurnAuthorize.DoubleCheck(ref msg))
                    {
                        if (!tokenInfo.ShowOrderMsg)
                        {
                            SetContent(Function.GetThemeDictionarytostring("Lang_Success"), 1, BackgroundColor.DarkGreenColor);
                            datasItem_DoubleCheck.Result = true;
                            CheckAutoMationStat(datasItem_DoubleCheck);
                            return;
                        }

                        if (!BurnAuthorize.TestLogToCloud(EnumStationStatus.Pass))
                        {
                            datasItem_DoubleCheck.Result = false;
                            BurnAuthorize.Stationstatus(EnumStationStatus.fail);
                            CheckAutoMationStat(datasItem_DoubleCheck, "TestLog To Cloud Fail");
                            return;
                        }
                        if (!BurnAuthorize.Stationstatus(EnumStationStatus.Pass))
                        {
                            datasItem_DoubleCheck.Result = false;
                            CheckAutoMationStat(datasItem_DoubleCheck, "工位更新成功失败");
                            return;
                        }

                        SetContent(Function.GetThemeDictionarytostring("Lang_Success"), 1, BackgroundColor.DarkGreenColor);
                        datasItem_DoubleCheck.Result = true;
                        CheckAutoMationStat(datasItem_DoubleCheck);



                    }
                    else
                    {
                        // Takes the worker's failure details before the fail log and station
                        // update.
                        errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
                        if (!tokenInfo.ShowOrderMsg)
                        {
                            datasItem_DoubleCheck.Result = false;
                            CheckAutoMationStat(datasItem_DoubleCheck);
                            return;
                        }
                        BurnAuthorize.TestLogToCloud(EnumStationStatus.fail);
                        BurnAuthorize.Stationstatus(EnumStationStatus.fail);
                        datasItem_DoubleCheck.Result = false;
                        CheckAutoMationStat(datasItem_DoubleCheck,msg);
                    }
                }
                else if (setModel.PlatformName == "Replacement")//换字符串
                {
                    // Replacement flow: check the replacement data, reconnect, then authorize.
                    // Auth<T>'s error text is not passed on in this flow.
                    DatasItem datasItem_Auth = new EvriVan.Model.DatasItem();
                    datasItem_Auth.KeyName = Id;
                    datasItem_Auth.KeyValue = BurnAuthorize.Sn;

                    if (this.Replacement<T>())
                    {
                        datasItem_Auth.Result = true;
                    }
                    else
                    { 
                        datasItem_Auth.Result = false;
                        CheckAutoMationStat(datasItem_Auth);
                        return;
                    }
                    this.ComSet<T>();

                    string msg = string.Empty;
                    if (this.Auth<T>(ref msg))
                    {
                        datasItem_Auth.Result = true;
                    }
                    else
                    {
                        datasItem_Auth.Result = false;
                        CheckAutoMationStat(datasItem_Auth);
                        return;
                    }

                    CheckAutoMationStat(datasItem_Auth);
                }
                else if (setModel.PlatformName == "IndependentAuth")//独立授权
                {
                    // Independent authorize, reported with no error text.
                    DatasItem datasItem_IndependentAuth = new EvriVan.Model.DatasItem();
                    datasItem_IndependentAuth.KeyName = Id;
                    datasItem_IndependentAuth.KeyValue = BurnAuthorize.Sn;

                    if (this.IndAuth<T>())
                    {
                        datasItem_IndependentAuth.Result = true;
                    }
                    else
                    {
                        datasItem_IndependentAuth.Result = false;
                        CheckAutoMationStat(datasItem_IndependentAuth);
                        return;
                    }

                    this.ComSet<T>();

                    CheckAutoMationStat(datasItem_IndependentAuth);

                }
                else if (setModel.PlatformName == "IndependentDoubleCheck")//独立检验
                {
                    // Independent double check, reported with no error text.
                    DatasItem datasItem_NAuth = new EvriVan.Model.DatasItem();
                    datasItem_NAuth.KeyName = Id;
                    datasItem_NAuth.KeyValue = BurnAuthorize.Sn;

                    if (this.IndDoubleCheck<T>())
                    {
                        datasItem_NAuth.Result = true;
                    }
                    else
                    {
                        datasItem_NAuth.Result = false;
                        CheckAutoMationStat(datasItem_NAuth);
                        return;
                    }

                    this.ComSet<T>();

                    CheckAutoMationStat(datasItem_NAuth);
                }
                else if (setModel.PlatformName == "PanelBurn")//面板烧录
                {
                    DatasItem datasItem_PanelB = new EvriVan.Model.DatasItem();
                    datasItem_PanelB.KeyName = Id;
                    // Panel burn through the worker; the port is reconnected on both outcomes.
                    datasItem_PanelB.KeyValue = this.BurnAuthorize.Sn;
                    string errormsg = string.Empty;
                    if (this.BurnAuthorize.PanelBurn())
                    {
                        SetContent(Function.GetThemeDictionarytostring("Lang_Success"), 1, BackgroundColor.DarkGreenColor);
                        datasItem_PanelB.Result = true;
                    }
                    else
                    {
                        SetContent(Function.GetThemeDictionarytostring("Lang_Failed"), -1, BackgroundColor.RedColor);
                        datasItem_PanelB.Result = false;
                        errormsg = Function.GetThemeDictionarytostring("Lang_Failed");
                        this.ComSet<T>();
                        CheckAutoMationStat(datasItem_PanelB, errormsg);
                        return;
                    }

                    this.ComSet<T>();

                    CheckAutoMationStat(datasItem_PanelB);
                }
                else if (setModel.PlatformName == "NewWay")
                {
                    // NewWay runs the step sequence in setModel.NewPlatformName; an empty list
                    // fails at once. On success the cloud log and then the station status must
                    // pass, on failure both are written as failed. The branch returns, so the SN
                    // box keeps its text.
                    DatasItem datasItem_PanelB = new EvriVan.Model.DatasItem();
                    datasItem_PanelB.KeyName = Id;
                    datasItem_PanelB.KeyValue = this.BurnAuthorize.Sn;

                    if (setModel.NewPlatformName.Count > 0)
                    {
                        if (NewWay<T>())
                        {
                            //上传日志

                            if (!BurnAuthorize.TestLogToCloud(EnumStationStatus.Pass))
                            {
                                BurnAuthorize.Stationstatus(EnumStationStatus.fail);
                                datasItem_PanelB.Result = false;
                                CheckAutoMationStat(datasItem_PanelB);
                                return;
                            }

                            if (!BurnAuthorize.Stationstatus(EnumStationStatus.Pass))
                            {
                                datasItem_PanelB.Result = false;
                                CheckAutoMationStat(datasItem_PanelB);
                                return;
                            }

                            SetContent(Function.GetThemeDictionarytostring("Lang_Success"), 1, BackgroundColor.DarkGreenColor);
                            datasItem_PanelB.Result = true;
                            CheckAutoMationStat(datasItem_PanelB);
                        }
                        else
                        {
                            BurnAuthorize.TestLogToCloud(EnumStationStatus.fail);
                            BurnAuthorize.Stationstatus(EnumStationStatus.fail);
                            datasItem_PanelB.Result = false;
                            CheckAutoMationStat(datasItem_PanelB);
                        }
                    }
                    else
                    {
                        datasItem_PanelB.Result = false;
                        CheckAutoMationStat(datasItem_PanelB);
                    }
                    return;
                }
                else
                {
                    SetContent(Function.GetThemeDictionarytostring("Lang_UnknownOperation"), -1, BackgroundColor.RedColor);
                }

                // Manual mode: after a flow that reaches this point the SN box is cleared for the
                // next scan, and only slot SN1 takes focus.
                if (!setModel.AutoRun)
                {
                    this.Dispatcher?.Invoke(() =>
                     {
                         this.SnTextBox.Text = string.Empty;
                         App.DoEvents();
                         if (Id == "SN1")
                         {
                             this.SnTextBox.Focus();
                         }
                     });
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the run: it is logged, shown in red, stored for ShowFailMsg
                // and the timer stops; nothing is reported through CheckAutoMationStat.
                Log.Log.SetInfo("线程异常task：" + ex);
                this.SetContent(Function.GetThemeDictionarytostring("Lang_Exception") + "：" + ex.Message, -1, BackgroundColor.RedColor);
                this.errorMsgInfo.Msg = ex.ToString();
                timer.Stop();
            }

        }
        /// <summary>
        /// 选择配置的变化
        /// </summary>
        /// <returns></returns>
        private bool NewWay<T>()
        where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            // Runs the configured steps in list order. For each step it scans this class's public
            // methods for a PlatformName attribute whose FunName equals the step's Name, closes
            // that generic method over T and invokes it; the first false ends the sequence with
            // false. Unmatched names are skipped. Example: PreBurn then Auth calls NewPreBurn<T>()
            // and NewAuth<T>(). The result is true only if at least one step matched and none
            // failed.
            bool check = false;
            foreach (var item in this.setModel.NewPlatformName)
            {
                foreach (var methodInfo in this.GetType().GetMethods())
                {
                    var customAttributes = methodInfo.GetCustomAttributes(typeof(EvriVan.Model.Attribute.PlatformNameAttribute), true);
                    if (customAttributes.Any())
                    {
                        var i = customAttributes[0] as EvriVan.Model.Attribute.PlatformNameAttribute;
                        if (i?.FunName == item.Name)
                        {
                            // The step methods take no parameters, hence the null arguments; an
                            // exception inside a step arrives wrapped in a
                            // TargetInvocationException and ends in TaskRun's catch.
                            check = (bool)methodInfo.MakeGenericMethod(typeof(T)).Invoke(this, null);

                            if (!check)
                                    return false;
                        }
                    }
                }
            }

            return check;
        }


        #region 自定义
        /// <summary>
        /// Authorize step. With the pinboard enabled it first switches to authorization mode, and a
        /// non-zero return reconnects and keeps the pinboard's debug message. Cloud log and station
        /// status are left to the NewWay branch of TaskRun.
        /// </summary>
        [PlatformName("Auth")]
        public bool NewAuth<T>()
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            if (this.setModel.AutopinboardEnable)
            {
                string msg = string.Empty;
                string debugMsg = string.Empty;
                if (SingletonInfo.GetInstance().Pinboard.AuthorizationMode(this.portName, ref msg, ref debugMsg) != 0)
                {
                    ComSet<T>();
                    errorMsgInfo.Msg = debugMsg;
                    return false;
                }
            }
            string _msg = string.Empty;
            if (this.BurnAuthorize.Authorize(ref _msg))
            {
                return true;
            }
            else
            {
                errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
                return false;
            }
        }

        /// <summary>
        /// Burn step: pinboard upgrade mode when enabled, then the worker's download; the port is
        /// reconnected whether the download passes or fails.
        /// </summary>
        [PlatformName("Burn")]
        public bool NewBurn<T>()
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            if (this.setModel.AutopinboardEnable)
            {
                string msg = string.Empty;
                string debugMsg = string.Empty;

                if (SingletonInfo.GetInstance().Pinboard.UpgradeMode(this.portName, ref msg, ref debugMsg) != 0)
                {
                    ComSet<T>();
                    errorMsgInfo.Msg = debugMsg;
                    return false;
                }
            }
            if (!BurnAuthorize.Do_download())
            {
                // Empty message and -1: only the background turns red, the worker's text stays.
                SetContent("", -1, BackgroundColor.RedColor);
                errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
                this.ComSet<T>();
                return false;
            }
            this.ComSet<T>();
            return true;
        }

        /// <summary>
        /// RF step. It switches the pinboard to RF mode, reconnects, resets one chip type, releases
        /// the port, switches the module to its RF production test firmware and runs either the esp
        /// tester or the instrument test chosen in the settings. It reconnects before returning
        /// true.
        /// </summary>
        [PlatformName("RF")]
        public bool NewRF<T>()
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            if (this.setModel.AutopinboardEnable)
            {
                string msg = "";
                string debugMsg = "";

                if (SingletonInfo.GetInstance().Pinboard.RFMode(this.portName, ref msg, ref debugMsg) != 0)
                {
                    SetContent(Function.GetThemeDictionarytostring("Lang_SwitchPinboardStatusFailed"), 0, BackgroundColor.RedColor);
                    return false;
                }

                this.ComSet<T>();
            }

            this.ComSet<T>();

            // One chip type is reset before the firmware switch, in the way chosen by
            // RFInstrumentTestMode.
            if (this.tokenInfo.result.ModuleModelChip.ToLower() == "bk7231n")
            {
                if (this.setModel.RFInstrumentTestMode == RFTestMode.Beken)
                {
                    Function.ResetModelhighBK7231NWithBeken(this.ComServer as T);
                }
                else
                {
                    Function.ResetModelhighBK7231N(this.ComServer as T);
                }
            }


            if (ComServer.ConnectEntity.IsOpen)
            {
                ComServer.Stop();
            }

            // An nbIot module in a NewWay sequence of more than one step gets 5 s before the
            // firmware switch.
            if(tokenInfo.result.Type.Equals("nbIot") && setModel.PlatformName.Equals("NewWay") && setModel.NewPlatformName.Count > 1)
            {
                System.Threading.Thread.Sleep(5000);
            }

            //烧录rf测试固件
            try
            {
                SetContent("SwitchToRFProductionTestFirmware", -1, BackgroundColor.DarkOrangeColor);
                // The module factory picks the module by type and switches it to the RF production
                // test firmware on this port; a failure shows the exception text and ends the step
                // without reconnecting.
                ModuleFactory.GetModule(tokenInfo.result.ModuleType, new ModuleParam
                {
                    ComPort = this.portName,
                    FirmwareKey = tokenInfo.result.FirmwareKey
                }).SwitchToRFProductionTestFirmware();
            }
            catch (Exception ex)
            {
                Log.Log.Logger.Error(ex, "SwitchToRFProductionTestFirmware error");
                SetContent(ex.Message, -1, BackgroundColor.RedColor);
                return false;
            }

            #region ESP32平台

            if (tokenInfo.result.ModuleModelChip.ToLower().Contains("esp"))
            {
                if (ComServer.Stop())
                {
                    // Staggers slots by number: SN2 waits 2000 ms before its RF test.
                    Thread.Sleep(int.Parse(Id.Substring(2)) * 1000);
                    if (RFTest(wiFiRfTest))
                    {
                      
                        this.ComSet<T>();
                        return true;
                    }
                    else
                    {
                        errorMsgInfo= wiFiRfTest.ErrorMsg();
                        SetContent(Function.GetThemeDictionarytostring("Lang_Failed"), -1, BackgroundColor.RedColor);

                        ComSet<T>();
                        return false;
                    }

                }
                else
                {
                    errorMsgInfo = wiFiRfTest.ErrorMsg();
                    this.ComSet<T>();
                    SetContent(Function.GetThemeDictionarytostring("Lang_Failed"), 0, BackgroundColor.RedColor);

                    return false;
                }
            }

            #endregion
            #region 非ESP32平台
            else
            {
                // Non-esp chips: amt and mt8820c run the instrument RF test, null_test runs the
                // line-loss calibration, and any other key runs no test and lets the step pass.
                switch (setModel.RFInstrumentTestObject.Key)
                {
                    case TestObject.amt:
                    case TestObject.mt8820c:
                        //射频测试
                        EldaVex.LogRFtest logRFtest = new EldaVex.LogRFtest();
                        EldaVex.TotalRFTestResultData pdata = new TotalRFTestResultData();
                        SetContent("RF开始测试", -1, BackgroundColor.DarkOrangeColor);

                        if (!IQRF(ref logRFtest, ref pdata))
                        {

                            SetContent(Function.GetThemeDictionarytostring("Lang_RFTestFailed"), -1, BackgroundColor.RedColor);
                            // Without order data a failure only reconnects; with it the RF data
                            // and log are stored in the worker and uploaded as failed.
                            if (tokenInfo.ShowOrderMsg == false)
                            {
                                ComSet<T>();
                                return false;
                            }
                            if (this.tokenInfo.result.Type == "wifi")
                            {
                                if (this.BurnAuthorize is NewWiFiBurnAuthorize newWiFiBurnAuthorize)
                                {
                                    newWiFiBurnAuthorize.testResult.RfInfo = logRFtest;
                                    newWiFiBurnAuthorize.record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord { Item = "RF测试结果", UsedTime = 0, Result = Calrebex.Module.LogTool.Models.TestItemResult.None, Data = Newtonsoft.Json.JsonConvert.SerializeObject(logRFtest) });
                                }
                            }

                            // Fills the worker's test log with the per-item RF data and the
                            // module's MAC before the upload.
                            this.BurnAuthorize.testLog.bizType = "itest";
                            this.BurnAuthorize.testLog.testResultData = JsonConvert.SerializeObject(pdata.DataList);
                            this.BurnAuthorize.testLog.mac = pdata.DutMac;
                            this.BurnAuthorize.TestLogToCloud(EnumStationStatus.fail);

                            this.ComSet<T>();
                            return false;
                        }

                        // A pass is uploaded only with order data; the station status is set later
                        // by the NewWay branch.
                        if (this.tokenInfo.ShowOrderMsg)
                        {
                            if (this.tokenInfo.result.Type == "wifi")
                            {
                                if (this.BurnAuthorize is NewWiFiBurnAuthorize newWiFiBurnAuthorize)
                                {
                                    newWiFiBurnAuthorize.testResult.RfInfo = logRFtest;
                                    newWiFiBurnAuthorize.record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord { Item = "RF测试结果", UsedTime = 0, Result = Calrebex.Module.LogTool.Models.TestItemResult.None, Data = Newtonsoft.Json.JsonConvert.SerializeObject(logRFtest) });
                                }
                            }
                            this.BurnAuthorize.testLog.bizType = "itest";
                            this.BurnAuthorize.testLog.testResultData = JsonConvert.SerializeObject(pdata.DataList);
                            this.BurnAuthorize.testLog.mac = pdata.DutMac;

                            this.BurnAuthorize.TestLogToCloud(EnumStationStatus.Pass);
                        }

                        break;

                    case TestObject.null_test:
                        EldaVex.WIFI2_4LineLoss line_loss = new EldaVex.WIFI2_4LineLoss();
                        if (!this.IQCable(ref line_loss))
                        {
                            SetContent(Function.GetThemeDictionarytostring("Lang_LineLossCalibrationFailed"), 0, BackgroundColor.RedColor);
                            if (this.setModel.AutopinboardEnable)
                            {
                                string msg = "";
                                string debugMsg = "";

                                SingletonInfo.GetInstance().Pinboard.RFMode(this.portName, ref msg, ref debugMsg);
                            }
                            this.ComSet<T>();
                            return false;
                        }

                        // Line-loss values for channels 1, 7 and 13, added to the success text
                        // only for the two instrument modes checked below.
                        string line_PrintLog = "CH1  :" + line_loss.Channel1Value +
                                              "\nCH7  :" + line_loss.Channel7Value +
                                              "\nCH13:" + line_loss.Channel13Value;

                        if (setModel.RFInstrumentTestMode == RFTestMode.CMW500 || setModel.RFInstrumentTestMode == RFTestMode.CMW500_Two)
                        {
                            SetContent(Function.GetThemeDictionarytostring("Lang_LineLossCalibrationSuccess") + "\n" + line_PrintLog, 1, BackgroundColor.DarkGreenColor);
                        }
                        else
                        {
                            SetContent(Function.GetThemeDictionarytostring("Lang_LineLossCalibrationSuccess"), 1, BackgroundColor.DarkGreenColor);
                        }

                        break;
                }
            }
            #endregion

            this.ComSet<T>();
            return true;
        }

        [PlatformName("PreBurn")]
        public bool NewPreBurn<T>()
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            // Pre-burn step by module. One chip type is booted through the control lines and
            // passes without reconnecting. nbIot uses the NB worker's PreBurn, a chip name
            // containing rtl8720cf releases the port first, and all others call PrepareBurn on the
            // wifi worker; these casts throw when the worker is of another type. Those three use
            // pinboard pre-burn mode first and reconnect on every outcome.
            if (tokenInfo.result.ModuleModelChip.ToLower().Contains("bk7231s"))
            {
                ComServer.ConnectEntity.Open();
                SetContent("BK预烧录中", 0, BackgroundColor.DarkOrangeColor);
                if (!BootModel(ComServer as WiFiComServer))
                {
                    SetContent("BK预烧录失败", 0, BackgroundColor.RedColor);
                    ComSet<T>();
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else if (tokenInfo.result.Type == "nbIot")
            {
                if (this.setModel.AutopinboardEnable)
                {
                    string msg = string.Empty;
                    string debugMsg = string.Empty;
                    if (SingletonInfo.GetInstance().Pinboard.PreBurnMode(this.portName, ref msg, ref debugMsg) != 0)
                    {
                        this.ComSet<T>();
                        return false;
                    }
                }

                if (!((NBBurnAuthorize)BurnAuthorize).PreBurn())
                {
                    this.ComSet<T>();
                    this.SetContent("预烧录失败", -1, BackgroundColor.RedColor);
                    errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
                    return false;
                }

                this.ComSet<T>();
                return true;
            }
            else if (tokenInfo.result.ModuleModelChip.ToLower().Contains("rtl8720cf"))
            {
                ComServer.Stop();
                if (this.setModel.AutopinboardEnable)
                {
                    string msg = string.Empty;
                    string debugMsg = string.Empty;
                    if (SingletonInfo.GetInstance().Pinboard.PreBurnMode(this.portName, ref msg, ref debugMsg) != 0)
                    {
                        this.ComSet<T>();
                        return false;
                    }
                }

                if (!((NewWiFiBurnAuthorize)BurnAuthorize).RTL_CF_PrepareBurn())
                {
                    this.ComSet<T>();
                    this.SetContent("预烧录失败", -1, BackgroundColor.RedColor);
                    errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
                    return false;
                }

                this.ComSet<T>();
                return true;
            }
            else
            {
                if (this.setModel.AutopinboardEnable)
                {
                    string msg = string.Empty;
                    string debugMsg = string.Empty;
                    if (SingletonInfo.GetInstance().Pinboard.PreBurnMode(this.portName, ref msg, ref debugMsg) != 0)
                    {
                        this.ComSet<T>();
                        return false;
                    }
                }

                if (!((NewWiFiBurnAuthorize)BurnAuthorize).PrepareBurn())
                {
                    this.ComSet<T>();
                    this.SetContent("预烧录失败", -1, BackgroundColor.RedColor);
                    errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
                    return false;
                }

                this.ComSet<T>();
                return true;
            }

        }
        /// <summary>
        /// Double check step: pinboard authorization mode when enabled, then the worker's
        /// DoubleCheck, whose message is not used further.
        /// </summary>
        [PlatformName("DoubleCheck")]
        public bool NewDoubleCheck<T>()
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            if (this.setModel.AutopinboardEnable)
            {
                string msg = string.Empty;
                string debugMsg = string.Empty;
                if (SingletonInfo.GetInstance().Pinboard.AuthorizationMode(this.portName, ref msg, ref debugMsg) != 0)
                {
                    this.ComSet<T>();
                    errorMsgInfo.Msg = debugMsg;
                    return false;
                }
            }
            string msg2 = string.Empty;
            if (BurnAuthorize.DoubleCheck(ref msg2))
            {
                return true;
            }
            else
            {
                errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
                return false;
            }
        }


        /// <summary>
        /// Test-only step: pinboard authorization mode when enabled, then the worker's Test.
        /// </summary>
        [PlatformName("OnlyTest")]
        public bool NewTest<T>()
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            if (this.setModel.AutopinboardEnable)
            {
                string msg = string.Empty;
                string debugMsg = string.Empty;
                if (SingletonInfo.GetInstance().Pinboard.AuthorizationMode(this.portName, ref msg, ref debugMsg) != 0)
                {
                    this.ComSet<T>();
                    errorMsgInfo.Msg = debugMsg;
                    return false;
                }
            }
            if (BurnAuthorize.Test())
            {
                return true;
            }
            else
            {
                errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
                return false;
            }
        }

        #endregion

        /// <summary>
        /// 初始化计时器
        /// </summary>
        private void DispatcherTimer()
        {
            // Prepares the one-second run timer. It is created once per slot, and removing the
            // handler before adding it keeps a single subscription however often a run starts. The
            // parameterless constructor binds the timer to the dispatcher of the calling thread,
            // where its ticks are raised.
            AllTime = 1;
            if (timer == null)
                timer = new DispatcherTimer();
            timer.Tick -= new EventHandler(timer_Tick);//防止多次访问此函数时多次触发timer_Tick函数
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = new TimeSpan(0, 0, 0, 1);
        }


        /// <summary>
        /// 校准
        /// </summary>
        /// <returns></returns>
        private bool IQRFTest<T>(ref string ErrorMsgPrint)
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            // RF step for the RF and AuthAndRF flows. It works like NewRF for non-esp chips, with
            // one more chip reset, and with order data it also sets the station status: failed
            // after a failed test, passed after a pass unless the flow is AuthAndRF, where Auth<T>
            // sets it later. ErrorMsgPrint receives the text reported to automation.
            if (this.setModel.AutopinboardEnable)
            {
                string msg = "";
                string debugMsg = "";

                if (SingletonInfo.GetInstance().Pinboard.RFMode(portName,ref msg,ref debugMsg) != 0)
                {
                    SetContent(Function.GetThemeDictionarytostring("Lang_SwitchPinboardStatusFailed"), 0, BackgroundColor.RedColor);
                    return false;
                }
                this.ComSet<T>();
            }

            // Reconnected so the chip resets below have an open server.
            this.ComSet<T>();
            if (this.tokenInfo.result.ModuleModelChip.ToLower() == "bk7231n")
            {
                if (this.setModel.RFInstrumentTestMode == RFTestMode.Beken)
                {
                    Function.ResetModelhighBK7231NWithBeken(this.ComServer as T);
                }
                else
                {
                    Function.ResetModelhighBK7231N(this.ComServer as T);
                }
            }
            if (tokenInfo.result.ModuleModelChip.ToLower() == "ecr6600-ts2d")
            {
                Function.ResetECR6600Model(this.ComServer as T);
            }

            // The port is released so the firmware switch and the instrument can use it.
            if (ComServer.ConnectEntity.IsOpen)
            {
                ComServer.Stop();
            }

            //烧录rf测试固件
            try
            {
                SetContent("SwitchToRFProductionTestFirmware", -1, BackgroundColor.DarkOrangeColor);
                ModuleFactory.GetModule(tokenInfo.result.ModuleType, new ModuleParam
                {
                    ComPort = this.portName,
                    FirmwareKey = tokenInfo.result.FirmwareKey
                }).SwitchToRFProductionTestFirmware();
            }
            catch (Exception ex)
            {
                Log.Log.Logger.Error(ex, "SwitchToRFProductionTestFirmware error");
                SetContent(ex.Message, -1, BackgroundColor.RedColor);
                return false;
            }

            switch (setModel.RFInstrumentTestObject.Key)
            {
                case TestObject.amt:
                case TestObject.mt8820c:
                    //射频测试
                    EldaVex.LogRFtest logRFtest = new EldaVex.LogRFtest();
                    EldaVex.TotalRFTestResultData pdata = new TotalRFTestResultData();

                    if (!IQRF(ref logRFtest, ref pdata))
                    {

                        SetContent(Function.GetThemeDictionarytostring("Lang_RFTestFailed"), -1, BackgroundColor.RedColor);
                        ErrorMsgPrint = Function.GetThemeDictionarytostring("Lang_RFTestFailed");

                        // Without order data a failure only puts the pinboard back into RF mode
                        // and reconnects.
                        if (tokenInfo.ShowOrderMsg == false)
                        {
                            if (setModel.AutopinboardEnable)
                            {
                                string msg = "";
                                string debugMsg = "";
                                SingletonInfo.GetInstance().Pinboard.RFMode(this.portName, ref msg, ref debugMsg);
                            }
                            this.ComSet<T>();
                            return false;
                        }
                        if (this.tokenInfo.result.Type == "wifi")
                        {
                            if (this.BurnAuthorize is NewWiFiBurnAuthorize newWiFiBurnAuthorize)
                            {
                                newWiFiBurnAuthorize.testResult.RfInfo = logRFtest;
                                newWiFiBurnAuthorize.record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord { Item = "RF测试结果", UsedTime = 0, Result = Calrebex.Module.LogTool.Models.TestItemResult.Fail, Data = Newtonsoft.Json.JsonConvert.SerializeObject(logRFtest) });
                            }
                        }

                        this.BurnAuthorize.testLog.bizType = "itest";
                        this.BurnAuthorize.testLog.testResultData = JsonConvert.SerializeObject(pdata.DataList);
                        this.BurnAuthorize.testLog.mac = pdata.DutMac;
                        // A failed upload marks the station failed with its own text; otherwise
                        // the station is still marked failed and a failed update gets another
                        // text. Both paths return false.
                        if (!this.BurnAuthorize.TestLogToCloud(EnumStationStatus.fail))
                        {
                            this.BurnAuthorize.Stationstatus(EnumStationStatus.fail);

                            if (setModel.AutopinboardEnable)
                            {
                                string msg = "";
                                string debugMsg = "";

                                SingletonInfo.GetInstance().Pinboard.RFMode(this.portName, ref msg, ref debugMsg);
                            }
                            ErrorMsgPrint = "TestLog To Cloud Fail";
                            //上传日志
                            this.ComSet<T>();
                            return false;
                        }

                        if (!this.BurnAuthorize.Stationstatus(EnumStationStatus.fail))
                        {
                            this.ComSet<T>();
                            ErrorMsgPrint = "工位更新失败";
                            return false;
                        }

                        this.ComSet<T>();
                        return false;
                    }

                    if (this.tokenInfo.ShowOrderMsg)
                    {
                        if (this.tokenInfo.result.Type == "wifi")
                        {
                            if (this.BurnAuthorize is NewWiFiBurnAuthorize newWiFiBurnAuthorize)
                            {
                                newWiFiBurnAuthorize.testResult.RfInfo = logRFtest;
                                newWiFiBurnAuthorize.record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord { Item = "RF测试结果", UsedTime = 0, Result = Calrebex.Module.LogTool.Models.TestItemResult.Pass, Data = Newtonsoft.Json.JsonConvert.SerializeObject(logRFtest) });
                            }
                        }

                        this.BurnAuthorize.testLog.bizType = "itest";
                        this.BurnAuthorize.testLog.testResultData = JsonConvert.SerializeObject(pdata.DataList);
                        this.BurnAuthorize.testLog.mac = pdata.DutMac;

                        if (!this.BurnAuthorize.TestLogToCloud(EnumStationStatus.Pass))
                        {

                            this.BurnAuthorize.Stationstatus(EnumStationStatus.fail);

                            SetContent("日志上传失败", -1, BackgroundColor.RedColor);
                            this.ComSet<T>();
                            ErrorMsgPrint = "日志上传失败";
                            return false;
                        }

                        // AuthAndRF leaves the station pass to Auth<T>, which runs after this
                        // test.
                        if (setModel.PlatformName != "AuthAndRF")
                        {
                            if (!this.BurnAuthorize.Stationstatus(EnumStationStatus.Pass))
                            {
                                this.ComSet<T>();
                                SetContent("站位上传失败", -1, BackgroundColor.RedColor);
                                ErrorMsgPrint = "站位上传失败";

                                return false;
                            }
                        }
                    }

                    break;
                case TestObject.null_test:
                    #region  射频测试-线损校准
                    EldaVex.WIFI2_4LineLoss Lim_line_loss = new EldaVex.WIFI2_4LineLoss();
                    if (!IQCable(ref Lim_line_loss))
                    {
                        SetContent(Function.GetThemeDictionarytostring("Lang_LineLossCalibrationFailed"), 0, BackgroundColor.RedColor);
                        ErrorMsgPrint = Function.GetThemeDictionarytostring("Lang_LineLossCalibrationFailed");
                        if (setModel.AutopinboardEnable)
                        {
                            string msg = "";
                            string debugMsg = "";
                            SingletonInfo.GetInstance().Pinboard.RFMode(this.portName, ref msg, ref debugMsg);
                        }
                        this.ComSet<T>();
                        return false;
                    }

                    string Lim_line_PrintLog = "CH1  :" + Lim_line_loss.Channel1Value +
                                          "\nCH7  :" + Lim_line_loss.Channel7Value +
                                          "\nCH13:" + Lim_line_loss.Channel13Value;
                    if(setModel.RFInstrumentTestMode == RFTestMode.CMW500 || setModel.RFInstrumentTestMode == RFTestMode.CMW500_Two)
                    {
                        SetContent(Function.GetThemeDictionarytostring("Lang_LineLossCalibrationSuccess")+"\n"+ Lim_line_PrintLog, 1, BackgroundColor.DarkGreenColor);
                    }
                    else
                    {
                        SetContent(Function.GetThemeDictionarytostring("Lang_LineLossCalibrationSuccess"),1, BackgroundColor.DarkGreenColor);
                    }
                    #endregion

                    break;
            }

            this.ComSet<T>();
            return true;
        }

        /// <summary>
        /// 射频测试
        /// </summary>
        /// <param name="testlog"></param>
        /// <param name="ppdata"></param>
        /// <returns></returns>
        private bool IQRF(ref EldaVex.LogRFtest testlog, ref EldaVex.TotalRFTestResultData ppdata)
        {
            // Runs the instrument RF test for this slot. The COM port is mapped to an instrument
            // port through ListRFport2Com; the text from the third character of RFport is parsed,
            // so an RFport of RF3 gives 3, and the current port must have an entry or the null
            // from Find throws. A return of 0 from Do_RF_test means pass.
            this.SetContent(Function.GetThemeDictionarytostring("Lang_RFTest") + "...", 0.25, BackgroundColor.DarkOrangeColor);
            // The local portName shadows the field; this.portName is still the COM port.
            var portName = this.setModel.ListRFport2Com.Find(p => p.COMnum == this.portName).RFport.Substring(2);
            var port = int.Parse(portName);
            string chip = tokenInfo.result.ModuleModelChip;
            string ErrorMsgPrint = "";
            string ErrorMsg = "";
            int ret_value = SingletonInfo.GetInstance().RFTest.Do_RF_test(this.portName, port, chip, ref ErrorMsg, ref ErrorMsgPrint);
            // The process data is fetched on pass and fail alike, so callers can upload it either
            // way.
            ppdata = SingletonInfo.GetInstance().RFTest.GetRFProcessData(port);
            string RFResult = ret_value == 0 ? "success" : "fail";
            if (this.tokenInfo.ShowOrderMsg)
            {
                // The cloud log object is built only with order data, which needs WorkOrderInfo
                // and the worker's SN.
                testlog = SingletonInfo.GetInstance().RFTest.InitCloudLogParam(RFResult, tokenInfo.result.ModuleType, this.setModel.GoldPlateSN, port, this.WorkOrderInfo.result.OrderCode, this.BurnAuthorize.Sn, ErrorMsgPrint);
            }
            
            if (ret_value == 0)
            {
                return true;
            }
            // On failure the printable message becomes the failure details.
            errorMsgInfo.Msg = ErrorMsgPrint; 
            Log.Log.SetInfo(this.portName + " RF测试错误：" + ErrorMsgPrint);
            return false;
        }

        /// <summary>
        /// 线损校准
        /// </summary>
        /// <param name="LineLoss"></param>
        /// <returns></returns>
        private bool IQCable(ref EldaVex.WIFI2_4LineLoss LineLoss)
        {
            // Line-loss calibration on the mapped instrument port, with the same ListRFport2Com
            // lookup as IQRF; the call fills LineLoss and returns 0 on success.
            this.SetContent(Function.GetThemeDictionarytostring("Lang_LineLossCalibration") + "...", 0.25, BackgroundColor.DarkOrangeColor);
            var portName = this.setModel.ListRFport2Com.Find(p => p.COMnum == this.portName).RFport.Substring(2);
            var port = int.Parse(portName);
            string chip = tokenInfo.result.ModuleModelChip;
            string ErrorMsg = "";
            string ErrorMsgPrint = "";
            if (SingletonInfo.GetInstance().RFTest.LineLossCalibration(this.portName, port, chip, ref LineLoss, ref ErrorMsg, ref ErrorMsgPrint) == 0)
            {
                return true;
            }
            errorMsgInfo.Msg = ErrorMsgPrint;
            Log.Log.SetInfo(this.portName + " RF线损校准错误：" + ErrorMsgPrint);
            return false;
        }

        private void timer_Tick(Object obj, EventArgs e)
        {
            // Raised once per second on the timer's dispatcher; the label shows the count with an
            // s suffix.
            AllTime = AllTime + 1;
            this.ShowModel.LabelTimer = Function.GetThemeDictionarytostring("Lang_Time") + "：" + this.AllTime.ToString() + "s";
        }

        //射频测试
        private bool RFTest(WiFiRFTest wiFiRfTest)
        {
            // Shows the RF testing state, then runs the tester synchronously.
            SetContent(Function.GetThemeDictionarytostring("Lang_RFTesting"), 0, BackgroundColor.DarkOrangeColor);
            return wiFiRfTest.RFTest();
        }

        private bool BKRFTest(WiFiRFTest wiFiRfTest)
        {
            SetContent(Function.GetThemeDictionarytostring("Lang_RFTesting"), 0, BackgroundColor.DarkOrangeColor);
            return wiFiRfTest.BK_RF_Test(portName, "COM36");
        }

        /// <summary>
        /// 烧录
        /// </summary>
        private bool Burn<T>(ref string errormsg)
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            // Download step of the Burn flow. Failure: red background, the worker's error into
            // errorMsgInfo and errormsg, reconnect, and with order data the station marked failed.
            // Success: reconnect, then with order data the station must be set to pass before
            // success shows. No cloud log is uploaded here.
            if (!BurnAuthorize.Do_download())
            {
                SetContent("", -1, BackgroundColor.RedColor);
                errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
                errormsg = errorMsgInfo.Msg;
                this.ComSet<T>();
                if (!this.tokenInfo.ShowOrderMsg)
                {
                    return false;
                }

                BurnAuthorize.Stationstatus(EnumStationStatus.fail);
                return false;
            }

            this.ComSet<T>();
            if (!this.tokenInfo.ShowOrderMsg)
            {
                SetContent(Function.GetThemeDictionarytostring("Lang_Success"), 1, BackgroundColor.DarkGreenColor);
                return true;
            }

            if (!BurnAuthorize.Stationstatus(EnumStationStatus.Pass))
            {
                errormsg = "工位更新失败";
                return false;
            }

            SetContent(Function.GetThemeDictionarytostring("Lang_Success"), 1, BackgroundColor.DarkGreenColor);
            return true;
        }

        /// <summary>
        /// 换字符串校验
        /// </summary>
        private bool Replacement<T>()
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            // Replacement check. On failure the worker's error is kept and the port reconnected;
            // on success reconnecting is left to the caller.
            if (!BurnAuthorize.ReplacementInfoCheck())
            {
                SetContent("", -1, BackgroundColor.RedColor);
                errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
                this.ComSet<T>();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 独立授权
        /// </summary>
        private bool IndAuth<T>()
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            // Independent authorize. On success only colour and progress change; the message
            // stays.
            if (!BurnAuthorize.IndependentAuthorize())
            {
                SetContent("", -1, BackgroundColor.RedColor);
                errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
                this.ComSet<T>();
                return false;
            }
            SetContent("", 1, BackgroundColor.DarkGreenColor);
            return true;
        }

        /// <summary>
        /// 独立检验
        /// </summary>
        private bool IndDoubleCheck<T>()
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            if (!BurnAuthorize.IndependentDoubleCheck())
            {
                SetContent("", -1, BackgroundColor.RedColor);
                errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
                this.ComSet<T>();
                return false;
            }
            SetContent("", 1, BackgroundColor.DarkGreenColor);
            return true;
        }

        /// <summary>
        /// 烧录授权
        /// </summary>
        private bool Auth<T>(ref string error)
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {
            // Downloads and authorizes one module: pinboard upgrade mode, a stacked-board check
            // for bluetooth in automation with order data, the download, a reconnect, Authorize,
            // then with order data a pass log and station pass, and with Autodoublecheck in
            // automation a second check under the second-check station. Failures fill errorMsgInfo
            // and, with order data, most of them mark log and station failed.
            if (this.setModel.AutopinboardEnable)
            {
                string msg = string.Empty;
                string debugMsg = string.Empty;
                if (SingletonInfo.GetInstance().Pinboard.UpgradeMode(this.portName, ref msg, ref debugMsg) != 0)
                {
                    this.ComSet<T>();
                    errorMsgInfo.Msg = debugMsg;
                    return false;
                }
            }

            //叠板检测
            if (this.tokenInfo.ShowOrderMsg && this.setModel.AutomationState)
            {
                if (this.tokenInfo?.result?.Type == "bluetooth")
                {
                    string stackedMsg = string.Empty;
                    // A non-zero result means a stacked board or a MAC that could not be read from
                    // the burned module; the message tells which.
                    if (BurnAuthorize.GetStackedBoard(ref stackedMsg) != 0)
                    {
                        if (!string.IsNullOrEmpty(stackedMsg))
                        {
                            errorMsgInfo.Msg = "发生叠板!!!" + stackedMsg;
                            error = errorMsgInfo.Msg;
                        }
                        else
                        {
                            errorMsgInfo.Msg = "已烧录模组获取MAC失败";
                            error = errorMsgInfo.Msg;
                        }
                        this.ComSet<T>();
                        BurnAuthorize.TestLogToCloud(EnumStationStatus.fail);
                        BurnAuthorize.Stationstatus(EnumStationStatus.fail);
                        return false;
                    }
                }
            }

            // The download runs unless OnlyAuth and PositionTest are both set; with OnlyAuth alone
            // it still runs.
            if (!this.setModel.OnlyAuth || !this.setModel.PositionTest)
            {
                if (!BurnAuthorize.Do_download())
                {
                    SetContent("", -1, BackgroundColor.RedColor);
                    errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
                    error = BurnAuthorize.GetErrorMsgInfo()?.Msg;
                    this.ComSet<T>();
                    if (!this.tokenInfo.ShowOrderMsg)
                    {
                        return false;
                    }
                    BurnAuthorize.TestLogToCloud(EnumStationStatus.fail);
                    BurnAuthorize.Stationstatus(EnumStationStatus.fail);
                    return false;
                }
            }

            // Authorization runs on a fresh connection after the download.
            this.ComSet<T>();
            string authMsg = string.Empty;
            if (BurnAuthorize.Authorize(ref authMsg))
            {
                if (!this.tokenInfo.ShowOrderMsg)
                {
                    SetContent(Function.GetThemeDictionarytostring("Lang_Success"), 1, BackgroundColor.DarkGreenColor);
                    return true;
                }

                if (!BurnAuthorize.TestLogToCloud(EnumStationStatus.Pass))
                {
                    BurnAuthorize.Stationstatus(EnumStationStatus.fail);
                    errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
                    error = BurnAuthorize.GetErrorMsgInfo().Msg;
                    return false;
                }

                if (!BurnAuthorize.Stationstatus(EnumStationStatus.Pass))
                {
                    errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
                    error = BurnAuthorize.GetErrorMsgInfo().Msg;
                    return false;
                }

                //合站二次检
                if (this.setModel.Autodoublecheck && this.tokenInfo.ShowOrderMsg && this.setModel.AutomationState)
                {
                    foreach (var craftLine in this.WorkOrderInfo.CmbCraftLineModelList)
                    {
                        if (craftLine.StationInfo.Desc == "二次检测")
                        {
                            BurnAuthorize.CurStationInfo = craftLine.StationInfo;
                        }
                    }

                    if (this.setModel.AutopinboardEnable)
                    {
                        string msg = string.Empty;
                        string debugMsg = string.Empty;
                        if (SingletonInfo.GetInstance().Pinboard.AuthorizationMode(this.portName, ref msg, ref debugMsg) != 0)
                        {
                            this.ComSet<T>();
                            errorMsgInfo.Msg = debugMsg;
                            return false;
                        }
                    }

                    // A failed SN check returns false without a log upload or station update.
                    if (!BurnAuthorize.CheckSn())
                    {
                        return false;
                    }

                    // Turns off the RSSI and GPIO tests in the worker's own settings clone for
                    // this check; the slot's setModel is unaffected.
                    BurnAuthorize._setModel.WiFi5G_RSSI = false;
                    BurnAuthorize._setModel.WiFiType_BleRSSI = false;
                    BurnAuthorize._setModel.ZigbeeType_BleRSSI = false;
                    BurnAuthorize._setModel.RssiTest = false;
                    BurnAuthorize._setModel.GpioTest = false;

                    string checkMsg = string.Empty;
                    if (!BurnAuthorize.DoubleCheck(ref checkMsg))
                    {
                        return false;
                    }

                    if (!BurnAuthorize.TestLogToCloud(EnumStationStatus.Pass))
                    {
                        BurnAuthorize.Stationstatus(EnumStationStatus.fail);
                        errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
                        error = BurnAuthorize.GetErrorMsgInfo().Msg;
                        return false;
                    }

                    if (!BurnAuthorize.Stationstatus(EnumStationStatus.Pass))
                    {
                        errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
                        error = BurnAuthorize.GetErrorMsgInfo().Msg;
                        return false;
                    }
                }

                SetContent(Function.GetThemeDictionarytostring("Lang_Success"), 1, BackgroundColor.DarkGreenColor);
                return true;
            }

            // Authorize failed: the worker's details become errorMsgInfo and the error text, and
            // with order data log and station are marked failed.
            errorMsgInfo = BurnAuthorize.GetErrorMsgInfo();
            error = BurnAuthorize.GetErrorMsgInfo().Msg;
            if (!this.tokenInfo.ShowOrderMsg)
            {
                return false;
            }
            BurnAuthorize.TestLogToCloud(EnumStationStatus.fail);
            BurnAuthorize.Stationstatus(EnumStationStatus.fail);
            return false;
        }

        /// <summary>
        /// Rebuilds the port list on opening, with a blank entry first. With ComPortIDShow the
        /// entries are port-serial pairs such as COM7-1234, which the start handlers cut back to
        /// COM7.
        /// </summary>
        private void ComboBoxPort_OnDropDownOpened(object sender, EventArgs e)
        {
            this.ComboBoxPort.Items.Clear();
            this.ComboBoxPort.Items.Add(string.Empty);
            if (!this.setModel.ComPortIDShow)
            {
                foreach (var s in SerialPort.GetPortNames())
                {
                    this.ComboBoxPort.Items.Add(s);
                }
            }
            else
            {
                var portSnList = new List<PortInfo>();
                PortBindSN.GetPortSNPairs(ref portSnList, true);
                foreach (var item in portSnList)
                {
                    this.ComboBoxPort.Items.Add(item.PortName + "-" + item.PortSN);
                }
            }

        }

        /// <summary>
        /// Refreshes the JLink list with the serial numbers Function.JLinkGetSN returns, after a
        /// blank entry.
        /// </summary>
        private void ComboBoxJink_OnDropDownOpened(object sender, EventArgs e)
        {
            List<string> jlinklist = new List<string>();
            Function.JLinkGetSN(ref jlinklist);
            ComboBoxJink.Items.Clear();
            ComboBoxJink.Items.Add(string.Empty);
            foreach (var item in jlinklist)
            {
                ComboBoxJink.Items.Add(item);
            }
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            ShowFailMsg();
        }

        /// <summary>
        /// Shows the last failure. Without an error code the local message is shown; with a code
        /// the error is looked up through CalrebexCloudHelp in Chinese and the returned code and
        /// solution are added. The dialog call is not awaited, so focus returns to the SN box at
        /// once.
        /// </summary>
        private void ShowFailMsg()
        {
            MetroWindow metroWindow = Window.GetWindow(this) as MetroWindow;
            if (errorMsgInfo != null)
            {
                if (string.IsNullOrEmpty(errorMsgInfo.ErrorCode))
                {
                    DialogManager.ShowMessageAsync(metroWindow, Function.GetThemeDictionarytostring("Lang_ErrorDetails"),
                        Function.GetThemeDictionarytostring("Lang_ErrorInformation") + "  " + errorMsgInfo.Msg + "\n" + Function.GetThemeDictionarytostring("Lang_ErrorCode") + "  " + errorMsgInfo.ErrorCode + "\n");
                }
                else
                {
                    errorMsgInfo.Language = Model.Language.zh;
                    var cloudError = CalrebexCloudHelp.GetErrorInfo(errorMsgInfo);

                    DialogManager.ShowMessageAsync(metroWindow, Function.GetThemeDictionarytostring("Lang_ErrorDetails"),
                        Function.GetThemeDictionarytostring("Lang_ErrorInformation") + "  " + errorMsgInfo.Msg + "\n" + Function.GetThemeDictionarytostring("Lang_ErrorCode") + "  " + cloudError?.result?.code + "\n" + Function.GetThemeDictionarytostring("Lang_Solution") +
                        "\n" + cloudError?.result?.solution);
                }
            }
            this.SnTextBox.Focus();
        }

        /// <summary>
        /// Enter in the SN box, or a call with a null sender, starts the next action. The Pack
        /// platform runs pack() synchronously; ScanningTrigger without AutoRun starts
        /// Run&lt;T&gt;(true) for the token type, passing Run's ScanningTrigger check. Only on
        /// Enter does the cursor jump to the next slot or the Ready state show.
        /// </summary>
        private void SnTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {

            // A null e gives a null key, so the call from GetSnData falls through to the sender ==
            // null branch.
            if (e?.Key == Key.Return)
            {
                if (this.setModel.PlatformName == "Pack")
                {
                    SetContent(Function.GetThemeDictionarytostring("Lang_Ready"), 0, BackgroundColor.DarkOrangeColor);
                    App.DoEvents();
                    if (this.pack())
                    {
                        SetContent(Function.GetThemeDictionarytostring("Lang_Success"), 1, BackgroundColor.DarkGreenColor);
                    }
                }
                else
                {
                    if (this.setModel.ScanningTrigger && (!setModel.AutoRun))
                    {
                        if (tokenInfo.result.Type == "wifi")
                        {
                            t = new Task(() => { this.Run<WiFiComServer>(true); });
                            t.Start();
                        }
                        else if (tokenInfo.result.Type == "bluetooth")
                        {
                            t = new Task(() => { this.Run<BleComServer>(true); });
                            t.Start();
                        }
                        else if (tokenInfo.result.Type == "zigbee")
                        {
                            t = new Task(() => { this.Run<ModuleType.Zigbee.ZigbeeComServer>(true); });
                            t.Start();
                        }
                        else if (tokenInfo.result.Type == "ty-smesh")
                        {
                            if (string.IsNullOrEmpty(TxtChannel.Text))
                            {
                                return;
                            }
                            t = new Task(() => { this.Run<ModuleType.SubG.SubGComServer>(true); });
                            t.Start();
                        }
                        else
                        {
                            SetContent(Function.GetThemeDictionarytostring("Lang_ChlipTypeError") + tokenInfo.result.Type + "！", 0, BackgroundColor.RedColor);
                        }
                    }
                    else
                    {
                        if (setModel.CursorAutoJump)
                        {
                            // Sends this slot's number: SN2 sends 2.
                            Messenger.Default.Send<int>(int.Parse(Id.Replace("SN", "")), "CursorAutoJump");
                        }
                        else
                        {
                            SetContent(Function.GetThemeDictionarytostring("Lang_Ready"), 0, BackgroundColor.DarkOrangeColor);
                        }
                    }
                }

            }
            else if (sender == null)
            {
                if (this.setModel.PlatformName == "Pack")
                {
                    if (this.pack())
                    {
                        SetContent(Function.GetThemeDictionarytostring("Lang_Success"), 1, BackgroundColor.DarkGreenColor);
                    }
                }
                else
                {
                    if (this.setModel.ScanningTrigger && (!setModel.AutoRun))
                    {
                        if (tokenInfo.result.Type == "wifi")
                        {
                            t = new Task(() => { this.Run<WiFiComServer>(true); });
                            t.Start();
                        }
                        else if (tokenInfo.result.Type == "bluetooth")
                        {
                            t = new Task(() => { this.Run<BleComServer>(true); });
                            t.Start();
                        }
                        else if (tokenInfo.result.Type == "zigbee")
                        {
                            t = new Task(() => { this.Run<ModuleType.Zigbee.ZigbeeComServer>(true); });
                            t.Start();
                        }
                        else if (tokenInfo.result.Type == "ty-smesh")
                        {
                            if (string.IsNullOrEmpty(TxtChannel.Text))
                            {
                                return;
                            }
                            t = new Task(() => { this.Run<ModuleType.SubG.SubGComServer>(true); });
                            t.Start();
                        }
                        else
                        {
                            SetContent(Function.GetThemeDictionarytostring("Lang_ChlipTypeError") + tokenInfo.result.Type + "！", 0, BackgroundColor.RedColor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks and packs the scanned module. It broadcasts token, settings, work order and
        /// station, then checks the SN against the order code (CheckSN, order data and NotPack),
        /// the QR angle and, unless NotPack, packs. Each failure reports false and closes the
        /// relay; success reports true, and TaskRun opens the relay when the fixture triggers.
        /// </summary>
        private bool pack()
        {
            this.packing = new Pack(this.SetContent, Id);
            this.Dispatcher?.Invoke(() => { this.packing.Sn = this.SnTextBox.Text; });

            DatasItem datasItem_Pack = new EvriVan.Model.DatasItem();
            datasItem_Pack.KeyName = Id;
            datasItem_Pack.KeyValue = packing.Sn;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<TokenInfoModel>(this.tokenInfo, "BllTokenInfo");
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<SettingModel>(this.setModel, "SettingModel");
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<WorkOrderInfoModel>(this.WorkOrderInfo, "BllWorkOrderInfo");
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<StationInfo>(this.CurStationInfo, "BllCurStationInfo");

            if (this.setModel.CheckSN && this.tokenInfo.ShowOrderMsg && this.setModel.NotPack)
            {
                // The SN must contain the order code; with a null order code string.Contains
                // throws ArgumentNullException.
                if (string.IsNullOrEmpty(this.packing.Sn) || !this.packing.Sn.Contains(WorkOrderInfo?.result?.OrderCode))
                {
                    SetContent("二维码识别错误（空）", 0, BackgroundColor.RedColor);
                    datasItem_Pack.Result = false;
                    CheckAutoMationStat(datasItem_Pack);
                    RelayClose();
                    return false;
                }
            }

            //二维码角度判断
            if (setModel.QrAngleCheck)
            {
                if (setModel.QrAngle_0)
                {
                    if (QRAngle != 0)
                    {
                        Thread.Sleep(200);
                        SetContent("标签二维码方向错误", -1, BackgroundColor.RedColor);
                        datasItem_Pack.Result = false;
                        CheckAutoMationStat(datasItem_Pack);
                        RelayClose();
                        return false;
                    }
                }
                else if (setModel.QrAngle_90)
                {
                    if (QRAngle != 90)
                    {
                        Thread.Sleep(200);
                        SetContent("标签二维码方向错误", -1, BackgroundColor.RedColor);
                        datasItem_Pack.Result = false;
                        CheckAutoMationStat(datasItem_Pack);
                        RelayClose();
                        return false;
                    }
                }
                else if (setModel.QrAngle_180)
                {
                    if (QRAngle != 180)
                    {
                        Thread.Sleep(200);
                        SetContent("标签二维码方向错误", -1, BackgroundColor.RedColor);
                        datasItem_Pack.Result = false;
                        CheckAutoMationStat(datasItem_Pack);
                        RelayClose();
                        return false;
                    }
                }
                else if (setModel.QrAngle_270)
                {
                    if (QRAngle != 270)
                    {
                        Thread.Sleep(200);
                        SetContent("标签二维码方向错误", -1, BackgroundColor.RedColor);
                        datasItem_Pack.Result = false;
                        CheckAutoMationStat(datasItem_Pack);
                        RelayClose();
                        return false;
                    }
                }
            }

            string msg2 = string.Empty;
            // With NotPack only the checks above run and the module passes without packing.
            if (!setModel.NotPack)
            {
                if (!this.packing.NewPacking(ref msg2))
                {
                    SetContent(msg2, -1, BackgroundColor.RedColor);
                    datasItem_Pack.Result = false;
                    CheckAutoMationStat(datasItem_Pack);
                    RelayClose();
                    return false;
                }
            }

            datasItem_Pack.Result = true;
            CheckAutoMationStat(datasItem_Pack);
            return true;
        }

        /// <summary>
        /// Reports one slot result. It stops the timer, keeps the result in packstate for the
        /// relay, sends LocalDataState for this slot (also as VisionCMD with VisionPack), and in
        /// automation sends the item on SingleDatasItem. In manual single-slot mode without scan
        /// trigger or relay it broadcasts StopRun and RunBtnName, and StopRun also stops this
        /// slot's own port.
        /// </summary>
        public void CheckAutoMationStat(DatasItem datasItem, string errormsg = "")
        {
            timer?.Stop();

            packstate = datasItem.Result;

            LocalDataState localDataState = new LocalDataState
            {
                SN = this.Id,
                IsPass = datasItem.Result,
                SnId = this.snData?.Datas.Find(p => p.KeyName == this.Id)?.KeyValue,
            };
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<LocalDataState>(localDataState, "SetLocalDataState");
            if (this.setModel.VisionPack)
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<LocalDataState>(localDataState, "VisionCMD");
            }

            if (this.setModel.AutomationState)
            {
                switch (this.setModel.AutomationTypeObject.Key)
                {
                    case Model.Enum.AutomationTypeEnum.Integrator:
                    case Model.Enum.AutomationTypeEnum.IntergratorMac: 
                        {
                            // For the integrator types the item's value becomes the error text, so
                            // a pass sends an empty value in place of the SN; errormsg must not be
                            // null here.
                            datasItem.KeyValue = errormsg.Equals("")?"" :  errormsg;
                        }
                        break;
                    default: break;
                }

                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<DatasItem>(datasItem, "SingleDatasItem");
            }

            if (!setModel.AutoRun)
            {
                // MultipleSwitch 1*1 is the single-slot layout.
                if (this.setModel.MultipleSwitch == "1*1" && !this.setModel.ScanningTrigger && !this.setModel.RelaySwitch)
                {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>("", "StopRun");
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send("", "RunBtnName");
                }
            }
        }

        private void BurnAuthorizeShowUc_OnLoaded(object sender, RoutedEventArgs e)
        {

        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The list is sent after the view is constructed and before ShowDialog blocks until
            // the view closes.
            TestTimeView view = new TestTimeView();
            Messenger.Default.Send<ObservableCollection<TestTimeModel>>(TestTimemodel, "TestTimeInfo");
            view.ShowDialog();
            SnTextBox.Focus();
        }

        /// <summary>
        /// Puts the module into boot mode through the port's control lines: RTS high and DTR low
        /// three times 10 ms apart, a 500 ms wait, then polling CTS every 10 ms. It returns true
        /// once CTS is high, and false after 1501 polls (about 15 s after the wait) or on any
        /// exception.
        /// </summary>
        public static bool BootModel<T>(T obj)
            where T : class, Calrebex.Module.ICommunicationServer, new()
        {

            try
            {
                obj.GetConnectExtensions<Calrebex.Module.IComPortSignal>().SetSignal(Calrebex.Module.SignalType.RTS, true);
                obj.GetConnectExtensions<Calrebex.Module.IComPortSignal>().SetSignal(Calrebex.Module.SignalType.DTR, false);
                System.Threading.Thread.Sleep(10);
                obj.GetConnectExtensions<Calrebex.Module.IComPortSignal>().SetSignal(Calrebex.Module.SignalType.RTS, true);
                obj.GetConnectExtensions<Calrebex.Module.IComPortSignal>().SetSignal(Calrebex.Module.SignalType.DTR, false);
                System.Threading.Thread.Sleep(10);
                obj.GetConnectExtensions<Calrebex.Module.IComPortSignal>().SetSignal(Calrebex.Module.SignalType.RTS, true);
                obj.GetConnectExtensions<Calrebex.Module.IComPortSignal>().SetSignal(Calrebex.Module.SignalType.DTR, false);
                System.Threading.Thread.Sleep(500);
                int i = 0;
                while (!obj.GetConnectExtensions<Calrebex.Module.IComPortSignal>().GetSignal(Calrebex.Module.SignalType.CTS))
                {
                    i++;
                    System.Threading.Thread.Sleep(10);
                    if (i > 1500)
                    {
                        return false;
                    }
                }

                return true;

            }
            catch (Exception e)
            {
                Log.Log.SetInfo("ResetModel：" + e.Message);
                return false;
            }

        }

        /// <summary>
        /// Lists the ids of BLE burn entries that exist and burned successfully; TaskRun parses the
        /// selected id as an int. tokenInfo must be loaded before the box is opened.
        /// </summary>
        private void ComboBoxBleID_OnDropDownOpened(object sender, EventArgs e)
        {
            ComboBoxBleID.Items.Clear();
            ComboBoxBleID.Items.Add(string.Empty);
            foreach (var newBleBurnInfo in tokenInfo.NewBleBurnInfoList)
            {
                if (newBleBurnInfo.IsExist && newBleBurnInfo.BurnState == BurnStateEnum.BurnSuccess)
                {
                    ComboBoxBleID.Items.Add(newBleBurnInfo.Id);
                }
            }
        }

        /// <summary>
        /// In relay mode writes the fixed relay-open command to the port if it is open. TaskRun
        /// calls it in Pack mode after a passing pack().
        /// </summary>
        private void RelayOpen()
        {
            if (setModel.RelaySwitch)
            {
                byte[] WriteBuffer = EvriVan.Help.Function.HexStringToBytes("3301120000000147");
                if (ComServer.ConnectEntity.IsOpen)
                {
                    ComServer.ConnectEntity.Write(WriteBuffer, 0, -1);
                }
            }
        }

        /// <summary>
        /// Relay-close counterpart, called by StopRun and by each failed pack() check; it skips the
        /// write when no server exists or the port is closed.
        /// </summary>
        private void RelayClose()
        {
            if (setModel.RelaySwitch)
            {
                byte[] WriteBuffer = EvriVan.Help.Function.HexStringToBytes("3301110000000146");
                if (ComServer != null && ComServer.ConnectEntity.IsOpen)
                {
                    ComServer.ConnectEntity.Write(WriteBuffer, 0, -1);
                }
            }
        }


    }

}
