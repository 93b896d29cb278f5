using Calrebex.BurnCollection.Enums;
using System.Reflection;
using System.IO;

namespace Calrebex.BurnCollection.Conf
{
    /// <summary>
    /// Process-wide settings shared by all burn methods.
    /// </summary>
    public class BurnBaseInfo
    {
        /// <summary>
        /// 支持的语言
        /// </summary>
        public static LanguageType CurrentLanguage = LanguageType.Chinese;

        /// <summary>
        /// 工具根目录
        /// </summary>
        public readonly static string ToolRootDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// 工具根目录下第一级文件夹名称
        /// </summary>
        public readonly static string ToolFirstDirName = "ExternalTools";

    }


    /// <summary>
    /// Shared numeric result codes; values are compared as plain ints, so they must stay unique
    /// across this class and the other code classes.
    /// </summary>
    public class CommonCode
    {
        #region 结果码
        /// <summary>
        /// 烧录成功
        /// </summary>
        public static readonly int BurnedSuccessfully = 0;
        /// <summary>
        /// 烧录失败
        /// </summary>
        public static readonly int BurningFailed = 1;
        /// <summary>
        /// 烧录初始化成功
        /// </summary>
        public static readonly int BurnInitSuccessfully = 2;
        /// <summary>
        /// 擦除失败
        /// </summary>
        public static readonly int EraseFailed = 3;
        /// <summary>
        /// 擦除成功
        /// </summary>
        public static readonly int EraseSuccessfully = 4;
        /// <summary>
        /// 烧录底层固件成功
        /// </summary>
        public static readonly int BurnBottomFirmwareSuccessfully = 5;
        /// <summary>
        /// 烧录底层固件失败
        /// </summary>
        public static readonly int BurnBottomFirmwareFailed = 6;
        /// <summary>
        /// 烧录生产区数据成功
        /// </summary>
        public static readonly int BurnProductionAreaSuccessfully = 7;
        /// <summary>
        /// 烧录生产区数据失败
        /// </summary>
        public static readonly int BurnProductionAreaFailed = 8;
        /// <summary>
        /// 烧录校准文件成功
        /// </summary>
        public static readonly int BurnCalibrationFileSuccessfully = 9;
        /// <summary>
        /// 烧录校准文件失败
        /// </summary>
        public static readonly int BurnCalibrationFileFailed = 10;
        /// <summary>
        /// 备份校准文件成功
        /// </summary>
        public static readonly int BackupCalibrationFileSuccessfully = 11;
        /// <summary>
        /// 备份校准文件失败
        /// </summary>
        public static readonly int BackupCalibrationFileFailed = 12;
        /// <summary>
        /// 芯片重启失败
        /// </summary>
        public static readonly int ResetDeviceFailed = 13;
        /// <summary>
        /// 芯片重启成功
        /// </summary>
        public static readonly int ResetDeviceSuccessfully = 14;
        #endregion  //烧录过程结果代码

        /// <summary>
        /// 没有烧录文件
        /// </summary>
        public static readonly int NoBurnFile = 2011;
        /// <summary>
        /// 烧录文件不存在
        /// </summary>
        public static readonly int NoBurnFileExist = 2012;
        /// <summary>
        /// 设备初始化失败
        /// </summary>
        public static readonly int InitializationFailed = 2013;
        /// <summary>
        /// 烧录执行异常
        /// </summary>
        public static readonly int BurnExecAbnormal = 2014;
        /// <summary>
        /// 文件打开失败
        /// </summary>
        public static readonly int FileOpenFailed = 2015;
        /// <summary>
        /// 文件句柄未知异常
        /// </summary>
        public static readonly int FileHandleError = 2016;
        /// <summary>
        /// 未发生重启或固件不对应
        /// </summary>
        public static readonly int NoPowerCycleOrInvalidFixture = 2017;
        /// <summary>
        /// 异常断电 烧录过程无回应
        /// </summary>
        public static readonly int AbnormalPowerFailure = 2018;
        /// <summary>
        /// 烧录过程无结果
        /// </summary>
        public static readonly int NoGetBurnResult = 2019;
        /// <summary>
        /// 无版本号信息
        /// </summary>
        public static readonly int NoVersionInfo = 2020;
        /// <summary>
        /// 读取flash错误
        /// </summary>
        public static readonly int ReadFlashError = 2021;
        /// <summary>
        /// 芯片关闭softwre write protect错误
        /// </summary>
        public static readonly int UnProtectError = 2022;
        /// <summary>
        /// 擦除Flash失败
        /// </summary>
        public static readonly int EraseFlashError = 2023;
        /// <summary>
        /// 写Flash失败
        /// </summary>
        public static readonly int WriteFlashError = 2024;
        /// <summary>
        /// 写cfg_info失败
        /// </summary>
        public static readonly int WriteCfgError = 2025;
        /// <summary>
        /// 写sector0失败
        /// </summary>
        public static readonly int WriteSec0Error = 2026;
        /// <summary>
        /// 校验失败――校验的计算值与目标flash上执行的值不一致
        /// </summary>
        public static readonly int VerifyError = 2027;
        /// <summary>
        /// 芯片开启software write protect错误
        /// </summary>
        public static readonly int ProtectError = 2028;
        /// <summary>
        /// cap总线状态不对
        /// </summary>
        public static readonly int CapBusError = 2029;

        /// <summary>
        /// 固件文件源文件不存在
        /// </summary>
        public static readonly int FileNotExit = 2030;
        /// <summary>
        /// 固件文件源文件过大
        /// </summary>
        public static readonly int FileTooLarge = 2031;
        /// <summary>
        /// 固件参数无效
        /// </summary>
        public static readonly int ParamInvalid = 2032;
        /// <summary>
        /// 解压失败
        /// </summary>
        public static readonly int UnzipFailed= 2033;
        /// <summary>
        /// 固件个数错误
        /// </summary>
        public static readonly int FirmwareNumError= 2034;

        /// <summary>
        /// 前置数据错误
        /// </summary>
        public static readonly int FirmwarePreError = 2035;

        /// <summary>
        /// 校验失败
        /// </summary>
        public static readonly int VerificationFailed = 2036;

        /// <summary>
        /// 启动失败
        /// </summary>
        public static readonly int StartBurnFailed = 2037;

        /// <summary>
        /// 读取固件失败
        /// </summary>
        public static readonly int ReadFirmwareFailed = 2038;
        /// <summary>
        /// 固件内容为空
        /// </summary>
        public static readonly int FirmwareNoContent = 2039;

        /// <summary>
        /// 文件解析失败
        /// </summary>
        public static readonly int FileParseFailed = 2040;
        /// <summary>
        /// 写入失败
        /// </summary>
        public static readonly int WriteFailed = 2041;
        /// <summary>
        /// 读flash失败
        /// </summary>
        public static readonly int ReadFlashFailed = 2042;

        /// <summary>
        /// 当前配置的烧录方式不支持，在烧录对照表中取消勾选当前的烧录方式后再操作
        /// </summary>
        public static readonly int CreateBurnMethodFailed = 2043;

        /// <summary>
        /// 创建烧录方式成功
        /// </summary>
        public static readonly int CreateBurnMethodSuccess = 2044;

        /// <summary>
        /// 无烧录方式
        /// </summary>
        public static readonly int NoBurnMethod = 2045;

        /// <summary>
        /// 工具不支持此芯片平台烧录，请更换正确的芯片方案
        /// </summary>
        public static readonly int NoSupport = 2046;

        /// <summary>
        /// 创建烧录固件异常
        /// </summary>
        public static readonly int CreateBurnFirmwareAbnormal = 2047;

        /// <summary>
        /// 强制退出烧录
        /// </summary>
        public static readonly int ForcedExitBurn = 2048;

        /// <summary>
        /// 当前芯片平台不支持中文
        /// </summary>
        public static readonly int NoSupportChinese = 2049;

        /// <summary>
        /// 进入Burn状态失败
        /// </summary>
        public static readonly int BurnStatusError = 2050;


        /// <summary>
        /// 文件扩展名是不是标准 版本
        /// </summary>
        public static readonly int InvalidFirmwareFileExtension = 2051;

        /// <summary>
        /// 下载fail
        /// </summary>
        public static readonly int WriteAvbKeyFail = 2052;

        /// <summary>
        /// 下载pass
        /// </summary>
        public static readonly int WriteAvbKey = 2053;

        /// <summary>
        /// 下载版本不支持
        /// </summary>
        public static readonly int ToolNotSupportWriteAvbKey = 2054;

        /// <summary>
        /// 切换loader模式
        /// </summary>
        public static readonly int SwitchAdbToLoaderMode = 2055;


        /// <summary>
        /// 烧录定制固件入口参数
        /// </summary>
        public readonly static int StartBurn = 1000;
        /// <summary>
        /// 擦除入口参数
        /// </summary>
        public readonly static int StartErase = 1001;
        /// <summary>
        /// 烧录底层固件入口参数
        /// </summary>
        public readonly static int StartBurnBottomFirmware = 1002;
        /// <summary>
        /// 烧录生产区数据入口参数
        /// </summary>
        public readonly static int StartBurnProductionFirmware = 1003;
        /// <summary>
        /// 烧录校准文件入口参数
        /// </summary>
        public readonly static int StartBurnCalibrationFile = 1004;
        /// <summary>
        /// 备份校准文件入口参数
        /// </summary>
        public readonly static int StartBackupCalibrationFile = 1005;
        /// <summary>
        /// 重启设备入口参数
        /// </summary>
        public readonly static int ResetDevice = 1006;
        /// <summary>
        /// 传递对象参数
        /// </summary>
        public readonly static int SetBurnParas = 1007;

        /// <summary>
        /// Flash写中
        /// </summary>
        public readonly static int WriteFlash = 1008;

        /// <summary>
        /// Flash校验中
        /// </summary>
        public readonly static int CheckFlash = 1009;

        /// <summary>
        /// 写电子保险丝中
        /// </summary>
        public readonly static int WriteEFuse = 1010;

        /// <summary>
        /// EVK硬件重启
        /// </summary>
        public readonly static int HardResetDevice = 1011;


        /// <summary>
        /// Stage codes continuing the 1000 series; their meaning rests only on their names.
        /// </summary>
        public readonly static int AtBurnFirmware = 1012;
        public readonly static int CheckFirmware = 1013;
        public readonly static int BrunReady = 1014;
        public readonly static int AfterBootStartUser = 1015;
        public readonly static int NotInBootMode = 1016;

        #region 异常状态抛出
        /// <summary>
        /// 烧录过程异常
        /// </summary>
        public readonly static int BurningAbnormal = 2000;

        /// <summary>
        /// 烧录中，请勿重启设备
        /// </summary>
        public readonly static int AtBurning = 2001;

        /// <summary>
        /// 无固件信息
        /// </summary>
        public readonly static int NoFirmInfo = 2002;

        /// <summary>
        /// 无工具根目录
        /// </summary>
        public readonly static int NoToolRoot = 2003;

        /// <summary>
        /// 无工具Exe
        /// </summary>
        public readonly static int NoToolExe = 2004;

        /// <summary>
        /// 未找到烧录方法
        /// </summary>
        public readonly static int NoFindBurnMethod = 2005;
        /// <summary>
        /// 写Ini文件出错
        /// </summary>
        public readonly static int WirteIniFailed = 2006;
        /// <summary>
        /// 读写超时
        /// </summary>
        public readonly static int WriteOrReadTimeout = 2007;
        /// <summary>
        /// 无响应
        /// </summary>
        public readonly static int NoResponse = 2008;
        /// <summary>
        /// 操作超时
        /// </summary>
        public readonly static int OperationTimeout = 2009;
        /// <summary>
        /// 参数错误
        /// </summary>
        public readonly static int ParameterError = 2010;

        #endregion  //单板异常指令集
    }

}
