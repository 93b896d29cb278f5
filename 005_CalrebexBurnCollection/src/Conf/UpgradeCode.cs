namespace Calrebex.BurnCollection.Conf
{
    /// <summary>
    /// 固件升级协议代码
    /// </summary>
    public class UpgradeCode
    {
        /// <summary>
        /// 升级完成
        /// </summary>
        public static readonly int UpgradeSuccessfully = 90000;
        /// <summary>
        /// 升级失败
        /// </summary>
        public static readonly int UpgradeFailed = 90001;

        /// <summary>
        /// 正在连接串口
        /// </summary>
        public static readonly int ConntectSerialPort = 90500;
        /// <summary>
        /// 进入测试模式
        /// </summary>
        public static readonly int EnterTestMode = 90501;
        /// <summary>
        /// 配置升级参数
        /// </summary>
        public static readonly int ConfigUpgradeParas = 90502;
        /// <summary>
        /// 开始下载
        /// </summary>
        public static readonly int StartUpgrade = 90503;
        /// <summary>
        /// 下载文件
        /// </summary>
        public static readonly int TransUpgradeData = 90504;
        /// <summary>
        /// 结束升级
        /// </summary>
        public static readonly int EndUpgrade = 90505;
        /// <summary>
        /// 复位设备
        /// </summary>
        public static readonly int ResetDevice = 90506;
        /// <summary>
        /// 正在连接
        /// </summary>
        public static readonly int CreateConnect = 90507;
        /// <summary>
        /// 连接设备AP
        /// </summary>
        public static readonly int ConnectDeviceAP = 90508;

        /// <summary>
        /// 正在升级
        /// </summary>
        public static readonly int AtUpgrading = 91000;
        /// <summary>
        /// 没有找到指定的升级方式
        /// </summary>
        public static readonly int NoFindUpgradeMethod = 91001;
        /// <summary>
        /// 升级过程中发生异常
        /// </summary>
        public static readonly int UpgradeAbnormal = 91002;

        /// <summary>
        /// 接收端无响应
        /// </summary>
        public static readonly int FirmwareNoReturn = 91003;
        /// <summary>
        /// 接收端返回错误
        /// </summary>
        public static readonly int FirmwareReturnError = 91004;
        /// <summary>
        /// 接收端返回内容为空
        /// </summary>
        public static readonly int FirmwareReturnNull = 91005;
        /// <summary>
        /// 固件返回失败
        /// </summary>
        public static readonly int FirmwareReturnFailed = 91006;

        /// <summary>
        /// 进入测试模式超时
        /// </summary>
        public static readonly int EnterTestModeTimeout = 91007;
        /// <summary>
        /// 进入测试模式无响应
        /// </summary>
        public static readonly int EnterTestModeNoReturn = 91008;
        /// <summary>
        /// 设置升级参数超时
        /// </summary>
        public static readonly int SetUpgradeParasTimeout = 91009;
        /// <summary>
        /// 设置升级参数无响应
        /// </summary>
        public static readonly int SetUpgradeParasNoReturn = 91010;
        /// <summary>
        /// 设置升级参数失败
        /// </summary>
        public static readonly int SetUpgradeParasFailed = 91011;
        /// <summary>
        /// 开始升级超时
        /// </summary>
        public static readonly int StartUpgradeTimeout = 91012;
        /// <summary>
        /// 开始升级无返回
        /// </summary>
        public static readonly int StartUpgradeNoReturn = 91013;
        /// <summary>
        /// 开始升级失败
        /// </summary>
        public static readonly int StartUpgradeFailed = 91014;
        /// <summary>
        /// 传输文件超时
        /// </summary>
        public static readonly int TransFileTimeout = 91015;
        /// <summary>
        /// 传输文件无返回
        /// </summary>
        public static readonly int TransFileNoReturn = 91016;
        /// <summary>
        /// 传输文件失败
        /// </summary>
        public static readonly int TransFileFailed = 91017;

        /// <summary>
        /// 结束升级超时
        /// </summary>
        public static readonly int EndUpgradeTimeout = 91018;
        /// <summary>
        /// 结束升级无返回
        /// </summary>
        public static readonly int EndUpgradeNoReturn = 91019;
        /// <summary>
        /// 结束升级失败
        /// </summary>
        public static readonly int EndUpgradeFailed = 91020;

        /// <summary>
        /// 连接失败
        /// </summary>
        public static readonly int ConnectFailed = 91021;
        /// <summary>
        /// 读取bin文件失败
        /// </summary>
        public static readonly int ReadFileFailed = 91022;

        /// <summary>
        /// 复位超时
        /// </summary>
        public static readonly int RebootTimeout = 91023;
        /// <summary>
        /// 复位无返回
        /// </summary>
        public static readonly int RebootNoReturn = 91024;
        /// <summary>
        /// 复位失败
        /// </summary>
        public static readonly int RebootFailed = 91025;

        /// <summary>
        /// 无法测试无线网卡
        /// </summary>
        public static readonly int NoTestWirelessCard = 91026;
        /// <summary>
        /// 没有找到匹配的WiFi
        /// </summary>
        public static readonly int NoFindAP = 91027;
    }
}
