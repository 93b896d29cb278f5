/*
 * Detects EVK burner slots and drives the external EvkMonitor tool to write one firmware image to
 * them, reporting each outcome as a CommonResultModel code. IsEvkMonitor has to run first: it
 * gives up when the tcdb probe answers true, and otherwise fills the shared static slot list
 * through GetEvkMonitorList. WriteFirmwareToEvk needs that list. It stages the image with
 * CopyBurnFile, runs EvkMonitor.exe through cmd.exe, and reads the tool's output line by line to
 * mark slots usable, raise WriteEvkMessageEvent, or stop at the first error marker.
 * GetEvkMonitorId reads the same list, so its answer reflects the most recent write.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Core;
using Calrebex.BurnCollection.Event;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Help
{
    public class EvkHelper
    {
        /// <summary>
        /// 默认文件夹路径
        /// </summary>
        static readonly string defaultDir = $"ExternalTools\\EvkMonitor\\platform";

        /// <summary>
        /// Evk端口集合
        /// </summary>
        static List<EvkMonitorInfoModel> evkMonitorInfoList = null;

        /// <summary>
        /// 写入烧录器事件信息
        /// </summary>
        public static event MessageEventHandler WriteEvkMessageEvent;

        #region 外部方法
        /// <summary>
        /// Returns true only when the directory exists, the tcdb probe answers false, and at least
        /// one of the 24 slots is present. The slot list is rebuilt only in that last step, so an
        /// earlier false leaves any previous list as it was.
        /// </summary>
        public static bool IsEvkMonitor(string rootDir)
        {
            #region 参数检查
            if (string.IsNullOrEmpty(rootDir) || !Directory.Exists(rootDir))
            {
                return false;
            }
            #endregion

            #region 检查烧写器是否使用tcdb
            // A true from the probe means the setup writes through tcdb, so EVK detection is
            // skipped and no slot list is built.
            if (IsUseTcdb(Path.Combine(rootDir, "ExternalTools\\tlsr82xx\\tcdb.exe")))
            {
                return false;
            }
            #endregion

            #region 检查脚本是否正常
            return GetEvkMonitorList();
            #endregion
        }

        public static bool IsEvkMonitor()
        {
            // Uses the globally configured tool root.
            return IsEvkMonitor(BurnBaseInfo.ToolRootDir);
        }

        public static string[] GetEvkMonitorId()
        {
            // Returns null before detection has run.
            if (evkMonitorInfoList == null || evkMonitorInfoList.Count <= 0)
            {
                return null;
            }

            // Detection leaves IsCanUse false, so this is empty until a write has run. Example: if
            // slots 1 and 4 are present and only 4 reported a reboot in the last write, the result
            // is ["4"].
            return evkMonitorInfoList.Where(p => p.IsExist && p.IsCanUse).Select(p => p.Id.ToString()).ToArray();
        }

        /// <summary>
        /// Needs a slot list from IsEvkMonitor. The result is the first error marker seen in the
        /// tool output; failing that, any present slot that did not report a reboot; otherwise
        /// success. Any exception, including one from CopyBurnFile or from parsing a slot id,
        /// becomes WriteEvkAbnormal with the exception text.
        /// </summary>
        public static CommonResultModel WriteFirmwareToEvk(string firmwareChip, string protocolType, string firmPath, string rootDir)
        {
            var result = new CommonResultModel();

            #region 检测端口有效
            if (evkMonitorInfoList == null || evkMonitorInfoList.Count <= 0)
            {
                return FunctionHelper.ReturnResult(EvkCode.NoEvkIdList, false);
            }
            #endregion

            Process process = null;
            try
            {
                #region 检查文件及参数是否有效
                if (!File.Exists(firmPath))
                {
                    return FunctionHelper.ReturnResult(CommonCode.NoBurnFileExist, false);
                }
                #endregion

                #region 文件拷贝
                // Throws on a null chip name or on IO errors; the catch below turns these into
                // WriteEvkAbnormal.
                CopyBurnFile(firmwareChip, protocolType, firmPath, rootDir);
                #endregion

                #region 写入
                // Because the flags are cleared before the tool starts, a run that ends in an
                // error or exception leaves every slot unusable for GetEvkMonitorId.
                evkMonitorInfoList.ForEach(o => o.IsCanUse = false);
                process = new Process();
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                // No ErrorDataReceived handler is attached; reading asynchronously still drains
                // standard error, so the child cannot stall on a full error pipe while standard
                // output is read here.
                process.BeginErrorReadLine();
                // The trailing &exit makes cmd.exe quit once the tool returns, which closes
                // standard output and ends the read loop below.
                var cmdStr = $"\"{Path.Combine(rootDir, "ExternalTools\\EvkMonitor\\EvkMonitor.exe")}\" -download_tls false  -button down  -gui off &exit";
                process.StandardInput.WriteLine(cmdStr);
                // Setting AutoFlush to true flushes the line already written, and that is what
                // actually sends the command.
                process.StandardInput.AutoFlush = true;

                var output = "";
                var errorCode = -1;
                var errorMsg = "";
                // Lines are tested in order with case-sensitive substring checks. The first of the
                // four error markers found stops reading, and errorMsg then holds that line.
                while (!process.StandardOutput.EndOfStream)
                {
                    output = process.StandardOutput.ReadLine();

                    if (output != null)
                    {
                        errorMsg = output;

                        if (output.Contains("Not Found"))
                        {
                            errorCode = EvkCode.NotFindDevice;
                            break;
                        }
                        else if (output.Contains("NO Usb Device"))
                        {
                            errorCode = EvkCode.NotFindUsb;
                            break;
                        }
                        else if (output.Contains("error"))
                        {
                            errorCode = EvkCode.WriteEvkError;
                            break;
                        }
                        else if (output.Contains("Failed"))
                        {
                            errorCode = EvkCode.WriteEvkFailed;
                            break;
                        }
                        else if (output.Contains("Reboot EVK"))
                        {
                            // This test must come before the plain EVK case, because a reboot line
                            // also contains EVK. The digits left after stripping every non-digit
                            // are the slot id, so "Reboot EVK 5" marks slot 5 usable. A line with
                            // no digits makes int.Parse throw, which ends in WriteEvkAbnormal; an
                            // id that matches no slot changes nothing.
                            var evkInfo = evkMonitorInfoList.FirstOrDefault(a => a.Id == int.Parse(Regex.Replace(output, @"[^0-9]+", "")));

                            if (evkInfo != null)
                            {
                                evkInfo.IsCanUse = true;
                            }
                            continue;
                        }
                        else if (output.Contains("EVK"))
                        {
                            // Only the line's digits are passed on, as the ID in the event
                            // message; no slot flag changes.
                            SendWriteEvkMessage(Regex.Replace(output, @"[^0-9]+", ""));
                        }
                    }
                }

                // -1 means no error marker was seen.
                if (errorCode != -1)
                {
                    return FunctionHelper.ReturnResult(errorCode, false, errorMsg);
                }

                // IsCanUse is cleared before each write, so only slots that reported in this run
                // count as usable.
                var errorArray = evkMonitorInfoList.Where(o => !o.IsCanUse && o.IsExist).Select(o => o.Id.ToString()).ToArray();

                // Example: with slots 0, 2 and 7 present and only 0 rebooted, the message lists
                // 2,7.
                if (errorArray.Length > 0)
                {
                    return FunctionHelper.ReturnResult(EvkCode.ExistEvkWriteFailedPort, false, $"写入失败端口：{String.Join(",", errorArray)}");
                }

                return FunctionHelper.ReturnResult(EvkCode.WriteEvkSuccess, true);
                #endregion
            }
            catch (Exception ex)
            {
                return FunctionHelper.ReturnResult(EvkCode.WriteEvkAbnormal, false, $"固件[{firmPath}]灌入烧录器异常：{ex.ToString()}");
            }
            finally
            {
                // Runs on every return path once the process exists, including the early returns
                // inside the try.
                process?.Close();
                process?.Dispose();
            }
        }

        public static CommonResultModel WriteFirmwareToEvk(string firmwareChip, string protocolType, string firmPath)
        {
            // Uses the globally configured tool root.
            return WriteFirmwareToEvk(firmwareChip, protocolType, firmPath, BurnBaseInfo.ToolRootDir);
        }
        #endregion

        #region 内部方法
        /// <summary>
        /// 获取Id集合
        /// </summary>
        /// <returns></returns>
        static bool GetEvkMonitorList()
        {
            #region 构建Id集合
            if (evkMonitorInfoList == null)
            {
                evkMonitorInfoList = new List<EvkMonitorInfoModel>();
            }
            else
            {
                evkMonitorInfoList.Clear();
            }

            //共记录24个Id
            for (int i = 0; i < 24; i++)
            {
                // Slots 0 to 23 are each queried. A nonzero return from TlUsb2_11.GetEvk marks the
                // slot present, and IsCanUse starts false.
                var data = TlUsb2_11.GetEvk(i);

                var model = new EvkMonitorInfoModel
                {
                    Id = i,
                    IsExist = data != 0
                };

                evkMonitorInfoList.Add(model);
            }
            #endregion

            // True when at least one slot is present.
            return evkMonitorInfoList.FindAll(item => item.IsExist).Any();
        }

        /// <summary>
        /// 检测tcdb，用来判断目前写入工具使用的是新空封还是旧空封
        /// </summary>
        /// <param name="path">tcdb程序路径</param>
        /// <returns>true为使用tcdb写入,false为不使用tcdb写入</returns>
        static bool IsUseTcdb(string path)
        {
            Process process = null;

            try
            {
                var lineInfo = new List<string>();

                process = new Process();
                process.StartInfo.FileName = "cmd.exe";
                // Runs in tcdb's own folder.
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(path);
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                process.BeginErrorReadLine();

                //写入检查脚本命令
                var cmdStr = $"\"{path}\" sws &exit";
                // With &exit, cmd.exe quits after tcdb returns, so EndOfStream is eventually
                // reached.
                process.StandardInput.WriteLine(cmdStr);
                process.StandardInput.AutoFlush = true;

                // Stops at the first line carrying one of the listed markers, which answers true.
                // "Total Time: 0 ms" or the end of output answers false. The "No" test matches any
                // line containing that case-sensitive text.
                while (true)
                {
                    if (!process.StandardOutput.EndOfStream)
                    {
                        var line = process.StandardOutput.ReadLine();
                        if (!string.IsNullOrEmpty(line))
                        {
                            if (line.Contains("Not Found"))
                            {
                                return true;
                            }
                            else if (line.Contains("Slave MCU Reset Failed"))
                            {
                                return true;
                            }
                            else if (line.Contains("Slave MCU Reset"))
                            {
                                return true;
                            }
                            else if (line.Contains("Swire OK"))
                            {
                                return true;
                            }
                            else if (line.Contains("No"))
                            {
                                return true;
                            }
                            else if (line.Contains("Total Time: 0 ms"))
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                process?.Close();
                process?.Dispose();
            }

            // Reached only after a caught exception, so a probe that fails counts as not using
            // tcdb.
            return false;
        }

        static void CopyBurnFile(string firmwareChip, string protocolType, string firmPath, string rootDir)
        {
            #region 删除并创建烧录目录
            // The default folder is deleted and recreated so that no files from a previous chip
            // remain in it.
            var defaultPath = Path.Combine(rootDir, defaultDir, "default");

            if (Directory.Exists(defaultPath))
            {
                Directory.Delete(defaultPath, true);
            }

            Directory.CreateDirectory(defaultPath);
            #endregion

            #region 获取boot1上携带的平台信息
            var platformDir = "";
            // Matching uses the lowercased chip name. tlsr8258 is tested before tlsr825 because
            // the shorter text also matches it, and any chip not matched falls to chip_tlsr8267.
            // protocolType is read only for tlsr8266 and must be non-null there.
            var chip = firmwareChip.ToLower();
            if (chip.Contains($"tlsr8258"))
            {
                platformDir = Path.Combine(rootDir, defaultDir, "chip_tlsr8258-zg");
            }
            else if (chip.Contains($"tlsr825"))// TLSR8252/8251
            {
                platformDir = Path.Combine(rootDir, defaultDir, "chip_tlsr825x");
            }
            else if (chip.Contains($"tlsr8266"))// TLSR8266
            {
                if (protocolType.ToLower() == "mesh")
                {
                    platformDir = Path.Combine(rootDir, defaultDir, "chip_8266_mesh");
                }
                else
                {
                    platformDir = Path.Combine(rootDir, defaultDir, "chip_8266_ble");
                }
            }
            else
            {
                platformDir = Path.Combine(rootDir, defaultDir, "chip_tlsr8267");
            }
            #endregion

            #region 将当前boot文件拷贝到烧录平台（统一名称使用boot1.bin）
            var boot1Path = Path.Combine(platformDir, "boot1.bin");
            // The firmware is written into the platform folder as boot1.bin, replacing the copy
            // there; the copy is skipped when MD5EncryptFile gives the same value for both files.
            if (!File.Exists(boot1Path) || FunctionHelper.MD5EncryptFile(firmPath) != FunctionHelper.MD5EncryptFile(boot1Path))
            {
                //目前只支持boot1.bin为文件名
                File.Copy(firmPath, boot1Path, true);
            }
            #endregion

            #region 文件拷贝至烧录目录
            // Copies the whole platform folder, including boot1.bin, into the rebuilt default
            // folder.
            FunctionHelper.CopyDirectory(platformDir, defaultPath, true);
            #endregion
        }

        static void SendWriteEvkMessage(string Id)
        {
            // Does nothing when no handler is subscribed.
            if (WriteEvkMessageEvent == null)
            {
                return;
            }

            var eventArgs= new MessageEventArgs();

            eventArgs.Code = EvkCode.WriteFirmwareToEvk;
            eventArgs.Message = $"{InfoCodeDescription.GetCurrentInfoCodeDesc(eventArgs.Code)}\r\nID = {Id}";

            WriteEvkMessageEvent(null, eventArgs);
        }
        #endregion
    }
}
