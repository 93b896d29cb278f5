/*
 * Burns firmware into a WiFi module, choosing the method from the module's chip string. ESP chips
 * use Do_download_task with an optional pre-burn and an extra limited-power file. BK7231S runs the
 * external bk_writer tool through Do_download_Bk. BK7231N and TR6260 use the BurnCollection
 * library, and MT7682M and ECR6600 hand off to PrepareBurn. Any other chip goes through the serial
 * protocol: enter test mode, then UpgradeParameter, StartUpgrade, Upgrade, EndUpgrade and Reset,
 * in that order. Every path shares the wiFiComServer field with wiFiAuthorizeBll, reports failures
 * through errorMsgInfo.Msg and ErrorCode, and adds timing entries to record.ItemRecords.
 */
using EvriVan.BLL;
using EvriVan.Help;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Style;
using EvriVan.UC;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Calrebex.BurnCollection;
using Calrebex.BurnCollection.Event;
using Calrebex.BurnCollection.Model;
using Calrebex.Module.LogTool.Models;
using Calrebex.Module.ProtocolServer.WiFiCom;
using EnterTestModeRsp = Calrebex.Module.ProtocolServer.WiFiCom.EnterTestModeRsp;
using UpgradeConfigParameterReq = Calrebex.Module.ProtocolServer.WiFiCom.UpgradeConfigParameterReq;
using BaseRsp = Calrebex.Module.ProtocolServer.WiFiCom.BaseRsp;
using System.IO;
using Newtonsoft.Json.Linq;
using Calrebex.Model;

namespace EvriVan.ModuleType.WiFi
{
    public partial class NewWiFiBurnAuthorize : BurnAuthorize
    {
        #region 下载

        public override bool Do_download()
        {
            // The `as` cast gives null when the control holds another server type, which is why
            // every later use of wiFiComServer is null-checked. The same instance is handed to the
            // BLL so both talk over one connection.
            wiFiComServer = BurnAuthorizeUc.ComServer as WiFiComServer;
            wiFiAuthorizeBll.wiFiComServer = wiFiComServer;
            // Empties the receive buffer so bytes left over from an earlier run are not read as
            // replies to the commands below.
            wiFiComServer?.ConnectEntity.ClearBuffer();
            // Every branch below calls ToLower or Contains on this string, so a null or empty chip
            // must stop here. Otherwise those calls would throw or no branch would match.
            if (string.IsNullOrEmpty(tokenInfo.result.ModuleModelChip))
            {
                setContent(Function.GetThemeDictionarytostring("Lang_11031") + "！！！", 0, BackgroundColor.RedColor); return false;
            }
            if (tokenInfo.FirmwarePath == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_110390"), -1, BackgroundColor.RedColor);
                return false;
            }
            // The same stopwatch is started again before each timed phase, and each testtimestop
            // result is stored as that phase's UsedTime.
            Stopwatch burnStopWatch = new Stopwatch();
            burnStopWatch.Start();
            // Power-cycling the module is recorded as an item either way: NotTested aborts the
            // burn, Okay lets it continue.
            if (!ResetModule())
            {
                TestItemRecord itemRecord = new TestItemRecord();
                itemRecord.Item = "模组重新上电";
                itemRecord.UsedTime = testtimestop(burnStopWatch, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain")); 
                itemRecord.Result = TestItemResult.NotTested;
                record.ItemRecords.Add(itemRecord);
                return false;
            }
            else
            {
                TestItemRecord itemRecord = new TestItemRecord();
                itemRecord.Item = "模组重新上电";
                itemRecord.UsedTime = testtimestop(burnStopWatch, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"));
                itemRecord.Result = TestItemResult.Okay;
                record.ItemRecords.Add(itemRecord);
            }
            // Chips are matched in this order: substring "esp", "bk7231s", "bk7231n", "tr6260";
            // exact "mt7682m", "ecr6600-ts2d"; anything else falls to the protocol path at the
            // end.
            if (tokenInfo.result.ModuleModelChip.ToLower().Contains("esp"))
            {
                // A pre-burn forces PositionTest to false in the shared settings object, so the
                // test-mode and GPIO/RF step below always runs after a pre-burn.
                testResult.IsEspPreBurn = _setModel.EspPreBurn;
                if (_setModel.EspPreBurn)//预烧录
                {
                    burnStopWatch.Start();
                    _setModel.PositionTest = false;
                    // The serial port is closed before Do_download_task runs, and a missing
                    // pre-burn file stops the burn before any download starts.
                    if (wiFiComServer != null && wiFiComServer.ConnectEntity.IsOpen)
                    {
                        wiFiComServer.Stop();
                    }
                    setContent(Function.GetThemeDictionarytostring("Lang_PreBrunReady"), 0, BackgroundColor.DarkOrangeColor);

                    if (!File.Exists(_setModel.EspPreBurnFilepath))
                    {
                        setContent("ESP预烧录文件不存在，请在设置功能设置中重新选择预烧录固件的文件路径。", -1, BackgroundColor.RedColor);
                        return false;
                    }
                    // " 0x0 " is the flash address argument, passed with its surrounding spaces
                    // exactly as the main burn passes it.
                    if (!Do_download_task(_setModel.EspPreBurnFilepath, " 0x0 "))
                    {
                        testtimestop(burnStopWatch, 10000, 15000, "预烧录固件");
                        return false;
                    }
                    else
                    {
                        testtimestop(burnStopWatch, 10000, 15000, "预烧录固件");
                        // After a successful pre-burn the control rebuilds its server with ComSet.
                        // The field and the BLL must then be pointed at the new instance, or later
                        // calls would go to the old, stopped server.
                        BurnAuthorizeUc.ComSet<WiFiComServer>();
                        wiFiComServer = BurnAuthorizeUc.ComServer as WiFiComServer;
                        wiFiAuthorizeBll.wiFiComServer = wiFiComServer; 
                    }
                }
                // Only when PositionTest is off: reset the module, reopen the port, enter test
                // mode with argument 120, then run the GPIO/RF check. Failure of either step
                // aborts the burn.
                if (!_setModel.PositionTest)
                {
                    Function.ResetModel<WiFiComServer>(wiFiComServer);
                    if (wiFiComServer != null && !wiFiComServer.ConnectEntity.IsOpen)
                    {
                        wiFiComServer.Start();
                    }
                    EnterTestModeRsp rsp = new EnterTestModeRsp();
                    if (!wiFiAuthorizeBll.SwitchTestMode(ref rsp, 120))
                    {
                        setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor); return false;
                    }
                    else
                    {
                        if (!GPIOandRF(0, rsp))
                        {
                            return false;
                        }
                    }
                }
                // The module is reset and the port closed again so the main firmware download
                // starts from a closed port.
                Thread.Sleep(100);
                Function.ResetModel2<WiFiComServer>(wiFiComServer);
                if (wiFiComServer != null && wiFiComServer.ConnectEntity.IsOpen)
                {
                    wiFiComServer.Stop();
                }
                setContent(Function.GetThemeDictionarytostring("Lang_BrunReady"), 0, BackgroundColor.DarkOrangeColor);

                burnStopWatch.Start();
                if (Do_download_task(tokenInfo.FirmwarePath, " 0x0 "))
                {
                    TestItemRecord itemRecord = new TestItemRecord();
                    itemRecord.Item = "烧录固件";
                    itemRecord.UsedTime = testtimestop(burnStopWatch, 10000, 15000, "烧录固件");
                    itemRecord.Result = TestItemResult.Okay;
                    record.ItemRecords.Add(itemRecord);
                    // Only these three module types get the limited-power file, written at an
                    // address chosen by flash size. 8Mbit is 0x100000 bytes, so 0xfc000 is 0x4000
                    // bytes before its end; 16Mbit is 0x200000, so 0x1fc000 is also 0x4000 before
                    // the end. Any other size fails with Lang_110370.
                    if (tokenInfo.result.ModuleType == "TYWE3S" || tokenInfo.result.ModuleType == "TYLC2V" || tokenInfo.result.ModuleType == "TYCL2")
                    {
                        burnStopWatch.Start();
                        if (tokenInfo.result.FlashSize == "8Mbit")
                        {
                            if (Do_download_task(tokenInfo.EspLimitedPowerPath, " 0xfc000 "))
                            {
                                testtimestop(burnStopWatch, 2000, 4000, "烧录限制文件");
                            }
                            else
                            {
                                testtimestop(burnStopWatch, 2000, 4000, "烧录限制文件");
                                return false;
                            }
                        }
                        else if (tokenInfo.result.FlashSize == "16Mbit")
                        {
                            if (Do_download_task(tokenInfo.EspLimitedPowerPath, " 0x1fc000 "))
                            {
                                testtimestop(burnStopWatch, 2000, 4000, "烧录限制文件");
                            }
                            else
                            {
                                testtimestop(burnStopWatch, 2000, 4000, "烧录限制文件");
                                return false;
                            }
                        }
                        else
                        {
                            setContent(Function.GetThemeDictionarytostring("Lang_110370"), -1, BackgroundColor.RedColor);
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    // The error code is set before the item is recorded, so callers see it
                    // alongside the NotTested entry.
                    wiFiAuthorizeBll.ErrorCode = "110521";//烧录模块失败
                    TestItemRecord itemRecord = new TestItemRecord();
                    itemRecord.Item = "烧录固件";
                    itemRecord.UsedTime = testtimestop(burnStopWatch, 10000, 15000, "烧录固件");
                    itemRecord.Result = TestItemResult.NotTested;
                    record.ItemRecords.Add(itemRecord);
                    return false;
                }
            }
            else if (tokenInfo.result.ModuleModelChip.ToLower().Contains("bk7231s"))
            {
                // BK7231S needs no test-mode step: the port is closed and bk_writer takes it over
                // in Do_download_Bk.
                if (wiFiComServer != null && wiFiComServer.ConnectEntity.IsOpen)
                {
                    wiFiComServer.Stop();
                }
                setContent(Function.GetThemeDictionarytostring("Lang_BrunReady"), 0, BackgroundColor.DarkOrangeColor);
                burnStopWatch.Start();
                if (Do_download_Bk())
                {
                    TestItemRecord itemRecord = new TestItemRecord();
                    itemRecord.Item = "烧录固件";
                    itemRecord.UsedTime = testtimestop(burnStopWatch, 10000, 15000, "烧录固件");
                    itemRecord.Result = TestItemResult.Okay;
                    record.ItemRecords.Add(itemRecord);
                    return true;
                }
                else
                {
                    TestItemRecord itemRecord = new TestItemRecord();
                    itemRecord.Item = "烧录固件";
                    itemRecord.UsedTime = testtimestop(burnStopWatch, 10000, 15000, "烧录固件");
                    itemRecord.Result = TestItemResult.NotTested;
                    record.ItemRecords.Add(itemRecord);
                    return false;
                }
            }
            else if(tokenInfo.result.ModuleModelChip.ToLower().Contains("bk7231n"))
            {
                // BK7231N burns through the library, with its message and progress events routed
                // to BurnMessage and BurnProgress. The single firmware entry uses
                // FirmwareProductPath, not FirmwarePath, and ProductDir is the folder of the
                // running assembly.
                Function.ResetModelBK7231NBurn<WiFiComServer>(wiFiComServer);
                if (wiFiComServer != null && wiFiComServer.ConnectEntity.IsOpen)
                {
                    wiFiComServer.Stop();
                }
                setContent(Function.GetThemeDictionarytostring("Lang_BrunReady"), 0, BackgroundColor.DarkOrangeColor);

                burnStopWatch.Start();
                Calrebex.BurnCollection.BurnCollection burn = new Calrebex.BurnCollection.BurnCollection();
                burn.BurnMessageEvent += new MessageEventHandler(BurnMessage);
                burn.BurnProgressEvent += new ProgressEventHandler(BurnProgress);
                var listBK7231N = new List<FirmwareInfoModel>();
                listBK7231N.Add(new FirmwareInfoModel { FilePath = tokenInfo.FirmwareProductPath });
                string ProductDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                burnStopWatch.Start();
                // BurnBaudRate is not defaulted on this path, so an empty or non-numeric value
                // makes int.Parse throw FormatException here.
                bool flag = burn.BK7231NBurn(PortName, int.Parse(_setModel.BurnBaudRate), listBK7231N, ProductDir, out BurnResultModel burnResult);
                TestItemRecord itemRecord = new TestItemRecord();
                itemRecord.Item = "烧录固件";
                // The item is added before its result is known. Because the list holds the same
                // object, the Result and UsedTime set afterwards still show in the record.
                record.ItemRecords.Add(itemRecord);
                if (!flag)
                {
                    // The library's Message becomes the error text here; the TR6260 branch uses
                    // MessageDetail instead.
                    wiFiAuthorizeBll.errorMsgInfo.Msg = burnResult.Message;
                    wiFiAuthorizeBll.ErrorCode = "110521";//烧录模块失败
                    itemRecord.Result = TestItemResult.NotTested;
                }
                itemRecord.UsedTime = testtimestop(burnStopWatch, 10000, 15000, "烧录固件");
                if (flag)
                {
                    itemRecord.Result = TestItemResult.Okay;
                }
                return flag;
            }
            else if(tokenInfo.result.ModuleModelChip.ToLower().Equals("mt7682m"))
            {
                // Compared after ToLower, so "MT7682M" in any letter case takes this path.
                return PrepareBurn();
            }
            else if (tokenInfo.result.ModuleModelChip.ToLower().Equals("ecr6600-ts2d"))
            {
                // ECR6600 differs from MT7682M only by this module reset before PrepareBurn.
                Function.ResetECR6600Model(wiFiComServer);
                return PrepareBurn();
            }
            else if (tokenInfo.result.ModuleModelChip.ToLower().Contains("tr6260"))
            {
                // Same flow as BK7231N, including the same reset helper and library setup, but the
                // burn itself is TR6260Burn.
                Function.ResetModelBK7231NBurn<WiFiComServer>(wiFiComServer);
                if (wiFiComServer != null && wiFiComServer.ConnectEntity.IsOpen)
                {
                    wiFiComServer.Stop();
                }
                setContent(Function.GetThemeDictionarytostring("Lang_BrunReady"), 0, BackgroundColor.DarkOrangeColor);

                burnStopWatch.Start();
                Calrebex.BurnCollection.BurnCollection burn = new Calrebex.BurnCollection.BurnCollection();
                burn.BurnMessageEvent += new MessageEventHandler(BurnMessage);
                burn.BurnProgressEvent += new ProgressEventHandler(BurnProgress);
                var listBK7231N = new List<FirmwareInfoModel>();
                listBK7231N.Add(new FirmwareInfoModel { FilePath = tokenInfo.FirmwareProductPath });
                string ProductDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                burnStopWatch.Start();
                bool flag = burn.TR6260Burn(PortName, int.Parse(_setModel.BurnBaudRate), listBK7231N, ProductDir, out BurnResultModel burnResult);
                TestItemRecord itemRecord = new TestItemRecord();
                itemRecord.Item = "烧录固件";
                record.ItemRecords.Add(itemRecord);
                if (!flag)
                {
                    wiFiAuthorizeBll.errorMsgInfo.Msg = burnResult.MessageDetail;
                    wiFiAuthorizeBll.ErrorCode = "110521";//烧录模块失败
                    itemRecord.Result = TestItemResult.NotTested;
                }
                itemRecord.UsedTime = testtimestop(burnStopWatch, 10000, 15000, "烧录固件");
                if (flag)
                {
                    itemRecord.Result = TestItemResult.Okay;
                }
                return flag;
            }
            else
            {
                burnStopWatch.Start();
                EnterTestModeRsp rsp = new EnterTestModeRsp();
                // With scanning trigger on, SwitchTestMode gets 250 instead of 120.
                int retryTime = 120;
                if (_setModel.ScanningTrigger)
                {
                    retryTime = 250;
                }
                if (!wiFiAuthorizeBll.SwitchTestMode(ref rsp, retryTime))
                {
                    testtimestop(burnStopWatch, 2000, 15000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor); return false;
                }
                else
                {
                    testtimestop(burnStopWatch, 2000, 15000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    // This Contains runs on the original string, not the lowercased one, so only
                    // an uppercase "RTL" chip gets the fingerprint read and match check.
                    if (tokenInfo.result.ModuleModelChip.Contains("RTL"))
                    {
                        GetMasterFirmwareFingerRsp rsp1 = new GetMasterFirmwareFingerRsp();
                        if (!wiFiAuthorizeBll.FirmwareFingerprint(ref rsp1, false))
                        {
                            setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed"), -1, BackgroundColor.RedColor);
                            return false;
                        }
                        else
                        {
                            setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintFatchSuccess"), -1, BackgroundColor.DarkOrangeColor);

                            // The fingerprint read back from the module must match the expected
                            // firmware, or the burn stops with Lang_110370.
                            if (!wiFiAuthorizeBll.MatchBottomFirmAndAppFirm(rsp1))
                            {
                                setContent(Function.GetThemeDictionarytostring("Lang_110370"), -1, BackgroundColor.RedColor);
                                return false;
                            }
                            else
                            {
                                setContent(Function.GetThemeDictionarytostring("Lang_010370"), -1, BackgroundColor.DarkOrangeColor);
                            }
                        }
                    }
                    if (!_setModel.PositionTest)
                    {
                        // Test mode is requested a second time with 120, reusing rsp, and that
                        // reply is what GPIOandRF receives.
                        if (!wiFiAuthorizeBll.SwitchTestMode(ref rsp, 120))
                        {
                            return false;
                        }
                        else
                        {
                            if (!GPIOandRF(0, rsp))
                            {
                                return false;
                            }
                        }
                    }
                    burnStopWatch.Start();
                    setContent(Function.GetThemeDictionarytostring("Lang_BrunReady"), 0, BackgroundColor.DarkOrangeColor);
                    // The protocol burn runs over the same open connection used for test mode; the
                    // port is not stopped first on this path.
                    if (Do_download_Realtek())
                    {
                        testtimestop(burnStopWatch, 10000, 15000, "烧录固件");
                        return true;
                    }
                    else
                    {
                        testtimestop(burnStopWatch, 10000, 15000, "烧录固件");
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Makes up to two attempts with the external bk_writer tool. A failed first attempt leaves
        /// the read loop, the finally block closes the process, and the loop starts a second run.
        /// </summary>
        public bool Do_download_Bk()
        {
            for (int j = 0; j < 2; j++)
            {
                // An empty baud rate is replaced with 230400 in the shared settings object, so the
                // default also holds for later uses of BurnBaudRate.
                if (string.IsNullOrEmpty(_setModel.BurnBaudRate))
                {
                    _setModel.BurnBaudRate = "230400";
                }
                if (tokenInfo.FirmwarePath == null)
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_110390"), -1, BackgroundColor.RedColor); return false;
                }
                // Without a bootloader version the command cannot be built. The message depends on
                // why: a successful response lacking the field, an error the server returned, or
                // no response object at all.
                if (string.IsNullOrEmpty(tokenInfo.SequenceConfigInfo?.result?.chipPropertiesJson?.bootloader))
                {
                    if (tokenInfo.SequenceConfigInfo != null && tokenInfo.SequenceConfigInfo.success)
                    {
                        setContent("未找到后台配置的bootloader版本", -1, BackgroundColor.RedColor);
                    }
                    else if (tokenInfo.SequenceConfigInfo != null)
                    {
                        setContent(tokenInfo.SequenceConfigInfo.errorMsg, -1, BackgroundColor.RedColor);
                    }
                    else
                    {
                        setContent("因为网络问题无法获取bootloader，请重新拉取固件", -1, BackgroundColor.RedColor);
                    }
                    return false;
                }
                // The command joins chip and bootloader into one -B value, puts the port and baud
                // rate after -p, and writes the firmware at 00011000.
                string cmd = "bk_writer -B" + tokenInfo.result.ModuleModelChip + "_" + tokenInfo.SequenceConfigInfo?.result?.chipPropertiesJson?.bootloader + " -tBK7231 -p" + PortName + "@" + _setModel.BurnBaudRate + " -f" + tokenInfo.FirmwarePath + "@00011000 -e2 -R --getbus-timeout=5 --retry-cnt=15";
                Log.Log.SetInfo("烧录BK命令：" + cmd);
                Process p = new Process
                {
                    StartInfo =
                    {
                        FileName = "tools\\BK\\bk_writer.exe",
                        Arguments = cmd,
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true
                    }
                };
                // Stderr is read asynchronously while stdout is read line by line, so a full error
                // pipe cannot block the tool.
                p.Start();
                p.BeginErrorReadLine();
                setContent(Function.GetThemeDictionarytostring("Lang_BrunStart"), 0, BackgroundColor.DarkOrangeColor);
                try
                {
                    // Each stdout line is logged, then checked in turn for "Failed", "Writing" and
                    // "Verified Flash OK". Other lines are ignored.
                    while (!p.StandardOutput.EndOfStream)
                    {
                        string str = p.StandardOutput.ReadLine();
                        logInfo.Message = "烧录" + str;
                        logInfo.Result = true;
                        Log.Log.SetInfo(logInfo);
                        if (str != null && str.Contains("Failed"))
                        {
                            logInfo.Message = "烧录失败" + str;
                            logInfo.Result = false;
                            Log.Log.SetInfo(logInfo);
                            wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message + "\nERR_CODE_Read = -1,flash读取失败\n" +
                                                                "ERR_CODE_UnProtect = -2,flash解保护失败\n" +
                                                                "ERR_CODE_EraseFlash = -3,flash擦除失败\n" +
                                                                "ERR_CODE_WriteFlash = -4,flash写sector失败\n" +
                                                                "ERR_CODE_WriteCfg = -5,写cfg失败\n" +
                                                                "ERR_CODE_WriteSec0 = -6,写sector0失败\n" +
                                                                "ERR_CODE_Verify = -7,校验失败\n" +
                                                                "ERR_CODE_Protect = -8,flash加保护失败\n" +
                                                                "ERR_CODE_CAP_BUS = -9,抢总线失败\n" +
                                                                "ERR_CODE_SET_BR = -10,设置串口波特率失败\n" +
                                                                "ERR_CODE_READ_BOOTVERSION = -11,读BootVersion失败\n" +
                                                                "ERR_CODE_BOOTVERSION_MISMATCH = -12,BootVersion不匹配,请将底板更新为最新Boot版本\n" +
                                                                "ERR_CODE_OpenUartPort = -13,打开UART失败\n" +
                                                                "ERR_CODE_FILE_NOT_EXIST = -14,升级文件不存在\n" +
                                                                "ERR_CODE_FILE_TOO_LARGE = -15,失败文件太大\n" +
                                                                "ERR_CODE_PARAM_INVALID = -16, 命令行参数错误";
                            // On the first attempt, or when the line holds -9, -3 or -14, the read
                            // loop is left so the finally block closes the process and the outer
                            // loop retries. Since j only reaches 1, such a line on the second
                            // attempt ends the loop and returns false. Any other failure on the
                            // second attempt shows the line and sets error code 110452.
                            if (j == 0 || str.Contains("-9") || str.Contains("-3") || str.Contains("-14"))
                            {
                                break;
                            }
                            else
                            {
                                setContent(Function.GetThemeDictionarytostring("Lang_BrunFailed") + str, -1, BackgroundColor.RedColor);
                                wiFiAuthorizeBll.ErrorCode = "110452";//通信错误
                                return false;
                            }
                        }
                        else if (str != null && str.Contains("Writing"))
                        {
                            // For "Writing Flash ... 42%" the text becomes "42", so progress is 42
                            // and the bar value is 0.21: writing fills half the bar. A line that
                            // does not parse as a number throws, and the catch returns false.
                            var testStr = str.Replace("Writing Flash ...", "").Replace("%", "").Trim();
                            double progress = double.Parse(testStr);
                            setContent(Function.GetThemeDictionarytostring("Lang_Brun") + progress.ToString() + "%", ((double)progress) / 200, BackgroundColor.DarkOrangeColor);
                        }
                        else if (str != null && str.Contains("Verified Flash OK"))
                        {
                            // Success sets the bar to 0.5, the point where writing ended. The
                            // finally block still closes the process before the method returns.
                            setContent(Function.GetThemeDictionarytostring("Lang_BrunSuccess"), 0.5, BackgroundColor.DarkOrangeColor);
                            logInfo.Message = "烧录成功";
                            logInfo.Result = true;
                            Log.Log.SetInfo(logInfo);
                            return true;
                        }
                        // Pauses 5 ms between stdout lines.
                        Thread.Sleep(5);
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the method with false at once; it does not count as an
                    // attempt to retry.
                    Log.Log.SetInfo("烧录BK：" + ex.Message);
                    return false;
                }
                finally
                {
                    p.Close();
                }
            }
            // Reached when both attempts broke out of their read loops, or stdout ended without
            // any success or failure line.
            return false;
        }
        /// <summary>
        /// 烧录模块（RTL）
        /// </summary>
        /// <returns></returns>
        public bool Do_download_Realtek()
        {
            // The steps must run in this order: StartUpgrade's reply sets the packet size Upgrade
            // uses, and the module is reset only after EndUpgrade succeeds.
            if (!UpgradeParameter())
            {
                setContent("配置升级参数失败", -1, BackgroundColor.RedColor); return false;
            }
            StartupUpgradeRsp rsp = new StartupUpgradeRsp();
            if (!StartUpgrade(ref rsp))
            {
                setContent(Function.GetThemeDictionarytostring("Lang_11015"), -1, BackgroundColor.RedColor); return false;
            }
            if (!Upgrade(rsp))
            {
                setContent(Function.GetThemeDictionarytostring("Lang_11016"), -1, BackgroundColor.RedColor); return false;
            }
            if (!EndUpgrade())
            {
                setContent(Function.GetThemeDictionarytostring("Lang_11017"), -1, BackgroundColor.RedColor); return false;
            }
            if (!wiFiAuthorizeBll.Reset())
            {
                setContent(Function.GetThemeDictionarytostring("Lang_11018"), -1, BackgroundColor.RedColor); return false;
            }
            else
            {
                return true;
            }
        }
        #region 烧录模块（RTL）
        /// <summary>
        /// 配置升级参数（RTL）
        /// </summary>
        /// <returns></returns>
        private bool UpgradeParameter()
        {
            // The 10-byte array is passed by ref. The CRC32 and Size sent to the module come from
            // whatever array the reference points to after the read, and a return code of 0 is the
            // only case treated as success.
            Byte[] Bytes8M = new Byte[10];
            var readBinCode = Function.ReadFileToByteArray(tokenInfo.FirmwarePath, ref Bytes8M);
            if (readBinCode == 0)
            {
                //获取CRC32值
                int crc32 = FileToCRC32.GetCRC32(Bytes8M);
                UpgradeConfigParameterReq upgradeConfigParameterReq = new UpgradeConfigParameterReq
                {
                    Baud = int.Parse(_setModel.BurnBaudRate),
                    Crc32 = crc32,
                    Size = Bytes8M.Length
                };
                // The reply to the configuration request is not checked. After a 500 ms pause the
                // local port switches to the burn baud rate just sent in the request, so later
                // frames use that rate.
                wiFiComServer.UpgradeConfigParameter(upgradeConfigParameterReq, out BaseRsp rsp, 3, 300);
                Thread.Sleep(500);
                ComPortParas comPortParas = new ComPortParas
                {
                    BaudRate = int.Parse(_setModel.BurnBaudRate)
                };
                wiFiComServer.ConnectEntity.SetParas(comPortParas);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 升级（RTL）
        /// </summary>
        /// <returns></returns>
        private bool StartUpgrade(ref StartupUpgradeRsp rsp)
        {
            // Stale bytes are cleared so the startup reply is not mixed with earlier traffic.
            wiFiComServer.ConnectEntity.ClearBuffer();
            // The loop runs exactly once, so a failed call goes straight to the Lang_110152
            // failure below. A reply with Ret false gives Lang_110151 instead.
            for (int i = 0; i < 1; i++)
            {
                if (wiFiComServer.StartupUpgrade(out rsp, 30, 500))
                {
                    if (rsp.Ret)
                    {
                        return true;
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110151");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                        return false;
                    }
                }
            }
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110152");
            logInfo.Result = false;
            Log.Log.SetInfo(logInfo);
            wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
            return false;
        }
        /// <summary>
        /// 升级（RTL）
        /// </summary>
        /// <param name="startupUpgradeRsp"></param>
        /// <returns></returns>
        private bool Upgrade(StartupUpgradeRsp startupUpgradeRsp)
        {
            // Packets default to 4096 bytes. A reported PackSize above 4 is taken as KiB, so 8
            // gives 8192. A null PackSize, or one of 4 or less, keeps 4096.
            int oneBag = 4096;
            if (startupUpgradeRsp.PackSize != null && startupUpgradeRsp.PackSize > 4)
            {
                oneBag = (int)startupUpgradeRsp.PackSize * 1024;
            }
            // The 2,000,000-byte buffer is passed by ref, and the packet count is taken from
            // bin.Length after the read.
            var bin = new byte[2000000];
            Function.ReadFileToByteArray(tokenInfo.FirmwarePath, ref bin);
            // Rounds up to whole packets. For 10000 bytes with 4096-byte packets: 10000 / 4096 =
            // 2, the remainder is 1808, so there are 3 packets and the last one holds 1808 bytes.
            // A zero-length file gives 0 packets, the loop never runs, and the method returns
            // false.
            int split = Convert.ToInt32(bin.Length / oneBag);
            split = bin.Length % oneBag == 0 ? split : split + 1;
            for (int i = 1; i <= split; i++)
            {
                int Sendlength = i == split ? bin.Length - (i - 1) * oneBag : oneBag;
                byte[] send = new byte[Sendlength];
                Array.Copy(bin, (i - 1) * oneBag, send, 0, Sendlength);
                // The first packet is sent with arguments 500 and 40 while the UI shows the
                // erasing message. Later packets use 1000 and 5. Each stage has its own error text
                // for a Ret-false reply and for a failed call.
                if (i == 1)
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_Erasure"), -1, BackgroundColor.DarkOrangeColor);
                    Thread.Sleep(5);
                    if (wiFiComServer.Upgrade(send, out BaseRsp rsp, 500, 40))
                    {
                        if (!rsp.Ret)
                        {
                            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110163");
                            logInfo.Result = false;
                            Log.Log.SetInfo(logInfo);
                            wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                            return false;
                        }
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110164");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                        return false;
                    }
                }
                else
                {
                    // Progress counts packets sent. Packet 2 of 4 shows 50% and bar value 0.25, so
                    // the transfer also fills half the bar.
                    setContent(Function.GetThemeDictionarytostring("Lang_Brun") + Math.Round((((double)i / (double)split) * 100), 2).ToString() + "%",
                                Math.Round(((double)i / (double)split / 2), 2),
                                BackgroundColor.DarkOrangeColor);
                    if (wiFiComServer.Upgrade(send, out BaseRsp rsp, 1000, 5))
                    {
                        if (!rsp.Ret)
                        {
                            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110161");
                            logInfo.Result = false;
                            Log.Log.SetInfo(logInfo);
                            wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                            return false;
                        }
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110162");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                        return false;
                    }
                }
                // Success is returned right after the last packet is accepted, so the return false
                // after the loop is reached only when there are no packets.
                if (i == split)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 升级结束（RTL）
        /// </summary>
        /// <returns></returns>
        private bool EndUpgrade()
        {
            // Arguments 20 and 200 go to EndUpgrade. A reply with Ret true is followed by a 500 ms
            // pause before Do_download_Realtek resets the module.
            if (wiFiComServer.EndUpgrade(out BaseRsp rsp, 20, 200))
            {
                if (rsp.Ret)
                {
                    Thread.Sleep(500);
                    return true;
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110171");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110172");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
        }
        #endregion
        #endregion
    }
}
