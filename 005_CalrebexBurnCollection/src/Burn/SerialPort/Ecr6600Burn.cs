/*
 * Burns firmware to an ECR6600 board over a serial port by running an external command-line tool
 * and reading its standard output line by line. BurnFirmware builds the tool path and arguments,
 * then CallBurnTool starts the process and waits for it to exit. While it waits, a handler turns
 * recognised output lines into log text, status messages, progress and a result code. The first
 * line that sets a code stops further parsing, and that code becomes a BurnResultModel with a
 * looked-up message. GetPercentValue pulls the progress number out of a programming line.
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
    public class ECR6600Burn : SpecifiedBurnBase
    {
        private int processId = -1;

        public override bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList,
             string toolRootPath, out BurnResultModel retMsg)
        {
            // The tool takes the port number alone, so "com7" becomes "7"; ToUpper makes the strip
            // work for any letter case.
            string comInfo = portName.ToUpper().Replace("COM", "");

            var toolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.ECR6600Tool);
            // When the check fails, retMsg comes from IsInputParasCorrect and the tool is never
            // started.
            if (!IsInputParasCorrect(portName, toolPath, firmwareList, out retMsg))
            {
                return false;
            }

            // The boot baud stays at 115200 while baudRate sets the download speed. Only the first
            // firmware entry is burned, and its path is quoted so spaces survive.
            string cmd = $" -bootbaud 115200 -b {baudRate} -flowcontrol 1 -p {comInfo} -file \"{firmwareList[0].FilePath}\"";
            SendBurnLog(toolPath + " " + cmd);
            SendBurnMessage(CommonCode.StartBurn); //开始烧录
            return CallBurnTool(cmd, toolPath, out retMsg);
        }

        /// <summary>
        /// Runs the same burn with the tool root from BurnBaseInfo and wraps the bool and result
        /// model through ReturnResult.
        /// </summary>
        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            bool result;
            BurnResultModel model;
            result = BurnFirmware(portName, baudRate, firmwareList, BurnBaseInfo.ToolRootDir, out model);
            return ReturnResult(result, model);
        }
        
        /// <summary>
        /// result starts at -1, meaning no outcome yet. The output handler sets it from the first
        /// matching line, and the code after WaitForExit maps it to retMsg.Code.
        /// </summary>
        private bool CallBurnTool(string cmd, string toolPath, out BurnResultModel retMsg)
        {
            Process process = new Process();
            int result = -1;
            retMsg = new BurnResultModel();

            int percent = 0;

            // errMsg is a shared field, so it is cleared first; otherwise text from an earlier
            // failed run would end up in this run's MessageDetail.
            errMsg = "";

            try
            {
                process.StartInfo.FileName = toolPath; //指定启动进程是调用的应用程序和命令行参数；
                process.StartInfo.Arguments = cmd;
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(toolPath);
                process.StartInfo.UseShellExecute = false; //不使用系统外壳程序启动进程 
                process.StartInfo.RedirectStandardInput = true; //重定向输入
                process.StartInfo.RedirectStandardOutput = true; //重定向标准输出
                process.StartInfo.RedirectStandardError = true; //重定向错误输出
                process.StartInfo.CreateNoWindow = true; //不显示程序窗口

                process.OutputDataReceived += (sender, e) =>
                {
                    // Once a line has set a result, later output is neither logged nor parsed, so
                    // the first outcome wins.
                    if (result != -1)
                    {
                        return;
                    }

                    if (e.Data == null)
                    {
                        return;
                    }

                    SendBurnLog(e.Data);

                    // The checks form one else-if chain, so each line triggers at most one branch,
                    // tested in this order.
                    if (e.Data.Contains("Ready"))
                    {
                        SendBurnMessage(CommonCode.StartErase); //开始擦除
                        SendBurnProgress(5);
                    }
                    else if (e.Data.Contains("Programming"))
                    {
                        SendBurnMessage(CommonCode.StartBurn); //开始烧录
                        int linePercent;
                        if (GetPercentValue(e.Data, out linePercent))
                        {
                            // Capping at totalProgress minus 5 keeps a programming line from
                            // showing completion; with a totalProgress of 100, a line reporting
                            // 100 shows 95.
                            SendBurnProgress(Math.Min(linePercent, totalProgress - 5));
                        }
                    }
                    else if (e.Data.Contains("Finished") && e.Data.Contains("Success"))
                    {
                        result = CommonCode.BurnedSuccessfully;
                    }
                    else if (e.Data.Contains("\"Code\": 10001"))
                    {
                        SendBurnMessage(CommonCode.ParameterError); //传入参数错误
                        result = CommonCode.ParameterError;
                    }
                    else if (e.Data.Contains("\"Code\": 10002"))
                    {
                        SendBurnMessage(SerialPortCode.OpenPortFailed); //打开端口失败
                        result = SerialPortCode.OpenPortFailed;
                    }
                    else if (e.Data.Contains("\"Code\": 10003"))
                    {
                        SendBurnMessage(CommonCode.ReadFirmwareFailed); //读取固件失败
                        result = CommonCode.ReadFirmwareFailed;
                    }
                    else if (e.Data.Contains("\"Code\": 10004"))
                    {
                        SendBurnMessage(CommonCode.NotInBootMode); //未进入下载模式
                        result = CommonCode.NotInBootMode;
                    }
                    else if (e.Data.Contains("\"Code\": 10005"))
                    {
                        SendBurnMessage(SerialPortCode.SetBaudRateFailed); //修改波特率失败
                        result = SerialPortCode.SetBaudRateFailed;
                    }
                    else if (e.Data.Contains("\"Code\": 10006"))
                    {
                        SendBurnMessage(CommonCode.WriteFlashError); //写Flash错误
                        result = CommonCode.WriteFlashError;
                    }
                    else if (e.Data.Contains("\"Code\": 10007"))
                    {
                        SendBurnMessage(CommonCode.ResetDeviceFailed); //重启设备失败
                        result = CommonCode.ResetDeviceFailed;
                    }
                };
                // Standard error is only logged and never changes the result.
                process.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data == null)
                    {
                        return;
                    }
                    SendBurnLog(e.Data);
                };
                process.Start();
                processId = process.Id;
                process.BeginOutputReadLine(); //开始异步读取
                process.BeginErrorReadLine(); //开始异步读取
                // There is no timeout, so a tool that never exits blocks this call. With
                // asynchronous reading, this overload also waits for the handlers to reach the end
                // of the stream, so result is final afterwards.
                process.WaitForExit();

                // Success pushes progress to totalProgress. A non-negative code set by a failure
                // line is returned as is, and -1, when no line matched, becomes BurningFailed.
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
                // A failure to launch or run the tool gives BurnExecAbnormal, with the command and
                // exception kept for MessageDetail.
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

            return retMsg.Code == CommonCode.BurnedSuccessfully;
        }

        /// <summary>
        /// [Info] WrProgress: {"Code": 10008,"Num": 4,"Progress": 80,"SumNum": 5}
        /// </summary>
        /// <param name="source"></param>
        /// <param name="percent"></param>
        public bool GetPercentValue(string source, out int percent)
        {
            // Takes the text after the Progress key up to the closing brace and strips quotes and
            // spaces. It is accepted only if numeric; otherwise percent is 0 and false is
            // returned.
            string percentStr = FunctionHelper.GetSpecifiedString(source, "\"Progress\":", "}");
            percentStr = percentStr.Replace("\"", "");
            percentStr = percentStr.Trim();
            if (FunctionHelper.IsNumeric(percentStr))
            {
                percent = int.Parse(percentStr);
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
