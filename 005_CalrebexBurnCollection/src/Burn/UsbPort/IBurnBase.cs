using System.Collections.Generic;
using Calrebex.BurnCollection.Event;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.UsbPort
{
    /// <summary>
    /// 芯片的烧录，烧录固件，并提供进度回调
    /// </summary>
    public interface IBurnBase : IBurn
    {
        /// <summary>
        /// 烧录端口名称
        /// </summary>
        string PortName { get; set; }

        /// <summary>
        /// 端口信息回调事件
        /// </summary>
        event PortEventHandler PortInfoEvent;

        /// <summary>
        /// 烧录固件
        /// </summary>
        /// <param name="port">串口号或烧录序列号</param>
        /// <param name="baudRate">工序波特率</param>
        /// <param name="firmwareList">固件信息列表(固件路径，对应id可为0，固件类型可为null)</param>
        /// <param name="toolRootPath">工具路径根目录</param>
        /// <param name="retMsg">烧录结果信息</param>
        /// <returns>烧录是否成功</returns>
        bool BurnFirmware(string port, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg);

        /// <summary>
        /// 烧录固件
        /// </summary>
        /// <param name="portName">串口号或烧录序列号</param>
        /// <param name="baudRate">烧录波特率</param>
        /// <param name="firmwareList">固件信息列表(固件路径，对应id可为0，固件类型可为null)</param>
        /// <returns>烧录结果信息</returns>
        CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList);

        /// <summary>
        /// 开始轮询端口信息
        /// </summary>
        /// <returns>开启轮询端口信息是否成功</returns>
        bool StartPortCheck();

        /// <summary>
        /// 关闭轮询端口信息
        /// </summary>
        /// <returns>关闭轮询端口信息是否成功</returns>
        bool StopPortCheck();
    }
}
