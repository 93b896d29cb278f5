/*
 * Burns a receiver image through an external command-line downloader and takes progress and the
 * result from its standard output. CallBurnTool combines three parts. The output handler switches
 * progress bands as the tool moves from the status check to bootloader and then firmware transfer.
 * A timer creeps progress from 0 to 14 until a transfer starts, and a watchdog task kills the
 * downloader when its output stalls. The timer callback and the handler both write the shared
 * progress field, and GetMsgCode turns the tool's negative error codes into this library's codes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.SerialPort
{

    public class UnicoreBurn : SpecifiedBurnBase
    {

        /// <summary>
        /// A new timer is made by each BurnTimerStart() call and paused by BurnTimerStart(false).
        /// </summary>
        Timer burnTimer;
        /// <summary>
        /// Holds the base of the current phase: 15 for bootloader transfer, 35 for firmware
        /// transfer and 90 while waiting for restart; before any transfer the timer raises it one
        /// step at a time.
        /// </summary>
        private int progress;



        /// <summary>
        /// 配置烧录参数值
        /// </summary>
        public override bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            string toolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.UnicoreTool);

            if (!IsInputParasCorrect(portName, toolPath, firmwareList, out retMsg))
            {
                return false;
            }


            //参数拼接
            string cmd = $"{portName.ToUpper()} {baudRate} \"{firmwareList[0].FilePath}\"";

            // The arguments are the upper-cased port name, the baud rate and the first firmware
            // file, in that order.
            SendBurnMessage(CommonCode.StartBurn);
            return CallBurnTool(cmd, toolPath, out retMsg);
        }

        /// <summary>
        /// 重写父类的烧写方法
        /// </summary>
        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            bool result = BurnFirmware(portName, baudRate, firmwareList, BurnBaseInfo.ToolRootDir, out BurnResultModel retMsg);
            return ReturnResult(result, retMsg);
        }



        /// <summary>
        /// 调用烧录工具
        /// </summary>
        private bool CallBurnTool(string cmd, string toolPath, out BurnResultModel retMsg)
        {
            //收集结果信息
            BurnResultModel resultMsg = new BurnResultModel() { Code = CommonCode.BurningFailed };
            // These locals are shared through closures with the output handler and the watchdog
            // task.
            progress = 0;
            float rate = 0;
            int tmpProgress = 0;
            string oldProgress = "";
            // errMsg keeps the last tool error line and is copied into MessageDetail after the
            // run.
            errMsg = "";
            int recvNum = 0;
            int oldRecvNum = 0;
            bool isEnd = false;
            int num = 0;
            int processId = -1;


            Process proc = new Process();
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = toolPath,
                Arguments = cmd,
                WorkingDirectory = Path.GetDirectoryName(toolPath),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
            };


            proc.StartInfo = psi;

            //绑定输出事件
            proc.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                {
                    return;
                }

                recvNum++;

                SendBurnLog(e.Data);
                if (e.Data.Contains("Start receiver status check"))
                {
                    SendBurnMessage(SerialPortCode.CheckBurnState);
                }
                else if (e.Data.Contains("Start bootloader transfer..."))
                {
                    // Bootloader transfer pauses the creeping timer and maps the tool's
                    // percentages onto 15–35, with base 15 and rate 0.20.
                    BurnTimerStart(false);
                    oldProgress = "";
                    progress = 15;
                    rate = 0.20f;
                    SendBurnMessage(SerialPortCode.TransBootloader);
                }
                else if (e.Data.Contains("Start firmware transfer..."))
                {
                    BurnTimerStart(false);
                    oldProgress = "";
                    // Firmware transfer maps onto 35–90, using base 35 plus 0.55 times the tool's
                    // percent.
                    rate = 0.55f;
                    progress = 35;
                    SendBurnProgress(progress);
                    SendBurnMessage(SerialPortCode.TransFirmware);
                }
                else if (e.Data.Contains("Wait for Receiver to restart"))
                {
                    // Waiting for the restart sets 90, the end of the firmware band.
                    progress = 90;
                    SendBurnProgress(progress);
                }
                else if (e.Data.Contains("[All Success]"))
                {
                    resultMsg.Code = CommonCode.BurnedSuccessfully;
                    SendBurnProgress(100);
                }
                else if (e.Data.Contains("{\"progress\":"))
                {
                    // Identical consecutive progress lines are skipped; e.g. {"progress":50}
                    // during firmware transfer gives (int)(50*0.55)+35 = 62.
                    if (oldProgress != e.Data)
                    {
                        oldProgress = e.Data;
                        tmpProgress = (int)((int.Parse(Regex.Replace(e.Data, @"[^0-9]+", "")) * rate)) + progress;
                        SendBurnProgress(tmpProgress);
                    }

                }
                else if (e.Data.Contains("{\"ErrorCode\":") && e.Data.Contains("\"ErrorMsg\":"))
                {
                    // The tool's negative code is taken from the first comma field; only the
                    // digits are kept, so the sign is restored here.
                    resultMsg.Code = GetMsgCode(-int.Parse(Regex.Replace(e.Data.Split(',')[0], @"[^0-9]+", "")));
                    errMsg = e.Data;
                }

            };

            // Every 200 ms the watchdog checks whether a new line has arrived; after 76 checks in
            // a row with no new line (about 15 s) it sets ForcedExitBurn and kills the downloader.
            Task task = new Task(() =>
            {
                while (!isEnd)
                {
                    Thread.Sleep(200);
                    if (recvNum != oldRecvNum)
                    {
                        oldRecvNum = recvNum;
                        num = 0;
                    }
                    else
                    {
                        num++;
                    }

                    if (num > 75)
                    {
                        resultMsg.Code = CommonCode.ForcedExitBurn;
                        ProcessHelper.KillProcess("ComDownload", processId);
                        return;
                    }
                }

            });

            // The watchdog and the creeping timer start right after the process, and the process
            // id is recorded for the kill.
            proc.Start();
            task.Start();
            BurnTimerStart();
            processId = proc.Id;

            proc.BeginOutputReadLine();
            proc.BeginErrorReadLine();
            proc.WaitForExit();
            // Ends the watchdog loop once the tool has exited; the timer is paused just after.
            isEnd = true;
            proc.Close();
            proc.Dispose();
            BurnTimerStart(false);

            // The final code is whatever the handler or watchdog set last, or BurningFailed if
            // neither set one.
            resultMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(resultMsg.Code);
            resultMsg.MessageDetail = errMsg;
            retMsg = resultMsg;
            return resultMsg.Code == CommonCode.BurnedSuccessfully;
        }



        /// <summary>
        /// 对应返回码转化
        /// </summary>
        private int GetMsgCode(int val)
        {
            // Maps the tool's codes -1 to -25 one to one, except -5 and -6, which both mean the
            // port does not exist; any other value becomes BurningFailed.
            switch (val)
            {
                case -1:
                    return SerialPortCode.NoBurnParameters;
                case -2:
                    return SerialPortCode.BurnParametersNumberError;
                case -3:
                    return SerialPortCode.GetConfigFailed;
                case -4:
                    return SerialPortCode.ObtainPortFailed;
                case -5:
                case -6:
                    return SerialPortCode.SerialPortNoExist;
                case -7:
                    return SerialPortCode.OpenPortFailed;
                case -8:
                    return SerialPortCode.FirmwareNoExist;
                case -9:
                    return SerialPortCode.BootloaderNoExist;
                case -10:
                    return SerialPortCode.CheckFirmwareFailed;
                case -11:
                    return SerialPortCode.CheckBootloaderFailed;
                case -12:
                    return SerialPortCode.CanNotUpgrade;
                case -13:
                    return SerialPortCode.Switch115200Failed;
                case -14:
                    return SerialPortCode.SendDataFailed;
                case -15:
                    return SerialPortCode.WaitResetTimeout;
                case -16:
                    return SerialPortCode.PortNoData;
                case -17:
                    return SerialPortCode.RecognizeReceiverFailed;
                case -18:
                    return SerialPortCode.TransBootloaderError;
                case -19:
                    return SerialPortCode.SwitchBaudrateFailed;
                case -20:
                    return SerialPortCode.StartFirebirdFailed;
                case -21:
                    return SerialPortCode.StartBootloaderFailed;
                case -22:
                    return SerialPortCode.EnterFirmwareUpgradeFailed;
                case -23:
                    return SerialPortCode.TransFirmwareError;
                case -24:
                    return SerialPortCode.SwitchCorrespondingBaudrateFailed;
                case -25:
                    return SerialPortCode.FirmwareResetFailed;

            }

            return CommonCode.BurningFailed;
        }

        /// <summary>
        /// BurnTimerStart(false) sets an infinite due time to pause the current timer. Otherwise a
        /// new timer fires at once and then every 1.2 s, raising progress by one and reporting it
        /// up to 14; at 15 it steps back to 14, so the creep never enters the bootloader band.
        /// </summary>
        private void BurnTimerStart(bool isStart = true)
        {
            if (!isStart)
            {
                burnTimer?.Change(-1, 500);
                return;
            }
            burnTimer = new Timer((state) =>
            {
                if (++progress < 15)
                {
                    SendBurnProgress(progress);
                }
                else
                {
                    progress--;
                }

            }, null, 0, 1200);
        }
    }
}
