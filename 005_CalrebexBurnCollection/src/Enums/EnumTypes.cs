/*
 * Defines the option sets used across burning and upgrading. No member has an explicit value, so
 * each is numbered from 0 in declaration order, and reordering or inserting members changes the
 * number of every later one wherever these values are stored or compared as integers.
 */
namespace Calrebex.BurnCollection.Enums
{
    /// <summary>
    /// 动作类型
    /// </summary>
    public enum ActionType
    {
        Enter,
        Exit
    }

    /// <summary>
    /// 烧录方式
    /// </summary>
    public enum BurnMethod
    {
        SerialPort,
        JLink,
        UsbPort
    }

    /// <summary>
    /// 烧录步骤
    /// </summary>
    public enum BurnStep
    {
        /// <summary>
        /// Listed in the order of the step names; if that order matters to callers, it is only kept
        /// because nothing renumbers the members.
        /// </summary>
        Erase,
        BootAndSystem,
        CalibrationFile,
        BackupCalibrationFile,
        Reset
    }

    /// <summary>
    /// 芯片产品类型
    /// </summary>
    public enum ChipProductType
    {
        EigenCOMM,
        XinYi,
        RTL8720,
        RTL8762C,
        BK7231N,
        BL602,
        BL608,
        RockchipRK3308,
        UnisocUIS8910DM,
        Unicore,
        MTK2625,
        MTK2625DPA,
        MTK2625SC,
        Xradiotech8x,
        Xradiotech806,
        RDA5981,
        ESP,
        NXP,
        BK7231S,
        TR6260,
        BK3432,
        MT7682M,
        RTL8720CS,
        PHY6222,
        HS6221C,
        ECR6600,
        RTL8710BN,
        FR8016H,
        BK7271,
        /// <summary>
        /// None is last, so its value is 29; adding a chip type before it shifts None to a new
        /// number.
        /// </summary>
        None
    }

    /// <summary>
    /// EVK烧录芯片类型
    /// </summary>
    public enum EvkProductType
    {
        /// <summary>
        /// The first member, TLSR8258, is 0, which is also the enum's default value.
        /// </summary>
        TLSR8258,
        TLSR8250,
        TLSR8266F512,
        TLSR8267,
        TLSR82532F512,
        TLSR8269
    }

    /// <summary>
    /// 固件类型
    /// </summary>
    public enum FirmwareType
    {
        ProductionFirmware,
        UserFirmware,
        SecondaryFirmware,
        BootLoaderFirmware
    }

    /// <summary>
    /// JLink烧录芯片类型
    /// </summary>
    public enum JLinkProductType
    {
        /// <summary>
        /// Default is 0, so an unset JLinkProductType equals Default.
        /// </summary>
        Default,
        EFR32MG21,
        EFR32,
        NRF5X
    }

    /// <summary>
    /// 语言类型
    /// </summary>
    public enum LanguageType
    {
        Chinese,
        English
    }

    /// <summary>
    /// MTK芯片类型
    /// </summary>
    public enum MtkChipType
    {
        /// <summary>
        /// These names repeat ChipProductType members, but their numbers are 0 to 2 here and 10 to
        /// 12 there, so converting between the two enums has to go by name, not by casting the
        /// number.
        /// </summary>
        MTK2625,
        MTK2625DPA,
        MTK2625SC
    }

    /// <summary>
    /// 协议类型
    /// </summary>
    public enum ProtocolType
    {
        WiFi,
        ZigBee,
        Linux,
        Bluetooth
    }
}
