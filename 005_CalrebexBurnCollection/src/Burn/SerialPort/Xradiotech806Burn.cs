/*
 * Burns an image over a serial port with an external tool in one of two modes, chosen by the
 * firmware's IsNeedFormat flag. Each mode has its own command line and its own output parser. Both
 * parsers read "block N ... total M" lines into progress, turn a mode-specific success line into
 * BurnedSuccessfully, and map open-port and timeout messages to error codes. retCode, totalNum and
 * isFormat are instance fields shared by BurnFirmware, CallBurnTool and the output handler, and
 * CallBurnTool resets the first two before each run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.SerialPort
{
    public class Xradiotech806Burn : SpecifiedBurnBase
    {
        /// <summary>
        /// Set per burn from the first firmware entry; it picks both the argument layout and the
        /// parser applied to output lines.
        /// </summary>
        private bool isFormat = true;
        /// <summary>
        /// -1 means not yet known: retCode has no outcome and totalNum has not been read from a
        /// progress line.
        /// </summary>
        private int retCode = -1, totalNum = -1;

        public override bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            var toolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.Xradiotech806Tool);
            if (!IsInputParasCorrect(portName, toolPath, firmwareList, out retMsg))
            {
                return false;
            }

            isFormat = firmwareList[0].IsNeedFormat;
            // The port number is the digits of the port name, e.g. "COM7" gives 7.
            var argument = $@"-i ""{firmwareList[0].FilePath}"" -u -b {baudRate} -c {Regex.Replace(portName, @"[^0-9]+", "")} -s 1";

            if (!isFormat)
            {
                // This mode also passes the firmware length in bytes as read from disk.
                argument = $@"-c {Regex.Replace(portName, @"[^0-9]+", "")} -b {baudRate} -a 0 -w 64kb -l {new FileInfo(firmwareList[0].FilePath).Length} -f ""{firmwareList[0].FilePath}""";
            }

            SendBurnMessage(CommonCode.StartBurn);
            return CallBurnTool(argument, toolPath, out retMsg);
        }

        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            bool res = BurnFirmware(portName, baudRate, firmwareList, BurnBaseInfo.ToolRootDir, out BurnResultModel retMsg);
            return ReturnResult(res, retMsg);
        }

        private bool CallBurnTool(string cmd, string toolPath, out BurnResultModel retMsg)
        {
            errMsg = "";
            retCode = -1;
            totalNum = -1;
            Process p = new Process()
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

            p.OutputDataReceived += (o, e) =>
            {
                if (e.Data == null)
                {
                    return;
                }
                SendBurnLog(e.Data);

                if (isFormat)
                {
                    AnalyzeFormatData(e.Data);
                }
                else
                {
                    AnalyzeNoFormatData(e.Data);
                }
            };

            p.Start();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            p.WaitForExit();
            p.Close();
            p.Dispose();

            retMsg = new BurnResultModel { Code = retCode == -1 ? CommonCode.BurningFailed : retCode, MessageDetail = errMsg };
            retMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(retMsg.Code);
            // No recognised status line leaves retCode at -1, which is reported as BurningFailed.
            return retMsg.Code == CommonCode.BurnedSuccessfully;
        }

        private void AnalyzeFormatData(string data)
        {
            // Once an error code is set, later lines are ignored so the first failure stands;
            // after success, lines are still parsed.
            if (retCode != CommonCode.BurnedSuccessfully && retCode != -1)
            {
                return;
            }

            // Blank lines have nothing to parse; any other line is kept, trimmed, as the latest
            // detail.
            errMsg = data.Trim();
            if (string.IsNullOrEmpty(errMsg))
            {
                return;
            }

            if (data.Contains("Open com failed"))
            {
                retCode = SerialPortCode.OpenPortFailed;
            }
            else if (data.Contains("handle") && data.Contains("block") && data.Contains("total"))
            {
                // The total is read from the first progress line only and then reused.
                if (totalNum == -1)
                {
                    totalNum = int.Parse(FunctionHelper.GetSpecifiedString(data + " ", "total ", " "));
                }

                // A zero or negative total becomes 1, so the division below never divides by zero.
                if (totalNum <= 0)
                {
                    totalNum = 1;
                }

                int blockNum = int.Parse(FunctionHelper.GetSpecifiedString(data, "block ", ","));
                // e.g. block 5 of total 20 sends 25; the final block sends nothing, and 100 comes
                // only with the success line.
                if (blockNum != totalNum)
                {
                    SendBurnProgress(blockNum * 100 / totalNum);
                }
            }
            else if (data.Contains("Update OK!"))
            {
                SendBurnProgress(100);
                retCode = CommonCode.BurnedSuccessfully;
            }
            else if (data.Contains("timeout or comm error"))
            {
                retCode = CommonCode.OperationTimeout;
            }
        }

        private void AnalyzeNoFormatData(string data)
        {
            if (retCode != CommonCode.BurnedSuccessfully && retCode != -1)
            {
                return;
            }

            // Unlike the format parser, lines are kept untrimmed and blank ones are not skipped;
            // they simply match no branch.
            errMsg = data;

            if (data.Contains("Open com failed"))
            {
                retCode = SerialPortCode.OpenPortFailed;
            }
            else if (data.Contains("block") && data.Contains("total"))
            {
                if (totalNum == -1)
                {
                    totalNum = int.Parse(FunctionHelper.GetSpecifiedString(data.Trim() + " ", "total ", " "));
                }

                if (totalNum <= 0)
                {
                    totalNum = 1;
                }

                // In this mode the block number is read up to " ," rather than ",".
                int blockNum = int.Parse(FunctionHelper.GetSpecifiedString(data, "block ", " ,"));
                if (blockNum != totalNum)
                {
                    SendBurnProgress(blockNum * 100 / totalNum);
                }
            }
            else if (data.Contains("Operation OK"))
            {
                // This mode reports success with "Operation OK" instead of "Update OK!".
                SendBurnProgress(100);
                retCode = CommonCode.BurnedSuccessfully;
            }
            else if (data.Contains("timeout or comm error"))
            {
                retCode = CommonCode.OperationTimeout;
            }
        }
    }
}
