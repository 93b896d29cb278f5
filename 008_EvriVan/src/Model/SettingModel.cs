/*
 * Holds the program's configuration as one bindable object. Most settings keep their value in a
 * private field, and their setter raises a change notice through MvvmLight's ObservableObject so a
 * view bound to them updates. System.Xml.Serialization attributes decide what is saved:
 * [XmlIgnore] members live only at run time, and the rest are written and read back as XML
 * elements. A few setters do more than store. The baud-rate and MultipleSwitch setters replace
 * empty input and check or clamp numbers. RFInstrumentTestMode looks up and fills in the
 * instrument name. CancelSecondTest also switches on ComIsEnable. CheckSN subscribes to the
 * default messenger the first time it is set.
 */
namespace EvriVan.Model
{
    using Automatic_transfer_board.Helper;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Messaging;
    using EvriVan.Model.Enum;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;
    using EldaVex;

    /// <summary>
    /// 配置 
    /// </summary>
    [Serializable]
    public class SettingModel : ObservableObject
    {
        
        #region Tab1：基本设置

        #region 基本设置1
        /// <summary>
        /// Like the other field-backed settings, AutoRun assigns its field and raises a notice on
        /// every set, without comparing old and new values. Writing the same value again therefore
        /// still notifies every bound view.
        /// </summary>
        private bool autoRun;
        /// <summary>
        /// pid自动更新
        /// </summary>
        [XmlElement]
        public bool AutoRun
        {
            get { return autoRun; }
            set { autoRun = value;
                // The lambda form lets the base class read the property name from the expression.
                // The name in the notice then follows a rename of the property instead of living
                // in a separate string.
                RaisePropertyChanged(() => AutoRun);
            }
        }
        private bool gpioTest;
        /// <summary>
        /// 信号值gpio测试
        /// </summary>
        [XmlElement]
        public bool GpioTest
        {
            get { return gpioTest; }
            set
            {
                gpioTest = value;
                RaisePropertyChanged(() => GpioTest);
            }
        }
        /// <summary>
        ///  配合 xml 序列化用
        /// </summary>
        private bool rssiTest;
        /// <summary>
        /// [XmlElement] makes the XML serializer write this property as a child element named
        /// RssiTest. The private field behind it is never written on its own.
        /// </summary>
        [XmlElement]
        public bool RssiTest
        {
            get { return rssiTest; }
            set
            {
                rssiTest = value;
                RaisePropertyChanged(() => RssiTest);
            }
        }
        private bool checkSN;
        /// <summary>
        /// This flag guards the one-time messenger registration in CheckSN. [NonSerialized] keeps
        /// it out of runtime serialization of this [Serializable] class, and being private it is
        /// not written to XML either. A restored instance therefore starts with false and registers
        /// again on its next CheckSN set.
        /// </summary>
        [NonSerialized]
        private bool checkSNRegistered;
        [XmlElement]
        public bool CheckSN
        {
            get { return checkSN; }
            // The registration happens inside the setter. An instance whose CheckSN is never set,
            // including one loaded from XML that has no CheckSN element, never receives the
            // message.
            set { checkSN = value;
                RaisePropertyChanged(() => CheckSN);
                // The first set also registers a handler with the default messenger, so a bool message
                // sent with the "CheckSn" token later sets this property to the sent value.
                if (!checkSNRegistered)
                {
                    // When a later message runs the handler, its own CheckSN assignment re-enters
                    // this setter. The setter finds the flag already true, so it only stores the
                    // value and notifies, and no second handler is added.
                    checkSNRegistered = true;
                    Messenger.Default.Register<bool>(this, "CheckSn", (msg) =>
                    {
                        // Each instance that has had CheckSN set holds its own handler, so one
                        // message with this token updates all of them. The token is compared as a
                        // string, so a sender must use "CheckSn" with exactly this letter case,
                        // not the property name.
                        CheckSN = msg;
                    });
                }
            }
        }

        //产测完成后，需要在模具机台上读取 模块固件上的SN。

        #endregion 基本设置1

        #region RSSI配置
        [XmlElement]
        public string RssiTestName { get {
                return rssiTestName;
            }
            set { rssiTestName = value;
                RaisePropertyChanged(() => RssiTestName); }
        }
        /// <summary>
        /// String settings like this start as null on a new instance. The setter stores any text,
        /// including null or empty, without checking it.
        /// </summary>
        private string rssiTestName;


        [XmlElement]
        public string RssiTestName5G
        {
            get { return rssiTestName5G; }
            set
            {
                rssiTestName5G = value;
                RaisePropertyChanged(() => RssiTestName5G);
            }
        }
        private string rssiTestName5G;

        /// <summary>
        /// 是否开启 WiFi模组双天线功能
        /// </summary>
        [XmlIgnore]
        public bool WiFi5G_RSSI { get; set; }
        /// <summary>
        /// This and the other [XmlIgnore] auto-properties in this class are neither written nor
        /// read by the XML serializer and raise no change notice. After a load they hold their
        /// defaults (false or 0) until code sets them at run time.
        /// </summary>
        [XmlIgnore]
        public int WiFiType5G_RSSIMinValue { get; set; }


        [XmlElement]
        public string BleRssiTestName { get { return bleRssiTestName; } set { bleRssiTestName = value; RaisePropertyChanged(() => BleRssiTestName); } }
        private string bleRssiTestName;

        /// <summary>
        /// RssiMinValue and RssiMaxValue are stored independently. Neither setter looks at the
        /// other, so a minimum larger than the maximum is accepted as given.
        /// </summary>
        [XmlElement]
        public int RssiMinValue
        {
            get { return rssiMinValue; }
            set { rssiMinValue = value;
                RaisePropertyChanged(() => RssiMinValue); }
        }
        private int rssiMinValue;

        [XmlElement]
        public int RssiMaxValue
        {
            get { return rssiMaxValue; }
            set { rssiMaxValue = value;
                RaisePropertyChanged(() => RssiMaxValue); }
        }
        private int rssiMaxValue;

        /// <summary>
        /// 如果是WiFi模组，且开启了双RSSI,开启BLERssi产测
        /// </summary>
        [XmlIgnore]
        public bool WiFiType_BleRSSI { get; set; }
        [XmlIgnore]
        public int WiFiType_BleRSSIMinValue { get; set; }
        /// <summary>
        /// As an auto-property without an initializer, it starts false on every new instance.
        /// Because it is [XmlIgnore], a saved file cannot change that starting value.
        /// </summary>
        [XmlIgnore]
        public bool FirmwareCompare { get; set; }//默认国外打开 ，国内关掉

        [XmlIgnore]
        public bool ZigbeeType_BleRSSI { get; set; }
        [XmlIgnore]
        public int ZigbeeType_BleRSSIMinValue { get; set; }

        [XmlIgnore]
        public bool IsNotChcekRF { get; set; }

        [XmlIgnore]
        public bool IsPSMTest { get; set; }

        [XmlIgnore]
        public bool IsSIMCardDetection { get; set; }

        [XmlIgnore]
        public bool NB_USB { get; set; }

        [XmlIgnore]
        public int NB_RSSIMinValue { get; set; }
        #endregion RSSI配置

        #endregion Tab1：基本设置

        #region Tab2：通讯设置
        #region 串口设置
        /// <summary>
        /// Null or empty input becomes "1500000". Any other input is only checked with int.Parse
        /// and then stored exactly as given. For example, "115200" stays "115200", and "3000000" is
        /// kept, because this setter applies no upper limit.
        /// </summary>
        [XmlElement]
        public string BurnBaudRate { get {
                return burnBaudRate;
            }
            // The value is checked before it is stored, so if parsing throws, the field keeps
            // its previous value and no change notice is raised.
            set { string baudRate = value;
                try
                {
                    if (string.IsNullOrEmpty(baudRate))
                    {
                        //优化850000设置 优化保存15000，但是硬件不支持，然后重启失败的BUG
                        baudRate = "1500000"; //max1500000
                    }
                    else
                    {
                        // The parsed number is thrown away; the call is made only for its
                        // exception. int.Parse accepts surrounding white space, so " 9600 " passes
                        // and is stored with its spaces. "abc" throws FormatException, and a
                        // number beyond the Int32 range throws OverflowException.
                        int.Parse(baudRate);
                    }
                }
                catch (Exception ex)
                {
                    // The exception is written to the console and then rethrown with a bare throw.
                    // The caller still receives the original exception with its stack trace
                    // intact.
                    Console.WriteLine(ex);
                    throw;
                }
                burnBaudRate = baudRate;
                RaisePropertyChanged(() => BurnBaudRate);
            } }
        private string burnBaudRate;

        [XmlElement]
        public string AuthorizeBaudRate { get { return authorizeBaudRate; } set {

                // Worked cases: null or "" becomes "9600", and "2000000" parses above 1500000 and
                // is replaced by the text "1500000". "115200" is kept, and "-1" is kept as given
                // because it is not above the limit.
                string baudRate = value;
                try
                {
                    // The empty check must come first, because int.Parse would throw on null or
                    // empty text. Only non-empty input reaches the parse in the else-if branch.
                    if (string.IsNullOrEmpty(baudRate))
                    {
                        baudRate = "9600"; //max1500000
                    }
                    else if (int.Parse(baudRate) > 1500000) //优化850000设置
                    {
                        baudRate = "1500000";
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    // Non-numeric text throws here before the field is set, and the change notice
                    // below is skipped.
                    throw;
                }
                authorizeBaudRate = baudRate;
                RaisePropertyChanged(() => AuthorizeBaudRate);
            } }
        private string authorizeBaudRate;
        #endregion 串口设置
        #region WIFI串口设置

        /// <summary>
        /// 产测后是否开启串口WIFI产测
        /// </summary>
        [XmlElement]
        public bool PositionTest
        {
            get { return positionTest; }
            set { positionTest = value;
                RaisePropertyChanged(() => PositionTest);
            }
        }
        private bool positionTest;

        /// <summary>
        /// 拨码开关设置
        /// </summary>
        [XmlElement]
        public string MultipleSwitch
        {
            //多测试时刷1*2(16*4)的拨码模式 如1*1(8*2)的拨码模式为“1”，1*2则设置为“2”
            get { return multipleSwitch; }
            // The incoming value is stored first and then replaced if it is null or empty. Null or
            // "" ends up as "1*1", and the notice that follows reports the substituted value.
            // Other text, such as "1*2", is stored without any format check.
            set
            {
                multipleSwitch = value;
                if (string.IsNullOrEmpty(multipleSwitch))
                {
                    multipleSwitch = "1*1";
                }
                RaisePropertyChanged(() => MultipleSwitch);
            }
        }
        private string multipleSwitch;

        /// <summary>
        /// 语音提示前面置灯
        /// </summary>
        [XmlElement]
        public List<string> IdtoPortList { get; set; }
        /// <summary>
        /// 调用DLL的方法名称 老中文语音代码
        /// </summary>
        public string PlatformName { get; set; }

        /// <summary>
        /// 调用DLL的方法名称 新音频字典管理代码
        /// </summary>
        public List<NewPlatformNameItem> NewPlatformName { get; set; }

        /// <summary>
        /// WiFi自动化 IP
        /// </summary>
        [XmlElement]
        public string AutomationIP
        {
            get { return automationIP; }
            set { automationIP = value;
                RaisePropertyChanged(() => AutomationIP);
            }
        }
        private string automationIP;


        /// <summary>
        /// WiFi自动化 Port
        /// </summary>
        [XmlElement]
        public string AutomationPort
        {
            // The port is kept as text and is not parsed or range-checked here, unlike the
            // baud-rate settings above.
            get { return automationport; }
            set { automationport = value;
                RaisePropertyChanged(() => AutomationPort);
            }
        }
        private string automationport;


        /// <summary>
        /// WiFi自动化 状态
        /// </summary>
        [XmlElement]
        public bool AutomationState
        {
            get { return automationState; }
            set { automationState = value;
                RaisePropertyChanged(() => AutomationState);
            }
        }
        private bool automationState;
        /// <summary>
        /// WiFi自动化 选择类型
        /// </summary>
        [XmlElement]
        public ComboboxAutomationTypeInfoModel AutomationTypeObject
        {
            get { return automationTypeObject; }
            set { automationTypeObject = value;
                RaisePropertyChanged(() => AutomationTypeObject);
            }
        }
        /// <summary>
        /// Starting with a selection whose Key is WorkOrder_traditional gives a new instance a
        /// non-null choice even while AutomationTypeObjectList is still null. Nothing in this class
        /// requires that selection to be one of the list's items.
        /// </summary>
        private ComboboxAutomationTypeInfoModel automationTypeObject = new ComboboxAutomationTypeInfoModel() { Key = AutomationTypeEnum.WorkOrder_traditional };


        /// <summary>
        /// WiFi自动化 选择类型
        /// </summary>
        [XmlElement]
        public  ObservableCollection<ComboboxAutomationTypeInfoModel> AutomationTypeObjectList
        {
            // Replacing the whole collection raises a notice for this property. Adding or removing
            // items raises only the collection's own CollectionChanged event, not a notice from
            // this object.
            get { return automationTypeObjectList; }
            set { automationTypeObjectList = value;
                RaisePropertyChanged(() => AutomationTypeObjectList);
            }
        }
        private ObservableCollection<ComboboxAutomationTypeInfoModel> automationTypeObjectList;



        #endregion WIFI串口设置

        #region 自动化设置
        [XmlElement]
        public bool Autodoublecheck {
            get { return autodoublecheck; }
            set { autodoublecheck = value;
                RaisePropertyChanged(() => Autodoublecheck); }
        }
        private bool autodoublecheck;

        /// <summary>
        /// This property has neither [XmlElement] nor [XmlIgnore], yet it is still written by the
        /// XML serializer under its own name, because that serializer includes public read/write
        /// properties by default. The same holds for the other unattributed public properties and
        /// auto-properties in this class.
        /// </summary>
        public bool JointStationCheck
        {
            get { return jointStationCheck; }
            set { jointStationCheck = value;
                RaisePropertyChanged(() => JointStationCheck);
            }
        }
        private bool jointStationCheck;

        /// <summary>
        /// 拼板动态串口数量设置
        /// </summary>
        public bool Standardplatemaking
        {
            get { return standardplatemaking; }
            set { standardplatemaking = value;
                RaisePropertyChanged(() => Standardplatemaking);
            }
        }
        private bool standardplatemaking;
        /// <summary>
        /// ComIsEnable stores its value in a private auto-property rather than a field. Being
        /// private, it is not serialized, so only ComIsEnable appears in the XML.
        /// </summary>
        private bool comIsEnable { get; set; }
        [XmlElement]
        public bool ComIsEnable
        {
            get {
                return comIsEnable;
            }
            set {
                comIsEnable = value;
                RaisePropertyChanged(() => ComIsEnable);
            }
        }
        [XmlElement]
        public bool EndProcess //综测完成后马上进入一次成功的测试
        {
            get { return endprocess; }
            set { endprocess = value;
                RaisePropertyChanged(() => EndProcess);
            }
        }
        private bool endprocess;
        [XmlElement]
        public bool OnlyAuth {
            get { return onlyAuth; }
            set {
                 onlyAuth = value;
                RaisePropertyChanged(() => OnlyAuth);
            }
        }
        private bool onlyAuth;

        /// <summary>
        /// 静态拼板
        /// </summary>
        public bool StationCheck {
            get { return stationCheck;}
            set { stationCheck = value;
                RaisePropertyChanged(() => StationCheck);
            }
        }
        private bool stationCheck;

        /// <summary>
        /// 扫码触发
        /// </summary>
        public bool ScanningTrigger
        {
            get { return scanningTrigger; }
            set { scanningTrigger = value;
                RaisePropertyChanged(() => ScanningTrigger);
            }
        }
        private bool scanningTrigger;


        /// <summary>
        /// 光标自动跳转
        /// </summary>
        public bool CursorAutoJump
        {
            get { return cursorAutoJump; }
            set { cursorAutoJump = value;
                RaisePropertyChanged(() => CursorAutoJump);
            }
        }
        private bool cursorAutoJump; 
        #endregion 自动化设置

        /// <summary>
        /// The switch is bindable through its change notice, but [XmlIgnore] keeps it out of the
        /// saved file. It is therefore false after every load, while EspPreBurnFilepath below is
        /// saved and restored.
        /// </summary>
        [XmlIgnore]
        public bool EspPreBurn
        {
            get { return espPreBurn; }
            set { espPreBurn = value;
                RaisePropertyChanged(() => EspPreBurn);
            }
        }
        private bool espPreBurn;

        /// <summary>
        /// 查看szSetConfig.ini文件中EspPre字段
        /// </summary>
        [XmlElement]
        public string EspPreBurnFilepath
        {
            get { return espPreBurnFilepath; }
            set { espPreBurnFilepath = value;
                RaisePropertyChanged(() => EspPreBurnFilepath);
            }
        }
        private string espPreBurnFilepath;
        /// <summary>
        /// 端口号显示
        /// </summary>
        [XmlElement]
        public bool ComPortIDShow
        {
            get { return comPortIDShow; }
            set { comPortIDShow = value;
                RaisePropertyChanged(() => ComPortIDShow);
            }
        }
        private bool comPortIDShow;
        /// <summary>
        /// 当前WIFI芯片与外部测试仪器的串口连接方式
        /// </summary>
        [XmlElement]
        public bool CancelSecondTest //没有串口打印时插入测试仪器自动跳转至下一工站
        {
            get { return cancelSecondTest; }
            set
            {
                cancelSecondTest = value;
                // Turning this on also turns ComIsEnable on through its property, so ComIsEnable's
                // notice is raised before this one. Turning it off leaves ComIsEnable as it was.
                // When values are read back, a true CancelSecondTest applied after a stored false
                // ComIsEnable switches ComIsEnable back on.
                if (cancelSecondTest)
                {
                    ComIsEnable = cancelSecondTest;

                }
                RaisePropertyChanged(() => CancelSecondTest);
            }
        }
        private bool cancelSecondTest;

        [XmlElement]
        public bool RTLPreBurn //在测试开始前的预烧录
        {
            get { return rTLPreBurn; }
            set
            {
                rTLPreBurn = value;
                RaisePropertyChanged(() => RTLPreBurn);
            }
        }
        private bool rTLPreBurn;

        [XmlElement]
        public bool VisionPack //视觉
        {
            get { return visionPack; }
            set
            {
                visionPack = value;
                RaisePropertyChanged(() => VisionPack);
            }
        }
        private bool visionPack;

        /// <summary>
        /// 继电器开关
        /// </summary>
        [XmlElement]
        public bool RelaySwitch { get { return relaySwitch; } set { relaySwitch = value; RaisePropertyChanged(() => RelaySwitch); } }
        private bool relaySwitch;

        [XmlElement]
        public bool NotPack { get { return notPack; } set { notPack = value; RaisePropertyChanged(() => NotPack); } }
        private bool notPack;

        /// <summary>
        /// 是否使用PC  Prompt 串口指令控制
        /// </summary>
        [XmlElement]
        public bool RelayCmdSwitch { get { return relayCmdSwitch; } set { relayCmdSwitch = value; RaisePropertyChanged(() => RelayCmdSwitch); } }
        private bool relayCmdSwitch;

        /// <summary>
        /// 开指令
        /// </summary>
        [XmlElement]
        public string RelayCmd_Open { get { return relayCmd_Open; } set { relayCmd_Open = value; RaisePropertyChanged(() => RelayCmd_Open); } }
        private string relayCmd_Open;
        /// <summary>
        /// 关指令
        /// </summary>
        [XmlElement]
        public string RelayCmd_Close { get { return relayCmd_Close; } set { relayCmd_Close = value; RaisePropertyChanged(() => RelayCmd_Close); } }
        private string relayCmd_Close;

        /// <summary>
        ///  是否开二维码方向监控，即 切换载具方向，光学扫码绑定工单，当扫码的方向不对时所开的比对模式。true:开启，false：关闭
        /// </summary>
        [XmlElement]
        public bool QrAngleCheck { get { return qrAngleCheck; } set { qrAngleCheck = value; RaisePropertyChanged(() => QrAngleCheck); } }
        private bool qrAngleCheck;
        /// <summary>
        /// true:二维码读取角度为0，
        /// </summary>
        [XmlElement]
        public bool QrAngle_0 { get { return qrAngle_0; } set { qrAngle_0 = value; RaisePropertyChanged(() => QrAngle_0); } }
        /// <summary>
        /// The four angle flags are separate booleans. Nothing in this class keeps exactly one of
        /// them true or ties them to QrAngleCheck, so any combination can be stored.
        /// </summary>
        private bool qrAngle_0;
        [XmlElement]
        public bool QrAngle_90 { get { return qrAngle_90; } set { qrAngle_90 = value; RaisePropertyChanged(() => QrAngle_90); } }
        private bool qrAngle_90;
        [XmlElement]
        public bool QrAngle_180 { get { return qrAngle_180; } set { qrAngle_180 = value; RaisePropertyChanged(() => QrAngle_180); } }
        private bool qrAngle_180;
        [XmlElement]
        public bool QrAngle_270 { get { return qrAngle_270; } set { qrAngle_270 = value; RaisePropertyChanged(() => QrAngle_270); } }
        private bool qrAngle_270;

        /// <summary>
        /// This value is not persisted. A new or loaded instance starts at bleBurn.tcdb, the enum
        /// member with value 0, until code assigns another way.
        /// </summary>
        [XmlIgnore]
        public bleBurn BleBurnWay { get { return bleBurnWay; } set { bleBurnWay = value; RaisePropertyChanged(() => BleBurnWay); } }
        private bleBurn bleBurnWay;

        #region RF测试参数类
        [XmlElement]
        public bool RFtestEnable { get { return rFtestEnable; } set { rFtestEnable = value; RaisePropertyChanged(() => RFtestEnable); } }
        private bool rFtestEnable;

        /// <summary>
        /// 云相关，如：云对比
        /// </summary>
        [XmlElement]
        public bool CloudEnablement { get { return cloudEnablement; } set { cloudEnablement = value; RaisePropertyChanged(() => CloudEnablement); } }
        private bool cloudEnablement;

        /// <summary>
        /// InstrumentType can be set directly, and the RFInstrumentTestMode setter also overwrites
        /// it through the field, without a notice for this property. Whichever of the two writes
        /// last decides the stored text.
        /// </summary>
        [XmlElement]
        public string InstrumentType { get { return instrumentType; } set { instrumentType = value; RaisePropertyChanged(() => InstrumentType); } }
        private string instrumentType;
        [XmlElement]
        public string InstrumentSN { get { return instrumentSN; } set { instrumentSN = value; RaisePropertyChanged(() => InstrumentSN); } }
        private string instrumentSN;
        [XmlElement]
        public string GoldPlateSN { get { return goldPlateSN; } set { goldPlateSN = value; RaisePropertyChanged(() => GoldPlateSN); } }
        private string goldPlateSN;

        /// <summary>
        /// The text defaults to "15" on a new instance. It is stored as a string and is not parsed
        /// or range-checked by this setter.
        /// </summary>
        [XmlElement]
        public string ForcedLiftTime { get { return forcedLiftTime; } set { forcedLiftTime = value; RaisePropertyChanged(() => ForcedLiftTime); } }
        private string forcedLiftTime = "15";
        private RFTestMode rFInstrumentTestMode;
        [XmlElement]
        public RFTestMode RFInstrumentTestMode
        {
            get { return rFInstrumentTestMode; }
            set
            {

                // The new mode must be a key of instrumentTypes, and its mapped name is written
                // straight to the instrumentType field, so no InstrumentType notice is raised. For
                // example, RFTestMode.WT208 sets the type to "WT-208", while WT208B or HSRPWM01
                // set it to an empty string.
                if (instrumentTypes.ContainsKey(value))
                {
                    instrumentType = instrumentTypes[value];
                }
                else
                {
                    // A mode with no entry throws before either field is assigned. The previous
                    // mode and instrument type stay in place, and no notice is raised.
                    throw new Exception("RFTestMode's InstrumentType Unknow");
                }
                rFInstrumentTestMode = value;
                RaisePropertyChanged(() => RFInstrumentTestMode);
            }
        }
        /// <summary>
        /// This instance field is filled by its initializer at construction, before any setter can
        /// run, so the RFInstrumentTestMode lookup already works while an instance is being
        /// deserialized. It is private and never saved. An RFTestMode value must have an entry here
        /// before that setter will accept it.
        /// </summary>
        private Dictionary<RFTestMode, string> instrumentTypes = new Dictionary<RFTestMode, string> ()
{
    {  RFTestMode.IQ2010, "IQ2010" },
    {  RFTestMode.WT208, "WT-208" },
    {  RFTestMode.WT208B, "" },
    {  RFTestMode.Telink, "T6290E" },
    {  RFTestMode.IQxstream, "IQxstream" },
    {  RFTestMode.XR806, "XR806-Dongle" },
    {  RFTestMode.BK, "BK-Dongle" },
    {  RFTestMode.CMW100, "CMW100" },
    {  RFTestMode.HSRPWM01, "" },
};
        /// <summary>
        /// This list holds the modes offered for selection and is not checked against
        /// instrumentTypes. A listed mode with no entry there still throws when it is chosen.
        /// </summary>
        private ObservableCollection<RFTestMode> rFInstrumentTestModeList;
        [XmlElement]
        public ObservableCollection<RFTestMode> RFInstrumentTestModeList { get { return rFInstrumentTestModeList; } set { rFInstrumentTestModeList = value; RaisePropertyChanged(() => RFInstrumentTestModeList); } }
        /// <summary>
        /// RFInstrumentTestObject is kept apart from RFInstrumentTestMode. Setting one does not
        /// change the other, and neither is checked against its list.
        /// </summary>
        private ComboboxRFInfoModel rFInstrumentTestObject;
        [XmlElement]
        public ComboboxRFInfoModel RFInstrumentTestObject { get { return rFInstrumentTestObject; } set { rFInstrumentTestObject = value; RaisePropertyChanged(() => RFInstrumentTestObject); } }
        private ObservableCollection<ComboboxRFInfoModel> rFInstrumentTestObjectList;
        [XmlElement]
        public ObservableCollection<ComboboxRFInfoModel> RFInstrumentTestObjectList { get { return rFInstrumentTestObjectList; } set { rFInstrumentTestObjectList = value; RaisePropertyChanged(() => RFInstrumentTestObjectList); } }
        /// <summary>
        /// RFport2Com ，关联BUGID 4752 【台架类产测  RF端口固定报错】所引起的端口对应关系调整
        /// </summary>
        [XmlElement]
        public List<RFport2Com> ListRFport2Com { get; set; }
        /// <summary>
        /// Channel2Com ，关联BUGID 4752 【台架类产测  RF端口固定报错】所引起的端口对应关系调整
        /// </summary>
        [XmlElement]
        public List<PinboradChannel2COM> ListPinboard2COM { get; set; }
        /// <summary>
        /// 板子T口0退1使用的字典
        /// </summary>
        public List<PinboradChannel2COM> ListPinboard2COMT { get; set; }
        /// <summary>
        /// ItestIP
        /// </summary>
        private string instrumentipItest;
        /// <summary>
        /// The instrument address is kept as free text and is not parsed or validated by this
        /// setter.
        /// </summary>
        [XmlElement]
        public string InstrumentipItest { get { return instrumentipItest; } set { instrumentipItest = value; RaisePropertyChanged(() => InstrumentipItest); } }
        /// <summary>
        /// server port value
        /// </summary>
        private string serverPort;
        [XmlElement]
        public string ServerPort { get { return serverPort; } set { serverPort = value; RaisePropertyChanged(() => ServerPort); } }
        /// <summary>
        /// 通道1：
        /// </summary>
        private string tcpClientRF1Port;
        /// <summary>
        /// The four TCP client ports, one per channel, are plain strings with no parsing, range
        /// check or duplicate check between channels.
        /// </summary>
        [XmlElement]
        public string TcpClientRF1Port { get { return tcpClientRF1Port; } set { tcpClientRF1Port = value; RaisePropertyChanged(() => TcpClientRF1Port); } }
        /// <summary>
        /// 通道2：
        /// </summary>
        private string tcpClientRF2Port;
        [XmlElement]
        public string TcpClientRF2Port { get { return tcpClientRF2Port; } set { tcpClientRF2Port = value; RaisePropertyChanged(() => TcpClientRF2Port); } }
        /// <summary>
        /// 通道3
        /// </summary>
        private string tcpClientRF3Port;
        [XmlElement]
        public string TcpClientRF3Port { get { return tcpClientRF3Port; } set { tcpClientRF3Port = value; RaisePropertyChanged(() => TcpClientRF3Port); } }
        /// <summary>
        /// 通道4
        /// </summary>
        private string tcpClientRF4Port;
        [XmlElement]
        public string TcpClientRF4Port { get { return tcpClientRF4Port; } set { tcpClientRF4Port = value; RaisePropertyChanged(() => TcpClientRF4Port); } }

        /// <summary>
        /// i-test by com
        /// </summary>
        private string itestCom1;
        /// <summary>
        /// ItestCom1 to ItestCom8 and ItestRF1 to ItestRF8 form two parallel sets of eight slots.
        /// Each slot is stored and notified independently, and nothing here links a COM slot to its
        /// RF slot or rejects a repeated port.
        /// </summary>
        [XmlElement]
        public string ItestCom1 { get { return itestCom1; } set { itestCom1 = value; RaisePropertyChanged(() => ItestCom1); } }
        private string itestCom2;
        [XmlElement]
        public string ItestCom2 { get { return itestCom2; } set { itestCom2 = value; RaisePropertyChanged(() => ItestCom2); } }
        private string itestCom3;
        [XmlElement]
        public string ItestCom3 { get { return itestCom3; } set { itestCom3 = value; RaisePropertyChanged(() => ItestCom3); } }
        private string itestCom4;
        [XmlElement]
        public string ItestCom4 { get { return itestCom4; } set { itestCom4 = value; RaisePropertyChanged(() => ItestCom4); } }
        private string itestCom5;
        [XmlElement]
        public string ItestCom5 { get { return itestCom5; } set { itestCom5 = value; RaisePropertyChanged(() => ItestCom5); } }
        private string itestCom6;
        [XmlElement]
        public string ItestCom6 { get { return itestCom6; } set { itestCom6 = value; RaisePropertyChanged(() => ItestCom6); } }
        private string itestCom7;
        [XmlElement]
        public string ItestCom7 { get { return itestCom7; } set { itestCom7 = value; RaisePropertyChanged(() => ItestCom7); } }
        private string itestCom8;
        [XmlElement]
        public string ItestCom8 { get { return itestCom8; } set { itestCom8 = value; RaisePropertyChanged(() => ItestCom8); } }

        //串口RF测试
        private string itestRF1;
        [XmlElement]
        public string ItestRF1 { get { return itestRF1; } set { itestRF1 = value; RaisePropertyChanged(() => ItestRF1); } }
        private string itestRF2;
        [XmlElement]
        public string ItestRF2 { get { return itestRF2; } set { itestRF2 = value; RaisePropertyChanged(() => ItestRF2); } }
        private string itestRF3;
        [XmlElement]
        public string ItestRF3 { get { return itestRF3; } set { itestRF3 = value; RaisePropertyChanged(() => ItestRF3); } }
        private string itestRF4;
        [XmlElement]
        public string ItestRF4 { get { return itestRF4; } set { itestRF4 = value; RaisePropertyChanged(() => ItestRF4); } }
        private string itestRF5;
        [XmlElement]
        public string ItestRF5 { get { return itestRF5; } set { itestRF5 = value; RaisePropertyChanged(() => ItestRF5); } }
        private string itestRF6;
        [XmlElement]
        public string ItestRF6 { get { return itestRF6; } set { itestRF6 = value; RaisePropertyChanged(() => ItestRF6); } }
        private string itestRF7;
        [XmlElement]
        public string ItestRF7 { get { return itestRF7; } set { itestRF7 = value; RaisePropertyChanged(() => ItestRF7); } }
        private string itestRF8;
        [XmlElement]
        public string ItestRF8 { get { return itestRF8; } set { itestRF8 = value; RaisePropertyChanged(() => ItestRF8); } }

        /// <summary>
        /// IQCom1/IQCom2 and IQRF1/IQRF2 are a two-slot counterpart of the sets above. They are
        /// stored the same way, as unchecked strings with a change notice each.
        /// </summary>
        private string iQCom1;
        [XmlElement]
        public string IQCom1 { get { return iQCom1; } set { iQCom1 = value; RaisePropertyChanged(() => IQCom1); } }
        private string iQCom2;
        [XmlElement]
        public string IQCom2 { get { return iQCom2; } set { iQCom2 = value; RaisePropertyChanged(() => IQCom2); } }
        private string iQRF1;
        [XmlElement]
        public string IQRF1 { get { return iQRF1; } set { iQRF1 = value; RaisePropertyChanged(() => IQRF1); } }
        private string iQRF2;
        [XmlElement]
        public string IQRF2 { get { return iQRF2; } set { iQRF2 = value; RaisePropertyChanged(() => IQRF2); } }

        /// <summary>
        /// SiliconHonst1 to SiliconHonst4 are four independent string slots, each stored with its
        /// own notice and no format check.
        /// </summary>
        private string siliconHonst1;//IQxstream四通道
        [XmlElement]
        public string SiliconHonst1 { get { return siliconHonst1; } set { siliconHonst1 = value; RaisePropertyChanged(() => SiliconHonst1); } }
        private string siliconHonst2;
        [XmlElement]
        public string SiliconHonst2 { get { return siliconHonst2; } set { siliconHonst2 = value; RaisePropertyChanged(() => SiliconHonst2); } }
        private string siliconHonst3;
        [XmlElement]
        public string SiliconHonst3 { get { return siliconHonst3; } set { siliconHonst3 = value; RaisePropertyChanged(() => SiliconHonst3); } }
        private string siliconHonst4;
        [XmlElement]
        public string SiliconHonst4 { get { return siliconHonst4; } set { siliconHonst4 = value; RaisePropertyChanged(() => SiliconHonst4); } }
        #endregion RF测试参数类
        #region  自动更换铁头拼板配置参数
        /// <summary>
        /// 自动更换铁头拼板开关
        /// </summary>
        private bool autopinboardEnable;
        /// <summary>
        /// The enable switch is stored independently of the port settings below. Those values are
        /// kept and saved whether the switch is on or off.
        /// </summary>
        [XmlElement]
        public bool AutopinboardEnable { get { return autopinboardEnable; } set { autopinboardEnable = value; RaisePropertyChanged(() => AutopinboardEnable); } }
        /// <summary>
        /// 自动更换铁头拼板类型 
        /// </summary>
        private string autopinboardtype;
        [XmlElement]
        public string Autopinboardtype { get { return autopinboardtype; } set { autopinboardtype = value; RaisePropertyChanged(() => Autopinboardtype); } }
        /// <summary>
        /// 工序的端口
        /// </summary>
        public string SetAutopinboardCOM { get; set; }
        /// <summary>
        /// 1拖2的端口
        /// </summary>
        private string autopinboardCOM;
        /// <summary>
        /// Unlike SetAutopinboardCOM above, which is a plain auto-property with no notice, this
        /// port raises a notice when set. Both are public read/write and are written to XML.
        /// </summary>
        [XmlElement]
        public string AutopinboardCOM { get { return autopinboardCOM; } set { autopinboardCOM = value; RaisePropertyChanged(() => AutopinboardCOM); } }

        /// <summary>
        /// 1拖2的第一通道决定继电器类型
        /// </summary>
        private string pinboardChannel1COM;
        /// <summary>
        /// PinboardChannel1COM to PinboardChannel4COM hold one port name per channel. Each is a
        /// plain string, so an empty or null entry is stored as given.
        /// </summary>
        [XmlElement]
        public string PinboardChannel1COM { get { return pinboardChannel1COM; } set { pinboardChannel1COM = value; RaisePropertyChanged(() => PinboardChannel1COM); } }
        /// <summary>
        /// 1拖2的第2通道决定继电器类型
        /// </summary>
        private string pinboardChannel2COM;
        [XmlElement]
        public string PinboardChannel2COM { get { return pinboardChannel2COM; } set { pinboardChannel2COM = value; RaisePropertyChanged(() => PinboardChannel2COM); } }

        /// <summary>
        /// 1拖4的第3通道决定继电器类型
        /// </summary>
        private string pinboardChannel3COM;
        [XmlElement]
        public string PinboardChannel3COM { get { return pinboardChannel3COM; } set { pinboardChannel3COM = value; RaisePropertyChanged(() => PinboardChannel3COM); } }
        /// <summary>
        /// 1拖4的第4通道决定继电器类型
        /// </summary>
        private string pinboardChannel4COM;
        [XmlElement]
        public string PinboardChannel4COM { get { return pinboardChannel4COM; } set { pinboardChannel4COM = value; RaisePropertyChanged(() => PinboardChannel4COM); } }

        #region forT
        /// <summary>
        /// T口工序的端口
        /// </summary>
        public string SetAutopinboardCOMT { get; set; }
        //T口1拖2或1拖4
        private string autopinboardCOMT;
        /// <summary>
        /// AutopinboardCOMT and PinboardChannel5COM to PinboardChannel8COM repeat the layout of the
        /// group above for the T port. No code here copies values between the two groups or keeps
        /// them consistent.
        /// </summary>
        [XmlElement]
        public string AutopinboardCOMT { get { return autopinboardCOMT; } set { autopinboardCOMT = value; RaisePropertyChanged(() => AutopinboardCOMT); } }

        /// <summary>
        /// 1拖2的第一通道决定继电器类型
        /// </summary>
        private string pinboardChannel5COM;
        [XmlElement]
        public string PinboardChannel5COM { get { return pinboardChannel5COM; } set { pinboardChannel5COM = value; RaisePropertyChanged(() => PinboardChannel5COM); } }
        /// <summary>
        /// 1拖2的第2通道决定继电器类型
        /// </summary>
        private string pinboardChannel6COM;
        [XmlElement]
        public string PinboardChannel6COM { get { return pinboardChannel6COM; } set { pinboardChannel6COM = value; RaisePropertyChanged(() => PinboardChannel6COM); } }

        /// <summary>
        /// 1拖4的第3通道决定继电器类型
        /// </summary>
        private string pinboardChannel7COM;
        [XmlElement]
        public string PinboardChannel7COM { get { return pinboardChannel7COM; } set { pinboardChannel7COM = value; RaisePropertyChanged(() => PinboardChannel7COM); } }
        /// <summary>
        /// 1拖4的第4通道决定继电器类型
        /// </summary>
        private string pinboardChannel8COM;
        [XmlElement]
        public string PinboardChannel8COM { get { return pinboardChannel8COM; } set { pinboardChannel8COM = value; RaisePropertyChanged(() => PinboardChannel8COM); } }
        #endregion 
        #endregion
        #region  auto dongle
        /// <summary>
        /// 1拖2的第一通道决定继电器类型
        /// </summary>
        private string dongle1Com;
        /// <summary>
        /// Dongle1Com to Dongle8Com are eight independent string slots, each with its own change
        /// notice. No count of active channels is kept here, so unused slots simply stay null.
        /// </summary>
        [XmlElement]
        public string Dongle1Com { get { return dongle1Com; } set { dongle1Com = value; RaisePropertyChanged(() => Dongle1Com); } }
        /// <summary>
        /// 1拖2的第2通道决定继电器类型
        /// </summary>
        private string dongle2Com;
        [XmlElement]
        public string Dongle2Com { get { return dongle2Com; } set { dongle2Com = value; RaisePropertyChanged(() => Dongle2Com); } }

        /// <summary>
        /// 1拖4的第3通道决定继电器类型
        /// </summary>
        private string dongle3Com;
        [XmlElement]
        public string Dongle3Com { get { return dongle3Com; } set { dongle3Com = value; RaisePropertyChanged(() => Dongle3Com); } }
        /// <summary>
        /// 1拖4的第4通道决定继电器类型
        /// </summary>
        private string dongle4Com;
        [XmlElement]
        public string Dongle4Com { get { return dongle4Com; } set { dongle4Com = value; RaisePropertyChanged(() => Dongle4Com); } }

        /// <summary>
        /// 1拖8的第5通道决定继电器类型
        /// </summary>
        private string dongle5Com;
        [XmlElement]
        public string Dongle5Com { get { return dongle5Com; } set { dongle5Com = value; RaisePropertyChanged(() => Dongle5Com); } }
        /// <summary>
        /// 1拖8的第6通道决定继电器类型
        /// </summary>
        private string dongle6Com;
        [XmlElement]
        public string Dongle6Com { get { return dongle6Com; } set { dongle6Com = value; RaisePropertyChanged(() => Dongle6Com); } }

        /// <summary>
        /// 1拖8的第7通道决定继电器类型
        /// </summary>
        private string dongle7Com;
        [XmlElement]
        public string Dongle7Com { get { return dongle7Com; } set { dongle7Com = value; RaisePropertyChanged(() => Dongle7Com); } }
        /// <summary>
        /// 1拖8的第8通道决定继电器类型
        /// </summary>
        private string dongle8Com;
        [XmlElement]
        public string Dongle8Com { get { return dongle8Com; } set { dongle8Com = value; RaisePropertyChanged(() => Dongle8Com); } }
        #endregion 


        #region  抽屉式RF线切换
        /// <summary>
        /// RFT通道1决定继电器类型
        /// </summary>
        private string rFDut1Com;
        /// <summary>
        /// RFDut1Com to RFDut8Com are eight independent string slots, stored and notified one by
        /// one. No slot is derived from or checked against another.
        /// </summary>
        [XmlElement]
        public string RFDut1Com { get { return rFDut1Com; } set { rFDut1Com = value; RaisePropertyChanged(() => RFDut1Com); } }
        /// <summary>
        /// 1拖2的第2通道决定继电器类型
        /// </summary>
        private string rFDut2Com;
        [XmlElement]
        public string RFDut2Com { get { return rFDut2Com; } set { rFDut2Com = value; RaisePropertyChanged(() => RFDut2Com); } }

        /// <summary>
        /// RFT通道1~2共用RF3决定继电器类型
        /// </summary>
        private string rFDut3Com;
        [XmlElement]
        public string RFDut3Com { get { return rFDut3Com; } set { rFDut3Com = value; RaisePropertyChanged(() => RFDut3Com); } }
        /// <summary>
        /// 1拖4的第4通道决定继电器类型
        /// </summary>
        private string rFDut4Com;
        [XmlElement]
        public string RFDut4Com { get { return rFDut4Com; } set { rFDut4Com = value; RaisePropertyChanged(() => RFDut4Com); } }

        /// <summary>
        /// RFT通道5决定继电器类型
        /// </summary>
        private string rFDut5Com;
        [XmlElement]
        public string RFDut5Com { get { return rFDut5Com; } set { rFDut5Com = value; RaisePropertyChanged(() => RFDut5Com); } }
        /// <summary>
        /// RFT通道6决定继电器类型
        /// </summary>
        private string rFDut6Com;
        [XmlElement]
        public string RFDut6Com { get { return rFDut6Com; } set { rFDut6Com = value; RaisePropertyChanged(() => RFDut6Com); } }

        /// <summary>
        /// RFT通道5~6共用RF7决定继电器类型
        /// </summary>
        private string rFDut7Com;
        [XmlElement]
        public string RFDut7Com { get { return rFDut7Com; } set { rFDut7Com = value; RaisePropertyChanged(() => RFDut7Com); } }
        /// <summary>
        /// RFT通道8决定继电器类型
        /// </summary>
        private string rFDut8Com;
        [XmlElement]
        public string RFDut8Com { get { return rFDut8Com; } set { rFDut8Com = value; RaisePropertyChanged(() => RFDut8Com); } }
        #endregion 
        #endregion Tab2：通讯设置

        /// <summary>
        /// IsSetFailed is a public field that starts true. It raises no change notice, and the XML
        /// serializer includes it because public fields are serialized unless marked [XmlIgnore].
        /// </summary>
        public bool IsSetFailed = true;

        /// <summary>
        /// BLE烧录方式
        /// </summary>
        public enum bleBurn
        {
            /// <summary>
            /// Explicit values fix the numbers behind each member. tcdb is 0, so it is the default
            /// that an unassigned BleBurnWay holds.
            /// </summary>
            tcdb = 0,
            EvkMonitor = 1,
        }
    }
}
