/*
 * Runs the module-side checks of a WiFi authorize station over the shared WiFiComServer: a full
 * second check of a burned module, a token-replacement check and a joint-station key comparison.
 * Each check takes the serial server from BurnAuthorizeUc, hands it to wiFiAuthorizeBll, resets
 * the module, switches it into production-test mode and then reads data from it step by step,
 * stopping at the first failed step. Timed steps share one Stopwatch with testtimestop, which
 * reports each duration to the UI and zeroes the watch, so every timed step must call Start before
 * its request. Progress and status text go to the UI through setContent, and DoubleCheck also
 * appends a TestItemRecord per timed step to record.ItemRecords.
 */
using System;
using System.Linq;
using EvriVan.BLL;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Style;
using EvriVan.UC;
using Calrebex.BurnCollection.Event;
using Calrebex.Module.LogTool.Models;
using Calrebex.Module.ProtocolServer.BleCom;
using EnterTestModeRsp = Calrebex.Module.ProtocolServer.WiFiCom.EnterTestModeRsp;
using GetMasterFirmwareFingerRsp = Calrebex.Module.ProtocolServer.WiFiCom.GetMasterFirmwareFingerRsp;
using SetCountryCodeReq = Calrebex.Module.ProtocolServer.WiFiCom.SetCountryCodeReq;
using Calrebex.Module.ProtocolServer.WiFiCom;
using EvriVan.Help;
using Calrebex.Module.ProtocolServer;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
namespace EvriVan.ModuleType.WiFi
{
    public partial class NewWiFiBurnAuthorize : BurnAuthorize
    {
        /// <summary>
        /// Returns true only when every enabled step passes; on most failures it shows a red
        /// message, fills ErrorMsg and records a Fail item, but the JD, cloud-check and token-check
        /// failures return false without touching ErrorMsg. Step order is test mode, firmware
        /// fingerprint, optional JD key, optional RF/GPIO and BLE RSSI, MAC, config, optional
        /// country code, then the cloud check that needs the enterRsp, config and mac gathered
        /// earlier.
        /// </summary>
        public override bool DoubleCheck(ref string ErrorMsg)
        {
            // The as-cast yields null when ComServer is not a WiFiComServer; the null test below
            // then sends control to the port-failure branch.
            wiFiComServer = BurnAuthorizeUc.ComServer as WiFiComServer;
            setContent.Invoke(Function.GetThemeDictionarytostring("Lang_TheTwoTestReady"), 0, BackgroundColor.DarkOrangeColor);
            // Chip matching is case-insensitive here because of ToLower, so "ECR6600-TS2D" also
            // selects the ECR6600 reset.
            if (tokenInfo.result.ModuleModelChip.ToLower().Contains("ecr6600-ts2d"))
            {
                Function.ResetECR6600Model(wiFiComServer);
            }
            else
            {
                Function.ResetModel(wiFiComServer);
            }
            // The business layer sends every later request through this server, so it must be
            // assigned before the first wiFiAuthorizeBll call.
            wiFiAuthorizeBll.wiFiComServer = wiFiComServer;
            if (wiFiComServer != null && wiFiComServer.Start())
            {
                // One stopwatch is reused for all timed steps; testtimestop stops and resets it,
                // and each step restarts it with Start.
                Stopwatch sw = new Stopwatch();
                //重置buffer
                wiFiComServer.ConnectEntity.ClearBuffer();
                //进入测试模式
                EnterTestModeRsp enterRsp = new EnterTestModeRsp();
                sw.Start();
                //切换模块到产测模式测试
                if (!wiFiAuthorizeBll.SwitchTestMode(ref enterRsp, 120))
                {
                    // Entering test mode is graded against a 1000 ms standard and a 10000 ms
                    // ceiling in the timing list.
                    TestItemRecord testItemRecord = new TestItemRecord { Item = "进入产测模式", UsedTime = testtimestop(sw, 1000, 10 * 1000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")), Result = TestItemResult.Fail };
                    record.ItemRecords.Add(testItemRecord);
                    setContent.Invoke(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest");
                    return false;
                }
                else
                {
                    TestItemRecord testItemRecord = new TestItemRecord { Item = "进入产测模式", UsedTime = testtimestop(sw, 1000, 10 * 1000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")), Result = TestItemResult.Success };
                    record.ItemRecords.Add(testItemRecord);
                    setContent.Invoke(Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccessfully"), -1, BackgroundColor.DarkOrangeColor);
                }
                //获取主固件指纹
                var masterFirmwareFingerInfo = new GetMasterFirmwareFingerRsp();
                // Restarts the watch from zero, since testtimestop reset it after the test-mode
                // step.
                sw.Start();
                if (!wiFiAuthorizeBll.FirmwareFingerprint(ref masterFirmwareFingerInfo, true))
                {
                    // Data joins firmware name and version with no separator, for example name
                    // "fw" and version "1.0" give "fw1.0".
                    TestItemRecord testItemRecord = new TestItemRecord { Item = "获取固件指纹", UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint")), Result = TestItemResult.Fail, Data = masterFirmwareFingerInfo?.MasterFirmwareName + masterFirmwareFingerInfo?.MasterFirmwareVer };
                    record.ItemRecords.Add(testItemRecord);
                    setContent.Invoke(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed");
                    return false;
                }
                else
                {
                    TestItemRecord testItemRecord = new TestItemRecord { Item = "获取固件指纹", UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint")), Result = TestItemResult.Success, Data = masterFirmwareFingerInfo?.MasterFirmwareName + masterFirmwareFingerInfo?.MasterFirmwareVer };
                    record.ItemRecords.Add(testItemRecord);
                    setContent.Invoke(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintFatchSuccessful"), 0.2, BackgroundColor.DarkOrangeColor);
                }
                var queryRsp = new SnQueryInfoModelRsp();
                // The JD key check runs only for chips whose name contains "RTL" (case-sensitive),
                // with work-order info and a non-empty capability list.
                if (tokenInfo.result.ModuleModelChip.Contains("RTL")
                    && tokenInfo.ShowOrderMsg
                    && tokenInfo.result.CloudCapabilityList != null
                    && tokenInfo.result.CloudCapabilityList.Any())
                {
                    // List.Find returns 0 for ints when nothing matches, so this equals 2 only
                    // when capability 2 is in the list.
                    if (tokenInfo.result.CloudCapabilityList.Find(p => p == 2) == 2)
                    {
                        // Registers the order and SN remotely; the response filled into queryRsp
                        // carries the expected secret key compared below.
                        if (!wiFiAuthorizeBll.JDRegister(WorkOrderInfo.result.OrderCode, this.Sn, ref queryRsp))
                        {
                            return false;
                        }
                        string key = string.Empty;
                        if (!wiFiAuthorizeBll.GetJDkey(ref key))
                        {
                            setContent.Invoke(Function.GetThemeDictionarytostring("Lang_11047"), -1, BackgroundColor.RedColor);
                            return false;
                        }
                        // The key read from the module must equal the secret key of the first
                        // entry in the registration response.
                        if (key != queryRsp.Result.Datas[0].JdSecretKey)
                        {
                            setContent.Invoke(Function.GetThemeDictionarytostring("Lang_11048"), -1, BackgroundColor.RedColor);
                            return false;
                        }
                        else
                        {
                            setContent.Invoke(Function.GetThemeDictionarytostring("Lang_01048"), 0.28, BackgroundColor.DarkOrangeColor);
                            // When capability 2 is the only entry, the JD check is the whole
                            // second check and every later step is skipped.
                            if (tokenInfo.result.CloudCapabilityList.Count == 1)
                            {
                                return true;
                            }
                        }
                    }
                }
                // RF and BLE steps are skipped only when a work order is present and the platform
                // list holds an entry named "DoubleCheck" whose Test flag is false.
                bool skipRfAndBle = tokenInfo.ShowOrderMsg == true //有工单信息
                    && _setModel.NewPlatformName?.FirstOrDefault(p => p.Name == "DoubleCheck" && !p.Test) != null;
                if (!skipRfAndBle)
                {
                    // 0.3 is the progress fraction GPIOandRF starts from; a failure inside it
                    // returns false with ErrorMsg left unset here.
                    if (!GPIOandRF(0.3, enterRsp))
                    {
                        return false;
                    }
                    if (_setModel.WiFiType_BleRSSI && tokenInfo.ShowOrderMsg)
                    {
                        sw.Start();
                        // An empty configured BLE name is sent as the literal "none", and that
                        // same Ssid is appended to the failure message.
                        BleFunctionTestReq bleFunctionTestReq = new BleFunctionTestReq { Ssid = string.IsNullOrEmpty(_setModel.BleRssiTestName) ? "none" : _setModel.BleRssiTestName };
                        BleFunctionTestRsp bleFunctionTestRsp = new BleFunctionTestRsp();
                        if (!wiFiAuthorizeBll.BleTest(bleFunctionTestReq, ref bleFunctionTestRsp, _setModel.WiFiType_BleRSSIMinValue))
                        {
                            TestItemRecord testItemRecord = new TestItemRecord { Item = "WBle信号强度", UsedTime = testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest")), Result = TestItemResult.Fail };
                            testResult.Rssi_WBle.success = false;
                            testResult.Rssi_WBle.MinValue = _setModel.WiFiType_BleRSSIMinValue;
                            if (!string.IsNullOrEmpty(bleFunctionTestRsp?.Rssi))
                            {
                                // int.Parse throws FormatException when the reported RSSI is not a
                                // plain integer, which would escape this method.
                                testResult.Rssi_WBle.Value = int.Parse(bleFunctionTestRsp?.Rssi);
                                testItemRecord.Data = bleFunctionTestRsp?.Rssi;
                            }
                            record.ItemRecords.Add(testItemRecord);
                            setContent.Invoke(Function.GetThemeDictionarytostring("Lang_11005") + "  " + bleFunctionTestReq.Ssid, -1, BackgroundColor.RedColor);
                            ErrorMsg = Function.GetThemeDictionarytostring("Lang_11005") + "  " + bleFunctionTestReq.Ssid;
                            return false;
                        }
                        else
                        {
                            TestItemRecord testItemRecord = new TestItemRecord { Item = "WBle信号强度", UsedTime = testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest")), Result = TestItemResult.Success };
                            setContent.Invoke(Function.GetThemeDictionarytostring("Lang_01005"), 0.4, BackgroundColor.DarkOrangeColor);
                            testResult.Rssi_WBle.success = true;
                            testResult.Rssi_WBle.MinValue = _setModel.WiFiType_BleRSSIMinValue;
                            if (!string.IsNullOrEmpty(bleFunctionTestRsp?.Rssi))
                            {
                                testResult.Rssi_WBle.Value = Int32.Parse(bleFunctionTestRsp.Rssi);
                                testItemRecord.Data = bleFunctionTestRsp?.Rssi;
                            }
                            record.ItemRecords.Add(testItemRecord);
                        }
                    }
                    //单模块，无工单
                    else if (tokenInfo.ShowOrderMsg == false && !string.IsNullOrEmpty(_setModel.BleRssiTestName) && _setModel != null && _setModel.RssiTest)
                    {
                        BleFunctionTestReq bleFunctionTestReq = new BleFunctionTestReq { Ssid = string.IsNullOrEmpty(_setModel.BleRssiTestName) ? "none" : _setModel.BleRssiTestName };
                        BleFunctionTestRsp bleFunctionTestRsp = new BleFunctionTestRsp();
                        // Writes -80 into the shared settings object, so this threshold also stays
                        // in effect for anything reading WiFiType_BleRSSIMinValue afterwards.
                        _setModel.WiFiType_BleRSSIMinValue = -80;
                        if (!wiFiAuthorizeBll.BleTest(bleFunctionTestReq, ref bleFunctionTestRsp, _setModel.WiFiType_BleRSSIMinValue))
                        {
                            setContent.Invoke(Function.GetThemeDictionarytostring("Lang_11005") + "  " + bleFunctionTestReq.Ssid, -1, BackgroundColor.RedColor);
                            ErrorMsg = Function.GetThemeDictionarytostring("Lang_11005") + "  " + bleFunctionTestReq.Ssid;
                            return false;
                        }
                        else
                        {
                            setContent.Invoke(Function.GetThemeDictionarytostring("Lang_01005"), 0.4, BackgroundColor.DarkOrangeColor);
                        }
                    }
                }

                //获取WIFIMac
                var mac = new GetMacAndMuidRsp();
                // mac is filled here and later passed to the cloud check together with enterRsp
                // and the config.
                sw.Start();
                if (!wiFiAuthorizeBll.GetMacAndMuid(ref mac))
                {
                    TestItemRecord testItemRecord = new TestItemRecord { Item = "读取MAC", UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetMac")), Result = TestItemResult.Fail };
                    record.ItemRecords.Add(testItemRecord);
                    setContent.Invoke(Function.GetThemeDictionarytostring("Lang_GetMacFailed"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetMacFailed");
                    return false;
                }
                else
                {
                    TestItemRecord testItemRecord = new TestItemRecord { Item = "读取MAC", UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetMac")), Result = TestItemResult.Success, Data = mac?.Mac };
                    record.ItemRecords.Add(testItemRecord);
                    setContent.Invoke(Function.GetThemeDictionarytostring("Lang_GetMacSuccess"), 0.45, BackgroundColor.DarkOrangeColor);
                }
                //获取ConfigInfo
                var configInfoReqAndRsp = new ConfigInfoReqAndRsp();
                sw.Start();
                // The filled configInfoReqAndRsp is one of the inputs to the cloud check at the
                // end of this method.
                if (!wiFiAuthorizeBll.GetConfig(ref configInfoReqAndRsp))
                {
                    TestItemRecord testItemRecord = new TestItemRecord { Item = "读取配置信息", UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation")), Result = TestItemResult.Fail };
                    record.ItemRecords.Add(testItemRecord);
                    setContent.Invoke(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed");
                    return false;
                }
                else
                {
                    TestItemRecord testItemRecord = new TestItemRecord { Item = "读取配置信息", UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation")), Result = TestItemResult.Success };
                    record.ItemRecords.Add(testItemRecord);
                    setContent.Invoke(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationSuccess"), 0.6, BackgroundColor.DarkOrangeColor);
                }
                //获取CountryCode(标准版固件支持判断国家码)
                if (!string.IsNullOrEmpty(tokenInfo.result.CountryCode))
                {
                    sw.Start();
                    if (!wiFiAuthorizeBll.GetCountryCode())
                    {
                        TestItemRecord testItemRecord = new TestItemRecord { Item = "读取国家码", UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetCountryCode")), Result = TestItemResult.Fail };
                        record.ItemRecords.Add(testItemRecord);
                        setContent.Invoke(Function.GetThemeDictionarytostring("Lang_GetCountryCodeFailed"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetCountryCodeFailed");
                        return false;
                    }
                    else
                    {
                        // The record stores the token's expected country code, not a value read
                        // back from the module.
                        TestItemRecord testItemRecord = new TestItemRecord { Item = "读取国家码", UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetCountryCode")), Result = TestItemResult.Success, Data = tokenInfo?.result?.CountryCode };
                        record.ItemRecords.Add(testItemRecord);
                        setContent.Invoke(Function.GetThemeDictionarytostring("Lang_GetCountryCodeSuccess"), 0.75, BackgroundColor.DarkOrangeColor);
                    }
                }
                // With a work order the check is timed and tied to the node reset request id and
                // the current station code; without one the token variant runs untimed and records
                // nothing.
                if (tokenInfo.ShowOrderMsg)
                {
                    sw.Start();
                    if (!wiFiAuthorizeBll.CloudCheck(enterRsp, configInfoReqAndRsp, mac, this.Sn, nodeResetModelRsp.result.requestId, CurStationInfo.Code, "s.pt.dev.production.auth.check"))
                    {
                        TestItemRecord testItemRecord = new TestItemRecord { Item = "校验服务信息", UsedTime = testtimestop(sw, 1000, 2000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation")), Result = TestItemResult.Fail };
                        record.ItemRecords.Add(testItemRecord);
                        return false;
                    }
                    else
                    {
                        TestItemRecord testItemRecord = new TestItemRecord { Item = "校验服务信息", UsedTime = testtimestop(sw, 1000, 2000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation")), Result = TestItemResult.Success };
                        record.ItemRecords.Add(testItemRecord);
                    }
                }
                else
                {
                    if (!wiFiAuthorizeBll.TokenCloudCheck(enterRsp, configInfoReqAndRsp, mac, this.Sn, "s.pt.dev.production.token.auth.check"))
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Reached when the cast gave null or Start returned false; the message is logged,
                // shown in red and returned in ErrorMsg.
                logInfo.Message = "串口启动失败";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                setContent.Invoke("串口启动失败", -1, BackgroundColor.RedColor);
                ErrorMsg = "串口启动失败";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Stops the watch, reports its elapsed whole milliseconds with the given standard and
        /// longest limits to the UI timing list, resets the watch and returns the elapsed time. The
        /// caller must call Start again before the next timed step.
        /// </summary>
        public int testtimestop(Stopwatch sw, int StandardTime, int LongestTime, string testName)
        {
            sw.Stop();
            TestTimeModel Test = new TestTimeModel();
            // The cast drops fractional milliseconds, so 812.7 ms is reported as 812.
            Test.TestTime = (int)sw.Elapsed.TotalMilliseconds;
            Test.StandardTime = StandardTime;
            Test.LongestTime = LongestTime;
            Test.TestName = testName;
            // The Add is handed to a pool thread that posts it through a dispatcher context, so it
            // runs on the application's dispatcher thread and the calling thread does not wait for
            // it.
            ThreadPool.QueueUserWorkItem((a) =>
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    BurnAuthorizeUc.TestTimemodel.Add(Test);
                }, null);
            });
            // Reset zeroes the elapsed time; without it a following Start would continue from the
            // old value, so a 300 ms step after an 800 ms step would report 1100 ms.
            sw.Reset();
            return Test.TestTime;
        }
        /// <summary>
        /// Returns true when the module's token-replacement data is checked and recorded, or
        /// earlier when SN checking is on and the replacement table already shows status 1 for this
        /// SN. Unlike DoubleCheck it fills no ErrorMsg and adds no TestItemRecord; timings go to
        /// the UI list only.
        /// </summary>
        public override bool ReplacementInfoCheck()
        {
            wiFiComServer = BurnAuthorizeUc.ComServer as WiFiComServer;
            ReplacementSnGetRsp ReplacementSnGetInfo = new ReplacementSnGetRsp();
            // With CheckSN on, the SN must be non-empty and is looked up in the replacement table
            // before the module is touched.
            if (_setModel.CheckSN)
            {
                if (string.IsNullOrEmpty(this.Sn))
                {
                    setContent.Invoke(Function.GetThemeDictionarytostring("Lang_SnIsEmpty"), 0, BackgroundColor.RedColor);
                    return false;
                }
                //查询SN替换表中是否存在旧Sn
                if (!wiFiAuthorizeBll.ReplacementSnGet(this.Sn, tokenInfo.result.Id, ref ReplacementSnGetInfo))
                {
                    return false;
                }
                // Status 1 ends the check as passed without resetting or talking to the module.
                if (ReplacementSnGetInfo.data != null && ReplacementSnGetInfo.data.status == 1)
                {
                    return true;
                }
            }
            if (tokenInfo.result.ModuleModelChip.ToLower().Contains("ecr6600-ts2d"))
            {
                Function.ResetECR6600Model(wiFiComServer);
            }
            else
            {
                Function.ResetModel(wiFiComServer);
            }
            wiFiAuthorizeBll.wiFiComServer = wiFiComServer;
            Stopwatch sw = new Stopwatch();
            if (wiFiComServer != null && wiFiComServer.Start())
            {
                //进入测试模式
                EnterTestModeRsp enterRsp = new EnterTestModeRsp();
                // Uses a larger argument (250) than the 120 in DoubleCheck and JointStationCheck,
                // with wider 2000 / 15000 ms timing limits.
                if (!wiFiAuthorizeBll.SwitchTestMode(ref enterRsp, 250))
                {
                    testtimestop(sw, 2 * 1000, 15 * 1000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    setContent.Invoke(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                    return false;
                }
                else
                {
                    testtimestop(sw, 2 * 1000, 15 * 1000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    setContent.Invoke(Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccessfully"), -1, BackgroundColor.DarkOrangeColor);
                }
                //获取WIFIMac
                var mac = new GetMacAndMuidRsp();
                sw.Start();
                if (!wiFiAuthorizeBll.GetMacAndMuid(ref mac))
                {
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetMac"));
                    setContent.Invoke(Function.GetThemeDictionarytostring("Lang_GetMacFailed"), -1, BackgroundColor.RedColor);
                    return false;
                }
                else
                {
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetMac"));
                    setContent.Invoke(Function.GetThemeDictionarytostring("Lang_GetMacSuccess"), 0.65, BackgroundColor.DarkOrangeColor);
                }
                //获取ConfigInfo
                var configInfoReqAndRsp = new ConfigInfoReqAndRsp();
                sw.Start();
                // Uses the replacement-specific config read rather than GetConfig.
                if (!wiFiAuthorizeBll.GetConfigReplacementInfoCheck(ref configInfoReqAndRsp))
                {
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation"));
                    setContent.Invoke(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed"), -1, BackgroundColor.RedColor);
                    return false;
                }
                else
                {
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation"));
                    setContent.Invoke(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationSuccess"), 0.85, BackgroundColor.DarkOrangeColor);
                }
                //基于替换SN
                if (_setModel.CheckSN)
                {
                    // A new replacement entry is added only when the earlier lookup returned no
                    // data for this SN.
                    if (ReplacementSnGetInfo.data == null && ReplacementSnGetInfo.data?.status != 0 && ReplacementSnGetInfo.data?.status != 2)
                    {
                        //增加SN替换信息
                        sw.Start();
                        if (!wiFiAuthorizeBll.ReplacementSnAdd(this.Sn, tokenInfo.result.Id))
                        {
                            testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementAdd"));
                            return false;
                        }
                        else
                        {
                            testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementAdd"));
                        }
                    }
                    //token替换记录
                    sw.Start();
                    // Both branches end in ReplacementCheck with the test-mode response, MAC, SN,
                    // config and token id.
                    if (!wiFiAuthorizeBll.ReplacementCheck(enterRsp, mac.Mac, this.Sn, configInfoReqAndRsp, tokenInfo.result.Id))
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementCheck"));
                        return false;
                    }
                    else
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementCheck"));
                    }
                }
                else
                {
                    // Without CheckSN the SN is not taken from the operator but looked up from the
                    // module's identity.
                    var querySnByUuidRsp = new QuerySnByUuidRsp();
                    string PidWithMac = "";
                    // Protocol versions below 3 identify the module by product index followed
                    // directly by the MAC, for example index "P1" and MAC "A0B1" give "P1A0B1";
                    // version 3 and above use the UUID from the config.
                    if (enterRsp.ProtocolVersion < 3)
                    {
                        PidWithMac = configInfoReqAndRsp.Prod_idx + mac.Mac;
                    }
                    else
                    {
                        PidWithMac = configInfoReqAndRsp.Uuid;
                    }
                    if (!wiFiAuthorizeBll.ReplacementSnGetNew(PidWithMac, ref querySnByUuidRsp))
                    {
                        return false;
                    }
                    //增加SN替换信息
                    sw.Start();
                    // The null-conditional passes a null SN when the lookup response has no
                    // Result.
                    if (!wiFiAuthorizeBll.ReplacementSnAdd(querySnByUuidRsp.Result?.Sn, tokenInfo.result.Id))
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementAdd"));
                        return false;
                    }
                    else
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementAdd"));
                    }
                    // Overwrites the instance's Sn so the check below and any later reader of Sn
                    // use the SN found from the module.
                    this.Sn = querySnByUuidRsp.Result?.Sn;
                    //token替换记录
                    sw.Start();
                    if (!wiFiAuthorizeBll.ReplacementCheck(enterRsp, mac.Mac, this.Sn, configInfoReqAndRsp, tokenInfo.result.Id))
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementCheck"));
                        return false;
                    }
                    else
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementCheck"));
                    }
                }
            }
            else
            {
                logInfo.Message = "串口启动失败";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                setContent.Invoke("串口启动失败", -1, BackgroundColor.RedColor);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Shows a burn event's text in the status area, passing -1 as the progress argument as the
        /// failure and message calls in this file do.
        /// </summary>
        private void BurnMessage(object ob, MessageEventArgs e)
        {
            setContent.Invoke(e.Message, -1, BackgroundColor.DarkOrangeColor);
        }
        /// <summary>
        /// Maps burn progress to half of the bar: Progress 100 gives 0.5 and Progress 40 gives 0.2,
        /// with an empty message.
        /// </summary>
        private void BurnProgress(object sender, ProgressEventArgs e)
        {
            double pro = e.Progress / 200d;
            setContent.Invoke("", pro, BackgroundColor.DarkOrangeColor);
        }
        /// <summary>
        /// Reads the module's config and returns whether its Auzkey matches this.Id, as a prefix
        /// when the key is longer than four characters and exactly otherwise. It only checks that
        /// the config read succeeds and does not start the server itself.
        /// </summary>
        public override bool JointStationCheck()
        {
            wiFiComServer = BurnAuthorizeUc.ComServer as WiFiComServer;
            wiFiAuthorizeBll.wiFiComServer = wiFiComServer;
            // The null-conditional skips the buffer clear when the cast gave null.
            wiFiComServer?.ConnectEntity.ClearBuffer();
            //RF状态归零
            Function.ResetModel(wiFiComServer);
            //进入测试模式
            EnterTestModeRsp enterRsp = new EnterTestModeRsp();
            // The test-mode result is ignored; a failure here only shows up if the config read
            // below fails.
            wiFiAuthorizeBll.SwitchTestMode(ref enterRsp, 120);
            //获取ConfigInfo
            var configInfoReqAndRsp = new ConfigInfoReqAndRsp();
            if (!wiFiAuthorizeBll.GetConfig(ref configInfoReqAndRsp))
            {
                setContent.Invoke(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed"), -1, BackgroundColor.RedColor);
                return false;
            }
            else
            {
                setContent.Invoke(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationSuccess"), 0.85, BackgroundColor.DarkOrangeColor);
            }
            //比较是否一样
            if (configInfoReqAndRsp.Auzkey.Length > 4)
            {
                // For keys longer than four characters this.Id only has to be a prefix, for
                // example key "AB12XYZ" and Id "AB12" return true.
                return configInfoReqAndRsp.Auzkey.StartsWith(this.Id);
            }
            else
            {
                // Keys of four characters or fewer must equal this.Id exactly.
                return configInfoReqAndRsp.Auzkey == this.Id;
            }

        }
    }
}
