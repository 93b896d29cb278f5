/*
 * Configures the USB base for RK3308 with a port name only; baudRate is never set, so 0 is what
 * Burn passes to the tool.
 */
using Calrebex.BurnCollection.Burn.UsbPort;
using Calrebex.BurnCollection.Enums;

namespace Calrebex.BurnCollection.Collection
{
    /// <summary>
    /// Rockchip RK3308系列烧录
    /// </summary>
    public class RockchipRK3308 : UsbCollectionBase
    {        
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="portName">端口</param>
        public RockchipRK3308(string portName)
        {
            this.portName = portName;
            this.prdType = ChipProductType.RockchipRK3308;
        }        
    }
}
