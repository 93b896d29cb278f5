/*
 * Probes every configured port in turn by opening it, reading DSR and closing it again. Ports that
 * fail are collected and reported together in one notice.
 */
using System;
using System.Collections.Generic;
using Calrebex.Model;
using Calrebex.Module;
using EvriVan.Model;

namespace EvriVan.Help.ToolingBoard
{
    /// <summary>
    /// 工装板：穴位检查
    /// </summary>
    public static partial class ToolingBoardHelper
    {
        /// <summary>
        /// 穴位检查：逐个打开各通道所选串口，看DSR（模组压好后工装拉起）。全部到位返回true，否则提示未到位的串口并返回false
        /// </summary>
        public static bool CheckAcupuncturePoints(SettingModel setting)
        {
            List<string> failed = new List<string>();
            // An unparsable baud rate leaves 0, which becomes 115200 for every port in the loop.
            int.TryParse(setting.AuthorizeBaudRate, out int baudRate);
            foreach (string item in setting.IdtoPortList ?? new List<string>())
            {
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }
                // ID模式下是 "COMx-SN"
                string portName = item.Split('-')[0];
                CommunicationServer server = new CommunicationServerBuilder().UseSerialPort(new ComPortParas { PortName = portName, BaudRate = baudRate > 0 ? baudRate : 115200 }).Build<CommunicationServer>();
                try
                {
                    // DSR is read only when Start succeeds, so a port that cannot be opened also
                    // counts as failed; Stop in finally runs in both cases.
                    if (!server.Start() || !server.GetConnectExtensions<IComPortSignal>().GetSignal(SignalType.DSR))
                    {
                        failed.Add(portName);
                    }
                }
                finally
                {
                    server.Stop();
                }
            }
            if (failed.Count > 0)
            {
                Function.BroadcastNoticeError(Function.GetThemeDictionarytostring("Lang_CheckAcupuncturePointsFail") + string.Join(",", failed), "Error", 4);
                return false;
            }
            return true;
        }
    }
}
