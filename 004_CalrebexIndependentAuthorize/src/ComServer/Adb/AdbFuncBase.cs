/*
 * Runs adb.exe commands as child processes and prepares a local adb setup for talking to one
 * attached device. CheckAdbConf, reached through AdbInit, finds adb.exe under the running
 * assembly's ExternalTools\ADB folder and stores its path in AdbFilePath. Both command runners
 * need that path before they can start anything. IsConnectDevice runs "devices", requires exactly
 * one ready device, stores its serial in _devID and then forwards a local TCP port to that device.
 * ExcuteCmd launches adb directly, while ExcuteCmdEx writes the command into the batch file at
 * BatFilePath and lets only one caller run at a time through cmdStatus and objLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Calrebex.IndependentAuthorize.ComServer.Adb
{
    /// <summary>
    /// All state is static, so every caller in the process shares one adb path, one device serial
    /// and one busy flag.
    /// </summary>
    public class AdbFuncBase
    {
        /// <summary>
        /// Set while ExcuteCmdEx is running a command, and other ExcuteCmdEx callers poll until it
        /// clears; ExcuteCmd does not look at it.
        /// </summary>
        private static bool cmdStatus = false;
        /// <summary>
        /// Guards the check-and-set of cmdStatus so that two threads cannot both see it false and
        /// both claim it.
        /// </summary>
        static object objLock = new object();
        /// <summary>
        /// Serial of the single ready device found by IsConnectDevice, passed as -s by
        /// AddAdbForward; it stays empty until IsConnectDevice succeeds.
        /// </summary>
        public static  string _devID = "";
        /// <summary>
        /// Batch file that ExcuteCmdEx overwrites with each command; nothing in this class assigns
        /// it, so it has to be set from outside before ExcuteCmdEx is called.
        /// </summary>
        public static string BatFilePath;   
        /// <summary>
        /// Full path to adb.exe, set by CheckAdbConf once the file is found, and launched by both
        /// ExcuteCmd and ExcuteCmdEx.
        /// </summary>
        public static string AdbFilePath;  
        #region private

        /// <summary>
        /// Runs adb with the given arguments and returns the standard output lines joined with line
        /// breaks. timeOut is in seconds and 0 waits without limit, so the default of 30 waits at
        /// most 30000 ms. When the collected text is empty, the fixed text "Execute cmd without
        /// response!" is returned instead.
        /// </summary>
        public static string ExcuteCmd(string command, int timeOut = 30)
        {
            try
            {
                using (Process p = new Process())
                {
                    StringBuilder result = new StringBuilder();
                    p.StartInfo.FileName = AdbFilePath;
                    p.StartInfo.Arguments = command;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardInput = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardError = true;
                    p.StartInfo.CreateNoWindow = true;
                    // Output lines arrive on a thread-pool thread, so appends to the shared
                    // builder are locked against the final read below. At end of stream e.Data is
                    // null, and AppendLine then adds only a line break.
                    p.OutputDataReceived += (sender, e) =>
                    {
                        lock (result)
                        {
                            result.AppendLine(e.Data);
                        }
                    };
                    p.Start();
                    p.BeginOutputReadLine();
                    // Standard error is redirected and read asynchronously, but no handler
                    // collects it; only standard output reaches the result.
                    p.BeginErrorReadLine();
                    if (timeOut == 0)
                    {
                        p.WaitForExit();
                    }
                    else
                    {
                        // After a timed wait succeeds, the parameterless WaitForExit lets the
                        // asynchronous readers deliver their last lines before the builder is
                        // read. If the time runs out, the method goes on with whatever output has
                        // arrived so far.
                        if (p.WaitForExit(timeOut * 1000))
                        {
                            p.WaitForExit();
                        }

                    }
                    Thread.Sleep(10);
                    p.Close();
                    string output;
                    lock (result)
                    {
                        output = result.ToString();
                    }
                    if(string.IsNullOrEmpty(output))
                    {
                        return "Execute cmd without response!";
                    }
                    return output;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs an adb command through the batch file and returns both standard output and standard
        /// error lines, one caller at a time. The batch file is rewritten on each call with the
        /// quoted adb path followed by the command, in the system default code page. timeOut works
        /// as in ExcuteCmd (seconds, 0 waits forever, default 35), but here an empty result is
        /// returned as an empty string.
        /// </summary>
        public static string ExcuteCmdEx(string  command, int timeOut = 35)
        { 
            lock (objLock)
            {
                // Waiters spin in 100 ms steps while holding objLock, so other callers queue on
                // the lock. The finally block clears cmdStatus without taking the lock, so the
                // running command can release it even while a waiter holds objLock.
                while (cmdStatus)
                {
                    Thread.Sleep(100);
                } 
                cmdStatus = true;
            }

            try
            {
                StringBuilder result = new StringBuilder();
                // Every call overwrites one shared batch file, which is why calls must not
                // overlap: a second writer would change the command the first process is about to
                // run.
                File.WriteAllText(BatFilePath, "\"" + AdbFilePath + "\" " + command, Encoding.Default);
                Process p = new Process();
                p.StartInfo.FileName = BatFilePath;
                p.StartInfo.WorkingDirectory = Path.GetDirectoryName(BatFilePath);
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;

                p.ErrorDataReceived += (sender, e) => { lock (result) { result.AppendLine(e.Data); } };
                p.OutputDataReceived += (sender, e) => { lock (result) { result.AppendLine(e.Data); } };

                p.Start();
                p.BeginErrorReadLine();
                p.BeginOutputReadLine();
                p.StandardInput.WriteLine("exit");

                if (timeOut == 0)
                {
                    p.WaitForExit();
                }
                else
                {
                    if (p.WaitForExit(timeOut * 1000))
                    {
                        p.WaitForExit();
                    }

                }
                p.Close();
                p.Dispose();

                lock (result)
                {
                    return result.ToString();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on success and on exception alike, so a failed command still releases
                // waiting callers.
                cmdStatus = false;
            }

        }
        #endregion
        /// <summary>
        /// adb连接初始化
        /// </summary>
        /// <param name="remotePort"></param>
        /// <param name="localPort"></param>
        /// <returns></returns>
        public static bool AdbInit(string localIp, int remotePort = 22222, int localPort = 22221)
        {
            // AdbInit returns whatever CheckAdbConf decides: false when adb.exe is missing or when
            // setting up the user profile throws.
            if (!CheckAdbConf())
            {
                return false;
            }

            return true;
        }

 
        /// <summary>
        /// Makes sure ExternalTools and ExternalTools\ADB exist next to the running assembly,
        /// creating whichever is absent. It returns true whenever it returns, and exceptions from
        /// Directory.CreateDirectory pass to the caller.
        /// </summary>
        private static bool CreateDirectory()
        {
            //获取当前目录
            var currentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            //获取应该在的目录(用于验证客户端是否有该目录存在)
            var externalDir = Path.Combine(currentDir, "ExternalTools");
            var adbDir = Path.Combine(externalDir, "ADB");

            //创建目录
            if (!Directory.Exists(externalDir))
            {
                Directory.CreateDirectory(externalDir);

            }
            if (!Directory.Exists(adbDir))
            {
                Directory.CreateDirectory(adbDir);
            }

            return true;
        }
        /// <summary>
        /// Finds adb.exe, records it in AdbFilePath and, the first time for a user profile,
        /// installs the adb configuration files into the user's .android folder. A check.txt file
        /// in that folder marks the setup as done, and when it exists the method returns true
        /// without touching PATH, processes or files. check.txt is copied last, so a run that fails
        /// partway does not mark the setup as done and the next call repeats it.
        /// </summary>
        private static bool CheckAdbConf()
        {
            var currentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var distAdbDir = Path.Combine(currentDir, "ExternalTools\\ADB");

            var distAdbPath = Path.Combine(distAdbDir, "adb.exe");
            string sProfile = string.Format("{0}\\.android", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            // The directories are created before the existence check, so a missing adb.exe still
            // leaves an empty ExternalTools\ADB folder.
            CreateDirectory();
            if (!File.Exists(distAdbPath))
            {
                return false;
            }
            AdbFilePath = distAdbPath;
            if (File.Exists(sProfile + "\\check.txt"))
            {
                return true;
            }
            try
            {
                string oldPath = Environment.GetEnvironmentVariable("path");
                // Changes PATH only for this process. The ADB folder is appended with a trailing
                // semicolon, and the substring test keeps repeated calls from adding it twice.
                if (string.IsNullOrEmpty(oldPath) || !oldPath.Contains(distAdbDir))
                {
                    Environment.SetEnvironmentVariable("path", (oldPath ?? "") + string.Format("{0};", distAdbDir));
                }

                if (!Directory.Exists(sProfile))
                {
                    Directory.CreateDirectory(sProfile);
                }

                // Every process named adb, in any letter case, is killed before the profile files
                // are replaced.
                foreach (Process s in Process.GetProcesses())
                {
                    if (s.ProcessName.ToLower() == "adb")
                    {
                        s.Kill();
                    }
                }
 
                // Each copy overwrites an existing target. A missing source file throws, and the
                // catch below turns that into false.
                File.Copy(Path.Combine(distAdbDir, "adb_usb.ini"), Path.Combine(sProfile, "adb_usb.ini"), true);
                File.Copy(Path.Combine(distAdbDir, "adbkey"), Path.Combine(sProfile, "adbkey"), true);
                File.Copy(Path.Combine(distAdbDir, "adbkey.pub"), Path.Combine(sProfile, "adbkey.pub"), true);
                File.Copy(Path.Combine(distAdbDir, "check.txt"), Path.Combine(sProfile, "check.txt"), true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// 检测adb是否已连接plc
        /// </summary>
        /// <param name="remotePort"></param>
        /// <param name="localPort"></param>
        /// <returns></returns>
        public static bool IsConnectDevice(int remotePort = 22222, int localPort = 22221)
        {
            // Returns true only when "adb devices" lists exactly one device in the ready state;
            // zero or several ready devices give false. Entries in the unauthorized or offline
            // state never count as ready.
            int unauthorizedNum = 0;
            int offlineNum = 0;
            List<string> devNoList = new List<string>();
            string rsp = ExcuteCmd("devices", 30).Trim();

            // Splitting on the header leaves the text after it, which is then split into lines.
            // For example, "List of devices attached\r\nABC123\tdevice" gives the line
            // "ABC123\tdevice". The fixed no-response text from ExcuteCmd yields no ready lines,
            // so the result is false.
            string[] adbLines = rsp.Split(new string[] { "List of devices attached" }, StringSplitOptions.RemoveEmptyEntries);
            if (adbLines.Length == 0)
            {
                return false;
            }
            else
            {
                foreach (var item in adbLines)
                {
                    item.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList().ForEach(p =>
                    {
                        // A ready line ends with the state word device, and the serial is the text
                        // before the first tab, so "ABC123\tdevice" yields ABC123.
                        if (p.Trim().EndsWith("device"))
                        {
                            devNoList.Add(p.Trim().Substring(0, p.Trim().IndexOf("\t")));
                        }
                        else if (p.Trim().EndsWith("unauthorized"))
                        {
                            unauthorizedNum++;
                        }
                        else if (p.Trim().EndsWith("offline"))
                        {
                            offlineNum++;
                        }
                    });

                }
            }
            if(devNoList.Count == 0)
            {
                return false;
            }
            else if (devNoList.Count > 1)
            {
                return false;
            }

            // Only a single ready device reaches this point. Its serial becomes the target of
            // later -s commands, and the port forward runs with a 100-second timeout.
            _devID = devNoList[0];
            AddAdbForward(localPort, remotePort, 100);
            return true;
        }

        /// <summary>
        /// Forwards local tcp:srcPort to tcp:destPort on the device in _devID. With the defaults
        /// from IsConnectDevice this gives "-s ABC123 forward tcp:22221 tcp:22222". adb's reply is
        /// returned with surrounding CR and LF characters removed, and timeOut is in seconds.
        /// </summary>
        public static string AddAdbForward(int srcPort, int destPort, int timeOut = 100)
        {
            return ExcuteCmd(string.Format("-s {0} forward tcp:{1} tcp:{2}", _devID, srcPort, destPort), timeOut).Trim(Environment.NewLine.ToCharArray());
        }
    }

    
}
