/*
 * Flashes a Rockchip RK3308 through its USB boot port by running a console upgrade tool and
 * interpreting its output. BurnFirmware resolves and validates the tool and the first firmware
 * entry. When an AVB key is to be written, it also requires the tool to report a file version. It
 * then builds an UF command and passes it to CallBurnTool. CallBurnTool claims the port through
 * the base class so that no second burn can use it, runs the tool and maps its output lines to
 * progress, messages and result codes. It releases the port in every case. StartPortCheck and
 * StopPortCheck connect the base port watcher to the RK3308 detection helper.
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
    /// 瑞芯微RK3308烧录实现类
    /// </summary>
    public class RK3308Burn : SpecifiedBurnBase
    {
        /// <summary>
        /// RK3308烧录
        /// </summary>
        /// <param name="port">COM端口（只能是bootRom状态的端口）</param>
        /// <param name="baudRate">烧录波特率（默认1500000）</param>
        /// <param name="firmwareList">固件（RK3308一次仅烧录1个bin）</param>
        /// <param name="toolRootPath">烧录工具根目录</param>
        /// <param name="retMsg">烧录结果（烧录成功与否都有结果返回）</param>
        /// <returns>执行是否正常（非烧录证成功）</returns>
        public override bool BurnFirmware(string port, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            //1.查找工具路径
            var toolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.RK3308Tool);

            //2.校验入参
            if (!IsInputParasCorrect(port, toolPath, firmwareList, out retMsg))
                return false;

            //3.校验工具版本（是否支持写AVBKEY）
            if (!CheckToolVersion(toolPath, firmwareList[0].IsNeedWriteAvbKey))
            {
                // Version checking happens only after input validation, so a missing tool is
                // reported as NoToolExe rather than as this code.
                return ReturnMessage(CommonCode.ToolNotSupportWriteAvbKey, out retMsg);
            }
            //4.构建升级参数
            var cmd = $"UF {port} \"{firmwareList[0].FilePath}\"";
            // The AVB flag from the first firmware entry controls both this switch and how
            // CallBurnTool scales progress and recognises success.
            if (firmwareList[0].IsNeedWriteAvbKey)
            {
                cmd += " -write_avb_key";
            }
            //5.调用烧录工具
            SendBurnLog(cmd);
            // The baudRate argument is not used in the RK3308 command line.
            return CallBurnTool(cmd, port, toolPath, out retMsg);
        }

        /// <summary>
        /// RK3308烧录
        /// </summary>
        /// <param name="portName">COM端口</param>
        /// <param name="baudRate">烧录波特率（默认1500000）</param>
        /// <param name="firmwareList">固件（RK3308一次仅烧录1个bin）</param>
        /// <returns></returns>
        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            BurnResultModel retMsg;
            // The short overload always uses BurnBaseInfo.ToolRootDir as the tool root.
            bool result = BurnFirmware(portName, baudRate, firmwareList, BurnBaseInfo.ToolRootDir, out retMsg);
            return ReturnResult(result, retMsg);
        }

        /// <inheritdoc/>
        public override bool StartPortCheck()
        {
            // PortName must be set first. The base watcher tracks it using the RK3308 boot-port
            // query.
            return StartCheckPort(ChipProductType.RockchipRK3308);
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
            // The code starts as BurningFailed and changes only when a recognised output line sets
            // it. If the tool prints nothing useful, the burn counts as failed.
            var result = new BurnResultModel()
            {
                Code = CommonCode.BurningFailed
            };
            //无法知道安卓程序执行进度，无法精确到百分比进度写大致进度
            int totalSize = -1;
            // totalSize stays -1 until the first Download Image Total line. It is read only once,
            // and later lines update only currentSize.
            int currentSize = 0;
            int progress = 0;
            //AVB升级耗时长，总进度按80%计算
            double rate = cmd.Contains("-write_avb_key") ? 0.8 : 1;

            // If another burn already holds this port, the method returns PortIsUsed before the
            // tool is started.
            if (!AddPort(port))
            {
                return ReturnMessage(UsbPortCode.PortIsUsed, out retMsg);
            }
            errMsg = "";
            try
            {
                // Unlike the BK3432 burner, the tool is started directly, with cmd passed as
                // Arguments.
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
                    // A null Data value marks the end of the redirected output.
                    if (e.Data == null) return;
                    SendBurnLog(e.Data);
                    // Branches are tested in order and the first match wins. Each failure branch
                    // overwrites the code and errMsg, so the last failure line seen decides the
                    // result.
                    if (e.Data.Contains("Loading firmware..."))
                    {
                        SendBurnMessage(CommonCode.StartBurn);
                    }
                    else if (e.Data.Contains("Download Image Total"))
                    {
                        if (totalSize == -1)
                        {
                            // The first parenthesised number before "K)" is the total size and the
                            // last one is the size done so far. Example: total 2048 and done 1024
                            // give 1024*100/2048 = 50 in integer maths. Scaled by 0.8 in AVB mode,
                            // that is 40%.
                            totalSize = int.Parse(e.Data.Substring(e.Data.IndexOf("(") + 1, e.Data.IndexOf("K)") - e.Data.IndexOf("(") - 1));
                        }
                        currentSize = int.Parse(e.Data.Substring(e.Data.LastIndexOf("(") + 1, e.Data.LastIndexOf("K)") - e.Data.LastIndexOf("(") - 1));
                        progress = (int)(currentSize * 100 / totalSize * rate);
                        SendBurnProgress(progress);
                    }
                    else if (e.Data.Contains("No found any rockusb device,please plug device in"))
                    {
                        result.Code = UsbPortCode.NoLoaderOrConnected;
                        errMsg = e.Data;
                    }
                    else if (e.Data.Contains("Getting information of rockusb device failed"))
                    {
                        result.Code = UsbPortCode.ObtainPortInfoFailed;
                        errMsg = e.Data;
                    }
                    else if (e.Data.StartsWith("No found") && e.Data.EndsWith("rockusb device!"))
                    {
                        result.Code = UsbPortCode.NoLoaderOrConnected;
                        errMsg = e.Data;
                    }
                    else if (e.Data.Contains("Loading firmware failed"))
                    {
                        result.Code = UsbPortCode.LoadFirmwareFailed;
                        errMsg = e.Data;
                    }
                    else if (e.Data.Contains("Creating Comm Object failed"))
                    {
                        result.Code = UsbPortCode.CreateCommFailed;
                        errMsg = e.Data;
                    }
                    else if (e.Data.Contains("Creating upgrade step failed"))
                    {
                        result.Code = UsbPortCode.CreateUpgradeStepFailed;
                        errMsg = e.Data;
                    }
                    else if (e.Data.Contains("Creating device object failed"))
                    {
                        result.Code = UsbPortCode.CreateDeviceFailed;
                        errMsg = e.Data;
                    }
                    else if (e.Data.Contains("Creating upgrade object failed"))
                    {
                        result.Code = UsbPortCode.CreateUpgradeFailed;
                        errMsg = e.Data;
                    }
                    else if (e.Data.Contains("Upgrade firmware ok."))
                    {
                        // With the AVB key requested, finishing the image is not yet success. Only
                        // the [All Finished] line below sets success in that mode.
                        if (!cmd.Contains("-write_avb_key"))
                        {
                            result.Code = CommonCode.BurnedSuccessfully;
                        }
                    }
                    else if (e.Data.Contains("[All Finished]"))
                    {
                        result.Code = CommonCode.BurnedSuccessfully;
                        SendBurnProgress(100);
                    }
                    else if (e.Data.Contains("[Write avb key]"))
                    {
                        SendBurnMessage(CommonCode.WriteAvbKey);
                    }
                    else if (e.Data.Contains("[WRITE_KEY_ERROR]"))
                    {
                        result.Code = CommonCode.WriteAvbKeyFail;
                        errMsg = e.Data;
                    }
                    else if (e.Data.Contains("[Write Avb key]Scan fastboot device"))
                    {
                        // While the AVB key is written, each scan line moves progress up by one
                        // point from where download left it, about 80. It is capped at 98 so that
                        // 100 is reached only on [All Finished].
                        progress++;
                        SendBurnProgress(Math.Min(progress, 98));
                    }
                    else if (e.Data.Contains("[Switch Adb to rockusb]"))
                    {
                        SendBurnMessage(CommonCode.SwitchAdbToLoaderMode);
                    }
                };

                // The handler is attached before Start, and BeginOutputReadLine begins delivering
                // lines to it on a background thread. Standard error is drained with no handler,
                // so its text is dropped.
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // The parameterless WaitForExit also waits for the asynchronous output events to
                // finish, so result and errMsg are complete when it returns.
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                // Failing to start or run the tool is reported as BurnExecAbnormal, with the
                // exception text in the detail.
                result.Code = CommonCode.BurnExecAbnormal;
                errMsg = $"RK3308烧录失败，参数：{cmd}，原因：{ex.ToString()}";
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
            // The method returns true only when the final code is BurnedSuccessfully.
            return result.Code == CommonCode.BurnedSuccessfully;
        }

        /// <summary>
        /// 检查工具版本
        /// </summary>
        /// <param name="toolPath">工具地址</param>
        /// <param name="bWriteAvbKey">是否需要烧录AVBKey（写成true/false 是为了和以前的方式兼容）</param>
        /// <returns>校验是否成功</returns>
        private bool CheckToolVersion(string toolPath, bool bWriteAvbKey)
        {
            // The tool's file version is always logged. A blank version fails the check only when
            // an AVB key must be written.
            var strversion = FunctionHelper.GetFileVersion(toolPath);
            SendBurnLog($"Android_Console_Tool.exe V{strversion}");
            if (bWriteAvbKey && string.IsNullOrEmpty(strversion))
                return false;
            return true;
        }
        #endregion
    }
}
