/*
 * Prepares firmware files for three chip families by running external tools and zip extraction
 * under the tool root. GetBK3432Firmware runs two console tools in turn; each writes a file next
 * to the source, which the next step or the caller then uses. GetEC616UnzipInfo and
 * UnZipMT7682MPackage both extract a package with ZipLibraryHelper, deleting any earlier
 * extraction first. Both accept the needed files either at the top of the extracted folder or in
 * its first subfolder. Failures come back as result codes, or as false with a message, and caught
 * exceptions are folded into them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Enums;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Help
{
    public class FirmwareHelper
    {
        /// <summary>
        /// destFile stays empty unless both steps succeed. Example: C:\fw\app.bin gives
        /// C:\fw\app.tmp after the header step and C:\fw\app.tmp_crc.bin after the second step; the
        /// .tmp file is left in place.
        /// </summary>
        public static CommonResultModel GetBK3432Firmware(string srcFile, out string destFile)
        {
            var toolDir = $"{BurnBaseInfo.ToolFirstDirName}\\BK\\3432";
            destFile = "";
            
            #region 校验有效性
            if (string.IsNullOrEmpty(srcFile) || !File.Exists(srcFile))
            {
                return FunctionHelper.ReturnResult(CommonCode.NoBurnFileExist, false);
            }
            #endregion

            #region 添加bin头
            var addBinHeadFile = Path.Combine(Path.GetDirectoryName(srcFile), Path.GetFileNameWithoutExtension(srcFile) + ".tmp");

            try
            {
                // Old output is removed so that only a file produced by this run can pass the
                // existence check below.
                if (File.Exists(addBinHeadFile))
                {
                    File.Delete(addBinHeadFile);
                }

                var firmProc = new Process();
                firmProc.StartInfo.FileName = Path.Combine(BurnBaseInfo.ToolRootDir, toolDir + "\\offline_bin_add_nocrc_head.exe");
                firmProc.StartInfo.Arguments = $"\"{srcFile}\"";
                firmProc.StartInfo.WorkingDirectory = Path.GetDirectoryName(firmProc.StartInfo.FileName);
                firmProc.StartInfo.UseShellExecute = false;
                firmProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                firmProc.StartInfo.CreateNoWindow = true;
                firmProc.StartInfo.RedirectStandardInput = true;
                firmProc.StartInfo.RedirectStandardOutput = true;
                firmProc.StartInfo.RedirectStandardError = true;
                firmProc.Start();
                firmProc.BeginErrorReadLine();
                // Reading all of standard output before WaitForExit keeps the tool from blocking
                // on a full output pipe; the text becomes the failure detail.
                var output = firmProc.StandardOutput.ReadToEnd();
                firmProc.WaitForExit();
                firmProc.Close();

                // Success is judged only by whether the expected file appeared, not by the tool's
                // exit code.
                if (!File.Exists(addBinHeadFile))
                {
                    return FunctionHelper.ReturnResult(SerialPortCode.AddHeadFailed, false, output);
                }
            }
            catch (Exception ex)
            {
                return FunctionHelper.ReturnResult(CommonCode.CreateBurnFirmwareAbnormal, false, ex.ToString());
            }
            #endregion

            #region 添加bin crc
            var addHeadAndCRCbinFile = Path.Combine(Path.GetDirectoryName(srcFile), Path.GetFileNameWithoutExtension(srcFile) + ".tmp_crc.bin");

            try
            {
                if (File.Exists(addHeadAndCRCbinFile))
                {
                    File.Delete(addHeadAndCRCbinFile);
                }

                var firmProc = new Process();
                firmProc.StartInfo.FileName = Path.Combine(BurnBaseInfo.ToolRootDir, toolDir + "\\encrypt.exe");
                // The headered .tmp file from the first step is the input here, followed by the
                // extra argument 0.
                firmProc.StartInfo.Arguments = $"\"{addBinHeadFile}\" 0";
                firmProc.StartInfo.WorkingDirectory = Path.GetDirectoryName(firmProc.StartInfo.FileName);
                firmProc.StartInfo.UseShellExecute = false;
                firmProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                firmProc.StartInfo.CreateNoWindow = true;
                firmProc.StartInfo.RedirectStandardInput = true;
                firmProc.StartInfo.RedirectStandardOutput = true;
                firmProc.StartInfo.RedirectStandardError = true;
                firmProc.Start();
                firmProc.BeginErrorReadLine();
                var output = firmProc.StandardOutput.ReadToEnd();
                firmProc.WaitForExit();
                firmProc.Close();

                if (!File.Exists(addHeadAndCRCbinFile))
                {
                    return FunctionHelper.ReturnResult(SerialPortCode.AddCrcFailed, false, output);
                }

                destFile = addHeadAndCRCbinFile;
                return FunctionHelper.ReturnResult(SerialPortCode.CreateFirmwareSuccess, true);
            }
            catch (Exception ex)
            {
                return FunctionHelper.ReturnResult(CommonCode.CreateBurnFirmwareAbnormal, false, ex.ToString());
            }
            #endregion
        }

        /// <summary>
        /// Extracts into an EC616Firmware folder under destDir, or under the zip's own folder when
        /// destDir is empty. It succeeds only when exactly two matching files are found, at the top
        /// level or in the first subfolder. If extraction fails, FrimwareList stays null; any
        /// exception is swallowed and Success stays false.
        /// </summary>
        public static UnzipResultModel GetEC616UnzipInfo(string filePath, string destDir = "")
        {
            var result = new UnzipResultModel();
            
            try
            {
                #region 解压zip
                var unzipDir = string.IsNullOrEmpty(destDir) ? Path.GetDirectoryName(filePath) : destDir;
                unzipDir = Path.Combine(unzipDir, "EC616Firmware");

                // Deleting first keeps files from an earlier package out of the search.
                if (Directory.Exists(unzipDir))
                {
                    Directory.Delete(unzipDir, true);
                }
                
                if (!new ZipLibraryHelper().UnZipFile(filePath, unzipDir) || !Directory.Exists(unzipDir))
                {
                    return result;
                }
                #endregion

                #region 校验文件
                result.FrimwareList = GetEC616FirmwareInfo(unzipDir);

                if (result.FrimwareList.Count == 2)
                {
                    result.Success = true;
                    return result;
                }

                // Cleared so that, when there is no subfolder, the caller gets an empty list
                // rather than a partial one.
                result.FrimwareList.Clear();

                var unzipDir1 = Directory.GetDirectories(unzipDir);
                if (unzipDir1 == null || unzipDir1.Length == 0)
                {
                    return result;
                }

                // Only the first folder that Directory.GetDirectories returns is checked.
                result.FrimwareList = GetEC616FirmwareInfo(unzipDir1[0]);
                if (result.FrimwareList.Count == 2)
                {
                    result.Success = true;
                }
                else
                {
                    result.FrimwareList.Clear();
                }
                #endregion
            }
            catch (Exception ex)
            {
            }

            return result;
        }

        /// <summary>
        /// Removes every .cfg file from the MT7682M tool folder, and every .bin whose full path
        /// does not contain MTK_AllInOne_DA, then extracts the package into that folder. A missing
        /// folder or any exception returns false with errMsg set.
        /// </summary>
        public static bool UnZipMT7682MPackage(string srcFile, out string errMsg)
        {
            try
            {
                var toolDir = Path.Combine(BurnBaseInfo.ToolRootDir, BurnBaseInfo.ToolFirstDirName + "\\MT7682M");

                if (!Directory.Exists(toolDir))
                {
                    errMsg = $"目录[{toolDir}]不存在";
                    return false;
                }

                // 删除cfg文件
                var files = Directory.GetFiles(toolDir);
                foreach (var item in files)
                {
                    if (Path.GetExtension(item).ToLower() == ".cfg")
                    {
                        File.Delete(item);
                    }
                    else if (Path.GetExtension(item).ToLower() == ".bin" && !item.Contains("MTK_AllInOne_DA"))
                    {
                        File.Delete(item);
                    }
                }

                return UnZipFirmwarePackage(srcFile, toolDir, out errMsg);
            }
            catch (Exception ex)
            {
                errMsg = $"解压固件包到指定目录失败：{ex}";
            }

            return false;
        }

        static bool UnZipFirmwarePackage(string srcFile, string toolDir, out string errMsg)
        {
            errMsg = "";

            #region 参数预检
            if (!File.Exists(srcFile))
            {
                errMsg = $"文件[{srcFile}]不存在";
                return false;
            }

            if (!Directory.Exists(toolDir))
            {
                errMsg = $"目录[{toolDir}]不存在";
                return false;
            }
            #endregion

            #region 解压缩到指定目录
            var unZipDir = Path.Combine(toolDir, "unzip");

            if (Directory.Exists(unZipDir))
            {
                Directory.Delete(unZipDir, true);
            }

            if (!new ZipLibraryHelper().UnZipFile(srcFile, unZipDir) || !Directory.Exists(unZipDir))
            {
                errMsg = "解压失败";
                return false;
            }

            var filesInfo = Directory.GetFiles(unZipDir);
            // The extension test ignores case.
            if (!filesInfo.Any(f => Path.GetExtension(f).ToLower() == ".cfg"))
            {
                var directoryInfo = Directory.GetDirectories(unZipDir);
                if (directoryInfo == null || directoryInfo.Length == 0)
                {
                    errMsg = "压缩包目录错误";
                    return false;
                }

                filesInfo = Directory.GetFiles(directoryInfo[0]);
                if (!filesInfo.Any(f => Path.GetExtension(f).ToLower() == ".cfg"))
                {
                    errMsg = "烧录配置文件不存在";
                    return false;
                }
            }
            #endregion

            #region 复制文件
            foreach (var item in filesInfo)
            {
                File.Copy(item, Path.Combine(toolDir, Path.GetFileName(item)), true);
            }
            #endregion

            return true;
        }

        /// <summary>
        /// Collects at most two files whose names start with bootloader or ec616 (case-sensitive),
        /// in the order Directory.GetFiles returns them. Bootloader files get BootLoaderFirmware,
        /// and ec616 files keep FirmType's default value.
        /// </summary>
        static List<UnzipFrimwareInfo> GetEC616FirmwareInfo(string path)
        {
            var result = new List<UnzipFrimwareInfo>();

            var info = Directory.GetFiles(path);

            var index = 0;
            foreach (var item in info)
            {
                #region 校验所需固件
                if (Path.GetFileName(item).IndexOf("bootloader") == 0)
                {
                    result.Add(new UnzipFrimwareInfo
                    {
                        FilePath = item,
                        FirmType = FirmwareType.BootLoaderFirmware
                    });

                    index++;
                }
                else if (Path.GetFileName(item).IndexOf("ec616") == 0)
                {
                    result.Add(new UnzipFrimwareInfo
                    {
                        FilePath = item
                    });

                    index++;
                }

                if (index == 2)
                {
                    break;
                }
                #endregion
            }

            return result;
        }
    }
}
