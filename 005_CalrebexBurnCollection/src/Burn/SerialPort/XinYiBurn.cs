/*
 * Burns a .mimg image over a serial port by running the configured tool with the port's number and
 * the file path, then reading the tool's output line by line. Each line is logged and counted
 * toward an assumed total of 80 lines for progress, and exact "OK" or "Check No Board" lines set
 * the result code. The last output line becomes the result detail, or the exception text if
 * running the tool threw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.IO;

using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.SerialPort
{
    public class XinYiBurn : SpecifiedBurnBase
    {
        /// <summary>
        /// Shared by all instances; a port found in this list is refused with PortIsUsed.
        /// </summary>
        private static List<string> portList = new List<string>();//烧录过程中端口记录
        private static object portObj = new object();

        private string portName;
        private int baudRate;
        private string firmwarePath;

        public override bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            // A listed port is turned away before any file or tool check.
            if (portList.Contains(portName))
            {
                return ReturnMessage(SerialPortCode.PortIsUsed, out retMsg, false, "");
            }

            string toolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.XinYiTool);
            if (!IsInputParasCorrect(portName, toolPath, firmwareList, out retMsg))
            {
                return false;
            }

            // The test is a substring match on the whole path, so any path containing ".mimg"
            // passes.
            if (!firmwareList[0].FilePath.Contains(".mimg"))
            {
                return ReturnMessage(CommonCode.InvalidFirmwareFileExtension, out retMsg, false, "The file extension should be .mimg or .mingx");
            }


            this.portName = portName;
            this.baudRate = baudRate;
            // Non-digits are stripped from the port name, e.g. "COM12" becomes "12"; {1} inside
            // the interpolated string is the constant 1, so the argument ends in " 1".
            var argument = $@"-dl {Regex.Replace(portName, @"[^0-9]+", "")} ""{firmwareList[0].FilePath}"" {1}";

            SendBurnMessage(CommonCode.StartBurn);
            return CallBurnTool(argument, toolPath, firmwareList[0].IsNeedFormat, out retMsg);
        }

        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            bool res = BurnFirmware(portName, baudRate, firmwareList, BurnBaseInfo.ToolRootDir, out BurnResultModel retMsg);
            return ReturnResult(res, retMsg);
        }

        private bool CallBurnTool(string cmd, string toolPath, bool isFormat, out BurnResultModel retMsg)
        {
            // Expected number of output lines for a full burn, used only to scale progress.
            int totalNum = 80;
            int progress = 0, recvNum = 0, retCode = -1;
            errMsg = "";

            try
            {
                Process burnProcess = new Process()
                {
                    StartInfo =
                    {
                        FileName = toolPath,
                        Arguments = cmd,
                        WorkingDirectory = Path.GetDirectoryName(toolPath),
                        UseShellExecute = false,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    }
                };

                burnProcess.OutputDataReceived += (sender, e) =>
                {
                    if (e.Data == null)
                    {
                        return;
                    }

                    // errMsg always holds the latest line, so on failure the detail is the tool's
                    // last message.
                    errMsg = e.Data;
                    SendBurnLog(e.Data);
                    // e.g. the 40th line gives 40 * 100 / 80 = 50; from the 80th line on, progress
                    // is held at 99 until success is known.
                    progress = (++recvNum) * 100 / totalNum;
                    SendBurnProgress(progress >= 100 ? 99 : progress);
                    // Only exact matches count, and whichever of these two lines comes last
                    // decides the code.
                    if (e.Data == "Check No Board")
                    {
                        retCode = CommonCode.BurnStatusError;
                    }
                    else if (e.Data == "OK")
                    {
                        retCode = CommonCode.BurnedSuccessfully;
                    }
                };
                burnProcess.Start();
                int burnProcessId = burnProcess.Id;
                burnProcess.BeginOutputReadLine();
                burnProcess.BeginErrorReadLine();
                burnProcess.WaitForExit();
                burnProcess.Close();
                burnProcess.Dispose();
            }
            catch (Exception ex)
            {
                // An exception while starting or waiting for the tool becomes BurnExecAbnormal,
                // with the arguments and exception text as the detail.
                retCode = CommonCode.BurnExecAbnormal;
                errMsg = $"芯翼烧录失败，参数：{cmd}，原因：{ex}";
            }

            if (retCode == CommonCode.BurnedSuccessfully)
            {
                SendBurnProgress(100);
            }

            retMsg = new BurnResultModel();
            // If neither status line was seen, the code falls back to BurningFailed.
            retMsg.Code = retCode == -1 ? CommonCode.BurningFailed : retCode;
            retMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(retMsg.Code);
            retMsg.MessageDetail = errMsg;
            return retCode == CommonCode.BurnedSuccessfully;
        }
    }
}
