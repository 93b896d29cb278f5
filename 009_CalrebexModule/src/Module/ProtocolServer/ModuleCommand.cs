namespace Calrebex.Module.ProtocolServer
{
    /// <summary>
    /// 模组产测指令码表（WiFiComServer 与 BleComServer 共用）。
    /// 与 004 CalrebexWiFiComServer、005 WiFiServer、008 ZigbeeComServer 同一指令的沿用其指令码，其余取未用的码。
    /// </summary>
    public static class ModuleCommand
    {
        /// <summary>
        /// The module acts on these values, so changing one sends a different command. Codes shared
        /// with the other modules must stay identical.
        /// </summary>
        public const byte SwitchTestMode = 0x00;            //进入产测（004）
        public const byte SetMac = 0x01;                    //写MAC（004）
        public const byte TestGpio = 0x02;                  //GPIO测试（008 Zigbee）
        public const byte SetConfigInfo = 0x07;             //写配置信息（004）
        public const byte GetConfigInfo = 0x08;             //读配置信息（004）
        public const byte GetMacAndMuid = 0x09;             //读MAC（004）
        /// <summary>
        /// This is the same value as GetMacAndMuid, so a switch over these constants cannot hold
        /// both as case labels.
        /// </summary>
        public const byte BleParametricFileTransfer = 0x09; //BLE配置文件数据包（分包启动的cmd "9"）
        public const byte ModuleReset = 0x0A;               //复位（004）
        /// <summary>
        /// This is the same value as Upgrade (0x10), with the same switch restriction.
        /// </summary>
        public const byte BleHomekitData = 0x10;            //BLE HomeKit数据包（分包启动的cmd "10"）
        public const byte BleRssiTest = 0x1B;               //BLE信号测试（008 Zigbee）
        public const byte GeneralConfig = 0x1C;             //通用配置区（004）
        public const byte SetDeviceId = 0x1D;               //写设备ID/HID（004 BLE）
        public const byte SetCountryCodeV2 = 0x22;          //写国家码V2（008 Zigbee）
        public const byte GetCountryCodeV2 = 0x23;          //读国家码V2（008 Zigbee）
        public const byte FirmwareFingerprint = 0x30;       //固件指纹
        public const byte WifiFunctionTest = 0x31;          //WiFi信号测试
        public const byte SetCkeyValue = 0x32;              //写Ckey
        public const byte GetCkeyValue = 0x33;              //读Ckey
        public const byte SetCountryCode = 0x34;            //写国家码
        public const byte GetCountryCode = 0x35;            //读国家码
        public const byte CurrencyConfig = 0x36;            //通用键值配置（Type 0x00写，0x04读）
        public const byte DownloadFile = 0x37;              //配置文件传输开始（CRC32、长度）
        public const byte ParametricFileTransfer = 0x38;    //配置文件数据包
        public const byte EndOrCheckFile = 0x39;            //配置文件传输结束/校验
        public const byte GetCheckRf = 0x3A;                //射频校准检查
        public const byte SetHomekitAtoken = 0x3B;          //写HomeKit
        public const byte GetHomekitAtoken = 0x3C;          //读HomeKit（BLE同）
        public const byte BoolTest = 0x3D;                  //开关量测试（usb、ATOFF）
        public const byte NbGetCheckRf = 0x40;              //NB射频校准检查
        public const byte NbSimCardDetection = 0x41;        //NB SIM卡检测
        public const byte NbPsmTest = 0x42;                 //NB PSM测试（多帧应答）
        public const byte NbRssiTest = 0x43;                //NB信号测试
        public const byte StartSubcontract = 0x44;          //BLE分包启动
        public const byte EndSubcontract = 0x45;            //BLE分包结束
        public const byte GetDeviceId = 0x46;               //BLE读设备ID
        /// <summary>
        /// The upgrade and encrypt-chip codes sit out of numeric order because they come from the
        /// codes of other modules; check for collisions before adding a code.
        /// </summary>
        public const byte UpgradeConfigParameter = 0x0E;    //升级参数（波特率、CRC32、大小；005 同码）
        public const byte StartupUpgrade = 0x0F;            //开始升级（005 同码）
        public const byte Upgrade = 0x10;                   //升级数据包（005 同码）
        public const byte EndUpgrade = 0x11;                //结束升级（005 同码）
        public const byte SelectEncryptChipApp = 0x15;      //选择加密芯片应用（004 同码）
        public const byte EncryptChipInit = 0x16;           //加密芯片初始化（004 同码）
        public const byte EncryptChipDownLinkAuth = 0x17;   //加密芯片下行认证（004 同码）
        public const byte SwitchFirmware = 0x47;            //切换到射频产测固件
        public const byte GetFFSAuthState = 0x48;           //读FFS授权标识
        public const byte GetHomeKitAuthState = 0x49;       //读HomeKit授权标识
        /// <summary>
        /// Extended frames go through the ComServerBase overload that takes a subcommand.
        /// </summary>
        public const byte Extended = 0xF0;                  //扩展帧：协议类型 + 2字节子指令（004）
        /// <summary>
        /// Subcommands are two bytes; the extended frame's length adds 3 on that basis.
        /// </summary>
        public static readonly byte[] FFSStart = { 0x0C, 0x04 };  //FFS写入开始（长度）
        public static readonly byte[] FFSEnd = { 0x0C, 0x06 };    //FFS写入结束（CRC32）
        public static readonly byte[] FFSCheckCRC = { 0x0C, 0x07 }; //读FFS各项CRC32
    }
}
