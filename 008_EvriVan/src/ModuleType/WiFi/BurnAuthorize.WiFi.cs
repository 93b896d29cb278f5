/*
 * Flashes firmware onto Wi-Fi modules over a serial port, then runs the GPIO and signal-strength
 * checks for one unit. There are three burn paths: an external batch script for one chip, an
 * esptool command fed to a hidden shell, and a BurnCollection call chosen at runtime by matching a
 * method attribute against the token's chip model. Every path reads the shared PortName, _setModel
 * and tokenInfo fields and reports progress through setContent; failures go into wiFiAuthorizeBll
 * and logInfo. PrepareBurn and GPIOandRF append TestItemRecords to record in the order the tests
 * run. Values spliced into a command line are first screened by IsSafeCommandValue.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using EvriVan.BLL;
using EvriVan.Help;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Model.Attribute;
using EvriVan.UC;
using System.Linq;
using System.Collections.Generic;
using Calrebex.Module.ProtocolServer.WiFiCom;
using Calrebex.Module.LogTool.Models;
using EvriVan.Style;
using Calrebex.BurnCollection;
using Calrebex.BurnCollection.Event;
using Calrebex.BurnCollection.Model;
using EnterTestModeRsp = Calrebex.Module.ProtocolServer.WiFiCom.EnterTestModeRsp;
using EvriVan.Common;

namespace EvriVan.ModuleType.WiFi
{
    public partial class NewWiFiBurnAuthorize : BurnAuthorize
    {
        //rtl8720cf 烧录升级代码
        public bool RTL_CF_PrepareBurn()
        {
            // The output handler captures result, progressValue and step and runs on another
            // thread while WaitForExit blocks. result is what the method returns once the process
            // has exited.
            bool result = false;
            double progressValue = 0;
            string step = string.Empty;
            try
            {
                // Set only when a "Downloading" line reports 100 during the firmware step. The
                // final "End   Download" line counts as success only if this flag is already true.
                bool isComplete = false; 
                setContent("准备预烧录", 0, BackgroundColor.DarkOrangeColor);
                // The firmware path is quoted on the command line, so it may contain spaces but
                // not quotes or line breaks. Port and baud rate are unquoted and must also avoid
                // shell metacharacters. Any failing value stops the method before a process is
                // created.
                if (!IsSafeCommandValue(tokenInfo.FirmwareProductPath, true) || !IsSafeCommandValue(PortName, false) || !IsSafeCommandValue(_setModel.BurnBaudRate, false))
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_BrunFailed"), -1, BackgroundColor.RedColor);
                    return false;
                }
                Process p = new Process();
                p.StartInfo.FileName = @"tools\RTL\rtl8720cf_download.bat";
                // Passed by position as the quoted firmware path, then the port, then the baud
                // rate, separated by single spaces.
                p.StartInfo.Arguments = "\"" + tokenInfo.FirmwareProductPath + "\"" + " " + PortName + " " + _setModel.BurnBaudRate;// RTL8720CF_APP.bin COM9 1500000 
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                // Each stdout line drives a small state machine. A step-label line sets step, an
                // error line fails the burn, progress lines during the firmware step move the bar,
                // and the end-of-download line decides result. Stderr is read but has no handler,
                // so its lines are discarded.
                p.OutputDataReceived += (s, e) =>
                {
                    Log.Log.SetInfo("预烧录RTL：" + e.Data);
                    // The two step labels are matched exactly and only recorded. step later
                    // prefixes error messages and limits progress parsing to the firmware-writing
                    // step.
                    if (e.Data == "设置升级参数" || e.Data == "烧录固件中")
                    {
                        step = e.Data;
                        return;
                    }
                    // A null Data marks the end of the stream. It must be checked before the
                    // ToUpper call below, while the equality tests above are already null-safe.
                    if (e.Data == null)
                    {
                        return;
                    }
                    // Any line containing "ERR" in any letter case fails the burn, so "Err",
                    // "error" and "ERRNO" all match. The connection-start error gets its own fixed
                    // message instead of the step name plus the raw line.
                    if (e.Data.ToUpper().Contains("ERR"))
                    {
                        if (e.Data.Contains("Err: connection_start"))
                        {
                            setContent("开始烧录前请为模组重新上电，或检查夹具是否有效,否则可能无法开始升级！", -1, BackgroundColor.RedColor);
                        }
                        else
                        {
                            setContent(step + "失败:" + e.Data, -1, BackgroundColor.RedColor);
                        }
                        p.Dispose();
                        result = false;
                        return;
                    }
                    else if (step.Equals("烧录固件中") && e.Data.Contains("Downloading"))
                    {
                        // Strips the literal "Downloading --- %" prefix and parses the rest as an
                        // integer. A line with any other text after the prefix is skipped.
                        int a;
                        if (!int.TryParse(e.Data.Replace("Downloading --- %", "").Trim(), out a))
                        {
                            return;
                        }

                        // Maps the tool's 0 to 100 onto 20 to 100 of the bar, then divides by 100
                        // for setContent. For example, 50 gives 20 + 0.5 × 80 = 60, shown as 0.6,
                        // and 100 gives 1.0.
                        progressValue = (float)(20 + a / 100d * 80);
                        setContent(e.Data, progressValue / 100, BackgroundColor.DarkOrangeColor);
                        if (a == 100)
                        {
                            isComplete = true;
                            return;
                        }
                    }
                    else if (e.Data.Contains(@"End   Download"))
                    {
                        // If no 100% line arrived earlier, the end marker is treated as failure
                        // and the red message is shown.
                        if (isComplete)
                        {
                            result = true;
                            setContent("预烧录成功", -1, BackgroundColor.DarkOrangeColor);
                            return;
                        }
                        result = false;
                        setContent("升级失败，原因可能为设备异常断电", -1, BackgroundColor.RedColor);
                    }

                };
                // The handler is attached before Start and BeginOutputReadLine is called after it,
                // as Process requires. Reading stderr asynchronously also keeps that pipe drained
                // so the script cannot stall on a full buffer.
                p.Start();
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                // Blocks with no timeout until the script ends. This overload also waits for the
                // redirected asynchronous output to finish, so result is final when it is read
                // below.
                p.WaitForExit();
                p.Close();

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            // Exceptions are only written to the console, so any exception, including one from
            // Start when the script is missing, returns whatever result held, normally false.
            return result;
        }

        /// <summary>
        /// Runs the chip-specific burn that PrepareBurn_reflex selects for the token's product
        /// firmware, then records how long it took and whether it passed.
        /// </summary>
        public bool PrepareBurn()
        {
            //wifi预烧录方法
            Stopwatch sw = new Stopwatch();

            // If the UC's server is not a WiFiComServer, the cast yields null and the stop is
            // skipped. An open connection is stopped before the burn starts on PortName.
            wiFiComServer = BurnAuthorizeUc.ComServer as WiFiComServer;

            if (wiFiComServer != null && wiFiComServer.ConnectEntity.IsOpen)
            {
                wiFiComServer.Stop();
            }
            setContent(Function.GetThemeDictionarytostring("Lang_BrunReady"), 0, BackgroundColor.DarkOrangeColor);

            sw.Start();
            // Creates a new BurnCollection on every call, with its message and progress events
            // routed to this instance's BurnMessage and BurnProgress.
            Calrebex.BurnCollection.BurnCollection burn = new Calrebex.BurnCollection.BurnCollection();
            burn.BurnMessageEvent += BurnMessage;
            burn.BurnProgressEvent += BurnProgress;
            // The list holds a single entry, the product firmware path, and the chip methods
            // receive it unchanged.
            IList<Calrebex.BurnCollection.Model.FirmwareInfoModel> firmwareList = new List<Calrebex.BurnCollection.Model.FirmwareInfoModel>();
            firmwareList.Add(new Calrebex.BurnCollection.Model.FirmwareInfoModel()
            {
                FilePath = tokenInfo.FirmwareProductPath
            });

            // The executing assembly's folder is handed to the chip methods, which pass it on to
            // the BurnCollection calls.
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            sw.Start();

            // Returns false both when a matched chip method fails and when no method matches the
            // chip model.
            bool isSuccess = PrepareBurn_reflex(burn, firmwareList, path);

            // The record is added whether or not the burn passed, with Result taken from
            // isSuccess.
            TestItemRecord useTimeRecord = new TestItemRecord();
            useTimeRecord.Item = "烧录固件";
            record.ItemRecords.Add(useTimeRecord);
            // sw was started before the BurnCollection was created, so the measured time includes
            // that setup as well as the burn.
            useTimeRecord.UsedTime = testtimestop(sw, 10000, 15000, "烧录固件");
            useTimeRecord.Result = isSuccess ? TestItemResult.通过 : TestItemResult.不通过;

            return isSuccess;

        }
        /// <summary>
        /// Dispatches by reflection. Each public instance method of the runtime type whose first
        /// PrepareBurnAttribute has FunName equal to tokenInfo.result.ModuleModelChip is invoked
        /// with (burn, firmwareList, path). Matched methods must accept exactly those three
        /// arguments and return bool, or Invoke or the cast throws.
        /// </summary>
        public bool PrepareBurn_reflex(BurnCollection burn, IList<FirmwareInfoModel> firmwareList, string path)
        {
            //反射预处理
            var prepare = false;
            // GetType returns the runtime type, so attributed public methods declared in a
            // subclass are found here too.
            var methods = this.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance);
            foreach (var methodInfo in methods)
            {
                var hh = methodInfo.GetCustomAttributes(typeof(PrepareBurnAttribute), true);
                // hh is empty for methods without the attribute, and those are skipped.
                if (!hh.Any()) continue;
                // An exact, case-sensitive string match, so "xr809" would not select the XR809
                // method.
                if ((hh[0] as PrepareBurnAttribute)?.FunName == tokenInfo.result.ModuleModelChip)
                {
                    prepare = (bool)methodInfo.Invoke(this, new object[] { burn, firmwareList, path });
                    // The first false result stops the scan, and later matching methods are not
                    // run.
                    if (!prepare) { return false; }
                }
            }
            // Stays false when no method matched, so an unknown chip model is reported as a failed
            // burn.
            return prepare;
        }

        /// <summary>
        /// Selected when ModuleModelChip is exactly "XR809". An empty or non-numeric BurnBaudRate
        /// makes int.Parse throw, which reaches the caller of Invoke wrapped in a
        /// TargetInvocationException.
        /// </summary>
        [PrepareBurn("XR809")]
        public bool PrepareBurn_XR809(BurnCollection burn, IList<FirmwareInfoModel> firmwareList, string path)
        {
            BurnResultModel burnResult;

            bool res = burn.Xradiotech8xBurn(PortName, int.Parse(_setModel.BurnBaudRate), firmwareList, path, out burnResult);

            // On failure, burnResult.Message goes to the shared error info and MessageDetail goes
            // only to the log.
            if (!res)
            {
                wiFiAuthorizeBll.errorMsgInfo.Msg = burnResult.Message;

                wiFiAuthorizeBll.errorMsgInfo.ErrorCode = "110521";
                logInfo.Message = "预烧录失败：" + burnResult.MessageDetail;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
            }
            return res;
        }

        /// <summary>
        /// Selected for "MT7682M". This burn call takes no baud rate, so BurnBaudRate is not read
        /// on this path.
        /// </summary>
        [PrepareBurn("MT7682M")]
        public bool PrepareBurn_mt7682m(BurnCollection burn, IList<FirmwareInfoModel> firmwareList, string path)
        {
            BurnResultModel burnResult;
            bool res = burn.MT7682MBurn(PortName, firmwareList, path, out burnResult);

            if (!res)
            {
                wiFiAuthorizeBll.errorMsgInfo.Msg = burnResult.Message;

                wiFiAuthorizeBll.errorMsgInfo.ErrorCode = "110521";
                logInfo.Message = "烧录失败：" + burnResult.MessageDetail;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
            }
            return res;
        }

        /// <summary>
        /// Selected for "ECR6600-TS2D". It parses the baud rate like the XR809 path and uses the
        /// same error code and failure handling.
        /// </summary>
        [PrepareBurn("ECR6600-TS2D")]
        public bool PrepareBurn_ECR6600_TS2D(BurnCollection burn, IList<FirmwareInfoModel> firmwareList, string path)
        {
            BurnResultModel burnResult;
            bool res = burn.ECR6600Burn(PortName, int.Parse(_setModel.BurnBaudRate), firmwareList, path, out burnResult);

            if (!res)
            {
                wiFiAuthorizeBll.errorMsgInfo.Msg = burnResult.Message;

                wiFiAuthorizeBll.errorMsgInfo.ErrorCode = "110521";

                logInfo.Message = "烧录失败：" + burnResult.MessageDetail;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
            }
            return res;
        }


        /// <summary>
        /// Flashes one image with esptool by writing a command line to a hidden cmd.exe and reading
        /// its stdout line by line. adr is inserted between "--flash_size keep" and the quoted path
        /// with no added spaces: the default " 0x0 " gives --flash_size keep 0x0 "path", so a
        /// caller's value needs its own surrounding spaces.
        /// </summary>
        public bool Do_download_task(string FirmwarePath, string adr = " 0x0 ")
        {
            string hhh = string.Empty;
            Process p = new Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            // The shell starts before any checks. Stderr is read asynchronously with no handler,
            // so that pipe cannot fill while stdout is read synchronously below.
            p.Start();
            p.BeginErrorReadLine();

            // An empty baud rate is replaced with 230400 in _setModel itself, so later reads of
            // the settings also see the default.
            if (string.IsNullOrEmpty(_setModel.BurnBaudRate))
            {
                _setModel.BurnBaudRate = "230400";
            }

            // The flash mode comes from tokenInfo.FirmwarePath, while the image written is the
            // FirmwarePath parameter. "DOUT" is checked before "QIO", so a path containing both
            // uses dout, and a path containing neither fails.
            if (tokenInfo.FirmwarePath == null)
            {
                setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_110390"), -1, BackgroundColor.RedColor);
                return false;
            }
            else
            {
                if (tokenInfo.FirmwarePath.Contains("DOUT"))
                {
                    hhh = "--flash_mode dout";
                }
                else if (tokenInfo.FirmwarePath.Contains("QIO"))
                {
                    hhh = "--flash_mode qio";
                }
                else
                {
                    setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_110380"), -1, BackgroundColor.RedColor);
                    return false;
                }
            }
            // adr is screened as an unquoted value, so it may not contain & or the other shell
            // metacharacters.
            if (!IsSafeCommandValue(FirmwarePath, true) || !IsSafeCommandValue(PortName, false) || !IsSafeCommandValue(_setModel.BurnBaudRate, false) || !IsSafeCommandValue(adr, false))
            {
                setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_BrunFailed"), -1, BackgroundColor.RedColor);
                p.Close();
                return false;
            }
            // With COM9, the default baud rate and dout this becomes tools\efrxx\esptool.exe
            // --port COM9 -b 230400 write_flash --flash_timeout 10 --flash_mode dout --flash_size
            // keep 0x0 "fw.bin"&exit. The trailing &exit makes cmd.exe quit after esptool, which
            // closes stdout and lets the loop below end.
            string downCmd = @"tools\efrxx\esptool.exe --port " + PortName + " -b " + _setModel.BurnBaudRate + " write_flash --flash_timeout 10 " + hhh + " --flash_size keep" + adr + "\"" + FirmwarePath + "\"" + "&exit";
            p.StandardInput.WriteLine(downCmd);
            p.StandardInput.AutoFlush = true;
            int x = 0;
            setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_BrunStart"), 0, BackgroundColor.DarkOrangeColor);
            try
            {
                while (true)
                {
                    // EndOfStream blocks until a line or the end of the stream is available, so
                    // the loop waits on esptool rather than spinning.
                    if (p.StandardOutput.EndOfStream)
                    {
                        break;

                    }
                    var mes = p.StandardOutput.ReadLine();
                    logInfo.Message = "烧录" + mes;
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    // The first 16 lines (x from 0 to 15) are only logged, and status parsing
                    // begins with the 17th line.
                    if (x > 15)
                    {
                        if (mes != null && mes.Contains("Writing"))
                        {
                            // The number from Get_num is divided by 200, so writing fills the bar
                            // only to 0.5. For example, 40 shows as 0.2, and the verified-hash
                            // branch below sets exactly 0.5.
                            var n = Function.Get_num(mes);
                            var k = n;
                            setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_Brun") + k.ToString() + " % ", k / 200d, BackgroundColor.DarkOrangeColor);
                        }
                        else
                        {
                            // A "Hash of data verified" line counts as success and returns at once
                            // without reading the rest of the output. The finally block still
                            // closes the process.
                            if (mes != null && mes.Contains("Hash of data verified"))
                            {
                                setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_BrunSuccess"), 0.5, BackgroundColor.DarkOrangeColor);
                                logInfo.Message = "烧录成功";
                                logInfo.Result = true;
                                Log.Log.SetInfo(logInfo);
                                Thread.Sleep(100);
                                return true;
                            }
                            else if (mes != null && mes.Contains("A fatal error"))
                            {
                                // A line containing "A fatal error" fails the burn. That line is
                                // kept in the shared error message, and code 110451 is set on the
                                // BLL.
                                setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_BrunFailed"), -1, BackgroundColor.RedColor);
                                logInfo.Message = "烧录失败" + mes;
                                logInfo.Result = false;
                                Log.Log.SetInfo(logInfo);
                                wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                                wiFiAuthorizeBll.ErrorCode = "110451";
                                return false;
                            }
                        }
                    }
                    // x counts every line read, including the first 16 that are only logged.
                    Thread.Sleep(5);
                    x++;
                }
                // Reached when stdout ends with neither a verify line nor a fatal line, and
                // treated as failure.
                setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_BrunFailed"), -1, BackgroundColor.RedColor);
                logInfo.Message = "烧录失败";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                return false;
            }
            catch (Exception e)
            {
                // Exceptions are logged and turned into false, and no error code is set on this
                // path.
                Log.Log.SetInfo("烧录乐鑫：" + e.Message);
                return false;
            }
            finally
            {
                // Runs on every path that enters the try, including the early success return.
                p.Close();
            }
        }

        /// <summary>
        /// Screens a value before it is spliced into a command line. null passes, because
        /// concatenating null inserts nothing. Quoted values only need to avoid quotes and line
        /// breaks, while unquoted ones also reject &amp; | &lt; &gt; ^, which cmd.exe treats
        /// specially. For example, "COM9" passes and "COM9&amp;x" fails.
        /// </summary>
        private static bool IsSafeCommandValue(string value, bool quoted)
        {
            if (value == null)
            {
                return true;
            }
            char[] unsafeChars = quoted
                ? new[] { '"', '\r', '\n' }
                : new[] { '"', '&', '|', '<', '>', '^', '\r', '\n' };
            return value.IndexOfAny(unsafeChars) < 0;
        }

        /// <summary>
        /// Runs the enabled checks in a fixed order (GPIO, 2.4G RSSI, then at most one 5G RSSI
        /// branch) and stops at the first failure. The bar shows progressValue after GPIO passes
        /// and progressValue + 0.05 after an RSSI check passes.
        /// </summary>
        private bool GPIOandRF(double progressValue, EnterTestModeRsp rsp)
        {
            //start 环境的GPIO测试
            Stopwatch sw = new Stopwatch();
            // Skipped when settings are missing or GpioTest is false. Otherwise a record is added
            // whether the test passes or fails.
            if (_setModel != null && _setModel.GpioTest)
            {
                sw.Start();
                if (!wiFiAuthorizeBll.GPIOTest(rsp))//失败返回
                {
                    TestItemRecord gpioRecord = new TestItemRecord();
                    gpioRecord.Item = "GPIO测试";
                    gpioRecord.UsedTime = testtimestop(sw, 1000, 3000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GpioTest"));
                    gpioRecord.Result = TestItemResult.不通过;
                    setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GPIOTestFailed"), -1, BackgroundColor.RedColor);
                    testResult.Gpio.success = false;
                    record.ItemRecords.Add(gpioRecord);
                    return false;
                }
                TestItemRecord gpioRecord2 = new TestItemRecord();
                gpioRecord2.Item = "GPIO测试";
                gpioRecord2.UsedTime = testtimestop(sw, 1000, 3000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GpioTest"));
                gpioRecord2.Result = TestItemResult.通过;
                testResult.Gpio.success = true;
                setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GPIOTestSuccess"), progressValue, BackgroundColor.DarkOrangeColor);
                record.ItemRecords.Add(gpioRecord2);
            }
            //end环境的GPIO测试

            //start 设备测试
            var wifiTestReq = new WifiFunctionTestReq()
            {
                Ssid = _setModel?.RssiTestName
            };

            var wifiTestRsp = new WifiFunctionTestRsp();
            //是否进行RSSI的测试   
            if (_setModel != null && _setModel.RssiTest)
            {
                // SSIDs are limited to 32 bytes of UTF-8, the 802.11 maximum. A 12-character
                // Chinese name is 36 bytes, so it is rejected before any test and no record is
                // added.
                sw.Start();
                //判断SSID是否符合规划
                if (string.IsNullOrEmpty(_setModel?.RssiTestName) || Encoding.UTF8.GetBytes(_setModel?.RssiTestName).Length > 32)
                {
                    setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_WiFiSsidNameCheckFailed"), -1, BackgroundColor.RedColor);
                    return false;
                }
                else
                {
                    // WiFiTest fills wifiTestRsp through ref and is judged against RssiMinValue.
                    // The Rssi string is parsed as an int only when it is non-empty.
                    if (!wiFiAuthorizeBll.WiFiTest(wifiTestReq, ref wifiTestRsp, _setModel.RssiMinValue))
                    {
                        TestItemRecord useTimeRecord = new TestItemRecord();
                        useTimeRecord.Item = "WiFi2.4G信号强度测试";
                        useTimeRecord.UsedTime = testtimestop(sw, 4000, 8000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_WiFiTest"));
                        setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_WiFiTestFailed"), -1, BackgroundColor.RedColor);
                        useTimeRecord.Result = TestItemResult.不通过;
                        useTimeRecord.Data = wifiTestRsp?.Rssi;
                        testResult.Rssi.success = false;
                        testResult.Rssi.MinValue = _setModel.RssiMinValue;
                        if (!string.IsNullOrEmpty(wifiTestRsp?.Rssi))
                        {
                            testResult.Rssi.Value = int.Parse(wifiTestRsp.Rssi);
                        }
                        record.ItemRecords.Add(useTimeRecord);
                        return false;
                    }
                    TestItemRecord useTimeRecord2 = new TestItemRecord();
                    useTimeRecord2.Item = "WiFi2.4G信号强度测试";
                    useTimeRecord2.UsedTime = testtimestop(sw, 4000, 8000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_WiFiTest"));
                    setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_WiFiTestSuccess"), progressValue + 0.05, BackgroundColor.DarkOrangeColor);
                    useTimeRecord2.Result = TestItemResult.通过;
                    testResult.Rssi.success = true;
                    testResult.Rssi.MinValue = _setModel.RssiMinValue;
                    if (!string.IsNullOrEmpty(wifiTestRsp?.Rssi))
                    {
                        testResult.Rssi.Value = int.Parse(wifiTestRsp.Rssi);
                        useTimeRecord2.Data = wifiTestRsp?.Rssi;
                    }

                    record.ItemRecords.Add(useTimeRecord2);
                }

            }
            else
            {
                // With RssiTest off the method returns a pass here, so both 5G branches are
                // skipped as well.
                return true;
            }
            //end 设备测试

            //START 搜索WiFi信号5G

            var wifiTestReq2 = new WifiFunctionTestReq()
            {
                Ssid = _setModel?.RssiTestName5G
            };

            // Two 5G paths follow. If ShowOrderMsg is false and a 5G SSID is set, the 5G test is
            // judged against RssiMinValue and the method returns either way. Otherwise WiFi5G_RSSI
            // turns on a test judged against WiFiType5G_RSSIMinValue.
            var wifiTestRsp2 = new WifiFunctionTestRsp();
            //兼容现在的工站
            if (!tokenInfo.ShowOrderMsg)
            {
                // This branch calls testtimestop but discards its result and adds no
                // TestItemRecord. Because it returns on both outcomes, the WiFi5G_RSSI check below
                // is never reached from here.
                if (!string.IsNullOrEmpty(_setModel?.RssiTestName5G) && _setModel.RssiTest)
                {
                    //判断SSID是否符合规划
                    if (Encoding.UTF8.GetBytes(_setModel?.RssiTestName5G).Length > 32)
                    {
                        setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_WiFi5GSsidNameCheckFailed"), -1, BackgroundColor.RedColor);
                        return false;
                    }
                    else
                    {
                        sw.Start();
                        if (!wiFiAuthorizeBll.WiFiTest(wifiTestReq2, ref wifiTestRsp2, _setModel.RssiMinValue))
                        {
                            testtimestop(sw, 4000, 8000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_WiFiTest") + "5G");
                            setContent("5G" + EvriVan.Help.Function.GetThemeDictionarytostring("Lang_WiFiTestFailed"), -1, BackgroundColor.RedColor);
                            testResult.Rssi.success = false;
                            testResult.Rssi.MinValue = _setModel.RssiMinValue;
                            if (!string.IsNullOrEmpty(wifiTestRsp2?.Rssi))
                            {
                                testResult.Rssi.Value = int.Parse(wifiTestRsp2.Rssi);
                            }
                            return false;
                        }
                        testtimestop(sw, 4000, 8000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_WiFiTest") + "5G");
                        setContent("5G" + EvriVan.Help.Function.GetThemeDictionarytostring("Lang_WiFiTestSuccess"), progressValue + 0.05, BackgroundColor.DarkOrangeColor);
                        testResult.Rssi_5G.success = true;
                        testResult.Rssi_5G.MinValue = _setModel.RssiMinValue;
                        if (!string.IsNullOrEmpty(wifiTestRsp2.Rssi))
                        {
                            testResult.Rssi_5G.Value = int.Parse(wifiTestRsp2.Rssi);
                        }
                        return true;
                    }
                }
            }
            // Reached when ShowOrderMsg is true or no 5G SSID was set. A missing or over-long 5G
            // SSID fails here.
            if (_setModel != null && _setModel.WiFi5G_RSSI)
            {
                sw.Start();
                //判断SSID是否符合规划
                if (string.IsNullOrEmpty(_setModel?.RssiTestName5G) || Encoding.UTF8.GetBytes(_setModel?.RssiTestName5G).Length > 32)
                {
                    setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_WiFi5GSsidNameCheckFailed"), -1, BackgroundColor.RedColor);
                    return false;
                }
                else
                {
                    // Judged against the separate 5G minimum, and each outcome adds a WiFi5G
                    // record.
                    if (!wiFiAuthorizeBll.WiFiTest(wifiTestReq2, ref wifiTestRsp2, _setModel.WiFiType5G_RSSIMinValue))
                    {
                        TestItemRecord useTimeRecord4 = new TestItemRecord();
                        useTimeRecord4.Item = "WiFi5G信号强度测试";
                        useTimeRecord4.UsedTime = testtimestop(sw, 4000, 8000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_WiFiTest") + "5G");
                        useTimeRecord4.Result = TestItemResult.不通过;
                        setContent("5G" + EvriVan.Help.Function.GetThemeDictionarytostring("Lang_WiFiTestFailed"), -1, BackgroundColor.RedColor);
                        testResult.Rssi.success = false;
                        testResult.Rssi.MinValue = _setModel.WiFiType5G_RSSIMinValue;
                        if (!string.IsNullOrEmpty(wifiTestRsp2?.Rssi))
                        {
                            testResult.Rssi.Value = int.Parse(wifiTestRsp2.Rssi);
                            useTimeRecord4.Data = wifiTestRsp2.Rssi;
                        }
                        record.ItemRecords.Add(useTimeRecord4);
                        return false;
                    }
                    TestItemRecord useTimeRecord5 = new TestItemRecord();
                    useTimeRecord5.Item = "WiFi5G信号强度测试";
                    useTimeRecord5.UsedTime = testtimestop(sw, 4000, 8000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_WiFiTest") + "5G");
                    setContent("5G" + EvriVan.Help.Function.GetThemeDictionarytostring("Lang_WiFiTestSuccess"), progressValue + 0.05, BackgroundColor.DarkOrangeColor);
                    testResult.Rssi_5G.success = true;
                    useTimeRecord5.Result = TestItemResult.通过;
                    testResult.Rssi_5G.MinValue = _setModel.WiFiType5G_RSSIMinValue;
                    if (!string.IsNullOrEmpty(wifiTestRsp2.Rssi))
                    {
                        testResult.Rssi_5G.Value = int.Parse(wifiTestRsp2.Rssi);
                    }

                    record.ItemRecords.Add(useTimeRecord5);
                    return true;
                }
            }
            // Reached only when the 2.4G RSSI check passed and neither 5G branch applied.
            return true;
        }
    }
}
