namespace Calrebex.BurnCollection.Conf
{
    /// <summary>
    /// Test-board codes in the 140000 range, kept apart from the common 0..2055 and 1000 series.
    /// </summary>
    public class EvkCode
    {
        /// <summary>
        /// 固件lib异常
        /// </summary>
        public static readonly int SlaveMCUResetFailed = 140000;

        /// <summary>
        /// 固件lib重启异常
        /// </summary>
        public static readonly int SlaveMCUReset = 140001;

        /// <summary>
        /// 重启成功
        /// </summary>
        public static readonly int ResetSuccessfully = 140002;

        /// <summary>
        /// 连接失败
        /// </summary>
        public static readonly int ConnectionError = 140003;

        /// <summary>
        /// 没有找到usb
        /// </summary>
        public static readonly int NotFoundTC32 = 140004;

        /// <summary>
        /// 串口协议不支持
        /// </summary>
        public static readonly int ProtocolTypeError = 140005;

        /// <summary>
        /// 设置启动测试失败
        /// </summary>
        public static readonly int SetStartTestFailed = 140006;

        /// <summary>
        /// 获取测试状态信息失败
        /// </summary>
        public static readonly int GetTestInfoFailed = 140007;

        /// <summary>
        /// 获取测试状态信息超时
        /// </summary>
        public static readonly int GetTestInfoTimeOut = 140008;

        /// <summary>
        /// 写入固件失败
        /// </summary>
        public static readonly int WriteEvkAbnormal = 140009;

        /// <summary>
        /// 没有找到usb设备
        /// </summary>
        public static readonly int NotFindDevice = 140010;


        /// <summary>
        /// 没有发现枚举的USB设备
        /// </summary>
        public static readonly int NotFindUsb = 140011;

        /// <summary>
        /// 写入固件失败
        /// </summary>
        public static readonly int WriteEvkError = 140012;


        /// <summary>
        /// 烧录固件到软硬件模块失败
        /// </summary>
        public static readonly int WriteEvkFailed = 140013;

        /// <summary>
        /// 烧录固件id不存在
        /// </summary>
        public static readonly int NoEvkIdList = 140014;

        /// <summary>
        /// 存在烧录固件失败的模块
        /// </summary>
        public static readonly int ExistEvkWriteFailedPort = 140015;

        /// <summary>
        /// 烧录固件到软硬模块成功
        /// </summary>
        public static readonly int WriteEvkSuccess = 140016;

        /// <summary>
        /// 正在烧录固件到软硬模块链接中
        /// </summary>
        public static readonly int WriteFirmwareToEvk = 140017;

    }
}
