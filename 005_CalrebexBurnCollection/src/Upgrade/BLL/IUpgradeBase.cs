using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Upgrade.BLL
{
    /// <summary>
    /// 芯片的烧录/升级，烧录/升级固件，并提供进度回调
    /// </summary>
    public interface IUpgradeBase : IUpgrade
    {
        /// <summary>
        /// 烧录/升级固件
        /// </summary>
        /// <param name="portName">串口号</param>
        /// <param name="baudRate">烧录波特率</param>
        /// <param name="upgradeBaudRate">调试波特率</param>
        /// <param name="firmwareInfo">固件信息</param>
        /// <returns>烧录/升级结果信息</returns>
        CommonResultModel UpgradeFirmware(string portName, int baudRate, int upgradeBaudRate, FirmwareInfoModel firmwareInfo);

        /// <summary>
        /// 烧录/升级固件
        /// </summary>
        /// <param name="ip">IP</param>
        /// <param name="port">端口号</param>
        /// <param name="firmwareInfo">固件信息</param>
        /// <returns>烧录/升级结果信息</returns>
        CommonResultModel UpgradeFirmware(string ip, int port, FirmwareInfoModel firmwareInfo);

        /// <summary>
        /// 烧录/升级固件
        /// </summary>
        /// <param name="ip">IP</param>
        /// <param name="port">端口号</param>
        /// <param name="apName">WiFi热点名称</param>
        /// <param name="firmwareInfo">固件信息</param>
        /// <returns>升级结果信息</returns>
        CommonResultModel UpgradeFirmware(string ip, int port, string apName, FirmwareInfoModel firmwareInfo);
    }
}
