/*
 * Queries device ports by running a console tool from the tools root through a hidden cmd.exe,
 * then splitting the tool's last output line on semicolons. The two RK3308 queries share
 * GetRK3308Ports and differ only in the flag passed, -PORT or -BT. The LZ201 query repeats the
 * same steps with its own executable and -ports. Each public query has an overload that takes the
 * root from BurnBaseInfo.ToolRootDir.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Calrebex.BurnCollection.Conf;

namespace Calrebex.BurnCollection.Help
{
    public class UsbHelper
    {
        /// <summary>
        /// 查询rk3308端口
        /// </summary>
        public static string[] GetRK3308Port(string rootDir)
        {
            // A null, empty or missing root gives null before any process starts.
            if (string.IsNullOrEmpty(rootDir) ||
                !Directory.Exists(rootDir))
                return null;
            return GetRK3308Ports("-PORT", Path.Combine(rootDir, @"ExternalTools\AVS-RK3308\Android_Console_Tool.exe"));
        }

        /// <summary>
        /// 查询rk3308端口
        /// </summary>
        public static string[] GetRK3308BootPort(string rootDir)
        {
            if (string.IsNullOrEmpty(rootDir) ||
                !Directory.Exists(rootDir))
                return null;
            return GetRK3308Ports("-BT", Path.Combine(rootDir, @"ExternalTools\AVS-RK3308\Android_Console_Tool.exe"));
        }

        /// <summary>
        /// 查询紫光展锐LZ201端口
        /// </summary>
        public static string[] GetUnisocLZ201Port(string rootDir)
        {
            if (string.IsNullOrEmpty(rootDir) ||
                !Directory.Exists(rootDir))
                return null;
            Process process = null;
            string commanderPath = Path.Combine(rootDir, @"ExternalTools\Unisoc\LZ201\CmdDloader.exe");
            try
            {
                List<string> devices = new List<string>();
                process = new Process();
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(commanderPath);
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                process.BeginErrorReadLine();
                // Quoting keeps a path with spaces as one argument. &exit makes cmd.exe quit after
                // the tool, so ReadToEnd below can finish.
                string cmd = "\"" + commanderPath + "\"" + " -ports" + "&exit";
                process.StandardInput.WriteLine(cmd);
                process.StandardInput.AutoFlush = true;
                string str = process.StandardOutput.ReadToEnd();
                if (!string.IsNullOrEmpty(str))
                {
                    // Trailing line breaks are trimmed and blank lines dropped, so the last
                    // element is the final printed line.
                    var items = str.TrimEnd('\r', '\n').Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    // Only the last line is used. A final line "COM3;COM7" yields {"COM3",
                    // "COM7"}, and empty output yields an empty array.
                    str = items[items.Length - 1];
                    // A final line ending in "&exit" is the typed command itself, not tool output,
                    // meaning nothing was listed, so null is returned.
                    if (str.EndsWith("&exit"))
                        return null;
                    else
                        devices.AddRange(str.Split(';'));
                }
                process.WaitForExit();
                return devices.ToArray();
            }
            catch (Exception)
            {
                // Any failure, including one while starting the shell, returns null.
                return null;
            }
            finally
            {
                if (process != null)
                {
                    process.Close();
                    process.Dispose();
                }
            }
        }

        /// <summary>
        /// 查询rk3308端口
        /// </summary>
        public static string[] GetRK3308Port()
        {
            return GetRK3308Port(BurnBaseInfo.ToolRootDir);
        }

        /// <summary>
        /// 查询rk3308端口
        /// </summary>
        public static string[] GetRK3308BootPort()
        {
            return GetRK3308BootPort(BurnBaseInfo.ToolRootDir);
        }

        /// <summary>
        /// 查询紫光展锐LZ201端口
        /// </summary>
        public static string[] GetUnisocLZ201Port()
        {
            return GetUnisocLZ201Port(BurnBaseInfo.ToolRootDir);
        }

        /// <summary>
        /// cmd is the tool flag and path is the executable. The steps mirror GetUnisocLZ201Port.
        /// </summary>
        private static string[] GetRK3308Ports(string cmd, string path)
        {
            Process process = null;
            try
            {
                List<string> devices = new List<string>();
                process = new Process();
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(path);
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                process.BeginErrorReadLine();
                // The flag follows the quoted executable path, giving for example "<path>"
                // -BT&exit for the boot-mode query.
                string cmd2 = "\"" + path + "\"" + " " + cmd + "&exit";
                process.StandardInput.WriteLine(cmd2);
                process.StandardInput.AutoFlush = true;
                string str = process.StandardOutput.ReadToEnd();
                if (!string.IsNullOrEmpty(str))
                {
                    var items = str.TrimEnd('\r', '\n').Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    str = items[items.Length - 1];
                    // Same rule as the LZ201 query: an echoed command as the last line means no
                    // ports and returns null.
                    if (str.EndsWith("&exit"))
                        return null;
                    else
                        devices.AddRange(str.Split(';'));
                }
                process.WaitForExit();
                return devices.ToArray();
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // The shell process is closed and disposed on every path, including the early null
                // return.
                if (process != null)
                {
                    process.Close();
                    process.Dispose();
                }
            }
        }
    }
}
