/*
 * Flashes the first firmware file to an RTL8762C board by running a command-line tool on a serial
 * port. CallBurnTool reads the tool's output, numbered "CMD[n]" lines drive progress and the step
 * count, while "-OK-" and "-ERR:" lines set a success flag. A run counts as burned only if no
 * error line appeared and the last step reached 20. The wait is bounded at 60 seconds, and
 * afterwards any leftover tool process is killed by name and id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.SerialPort
{
    public class RTL8762CBurn : SpecifiedBurnBase
    {
        private int processId = -1;
        public override bool BurnFirmware(string portName, int baudRate,
                    IList<FirmwareInfoModel> firmwareList,
                    string toolRootPath, out BurnResultModel retMsg)
        {
            var burnToolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.RTL8762CTool);
            if (!IsInputParasCorrect(portName, burnToolPath, firmwareList, out retMsg))
            {
                return false;
            }

            // Only firmwareList[0] is passed; port and baud rate come straight from the caller.
            var cmdParas = string.Format("-c {0} -b {1} -P \"{2}\" -r -M 1", portName, baudRate, firmwareList[0].FilePath);
            SendBurnMessage(CommonCode.StartBurn);
            return CallBurnTool(cmdParas, burnToolPath, out retMsg);
        }

        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            BurnResultModel retMsg;
            var ret = BurnFirmware(portName, baudRate, firmwareList, BurnBaseInfo.ToolRootDir, out retMsg);
            return ReturnResult(ret, retMsg);
        }

        private bool CallBurnTool(string cmd, string toolPath, out BurnResultModel retMsg)
        {
            var process = new Process();
            // step holds the last parsed CMD number, result turns false for good on the first
            // "-ERR:" line, and resultStr keeps the latest other line seen while result is still
            // true.
            var step = 0;
            var result = true;
            string resultStr = "";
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
                    if (e.Data == null)
                    {
                        return;
                    }

                    SendBurnLog(e.Data);
                    if (e.Data.Contains("CMD["))
                    {
                        // A line whose text before "]" is not an integer after removing "CMD["
                        // is ignored.
                        int command;
                        if (!int.TryParse(e.Data.Split(']')[0].Replace("CMD[", ""), out command))
                        {
                            return;
                        }
                        // Each step is worth 5 percent: CMD[12] gives 60, and CMD[21] gives 105,
                        // which is over 100 and is sent as 99.
                        progress = 5 * command;
                        if (progress > 100)
                        {
                            SendBurnProgress(99);
                        }
                        else
                        {
                            SendBurnProgress(progress);
                        }

                        // step is overwritten, not maximised, so a lower number after a higher one
                        // lowers it.
                        step = command;
                    }
                    else if (e.Data.Contains("-ERR:") || e.Data.Contains("-OK-"))
                    {
                        if (result)
                        {
                            // Once an "-ERR:" line sets result to false, later "-OK-" lines cannot
                            // set it back.
                            result = !e.Data.Contains("-ERR:");
                        }
                    }
                    else
                    {
                        if (result)
                        {
                            resultStr = e.Data;
                        }
                    }
                };

                process.Start();
                processId = process.Id;
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // If the tool is still running after 60 seconds, the code goes on without waiting
                // and the finally block kills it.
                if (process.WaitForExit(60000))          // 等待烧录状态，如果状态返回完成则直接关闭进程，否则在小于等于60秒内结束进程
                {
                    // Let the async readers drain the remaining output before reading the result.
                    process.WaitForExit();
                }

                // Success needs both no error line and a last step of 20 or more, e.g. an output
                // ending at CMD[19] fails even with only "-OK-" lines.
                if (result && step >= 20)   // 都设置成ok，并且执行过程的步骤数正常
                {
                    retMsg.Code = CommonCode.BurnedSuccessfully;
                    if (progress < 100)
                    {
                        SendBurnProgress(100);
                    }
                }
                else
                {
                    // An empty resultStr means no plain output arrived, which is reported as a
                    // timeout; otherwise the failure is BurningFailed.
                    retMsg.Code = string.IsNullOrEmpty(resultStr) ? CommonCode.OperationTimeout : CommonCode.BurningFailed;
                }
            }
            catch (Exception ex)
            {
                retMsg.Code = CommonCode.BurnExecAbnormal;
                errMsg = string.Format("RTL8762C烧录失败，参数：{0}，原因：{1}", cmd, ex);
            }
            finally
            {
                if (process != null)
                {
                    process.Close();
                }

                // processId is set once Start succeeds; Close alone does not end the tool, so the
                // "mpcli" process with that id is killed here, also after a timeout.
                if (processId != -1)
                {
                    Thread.Sleep(5);
                    ProcessHelper.KillProcess("mpcli", processId);
                }
            }

            retMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(retMsg.Code);
            retMsg.MessageDetail = errMsg;
            return retMsg.Code == CommonCode.BurnedSuccessfully;
        }
    }
}
