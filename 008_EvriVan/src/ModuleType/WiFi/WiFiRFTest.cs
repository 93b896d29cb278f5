/*
 * Runs RF calibration on WiFi modules by launching external test tools as child processes and
 * deciding pass or fail from the text they print. Module data arrives through an MvvmLight message
 * registered in the constructor. The ESP path reads the chip model from it, so that message has to
 * be received before ESP_RF_Test runs. The ESP path picks a batch file by chip and collects output
 * through an event handler that logs every line, appends it to the error text and sets the shared
 * result flag. The BK path writes a command with JSON parameters to cmd.exe and reads its output
 * line by line. All paths log through one shared LogBurnAuthorizeInfo instance.
 */
using EvriVan.Help;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Model.BKRFTest;
using EvriVan.Style;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Media;
namespace EvriVan.ModuleType.WiFi
{
    /// <summary>
    /// WiFi RF校准
    /// </summary>
    public class WiFiRFTest
    {
        /// <summary>
        /// Written by process_OutputDataReceived on the reader threads and read by ESP_RF_Test
        /// after WaitForExit. It is reset to false at the start of each ESP run.
        /// </summary>
        private bool RfTestResult;
        private TokenInfoModel tokenInfo;
        /// <summary>
        /// UI callback taking a message, a number and a color. It is called with 0 when no chip is
        /// chosen and with 0.5 on a BK pass.
        /// </summary>
        private Action<string, double, System.Drawing.Color> setContent;
        /// <summary>
        /// A single log record reused for every entry. Message and Result are overwritten before
        /// each Log.SetInfo call, while Token keeps the latest token id.
        /// </summary>
        private readonly LogBurnAuthorizeInfo logInfo;
        /// <summary>
        /// Passed as the only argument to the ESP batch file.
        /// </summary>
        private string id;
        /// <summary>
        /// Gathers every non-empty tool line from ESP runs. Nothing in this class clears it, so
        /// text from earlier runs stays.
        /// </summary>
        private ErrorMsgInfoModel errorMsg;
        /// <summary>
        /// 构造
        /// </summary>
        public WiFiRFTest(Action<string, double, System.Drawing.Color> a, string _id)
        {
            setContent = a;
            id = _id;
            logInfo = new LogBurnAuthorizeInfo();
            errorMsg = new ErrorMsgInfoModel();
            logInfo.Sn = string.Empty;
            logInfo.PortName = string.Empty;
            // Each message on the BllTokenInfo channel replaces tokenInfo. The null-conditional
            // chain sets Token to null, rather than throwing, when the message or its result is
            // null.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<TokenInfoModel>(this, "BllTokenInfo", (msg) =>
            {
                tokenInfo = msg;
                logInfo.Token = tokenInfo?.result?.Id;
            });
        }
        /// <summary>
        /// 执行校准
        /// </summary>
        /// <returns></returns>
        public bool RFTest()
        {
            return ESP_RF_Test();
        }
        /// <summary>
        /// 执行校准
        /// </summary>
        /// <returns></returns>
        public bool BKRFTest()
        {
            return ESP_RF_Test();
        }
        /// <summary>
        /// 错误信息
        /// </summary>
        /// <returns></returns>
        public ErrorMsgInfoModel ErrorMsg()
        {
            // Returns the same instance the output handler keeps appending to, so a caller holding
            // it sees later lines.
            return errorMsg;
        }

        public bool ESP_RF_Test()
        {
            try
            {
                RfTestResult = false;
                Thread.Sleep(300);
                using (Process p = new Process())
                {
                    // A null tokenInfo, result or chip model throws here, and the catch below
                    // turns that into a false result. ToLower makes the match case-insensitive, so
                    // both ESP32 and esp32 select esp32.bat.
                    if (tokenInfo.result.ModuleModelChip.ToLower() == "esp8266")
                    {
                        p.StartInfo.FileName = @"tools\efrxx\esp_rf_auto_test\esp8266.bat";
                    }
                    else if (tokenInfo.result.ModuleModelChip.ToLower() == "esp8285")
                    {
                        p.StartInfo.FileName = @"tools\efrxx\esp_rf_auto_test\esp8285.bat";
                    }
                    else if (tokenInfo.result.ModuleModelChip.ToLower() == "esp32")
                    {
                        p.StartInfo.FileName = @"tools\efrxx\esp_rf_auto_test\esp32.bat";
                    }
                    else
                    {
                        setContent("芯片平台没有选择", 0, Style.BackgroundColor.RedColor);
                        return false;
                    }
                    p.StartInfo.Arguments = id;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardInput = true;//重定向标准输入
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardError = true;
                    p.StartInfo.CreateNoWindow = true;
                    // Both streams feed the same handler, so a pass line on standard error counts
                    // as well as one on standard output.
                    p.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
                    p.ErrorDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
                    p.Start();
                    // Asynchronous reading can only begin after Start. It keeps both pipes drained
                    // so the batch cannot block on a full buffer.
                    p.BeginErrorReadLine();
                    p.BeginOutputReadLine();
                    // The parameterless WaitForExit also waits for the asynchronous output events
                    // to finish, so RfTestResult is final when it is read below.
                    p.WaitForExit();
                }
                return RfTestResult;
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        public bool BK_RF_Test2(string dutCom,string testerCom)
        {
            Process p = new Process
            {
                StartInfo =
                        {
                            FileName = "cmd.exe",
                            UseShellExecute = false,//是否使用系统外壳程序启动进程
                            RedirectStandardInput = true,//将DOS命令行的输入、输出重定向
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                            CreateNoWindow = true//是否在新窗口中启动进程
                        }
            };
            p.Start();
            // Standard error is read asynchronously with no handler attached, so its text is
            // drained and dropped.
            p.BeginErrorReadLine();

            var parameter = new BKRFTestNoInstrument()
            {
                CONFIG_PATH = "./config/siteConfig_bk7231s",
                PORT=new PORT()
                {
                    DUT=dutCom,
                    TESTER=testerCom
                },
                EXTERN=new EXTERN()
                {
                    ATTEN_SITE1_VALUE=24
                },
                SN="12345"
            };
            string str = JsonConvert.SerializeObject(parameter);
           string command = @"tools\BK\run.exe """ + str.Replace("\"", "\\\"") + "\"&exit";
            p.StandardInput.WriteLine(command);
            p.StandardInput.AutoFlush = true;
            // Draining standard output before WaitForExit keeps the child from stalling on a full
            // pipe; the text itself is not kept.
            p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            p.Close();
            return false;
        }

        /// <summary>
        /// 执行校准 ，和bk7231uqfn和bk7231u一样
        /// </summary>
        /// <returns></returns>
        public bool BK_RF_Test(string dutCom, string testerCom)
        {
            Process p = new Process();
            p.StartInfo.FileName = @"cmd.exe";
            p.StartInfo.UseShellExecute = false;//是否使用系统外壳程序启动进程
            p.StartInfo.RedirectStandardInput = true;//将DOS命令行的输入、输出重定向
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;//是否在新窗口中启动进程
            p.Start();
            p.BeginErrorReadLine();
            
            var parameter = new BKRFTestNoInstrument()
            {
                CONFIG_PATH = "tools/BK/config/siteConfig_bk7231s",
                PORT = new PORT()
                {
                    DUT = dutCom,
                    TESTER = testerCom
                },
                EXTERN = new EXTERN()
                {
                    ATTEN_SITE1_VALUE = 24
                },
                SN = "12345"
            };
            // For example, {"SN":"12345"} becomes {\"SN\":\"12345\"} after the Replace below,
            // which then sits inside one pair of quotes on the command line.
            string str = JsonConvert.SerializeObject(parameter);
            string command;

            // The JSON goes in one quoted argument with its own quotes escaped, so the tool gets it
            // as serialized.
            command = @"tools\BK\bekenRFTest.exe """ + str.Replace("\"", "\\\"") + @""" &exit";//&exit加了这个之后不报BrokenPipe: write错误
            p.StandardInput.WriteLine(command);
            p.StandardInput.AutoFlush = true;
            try
            {
                // Every line is logged as a success first and then tested. "false" is checked
                // before "Test ALL Pass", so a line holding both counts as a failure, and "false"
                // anywhere in a line ends the test.
                while (true)
                {
                    // EndOfStream blocks until data arrives or the pipe closes; once cmd has exited
                    // without a pass or fail line the test counts as failed.
                    if (!p.StandardOutput.EndOfStream)
                    {
                        var line = p.StandardOutput.ReadLine();
                        logInfo.Message = "烧录" + line ;
                        logInfo.Result = true;
                        Log.Log.SetInfo(logInfo);

                        if (line != null && line.Contains("false"))
                        {
                            logInfo.Message = "RF测试失败" + line;
                            logInfo.Result = false;
                            Log.Log.SetInfo(logInfo);
                            return false;
                        }
                        else if (line != null && line.Contains("Test ALL Pass"))
                        {
                            setContent.Invoke(Function.GetThemeDictionarytostring("Lang_BrunSuccess"), 0.5, BackgroundColor.DarkOrangeColor);
                            logInfo.Message = "RF测试成功";
                            logInfo.Result = true;
                            Log.Log.SetInfo(logInfo);
                            return true;
                        }
                    }
                    else
                    {
                        logInfo.Message = "RF测试失败";
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        return false;
                    }
                    // Short pause between reads; lines that match neither marker keep the loop
                    // going.
                    Thread.Sleep(5);
                }
            }
            catch (System.Exception ex)
            {
                Log.Log.SetInfo("烧录BK：" + ex.Message);
                return false;
            }
            finally
            {
                // Close releases the process handle and pipes but does not stop cmd or the tool if
                // they are still running, as after an early return.
                p.Close();
            }
        }

        /// <summary>
        /// 杀esp_test.exe进程
        /// </summary>
        public void KillEsp_test()
        {
            // Kills every process named esp_test on the machine, including ones this class did not
            // start.
            foreach (var item in Process.GetProcessesByName("esp_test"))
            {
                item.Kill();
            }
        }

        private void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Empty lines are skipped, including the null Data raised when a stream closes.
            if (!string.IsNullOrEmpty(e.Data))
            {
                var msg = e.Data + "\r\n";
                logInfo.Message = e.Data;
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);

                // Lines naming esp_rf_auto_test are never taken as a pass, even if they contain
                // ALL ITEM PASSED. Once set, RfTestResult stays true for the rest of the run.
                if (!msg.Contains("esp_rf_auto_test"))
                {
                    if (msg.Contains("ALL ITEM PASSED"))
                    {
                        RfTestResult = true;
                    }
                }
                // Each line is prefixed with a lone carriage return, unlike the CRLF appended to
                // msg, which only serves the checks above.
                errorMsg.Msg += "\r" + e.Data;
            }
        }
    }
}
