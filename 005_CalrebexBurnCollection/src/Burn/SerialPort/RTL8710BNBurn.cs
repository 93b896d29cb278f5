/*
 * Flashes the first file of a firmware list to an RTL8710BN board by running an external download
 * tool on a serial port. BurnFirmware validates the inputs, resets the port hardware and builds
 * the tool's command line. CallBurnTool then runs the tool without a window and turns each line of
 * its standard output into log entries, status messages, progress and a result code. After the
 * tool exits, that code is mapped onto a BurnResultModel.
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
    public class RTL8710BNBurn : SpecifiedBurnBase
    {
        private int processId = -1;

        public override bool BurnFirmware(string portName, int baudRate,
                    IList<FirmwareInfoModel> firmwareList,
                    string toolRootPath, out BurnResultModel retMsg)
        {
            // The tool path is resolved before validation so IsInputParasCorrect can also check
            // that the executable exists; on any failed check retMsg already holds the error and
            // nothing is run.
            var burnToolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.RTL8710BNTool);
            if (!IsInputParasCorrect(portName, burnToolPath, firmwareList, out retMsg))
            {
                return false;
            }

            // RTL'S： 在烧录之前需要先执行第一次硬件复位
            SerialPortHelper.HardwareReset(portName);

            // Only firmwareList[0] is flashed, though every entry was checked. The default writes
            // size 0x200000 at 0x08000000; a path containing "system.bin", in any letter case,
            // switches to size 0x2000 at 0x08009000.
            var cmdParas = string.Format("-download -p {0} -chip amebaz -file \"{1}\" -size 0x200000 -b {2} -addr 0x08000000", portName, firmwareList[0].FilePath, baudRate);
            if (firmwareList[0].FilePath.ToLower().Contains("system.bin"))
            {
                cmdParas = string.Format("-download -p {0} -chip amebaz -file \"{1}\" -size 0x2000 -b {2} -addr 0x08009000", portName, firmwareList[0].FilePath, baudRate);
            }

            SendBurnLog(cmdParas);
            SendBurnMessage(CommonCode.StartBurn);
            return CallBurnTool(cmdParas, burnToolPath, out retMsg);
        }


        /// <summary>
        /// Burns with the tool root from BurnBaseInfo.ToolRootDir and converts the bool plus retMsg
        /// into a CommonResultModel via ReturnResult.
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
            // result stays -1 until the tool prints a line that decides the outcome; the output
            // handler writes it and the code after WaitForExit reads it.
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
                    // The first decisive line wins: once result is set, later output is neither
                    // logged nor parsed.
                    if (result != -1)
                    {
                        return;
                    }

                    if (e.Data == null)
                    {
                        return;
                    }

                    SendBurnLog(e.Data);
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
                            // Tool progress is capped at 95, e.g. 98 is reported as 95, so 100 is
                            // only sent after the process exits with success.
                            SendBurnProgress(Math.Min(tmpPercent, 95));
                        }
                    }
                    else if (e.Data.Contains("Finished") && e.Data.Contains("Success"))
                    {
                        result = CommonCode.BurnedSuccessfully;
                    }
                    else
                    {
                        // These three checks are independent, so a line matching several phrases
                        // sends each message and the last match sets result.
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
                // Standard error is read asynchronously and dropped, which keeps the redirected
                // stream drained so the tool is not blocked writing to it.
                process.ErrorDataReceived += (sender, e) =>
                {
                };

                process.Start();
                processId = process.Id;
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();    // 这里是等待上个方法的执行输出完成,执行完成时才会输出下面的语句

                // A recorded code of zero or above is returned as is; -1, meaning no decisive line
                // arrived before exit, becomes BurningFailed.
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
                // Any exception, such as Start failing, yields BurnExecAbnormal with the command
                // and exception text kept as the detail.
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

            // The description is looked up from the final code on every path; the bool is true
            // only for BurnedSuccessfully.
            retMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(retMsg.Code);
            retMsg.MessageDetail = errMsg;
            return retMsg.Code == CommonCode.BurnedSuccessfully;
        }

        /// <summary>
        /// The text GetSpecifiedString returns between "Progress": and } is trimmed and parsed if
        /// IsNumeric accepts it; otherwise percent is 0 and false means no progress is sent.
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
