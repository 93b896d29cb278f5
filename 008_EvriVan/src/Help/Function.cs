/*
 * Shared helpers: a resource text lookup that falls back to the key, a file reader that reports
 * status as an integer code, and an int-to-bytes conversion.
 */
using System;
using System.IO;

namespace EvriVan.Help
{
    /// <summary>
    /// 公共方法
    /// </summary>
    public static partial class Function
    {
        /// <summary>
        /// 取当前语言资源字典中的文本；没有该键（或没有界面）时返回键本身
        /// </summary>
        public static string GetThemeDictionarytostring(string key)
        {
            // With no running Application, or a resource that is missing or not a string, the
            // as-cast gives null and the key itself is returned.
            return System.Windows.Application.Current?.TryFindResource(key) as string ?? key;
        }

        /// <summary>
        /// 读文件到字节数组（替换data）。0：成功，-1：文件不存在，-2：读取失败
        /// </summary>
        public static int ReadFileToByteArray(string path, ref byte[] data)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return -1;
            }
            try
            {
                // data is replaced only on success, so after -1 or -2 the caller's array still
                // holds whatever it had before.
                data = File.ReadAllBytes(path);
                return 0;
            }
            catch (Exception)
            {
                return -2;
            }
        }

        /// <summary>
        /// int转4字节（低字节在前）
        /// </summary>
        public static byte[] IntToBytes(int value)
        {
            // BitConverter follows machine byte order, so the low-byte-first layout holds on
            // little-endian hosts.
            return BitConverter.GetBytes(value);
        }
    }
}
