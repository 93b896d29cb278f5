/*
 * Burns firmware to an RTL8720 module by running an external tool and turning its standard output
 * into status messages, progress and a result code. A timer raises progress slowly toward 20 while
 * the tool prepares. The output handler stops the timer once download percentages arrive and maps
 * them onto 20 to 100. The handler and the timer share the progress field, and CallBurnTool builds
 * the BurnResultModel after the process exits.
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
    /// <summary>
    /// 瑞昱RTL8720系列烧录
    /// </summary>
    public class RTL8720Burn : SpecifiedBurnBase
    {
        /// <summary>
        /// Created anew by each EraseTimerStart(true) call and halted by EraseTimerStart(false).
        /// </summary>
        private Timer eraseTimer;

        /// <summary>
        /// Written by both the timer callback and the output handler; reset to 0 at the start of
        /// each burn.
        /// </summary>
        private int progress;

        public override bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList,
            string toolRootPath, out BurnResultModel retMsg)
        {
            var toolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.RTL8720Tool);

            if (!IsInputParasCorrect(portName, toolPath, firmwareList, out retMsg))
            {
                return false;
            }

            progress = 0;
            // Positional arguments: the tool's own folder, the quoted firmware path, the port name
            // and the baud rate. Only the first firmware entry is used.
            string cmd = $"\"{Path.GetDirectoryName(toolPath)}\" \"{firmwareList[0].FilePath}\" {portName} {baudRate}";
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
        /// result stays -1 until a line decides the outcome. If nothing decides it, including after
        /// an exception, it becomes NoGetBurnResult.
        /// </summary>
        private bool CallBurnTool(string cmd, string toolPath, out BurnResultModel retMsg)
        {
            string step;
            int result = -1;
            int downloadProgress = 0;
            Process process = null;
            errMsg = "";

            try
            {
                // The timer starts before launch so progress moves while the tool sets up.
                EraseTimerStart(true);

                step = "";

                process = new Process();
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
                    if (result != -1)
                    {
                        return;
                    }

                    SendBurnLog(e.Data);

                    // Status lines are matched as whole strings. The "烧录固件中" line is remembered in
                    // step, which gates the download-percentage handling below.
                    switch (e.Data)
                    {
                        case "设置升级参数":
                            SendBurnMessage(CommonCode.SetBurnParas);
                            break;
                        case "烧录固件中":
                            SendBurnMessage(CommonCode.StartBurn);
                            step = e.Data;
                            break;
                        case null:
                            break;
                        default:
                            // Any line containing ERR in any letter case ends the burn as failed,
                            // and that line is kept as errMsg. This test runs before the
                            // Downloading test.
                            if (e.Data.ToUpper().Contains("ERR"))
                            {
                                errMsg = e.Data;
                                if (e.Data.Contains("Err: connection_start"))
                                {
                                    result = CommonCode.NoPowerCycleOrInvalidFixture;
                                     
                                }
                                else
                                {
                                    result = CommonCode.BurningFailed;
                                }
                                break;
                            }

                            if (step == "烧录固件中" && e.Data.Contains("Downloading"))
                            {
                                // The first download line stops the timer, so its ticks no longer
                                // overwrite progress.
                                EraseTimerStart(false); //终止控制30秒自动进度线程
                                // A line with any other text after the prefix is skipped.
                                int percent;
                                if (!int.TryParse(e.Data.Replace("Downloading --- %", "").Trim(), out percent))
                                {
                                    return;
                                }
                                downloadProgress = percent;
                                // Maps the tool's 0 to 100 onto 20 to 100, after the timer's
                                // range. For example, 50 gives 20 + 0.5 × 80 = 60. A value of 100
                                // gives 100, which with a totalProgress of 100 is reported as 99
                                // until the end line arrives.
                                progress = (int)(20d + (downloadProgress / 100d) * 80d);
                                if (progress >= totalProgress)
                                {
                                    SendBurnProgress(totalProgress - 1);
                                }
                                else
                                {
                                    SendBurnProgress(progress);
                                }
                                return;
                            }

                            // The end marker has three spaces. It counts as success only if the
                            // last download line reported 100; an earlier stop gives
                            // AbnormalPowerFailure.
                            if (e.Data.Contains("End   Download"))
                            {
                                if (downloadProgress == 100)
                                {
                                    result = CommonCode.BurnedSuccessfully;
                                }
                                else
                                {
                                    result = CommonCode.AbnormalPowerFailure;
                                }
                            }

                            break;
                    }
                };

                process.Start();
                process.BeginOutputReadLine();
                // Standard error is read but has no handler, so its lines are dropped.
                process.BeginErrorReadLine();
                process.WaitForExit();

                if (result == CommonCode.BurnedSuccessfully)
                {
                    SendBurnProgress(totalProgress);
                }
            }
            catch (Exception ex)
            {
                // The exception leaves result unchanged, so unless a line had already set it, the
                // run ends as NoGetBurnResult with this text as detail.
                errMsg = $"烧录异常，参数：{cmd}，原因：{ex}";
            }
            finally
            {
                // Stopping the timer here covers every exit path, so it cannot keep sending
                // progress after the burn returns.
                EraseTimerStart(false); //终止控制30秒自动进度线程
                process?.Close();
                process?.Dispose();
            }

            if (result == -1)
            {
                result = CommonCode.NoGetBurnResult;
            }

            retMsg = new BurnResultModel
            {
                Code = result,
                Message = InfoCodeDescription.GetCurrentInfoCodeDesc(result),
                MessageDetail = errMsg
            };

            return result == CommonCode.BurnedSuccessfully;
        }

        #region MyRegion

        private void EraseTimerStart(bool isStart)
        {
            if (!isStart)
            {
                // A due time of -1 (infinite) stops further ticks without disposing the timer.
                eraseTimer?.Change(-1, 500);
            }
            else
            {
                // Fires at once and then every 1200 ms, and each tick adds one. Old values 0 to 19
                // send 1 to 20, so 20 is reached on the twentieth tick, about 23 seconds in. Later
                // ticks hold progress at 20 and send nothing.
                eraseTimer = new Timer(delegate (object state)
                {
                    if (progress++ >= 20)
                    {
                        progress = 20;
                    }
                    else
                    {
                        SendBurnProgress(progress);
                    }
                }, null, 0, 1200);
            }
        }

        #endregion
    }
}
