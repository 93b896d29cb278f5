/*
 * Burns firmware onto a module through an external flash tool over a serial port. BurnFirmware
 * copies the tool, agentboot.bin and config.ini into a folder named after the port. It then finds
 * the bootloader and production images, either by unzipping one package in UnZipFile or from a
 * typed list, and writes the baud rate and both image paths into that config.ini. Control then
 * passes to StartBurn or StartBurnWithNoErase, which run the tool once per step through
 * CallBurnTool. Its stderr handler updates the shared progress, isBurnBottom and errorMsg fields,
 * which SendBurnProgress and GetErrorCode read, and it matches tool output against prdFile, so
 * bootFile and prdFile must be set before the burn steps start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Enums;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.SerialPort
{

    /// <summary>
    /// Per-run state lives in instance fields that each CallBurnTool run resets, so overlapping
    /// burns on one instance would share them.
    /// </summary>
    public class ECBurn : SpecifiedBurnBase
    {

        /// <summary>
        /// Last progress value sent within the current step; the line-count overload compares
        /// against it to skip repeats, and the production-phase handler stores absolute values in
        /// it.
        /// </summary>
        private int progress = 0;
        /// <summary>
        /// Last stderr line seen from the tool's failure marker onward; GetErrorCode maps it to a
        /// specific error code.
        /// </summary>
        private string errorMsg = "";
        /// <summary>
        /// Stays true until the burn step's output names the production image; after a failed burn
        /// it selects between the bottom-firmware and production-area error codes.
        /// </summary>
        private bool isBurnBottom = true;
        /// <summary>
        /// Production and bootloader image paths, filled by UnZipFile or from the firmware list,
        /// written into config.ini and, for prdFile, matched against tool output.
        /// </summary>
        private string prdFile = "";
        private string bootFile = "";

        /// <summary>
        /// 配置烧录参数值
        /// </summary>
        public override bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            // Resolves the tool executable under the tool root; its folder also supplies the
            // agentboot.bin and config.ini copied below.
            string toolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.ECTool);

            if (!IsInputParasCorrect(portName, toolPath, firmwareList, out retMsg))
            {
                return false;
            }

            // Each port gets its own working folder, e.g. port COM3 gives Port-COM3 beside the
            // tool, so each port's config.ini and tool copy are kept apart.
            string destTempPath = Path.Combine(Path.GetDirectoryName(toolPath), "Port-" + portName);

            if (!Directory.Exists(destTempPath))
            {
                Directory.CreateDirectory(destTempPath);
            }

            // A single entry is treated as a zip holding both images; any other count expects
            // separately listed images.
            if (firmwareList.Count == 1)
            {
                //解压固件压缩包
                if (!UnZipFile(firmwareList[0].FilePath, destTempPath, out retMsg))
                {
                    return false;
                }
            }
            else
            {
                //指定固件bin
                bootFile = prdFile = "";
                // Bootloader-typed entries set bootFile and every other type sets prdFile; when a
                // kind repeats, the last entry of that kind wins.
                foreach (var item in firmwareList)
                {
                    if (item.FirmType == FirmwareType.BootLoaderFirmware)
                    {
                        bootFile = item.FilePath;
                    }
                    else
                    {
                        prdFile = item.FilePath;
                    }
                }


                //验证固件个数
                if (string.IsNullOrEmpty(bootFile) || string.IsNullOrEmpty(prdFile))
                {
                    // Both images are required, even when the list holds more than two entries.
                    return ReturnMessage(CommonCode.FirmwareNumError, out retMsg);
                }
            }

            //固件烧录处理
            File.Copy(toolPath, Path.Combine(destTempPath, "FlashToolCLI.exe"), true);
            // The three copies overwrite whatever an earlier run left in this port folder.
            File.Copy(Path.Combine(Path.GetDirectoryName(toolPath), "agentboot.bin"), Path.Combine(destTempPath, "agentboot.bin"), true);
            File.Copy(Path.Combine(Path.GetDirectoryName(toolPath), "config.ini"), Path.Combine(destTempPath, "config.ini"), true);
            //修改烧录波特率      921600/1000000
            int newBaudRate = baudRate <= 0 ? 921600 : baudRate;
            // A non-positive baud rate falls back to 921600, and anything above 3000000 is
            // clamped, e.g. 4000000 becomes 3000000.
            if (newBaudRate > 3000000)
            {
                newBaudRate = 3000000;
            }

            // A return of 0 from INIFileHelper.Write is treated as failure; the baud and both
            // image paths go into the port folder's config.ini.
            if (INIFileHelper.Write("config", "agbaud", $"{newBaudRate}", Path.Combine(destTempPath, "config.ini")) == 0)
            {
                return ReturnMessage(CommonCode.WirteIniFailed, out retMsg, false, $"波特率配置时，修改{Path.Combine(destTempPath, "config.ini")}失败");
            }

            //写入底部固件路径
            if (INIFileHelper.Write("bootloader", "blpath", bootFile, Path.Combine(destTempPath, "config.ini")) == 0)
            {
                return ReturnMessage(CommonCode.WirteIniFailed, out retMsg, false, $"底部固件配置时，修改{Path.Combine(destTempPath, "config.ini")}失败");
            }

            //写入激生产固件路径
            if (INIFileHelper.Write("system", "syspath", prdFile, Path.Combine(destTempPath, "config.ini")) == 0)
            {
                return ReturnMessage(CommonCode.WirteIniFailed, out retMsg, false, $"生成固件配置时，修改{Path.Combine(destTempPath, "config.ini")}失败");
            }

            // Only the first entry's IsNeedFormat decides whether the erase, calibration and
            // backup steps run.
            if (firmwareList[0].IsNeedFormat == false)
            {
                return StartBurnWithNoErase(portName, Path.Combine(destTempPath, "FlashToolCLI.exe"), out retMsg);
            }
            return StartBurn(portName, Path.Combine(destTempPath, "FlashToolCLI.exe"), out retMsg);
        }

        /// <summary>
        /// 重写父类的烧写方法
        /// </summary>
        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            // Uses the configured tool root and folds the bool and detail into the base result
            // type.
            bool result = BurnFirmware(portName, baudRate, firmwareList, BurnBaseInfo.ToolRootDir, out BurnResultModel retMsg);
            return ReturnResult(result, retMsg);
        }


        /// <summary>
        /// 烧录处理
        /// </summary>
        private bool StartBurn(string portName, string toolPath, out BurnResultModel retMsg)
        {
            //擦除Flash,并校验是否完成
            SendBurnMessage(CommonCode.StartErase);
            // The first command of a sequence has no --skipconnect, while every later step passes
            // --skipconnect 1; the erase covers the range given by the two hex arguments.
            string cmd = $"--port=\"{portName}\" flasherase 0x0 0x400000";
            if (!CallBurnTool(BurnStep.Erase, cmd, toolPath))
            {
                return ReturnMessage(GetErrorCode(CommonCode.EraseFailed), out retMsg);
            }
            SendBurnMessage(CommonCode.EraseSuccessfully);
            // After a step succeeds, the end of its progress band is sent here; within a step
            // CallBurnTool only reports values below that end. The bands are erase 0–10, burn
            // 10–85, calibration 85–91, backup 91–97 and reset 97–100.
            SendBurnProgress(10);
            Thread.Sleep(10);

            //开始烧录底部固件
            SendBurnMessage(CommonCode.StartBurnBottomFirmware);
            cmd = $"--skipconnect 1 --port=\"{portName}\" burn";
            // One tool run burns both the bootloader and production images; CallBurnTool watches
            // its output to tell which one is being written.
            if (!CallBurnTool(BurnStep.BootAndSystem, cmd, toolPath))
            {
                // If isBurnBottom is still true, the production image was never announced, so the
                // failure is reported against the bottom firmware.
                if (isBurnBottom)
                {
                    return ReturnMessage(GetErrorCode(CommonCode.BurnBottomFirmwareFailed), out retMsg);
                }
                else
                {
                    return ReturnMessage(GetErrorCode(CommonCode.BurnProductionAreaFailed), out retMsg);
                }
            }
            SendBurnMessage(CommonCode.BurnProductionAreaSuccessfully);
            SendBurnProgress(85);
            Thread.Sleep(10);


            //烧录校准文件
            SendBurnMessage(CommonCode.StartBurnCalibrationFile);
            // The calibration file and its backup (flexfile0 and flexfile1) are separate burnone
            // runs, each with its own progress band and failure code.
            cmd = $"--skipconnect 1 --port=\"{portName}\" burnone flexfile0";
            if (!CallBurnTool(BurnStep.CalibrationFile, cmd, toolPath))
            {
                return ReturnMessage(GetErrorCode(CommonCode.BurnCalibrationFileFailed), out retMsg);
            }
            SendBurnMessage(CommonCode.BurnCalibrationFileSuccessfully);
            SendBurnProgress(91);
            Thread.Sleep(10);


            //烧录校准备份文件
            SendBurnMessage(CommonCode.StartBackupCalibrationFile);
            cmd = $"--skipconnect 1 --port=\"{portName}\" burnone flexfile1";
            if (!CallBurnTool(BurnStep.BackupCalibrationFile, cmd, toolPath))
            {
                return ReturnMessage(GetErrorCode(CommonCode.BackupCalibrationFileFailed), out retMsg);
            }
            SendBurnMessage(CommonCode.BackupCalibrationFileSuccessfully);
            SendBurnProgress(97);
            Thread.Sleep(10);



            //重启设备
            SendBurnMessage(CommonCode.ResetDevice);
            cmd = $"--skipconnect 1 --port=\"{portName}\" sysreset";
            if (!CallBurnTool(BurnStep.Reset, cmd, toolPath))
            {
                return ReturnMessage(GetErrorCode(CommonCode.ResetDeviceFailed), out retMsg);
            }
            SendBurnProgress(100);

            return ReturnMessage(CommonCode.BurnedSuccessfully, out retMsg, true);
        }

        /// <summary>
        /// Runs when no format is requested: it skips the erase and calibration steps, so the burn
        /// command is the first one and carries no --skipconnect, and progress goes from the burn
        /// step straight to 100 after the reset.
        /// </summary>
        private bool StartBurnWithNoErase(string portName, string toolPath, out BurnResultModel retMsg)
        {
            //开始烧录底部固件
            SendBurnMessage(CommonCode.StartBurnBottomFirmware);
            string cmd = $"--port=\"{portName}\" burn";
            if (!CallBurnTool(BurnStep.BootAndSystem, cmd, toolPath))
            {
                if (isBurnBottom)
                {
                    return ReturnMessage(GetErrorCode(CommonCode.BurnBottomFirmwareFailed), out retMsg);
                }
                else
                {
                    return ReturnMessage(GetErrorCode(CommonCode.BurnProductionAreaFailed), out retMsg);
                }
            }

            //重启设备
            SendBurnMessage(CommonCode.ResetDevice);
            cmd = $"--skipconnect 1 --port=\"{portName}\" sysreset";
            if (!CallBurnTool(BurnStep.Reset, cmd, toolPath))
            {
                return ReturnMessage(GetErrorCode(CommonCode.ResetDeviceFailed), out retMsg);
            }
            SendBurnProgress(100);

            return ReturnMessage(CommonCode.BurnedSuccessfully, out retMsg, true);
        }

        /// <summary>
        /// 调用烧录工具
        /// </summary>
        private bool CallBurnTool(BurnStep step, string cmd, string toolPath)
        {
            // Runs the tool once with the given arguments and blocks until it exits; success
            // depends only on seeing the step's success marker on stderr, not on the exit code.
            Process proc = new Process();
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = toolPath,
                Arguments = cmd,
                WorkingDirectory = Path.GetDirectoryName(toolPath),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
            };


            proc.StartInfo = psi;

            bool result = false;
            // These are reset per run so that a previous step's flags, message and progress do not
            // carry into this one.
            isBurnBottom = true;
            bool isHaveError = false;
            errorMsg = "";
            int lineNum = 0;
            //绑定输出事件
            progress = 0;
            // Only standard error is read; each line is logged, counted and matched against the
            // markers of the current step.
            proc.ErrorDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                {
                    return;
                }

                SendBurnLog(e.Data);
                lineNum++;
                if (step == BurnStep.Erase)
                {
                    if (e.Data.Contains("Erase OK,"))
                    {
                        result = true;
                    }
                    else if (e.Data.Contains("flasherase failed,"))
                    {
                        isHaveError = true;
                    }

                    SendBurnProgress(lineNum, 154f, 10);
                }
                else if (step == BurnStep.BootAndSystem)
                {
                    // The production image is recognised when a download line names prdFile; from
                    // then on progress follows the tool's percentages instead of line counts.
                    if (e.Data.Contains("TryDownload:headpath=") && e.Data.Contains(prdFile))
                    {
                        isBurnBottom = false;
                        SendBurnMessage(CommonCode.StartBurnProductionFirmware);
                    }

                    if (isBurnBottom)
                    {
                        SendBurnProgress(lineNum, 44f, 5, 10);
                        if (e.Data.Contains("100%"))
                        {
                            SendBurnMessage(CommonCode.BurnBottomFirmwareSuccessfully);
                        }
                    }
                    else
                    {

                        if (e.Data.Contains("-percent files transferred"))
                        {
                            string[] file = e.Data.Split(' ');
                            if (file[file.Length - 1].IndexOf("%") != -1)
                            {
                                // The number before '%' in the last space-separated token maps
                                // 0–100 onto 15–85, e.g. "50%" gives 50/100*70+15 = 50.
                                progress = (int)(float.Parse(file[file.Length - 1].Substring(0, file[file.Length - 1].IndexOf("%"))) / 100f * 70) + 15;
                                SendBurnProgress(progress);
                            }
                        }
                    }


                    if (e.Data.Contains("Burn OK!"))
                    {
                        result = true;
                    }
                    else if (e.Data.Contains("burn failed,"))
                    {
                        isHaveError = true;
                    }
                }
                else if (step == BurnStep.CalibrationFile)
                {
                    SendBurnProgress(lineNum, 43f, 6, 85);

                    if (e.Data.Contains("Burn OK!"))
                    {
                        result = true;
                    }
                    else if (e.Data.Contains("burn failed,"))
                    {
                        isHaveError = true;
                    }
                }
                else if (step == BurnStep.BackupCalibrationFile)
                {
                    // The backup uses the same scale shifted to 91–97.
                    SendBurnProgress(lineNum, 43f, 6, 91);

                    if (e.Data.Contains("Burn OK!"))
                    {
                        result = true;
                    }
                    else if (e.Data.Contains("burn failed,"))
                    {
                        isHaveError = true;
                    }
                }
                else if (step == BurnStep.Reset)
                {
                    // The reset uses the 97–100 band over about 19 lines.
                    SendBurnProgress(lineNum, 19f, 3, 97);

                    if (e.Data.Contains("sysreset finish,"))
                    {
                        result = true;
                    }
                    else if (e.Data.Contains("sysreset failed,"))
                    {
                        isHaveError = true;
                    }
                }

                // Once a failure marker is seen the flag stays set, so errorMsg ends up holding
                // the last stderr line from that point on.
                if (isHaveError)
                {
                    errorMsg = e.Data;
                }
            };
            proc.Start();
            proc.BeginErrorReadLine();
            proc.WaitForExit();
            proc.Close();
            proc.Dispose();

            // A false result covers both a reported failure and a run that ended without its
            // success marker.
            return result;
        }


        /// <summary>
        /// 发送烧录进度/200=100/1.3=153/231
        /// </summary>
        private void SendBurnProgress(int lineNum, float totalNum, int totalProgress, int startProgress = 0)
        {
            // Scales the line count into the step's band, truncating: e.g. 100/154*10 = 6, sent as
            // startProgress+6. Values equal to or above the band width, or equal to the last one
            // sent, are dropped, so the band's end value is left for the caller.
            int value = (int)(lineNum / totalNum * totalProgress);
            if (value < totalProgress && progress != value)
            {
                progress = value;
                SendBurnProgress(progress + startProgress);
            }
        }



        /// <summary>
        /// 获取错误码
        /// </summary>
        private int GetErrorCode(int code)
        {
            // Refines a step's fallback code from errorMsg: timeout, no-response and port-open
            // texts each pick a specific code, and an empty or unrecognised message keeps the
            // fallback.
            if (string.IsNullOrEmpty(errorMsg))
            {
                return code;
            }

            if (errorMsg.Contains("uart read or write timeout"))
            {
                return CommonCode.WriteOrReadTimeout;
            }
            else if (errorMsg.Contains("preamble no response"))
            {
                return CommonCode.NoResponse;
            }
            else if (errorMsg.Contains("com open fail"))
            {
                return SerialPortCode.OpenPortFailed;
            }




            return code;
        }


        /// <summary>
        /// 固件压缩包解压和是否激生产或底部固件
        /// </summary>
        private bool UnZipFile(string file, string destDir, out BurnResultModel retMsg)
        {
            // The code starts as success and only error branches change it, so the return value
            // reports whether it is still BurnedSuccessfully.
            retMsg = new BurnResultModel() { Code = CommonCode.BurnedSuccessfully };
            // Both paths are cleared so images found for an earlier package cannot be reused.
            bootFile = prdFile = "";
            try
            {
                string destTempFilePath = Path.Combine(destDir, "firmware");
                // Any earlier extraction is deleted first, so leftover files from a previous
                // package cannot be picked up.
                if (Directory.Exists(destTempFilePath))
                {
                    Directory.Delete(destTempFilePath, true);
                }

                // A false return and a missing output folder both count as an unzip failure.
                if (!new ZipLibraryHelper().UnZipFile(file, destTempFilePath, "")
                    || !Directory.Exists(destTempFilePath))
                {
                    retMsg.Code = CommonCode.UnzipFailed;
                    retMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(retMsg.Code);
                    return false;
                }


                string[] fileList = Directory.GetFiles(destTempFilePath);
                foreach (string item in fileList)
                {
                    // A file whose name begins with "bootloader" is the bootloader image and one
                    // beginning with "ec616" is the production image; with several matches the
                    // last one listed wins.
                    if (Path.GetFileName(item).IndexOf("bootloader") == 0)
                    {
                        bootFile = item;
                    }
                    else if (Path.GetFileName(item).IndexOf("ec616") == 0)
                    {
                        prdFile = item;
                    }
                }


                // If either image is missing at the top level, only the first subfolder is
                // searched, and its matches fill or replace the paths.
                if (string.IsNullOrEmpty(bootFile) || string.IsNullOrEmpty(prdFile))
                {
                    string[] subDir = Directory.GetDirectories(destTempFilePath);
                    if (subDir == null || subDir.Length == 0)
                    {
                        retMsg.Code = CommonCode.FileNotExit;
                    }
                    else
                    {
                        foreach (string item in Directory.GetFiles(subDir[0]))
                        {
                            if (Path.GetFileName(item).IndexOf("bootloader") == 0)
                            {
                                bootFile = item;
                            }
                            else if (Path.GetFileName(item).IndexOf("ec616") == 0)
                            {
                                prdFile = item;
                            }
                        }
                    }



                    // If an image is still missing after the subfolder scan, the result is
                    // FirmwareNumError.
                    if (string.IsNullOrEmpty(bootFile) || string.IsNullOrEmpty(prdFile))
                    {
                        retMsg.Code = CommonCode.FirmwareNumError;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception during extraction or scanning becomes FirmwarePreError, with the
                // full exception text in MessageDetail.
                retMsg.Code = CommonCode.FirmwarePreError;
                retMsg.MessageDetail = $"EC616固件解压处理失败：{e.ToString()}";
            }

            retMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(retMsg.Code);
            return retMsg.Code == CommonCode.BurnedSuccessfully;
        }
    }
}
