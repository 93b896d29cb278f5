/*
 * Appends timestamped lines to a daily log file in a CalrebexLog folder under the application's
 * base directory. The file name comes from the current date. Each line starts with the
 * GetSystemTime stamp. A shared lock serializes writers within the process, and any I/O failure is
 * swallowed.
 */
using System;
using System.IO;

namespace Calrebex.Util
{
    /// <summary>
    /// 日志：写到程序目录下 CalrebexLog/yyyy-MM-dd.log
    /// </summary>
    public static class CalrebexLogHelper
    {
        /// <summary>
        /// Guards both directory creation and the append, so lines written from different threads
        /// in this process don't interleave.
        /// </summary>
        private static readonly object locker = new object();

        public static void Write(string message)
        {
            try
            {
                lock (locker)
                {
                    string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalrebexLog");
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                        "[" + GetSystemTime() + "] " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // 写日志失败不影响通信
            }
        }

        /// <summary>
        /// 当前时间，如 2024-01-02 03:04:05.678
        /// </summary>
        public static string GetSystemTime()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }
    }
}
