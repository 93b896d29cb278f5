/*
 * Hashes a file's contents with MD5 while streaming it from disk. It formats the digest as 32
 * lowercase hex digits by stripping BitConverter's dashes. A missing file gives an empty string
 * instead of an exception.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace EvriVan.Help
{
    /// <summary>
    /// 文件工具
    /// </summary>
    public static class FileHelp
    {
        /// <summary>
        /// 文件的MD5（32位小写十六进制）；文件不存在时为空串
        /// </summary>
        public static string MD5EncryptFile(string path)
        {
            if (!File.Exists(path))
            {
                return string.Empty;
            }
            using (FileStream stream = File.OpenRead(path))
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
            }
        }
    }
}
