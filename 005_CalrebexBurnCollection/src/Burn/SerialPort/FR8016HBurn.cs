/*
 * Runs the chip's external download tool as a hidden child process and turns its standard-output
 * lines into burn log entries, progress, status messages and a final result code. The
 * four-argument BurnFirmware checks its inputs through the base class, builds the command line
 * from the port, the baud rate and the first firmware entry, then hands off to CallBurnTool. The
 * three-argument overload does the same using BurnBaseInfo.ToolRootDir and wraps the outcome with
 * ReturnResult. Output lines are decoded by FunctionHelper.ParseProgressInfo, and the first line
 * that settles the outcome fixes the result code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.SerialPort
{
    /// <summary>
    /// FR8016H下载工具类
    /// </summary>
    public class FR8016HBurn : SpecifiedBurnBase
    {
        /// <summary>
        /// Holds the id of the tool process once it has started; it is -1 until then, and the code
        /// shown only writes it.
        /// </summary>
        int processId = -1;
        public override bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            string toolFilePath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.FR8016HTool);
            if (!IsInputParasCorrect(portName, toolFilePath, firmwareList, out retMsg))
            {
                return false;
            }
            // Only firmwareList[0] is burned, and any further entries are ignored; IsNeedFormat
            // adds the "-mass" switch, otherwise the last token is empty.
            string format = firmwareList[0].IsNeedFormat ? "-mass" : "";
            // For example, COM3, 115200 and C:\fw\a.bin with formatting give: -download -p COM3 -b
            // 115200 -file "C:\fw\a.bin" -mass. The quotes keep a path with spaces as one
            // argument.
            string cmd = string.Format("-download -p {0} -b {1} -file \"{2}\" {3}", portName, baudRate, firmwareList[0].FilePath, format);
            SendBurnLog(cmd);
            SendBurnMessage(CommonCode.StartBurn);
            return CallBurnTool(cmd, toolFilePath, out retMsg);
        }

        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            BurnResultModel burnMsg;
            var ret = BurnFirmware(portName, baudRate, firmwareList, BurnBaseInfo.ToolRootDir, out burnMsg);
            return ReturnResult(ret, burnMsg);
        }
        /// <summary>
        /// The handlers below run on reader threads and share the local result with this method; -1
        /// means no line has decided the outcome yet.
        /// </summary>
        private bool CallBurnTool(string cmd, string toolPath, out BurnResultModel retMsg)
        {
            Process process = null;
            int result = -1;
            retMsg = new BurnResultModel();
            int progress = 0;
            // errMsg is an inherited field; it is cleared so that detail left from an earlier burn
            // does not end up in this result.
            errMsg = "";
            try
            {
                process = new Process();
                process.StartInfo.FileName = toolPath;
                process.StartInfo.Arguments = cmd;
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(toolPath);
                // Redirecting the streams requires UseShellExecute to be false.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;

                process.OutputDataReceived += (sender, e) =>
                {
                    // Once a result is set, every later line is dropped, including from the log,
                    // so a later line cannot overwrite the code.
                    if (result != -1)
                    {
                       
                        return;
                    }
                    // A null Data marks the end of the redirected stream.
                    if (e.Data == null)
                    {
                        return;
                    }
                    SendBurnLog(e.Data);
                    int percent;
                    // Reported progress is capped at 98 so the bar only reaches 100 after success
                    // is confirmed.
                    if (e.Data.Contains("Progress") &&  GetPercentValue(e.Data, out percent))
                    {
                        base.SendBurnProgress(Math.Min(percent, 98));
                    }

                    if (e.Data.Contains("Finished"))
                    {
                        result = CommonCode.BurnedSuccessfully;
                        base.SendBurnLog("ALL SUCCESS");
                    }
                    else if (e.Data.Contains("\"Fail\""))
                    {
                        // A "Fail" line that ParseProgressInfo cannot decode becomes the generic
                        // BurningFailed.
                        var progressInfo = FunctionHelper.ParseProgressInfo(e.Data);
                        if(progressInfo==null)
                        {
                            SendBurnMessage(CommonCode.BurningFailed);
                            result =CommonCode.BurningFailed;
                            return;
                        }
                        // Tool codes 2 to 10 each map to one message and result; any other code
                        // sends nothing and leaves result at -1, so later lines are still read and
                        // the run ends as BurningFailed if none of them decides it.
                        if (progressInfo.Code == 2)
                        {
                            SendBurnMessage(SerialPortCode.OpenPortFailed);
                            result = SerialPortCode.OpenPortFailed;
                        }
                        if (progressInfo.Code == 3)
                        {
                            SendBurnMessage(CommonCode.EraseFailed);
                            result = CommonCode.EraseFailed;
                        }
                        if (progressInfo.Code == 4)
                        {
                            SendBurnMessage(CommonCode.WriteFlashError);
                            result = CommonCode.WriteFlashError;
                        }
                        if (progressInfo.Code == 5)
                        {
                            SendBurnMessage(CommonCode.WriteFailed);
                            result = CommonCode.WriteFailed;
                        }
                        if (progressInfo.Code == 6)
                        {
                            SendBurnMessage(CommonCode.ParameterError);
                            result = CommonCode.ParameterError;
                        }
                        if (progressInfo.Code == 7)
                        {
                            SendBurnMessage(CommonCode.FileOpenFailed);
                            result = CommonCode.FileOpenFailed;
                        }
                        if (progressInfo.Code == 8)
                        {
                            SendBurnMessage(SerialPortCode.SetBaudRateFailed);
                            result = SerialPortCode.SetBaudRateFailed;
                        }
                        if (progressInfo.Code == 9)
                        {
                            SendBurnMessage(SerialPortCode.SerialPortNoExist);
                            result = SerialPortCode.SerialPortNoExist;
                        }
                        if (progressInfo.Code == 10)
                        {
                            SendBurnMessage(CommonCode.NotInBootMode);
                            result = CommonCode.NotInBootMode;
                        }
                    }
                };
                // Standard-error lines are only logged with a prefix and never affect the result.
                process.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data == null)
                    {
                        return;
                    }
                    SendBurnLog("ErrorDataReceived:" + e.Data);
                };
                // Both handlers are attached before Start, and asynchronous reading begins only
                // after Start, as Process requires.
                process.Start();
                this.processId = process.Id;
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // With asynchronous readers, the parameterless WaitForExit also waits for both
                // redirected streams to reach their end.
                process.WaitForExit();
                // If nothing has decided the result, the method pauses one second before reading
                // it, so a handler still running on another thread can set it.
                if (result == -1)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                if (result == CommonCode.BurnedSuccessfully)
                {
                    retMsg.Code = CommonCode.BurnedSuccessfully;
                    if (progress < 100)
                    {
                        SendBurnProgress(100);
                    }
                }
                else
                {
                    // Any failure code the handler stored is passed through as it is; -1, meaning
                    // the tool exited without a decisive line, becomes BurningFailed.
                    if (result >= 0)
                    {
                        retMsg.Code = result;
                    }
                    else
                    {
                        retMsg.Code = CommonCode.BurningFailed;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from starting or waiting on the tool gives BurnExecAbnormal, and
                // the command and exception text are kept as the detail.
                retMsg.Code = CommonCode.BurnExecAbnormal;
                errMsg = string.Format("cmd：{0}，exception：{1}", cmd, ex);
                SendBurnLog(errMsg);
            }
            finally
            {
                if (process != null)
                {
                    process.Close();
                }
            }
            // Message is looked up from the final code, and MessageDetail is only non-empty after
            // an exception.
            retMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(retMsg.Code);
            retMsg.MessageDetail = errMsg;
            SendBurnLog("retCode=" + retMsg.Code);
            return retMsg.Code == CommonCode.BurnedSuccessfully;
        }

        /// <summary>
        /// Delegates to FunctionHelper.ParseProgressInfo; when the line cannot be parsed it returns
        /// false and a percent of 0.
        /// </summary>
        public  bool GetPercentValue(string source, out int percent)
        {
            var  info = FunctionHelper.ParseProgressInfo(source);
            if(info==null)
            {
                percent = 0;
                return false;
            }
            percent = info.Progress;          
            return true;
        }
    }
}
