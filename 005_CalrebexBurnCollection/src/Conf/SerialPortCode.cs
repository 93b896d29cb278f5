namespace Calrebex.BurnCollection.Conf

{
    /// <summary>
    /// Result codes for serial-port flashing, grouped by hundreds: 1000xx port setup, 1001xx boot
    /// and flash checks, 1002xx transfer steps, 1003xx register writes and CSV input. They are
    /// static readonly rather than const, so other assemblies read the value at run time instead of
    /// compiling it in. A new code should take an unused number, because callers tell failures
    /// apart by this number alone. EscapeErrorCode maps several tool return values onto these
    /// fields, so renumbering one changes what those mappings report.
    /// </summary>
    public class SerialPortCode
    {
        /// <summary>
        /// 没有找到串口
        /// </summary>
        public static readonly int NoSerialPort = 100000;

        /// <summary>
        /// 串口不存在
        /// </summary>       
        public static readonly int SerialPortNoExist = 100001;

        /// <summary>
        /// 打开串口失败
        /// </summary>
        public static readonly int OpenPortFailed = 100002;

        /// <summary>
        /// 设置波特率失败,请更换端口或重新开关烧录治具
        /// </summary>
        public static readonly int SetBaudRateFailed = 100003;

        /// <summary>
        /// 没有传入波特率参数
        /// </summary>
        public static readonly int NoBaudRate = 100004;

        /// <summary>
        /// 串口已被占用,请检查
        /// </summary>
        public static readonly int PortIsUsed = 100005;

        /// <summary>
        /// 预先下载模式读取版本号失败
        /// </summary>
        public static readonly int ReadBootVerError = 100100;

        /// <summary>
        /// boot版本不配置
        /// </summary>
        public static readonly int BootVerMismatch = 100101;

        /// <summary>
        /// 工具类型配置错误
        /// </summary>
        public static readonly int WriteEFuseError = 100102;

        /// <summary>
        /// 没有找到Key
        /// </summary>
        public static readonly int NoEFuseKey = 100103;

        /// <summary>
        /// Flash ID获取失败
        /// </summary>
        public static readonly int ReadFlashIdFailed = 100104;

        /// <summary>
        /// 获取加头文件失败
        /// </summary>
        public static readonly int AddHeadFailed = 100105;

        /// <summary>
        /// 获取CRC失败
        /// </summary>
        public static readonly int AddCrcFailed = 100106;

        /// <summary>
        /// 固件生成成功
        /// </summary>
        public static readonly int CreateFirmwareSuccess = 100107;

        /// <summary>
        /// 补丁失败，请检查固件是否损坏
        /// </summary>
        public static readonly int FlashPatchFailed = 100108;

        /// <summary>
        /// 固件损坏，请检查
        /// </summary>
        public static readonly int FlashIsBad = 100109;

        /// <summary>
        /// 检测烧录结果失败
        /// </summary>
        public static readonly int CheckBurnState = 100200;

        /// <summary>
        /// 下载boot失败
        /// </summary>
        public static readonly int TransBootloader = 100201;

        /// <summary>
        /// 下载固件失败
        /// </summary>
        public static readonly int TransFirmware = 100202;

        /// <summary>
        /// 烧录没有传入参数旧
        /// </summary>
        public static readonly int NoBurnParameters = 100210;

        /// <summary>
        /// 参数个数错误
        /// </summary>
        public static readonly int BurnParametersNumberError = 100211;

        /// <summary>
        /// 获取配置参数失败
        /// </summary>
        public static readonly int GetConfigFailed = 100212;

        /// <summary>
        /// 找不到可用的端口
        /// </summary>
        public static readonly int ObtainPortFailed = 100213;

        /// <summary>
        /// 找不到固件
        /// </summary>
        public static readonly int FirmwareNoExist = 100214;

        /// <summary>
        /// 找不到boot
        /// </summary>
        public static readonly int BootloaderNoExist = 100215;

        /// <summary>
        /// 固件不存在
        /// </summary>
        public static readonly int CheckFirmwareFailed = 100216;

        /// <summary>
        /// boot不存在
        /// </summary>
        public static readonly int CheckBootloaderFailed = 100217;

        /// <summary>
        /// 不支持升级
        /// </summary>
        public static readonly int CanNotUpgrade = 100218;

        /// <summary>
        ///  切换波特率为115200失败
        /// </summary>
        public static readonly int Switch115200Failed = 100219;

        /// <summary>
        /// 发送数据失败
        /// </summary>
        public static readonly int SendDataFailed = 100220;

        /// <summary>
        /// 等待复位超时,未检测到boot
        /// </summary>
        public static readonly int WaitResetTimeout = 100221;

        /// <summary>
        /// 转发数据时，获取数据失败
        /// </summary>
        public static readonly int PortNoData = 100222;

        /// <summary>
        /// 未识别到接收端
        /// </summary>
        public static readonly int RecognizeReceiverFailed = 100223;

        /// <summary>
        /// 下载boot失败
        /// </summary>
        public static readonly int TransBootloaderError = 100224;

        /// <summary>
        /// 波特率切换失败
        /// </summary>
        public static readonly int SwitchBaudrateFailed = 100225;

        /// <summary>
        /// Firebird烧录失败
        /// </summary>
        public static readonly int StartFirebirdFailed = 100226;

        /// <summary>
        /// 启动boot失败
        /// </summary>
        public static readonly int StartBootloaderFailed = 100227;

        /// <summary>
        /// 进入固件升级失败
        /// </summary>
        public static readonly int EnterFirmwareUpgradeFailed = 100228;

        /// <summary>
        /// 下载固件失败
        /// </summary>
        public static readonly int TransFirmwareError = 100229;

        /// <summary>
        /// 相对应的波特率切换失败
        /// </summary>
        public static readonly int SwitchCorrespondingBaudrateFailed = 100230;

        /// <summary>
        /// 固件复位失败（不能进入启动模式）
        /// </summary>
        public static readonly int FirmwareResetFailed = 100231;

        /// <summary>
        /// 读取配置文件失败
        /// </summary>
        public static readonly int ReadCfgFailed = 100240;

        /// <summary>
        /// 解析bin文件失败
        /// </summary>
        public static readonly int ImgFileParseFailed = 100250;

        /// <summary>
        /// OTA地址不正确
        /// </summary>
        public static readonly int OtaAddressError = 100251;

        /// <summary>
        /// OTA长度不正确
        /// </summary>
        public static readonly int OtaSizeError = 100252;
        
        /// <summary>
        /// 指定OTA区域失败
        /// </summary>
        public static readonly int SpecifyOtaFailed = 100253;

        /// <summary>
        /// OTA区域擦除失败
        /// </summary>
        public static readonly int EraseOtaFailed = 100254;

        /// <summary>
        /// OTA区域写入失败
        /// </summary>
        public static readonly int WriteOtaFailed = 100255;

        /// <summary>
        /// ETF区域擦除失败
        /// </summary>
        public static readonly int EraseEtfFailed = 100256;

        /// <summary>
        /// ETF区域写入失败
        /// </summary>
        public static readonly int WriteEtfFailed = 100257;
        
        /// <summary>
        /// 读取切换的波特率失败
        /// </summary>
        public static readonly int ReadSwitchBaudRateFailed = 100258;

        /// <summary>
        /// 写入切换的波特率到ETF的地址失败
        /// </summary>
        public static readonly int WriteSwitchBaudRateFailed = 100259;

        /// <summary>
        /// 请先上电
        /// </summary>
        public static readonly int WaitPowerUp = 100270;
        
        /// <summary>
        /// 没有输入SPI信息
        /// </summary>
        public static readonly int NoDoutOrQioInfo = 100280;

        /// <summary>
        /// 下载配置文件失败
        /// </summary>
        public static readonly int NoCfgFile = 100290;

        /// <summary>
        /// 无法涮入预下载模式
        /// </summary>
        public static readonly int DownloadDA = 100291;

        /// <summary>
        /// NOR FOMAT 失败
        /// </summary>
        public static readonly int FormatNOR = 100292;

        /// <summary>
        /// 下载固件
        /// </summary>
        public static readonly int DownloadFirmware = 100293;

        /// <summary>
        /// 写ID失败
        /// </summary>
        public static readonly int WriteRegisterFail = 100300;

        /// <summary>
        /// 固件不存在
        /// </summary>
        public static readonly int FirmwareNotExist = 100301;

        /// <summary>
        /// 固件大小非法
        /// </summary>
        public static readonly int FirmwareInvalid = 100302;

        /// <summary>
        /// CSV文件不存在
        /// </summary>
        public static readonly int CSVFileNotExist = 100303;

        /// <summary>
        /// CSV文件非法
        /// </summary>
        public static readonly int CSVFileInvalid = 100304;

        /// <summary>
        /// CSV文件行非法
        /// </summary>
        public static readonly int CSVLineInvalid = 100305;

        /// <summary>
        /// CSV文件行已超出了最大行数
        /// </summary>
        public static readonly int CSVLineOutOfIndex = 100306;

        /// <summary>
        /// 波特率不能为空
        /// </summary>
        public static readonly int BaudRateInvalid = 100307;

        /// <summary>
        /// 连接设备失败!请查看当前波特率是否支持与其他波特率是否冲突
        /// </summary>
        public static readonly int ConnectDeviceFail = 100308;
    }
}
