using System.Collections.Generic;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.SerialPort
{
    /// <summary>
    /// 指定芯片的烧录，烧录固件，并提供进度回调
    /// </summary>
    public interface IBurnBase : IBurn
    {
        /// <summary>
        /// 烧录固件
        /// </summary>
        /// <param name="portName">串口号</param>
        /// <param name="baudRate">烧录波特率</param>
        /// <param name="firmwareList">固件信息列表(固件路径，对应id可为0，固件类型可为null)</param>
        /// <param name="toolRootPath">工具路径根目录</param>
        /// <param name="retMsg">烧录结果信息</param>
        /// <returns>烧录是否成功</returns>
        bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg);

        /// <summary>
        /// 烧录固件
        /// </summary>
        /// <param name="portName">串口号</param>
        /// <param name="baudRate">烧录波特率</param>
        /// <param name="firmwareList">固件信息列表(固件路径，对应id可为0，固件类型可为null)</param>
        /// <returns>烧录结果信息</returns>
        CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList);
    }
}
