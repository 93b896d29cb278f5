/*
 * Burns firmware to an RDA5981 chip by running an external download tool and watching its output
 * through two event handlers. CallBurnTool starts the process and waits up to 50 seconds. The run
 * counts as successful only if the output handler saw the verify line, which sets the result
 * field. The handlers also forward log text, status messages and packet progress, and the standard
 * error handler keeps the last error line for the detail text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.SerialPort
{
    /// <summary>
    /// Rda5981烧录
    /// </summary>
    public class Rda5981Burn : SpecifiedBurnBase
    {
        /// <summary>
        /// Set only by OutputDataReceived on the verify line; CallBurnTool clears it before each
        /// run.
        /// </summary>
        private bool result = false;

        public override bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList,
            string toolRootPath, out BurnResultModel retMsg)
        {
            var toolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.Rda5981Tool);

            if (!IsInputParasCorrect(portName, toolPath, firmwareList, out retMsg))
            {
                return false;
            }

            // Speed, image size and flash address are fixed in the command text. Only the port and
            // the first firmware path come from the caller.
            string bdmCmd = $"--p {portName} --file \"{firmwareList[0].FilePath}\" --size 2M --b 921600 --addr 0x1000";

            return CallBurnTool(bdmCmd, toolPath, out retMsg);
        }

        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            bool result;
            BurnResultModel model;
            result = BurnFirmware(portName, baudRate, firmwareList, BurnBaseInfo.ToolRootDir, out model);
            return ReturnResult(result, model);
        }

        private bool CallBurnTool(string cmd, string toolPath, out BurnResultModel retMsg)
        {
            result = false;
            int processId = -1;
            Process process = null;
            errMsg = "";

            // Starts as success and is downgraded when the verify line was not seen or an
            // exception occurs.
            int anaysisResult = CommonCode.BurnedSuccessfully;

            try
            {
                process = new Process();
                process.StartInfo.FileName = toolPath; //指定启动进程是调用的应用程序和命令行参数；
                process.StartInfo.Arguments = cmd;
                process.StartInfo.UseShellExecute = false; //不使用系统外壳程序启动进程 
                process.StartInfo.RedirectStandardInput = true; //重定向输入
                process.StartInfo.RedirectStandardOutput = true; //重定向标准输出
                process.StartInfo.RedirectStandardError = true; //重定向错误输出
                process.StartInfo.CreateNoWindow = true; //不显示程序窗口
                process.OutputDataReceived += OutputDataReceived;
                process.ErrorDataReceived += ErrorDataReceived;

                process.Start();
                processId = process.Id;

                process.BeginOutputReadLine(); //开始异步读取
                process.BeginErrorReadLine(); //开始异步读取

                // If the tool exits within 50 seconds, the untimed wait lets the asynchronous
                // readers finish. On timeout the code goes on with the tool possibly still
                // running; result is still false, so the run becomes BurningFailed. The finally
                // block then calls ProcessHelper.KillProcess with the stored id.
                if (process.WaitForExit(50000))
                {
                    // Let the async readers drain the remaining output before reading the result.
                    process.WaitForExit();
                }
                //停止进程
                process.Close();

                if (!this.result)
                {
                    anaysisResult = CommonCode.BurningFailed;
                }
            }
            catch (Exception ex)
            {
                anaysisResult = CommonCode.BurnExecAbnormal;
                errMsg = $"RDA5981类烧录失败，参数：{cmd}，原因：{ex}";
            }
            finally
            {
                if (process != null)
                {
                    process.Close();
                }

                // processId is set only after Start returns, so a launch failure skips the kill.
                if (processId != -1)
                {
                    Thread.Sleep(5);
                    ProcessHelper.KillProcess("DownloadCmd", processId);
                }
            }

            // ReturnMessage receives the code, whether it means success, and any error text.
            return ReturnMessage(anaysisResult, out retMsg,
                anaysisResult == CommonCode.BurnedSuccessfully,
                errMsg);
        }


        #region MyRegion

        private void ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Data))
            {
                return;
            }

            SendBurnLog(e.Data);

            // Each error line overwrites errMsg, so the last one is reported.
            errMsg = e.Data; //错误信息
        }

        private void OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Data))
            {
                return;
            }

            SendBurnLog(e.Data);

            // These are exact-match lines, and "Verify done." is the only one that marks success.
            if (e.Data.Equals("Waiting for plug in..."))
            {
                SendBurnMessage(SerialPortCode.WaitPowerUp);
            }
            else if (e.Data.Contains("[Send Packet: "))
            {
                SendBurnMessage(CommonCode.StartBurn);
                string[] packInfo = e.Data.Replace("[Send Packet: ", "").Replace("]", "").Split('/');
                // For example, "[Send Packet: 50/200]" gives 50*100/200-1 = 24. The minus one
                // keeps progress below 100 until verification reports done. A malformed line or a
                // zero total is skipped without a progress update.
                int sent, total;
                if (packInfo.Length >= 2 && int.TryParse(packInfo[0], out sent) &&
                    int.TryParse(packInfo[1], out total) && total != 0)
                {
                    SendBurnProgress(sent * 100 / total - 1);
                }
            }
            else if (e.Data.Equals("Verify done."))
            {
                SendBurnProgress(100);
                result = true;
            }
        }

        #endregion
    }
}
