/*
 * Sets one key in an INI file by rewriting the whole file as text. It reads all lines and finds
 * the section header case-insensitively. It then replaces the key's line, or inserts the key after
 * the section's last non-blank line, or appends a new section at the end. Every change writes the
 * file back in the system default encoding. Any exception gives 0 instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Calrebex.BurnCollection.Help
{
    /// <summary>
    /// INI文件帮助类
    /// </summary>
    public static class INIFileHelper
    {
        /// <summary>
        /// 写入INI文件（节或键不存在时新建）
        /// </summary>
        /// <param name="section">节</param>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        /// <param name="iniPath">INI文件路径</param>
        /// <returns>0-失败，非0-成功</returns>
        public static long Write(string section, string key, string value, string iniPath)
        {
            try
            {
                // A missing file starts as an empty list, so the first write creates the file with
                // just this section and key.
                List<string> lines = File.Exists(iniPath) ? new List<string>(File.ReadAllLines(iniPath, Encoding.Default)) : new List<string>();
                int sectionIndex = lines.FindIndex(l => l.Trim().Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase));
                if (sectionIndex < 0)
                {
                    lines.Add("[" + section + "]");
                    lines.Add(key + "=" + value);
                    File.WriteAllLines(iniPath, lines, Encoding.Default);
                    return 1;
                }

                int insertIndex = sectionIndex + 1;
                // The scan stops at the next line starting with '[', so keys of later sections are
                // never matched.
                for (int i = sectionIndex + 1; i < lines.Count && !lines[i].Trim().StartsWith("["); i++)
                {
                    string line = lines[i].Trim();
                    if (line.Length > 0)
                    {
                        // Tracking the last non-blank line puts a new key right under the existing
                        // entries, not after trailing blanks. For example, header at 0, key at 1
                        // and blank at 2 gives insertIndex 2.
                        insertIndex = i + 1;
                    }
                    int eq = line.IndexOf('=');
                    // eq > 0 skips lines with no '=' or an empty name. The name is compared
                    // trimmed and case-insensitively, but the line is rewritten with the caller's
                    // casing of key.
                    if (eq > 0 && line.Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        lines[i] = key + "=" + value;
                        File.WriteAllLines(iniPath, lines, Encoding.Default);
                        return 1;
                    }
                }
                lines.Insert(insertIndex, key + "=" + value);
                File.WriteAllLines(iniPath, lines, Encoding.Default);
                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
