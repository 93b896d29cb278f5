/*
 * Flashes a Unisoc LZ201 image (.pac) through a USB port using the vendor's command-line
 * downloader. BurnFirmware picks between two tool executables depending on whether the first
 * firmware entry asks for formatting. It then validates inputs, builds the pac/port/baudrate
 * arguments and calls CallBurnTool. CallBurnTool claims the port and runs the tool. It maps each
 * announced download phase to a base percentage and a weight, then converts the per-phase
 * percentage lines into overall progress. Success is set only by the tool's final passed line.
 * StartPortCheck and StopPortCheck connect the base watcher to the Unisoc port query.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Enums;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.UsbPort
{
    /// <summary>
    /// 紫光展锐LZ201烧录实现类
    /// </summary>
    public class UnisocLZ201Burn : SpecifiedBurnBase
    {
        /// <summary>
        /// LZ201烧录
        /// </summary>
        /// <param name="port">COM端口（只能是bootRom状态的端口）</param>
        /// <param name="baudRate">烧录波特率（默认115200Rkusb下该参数无效）</param>
        /// <param name="firmwareList">固件（LZ201一次仅烧录1个pac）</param>
        /// <param name="toolRootPath">烧录工具根目录</param>
        /// <param name="retMsg">烧录结果（烧录成功与否都有结果返回）</param>
        /// <returns>执行是否正常（非烧录证成功）</returns>
        public override bool BurnFirmware(string port, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            // The list is checked here, before the base validator, because the tool choice below
            // reads firmwareList[0].
            if (firmwareList == null || firmwareList.Count <= 0)
            {
                return ReturnMessage(CommonCode.NoFirmInfo, out retMsg);
            }
            //1.查找工具路径
            var toolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.UnisocLZ201Tool);
            if (!firmwareList[0].IsNeedFormat) //重刷方式
            {
                // Without formatting, CmdDloader.exe from the upgrade folder beside the configured
                // tool is used instead. Validation then checks that this executable exists.
                toolPath = Path.Combine(Path.GetDirectoryName(toolPath), @"upgrade\CmdDloader.exe");
            }

            //2.校验入参
            if (!IsInputParasCorrect(port, toolPath, firmwareList, out retMsg))
                return false;
          
            //3.构建升级参数
            var cmd = $"-pac \"{firmwareList[0].FilePath}\" -port {port} -baudrate {baudRate}";
           
            //4.调用烧录工具
            SendBurnMessage(CommonCode.StartBurn);
            // The result is true only if the tool printed its download-passed line.
            return CallBurnTool(cmd, port, toolPath, out retMsg);
        }

        /// <summary>
        /// LZ201烧录
        /// </summary>
        /// <param name="portName">COM端口（只能是bootRom状态的端口）</param>
        /// <param name="baudRate">烧录波特率（默认115200Rkusb下该参数无效）</param>
        /// <param name="firmwareList">固件（LZ201一次仅烧录1个pac）</param>
        /// <returns></returns>
        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            BurnResultModel retMsg;
            // The short overload always uses BurnBaseInfo.ToolRootDir as the tool root.
            var result = BurnFirmware(portName, baudRate, firmwareList, BurnBaseInfo.ToolRootDir, out retMsg);
            return ReturnResult(result, retMsg);
        }

        /// <inheritdoc/>
        public override bool StartPortCheck()
        {
            // PortName must be set first. The watcher uses the Unisoc port query for this chip
            // type.
            return StartCheckPort(ChipProductType.UnisocUIS8910DM);
        }

        /// <inheritdoc/>
        public override bool StopPortCheck()
        {
            return StopCheckPort();
        }

        #region 私有方法
        /// <summary>
        /// 调用烧录工具
        /// </summary>
        /// <param name="cmd">入参</param>
        /// <param name="port">保持占用的端口</param>
        /// <param name="toolPath">烧录工具地址</param>
        /// <param name="retMsg">（out）打印烧录信息</param>
        /// <returns>是否烧录成功</returns>
        private bool CallBurnTool(string cmd, string port, string toolPath, out BurnResultModel retMsg)
        {
            //1.初始化参数
            var process = new Process();
            // The code stays BurningFailed unless the download-passed line appears. [ERROR] lines
            // only record text and do not change it.
            var result = new BurnResultModel()
            {
                Code = CommonCode.BurningFailed
            };

            // stepProgress holds the last percent line reported in the current phase. A phase line
            // resets it to empty so that the count restarts from 0.
            var stepProgress = "";//字符%数（0% 1%...100%）
            int progress = 0;//当前执行结束的百分比
            float factor = 0;//（当前环节）步骤执行寄存
            // If another burn holds this port, the method returns PortIsUsed before the tool is
            // started.
            if (!AddPort(port))
            {
                return ReturnMessage(UsbPortCode.PortIsUsed, out retMsg);
            }
            errMsg = "";
            // This is set when an NV backup phase is seen. It shifts where the bootloader phase
            // starts on the overall scale.
            bool isBackupNV = false;
            try
            {
                process.StartInfo.FileName = toolPath;
                process.StartInfo.Arguments = cmd;
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(toolPath);//设置工作目录
                process.StartInfo.UseShellExecute = false; //不使用系统外壳程序启动
                process.StartInfo.RedirectStandardInput = true; //重定向输入
                process.StartInfo.RedirectStandardOutput = true; //重定向输出
                process.StartInfo.RedirectStandardError = true; //重定向错误
                process.StartInfo.CreateNoWindow = true; //不显示窗口
                //2.监听接受结果
                process.OutputDataReceived += (sender, e) =>
                {
                    if (e.Data == null) return;
                    SendBurnLog(e.Data);
                    // Phase tests run in order and the first match wins. HOST_FDL keeps base 0
                    // with weight 0.05, so it covers 0 to 5%.
                    if (e.Data.Contains("HOST_FDL") && e.Data.Contains("Downloading"))
                    {
                        //      0 进度 1 2 ······5
                        factor = 0.05f;
                        SendBurnMessage(UsbPortCode.DownloadHostFdl);
                    }
                    else if (e.Data.Contains("FDL2") && e.Data.Contains("Downloading"))
                    {
                        //      为5  后面会话全量固件formating，所以计数为10 11 12 ······15
                        factor = 0.1f;
                        // The FDL2 phase covers 5 to 15%, because 5 + 100 × 0.1 = 15.
                        progress = 5;
                        stepProgress = "";
                        SendBurnMessage(UsbPortCode.DownloadFdl2);
                    }
                    else if (e.Data.Contains("_BKF_NV") && e.Data.Contains("Reading Flash"))
                    {
                        //      为15  NV备份 只会在全量烧录时出现
                        isBackupNV = true;
                        // The NV backup covers 15 to 20%, because 15 + 100 × 0.05 = 20.
                        factor = 0.05f;
                        progress = 15;
                        stepProgress = "";
                        SendBurnMessage(UsbPortCode.BackupNV);
                    }
                    else if (e.Data.Contains("BOOTLOADER") && e.Data.Contains("Downloading"))
                    {
                        // Both branches end the bootloader phase at 25%: 20 + 100 × 0.05, or 15 +
                        // 100 × 0.1. So AP always starts at 25.
                        if (isBackupNV)
                        {
                            //      为20  NV备份后起始点 全量行动烧录
                            factor = 0.05f;
                            progress = 20;
                        }
                        else
                        {
                            //      为15  全量烧录行动起始点
                            factor = 0.1f;
                            progress = 15;
                        }
                        stepProgress = "";
                        SendBurnMessage(UsbPortCode.DownloadBootLoader);
                    }
                    else if (e.Data.Contains("AP") && e.Data.Contains("Downloading"))
                    {
                        //      25
                        factor = 0.3f;
                        // AP covers 25 to 55% and PS covers 55 to 85%, each with weight 0.3.
                        progress = 25;
                        stepProgress = "";
                        SendBurnMessage(UsbPortCode.DownloadAP);
                    }
                    else if (e.Data.Contains("PS") && e.Data.Contains("Downloading"))
                    {
                        //      55
                        factor = 0.3f;
                        progress = 55;
                        stepProgress = "";
                        SendBurnMessage(UsbPortCode.DownloadPS);
                    }
                    else if (e.Data.Contains("NV") && e.Data.Contains("Downloading"))
                    {
                        //      85
                        factor = 0.1f;
                        // NV covers 85 to 95%, PREPACK 95 to 97%, and PhaseCheck 97 to 100%.
                        progress = 85;
                        stepProgress = "";
                        SendBurnMessage(UsbPortCode.DownloadNV);
                    }
                    else if (e.Data.Contains("PREPACK") && e.Data.Contains("Downloading"))
                    {
                        //      95
                        factor = 0.02f;//2%
                        progress = 95;
                        stepProgress = "";
                        SendBurnMessage(UsbPortCode.DownloadPrepack);
                    }
                    else if (e.Data.Contains("PhaseCheck") && e.Data.Contains("Downloading"))
                    {
                        //      97
                        factor = 0.03f;
                        progress = 97;
                        stepProgress = "";
                        SendBurnMessage(UsbPortCode.DownloadPhaseCheck);
                    }
                    else if (e.Data.Contains("DownLoad Passed, Elapsed Times = "))
                    {
                        // This is the only line that sets success. Progress is forced to 100
                        // regardless of the last phase value.
                        SendBurnProgress(100);
                        result.Code = CommonCode.BurnedSuccessfully;
                    }
                    else if (e.Data.Contains("[ERROR]"))
                    {
                        // Only the most recent [ERROR] line is kept as the detail message.
                        errMsg = e.Data;
                    }
                    else if (e.Data.Contains("%") && e.Data.Length <= 4 && stepProgress != e.Data)
                    {
                        // Only lines of at most four characters that contain % reach here, such as
                        // "7%" or "100%". The number is whatever precedes the last character.
                        int currentPro = int.Parse(e.Data.Substring(0, e.Data.Length - 1));
                        int lastPrp = string.IsNullOrEmpty(stepProgress) ? 0 : int.Parse(stepProgress.Substring(0, stepProgress.Length - 1));
                        // A percentage is reported only if it is higher than the last one in this
                        // phase, so repeated or falling values are ignored.
                        if (currentPro != lastPrp && currentPro > lastPrp)
                        {
                            stepProgress = e.Data;
                            // Example: in the AP phase a "40%" line gives 25 + 40 × 0.3 = 37, and
                            // the cast truncates any fraction.
                            SendBurnProgress((int)(progress + currentPro * factor));
                        }
                    }
                };

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // The parameterless WaitForExit also waits for the queued output events, so result
                // and errMsg are final when it returns.
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                // Failing to start or run the downloader is reported as BurnExecAbnormal, with the
                // exception text in the detail.
                result.Code = CommonCode.BurnExecAbnormal;
                errMsg = $"LZ201烧录失败，参数：{cmd}，原因：{ex.ToString()}";
            }
            finally
            {
                // The port is released on every path, so a failed or crashed burn does not leave
                // it marked as in use.
                DelPort(port);
                if (process != null)
                    process.Close();
            }
            result.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(result.Code);
            result.MessageDetail = errMsg;
            retMsg = result;
            return result.Code == CommonCode.BurnedSuccessfully;
        }
        #endregion
    }
}
