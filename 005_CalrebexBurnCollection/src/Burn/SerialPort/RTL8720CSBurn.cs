/*
 * Flashes the first file of a firmware list to an RTL8720CS board through an external download
 * tool that is driven over a serial port. BurnFirmware validates the inputs and builds the command
 * line for the amebad chip. CallBurnTool runs the tool hidden and parses its standard output into
 * status messages, progress and a result code. It waits for the tool to exit and stores that code,
 * with its description, in a BurnResultModel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.SerialPort
{
    public class RTL8720CSBurn : SpecifiedBurnBase
    {
        private int processId = -1;

        public override bool BurnFirmware(string portName, int baudRate,
                    IList<FirmwareInfoModel> firmwareList,
                    string toolRootPath, out BurnResultModel retMsg)
        {
            // Validation needs the resolved tool path so a missing executable is reported before
            // any process starts.
            var burnToolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.RTL8720CSTool);
            if (!IsInputParasCorrect(portName, burnToolPath, firmwareList, out retMsg))
            {
                return false;
            }

            // Always writes firmwareList[0] with size 0x200000 at 0x08000000, whatever the file
            // name; unlike the RTL8710BN path, no hardware reset comes first.
            var cmdParas = string.Format("-download -p {0} -chip amebad -file \"{1}\" -size 0x200000 -b {2} -addr 0x08000000", portName, firmwareList[0].FilePath, baudRate);
            SendBurnMessage(CommonCode.StartBurn);
            return CallBurnTool(cmdParas, burnToolPath, out retMsg);
        }


        /// <summary>
        /// Uses BurnBaseInfo.ToolRootDir as the tool root and wraps the outcome with ReturnResult.
        /// </summary>
        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            BurnResultModel retMsg;
            var ret = BurnFirmware(portName, baudRate, firmwareList, BurnBaseInfo.ToolRootDir, out retMsg);
            return ReturnResult(ret, retMsg);
        }

        private bool CallBurnTool(string cmd, string toolPath, out BurnResultModel retMsg)
        {
            var process = new Process();
            // -1 means no outcome yet; the handler sets it once and the code after WaitForExit
            // maps it.
            var result = -1;
            retMsg = new BurnResultModel();
            var progress = 0;

            errMsg = string.Empty;
            try
            {
                process.StartInfo.FileName = toolPath;
                process.StartInfo.Arguments = cmd;
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(toolPath);
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.OutputDataReceived += (sender, e) =>
                {
                    // After the first decisive line, all further output is ignored.
                    if (result != -1)
                    {
                        return;
                    }

                    if (e.Data == null)
                    {
                        return;
                    }

                    // Output lines are matched by substring in this order and, in this class, are
                    // not forwarded to the burn log.
                    if (e.Data.Contains("Ready"))
                    {
                        SendBurnMessage(CommonCode.StartErase);
                        SendBurnProgress(5);
                    }
                    else if (e.Data.Contains("Programming"))
                    {
                        SendBurnMessage(CommonCode.StartBurn);
                        var tmpPercent = 0;
                        if (GetPercentValue(e.Data, out tmpPercent))
                        {
                            // Capped at 95, e.g. a parsed 97 becomes 95, so the bar only reaches
                            // 100 after a success line and a clean exit.
                            SendBurnProgress(Math.Min(tmpPercent, 95));
                        }
                    }
                    else if (e.Data.Contains("Finished") && e.Data.Contains("Success"))
                    {
                        result = CommonCode.BurnedSuccessfully;
                    }
                    else
                    {
                        // Each phrase is tested separately; if one line holds more than one, the
                        // last match decides result.
                        if (e.Data.Contains("Open COM error"))
                        {
                            SendBurnMessage(SerialPortCode.OpenPortFailed);   // 打开串口失败
                            result = SerialPortCode.OpenPortFailed;
                        }

                        if (e.Data.Contains("Ameba not in download mode"))
                        {
                            SendBurnMessage(CommonCode.BurnStatusError);   // 烧录状态异常
                            result = CommonCode.BurnStatusError;
                        }

                        if (e.Data.Contains("Data transmit error"))
                        {
                            SendBurnMessage(SerialPortCode.SendDataFailed);   // 发送数据失败
                            result = SerialPortCode.SendDataFailed;
                        }
                    }
                };
                // Draining standard error keeps the redirected pipe from filling; its content is
                // not used.
                process.ErrorDataReceived += (sender, e) =>
                {
                };

                process.Start();
                processId = process.Id;
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();    // 这里是等待上个方法的执行输出完成,执行完成时才会输出下面的语句

                // Codes of zero or above pass through; a run that ends without a decisive line
                // keeps -1 and is reported as BurningFailed.
                if (result == CommonCode.BurnedSuccessfully)
                {
                    retMsg.Code = CommonCode.BurnedSuccessfully;
                    if (progress < 100)
                    {
                        SendBurnProgress(100);
                    }
                }
                else if (result >= 0)
                {
                    retMsg.Code = result;
                }
                else
                {
                    retMsg.Code = CommonCode.BurningFailed;
                }
            }
            catch (Exception ex)
            {
                // Exceptions while starting or waiting become BurnExecAbnormal, and errMsg keeps
                // the command and exception for MessageDetail.
                retMsg.Code = CommonCode.BurnExecAbnormal;
                errMsg = string.Format("cmd：{0}，exception：{1}", cmd, ex);
            }
            finally
            {
                if (process != null)
                {
                    process.Close();
                }
            }

            // errMsg is empty unless the catch ran, so MessageDetail is blank on normal outcomes.
            retMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(retMsg.Code);
            retMsg.MessageDetail = errMsg;
            return retMsg.Code == CommonCode.BurnedSuccessfully;
        }

        /// <summary>
        /// Returns false with percent 0 when the trimmed text between "Progress": and } is not
        /// numeric, e.g. a line without those markers gives no progress update.
        /// </summary>
        public bool GetPercentValue(string source, out int percent)
        {
            var strPercent = FunctionHelper.GetSpecifiedString(source, "\"Progress\":", "}");
            strPercent = strPercent.Trim();
            if (FunctionHelper.IsNumeric(strPercent))
            {
                percent = int.Parse(strPercent);
            }
            else
            {
                percent = 0;
                return false;
            }

            return true;
        }
    }
}
