/*
 * Runs the main window of a WPF MVVM application. It merges the chosen language dictionary, wires
 * MVVM Light messenger channels, and starts two TCP servers on ports 2234 and 2235 that receive
 * JSON scan data. When automation is on, it also builds a TCP client whose data handler depends on
 * AutomationTypeObject. Incoming batches are parsed into SnData and either forwarded on
 * "GetSnData" or, in VisionPack mode, merged into the packDatas queue, which the background
 * taskpacking loop hands out one item at a time. Results come back through the "SingleDatasItem"
 * and "VisionCMD" messages. BtnRunName's localized text acts as the run state, and lock objects
 * guard the pack queue, the statistics and result handling.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using MaterialDesignColors.WpfExample.Domain;
using Newtonsoft.Json;
using EvriVan.Common;
using EvriVan.Form;
using EvriVan.Help;
using EvriVan.Help.ToolingBoard;
using LicenseVerification = EvriVan.Help.LicenseVerification;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Model.Enum;
using EvriVan.View;
using Panuon.UI.Silver;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace EvriVan.ViewModel
{
    /// <summary>
    /// Holds the bindable state and commands for the main view, though most inputs arrive as
    /// messenger messages rather than direct calls. The channel-name strings used in Register,
    /// ReadConfig and the server setup must match the tokens senders use, because MVVM Light
    /// delivers a message only to handlers registered with the same token and type.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// 本地数据
        /// </summary>
        private LocalData localDataInfo;
        /// <summary>
        /// 本地数据统计
        /// </summary>
        public LocalData LocalDataInfo
        {
            // Replacing the whole object raises change notification, but edits to items inside
            // LocalDataCollections do not pass through this setter. New statistics items are added
            // on the dispatcher by the SetLocalDataState handler.
            get => localDataInfo;
            set
            {
                localDataInfo = value;
                RaisePropertyChanged(() => LocalDataInfo);
            }
        }
        /// <summary>
        /// 开始测试按钮文本
        /// </summary>
        public string btnRunName;
        /// <summary>
        /// 开始测试按钮文本
        /// </summary>
        public string BtnRunName
        {
            // The button text doubles as the run-state flag. RunBurnAuthorize branches on it, and
            // the vision checks and the pack loop act only while it equals the Lang_Stop text, so
            // any code that changes it also changes those behaviours.
            get => btnRunName;
            set
            {
                btnRunName = value;
                RaisePropertyChanged(() => BtnRunName);
            }
        }
        /// <summary>
        /// 软件设置
        /// </summary>
        public SettingModel setModel;
        /// <summary>
        /// 软件设置
        /// </summary>
        public SettingModel SetModel
        {
            get => setModel;
            set
            {
                setModel = value;
                // While a run is in progress the button keeps its stop text. Otherwise a new
                // settings object resets it. For example, with the button showing the run text and
                // CancelSecondTest true in the new model, the button switches to the
                // acupuncture-point check text. The setter reads the new value right after storing
                // it, so the value must be non-null unless the button already shows the stop text.
                if (BtnRunName != Function.GetThemeDictionarytostring("Lang_Stop"))
                {
                    if (SetModel.CancelSecondTest)
                    {
                        BtnRunName = Function.GetThemeDictionarytostring("Lang_CheckAcupuncturePoints");
                    }
                    else
                    {
                        BtnRunName = Function.GetThemeDictionarytostring("Lang_Run");
                    }
                }
                RaisePropertyChanged(() => SetModel);
            }
        }

        /// <summary>
        /// Token信息
        /// </summary>
        private TokenInfoModel tokenInfo;
        /// <summary>
        /// Token信息
        /// </summary>
        public TokenInfoModel TokenInfo
        {
            // Filled from the "TokenInfo" channel. RunBurnAuthorize reads result.ModuleModelChip
            // and result.ModuleType from it, SetForm sends it to the settings view, and the
            // statistics handler reads ShowOrderMsg through the backing field.
            get => tokenInfo;
            set
            {
                tokenInfo = value;
                RaisePropertyChanged(() => TokenInfo);
            }
        }
        /// <summary>
        /// 工单信息
        /// </summary>
        private WorkOrderInfoModel workOrderInfo;
        /// <summary>
        /// 工单信息
        /// </summary>
        public WorkOrderInfoModel WorkOrderInfo
        {
            // Cleared to null when a test JSON lacks a required item. LogsReport reads it with
            // null-conditional access, so a null value is tolerated there.
            get => workOrderInfo;
            set
            {
                workOrderInfo = value;
                RaisePropertyChanged(() => WorkOrderInfo);
            }
        }
        /// <summary>
        /// 工序信息
        /// </summary>
        private StationInfo curStationInfo;
        /// <summary>
        /// 工序信息
        /// </summary>
        public StationInfo CurStationInfo
        {
            // Set from two channels: "CurStationInfo" stores Function.Clone(msg), while
            // "TokenCurStationInfo" stores the message object itself.
            get => curStationInfo;
            set
            {
                curStationInfo = value;
                RaisePropertyChanged(() => CurStationInfo);
            }
        }
        /// <summary>
        /// 下片数据
        /// </summary>
        public SnDataModel SnData { get; set; }
        /// <summary>
        /// Loading dialog shown during RF preparation and during the acupuncture-point check. Each
        /// exit path of those steps closes it before returning, including the error returns.
        /// </summary>
        private Waiting waitDlg;
        private SampleProgressDialog bb;
        /// <summary>
        /// 第一次传来数量
        /// </summary>
        private int firstnum;
        /// <summary>
        /// Number of results received for the current batch. When it reaches the expected count,
        /// the batch is written back as a TestResult and the forced-upload timer is cancelled.
        /// </summary>
        private int ResultNum;
        /// <summary>
        /// One-shot timer armed on the first passing result. When it fires, timerCall writes back
        /// whatever SnData holds at that moment, whether or not every result has arrived.
        /// </summary>
        private Timer timerClose;
        /// <summary>
        /// Disposed and recreated on every statistics update while automation with double-check is
        /// on, so it fires only once 15 minutes have passed without a further update.
        /// </summary>
        private Timer JointStationtimerClose;
        /// <summary>
        /// Created only while it is still null, and no code in this class sets it back to null, so
        /// this 6-hour check fires once per application run.
        /// </summary>
        private Timer JointStationtimerClose2;
        /// <summary>
        /// Guard that TcpGetSN reads before sending an SN request. It starts true, and TcpGetSN
        /// sets it to true again after each request.
        /// </summary>
        private bool check = true;
        /// <summary>
        /// Every "VisionCMD" message is appended here while visionCmdLock is held.
        /// </summary>
        private List<LocalDataState> dataStates = new List<LocalDataState>();
        /// <summary>
        /// 创建语言字典资源对象
        /// </summary>
        private ResourceDictionary resdic;
        /// <summary>
        /// A single log record reused by every handler. Each path overwrites Message and Result and
        /// then calls Log.SetInfo.
        /// </summary>
        private readonly LogBurnAuthorizeInfo logInfo = new LogBurnAuthorizeInfo();
        /// <summary>
        /// Last raw JSON text received by either vision handler. Outside pack mode it is used to
        /// drop repeated frames, and stopping a pack run clears it.
        /// </summary>
        private string lastVisionText = string.Empty;
        private string curSn = string.Empty;

        /// <summary>
        /// Pack-mode queue of scanned items, unique by KeyValue. taskpacking hands out the first
        /// item whose Result is false. A pass result from "VisionCMD" sets Result true, and a fail
        /// removes the item. Access goes through packDatasLock.
        /// </summary>
        public List<DatasItem> packDatas = new List<DatasItem>();
        /// <summary>
        /// Port-2234 server. Raw byte messages go to GetData, and TcpGetSN writes SN requests to
        /// it.
        /// </summary>
        Calrebex.Module.CommunicationServer server;
        /// <summary>
        /// Port-2235 framed server. Received frames go to GetData3, and TcpSendResult sends results
        /// back on it.
        /// </summary>
        Calrebex.Module.CommunicationServer server3;//包装机
        /// <summary>
        /// Largest Datas count seen in one pack frame so far. It starts at 1 and only ever grows.
        /// </summary>
        private int maxtemporarynum = 1;
        /// <summary>
        /// Task that runs taskpacking. It is created in Sever3 only if the port-2235 server starts.
        /// When a pack run stops, RunBurnAuthorize replaces it if it has completed.
        /// </summary>
        private Task t3;
        /// <summary>
        /// Consecutive-error counters for the pack checks: num for uneven spacing, num2 for a last
        /// code too far left in the image, num3 for a gap wider than the reference. A third bad
        /// frame in a row stops the run. The counter is then set to -1000, so it trips again only
        /// after 1003 more consecutive bad frames, unless a good frame or a stop resets it to 0.
        /// </summary>
        private int num = 0, num2 = 0, num3 = 0;
        /// <summary>
        /// True while one item has been handed out and its result is pending, and taskpacking hands
        /// out nothing while it is set. A fail result leaves it true, so dispatch pauses until a
        /// pass result or a stop clears it.
        /// </summary>
        private bool packing = false;
        /// <summary>
        /// True while the reference gap for the current Pack job has not yet been measured. While
        /// it is set, the reference-gap check in GetData3 is skipped.
        /// </summary>
        private bool firstPackDatacheck;
        /// <summary>
        /// Reference gap between neighbouring codes, in QRPos units. It is measured from the first
        /// frame of a Pack job that has at least two gaps. GetData3 counts a frame as bad when its
        /// widest gap exceeds 1.3 times this value.
        /// </summary>
        private float distance;
        /// <summary>
        /// Each lock guards one concern. The "VisionCMD" handler takes visionCmdLock and then
        /// packDatasLock, and no code here takes them in the opposite order, which keeps the
        /// nesting free of lock-order cycles.
        /// </summary>
        private readonly object singleResultLock = new object();
        private readonly object localDataLock = new object();
        private readonly object visionCmdLock = new object();
        private readonly object snRequestLock = new object();
        private readonly object packDatasLock = new object();
        /// <summary>
        /// Ensures the client's "CloseTcpSever" handler is registered only once, even though
        /// TcpClient runs on every settings change. The handler reads the client field when the
        /// message arrives, so it stops whichever client is current at that time.
        /// </summary>
        private bool clientCloseRegistered;
        /// <summary>
        /// TCP client to the automation line, rebuilt by TcpClient. The result senders in
        /// "SingleDatasItem" and timerCall check ConnectEntity.IsOpen before writing.
        /// </summary>
        Calrebex.Module.CommunicationServer client;
        /// <summary>
        /// The order of these steps matters. BtnRunName is set before SetModel because the SetModel
        /// setter compares against it and reads the new model. The servers start only after
        /// SetModel exists, since their handlers read setModel as soon as data arrives.
        /// </summary>
        public MainViewModel()
        {
            InitLanguage();
            Register();
            BtnRunName = Function.GetThemeDictionarytostring("Lang_Run");
            SetModel = new SettingModel
            {
                IdtoPortList = new List<string>()//Id与Port列表初始化
            };
            LocalDataInfo = new LocalData
            {
                LocalDataCollections = new ObservableCollection<LocalDataItem>()
            };
            // Registers the "ReadConfig" handler and loads the saved statistics. The settings
            // themselves load only when a "ReadConfig" message arrives.
            ReadConfig();
            Sever();
            Sever3();
            BroadcastNotice();
            WorkOrderInfo = new WorkOrderInfoModel();
        }

        /// <summary>
        /// Chooses the language file from the defalueLanguage app setting. "zh-cn" picks Chinese,
        /// and any other value, including a missing key, picks English.
        /// </summary>
        private void InitLanguage()
        {
            resdic = new ResourceDictionary();
            string str = string.Empty;
            // Removes whatever dictionary is merged last and assumes at least one is present,
            // because Last() throws on an empty collection.
            Application.Current.Resources.MergedDictionaries.Remove(Application.Current.Resources.MergedDictionaries.Last());
            if (ConfigurationManager.AppSettings["defalueLanguage"] == "zh-cn")//如果使用中文
            {
                str = "Language/zh-cn.xaml";
            }
            else
            {
                str = "Language/en-us.xaml";
            }
            resdic.Source = new Uri(str, UriKind.RelativeOrAbsolute);
            Application.Current.Resources.MergedDictionaries.Add(resdic);
        }

        /// <summary>
        /// 读取界面配置文件信息
        /// </summary>
        private void ReadConfig()
        {
            // A readable settings file replaces SetModel and also sends "MultipleSwitchMsg". If
            // the file exists but reads as null, SetModel is reset to an empty model with an empty
            // IdtoPortList. If the file is missing, the current SetModel is kept. In every case
            // "ChangeSetModel" is sent afterwards.
            Messenger.Default.Register<string>(this, "ReadConfig", msg =>
            {
                if (File.Exists(FilePathHelp.SettingIniPath()))
                {
                    SettingModel readModel = Function.ReadConfig<SettingModel>(FilePathHelp.SettingIniPath());
                    if (readModel != null)
                    {
                        SetModel = readModel;
                        Messenger.Default.Send(SetModel, "MultipleSwitchMsg");
                    }
                    else
                    {
                        SetModel = new SettingModel
                        {
                            IdtoPortList = new List<string>()//Id与Port列表初始化
                        };
                    }
                }
                Messenger.Default.Send(SetModel, "ChangeSetModel");
            }, false);
            // Saved statistics load during construction. A missing file keeps the empty collection
            // set in the constructor, and a null read falls back to an empty one. An exception is
            // printed and rethrown, which fails construction of the view model.
            try
            {
                if (File.Exists(FilePathHelp.LocalDataPath()))
                {
                    LocalDataInfo = Function.ReadConfig<LocalData>(FilePathHelp.LocalDataPath());
                    if (LocalDataInfo == null)
                    {
                        LocalDataInfo = new LocalData
                        {
                            LocalDataCollections = new ObservableCollection<LocalDataItem>()
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }
        /// <summary>
        /// Builds the port-2234 server and routes each received byte array to GetData.
        /// </summary>
        private void Sever()
        {
            Calrebex.Model.TCPServerParas tCPServerParas = new Calrebex.Model.TCPServerParas
            {
                Port = 2234,
            };
            this.server = new Calrebex.Module.CommunicationServerBuilder().UseTCPServer(tCPServerParas).Build<Calrebex.Module.CommunicationServer>();
            this.server.DataHandler.RegisterDataReceivedHandler(new Calrebex.Module.TyEventHandler<byte[]>(this.GetData));
            // The close handler is registered only when Start succeeds. On "CloseTcpSever" it
            // stops the server on a separate task, so the sender of the message is not blocked.
            if (this.server.Start())
            {
                Messenger.Default.Register<string>(this, "CloseTcpSever", msg =>
                {
                    Task task = new Task(() =>
                    {
                        this.server.Stop();
                    });
                    task.Start();
                });
            }
        }
        /// <summary>
        /// Builds the port-2235 framed server and routes each parsed VisionFrameModel to GetData3.
        /// </summary>
        private void Sever3()
        {
            Calrebex.Model.TCPServerParas tCPServerParas = new Calrebex.Model.TCPServerParas
            {
                Port = 2235,
            };
            this.server3 = new Calrebex.Module.CommunicationServerBuilder().UseTCPServer(tCPServerParas).Build<Calrebex.Module.CommunicationServer>();
            var framedatatype = new VisionFrameModel();
            server3.FrameHandler.RegisterFrameReceivedHandler(framedatatype, new Calrebex.Module.TyEventHandler<VisionFrameModel>(this.GetData3));
            if (this.server3.Start())
            {
                Messenger.Default.Register<string>(this, "CloseTcpSever", msg =>
                {
                    Task task = new Task(() =>
                    {
                        this.server3.Stop();
                    });
                    task.Start();
                });
                // The session-switching loop and the pack loop start only when this server starts.
                // A failed start on port 2235 leaves both loops unstarted and t3 null.
                Task task2 = new Task(NewSession);
                task2.Start();
                t3 = new Task(taskpacking);
                t3.Start();
            }
        }

        /// <summary>
        /// Runs forever on a background task. Every 750 ms it makes the last session in each
        /// server's session list that server's current session. The loop has no exit condition and
        /// has no catch, so only an escaping exception ends the task.
        /// </summary>
        private void NewSession()
        {
            while (true)
            {
                if (server != null)
                {

                    List<Calrebex.Model.Session> allSession = this.server.GetConnectExtensions<Calrebex.Module.ISessionManager>().GetAllSession();
                    if (allSession.Any())
                    {
                        this.server.GetConnectExtensions<Calrebex.Module.ISessionManager>().SwitchCurrentSession(allSession.LastOrDefault());
                    }
                }
                if (server3 != null)
                {
                    List<Calrebex.Model.Session> allSession3 = this.server3.GetConnectExtensions<Calrebex.Module.ISessionManager>().GetAllSession();
                    if (allSession3.Any())
                    {
                        this.server3.GetConnectExtensions<Calrebex.Module.ISessionManager>().SwitchCurrentSession(allSession3.LastOrDefault());
                    }
                }
                Thread.Sleep(750);
            }
        }

        /// <summary>
        /// tcp通讯日志
        /// </summary>
        /// <param name="s"></param>
        /// <param name="info"></param>
        public void ServerLog(object s, Calrebex.Model.ComLogInfo info)
        {
        }

        /// <summary>
        /// 视觉收数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dataBytes"></param>
        private void GetData(object sender, byte[] dataBytes)
        {
            // Handles raw vision JSON from port 2234. Outside pack mode, the new batch is
            // forwarded on "GetSnData". In pack mode, each item with a new KeyValue joins
            // packDatas, and the frame is then checked for uneven spacing and for the last code's
            // position. Exceptions are written to the console only.
            try
            {
                string text = Encoding.Default.GetString(dataBytes);
                // In pack mode no frame is filtered out here. Keys that are already queued are
                // skipped when the items are merged below.
                if (!setModel.VisionPack)
                {
                    if (string.IsNullOrEmpty(text) || text == lastVisionText)
                    {
                        return;
                    }
                }
                // Parsing happens before lastVisionText is updated. A frame that fails to parse is
                // therefore not remembered, and an identical retry is processed again.
                SnData = JsonConvert.DeserializeObject<SnDataModel>(text);
                // lastVisionText is shared with GetData3 and is cleared on Stop. Both vision servers therefore
                // compare against whichever frame arrived last on either of them.
                lastVisionText = text;
                if (setModel.VisionPack)
                {
                    // lastdata starts as a blank item whose QRPos is 0, so the first item adds no
                    // gap. An item genuinely at QRPos 0 likewise adds no gap for the item after
                    // it.
                    DatasItem lastdata = new DatasItem();
                    List<float> datalist = new List<float>();
                    foreach (var item in SnData.Datas)
                    {
                        if (lastdata.QRPos != 0)
                        {
                            datalist.Add(Math.Abs(item.QRPos - lastdata.QRPos));
                        }
                        lastdata = item;
                        lock (packDatasLock)
                        {
                            if (packDatas.FirstOrDefault(p => p.KeyValue == item.KeyValue) == null)
                            {
                                packDatas.Add(item);
                            }
                        }
                    }
                    // Spacing check: a frame is bad when its widest gap exceeds 1.5 times its
                    // narrowest. For example, gaps of 100 and 160 give 150 < 160, which is bad,
                    // while gaps of 100 and 140 pass. A frame with fewer than two codes leaves
                    // datalist empty, so Min() throws and the catch prints it.
                    if (datalist.Min() * 3 / 2 < datalist.Max() && BtnRunName == Function.GetThemeDictionarytostring("Lang_Stop"))
                    {
                        // The early return skips the reset below, so num counts consecutive bad
                        // frames only while the run is on. When not running, the condition is
                        // false and num is reset to 0.
                        num++;
                        if (num > 2)
                        {
                            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send("", "StopRun");
                            Messenger.Default.Send("二维码识别错误（空）", "ShowMsg");
                            num = -1000;
                        }
                        return;
                    }
                    num = 0;
                    // Position check: the last code must lie at or beyond half the image width.
                    // For example, with ImageWith 1280, a last QRPos of 600 is below 640 and
                    // counts as bad.
                    if (lastdata.QRPos < lastdata.ImageWith / 2 && BtnRunName == Function.GetThemeDictionarytostring("Lang_Stop"))
                    {
                        num2++;
                        if (num2 > 2)
                        {
                            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send("", "StopRun");
                            Messenger.Default.Send("二维码识别错误（空）", "ShowMsg");
                            num2 = -1000;
                        }
                        return;
                    }
                    num2 = 0;
                    // Logged only when both checks pass, so rejected frames leave no "received"
                    // log entry here.
                    logInfo.Message = "视觉传来数据：" + text + "算法识别空1次数：" + num + "  算法识别空2次数:" + num2;
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                }
                else
                {
                    // Outside pack mode the whole batch goes to testing on "GetSnData".
                    logInfo.Message = "视觉传来数据：" + text;
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    Messenger.Default.Send(SnData, "GetSnData");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// 包装机收数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="framedata"></param>
        private void GetData3(object sender, VisionFrameModel framedata)
        {
            // Handles framed JSON from port 2235 and filters non-pack frames the same way as
            // GetData. In pack mode it rejects frames that contain duplicate keys, merges new
            // items into packDatas, applies the spacing, reference-gap and position checks, and
            // finally flags a queued item whose order disagrees with the frame. Errors are logged
            // together with the last text seen.
            try
            {
                string text = Encoding.Default.GetString(framedata.Data);
                if (!setModel.VisionPack)
                {
                    if (string.IsNullOrEmpty(text) || text == lastVisionText)
                    {
                        return;
                    }
                }
                // Here the text is remembered before parsing, unlike in GetData. A frame that
                // fails to parse is therefore treated as a repeat, and dropped, if it arrives
                // again outside pack mode.
                lastVisionText = text;
                SnData = JsonConvert.DeserializeObject<SnDataModel>(text);
                if (setModel.VisionPack)
                {
                    // During the loop firstdata holds the previous item, and afterwards it holds
                    // the frame's last item, which the position check reads. The blank start item
                    // with QRPos 0 means the first item adds no gap.
                    DatasItem firstdata = new DatasItem();
                    List<float> datalist = new List<float>();
                    // Duplicate check: any KeyValue appearing twice stops the run, shows a
                    // message, and sends a fail result for the first duplicated key to the vision
                    // side, without changing packDatas. For example, keys A, B, A send a fail for
                    // A.
                    if (SnData.Datas.GroupBy(p => p.KeyValue).Where(x => x.Count() > 1).Count() > 0)
                    {
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send("", "StopRun");
                        Messenger.Default.Send("当前视觉情况下有重复的SN！请重点排查原因！", "ShowMsg");
                        TcpSendResult(new LocalDataState
                        {
                            IsPass = false,
                            SnId = SnData.Datas.GroupBy(p => p.KeyValue).Where(x => x.Count() > 1).FirstOrDefault().Key
                        });
                        return;
                    }
                    // maxtemporarynum keeps the larger of its previous value and this frame's item
                    // count.
                    maxtemporarynum = SnData.Datas.Count > maxtemporarynum ? SnData.Datas.Count : maxtemporarynum;
                    foreach (var item in SnData.Datas)
                    {
                        if (firstdata.QRPos != 0)
                        {
                            datalist.Add(Math.Abs(item.QRPos - firstdata.QRPos));
                        }
                        firstdata = item;
                        lock (packDatasLock)
                        {
                            if (packDatas.Where(p => p.KeyValue == item.KeyValue).FirstOrDefault() == null)
                            {
                                // Logging happens only when a new key is added, so a frame whose
                                // items are all queued already is not logged again.
                                logInfo.Message = "视觉传来数据：" + text;
                                logInfo.Result = true;
                                Log.Log.SetInfo(logInfo);
                                packDatas.Add(item);
                            }
                        }
                    }
                    // Same 1.5-times spacing check as GetData, but it requires at least two gaps,
                    // that is at least three codes. Frames with fewer codes skip it instead of
                    // throwing.
                    if (datalist.Count > 1 && datalist.Min() * 3 / 2 < datalist.Max() && BtnRunName == Function.GetThemeDictionarytostring("Lang_Stop"))
                    {
                        num++;
                        if (num > 2)
                        {
                            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send("", "StopRun");
                            Messenger.Default.Send("二维码识别错误（空）", "ShowMsg");
                            num = -1000;
                        }
                        return;
                    }
                    // firstPackDatacheck is set when a Pack job is loaded. While it is set, the
                    // first frame with at least two gaps sets the reference spacing to its
                    // narrowest gap and clears the flag.
                    if (firstPackDatacheck && datalist.Count > 1)
                    {
                        distance = datalist.Min();
                        firstPackDatacheck = false;
                    }
                    num = 0;
                    // Reference-gap check: once distance is known, a frame whose widest gap is
                    // more than 1.3 times it counts as bad. For example, with distance 100, a gap
                    // of 135 is above 130 and is bad. Unlike the other checks, this one does not
                    // depend on the run state. With a single code, Max() runs on an empty list and
                    // throws, and the catch logs it.
                    if (!firstPackDatacheck && distance > 0 && datalist.Max() > distance * 1.3)
                    {
                        num3++;
                        if (num3 > 2)
                        {
                            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send("", "StopRun");
                            Messenger.Default.Send("二维码识别错误（空）", "ShowMsg");
                            num3 = -1000;
                        }
                        return;
                    }
                    num3 = 0;
                    // Position check with a 60 percent threshold. For example, with ImageWith
                    // 1000, a last QRPos of 550 is below 600 and counts as bad.
                    if (firstdata.QRPos < firstdata.ImageWith * 0.6 && BtnRunName == Function.GetThemeDictionarytostring("Lang_Stop"))
                    {
                        num2++;
                        if (num2 > 2)
                        {
                            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send("", "StopRun");
                            Messenger.Default.Send("二维码识别错误（空）", "ShowMsg");
                            num2 = -1000;
                        }
                        return;
                    }
                    else
                    {
                        num2 = 0;
                    }

                    // Order check: temporary holds this frame's already-queued items in frame
                    // order, and suctemporary holds the queued items with those keys in queue
                    // order. Both lists are the same length, because duplicates were rejected
                    // above and packDatas keys are unique.
                    lock (packDatasLock)
                    {
                        List<DatasItem> temporary = new List<DatasItem>();
                        foreach (var item in SnData.Datas)
                        {
                            if (packDatas.Where(p => p.KeyValue == item.KeyValue).FirstOrDefault() != null)
                                temporary.Add(item);
                        }
                        int num1 = temporary.Count();
                        // At the first index where the keys differ, the queued item at that index
                        // is marked false and the scan stops. For example, frame order B, A
                        // against queue order A, B differs at index 0, so A is marked false.
                        var suctemporary = packDatas.Where(p => temporary.Where(t => p.KeyValue == t.KeyValue).Any()).ToList();
                        for (int i = 0; i < num1; i++)
                        {
                            if (suctemporary[i].KeyValue != temporary[i].KeyValue)
                            {
                                packDatas.Find(p => p.KeyValue == suctemporary[i].KeyValue).Result = false;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    logInfo.Message = "视觉传来数据：" + text;
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    Messenger.Default.Send(SnData, "GetSnData");
                }
            }
            catch (Exception ex)
            {
                logInfo.Message = "视觉传来数据异常：" + ex + lastVisionText;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
            }
        }
        /// <summary>
        /// Pack loop. Outside pack mode it idles in 2-second steps. In pack mode it runs every 60
        /// ms, trims the queue, and, while running and not already packing, sends the first item
        /// with Result false on "GetSnData" as a one-item batch.
        /// </summary>
        private void taskpacking()
        {
            try
            {
                // This loop runs for the life of the app on a background task. Any exception ends
                // it, and the Stop branch of RunBurnAuthorize restarts it when t3 has ended.
                while (true)
                {
                    if (!setModel.VisionPack)
                    {
                        Thread.Sleep(2000);
                        continue;
                    }
                    lock (packDatasLock)
                    {
                        // Once more than 10 items are queued, one packed item (Result true) is
                        // removed per pass. For example, 12 items fall to 10 over two passes. If
                        // no item is packed, Find returns null and Remove(null) removes nothing.
                        if (packDatas?.Count > 10)
                        {
                            packDatas.Remove(packDatas.Find(p => p.Result == true));
                        }
                    }
                    if (packing == false && BtnRunName == Function.GetThemeDictionarytostring("Lang_Stop"))
                    {
                        SnDataModel snData = new SnDataModel
                        {
                            Datas = new List<DatasItem>()
                        };
                        DatasItem item;
                        lock (packDatasLock)
                        {
                            // The item is looked up under the lock but sent after the lock is
                            // released, so the send never holds packDatasLock.
                            item = packDatas.Find(p => p.Result == false);
                        }
                        if (item != null)
                        {
                            logInfo.Message = "正在包装的二维码数据：" + item?.KeyValue;
                            logInfo.Result = true;
                            Log.Log.SetInfo(logInfo);
                            snData.Datas.Add(item);
                            // packing is set before the send, so later passes hand out nothing
                            // further until a "VisionCMD" result or a stop clears it.
                            packing = true;
                            Messenger.Default.Send(snData, "GetSnData");
                        }
                    }
                    Thread.Sleep(60);
                }
            }
            catch (Exception e)
            {
                logInfo.Message = "正在包装的二维码数据异常：" + e;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
            }
        }
        /// <summary>
        /// 初始化TCP客户端
        /// </summary>
        private void TcpClient()
        {
            // Rebuilds the automation client from AutomationIP and AutomationPort and picks its
            // data handler by AutomationTypeObject.Key. Token_newmode2 and WorkOrder_newmode1 have
            // their own handlers, Token_newmode3 gets no handler, and every other type, including
            // WorkOrder_traditional and Token_newmode1, uses GetData2. Any exception, such as a
            // non-numeric port in int.Parse, is ignored.
            try
            {
                // Stops the previous client before its field is replaced.
                client?.Stop();
                Calrebex.Model.TCPClientParas para = new Calrebex.Model.TCPClientParas() { HostName = SetModel.AutomationIP, Port = int.Parse(SetModel.AutomationPort), };
                client = new Calrebex.Module.CommunicationServerBuilder().UseTCPClient(para).Build<Calrebex.Module.CommunicationServer>();
                switch (setModel.AutomationTypeObject.Key)
                {
                    case AutomationTypeEnum.Token_newmode2://飞腾云
                        client.DataHandler.RegisterDataReceivedHandler(new Calrebex.Module.TyEventHandler<byte[]>(this.GetData_Token_newmode2));
                        break;
                    case AutomationTypeEnum.WorkOrder_newmode1://工单包一体
                        client.DataHandler.RegisterDataReceivedHandler(new Calrebex.Module.TyEventHandler<byte[]>(this.GetData_WorkOrder_newmode1));
                        break;
                    case AutomationTypeEnum.Token_newmode3://飞腾云测试管理
                        break;
                    default://传统视觉
                        client.DataHandler.RegisterDataReceivedHandler(new Calrebex.Module.TyEventHandler<byte[]>(this.GetData2));
                        break;
                }
                if (client.Start() && !clientCloseRegistered)
                {
                    clientCloseRegistered = true;
                    Messenger.Default.Register<string>(this, "CloseTcpSever", msg =>
                    {
                        client.Stop();
                    });
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 飞腾云获取数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dataBytes"></param>
        private void GetData_Token_newmode2(object sender, byte[] dataBytes)
        {
            // Handles a batch from the Token_newmode2 line. It keeps the batch in a local
            // variable, so SnData is left untouched. A message containing "TestResult" anywhere is
            // ignored. Each item is answered individually: true if its KeyName is in SNXList,
            // otherwise false with an error. Every item is also queued in RecvSNDataList for the
            // per-item path in "SingleDatasItem".
            try
            {
                ResultNum = 0;
                firstnum = 0;
                var str = Encoding.Default.GetString(dataBytes);
                logInfo.Message = "飞腾云自动化传来数据：" + str;
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                SnDataModel data = null;
                if (str.Contains("TestResult"))
                {
                    return;
                }
                data = JsonConvert.DeserializeObject<SnDataModel>(str);
                if (data.Datas.Any())
                {
                    bool batchSent = false;
                    foreach (var item in data.Datas)
                    {
                        // On a non-Pack platform, the whole batch goes to testing once, with the
                        // first accepted item. On Pack, only the acknowledgements are sent.
                        if (SingletonInfo.GetInstance().SNXList.Find(p => p == item.KeyName) != null)
                        {
                            if (setModel.PlatformName != "Pack" && !batchSent)
                            {
                                // On the Pack platform the batch is not sent to testing here. Only
                                // the acknowledgement goes out. Elsewhere it goes once, with the
                                // first accepted item.
                                batchSent = true;
                                Messenger.Default.Send(data, "GetSnData");
                            }
                            // This blocks the receive callback for 200 ms per accepted item. A
                            // batch of 8 accepted items therefore takes about 1.6 s before the
                            // last reply goes out.
                            Thread.Sleep(200);
                            dynamic daninfo = new ExpandoObject();
                            daninfo.name = data.Name;
                            daninfo.result = true;
                            daninfo.KeyName = item.KeyName;
                            string dwbaseStr = JsonConvert.SerializeObject(daninfo);
                            //tcp传值
                            client.ConnectEntity.Write(Encoding.Default.GetBytes(dwbaseStr), 0, -1);
                        }
                        else
                        {
                            dynamic daninfo = new ExpandoObject();
                            daninfo.name = data.Name;
                            daninfo.result = false;
                            daninfo.KeyName = item.KeyName;
                            daninfo.errorMsg = "no " + item.KeyName;
                            string dwbaseStr = JsonConvert.SerializeObject(daninfo);
                            //tcp传值
                            client.ConnectEntity.Write(Encoding.Default.GetBytes(dwbaseStr), 0, -1);
                        }
                        // Accepted and rejected items alike are queued, so a later result for a
                        // rejected KeyName still finds its entry.
                        SingletonInfo.GetInstance().RecvSNDataList.Add(item);
                    }
                }
                else
                {
                    //dwtool返回 
                    dynamic daninfo = new ExpandoObject();
                    // An empty batch gets a single failure reply, with an empty KeyName, sent
                    // through SendNoWait rather than ConnectEntity.Write.
                    daninfo.name = data.Name;
                    daninfo.result = false;
                    daninfo.KeyName = "";
                    daninfo.errorMsg = "没有Sn数据";
                    string dwbaseStr = JsonConvert.SerializeObject(daninfo);
                    //tcp传值
                    client.DataHandler.SendNoWait(Encoding.Default.GetBytes(dwbaseStr), 1);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including malformed JSON, is logged and answered with an error
                // object. Its keys are capitalised as Result and ErrorMsg, unlike the lowercase
                // keys of normal replies.
                logInfo.Message = "飞腾云自动化传来数据异常：" + ex;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                dynamic daninfo = new ExpandoObject();
                daninfo.Result = false;
                daninfo.ErrorMsg = "异常" + ex;
                string dwbaseStr = JsonConvert.SerializeObject(daninfo);
                //tcp传值
                client.ConnectEntity.Write(Encoding.Default.GetBytes(dwbaseStr), 0, -1);
            }
        }
        /// <summary>
        /// 工单包一体获取数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dataBytes"></param>
        private void GetData_WorkOrder_newmode1(object sender, byte[] dataBytes)
        {
            // Same flow as GetData_Token_newmode2, except that the batch is stored in SnData.
            // SnData is set to null first, so "SingleDatasItem" and timerCall see either the
            // newest batch or null while a message is being parsed.
            try
            {
                ResultNum = 0;
                firstnum = 0;
                var str = Encoding.Default.GetString(dataBytes);
                logInfo.Message = "测包一体机自动化传来：" + str;
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                // If the message is a TestResult echo or fails to parse, SnData stays null until
                // the next batch arrives.
                SnData = null;
                if (str.Contains("TestResult"))
                {
                    return;
                }
                SnData = JsonConvert.DeserializeObject<SnDataModel>(str);
                if (SnData.Datas.Any())
                {
                    bool batchSent = false;
                    foreach (var item in SnData.Datas)
                    {
                        if (SingletonInfo.GetInstance().SNXList.Find(p => p == item.KeyName) != null)
                        {
                            if (setModel.PlatformName != "Pack" && !batchSent)
                            {
                                batchSent = true;
                                Messenger.Default.Send(SnData, "GetSnData");
                            }
                            Thread.Sleep(200);
                            dynamic daninfo = new ExpandoObject();
                            daninfo.name = SnData.Name;
                            daninfo.result = true;
                            daninfo.KeyName = item.KeyName;
                            string dwbaseStr = JsonConvert.SerializeObject(daninfo);
                            //tcp传值
                            client.ConnectEntity.Write(Encoding.Default.GetBytes(dwbaseStr), 0, -1);
                        }
                        else
                        {
                            dynamic daninfo = new ExpandoObject();
                            daninfo.name = SnData.Name;
                            daninfo.result = false;
                            daninfo.KeyName = item.KeyName;
                            daninfo.errorMsg = "no " + item.KeyName;
                            string dwbaseStr = JsonConvert.SerializeObject(daninfo);
                            //tcp传值
                            client.ConnectEntity.Write(Encoding.Default.GetBytes(dwbaseStr), 0, -1);
                        }
                        SingletonInfo.GetInstance().RecvSNDataList.Add(item);
                    }
                }
                else
                {
                    //dwtool返回 
                    dynamic daninfo = new ExpandoObject();
                    daninfo.name = SnData.Name;
                    daninfo.result = false;
                    daninfo.KeyName = "";
                    daninfo.errorMsg = "没有Sn数据";
                    string dwbaseStr = JsonConvert.SerializeObject(daninfo);
                    //tcp传值
                    client.DataHandler.SendNoWait(Encoding.Default.GetBytes(dwbaseStr), 1);
                }
            }
            catch (Exception ex)
            {
                logInfo.Message = "测包一体自动化传来数据异常：" + ex;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                //工单包一体 返回
                dynamic daninfo = new ExpandoObject();
                daninfo.Result = false;
                daninfo.ErrorMsg = "异常" + ex;
                string dwbaseStr = JsonConvert.SerializeObject(daninfo);
                //tcp传值
                client.ConnectEntity.Write(Encoding.Default.GetBytes(dwbaseStr), 0, -1);
            }
        }
        /// <summary>
        /// 自动化-视觉模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dataBytes"></param>
        private void GetData2(object sender, byte[] dataBytes)
        {
            // Traditional automation mode. It resets the counters, stores the batch in SnData, and
            // answers once for the whole batch by name.
            try
            {
                ResultNum = 0;
                firstnum = 0;
                var str = Encoding.Default.GetString(dataBytes);
                logInfo.Message = "自动化视觉传来数据：" + str;
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                SnData = null;
                if (str.Contains("TestResult"))
                {
                    return;
                }
                SnData = JsonConvert.DeserializeObject<SnDataModel>(str);
                if (SnData.Datas.Any())
                {

                    // The platform decides the order relative to the acknowledgement. A non-Pack
                    // platform sends the batch to testing before the 200 ms pause and the reply,
                    // while Pack sends it only after the reply has been written.
                    if (setModel.PlatformName != "Pack")
                    {
                        Messenger.Default.Send(SnData, "GetSnData");
                    }
                    Thread.Sleep(200);
                    dynamic dwbase = new ExpandoObject();
                    dwbase.name = SnData.Name;
                    dwbase.result = true;
                    string dwbaseStr = JsonConvert.SerializeObject(dwbase);
                    //tcp传值
                    client.ConnectEntity.Write(Encoding.Default.GetBytes(dwbaseStr), 0, -1);
                    if (setModel.PlatformName == "Pack")
                    {
                        Messenger.Default.Send(SnData, "GetSnData");
                    }
                }
                else
                {
                    //dwtool返回 
                    dynamic daninfo = new ExpandoObject();
                    daninfo.name = SnData.Name;
                    daninfo.result = false;
                    daninfo.errorMsg = "没有Sn数据";
                    string dwbaseStr = JsonConvert.SerializeObject(daninfo);
                    //tcp传值
                    client.DataHandler.SendNoWait(Encoding.Default.GetBytes(dwbaseStr), 1);
                }
            }
            catch (Exception ex)
            {
                logInfo.Message = "自动化视觉传来数据异常：" + ex;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                dynamic daninfo = new ExpandoObject();
                daninfo.Result = false;
                daninfo.ErrorMsg = "异常" + ex;
                string dwbaseStr = JsonConvert.SerializeObject(daninfo);
                //tcp传值
                client.ConnectEntity.Write(Encoding.Default.GetBytes(dwbaseStr), 0, -1);
            }
        }
        /// <summary>
        /// 消息传递中心
        /// </summary>
        private void Register()
        {
            //获取软件设置数据
            Messenger.Default.Register<SettingModel>(this, "GetSetData", msg =>
            {
                //判断多开开关是否改变，需要重启
                if (setModel.MultipleSwitch != msg.MultipleSwitch)
                {
                    // The comparison reads the current setModel before the new value is stored. A
                    // changed MultipleSwitch also sends "MultipleSwitchMsg", while an unchanged
                    // one just stores the copy.
                    SetModel = msg != null ? Function.Clone(msg) : null;
                    Messenger.Default.Send(SetModel, "MultipleSwitchMsg");
                }
                else
                {
                    SetModel = msg != null ? Function.Clone(msg) : null;
                }
                // After the settings are stored, "ChangeSetModel" is broadcast. With
                // AutomationState on, the automation client is rebuilt with the new address and
                // type.
                Messenger.Default.Send(SetModel, "ChangeSetModel");
                if (SetModel.AutomationState)
                {
                    TcpClient();
                }
            }, false);
            //获取到的token信息
            Messenger.Default.Register<TokenInfoModel>(this, "TokenInfo", msg =>
            {
                TokenInfo = msg != null ? Function.Clone(msg) : null;
            }, false);
            //获取到的工单信息
            Messenger.Default.Register<WorkOrderInfoModel>(this, "WorkOrderInfo", msg =>
            {
                WorkOrderInfo = msg != null ? Function.Clone(msg) : null;
            }, false);
            //获取到的工序信息
            Messenger.Default.Register<StationInfo>(this, "CurStationInfo", msg =>
            {
                CurStationInfo = msg != null ? Function.Clone(msg) : null;
            }, false);
            //获取到JSON文件
            Messenger.Default.Register<TestJsonModel>(this, "TestJsonInfo", msg =>
            {
                //重置ESP预烧录检测
                SetModel.EspPreBurn = false;
                //判断json文件正确性
                if (msg.TestItems != null)
                {
                    // A job must contain GPIO, positionTest and RSSI items. If any is missing, a
                    // message is sent on "MainWindwMsgShow" and the token and work order are
                    // cleared. The rest of SetModel is left as it was, apart from EspPreBurn,
                    // which was already reset above.
                    if (msg.TestItems.Find(p => p.Name == "GPIO") == null || msg.TestItems.Find(p => p.Name == "positionTest") == null || msg.TestItems.Find(p => p.Name == "RSSI") == null)
                    {
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send("该工单不是用此工具生产。", "MainWindwMsgShow");
                        TokenInfo = null;
                        WorkOrderInfo = null;
                        return;
                    }
                    // Required items set their flags directly. The optional items below default to
                    // false when absent.
                    SetModel.GpioTest = msg.TestItems.Find(p => p.Name == "GPIO").Paras.Test;
                    SetModel.PositionTest = msg.TestItems.Find(p => p.Name == "positionTest").Paras.position;
                    SetModel.RssiTest = msg.TestItems.Find(p => p.Name == "RSSI").Paras.Test;
                    SetModel.RssiMinValue = msg.TestItems.Find(p => p.Name == "RSSI").Paras.RssiMin;
                    SetModel.RssiMaxValue = msg.TestItems.Find(p => p.Name == "RSSI").Paras.RssiMax;
                    if (msg.TestItems.Find(p => p.Name == "CHECK_INFO_FIRMWARE") != null)
                    {
                        SetModel.FirmwareCompare = msg.TestItems.Find(p => p.Name == "CHECK_INFO_FIRMWARE").Paras.Test;
                    }
                    else
                    {
                        SetModel.FirmwareCompare = false;
                    }
                    if (msg.TestItems.Find(p => p.Name == "WiFiType_BleRSSI") != null)
                    {
                        SetModel.WiFiType_BleRSSI = msg.TestItems.Find(p => p.Name == "WiFiType_BleRSSI").Paras.Test;
                    }
                    else
                    {
                        SetModel.WiFiType_BleRSSI = false;
                    }
                    // The minimum-RSSI fields are written only when their item is present.
                    // Otherwise they keep the value from the previous job or from saved settings.
                    if (msg.TestItems.Find(p => p.Name == "WiFiType_BleRSSI") != null)
                    {
                        SetModel.WiFiType_BleRSSIMinValue = msg.TestItems.Find(p => p.Name == "WiFiType_BleRSSI").Paras.RssiMin;
                    }
                    if (msg.TestItems.Find(p => p.Name == "ZigbeeType_BleRSSI") != null)
                    {
                        SetModel.ZigbeeType_BleRSSI = msg.TestItems.Find(p => p.Name == "ZigbeeType_BleRSSI").Paras.Test;
                    }
                    else
                    {
                        SetModel.ZigbeeType_BleRSSI = false;
                    }
                    if (msg.TestItems.Find(p => p.Name == "ZigbeeType_BleRSSI") != null)
                    {
                        SetModel.ZigbeeType_BleRSSIMinValue = msg.TestItems.Find(p => p.Name == "ZigbeeType_BleRSSI").Paras.RssiMin;
                    }
                    if (msg.TestItems.Find(p => p.Name == "WiFi5G_RSSI") != null)
                    {
                        SetModel.WiFi5G_RSSI = msg.TestItems.Find(p => p.Name == "WiFi5G_RSSI").Paras.Test;
                    }
                    else
                    {
                        SetModel.WiFi5G_RSSI = false;
                    }
                    if (msg.TestItems.Find(p => p.Name == "WiFi5G_RSSI") != null)
                    {
                        SetModel.WiFiType5G_RSSIMinValue = msg.TestItems.Find(p => p.Name == "WiFi5G_RSSI").Paras.RssiMin;
                    }
                    if (msg.TestItems.Find(p => p.Name == "IsSIMCardDetection") != null)
                    {
                        SetModel.IsSIMCardDetection = msg.TestItems.Find(p => p.Name == "IsSIMCardDetection").Paras.Test;
                    }
                    else
                    {
                        SetModel.IsSIMCardDetection = false;
                    }
                    if (msg.TestItems.Find(p => p.Name == "IsPSMTest") != null)
                    {
                        SetModel.IsPSMTest = msg.TestItems.Find(p => p.Name == "IsPSMTest").Paras.Test;
                    }
                    else
                    {
                        SetModel.IsPSMTest = false;
                    }
                    if (msg.TestItems.Find(p => p.Name == "NB_USB") != null)
                    {
                        SetModel.NB_USB = msg.TestItems.Find(p => p.Name == "NB_USB").Paras.Test;
                    }
                    else
                    {
                        SetModel.NB_USB = false;
                    }
                    if (msg.TestItems.Find(p => p.Name == "Check_RF") != null)
                    {
                        SetModel.IsNotChcekRF = msg.TestItems.Find(p => p.Name == "Check_RF").Paras.Test;
                    }
                    else
                    {
                        SetModel.IsNotChcekRF = false;
                    }
                }
                // These steps run even when TestItems is null. A job without test items therefore
                // still sets CheckSN and updates the platform names.
                SetModel.CheckSN = true;
                SetModel.PlatformName = msg.PlatformName;
                SetModel.NewPlatformName = msg.NewPlatformName;
                // A Pack job restarts the pack state: the queue is emptied, and the reference gap
                // is measured again from the next frame that has at least two gaps.
                if (msg.PlatformName == "Pack")
                {
                    firstPackDatacheck = true;
                    lock (packDatasLock)
                    {
                        packDatas.Clear();
                    }
                }
                Messenger.Default.Send(SetModel, "ChangeSetModel");
            },
            false);
            //获取到的Token工序信息
            Messenger.Default.Register<StationInfo>(this, "TokenCurStationInfo", msg =>
            {
                // The station's Programs value becomes the platform name, and "ChangeSetModel" is
                // sent so that listeners receive it.
                SetModel.PlatformName = msg.Programs;
                CurStationInfo = msg;
                Messenger.Default.Send(SetModel, "ChangeSetModel");
            }, false);
            //获取到的单片数据
            Messenger.Default.Register<DatasItem>(this, "SingleDatasItem", msg =>
                {
                    try
                    {
                        // The lock keeps each result's counter updates and the completion check
                        // together, so two concurrent results cannot both see the same count.
                        lock (singleResultLock)
                        {
                            DatasItem data;
                            // How a result is matched depends on the automation type. Types
                            // without a case here, such as Token_newmode3, ignore results.
                            switch (setModel.AutomationTypeObject.Key)
                            {
                                case AutomationTypeEnum.WorkOrder_traditional:
                                    if (SnData != null && msg != null)
                                    {
                                        // The result is matched by KeyName within the current
                                        // batch. A module that is not in the batch, or a message
                                        // arriving while SnData is null, is ignored.
                                        data = SnData.Datas.FirstOrDefault(p => p.KeyName == msg.KeyName);
                                        if (data != null)
                                        {
                                            data.Result = msg.Result;
                                            if (msg.KeyValue != string.Empty)//只有在得到正常结果是才加一（为了使ATC卡经过检测后最后的所用下片数据都有值）
                                            {
                                                ResultNum++;
                                            }
                                            if (msg.Result)
                                            {
                                                firstnum++;
                                            }
                                            logInfo.Message = ResultNum + "数据模块-" + msg.KeyName + ":" + msg.KeyValue;
                                            logInfo.Result = false;
                                            Log.Log.SetInfo(logInfo);
                                            // The first passing result arms the forced-upload
                                            // timer. ForcedLiftTime is in seconds, and an empty
                                            // value means 15. For example, "20" gives 20000 ms. A
                                            // non-numeric value throws, and the catch below logs
                                            // it.
                                            if (firstnum == 1)
                                            {
                                                int UploadtimeMillisecond = 0;
                                                if (SetModel.ForcedLiftTime == "")
                                                {
                                                    UploadtimeMillisecond = 15 * 1000;
                                                }
                                                else
                                                {
                                                    UploadtimeMillisecond = Convert.ToInt32(SetModel.ForcedLiftTime) * 1000;
                                                }
                                                timerClose = new Timer(timerCall, this, UploadtimeMillisecond, 0);
                                                logInfo.Message = "第一次传来成功模块" + msg.KeyName + ":" + msg.KeyValue;
                                                logInfo.Result = false;
                                                Log.Log.SetInfo(logInfo);
                                            }
                                            // Completion is reached when the counted results equal
                                            // the number of items with a non-empty KeyValue. For
                                            // example, with 4 items of which one has an empty
                                            // KeyValue, the batch completes after 3 counted
                                            // results.
                                            if (ResultNum == SnData?.Datas?.FindAll(p => p.KeyValue != string.Empty)?.Count)
                                            {
                                                timerClose?.Dispose();
                                                // "TestResult" is the same marker that the
                                                // automation receive handlers skip on input.
                                                SnData.Name = "TestResult";
                                                string serialStr = JsonConvert.SerializeObject(SnData);
                                                if (client.ConnectEntity.IsOpen)
                                                {
                                                    client.ConnectEntity.Write(Encoding.Default.GetBytes(serialStr), 0, -1);
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case AutomationTypeEnum.Token_newmode1:
                                    if (SnData != null && msg != null)
                                    {
                                        // Batches for this type arrive through GetData2. Here
                                        // every result counts, its KeyValue is copied into the
                                        // batch, and completion needs results equal to the full
                                        // batch size.
                                        DatasItem data1 = SnData.Datas.FirstOrDefault(p => p.KeyName == msg.KeyName);
                                        if (data1 != null)
                                        {
                                            data1.Result = msg.Result;
                                            ResultNum++;
                                            SnData.Datas.FirstOrDefault(p => p.KeyName == msg.KeyName).KeyValue = msg.KeyValue;
                                            if (msg.Result)
                                            {
                                                firstnum++;
                                            }
                                            logInfo.Message = ResultNum + "数据模块-" + msg.KeyName + ":" + msg.KeyValue;
                                            logInfo.Result = false;
                                            Log.Log.SetInfo(logInfo);
                                            if (firstnum == 1)
                                            {
                                                int UploadtimeMillisecond = 0;
                                                if (SetModel.ForcedLiftTime == "")
                                                {
                                                    UploadtimeMillisecond = 15 * 1000;
                                                }
                                                else
                                                {
                                                    UploadtimeMillisecond = Convert.ToInt32(SetModel.ForcedLiftTime) * 1000;
                                                }
                                                timerClose = new Timer(timerCall, this, UploadtimeMillisecond, 0);
                                                logInfo.Message = "第一次传来成功模块" + msg.KeyName + ":" + msg.KeyValue;
                                                logInfo.Result = false;
                                                Log.Log.SetInfo(logInfo);
                                            }
                                            if (ResultNum == SnData?.Datas?.Count)
                                            {
                                                timerClose?.Dispose();
                                                SnData.Name = "TestResult";
                                                string serialStr = JsonConvert.SerializeObject(SnData);
                                                if (client.ConnectEntity.IsOpen)
                                                {
                                                    client.ConnectEntity.Write(Encoding.Default.GetBytes(serialStr), 0, -1);
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case AutomationTypeEnum.WorkOrder_newmode1:
                                case AutomationTypeEnum.Token_newmode2:
                                    // Per-item types: the matching item queued by the receive
                                    // handler is updated and sent back alone as a one-item
                                    // TestResult. ResultNum is not used for this path.
                                    var data2 = SingletonInfo.GetInstance().RecvSNDataList.FirstOrDefault(p => p.KeyName == msg.KeyName);
                                    if (data2 != null)
                                    {
                                        data2.Result = msg.Result;
                                        data2.KeyValue = msg.KeyValue;
                                        logInfo.Message = ResultNum + "数据模块-" + msg.KeyName + ":" + msg.KeyValue;
                                        logInfo.Result = false;
                                        Log.Log.SetInfo(logInfo);
                                        SnDataModel sndata = new SnDataModel
                                        {
                                            Name = "TestResult",
                                            Datas = new List<DatasItem>()
                                        };
                                        sndata.Datas.Add(data2);
                                        string serialStr = JsonConvert.SerializeObject(sndata);
                                        if (client.ConnectEntity.IsOpen)
                                        {
                                            client.ConnectEntity.Write(Encoding.Default.GetBytes(serialStr), 0, -1);
                                        }
                                        // Removing the item means a second result for the same
                                        // KeyName finds nothing, unless that KeyName was queued
                                        // more than once.
                                        SingletonInfo.GetInstance().RecvSNDataList.Remove(data2);
                                    }
                                    break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        logInfo.Message = e.ToString() + e.Message + e.StackTrace;
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                    }
                }, false);
            //获取运行按钮状态信息
            Messenger.Default.Register<string>(this, "RunBtnName", msg =>
            {
                // Resets the button to its idle text. The message content is not used.
                if (SetModel.CancelSecondTest)
                {
                    BtnRunName = Function.GetThemeDictionarytostring("Lang_CheckAcupuncturePoints");
                }
                else
                {
                    BtnRunName = Function.GetThemeDictionarytostring("Lang_Run");
                }

            }, false);
            //获取本地数据统计信息
            Messenger.Default.Register<LocalDataState>(this, "SetLocalDataState", msg =>
            {
                try
                {
                    // Per-SN statistics. A new SN gets an item with one attempt. An existing SN
                    // has its attempts and passes incremented and its rate recomputed to one
                    // decimal, so 3 passes in 4 attempts gives 75.0%. A new SN's first rate is
                    // written as 100% or 0% without a decimal.
                    lock (localDataLock)
                    {
                        if (LocalDataInfo.LocalDataCollections.FirstOrDefault(p => p.SN == msg?.SN) == null)
                        {
                            //不存在就创建新的数据统计项
                            LocalDataItem LocalDataitem = new LocalDataItem
                            {
                                SN = msg?.SN,
                                AllNum = 1,
                                SuccessNum = msg.IsPass ? 1 : 0,
                                PassingRate = msg.IsPass ? "100%" : "0%"
                            };
                            // New items are posted from a pool thread to the application
                            // dispatcher. The add therefore happens after this handler returns and
                            // outside localDataLock.
                            ThreadPool.QueueUserWorkItem(a =>
                            {
                                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                                SynchronizationContext.Current.Post(pl =>
                                {
                                    LocalDataInfo.LocalDataCollections.Add(LocalDataitem);
                                }, null);
                            });
                        }
                        else
                        {
                            LocalDataInfo.LocalDataCollections.FirstOrDefault(p => p.SN == msg?.SN).AllNum += 1;
                            if (msg.IsPass)
                            {
                                LocalDataInfo.LocalDataCollections.FirstOrDefault(p => p.SN == msg?.SN).SuccessNum += 1;
                            }
                            if (LocalDataInfo.LocalDataCollections.FirstOrDefault(p => p.SN == msg?.SN).AllNum > 0)
                            {
                                // The cast to float makes the division fractional. Integer
                                // division would give 0 for any rate below 100%.
                                float i = (float)LocalDataInfo.LocalDataCollections.FirstOrDefault(p => p.SN == msg?.SN)
                                               .SuccessNum
                                           / LocalDataInfo.LocalDataCollections.FirstOrDefault(p => p.SN == msg?.SN)
                                               .AllNum;
                                LocalDataInfo.LocalDataCollections.FirstOrDefault(p => p.SN == msg?.SN).PassingRate =
                                    (i * 100).ToString("0.0") + "%";
                            }
                        }
                        //协同站每隔15分钟去检查
                        if (setModel.AutomationState && setModel.Autodoublecheck && tokenInfo.ShowOrderMsg)
                        {
                            // Recreating the timer on every update makes the 15-minute check fire
                            // only after 15 minutes without an update. tokenInfo is read only
                            // after the two setting flags pass, so tokenInfo must be set once both
                            // are on. A null token throws here and is logged.
                            JointStationtimerClose?.Dispose();
                            JointStationtimerClose = new Timer(JointStationtimerCall,
                            this,
                            15 * 60 * 1000,
                            0);
                        }
                        //协同站每隔6个小时检查协同站协同进度
                        if (setModel.AutomationState && setModel.Autodoublecheck && tokenInfo.ShowOrderMsg && JointStationtimerClose2 == null)
                        {
                            JointStationtimerClose2 = new Timer(JointStationtimerCall,
                            this,
                            6 * 60 * 60 * 1000,
                            0);
                        }
                    }
                }
                catch (Exception e)
                {
                    logInfo.Message = "本地数据统计异常：" + e;
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                }
            }, false);
            //各站的视觉信息
            Messenger.Default.Register<LocalDataState>(this, "VisionCMD", msg =>
            {
                try
                {
                    lock (visionCmdLock)
                    {
                        // Applies a packing result and forwards it to the port-2235 side.
                        dataStates.Add(msg);
                        lock (packDatasLock)
                        {
                            // A pass marks the queued item packed and lets the loop send the next
                            // one. A fail drops the item and keeps packing set, so nothing more is
                            // sent until a pass or a stop clears it. A pass for a key that is not
                            // queued throws before packing is cleared, and the catch logs it.
                            if (msg.IsPass)
                            {
                                packDatas.Find(p => p?.KeyValue == msg?.SnId).Result = true;
                                packing = false;
                            }
                            else
                            {
                                packDatas.Remove(packDatas?.Find(p => p?.KeyValue == msg?.SnId));
                                packing = true;
                            }
                        }
                        TcpSendResult(msg);
                    }
                }
                catch (Exception e)
                {
                    logInfo.Message = "VisionCMD异常：" + e.ToString();
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                }
            }, false);

            //视觉站特殊设置
            Messenger.Default.Register<bool>(this, "BkPanelSpecialSet", msg =>
            {
                // Sets four flags on the current settings object to the same value without sending
                // "ChangeSetModel".
                setModel.AutoRun = msg;
                setModel.CheckSN = msg;
                setModel.RssiTest = msg;
                setModel.GpioTest = msg;
            }, false);
        }
        /// <summary>
        /// 发送判定结果
        /// </summary>
        /// <param name="data"></param>
        private void TcpSendResult(LocalDataState data)
        {
            try
            {
                // The result is serialised as a QRDataReslutShow message and wrapped in a frame
                // with the 0x55 0xAA header.
                string serialStr = JsonConvert.SerializeObject(new SendDataModel
                {
                    DataType = TcpReceiveDataEnum.QRDataReslutShow,
                    DataResult = new DataResult
                    {
                        Result = data.IsPass,
                        Sn = data.SnId
                    },
                });
                // Nothing is sent unless ConnectEntity reports open. If no session has a connected
                // socket, the run is stopped and a connection-lost message is shown instead of
                // sending.
                if (server3.ConnectEntity.IsOpen)
                {
                    VisionFrameModel framedata = new VisionFrameModel
                    {
                        Header = new byte[] { 0x55, 0xAA },
                        DataLength = Calrebex.Util.CommunicationHelper.CalculateLength(serialStr.Length, 2),
                        Data = Encoding.Default.GetBytes(serialStr)
                    };
                    if (server3.GetConnectExtensions<Calrebex.Module.ISessionManager>().GetAllSession().Find(p => p.TcpSocket.Connected) != null)
                    {
                        server3.FrameHandler.SendNoWait(framedata, 25);
                    }
                    else
                    {
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send("", "StopRun");
                        Messenger.Default.Send("视觉通讯连接中断", "ShowMsg");
                    }
                }
            }
            catch (Exception e)
            {
                logInfo.Message = "传输给视觉异常：" + e;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
            }
        }
        private void TcpGetSN()
        {
            // Writes a QRData request to the port-2234 server. Requests are serialised by
            // snRequestLock and are silently skipped when the connection is not open.
            if (!check)
            {
                return;
            }
            lock (snRequestLock)
            {
                string serialStr = JsonConvert.SerializeObject(new SendDataModel
                {
                    DataType = TcpReceiveDataEnum.QRData,
                });
                if (server.ConnectEntity.IsOpen)
                {
                    server.ConnectEntity.Write(Encoding.Default.GetBytes(serialStr), 0, -1);
                }
                check = true;
            }
        }
        /// <summary>
        /// 协同站检查
        /// </summary>
        /// <param name="obj"></param>
        private void JointStationtimerCall(object obj)
        {
            // Callback for both the 15-minute and the 6-hour timers. It only sends false on
            // "localJointStationCheck", and any error becomes a notice.
            try
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(false, "localJointStationCheck");
            }
            catch (Exception e)
            {
                Function.BroadcastNoticeError(e.Message, "提示", 4, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// 实现定时器
        /// </summary>
        /// <param name="obj"></param>
        private void timerCall(object obj)
        {
            try
            {
                // Forced upload: when the timer set on the first passing result runs out, the
                // current batch is written back as a TestResult, however many results have arrived
                // by then.
                if (SnData != null)
                {
                    SnData.Name = "TestResult";
                    string serialStr = JsonConvert.SerializeObject(SnData);
                    if (client.ConnectEntity.IsOpen)
                    {
                        client.ConnectEntity.Write(Encoding.Default.GetBytes(serialStr), 0, -1);
                    }
                }
                // The timer disposes itself after firing, whether or not SnData was null.
                timerClose?.Dispose();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }
        #region 绑定命令
        /// <summary>
        /// Each getter returns the stored command, or, while none is stored, a new RelayCommand on
        /// every read. No code in this class assigns these fields.
        /// </summary>
        private RelayCommand setCommand;
        public RelayCommand SetCommand
        {
            get => setCommand ?? (new RelayCommand(SetForm));
            set => setCommand = value;
        }
        private RelayCommand firmwareUpdataCommand;
        public RelayCommand FirmwareUpdataCommand
        {
            get => firmwareUpdataCommand ?? (new RelayCommand(FirmwareUpdataForm));
            set => firmwareUpdataCommand = value;
        }
        private RelayCommand firmwareUpdataCommand2;
        public RelayCommand FirmwareUpdataCommand2
        {
            get => firmwareUpdataCommand2 ?? (new RelayCommand(FirmwareUpdataForm2));
            set => firmwareUpdataCommand2 = value;
        }
        private RelayCommand licenseUpdataCommand;
        public RelayCommand LicenseUpdataCommand
        {
            get => licenseUpdataCommand ?? (new RelayCommand(LicenseUpdataForm));
            set => licenseUpdataCommand = value;
        }
        private RelayCommand runBurnAuthorizeCommand;
        public RelayCommand RunBurnAuthorizeCommand
        {
            get => runBurnAuthorizeCommand ?? (new RelayCommand(RunBurnAuthorize));
            set => runBurnAuthorizeCommand = value;
        }
        private RelayCommand logOutCommand;
        public RelayCommand LogOutCommand
        {
            get => logOutCommand ?? (new RelayCommand(LogOut));
            set => logOutCommand = value;
        }
        private RelayCommand edition;
        public RelayCommand Edition
        {
            get => edition ?? (new RelayCommand(EditionShow));
            set => edition = value;
        }
        private RelayCommand logsReportCommand;
        public RelayCommand LogsReportCommand
        {
            get => logsReportCommand ?? (new RelayCommand(LogsReport));
            set => logsReportCommand = value;
        }
        private RelayCommand<string> documentationCommandommand;
        public RelayCommand<string> DocumentationCommand
        {
            get => documentationCommandommand ?? (new RelayCommand<string>(Documentation));
            set => documentationCommandommand = value;
        }
        private RelayCommand bigDataCommand;
        public RelayCommand BigDataCommand
        {
            get => bigDataCommand ?? (new RelayCommand(BigData));
            set => bigDataCommand = value;
        }
        private RelayCommand localDataCommand;
        public RelayCommand LocalDataCommand
        {
            get => localDataCommand ?? (new RelayCommand(LocalData));
            set => localDataCommand = value;
        }
        private RelayCommand languageUsCommand;
        public RelayCommand LanguageUsCommand
        {
            get => languageUsCommand ?? (new RelayCommand(LangeuageUs));
            set => languageUsCommand = value;
        }
        private RelayCommand languageCnCommand;
        public RelayCommand LanguageCnCommand
        {
            get => languageCnCommand ?? (new RelayCommand(LanguageCn));
            set => languageCnCommand = value;
        }
        private RelayCommand releaseCommand;
        public RelayCommand ReleaseCommand
        {
            get => releaseCommand ?? (new RelayCommand(Release));
            set => releaseCommand = value;
        }
        private RelayCommand previewCommand;
        public RelayCommand PreviewCommand
        {
            get => previewCommand ?? (new RelayCommand(Preview));
            set => previewCommand = value;
        }
        /// <summary>
        /// 查看大数据
        /// </summary>
        private void BigData()
        {
            // Calls TestRecordContainer.QueryAll before opening the analysis window, which is
            // shown without blocking.
            Calrebex.Module.LogTool.Models.TestRecordContainer.QueryAll();
            DataAnalysisView dataAnalysisView = new DataAnalysisView();
            dataAnalysisView.Show();
        }
        /// <summary>
        /// 清除本地数据
        /// </summary>
        private void LocalData()
        {
            // Clears the statistics in memory and deletes the saved file. The next start's
            // ReadConfig then finds no file and begins with an empty collection, unless the file
            // has been written again in the meantime.
            LocalDataInfo.LocalDataCollections.Clear();
            if (File.Exists(FilePathHelp.LocalDataPath()))
            {
                File.Delete(FilePathHelp.LocalDataPath());
            }
        }
        /// <summary>
        /// 退出登录
        /// </summary>
        private void LogOut()
        {
            // Cancellation runs first, and then the login dialog opens modally.
            App.Cancellation();
            LogInView logInView = new LogInView(true);
            bool? resultTmp = logInView.ShowDialog();
            // The app exits only when the dialog returns false. For true, result is false and the
            // app keeps running. For null, !null stays null, HasValue is false, and the app also
            // keeps running.
            bool? result = !resultTmp;
            bool flag = result.GetValueOrDefault() == true && result.HasValue;
            if (flag)
            {
                Environment.Exit(Environment.ExitCode);
            }
        }
        /// <summary>
        /// 设置窗口
        /// </summary>
        private void SetForm()
        {
            // Rebuilds the option lists on the current settings object before the modal settings
            // view opens, so the lists come from the current language dictionary and license set
            // each time.
            SettingView setForm = new SettingView();
            setModel.RFInstrumentTestModeList = new ObservableCollection<EldaVex.RFTestMode>();
            setModel.RFInstrumentTestModeList.Add(EldaVex.RFTestMode.探针法);
            setModel.RFInstrumentTestModeList.Add(EldaVex.RFTestMode.线损法);
            setModel.RFInstrumentTestModeList.Add(EldaVex.RFTestMode.天线法);
            setModel.RFInstrumentTestModeList.Add(EldaVex.RFTestMode.探针法TCPServer);
            setModel.RFInstrumentTestModeList.Add(EldaVex.RFTestMode.测试夹具法);
            setModel.RFInstrumentTestModeList.Add(EldaVex.RFTestMode.探针法REST);
            setModel.RFInstrumentTestModeList.Add(EldaVex.RFTestMode.测试夹具法TCPServer);
            setModel.RFInstrumentTestModeList.Add(EldaVex.RFTestMode.探针法REST_V1);
            setModel.RFInstrumentTestObjectList = new ObservableCollection<ComboboxRFInfoModel>();
            ComboboxRFInfoModel model = new ComboboxRFInfoModel
            {
                Key = EldaVex.TestObject.金板测试,
                Text = Function.GetThemeDictionarytostring("Lang_GoldPlate"),
            };
            setModel.RFInstrumentTestObjectList.Add(model);
            ComboboxRFInfoModel model2 = new ComboboxRFInfoModel
            {
                Key = EldaVex.TestObject.连接测试板测试,
                Text = Function.GetThemeDictionarytostring("Lang_NoGoldPlate"),
            };
            setModel.RFInstrumentTestObjectList.Add(model2);
            ComboboxRFInfoModel model3 = new ComboboxRFInfoModel
            {
                Key = EldaVex.TestObject.二级平台,
                Text = Function.GetThemeDictionarytostring("Lang_SecondaryPlatform"),
            };
            setModel.RFInstrumentTestObjectList.Add(model3);
            // Settings that have never been configured, shown by an empty MultipleSwitch, get the
            // position test turned on and a minimum RSSI of -60.
            if (string.IsNullOrEmpty(setModel.MultipleSwitch))
            {
                setModel.PositionTest = true;
                setModel.RssiMinValue = -60;
            }

            // The saved selection is re-pointed to the matching entry of the freshly built list. A
            // key that is no longer listed leaves the selection null.
            if (setModel.RFInstrumentTestObject != null)
            {
                EldaVex.TestObject selectedone = setModel.RFInstrumentTestObject.Key;
                setModel.RFInstrumentTestObject = setModel.RFInstrumentTestObjectList.FirstOrDefault(x => x.Key == selectedone);
            }
            setModel.AutomationTypeObjectList = new ObservableCollection<ComboboxAutomationTypeInfoModel>();
            ComboboxAutomationTypeInfoModel model4 = new ComboboxAutomationTypeInfoModel
            {
                Key = AutomationTypeEnum.WorkOrder_traditional,
                Text = Function.GetThemeDictionarytostring("Lang_TraditionalWorkOrderAutomation"),
            };
            setModel.AutomationTypeObjectList.Add(model4);
            ComboboxAutomationTypeInfoModel model6 = new ComboboxAutomationTypeInfoModel
            {
                Key = AutomationTypeEnum.WorkOrder_newmode1,
                Text = Function.GetThemeDictionarytostring("Lang_ZigbeeAndBleWorkOrderAutomation"),
            };
            setModel.AutomationTypeObjectList.Add(model6);
            // The two traditional automation modes are always offered. One factory code gets both
            // token modes. Otherwise, each license whose factory code equals the current one and
            // carries the required function code adds one token mode.
            if (SingletonInfo.GetInstance().factoryCode.Equals("hzty"))
            {
                ComboboxAutomationTypeInfoModel model7 = new ComboboxAutomationTypeInfoModel
                {
                    Key = AutomationTypeEnum.Token_newmode1,
                    Text = Function.GetThemeDictionarytostring("Lang_TokenAutomationMode1"),
                };
                setModel.AutomationTypeObjectList.Add(model7);
                ComboboxAutomationTypeInfoModel model8 = new ComboboxAutomationTypeInfoModel
                {
                    Key = AutomationTypeEnum.Token_newmode2,
                    Text = Function.GetThemeDictionarytostring("Lang_TokenAutomationMode2"),
                };
                setModel.AutomationTypeObjectList.Add(model8);
            }
            else
            {
                // An empty license list adds no token modes.
                List<LicenseVerification.LicenseInfo> licenses = Function.GetLicenseList();

                if (licenses.Count > 0)
                {
                    foreach (LicenseVerification.LicenseInfo license in licenses)
                    {
                        switch (license.FactoryCode)
                        {
                            case "ebxvjpij":
                                if (SingletonInfo.GetInstance().factoryCode.Equals("ebxvjpij") && license.FunctionCode.Equals("SYLEVEX_00001"))
                                {
                                    ComboboxAutomationTypeInfoModel model777 = new ComboboxAutomationTypeInfoModel
                                    {
                                        Key = AutomationTypeEnum.Token_newmode1,
                                        Text = Function.GetThemeDictionarytostring("Lang_TokenAutomationMode1"),
                                    };
                                    setModel.AutomationTypeObjectList.Add(model777);
                                }
                                break;
                            case "mietenzi":
                                if (SingletonInfo.GetInstance().factoryCode.Equals("mietenzi") && license.FunctionCode.Equals("SYLEVEX_00001"))
                                {
                                    ComboboxAutomationTypeInfoModel model777 = new ComboboxAutomationTypeInfoModel
                                    {
                                        Key = AutomationTypeEnum.Token_newmode2,
                                        Text = Function.GetThemeDictionarytostring("Lang_TokenAutomationMode2"),
                                    };
                                    setModel.AutomationTypeObjectList.Add(model777);
                                }
                                break;
                            case "mfqjlcjy":
                                break;
                            case "hzty":
                                break;
                        }
                    }
                }
            }
            // If the saved automation type is no longer offered, the selection becomes null.
            if (setModel.AutomationTypeObject != null)
            {
                AutomationTypeEnum selectedone = setModel.AutomationTypeObject.Key;
                setModel.AutomationTypeObject = setModel.AutomationTypeObjectList.FirstOrDefault(x => x.Key == selectedone);
            }

            // Settings and token are sent to the view by message before the modal dialog opens.
            Messenger.Default.Send(setModel, "Setting");
            Messenger.Default.Send(TokenInfo, "SetTokenInfo");
            setForm.ShowDialog();
        }
        /// <summary>
        /// 固件升级窗口
        /// </summary>
        private void FirmwareUpdataForm()
        {
            // Both firmware commands open the same view and differ only in the TokenTypeEnum value
            // passed in.
            FirmwareUpdataView updataForm = new FirmwareUpdataView(TokenTypeEnum.正常流程);
            updataForm.ShowDialog();
        }
        private void FirmwareUpdataForm2()
        {
            FirmwareUpdataView updataForm = new FirmwareUpdataView(TokenTypeEnum.以旧换新);
            updataForm.ShowDialog();
        }
        /// <summary>
        /// License升级窗口
        /// </summary>
        private void LicenseUpdataForm()
        {
            LicenseUpdataView updataForm = new LicenseUpdataView();
            updataForm.ShowDialog();
        }
        /// <summary>
        /// 烧录授权
        /// </summary>
        private void RunBurnAuthorize()
        {
            // The command has four states keyed on the button text. The run text starts a run, and
            // the stop text stops it. The acupuncture-check text runs the check and, on success,
            // allows running. Any other text stops the run and resets the button.
            if (BtnRunName == Function.GetThemeDictionarytostring("Lang_Run"))
            {
                string errmsg = "";
                string reason = "";
                // A Autopinboardtype value that is not in the list leaves itype at 0, the same as
                // Dual.
                if (setModel.AutopinboardEnable)
                {
                    SingletonInfo.GetInstance().Pinboard = new Automatic_transfer_board.CalrebexAutomaticBoard();
                    int itype = 0;
                    if (setModel.Autopinboardtype.Equals("Dual"))
                    {
                        itype = 0;
                    }
                    else if (setModel.Autopinboardtype.Equals("Mono"))
                    {
                        itype = 1;
                    }
                    else if (setModel.Autopinboardtype.Equals("NB-NE1"))
                    {
                        itype = 2;
                    }
                    else if (setModel.Autopinboardtype.Equals("XR"))
                    {
                        itype = 3;
                    }
                    else if (setModel.Autopinboardtype.Equals("NB-All"))
                    {
                        itype = 4;
                    }
                    // The port number is parsed from the text after the first three characters, so
                    // "COM7" gives 7. The name must therefore be three characters followed by
                    // digits.
                    int icom = Convert.ToInt32(setModel.AutopinboardCOM.Substring(3));
                    // If the configured port is not present, the board is skipped without a
                    // message and the run still starts.
                    if (System.IO.Ports.SerialPort.GetPortNames().Any() && System.IO.Ports.SerialPort.GetPortNames().FirstOrDefault(p => p == setModel.AutopinboardCOM) != null)
                    {
                        if (SingletonInfo.GetInstance().Pinboard.CalrebexAutomaticBoardInit(icom, itype, setModel.ListPinboard2COM, ref reason, ref errmsg) == 0)
                        {
                        }
                        else
                        {
                            SingletonInfo.GetInstance().Pinboard.UnInitialize(ref reason, ref errmsg);
                            MessageBox.Show(errmsg);
                            return;
                        }
                        // After a successful reset, the board and channel list are handed to
                        // ToolingBoardHelper. Any init or reset failure uninitialises the board,
                        // shows errmsg and aborts the start.
                        if (SingletonInfo.GetInstance().Pinboard.AllChannelReset(ref reason, ref errmsg) == 0)
                        {
                            // 模组流程按通道断电/上电用的点板与通道表
                            ToolingBoardHelper.Pinboard = SingletonInfo.GetInstance().Pinboard;
                            ToolingBoardHelper.Channels = setModel.ListPinboard2COM;
                        }
                        else
                        {
                            SingletonInfo.GetInstance().Pinboard.UnInitialize(ref reason, ref errmsg);
                            MessageBox.Show(errmsg);
                            return;
                        }
                    }
                }
                if (setModel.RFtestEnable)
                {
                    waitDlg = new Waiting();
                    waitDlg.label1.Text = "Loading ...";
                    waitDlg.Show();
                    SingletonInfo.GetInstance().RFTest = new VelraLin.RFbusiness();
                    // When CheckRFVersion returns true, DoupdateTask runs and the start is
                    // abandoned.
                    if (SingletonInfo.GetInstance().RFTest.CheckRFVersion(setModel.RFInstrumentTestMode, tokenInfo.result.ModuleModelChip))
                    {
                        waitDlg.Close();
                        SingletonInfo.GetInstance().RFTest.DoupdateTask();
                        return;
                    }
                    else
                    {

                        // Except for RS9116 chips or the secondary-platform object, GoldPlateSN
                        // must be the ModuleType followed by "-" and a plate number, optionally
                        // after a prefix. For example, with ModuleType "ABC", "X-ABC-01" passes.
                        // "ABC" alone fails because it has no plate number. "ABC-X-01" fails
                        // because the text before its last dash is "ABC-X".
                        string tmpPlatform = tokenInfo.result.ModuleModelChip;
                        /*--------------------匹配金板SN---------------------*/
                        if (tmpPlatform != "RS9116" && setModel.RFInstrumentTestObject.Key != EldaVex.TestObject.二级平台)
                        {
                            if (setModel.GoldPlateSN.Contains(TokenInfo.result.ModuleType))
                            {
                                if (setModel.GoldPlateSN.Equals(TokenInfo.result.ModuleType))//完全匹配，缺少金板编号
                                {
                                    waitDlg.Close();
                                    Function.BroadcastNoticeError(Function.GetThemeDictionarytostring("Lang_GoldPlateMatch"), "Error", 4, MessageBoxIcon.Error);
                                    return;
                                }
                                else//前后缀匹配，前缀长度不限
                                {
                                    int tmpind = setModel.GoldPlateSN.IndexOf(TokenInfo.result.ModuleType);
                                    string afterProductModel = setModel.GoldPlateSN.Substring(tmpind);
                                    tmpind = afterProductModel.LastIndexOf('-');
                                    if (tmpind >= 0 && afterProductModel.Substring(0, tmpind).Equals(TokenInfo.result.ModuleType))
                                    {

                                    }
                                    else
                                    {
                                        waitDlg.Close();
                                        Function.BroadcastNoticeError(Function.GetThemeDictionarytostring("Lang_GoldPlateMatch"), "Error", 4, MessageBoxIcon.Error);
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                waitDlg.Close();
                                Function.BroadcastNoticeError(Function.GetThemeDictionarytostring("Lang_GoldPlateMatch"), "Error", 4, MessageBoxIcon.Error);
                                return;
                            }
                        }
                        // The RF environment is built from the settings and token. This step and
                        // each following one must return 0. Any other value closes the dialog,
                        // shows errmsg and aborts the start.
                        EldaVex.InitRFPara para = new EldaVex.InitRFPara
                        {
                            ChipType = setModel.RFInstrumentTestObject.Key,
                            IsCloud = setModel.CloudEnablement,
                            ChipPlatform = tmpPlatform,
                            InstrumentIP = setModel.InstrumentipItest,
                            ItestTCPServerPort = setModel.ServerPort,
                            RFport2ComList = setModel.ListRFport2Com,
                            InstrumentSN = setModel.InstrumentSN,
                            loginurltmp = SoftwareInfo.LoginUrl,
                            SelectedTestMode = setModel.RFInstrumentTestMode,
                            sftversiontmp = SoftwareInfo.SftVersion,
                            ProductModel = TokenInfo.result.ModuleType,
                            GoldPlateSN = setModel.GoldPlateSN,
                            Equipment = setModel.InstrumentType,
                            ForceRF = "0",
                        };
                        if (SingletonInfo.GetInstance().RFTest.InitRFTestEnvironment(para, ref reason, ref errmsg) == 0)
                        {
                        }
                        else
                        {
                            waitDlg.Close();
                            MessageBox.Show(errmsg);
                            return;
                        }
                        // With cloud enabled, standards are fetched first. For connected
                        // test-board testing, the line-loss file is fetched as well.
                        if (setModel.CloudEnablement)
                        {
                            if (SingletonInfo.GetInstance().RFTest.GetStandardfromCloud(ref reason, ref errmsg) == 0)
                            {
                            }
                            else
                            {
                                waitDlg.Close();
                                MessageBox.Show(errmsg);
                                return;
                            }
                            if (setModel.RFInstrumentTestObject.Key == EldaVex.TestObject.连接测试板测试)
                            {
                                if (SingletonInfo.GetInstance().RFTest.GetLineLossFile(ref reason, ref errmsg) == 0)
                                {
                                }
                                else
                                {
                                    waitDlg.Close();
                                    MessageBox.Show(errmsg);
                                    return;
                                }
                            }
                        }
                        if (SingletonInfo.GetInstance().RFTest.ConnectDevice(ref reason, ref errmsg) == 0)
                        {
                        }
                        else
                        {
                            waitDlg.Close();
                            MessageBox.Show(errmsg);
                            return;
                        }

                        waitDlg.Close();
                    }
                }
                //设置端口
                Messenger.Default.Send(SetModel, "SetAllPort");
                // Once every preparation step has passed, the settings go out on
                // "RunBurnAuthorize" and the button switches to the stop text. That switch also
                // enables the vision checks and the pack loop.
                Messenger.Default.Send(SetModel, "RunBurnAuthorize");
                BtnRunName = Function.GetThemeDictionarytostring("Lang_Stop");

                // When MultipleSwitch is "1*1" and EndProcess is on, any running esptool processes
                // are killed after the start.
                if (setModel.EndProcess && setModel.MultipleSwitch == "1*1")
                {
                    System.Diagnostics.Process[] esp = System.Diagnostics.Process.GetProcessesByName("esptool");
                    foreach (System.Diagnostics.Process process in esp)
                    {
                        process.Kill();
                    }
                }
            }
            else if (BtnRunName == Function.GetThemeDictionarytostring("Lang_Stop"))
            {
                // Stop broadcasts "StopRun", resets the button, and ends RF testing when it is
                // enabled.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send("", "StopRun");
                if (SetModel.CancelSecondTest)
                {
                    BtnRunName = Function.GetThemeDictionarytostring("Lang_CheckAcupuncturePoints");
                }
                else
                {
                    BtnRunName = Function.GetThemeDictionarytostring("Lang_Run");
                }
                //结束射频测试
                if (setModel.RFtestEnable)
                {
                    SingletonInfo.GetInstance().RFTest?.TestEnded();
                }
                // In pack mode a stop resets the pack state. packing is cleared, the repeat filter
                // is emptied, and all three error counters return to 0.
                if (setModel.VisionPack)
                {
                    packing = false;
                    lastVisionText = string.Empty;
                    num = 0; num2 = 0; num3 = 0;
                    curSn = string.Empty;
                    lock (packDatasLock)
                    {
                        // Pending and failed items (Result false) are dropped, while packed items
                        // stay in the queue.
                        packDatas.RemoveAll(p => p.Result == false);
                    }
                    // The pack loop ends if an exception escapes it, so a stop restarts it when
                    // the previous task has completed.
                    if (t3.IsCompleted)
                    {
                        t3 = new Task(taskpacking);
                        t3.Start();
                    }
                }
            }
            else if (BtnRunName == Function.GetThemeDictionarytostring("Lang_CheckAcupuncturePoints"))
            {
                waitDlg = new Waiting();
                waitDlg.label1.Text = "Loading ...";
                waitDlg.Show();
                // Only a successful check moves the button to the run text. A false result or an
                // exception leaves the check text in place, and the dialog closes in every case.
                try
                {
                    //穴位检查
                    if (ToolingBoardHelper.CheckAcupuncturePoints(SetModel))
                    {
                        BtnRunName = Function.GetThemeDictionarytostring("Lang_Run");
                    }
                }
                catch (Exception e)
                {
                    Function.BroadcastNoticeError(e.Message, "Error", 4, MessageBoxIcon.Error);
                    Log.Log.Logger.Error(e, "检查穴位 error");
                }
                finally
                {
                    waitDlg.Close();
                }
            }
            else
            {
                // Any other button text is treated like a stop without the RF or pack clean-up.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send("", "StopRun");
                if (SetModel.CancelSecondTest)
                {
                    BtnRunName = Function.GetThemeDictionarytostring("Lang_CheckAcupuncturePoints");
                }
                else
                {
                    BtnRunName = Function.GetThemeDictionarytostring("Lang_Run");
                }
            }
        }
        /// <summary>
        /// 编辑信息
        /// </summary>
        private void EditionShow()
        {
            Messenger.Default.Send("", "EditionShow");
        }
        /// <summary>
        /// 中文
        /// </summary>
        private void LanguageCn()
        {
            //应用程序资源字典中字典的集合中用新文件覆盖已使用的语言文件
            Application.Current.Resources.MergedDictionaries.Remove(Application.Current.Resources.MergedDictionaries.Last());
            // Swaps the last merged dictionary for the Chinese file, saves the choice for the next
            // start, and sets the burn-collection and cloud-interface libraries to Chinese as
            // well.
            resdic = new ResourceDictionary();
            resdic.Source = new Uri("Language/zh-cn.xaml", UriKind.RelativeOrAbsolute);
            Application.Current.Resources.MergedDictionaries.Add(resdic);
            SaveConfig("zh-cn");
            Calrebex.BurnCollection.Conf.BurnBaseInfo.CurrentLanguage = Calrebex.BurnCollection.Enums.LanguageType.Chinese;
            CalrebexCloudIfLib.CalrebexCloudIf.SetLanguage(CalrebexCloudIfLib.CalrebexCloudIf._lang.Zh);
        }
        /// <summary>
        /// 英文
        /// </summary>
        private void LangeuageUs()
        {
            //应用程序资源字典中字典的集合中用新文件覆盖已使用的语言文件
            Application.Current.Resources.MergedDictionaries.Remove(Application.Current.Resources.MergedDictionaries.Last());
            // Mirror of LanguageCn for English: dictionary swap, saved setting and library
            // language.
            resdic = new ResourceDictionary();
            resdic.Source = new Uri("Language/en-us.xaml", UriKind.RelativeOrAbsolute);
            Application.Current.Resources.MergedDictionaries.Add(resdic);
            SaveConfig("en-us");
            Calrebex.BurnCollection.Conf.BurnBaseInfo.CurrentLanguage = Calrebex.BurnCollection.Enums.LanguageType.English;
            CalrebexCloudIfLib.CalrebexCloudIf.SetLanguage(CalrebexCloudIfLib.CalrebexCloudIf._lang.En);
        }
        private void SaveConfig(string value)
        {
            // Writes defalueLanguage into the executable's own config file, which InitLanguage
            // reads at the next start.
            System.Configuration.Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The key must already exist in appSettings, because the indexer returns null for a
            // missing key.
            configuration.AppSettings.Settings["defalueLanguage"].Value = value;
            configuration.Save();
        }

        public void Release()
        {
            // Selects the release login URL type and announces it on "ReleaseV". Preview does the
            // same for the preview type on "PreviewV".
            SoftwareInfo.ConfigLoginType = SoftwareInfo._LoginUrlType.Release;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send("", "ReleaseV");
        }

        public void Preview()
        {
            SoftwareInfo.ConfigLoginType = SoftwareInfo._LoginUrlType.Preview;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send("", "PreviewV");
        }
        /// <summary>
        /// 上传软件日志
        /// </summary>
        public void LogsReport()
        {
            // The first entry is a summary text line with the work-order code and token id, not a
            // file path. Null token or work-order data leaves those parts empty.
            List<string> paths = new List<string>();
            paths.Add("WorkOrder: " + WorkOrderInfo?.result?.OrderCode + " Token:" + TokenInfo?.result?.Id);
            string YearDir = DateTime.Now.ToString("yyyy");
            string str = DateTime.Now.ToString("yyyy-MM-dd");
            // Today's logs are looked up as SYLEVEXLog\yyyy\yyyy-MM-dd.log and
            // IncomingLog\yyyy\yyyy-MM-dd.log, relative to the working directory. Each is added
            // only if it exists, and the cloud log likewise.
            string path = Path.GetFullPath($"SYLEVEXLog\\{YearDir}\\{str}.log");
            string pathvision = Path.GetFullPath($"IncomingLog\\{YearDir}\\{str}.log");
            if (File.Exists(path))
            {
                paths.Add(path);
            }
            if (File.Exists(pathvision))
            {
                paths.Add(pathvision);
            }
            if (File.Exists(FilePathHelp.CloudLogPath()))
            {
                paths.Add(FilePathHelp.CloudLogPath());
            }
            LogReportHelper.SendEmailNew(paths);

        }
        /// <summary>
        /// 查看文档
        /// </summary>
        public void Documentation(string str)
        {
            // A parameter of "0" or "1" picks one of two bundled PDF guides.
            string pdfPath = string.Empty;
            if (str == "0")
            {
                pdfPath = $@"tools\doc\云模组烧录授权平台操作说明文档.pdf";
            }
            else if (str == "1")
            {
                pdfPath = $@"tools\doc\RTL系列工装板返工操作说明文档.pdf";
            }
            // Any other parameter value leaves pdfPath empty when PdfShow is opened.
            PdfShow pdfShow = new PdfShow(pdfPath);
            pdfShow.Show();
        }
        #endregion
        #region 广播通知
        private void BroadcastNotice()
        {
        }

        #endregion
    }
}
