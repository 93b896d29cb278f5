/*
 * Burns the first firmware file of a list by running a batch script as a hidden child process and
 * turning its output lines into progress, messages and a result code. The list overloads validate
 * their inputs and call CallBurnTool. That method starts the script, and the script's stdout and
 * stderr lines arrive in OutputDataReceived and ErrorDataReceived. Those handlers set instance
 * fields that CallBurnTool reads after the process exits. The id overloads hand the work to
 * TlUsb2_11.Test instead, with SendBurnProgress as its progress callback. Subclasses reuse
 * CallBurnTool and only pick a different script.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Core;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.Evk
{
    /// <summary>
    /// 8258芯片烧录(调用.bat脚本)
    /// </summary>
    public class Tlsr8258Burn : SpecifiedBurnBase
    {
        /// <summary>
        /// Written by the output handlers while the script runs and read by CallBurnTool after
        /// exit. Any stderr line sets errorResult, and outResult follows the last stdout line that
        /// matched a marker.
        /// </summary>
        private bool outResult = false;
        private bool errorResult = false;
        /// <summary>
        /// errorCode comes from the latest stderr line and outCode from the latest failing stdout
        /// marker; CallBurnTool sets both to -1 before each run.
        /// </summary>
        private int errorCode;
        private int outCode;

        // 按固件大小(KB)估算烧录工具输出行数的系数
        private static float every = (float)1.3;
        private int progress = 0;
        /// <summary>
        /// totalNum is the expected count of stdout lines, num counts the lines received, and
        /// progress is the last percentage sent, which keeps the same value from being sent twice.
        /// </summary>
        private int totalNum = 0;
        private int num = 0;

        /// <summary>
        /// Always uses tlsr8258_zg.bat whatever the ProtocolType. IsInputParasCorrect rejects a
        /// null or empty list before firmwareList[0] is read.
        /// </summary>
        public override bool BurnFirmware(IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            string toolFilePath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.TlsrTool + "\\tlsr8258_zg.bat");
            if (!IsInputParasCorrect(toolFilePath, firmwareList, out retMsg))
            {
                return false;
            }
            return CallBurnTool(firmwareList[0].FilePath, toolFilePath, out retMsg);
        }

        public override CommonResultModel BurnFirmware(IList<FirmwareInfoModel> firmwareList)
        {
            bool reuslt = BurnFirmware(firmwareList, BurnBaseInfo.ToolRootDir, out BurnResultModel retMsg);
            return ReturnResult(reuslt, retMsg);
        }

        public override bool BurnFirmware(int Id, out BurnResultModel retMsg)
        {
            TlUsb2_11 tlUsbCore = new TlUsb2_11();
            SendBurnMessage(CommonCode.StartBurn);
            // Starts as success so that the code stays success unless Test writes another one
            // through the ref argument. The bool result and the code go to ReturnMessage
            // separately.
            int rtnMesageCode = CommonCode.BurnedSuccessfully;
            bool testResult = tlUsbCore.Test(SendBurnProgress, ref rtnMesageCode, Id, 30);
            return ReturnMessage(rtnMesageCode, out retMsg, testResult, tlUsbCore.ErrorMessage);
        }

        public override CommonResultModel BurnFirmware(int Id)
        {
            bool reuslt = BurnFirmware(Id, out BurnResultModel retMsg);
            return ReturnResult(reuslt, retMsg);
        }

        protected bool CallBurnTool(string firmPath, string toolPath, out BurnResultModel retMsg)
        {
            // The log folder is passed to the script as its third argument, so it is created first
            // if it is missing.
            string logPath = FunctionHelper.GetLogPath();
            DirectoryInfo logFolder = new DirectoryInfo(logPath);
            if (!logFolder.Exists)
            {
                Directory.CreateDirectory(logPath);//自动创建路径
            }
            // Estimates the stdout line count from the file size. For example, 524288 bytes gives
            // 1.3 × 524288 / 1024 = 665.6, which truncates to 665.
            totalNum = (int)((float)(every * new FileInfo(firmPath).Length) / 1024f);
            // Clears the previous run's flags and codes, because the handlers only ever set them.
            outResult = false;
            errorResult = false;
            errorCode = -1;
            outCode = -1;
            progress = 0;
            Process process = new Process();
            process.StartInfo.FileName = toolPath; //设置要启动进程的应用程序
            // Passes three quoted arguments, in order the script's own folder, the firmware path
            // and the log folder, so paths with spaces stay whole.
            process.StartInfo.Arguments = "\"" + Path.GetDirectoryName(toolPath) + "\" \"" + firmPath + "\" \"" + logPath + "\"";
            process.StartInfo.UseShellExecute = false;    //设置指示是否使用操作系统外壳程序来启动进程  
            process.StartInfo.RedirectStandardInput = true; //设置不从标准输入读取 是否接受来自调用程序的输入信息  
            process.StartInfo.RedirectStandardOutput = true; //重定向标准输出
            process.StartInfo.RedirectStandardError = true; //重定向错误输出
            process.StartInfo.CreateNoWindow = true;    //不显示dos命令行窗口   不显示程序窗口  
            // The handlers are attached before Start and reading begins right after it, so no line
            // is lost.
            process.OutputDataReceived += OutputDataReceived;
            process.ErrorDataReceived += ErrorDataReceived;
            process.Start(); //启动进程
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // The parameterless WaitForExit also waits for the asynchronous stdout and stderr
            // readers to finish, so the flags read below are final.
            process.WaitForExit();
            process.Close();
            retMsg = new BurnResultModel();
            // Any stderr output overrides stdout success. Only a clean stderr together with a last
            // stdout marker of success yields success and the final 100% progress.
            if (errorResult)
            {
                retMsg.Code = errorCode;
            }
            else if (outResult)
            {
                SendBurnProgress(100);
                retMsg.Code = CommonCode.BurnedSuccessfully;
            }
            else
            {
                // With no failing marker recorded, outCode is still -1, so the generic
                // BurningFailed code is used.
                retMsg.Code = outCode < 0 ? CommonCode.BurningFailed : outCode;
            }
            retMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(retMsg.Code);
            // errMsg holds the last stderr line, or whatever the base class held if the script
            // wrote nothing to stderr.
            retMsg.MessageDetail = errMsg;
            return retMsg.Code == CommonCode.BurnedSuccessfully;
        }

        private void OutputDataReceived(object sender, DataReceivedEventArgs e)//启动进程时处理输出数据的方法  
        {
            if (e.Data == null) return;
            SendBurnLog(e.Data);
            num++;
            int progress = (int)(((float)num / (float)totalNum) * 100f);
            if (this.progress != progress && progress < 100)
            {
                this.progress = progress;
                SendBurnProgress(this.progress);
            }
            // Must come before the "Slave MCU Reset" check, because that text is a prefix of this
            // failure line and would otherwise count it as success.
            if (e.Data.Contains("Slave MCU Reset Failed"))
            {
                outCode = EvkCode.SlaveMCUResetFailed;
                SendBurnMessage(outCode);
                outResult = false;
                return;
            }
            if (e.Data.Contains("Slave MCU Reset"))
            {
                SendBurnMessage(EvkCode.SlaveMCUReset);
                outResult = true;
                return;
            }
            // Each match returns, so a line counts once. Success markers set outResult to true and
            // failure markers set it to false, so the last marker before exit decides the stdout
            // result.
            if (e.Data.Contains("Flash Sector (4K) Erase at address 7f000"))
            {
                SendBurnMessage(CommonCode.EraseSuccessfully);
                outResult = true;
                return;
            }
            if (e.Data.Contains("TC32 EVK: Swire OK"))
            {
                SendBurnMessage(EvkCode.ResetSuccessfully);
                outResult = true;
                return;
            }
            if (e.Data.Contains("Flash Sector (4K) Erase & Program at address"))
            {
                SendBurnMessage(CommonCode.StartBurn);
                outResult = true;
                return;
            }
            if (e.Data.Contains("file dowload to 00000000"))
            {
                outResult = true;
                return;
            }
            if (e.Data.Contains("connect failed"))
            {
                outCode = EvkCode.ConnectionError;
                SendBurnMessage(outCode);
                outResult = false;
                return;
            }
            if (e.Data.Contains("TC32 EVK: Not Found"))
            {
                outCode = EvkCode.NotFoundTC32;
                SendBurnMessage(outCode);
                outResult = false;
                return;
            }
            if (e.Data.Contains("Can not open file"))
            {
                outCode = JLinkCode.CanNotOpenFile;
                SendBurnMessage(outCode);
                outResult = false;
                return;
            }
            if (e.Data.Contains("No Swire Slave Devic"))
            {
                outCode = JLinkCode.ConnectionInterrupted;
                SendBurnMessage(outCode);
                outResult = false;
            }
        }

        private void ErrorDataReceived(object sender, DataReceivedEventArgs e)//启动进程时处理错误输出数据的方法  
        {
            // A null Data marks the end of the stream and is skipped. Every other stderr line
            // counts as an error; the last line decides errorCode, and any unrecognised text
            // becomes UnknownError.
            if (e.Data == null) return;
            errorResult = true;
            errMsg = e.Data;
            if (e.Data.Contains("The file specified could not be found"))
            {
                errorCode = JLinkCode.NotFindFile;
                return;
            }
            if (e.Data.Contains("There is no debugger connected to the PC"))
            {
                errorCode = JLinkCode.NoDebugConnectPC;
                return;
            }
            if (e.Data.Contains("JLinkARM DLL reported an error"))
            {
                errorCode = JLinkCode.JLinkARMError;
                return;
            }
            if (e.Data.Contains("Can not open file"))
            {
                errorCode = JLinkCode.CanNotOpenFile;
                return;
            }
            if (e.Data.Contains("No Swire Slave Device"))
            {
                errorCode = JLinkCode.ConnectionInterrupted;
                return;
            }
            errorCode = JLinkCode.UnknownError;
        }
    }
}
