/*
 * Static helpers shared by the burn code. They build result models from an info code, copy
 * folders, resolve tool paths and hash files. They also convert integers to bytes, locate the
 * per-user data and log folders, run small string checks, and pull a JSON progress record out of a
 * log line. Every result builder looks up the message text for a code through InfoCodeDescription,
 * so a code maps to the same message in each model type.
 */
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Calrebex.BurnCollection.Core;
using Newtonsoft.Json;

namespace Calrebex.BurnCollection.Help
{
    /// <summary>
    /// Target of ParseProgressInfo; JSON properties are matched onto these public fields by name.
    /// </summary>
    public class ProgressInfo
    {
        public string Device;
        public string Status;
        public int Code;
        public string Message;
        public int Progress;
    }

    public class FunctionHelper
    {
        /// <summary>
        /// 返回信息
        /// </summary>
        public static bool ReturnMessage(int code, out BurnResultModel retMsg, bool ret = false, string errMsg = "")
        {
            // The model goes out through the parameter and the ret flag is returned unchanged, so
            // a caller can fill the message and return its result in one statement. ret defaults
            // to false.
            retMsg = new BurnResultModel()
            {
                Code = code,
                Message = InfoCodeDescription.GetCurrentInfoCodeDesc(code),
                MessageDetail = errMsg
            };
            return ret;
        }

        /// <summary>
        /// 升级返回信息
        /// </summary>
        public static bool ReturnMessage(int code, out UpgradeResultModel retMsg, bool ret = false)
        {
            retMsg = new UpgradeResultModel()
            {
                Code = code,
                Message = InfoCodeDescription.GetCurrentInfoCodeDesc(code)
            };
            return ret;
        }

        /// <summary>
        /// 返回信息
        /// </summary>
        public static CommonResultModel ReturnResult(int code, bool ret = false, string msg = "")
        {
            // Unlike ReturnMessage, the success flag travels inside the model as Success instead
            // of as the return value.
            return new CommonResultModel()
            {
                Success = ret,
                Code = code,
                Message = InfoCodeDescription.GetCurrentInfoCodeDesc(code),
                MessageDetail=msg
            };
        }
      
        /// <summary>
        /// 拷贝文件
        /// </summary>
        public static void CopyDirectoryFile(string srcDir, string destDir)
        {
            DirectoryInfo dir = new DirectoryInfo(srcDir);
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                // Only files directly under srcDir are copied, not subfolders, and a file of the
                // same name in destDir is overwritten.
                File.Copy(file.FullName, Path.Combine(destDir, file.Name), true);
            }
        }

        public static string GetToolFilePath(string rootDir, string toolEnd)
        {
            // A null or empty rootDir falls back to the folder of the executing assembly, so tool
            // paths resolve next to the program.
            if (string.IsNullOrEmpty(rootDir))
            {
                rootDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                return Path.Combine(rootDir, toolEnd);
            }
            return Path.Combine(rootDir, toolEnd);
        }

        /// <summary>
        /// MD5计算文件hash值
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <returns>返回为计算的hash值</returns>
        public static string MD5EncryptFile(string path)
        {
            byte[] dataName = File.ReadAllBytes(path); // 读取内容
            // 创建 MD5 实例，并进行计算内容的 hash
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(dataName);
            string result = "";
            foreach (var item in hash)
            {
                // Each byte becomes two lowercase hex digits, so the 16-byte MD5 hash gives a
                // 32-character string.
                result += item.ToString("x2"); // 返回 hex 格式的字符串
            }
            return result;
        }
        /// <summary>
        /// Int转Bytes
        /// </summary>
        public static byte[] IntToBytes(int value)
        {
            byte[] src = new byte[4];
            // Least significant byte first: 0x12345678 gives {0x78, 0x56, 0x34, 0x12}.
            src[3] = (byte)((value >> 24) & 0xFF);
            src[2] = (byte)((value >> 16) & 0xFF);
            src[1] = (byte)((value >> 8) & 0xFF);
            src[0] = (byte)(value & 0xFF);
            return src;
        }
        public static string GetUserDataPath()
        {
            // Roaming application data folder with Calrebex\BurnFirmware appended. GetLogPath adds
            // a log subfolder to it.
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Calrebex\\BurnFirmware";
        }
        public static string GetLogPath()
        {
            return Path.Combine(GetUserDataPath(), "log");
        }
        /// <summary>
        /// 将原目录下的文件复制至目标目录下。isOverWrite:True 为同名文件直接覆盖;False为不会覆盖同名文件
        /// </summary>
        public static void CopyDirectory(string sourcePath, string destinationPath, bool isOverWrite)
        {
            // A missing source ends the call quietly, and the destination is created as needed at
            // each level of the recursion.
            if (!Directory.Exists(sourcePath)) { return; }
            if (!Directory.Exists(destinationPath)) { Directory.CreateDirectory(destinationPath); }

            //复制文件
            foreach (string path in Directory.GetFiles(sourcePath))
            {
                FileInfo fileInfo = new FileInfo(path);
                // With isOverWrite false, an existing file of the same name makes CopyTo throw,
                // which ends the copy.
                fileInfo.CopyTo(Path.Combine(destinationPath, fileInfo.Name), isOverWrite);
            }

            //复制文件夹
            foreach (string path in Directory.GetDirectories(sourcePath))
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                CopyDirectory(path, Path.Combine(destinationPath, directoryInfo.Name), isOverWrite);
            }
        }

        /// <summary>
        /// 是否存在中文字符
        /// </summary>
        public static bool IsHasChinese(string value)
        {
            char[] vs = value.ToCharArray();
            for (int i = 0; i < value.Length; i++)
            {
                // Any character code above 127 returns true, so "abc" gives false and "a中" gives
                // true.
                if ((int)vs[i] > 127)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 获取指定字符串中间的字符
        /// </summary>
        /// <param name="source">原字符</param>
        /// <param name="startStr"></param>
        /// <param name="endStr"></param>
        /// <returns></returns>
        public static string GetSpecifiedString(string source, string startStr, string endStr)
        {
            // startStr and endStr are inserted as regex text, so their metacharacters take effect.
            // The lazy match with Singleline spans newlines, stops at the first endStr, and gives
            // an empty string when nothing matches. For example, source "key=abc;" with "key=" and
            // ";" gives "abc".
            Regex rg = new Regex("(?<=(" + startStr + "))[.\\s\\S]*?(?=(" + endStr + "))", RegexOptions.Multiline | RegexOptions.Singleline);
            return rg.Match(source).Value;
        }
        /// <summary>
        /// 判断当前文本字符是否为数字
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNumeric(string value)
        {
            // Every part is optional, so "12", "-3.5" and ".5" match, and so do "", "+" and ".".
            return Regex.IsMatch(value, @"^[+-]?\d*[.]?\d*$");
        }

        public static ProgressInfo ParseProgressInfo(string log)
        {
            try
            {
              // Finds the last closing brace in the whole string, then the last opening brace
              // before it, and parses the text between them, both braces included. For example,
              // "done {\"Progress\":40}" yields Progress 40.
              var lastRightDelimiter = log.LastIndexOf("}",log.Length - 1, log.Length);
              if (lastRightDelimiter < 0)
                  return null;
              var lastLeftDelimiter = log.LastIndexOf("{", lastRightDelimiter - 1, lastRightDelimiter);
              if(lastLeftDelimiter < 0)
                  return null;
              return JsonConvert.DeserializeObject<ProgressInfo>(log.Substring(lastLeftDelimiter, lastRightDelimiter - lastLeftDelimiter +1 ));
            }
            catch (Exception)
            {
                // A bad JSON fragment or any other exception gives null instead of throwing.
                return null;
            }
        }

        public static string GetFileVersion(string path)
        {
            try
            {
                var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);
                if (info != null)
                    return info.FileVersion;
                return "";
            }
            catch(Exception)
            {
                // Any failure while reading the version information returns an empty string.
                return "";
            }
        }
    }
}
