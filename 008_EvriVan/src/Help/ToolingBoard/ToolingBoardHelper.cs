/*
 * Switches a module channel's power through the static Pinboard. The server's serial port name is
 * matched against Channels to get a channel number, and that number selects the pin that is
 * driven.
 */
using System.Collections.Generic;
using Automatic_transfer_board;
using Automatic_transfer_board.Helper;
using Calrebex.Model;
using Calrebex.Module;

namespace EvriVan.Help.ToolingBoard
{
    /// <summary>
    /// 工装板（点板）上模组通道的断电/上电：按模组串口找到点板通道，控制该通道的电源管脚（通道n为B(11+n)）
    /// </summary>
    public static partial class ToolingBoardHelper
    {
        /// <summary>
        /// 已初始化的点板（启用自动点板时由界面创建）
        /// </summary>
        public static CalrebexAutomaticBoard Pinboard { get; set; }

        /// <summary>
        /// 点板通道与串口的对应（设置里的ListPinboard2COM）
        /// </summary>
        public static List<PinboradChannel2COM> Channels { get; set; }

        public static bool PowerOff(ICommunicationServer server)
        {
            return Power(server, 0);
        }

        public static bool PowerOn(ICommunicationServer server)
        {
            return Power(server, 1);
        }

        private static bool Power(ICommunicationServer server, int power)
        {
            ComPortParas paras = (server as CommunicationServer)?.ConnectEntity?.GetParas() as ComPortParas;
            PinboradChannel2COM channel = Channels?.Find(p => p.COMname == paras?.PortName);
            // Both static properties must be set first; without them, or with no matching channel,
            // false is returned and no hardware is touched.
            if (Pinboard == null || channel == null)
            {
                return false;
            }
            string errorcode = "", error = "";
            // Channel 3 drives pin "B14"; a PowerControl status of 0 counts as success, and its
            // error outputs are discarded.
            return Pinboard.PowerControl("B" + (11 + channel.Channelnum), power, ref errorcode, ref error) == 0;
        }
    }
}
