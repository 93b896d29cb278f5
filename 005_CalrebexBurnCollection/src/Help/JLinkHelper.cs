/*
 * Lists the serial numbers that the commander tool prints for its --version command. It runs the
 * tool from the tools root through a hidden cmd.exe and scans the output. The parameterless
 * overload reads the root from BurnBaseInfo.ToolRootDir.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Calrebex.BurnCollection.Conf;

namespace Calrebex.BurnCollection.Help
{
    /// <summary>
    /// JLinkHelper
    /// </summary>
    public class JLinkHelper
    {
        /// <summary>
        /// GetJLinkSN
        /// </summary>
        public static string[] GetJLinkSN(string rootDir)
        {
            // A missing or empty root returns null, the same value as a failed run, while a run
            // with no matches returns an empty array.
            if (string.IsNullOrEmpty(rootDir) ||
                !Directory.Exists(rootDir))
                return null;
            Process process = null;
            string commanderPath = Path.Combine(rootDir, @"ExternalTools\efrxx\commander.exe");
            try
            {
                List<string> serials = new List<string>();
                process = new Process();
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(commanderPath);
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                // Reading stderr asynchronously drains it, so the child cannot stall on a full
                // error pipe while stdout is read to the end.
                process.BeginErrorReadLine();
                // The path is quoted for spaces. The trailing &exit closes cmd.exe once the tool
                // finishes, which is what lets ReadToEnd return.
                string cmd = "\"" + commanderPath + "\"" + " --version" + " &exit";
                process.StandardInput.WriteLine(cmd);
                process.StandardInput.AutoFlush = true;
                string output = process.StandardOutput.ReadToEnd();
                // Every "SN=" followed by digits contributes one serial; for example, "SN=123456"
                // gives "123456".
                var matchs = Regex.Matches(output, @"SN=(\d+)");
                foreach (Match m in matchs)
                {
                    serials.Add(m.Groups[1].Value);
                }
                process.WaitForExit();
                return serials.ToArray();
            }
            catch (Exception)
            {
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
        /// GetJLinkSN
        /// </summary>
        public static string[] GetJLinkSN()
        {
            return GetJLinkSN(BurnBaseInfo.ToolRootDir);
        }
    }
}
