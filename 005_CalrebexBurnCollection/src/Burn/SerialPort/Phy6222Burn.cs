/*
 * Burns firmware to a PHY6222 chip by running an external command-line tool over a serial port and
 * reading its standard output. BurnFirmware builds the arguments from the first firmware entry,
 * and CallBurnTool starts the process and waits for it to exit. While it runs, each output line
 * becomes log text, progress, status messages or a result code. The final code becomes a
 * BurnResultModel with a looked-up message. GetPercentValue reads the progress number out of a
 * JSON-like progress line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.SerialPort
{
    public class PHY6222Burn : SpecifiedBurnBase
    {
        private int processId = -1;

        public override bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList,
            string toolRootPath, out BurnResultModel retMsg)
        {
            var toolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.PHY6222Tool);

            if (!IsInputParasCorrect(portName, toolPath, firmwareList, out retMsg))
            {
                return false;
            }

            // The flag is inverted from IsNeedFormat: a firmware that needs formatting passes -e
            // 0, otherwise -e 1.
            int eraseFlash = firmwareList[0].IsNeedFormat ? 0 : 1;
            // The full port name, such as COM21, is passed. With UseShellExecute off no shell
            // runs, so the text after the -L option reaches the tool as ordinary arguments rather
            // than as a pipe.
            string cmd = $"-P {portName} --dwc UXTDWU -s 0 -e {eraseFlash} -u {baudRate} -w \"{firmwareList[0].FilePath}\" -L 1 echo.| pause";

            // The burn-started message goes out before the tool is launched.
            SendBurnMessage(CommonCode.StartBurn);

            return CallBurnTool(cmd, toolPath, out retMsg);
        }

        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            bool result;
            BurnResultModel model;
            result = BurnFirmware(portName, baudRate, firmwareList, BurnBaseInfo.ToolRootDir, out model);
            return ReturnResult(result, model);
        }

        /// <summary>
        /// result starts at -1 for no outcome. The output handler sets it, and after the process
        /// exits it is mapped to retMsg.Code.
        /// </summary>
        private bool CallBurnTool(string cmd, string toolPath, out BurnResultModel retMsg)
        {
            var process = new Process();
            int result = -1;
            retMsg = new BurnResultModel();

            int percent = 0;

            errMsg = "";

            try
            {
                process.StartInfo.FileName = toolPath;//指定启动进程是调用的应用程序和命令行参数；
                process.StartInfo.Arguments = cmd;
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(toolPath);
                process.StartInfo.UseShellExecute = false; //不使用系统外壳程序启动进程 
                process.StartInfo.RedirectStandardInput = true; //重定向输入
                process.StartInfo.RedirectStandardOutput = true; //重定向标准输出
                process.StartInfo.RedirectStandardError = true; //重定向错误输出
                process.StartInfo.CreateNoWindow = true; //不显示程序窗口

                process.OutputDataReceived += (sender, e) =>
                {
                    // After any result is set, later lines are ignored, so the first outcome wins.
                    if (result != -1)
                    {
                        return;
                    }

                    if (e.Data == null)
                    {
                        return;
                    }

                    SendBurnLog(e.Data);

                    if (e.Data.Contains("Progress"))
                    {
                        SendBurnMessage(CommonCode.StartBurn);
                        int linePercent;
                        if (GetPercentValue(e.Data, out linePercent))
                        {
                            // Capping at totalProgress minus 2 means a line reporting 100 shows 98
                            // with a totalProgress of 100, until success is seen.
                            SendBurnProgress(Math.Min(linePercent, totalProgress - 2));
                        }
                    }

                    // Returns at once, so a success line is never also checked against the failure
                    // patterns.
                    if (e.Data.Contains("[All Success]"))
                    {
                        result = CommonCode.BurnedSuccessfully;

                        SendBurnLog("ALL SUCCESS");

                        return;
                    }

                    // These are separate ifs, not else-if, and they match substrings, so one line
                    // can hit more than one. For a line with "Code":12, the "Code":1 check matches
                    // first, then "Code":12 overwrites the result with ConnectDeviceFail, and both
                    // messages are sent. Keeping the checks in ascending order is what leaves the
                    // two-digit code as the final result.
                    if (e.Data.Contains("\"Status\":\"Fail\",\"Code\":0"))
                    {
                        SendBurnMessage(CommonCode.NotInBootMode);
                        result = CommonCode.NotInBootMode;
                    }

                    if (e.Data.Contains("\"Status\":\"Fail\",\"Code\":1"))
                    {
                        SendBurnMessage(SerialPortCode.OpenPortFailed);
                        result = SerialPortCode.OpenPortFailed;
                    }

                    if (e.Data.Contains("\"Status\":\"Fail\",\"Code\":2"))
                    {
                        SendBurnMessage(CommonCode.EraseFailed);
                        result = CommonCode.EraseFailed;
                    }

                    if (e.Data.Contains("\"Status\":\"Fail\",\"Code\":3"))
                    {
                        SendBurnMessage(SerialPortCode.SetBaudRateFailed);
                        result = SerialPortCode.SetBaudRateFailed;
                    }

                    if (e.Data.Contains("\"Status\":\"Fail\",\"Code\":4"))
                    {
                        SendBurnMessage(CommonCode.WriteFlashError);
                        result = CommonCode.WriteFlashError;
                    }

                    if (e.Data.Contains("\"Status\":\"Fail\",\"Code\":5"))
                    {
                        SendBurnMessage(SerialPortCode.WriteRegisterFail);
                        result = SerialPortCode.WriteRegisterFail;
                    }

                    if (e.Data.Contains("\"Status\":\"Fail\",\"Code\":6"))
                    {
                        SendBurnMessage(SerialPortCode.FirmwareNoExist);
                        result = SerialPortCode.FirmwareNoExist;
                    }

                    if (e.Data.Contains("\"Status\":\"Fail\",\"Code\":7"))
                    {
                        SendBurnMessage(SerialPortCode.FirmwareInvalid);
                        result = SerialPortCode.FirmwareInvalid;
                    }

                    if (e.Data.Contains("\"Status\":\"Fail\",\"Code\":8"))
                    {
                        SendBurnMessage(SerialPortCode.CSVFileNotExist);
                        result = SerialPortCode.CSVFileNotExist;
                    }

                    if (e.Data.Contains("\"Status\":\"Fail\",\"Code\":9"))
                    {
                        SendBurnMessage(SerialPortCode.CSVFileInvalid);
                        result = SerialPortCode.CSVFileInvalid;
                    }

                    if (e.Data.Contains("\"Status\":\"Fail\",\"Code\":10"))
                    {
                        SendBurnMessage(SerialPortCode.CSVLineOutOfIndex);
                        result = SerialPortCode.CSVLineOutOfIndex;
                    }

                    if (e.Data.Contains("\"Status\":\"Fail\",\"Code\":11"))
                    {
                        SendBurnMessage(SerialPortCode.BaudRateInvalid);
                        result = SerialPortCode.BaudRateInvalid;
                    }

                    if (e.Data.Contains("\"Status\":\"Fail\",\"Code\":12"))
                    {
                        SendBurnMessage(SerialPortCode.ConnectDeviceFail);
                        result = SerialPortCode.ConnectDeviceFail;
                    }
                };
                // Standard error is logged with a prefix and never sets the result.
                process.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data == null)
                    {
                        return;
                    }

                    SendBurnLog("ErrorDataReceived:" + e.Data);
                };
                process.Start();
                processId = process.Id;
                process.BeginOutputReadLine(); //开始异步读取
                process.BeginErrorReadLine();//开始异步读取

                // Waits with no timeout, so a tool that never exits blocks the burn.
                process.WaitForExit();

                // When no line gave a result, the thread pauses one second before the result is
                // evaluated, and the log line records this case.
                if (result == -1)
                {
                    SendBurnLog("result ==-1,sleep 1");
                    Thread.Sleep(1000);
                }

                // Success forces progress to totalProgress. A failure code set by the handler is
                // returned as is, and -1 becomes BurningFailed.
                if (result == CommonCode.BurnedSuccessfully)
                {
                    retMsg.Code = CommonCode.BurnedSuccessfully;
                    if (percent < 100)
                    {
                        SendBurnProgress(totalProgress);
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
                // Exceptions from starting or running the tool give BurnExecAbnormal, with the
                // command and exception kept in errMsg.
                retMsg.Code = CommonCode.BurnExecAbnormal;
                errMsg = $"cmd：{cmd}，exception：{ex}";
                SendBurnLog(errMsg);
            }
            finally
            {
                if (process != null)
                {
                    process.Close();
                }
            }

            retMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(retMsg.Code);
            retMsg.MessageDetail = errMsg;

            // The final code is logged for every outcome, including exceptions.
            SendBurnLog("retCode=" + retMsg.Code);

            return retMsg.Code == CommonCode.BurnedSuccessfully;
        }

        /// <summary>
        /// COM21[21:10:58]{"Status":"Progress","COM":"COM21","WorkingEnum":4,"SID":"61","Progress":58}
        /// </summary>
        /// <param name="source"></param>
        /// <param name="percent"></param>
        public bool GetPercentValue(string source, out int percent)
        {
            // Takes the text between the Progress key and the closing brace; for the line in the
            // summary above this is 58. An empty or non-numeric value gives 0 and false.
            string resultStr = FunctionHelper.GetSpecifiedString(source, "\"Progress\":", "}");
            resultStr = resultStr.Trim();
            if (string.IsNullOrEmpty(resultStr))
            {
                percent = 0;
                return false;
            }

            if (FunctionHelper.IsNumeric(resultStr))
            {
                percent = int.Parse(resultStr);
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
