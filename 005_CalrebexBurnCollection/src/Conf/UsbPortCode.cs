namespace Calrebex.BurnCollection.Conf
{
    /// <summary>
    /// Usb协议
    /// </summary>
    public class UsbPortCode
    {
        /// <summary>
        /// 输入的端口为空 
        /// </summary>
        public static readonly int NoUsbPort = 150000;
        /// <summary>
        /// 没有下载器或已经连接
        /// </summary>
        public static readonly int NoLoaderOrConnected = 150001;
        /// <summary>
        /// 获取信息失败
        /// </summary>
        public static readonly int ObtainPortInfoFailed = 150002;
        /// <summary>
        /// 没有找到USB设备
        /// </summary>
        public static readonly int NoFindPort = 150003;
        /// <summary>
        /// 烧录固件失败
        /// </summary>
        public static readonly int LoadFirmwareFailed = 150004;
        /// <summary>
        /// 程序创建失败
        /// </summary>
        public static readonly int CreateCommFailed = 150005;
        /// <summary>
        /// 构建升级配置失败
        /// </summary>
        public static readonly int CreateUpgradeStepFailed = 150006;
        /// <summary>
        /// 设备信息配置失败
        /// </summary>
        public static readonly int CreateDeviceFailed = 150007;
        /// <summary>
        /// 升级协议构建失败
        /// </summary>
        public static readonly int CreateUpgradeFailed = 150008;
        /// <summary>
        /// 端口被占用
        /// </summary>
        public static readonly int PortIsUsed = 150009;

        /// <summary>
        /// 下载Host Fdl
        /// </summary>
        public static readonly int DownloadHostFdl = 150010;

        /// <summary>
        /// 下载Fdl2
        /// </summary>
        public static readonly int DownloadFdl2 = 150011;

        /// <summary>
        /// 下载Boot Loader
        /// </summary>
        public static readonly int DownloadBootLoader = 150012;

        /// <summary>
        /// 下载APP
        /// </summary>
        public static readonly int DownloadAP = 150013;

        /// <summary>
        /// 下载硬件配置
        /// </summary>
        public static readonly int DownloadPS = 150014;

        /// <summary>
        /// 下载NV参数
        /// </summary>
        public static readonly int DownloadNV = 150015;

        /// <summary>
        /// 下载预固件
        /// </summary>
        public static readonly int DownloadPrepack = 150016;

        /// <summary>
        /// 下载文件检查
        /// </summary>
        public static readonly int DownloadPhaseCheck = 150017;

        /// <summary>
        /// 备份NV
        /// </summary>
        public static readonly int BackupNV = 150018;
    }
}
