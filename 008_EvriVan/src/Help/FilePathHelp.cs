/*
 * Resolves the firmware copy directory and a special-handling JSON file against the application's
 * base directory, not the working directory. The result does not depend on where the program was
 * started from.
 */
using System;
using System.IO;

namespace EvriVan.Help
{
    /// <summary>
    /// 程序用到的文件与目录（都在程序目录下）
    /// </summary>
    public static partial class FilePathHelp
    {
        /// <summary>
        /// 固件副本目录（按token、串口分子目录）
        /// </summary>
        public static string binPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin");
        }

        /// <summary>
        /// 蓝牙特殊固件处理（进测超时、跳过叠板检测的固件key）
        /// </summary>
        public static string BluetoothSpecialHandingFilePath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "BluetoothSpecialHanding.json");
        }
    }
}
