/*
 * Configures the USB base for UIS8910DM with a port and baud rate; the factory resolves this
 * product type to the UsbPort.UnisocLZ201Burn class when Create is called.
 */
using Calrebex.BurnCollection.Burn.UsbPort;
using Calrebex.BurnCollection.Enums;

namespace Calrebex.BurnCollection.Collection
{
    /// <summary>
    /// 展锐UIS8910DM系列
    /// </summary>
    public class UnisocUIS8910DM : UsbCollectionBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="portName">端口</param>
        /// <param name="baudRate">波特率</param>
        public UnisocUIS8910DM(string portName, int baudRate)
        {
            this.portName = portName;
            this.baudRate = baudRate;
            this.prdType = ChipProductType.UnisocUIS8910DM;
        }        
    }
}
