/*
 * Pairs serial port names with USB serial numbers by walking the registry: each USB device key's
 * instance subkeys are checked for a Device Parameters PortName value, and the pairs are returned
 * sorted by port name.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Microsoft.Win32;

namespace PortBind
{
    /// <summary>
    /// 串口与USB串口芯片序列号
    /// </summary>
    public class PortInfo
    {
        public string PortName { get; set; }

        public string PortSN { get; set; }
    }

    /// <summary>
    /// 串口与USB序列号的对应：在注册表 USB 设备下找每个实例的 Device Parameters\PortName
    /// </summary>
    public static class PortBindSN
    {
        /// <summary>
        /// 列出 串口-序列号 对（替换list）。onlyPresent 为 true 时只列当前存在的串口
        /// </summary>
        public static void GetPortSNPairs(ref List<PortInfo> list, bool onlyPresent)
        {
            // The caller's list is replaced first, so an empty list comes back even when the USB
            // key cannot be opened.
            list = new List<PortInfo>();
            List<string> present = new List<string>(SerialPort.GetPortNames());
            using (RegistryKey usb = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB"))
            {
                if (usb == null)
                {
                    return;
                }
                foreach (string dev in usb.GetSubKeyNames())
                {
                    using (RegistryKey devKey = usb.OpenSubKey(dev))
                    {
                        // A device key that cannot be opened yields no instance names, so the loop
                        // is skipped instead of failing.
                        foreach (string sn in devKey?.GetSubKeyNames() ?? new string[0])
                        {
                            using (RegistryKey para = devKey.OpenSubKey(sn + @"\Device Parameters"))
                            {
                                string portName = para?.GetValue("PortName") as string;
                                // 序列号里带 & 的是Windows生成的实例名，不是芯片序列号
                                if (string.IsNullOrEmpty(portName) || sn.Contains("&") || (onlyPresent && !present.Contains(portName)))
                                {
                                    continue;
                                }
                                // When two instances name the same port, the first one found keeps
                                // the pair and later ones are dropped.
                                if (!list.Exists(p => p.PortName == portName))
                                {
                                    list.Add(new PortInfo { PortName = portName, PortSN = sn });
                                }
                            }
                        }
                    }
                }
            }
            // The ordinal sort compares character by character, so COM10 sorts before COM2.
            list.Sort((a, b) => string.Compare(a.PortName, b.PortName, StringComparison.Ordinal));
        }
    }
}
