using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace CalrebexWiFiConnectCom
{
    /// <summary>
    /// 无线网卡信息
    /// </summary>
    public class WlanInformation
    {
        /// <summary>
        /// 网卡名称
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// 扫描到的热点
    /// </summary>
    public class WiFiSSID
    {
        /// <summary>
        /// 热点名称
        /// </summary>
        public string SSID { get; set; }
    }

    /// <summary>
    /// 无线网卡连接热点（Windows用netsh wlan，其他系统用NetworkManager的nmcli）
    /// </summary>
    public static class WiFiConnect
    {
        /// <summary>
        /// 获取无线网卡列表，没有无线网卡或工具时为空
        /// </summary>
        public static List<WlanInformation> GetNetworkCardNameList()
        {
            IEnumerable<string> names = OperatingSystem.IsWindows()
                ? Run("netsh", "wlan show interfaces").Where(l => l.Trim().StartsWith("Name")).Select(l => l.Substring(l.IndexOf(':') + 1).Trim())
                : Run("nmcli", "-t -f DEVICE,TYPE device").Where(l => l.EndsWith(":wifi")).Select(l => l.Substring(0, l.LastIndexOf(':')));
            return names.Select(n => new WlanInformation { Name = n }).ToList();
        }

        /// <summary>
        /// 扫描网卡可见的热点
        /// </summary>
        public static List<WiFiSSID> ScanSSID(WlanInformation wlan)
        {
            IEnumerable<string> ssids = OperatingSystem.IsWindows()
                ? Run("netsh", $"wlan show networks interface=\"{wlan.Name}\"").Where(l => l.StartsWith("SSID")).Select(l => l.Substring(l.IndexOf(':') + 1).Trim())
                : Run("nmcli", $"-t -f SSID device wifi list ifname {wlan.Name} --rescan yes");
            return ssids.Where(s => s.Length > 0).Distinct().Select(s => new WiFiSSID { SSID = s }).ToList();
        }

        /// <summary>
        /// 断开网卡当前连接
        /// </summary>
        public static void Disconnect(WlanInformation wlan)
        {
            Run(OperatingSystem.IsWindows() ? "netsh" : "nmcli", OperatingSystem.IsWindows() ? $"wlan disconnect interface=\"{wlan.Name}\"" : $"device disconnect {wlan.Name}");
        }

        /// <summary>
        /// 连接热点（key为空表示开放热点），最多尝试times次
        /// </summary>
        public static bool Connect(WiFiSSID ssid, WlanInformation wlan, string key, int times)
        {
            for (int i = 0; i < times; i++)
            {
                if (OperatingSystem.IsWindows())
                {
                    Run("netsh", $"wlan connect name=\"{ssid.SSID}\" interface=\"{wlan.Name}\"");
                    if (Run("netsh", "wlan show interfaces").Any(l => l.Trim().StartsWith("SSID") && l.Substring(l.IndexOf(':') + 1).Trim() == ssid.SSID))
                        return true;
                }
                else if (Run("nmcli", $"device wifi connect \"{ssid.SSID}\"" + (string.IsNullOrEmpty(key) ? "" : $" password \"{key}\"") + $" ifname {wlan.Name}").Any(l => l.Contains("successfully")))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 运行命令并返回输出行，命令不存在时为空
        /// </summary>
        private static List<string> Run(string fileName, string arguments)
        {
            try
            {
                using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true }))
                {
                    process.BeginErrorReadLine();
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }
    }
}
