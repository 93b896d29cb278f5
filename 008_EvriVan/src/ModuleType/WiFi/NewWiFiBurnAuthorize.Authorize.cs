/*
 * Drives one Wi-Fi module through power-cycle, production-test mode, device checks, cloud
 * registration, credential and config writes, a reset, and then read-back and validation. Each
 * step times itself with testtimestop, shows progress through setContent, and in most cases
 * appends a success or fail TestItemRecord to record.ItemRecords. The first failing step returns
 * false, and most failure paths also set ErrorMsg. tokenInfo.ShowOrderMsg picks between work-order
 * and token variants of the BLE test, registration and cloud check. enterTestModeRsp,
 * getMacAndMuidRsp, criteriaRsp, info and operatorId carry results from earlier steps to later
 * ones. Two branches return true early and skip the read-back phase.
 */
using EvriVan.BLL;
using EvriVan.Help;
using EvriVan.Model;
using EvriVan.Model.Enum;
using EvriVan.Style;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using static EvriVan.Log.LogBurnAuthorizeInfo;
using Calrebex.Module.ProtocolServer.WiFiCom;
using Calrebex.Module.ProtocolServer.BleCom;
using EnterTestModeRsp = Calrebex.Module.ProtocolServer.WiFiCom.EnterTestModeRsp;
using GetMasterFirmwareFingerRsp = Calrebex.Module.ProtocolServer.WiFiCom.GetMasterFirmwareFingerRsp;
using SetCountryCodeReq = Calrebex.Module.ProtocolServer.WiFiCom.SetCountryCodeReq;
using Calrebex.Module.LogTool.Models;
using Newtonsoft.Json;
using EvriVan.Log;
using System.Windows;
using VelraLin;
using System.Linq.Expressions;

namespace EvriVan.ModuleType.WiFi
{
    using Function = EvriVan.Help.Function;

    public partial class NewWiFiBurnAuthorize : BurnAuthorize
    {
        /// <summary>
        /// Returns true only after every enabled step has passed. ErrorMsg is a ref parameter that
        /// is written only on some failure paths. On the other failure paths (module reset,
        /// encryption chip, GPIO/RF, JD, Homekit, FFS, non-inductive fetch, cloud check) it keeps
        /// whatever value the caller passed in. The records added to record.ItemRecords accumulate
        /// on the instance and are not cleared here.
        /// </summary>
        public override bool Authorize(ref string ErrorMsg)
        {
            // The `as` cast gives null when ComServer is not a WiFiComServer. The null is acted on
            // only by the check before Start(), so ResetModule below has already run by then.
            wiFiComServer = BurnAuthorizeUc.ComServer as Calrebex.Module.ProtocolServer.WiFiCom.WiFiComServer;
            // Cleared at the start of each run so that a business type from an earlier
            // authorization does not remain in testLog.
            testLog.bizType = "";
            // setContent takes a display string looked up by theme key, a number and a colour. On
            // the success path the number rises from 0.5 here to 0.92 near the end. Failure calls
            // pass -1 with RedColor.
            this.setContent(Function.GetThemeDictionarytostring("Lang_AuthReady"), 0.5, BackgroundColor.DarkOrangeColor);
            // A single stopwatch is shared by every step. Stopwatch.Start resumes without clearing
            // the elapsed time, and calling it on a running watch does nothing. Any per-step reset
            // therefore has to happen inside testtimestop.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Resetting the module is the first gate. On failure a fail record is added and false
            // is returned, and ErrorMsg is left untouched.
            if (!ResetModule())
            {
                TestItemRecord record1 = new TestItemRecord();
                record1.Item = "模组重新上电";
                // testtimestop returns the int stored in UsedTime. Its two numeric arguments
                // differ from step to step (2000 and 10000 here), and the label names the step.
                record1.UsedTime = testtimestop(stopwatch, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"));
                record1.Result = TestItemResult.Fail;
                this.record.ItemRecords.Add(record1);
                return false;
            }
            else
            {
                TestItemRecord record1 = new TestItemRecord();
                record1.Item = "模组重新上电";
                record1.UsedTime = testtimestop(stopwatch, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"));
                record1.Result = TestItemResult.Success;
                this.record.ItemRecords.Add(record1);
            }
            // The business-logic object talks to the module through this same server instance.
            // This assignment must come before any wiFiAuthorizeBll call below.
            wiFiAuthorizeBll.wiFiComServer = wiFiComServer;
            // Short-circuit evaluation means Start() is attempted only on a non-null server. If
            // either condition fails, control goes to the final else branch, which logs and
            // reports a serial start failure.
            if (wiFiComServer != null && wiFiComServer.Start())
            {
                // Discards anything already buffered on the connection, so the test-mode reply
                // read next is not mixed with bytes received earlier.
                wiFiComServer.ConnectEntity.ClearBuffer();
                stopwatch.Start();
                 EnterTestModeRsp enterTestModeRsp = new EnterTestModeRsp();
                // SwitchTestMode fills enterTestModeRsp. Its IsChip, IsDeviceCertificate and
                // ProtocolVersion fields steer later branches, and the whole object is passed to
                // Register, SetConfig, KeyCheck and the cloud checks. The second entry after the
                // reset passes 120 instead of 250.
                if (!wiFiAuthorizeBll.SwitchTestMode(ref enterTestModeRsp,250))
                {
                    TestItemRecord record1 = new TestItemRecord();
                    record1.Item = "进入产测模式";
                    record1.UsedTime = testtimestop(stopwatch, 2000, 15000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    record1.Result = TestItemResult.Fail;
                    this.setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1,BackgroundColor.RedColor);
                    this.record.ItemRecords.Add(record1);
                    // Shown text and ErrorMsg use the same theme key, so the caller receives the
                    // message the operator saw.
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest");
                    return false;
                }
                else
                {
                    TestItemRecord record1 = new TestItemRecord();
                    record1.UsedTime = testtimestop(stopwatch, 2000, 15000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccessfully"),-1, BackgroundColor.DarkOrangeColor);
                    record1.Item = "进入产测模式";
                    record1.Result = TestItemResult.Success;
                    this.record.ItemRecords.Add(record1);
                }
                // Stays empty unless EncryptChipAuth fills it through the ref parameter. It is
                // forwarded unchanged to CloudCheckWithChipId in the final order-mode check.
                string operatorId = string.Empty;
                // Encryption-chip authorization runs only when the test-mode reply reports a chip.
                // Modules without one go straight to the fingerprint step with operatorId still
                // empty.
                if (enterTestModeRsp.IsChip)
                {
                    // A failure here adds a fail record and returns false without setting
                    // ErrorMsg.
                    if (EncryptChipAuth(wiFiComServer,true, ref operatorId))
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "加密芯片授权";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_EncryptChipAuth"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_EncryptChipAuthSuccess"), 0.55, BackgroundColor.DarkOrangeColor);
                        record1.Result = TestItemResult.Success;
                        this.record.ItemRecords.Add(record1);
                    }
                    else
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "加密芯片授权";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_EncryptChipAuth"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_EncryptChipAuthFailed"), -1, BackgroundColor.RedColor);
                        record1.Result = TestItemResult.Fail;
                        this.record.ItemRecords.Add(record1);
                        return false;
                    }
                }
                GetMasterFirmwareFingerRsp fingerRsp = new GetMasterFirmwareFingerRsp();
                stopwatch.Start();
                // The fingerprint is read into fingerRsp. The response itself is not used again in
                // this method, so only the pass/fail outcome matters here.
                if (!wiFiAuthorizeBll.FirmwareFingerprint(ref fingerRsp,true))
                {
                    TestItemRecord record1 = new TestItemRecord();
                    record1.Item = "获取固件指纹";
                    record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed"), -1, BackgroundColor.RedColor);
                    record1.Result = TestItemResult.Fail;
                    this.record.ItemRecords.Add(record1);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed");
                    return false;
                }
                else
                {
                    TestItemRecord record1 = new TestItemRecord();
                    record1.Item = "获取固件指纹";
                    record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintFatchSuccessful"), 0.55, BackgroundColor.DarkOrangeColor);
                    record1.Result = TestItemResult.Success;
                    this.record.ItemRecords.Add(record1);
                }
                // Case-insensitive substring test on the chip model. For example, "BK7231N-QFN"
                // lowercases to contain "bk7231n" and qualifies, while any chip outside these four
                // families skips the RF-flag read.
                if (((this.tokenInfo.result.ModuleModelChip.ToLower().Contains("bk7231s")) || (this.tokenInfo.result.ModuleModelChip.ToLower().Contains("bk7231n")) || (this.tokenInfo.result.ModuleModelChip.ToLower().Contains("xr809")) || (this.tokenInfo.result.ModuleModelChip.ToLower().Contains("ecr6600-ts2d"))))
                {
                    // The RF flag is skipped only when both order mode is on and IsNotChcekRF is
                    // set. Order mode with IsNotChcekRF false reads it, and token mode always
                    // reads it whatever the setting.
                    if ((!this.tokenInfo.ShowOrderMsg) || (!this._setModel.IsNotChcekRF))
                    {
                        stopwatch.Start();
                        // A missing or failed RF-flag read stops authorization with a fail record
                        // and ErrorMsg set.
                        if (!wiFiAuthorizeBll.GetCheckRF())
                        {
                            TestItemRecord record1 = new TestItemRecord();
                            record1.Item = "获取RF标志位";
                            record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetRFFlag"));
                            this.setContent(Function.GetThemeDictionarytostring("Lang_GetRFFlagFailed"), -1, BackgroundColor.RedColor);
                            record1.Result = TestItemResult.Fail;
                            this.record.ItemRecords.Add(record1);
                            ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetRFFlagFailed");
                            return false;
                        }
                        else
                        {
                            TestItemRecord record1 = new TestItemRecord();
                            record1.Item = "获取RF标志位";
                            record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetRFFlag"));
                            this.setContent(Function.GetThemeDictionarytostring("Lang_GetRFFlagSuccess"), 0.57, BackgroundColor.DarkOrangeColor);
                            record1.Result = TestItemResult.Success;
                            this.record.ItemRecords.Add(record1);
                        }
                    }
                }
                // 蓝牙RSSI测试
                bool skipPositionAndBle = (tokenInfo.ShowOrderMsg) && (_setModel?.NewPlatformName?.FirstOrDefault(p => p.Name == "Auth" && p.Test == false) != null);
                // skipPositionAndBle is true only in order mode when NewPlatformName holds an
                // entry named "Auth" with Test false. In that case the GPIO/RF and both BLE RSSI
                // variants are skipped. In token mode the flag is always false, so this block
                // always runs.
                if (!skipPositionAndBle)
                {
                    // GPIOandRF receives the progress value 0.6 and the test-mode reply. On
                    // failure this method returns false without adding its own record or setting
                    // ErrorMsg.
                    if (_setModel.PositionTest)
                    {
                        if (!GPIOandRF(0.6, enterTestModeRsp))
                        {
                            return false;
                        }
                    }
                    // Order-mode BLE RSSI test. BleTest receives the configured minimum RSSI and
                    // decides pass or fail. The outcome is recorded both as a TestItemRecord and
                    // in testResult.Rssi_WBle.
                    if (this._setModel.WiFiType_BleRSSI && tokenInfo.ShowOrderMsg)
                    {
                        stopwatch.Start();
                        // An empty or null configured test name is sent as the literal "none". The
                        // same Ssid text is appended to the failure message so the operator sees
                        // which target was used.
                        BleFunctionTestReq bleReq = new BleFunctionTestReq
                        {
                            Ssid = string.IsNullOrEmpty(this._setModel.BleRssiTestName) ? "none" : this._setModel.BleRssiTestName
                        };
                        BleFunctionTestRsp functionTest = new BleFunctionTestRsp();
                        if (!this.wiFiAuthorizeBll.BleTest(bleReq, ref functionTest, this._setModel.WiFiType_BleRSSIMinValue))
                        {
                            TestItemRecord record1 = new TestItemRecord();
                            record1.Item = "WBle信号强度";
                            record1.UsedTime = testtimestop(stopwatch, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest"));
                            this.setContent(Function.GetThemeDictionarytostring("Lang_11005") + "  " + bleReq.Ssid, -1,BackgroundColor.RedColor);
                            record1.Result = TestItemResult.Fail;
                            // testResult.Rssi_WBle is filled on both branches. success and
                            // MinValue are always set, and Value is set only when a reading came
                            // back.
                            this.testResult.Rssi_WBle.success = false;
                            this.testResult.Rssi_WBle.MinValue = _setModel.WiFiType_BleRSSIMinValue;
                            // The reading is parsed with Int32.Parse, so an integer string such as
                            // "-72" becomes -72. A non-integer string would throw FormatException
                            // rather than return false.
                            if (!string.IsNullOrEmpty(functionTest?.Rssi))
                            {
                                record1.Data = functionTest.Rssi;
                                this.testResult.Rssi_WBle.Value = Int32.Parse(functionTest.Rssi);
                            }
                            this.record.ItemRecords.Add(record1);
                            ErrorMsg = Function.GetThemeDictionarytostring("Lang_11005") + "  " + bleReq.Ssid;
                            return false;
                        }
                        else
                        {
                            TestItemRecord record1 = new TestItemRecord();
                            record1.Item = "WBle信号强度";
                            record1.UsedTime = testtimestop(stopwatch, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest"));
                            this.setContent(Function.GetThemeDictionarytostring("Lang_01005"), 0.64,BackgroundColor.DarkOrangeColor);
                            record1.Result = TestItemResult.Success;
                            this.testResult.Rssi_WBle.success = true;
                            this.testResult.Rssi_WBle.MinValue = _setModel.WiFiType_BleRSSIMinValue;
                            // Same handling as the failure branch: the raw text goes into the
                            // record's Data and the parsed value into testResult. An empty Rssi
                            // leaves both untouched.
                            if (!string.IsNullOrEmpty(functionTest?.Rssi))
                            {
                                record1.Data = functionTest.Rssi;
                                this.testResult.Rssi_WBle.Value = Int32.Parse(functionTest.Rssi);
                            }
                            this.record.ItemRecords.Add(record1);
                        }
                    }
                    else
                    {
                        // Token-mode BLE test. It runs only when a test name is configured and
                        // RssiTest is enabled. In order mode with WiFiType_BleRSSI off, no BLE
                        // test runs at all.
                        if (!this.tokenInfo.ShowOrderMsg)
                        {
                            if ((!string.IsNullOrEmpty(this._setModel.BleRssiTestName)) && this._setModel != null && this._setModel.RssiTest)
                            {
                                stopwatch.Start();
                                BleFunctionTestReq bleReq = new BleFunctionTestReq
                                {
                                    Ssid = string.IsNullOrEmpty(this._setModel.BleRssiTestName) ? "none" : this._setModel.BleRssiTestName
                                };
                                BleFunctionTestRsp functionTest = new BleFunctionTestRsp();
                                // Writes -80 into the shared settings object before testing. Any
                                // later reader of WiFiType_BleRSSIMinValue on _setModel sees -80,
                                // not the configured value.
                                this._setModel.WiFiType_BleRSSIMinValue = -80;
                                if (!this.wiFiAuthorizeBll.BleTest(bleReq, ref functionTest, this._setModel.WiFiType_BleRSSIMinValue))
                                {
                                    // The token-mode variant only times the step. It adds no
                                    // TestItemRecord and does not touch testResult.Rssi_WBle,
                                    // unlike the order-mode variant above.
                                    testtimestop(stopwatch, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest"));
                                    this.setContent(Function.GetThemeDictionarytostring("Lang_11005") + "  " + bleReq.Ssid, -1, BackgroundColor.RedColor);
                                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_11005") + "  " + bleReq.Ssid;
                                    return false;
                                }
                                else
                                {
                                    testtimestop(stopwatch, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest"));
                                    this.setContent(Function.GetThemeDictionarytostring("Lang_01005"), 0.64, BackgroundColor.DarkOrangeColor);
                                }
                            }
                        }
                    }
                }
                // Filled by JDRegister and then used twice: SetJDkey writes from it, and the
                // read-back key is compared with its first data entry.
                SnQueryInfoModelRsp criteriaQueryInfoModelRsp = new SnQueryInfoModelRsp();
                // Unlike the lowercased chip checks elsewhere, "RTL" is matched case-sensitively.
                // The branch also needs order mode and a non-null, non-empty CloudCapabilityList.
                if ((this.tokenInfo.result.ModuleModelChip.Contains("RTL")) && (this.tokenInfo.ShowOrderMsg) && ((this.tokenInfo.result.CloudCapabilityList != null) && this.tokenInfo.result.CloudCapabilityList.Any()))
                {
                    // List.Find returns the default value when nothing matches. The comparison
                    // with 2 is therefore true exactly when the list contains the capability 2.
                    if (tokenInfo.result.CloudCapabilityList.Find(p => p == 2) == 2)
                    {
                        stopwatch.Start();
                        // Registers with the work-order code and serial number. A failure returns
                        // false with no record and no ErrorMsg.
                        if (!wiFiAuthorizeBll.JDRegister(this.WorkOrderInfo.result.OrderCode, this.Sn, ref criteriaQueryInfoModelRsp))
                        {
                            testtimestop(stopwatch, 1000, 2000, Function.GetThemeDictionarytostring("Lang_GetJDkey"));
                            return false;
                        }
                        else
                            testtimestop(stopwatch, 1000, 2000, Function.GetThemeDictionarytostring("Lang_GetJDkey"));
                        stopwatch.Start();
                        // Writes the key from the registration response to the module. The result
                        // is shown on screen but not added as a TestItemRecord.
                        if (!this.wiFiAuthorizeBll.SetJDkey(criteriaQueryInfoModelRsp))
                        {
                            this.setContent(Function.GetThemeDictionarytostring("Lang_11046"), -1, BackgroundColor.RedColor);
                            testtimestop(stopwatch, 1000, 2000, Function.GetThemeDictionarytostring("Lang_SetJDkey"));
                            return false;
                        }
                        else
                        {
                            this.setContent(Function.GetThemeDictionarytostring("Lang_01046"), 0.64, BackgroundColor.DarkOrangeColor);
                            testtimestop(stopwatch, 1000, 2000, Function.GetThemeDictionarytostring("Lang_SetJDkey"));
                        }
                        stopwatch.Start();
                        string jdkey = string.Empty;
                        // Reads the key back from the module into jdkey for the comparison that
                        // follows.
                        if (!wiFiAuthorizeBll.GetJDkey(ref jdkey))
                        {
                            this.setContent(Function.GetThemeDictionarytostring("Lang_11047"), 0.64, BackgroundColor.RedColor);
                            testtimestop(stopwatch, 1000, 2000, Function.GetThemeDictionarytostring("Lang_GetJDkey"));
                            return false;
                        }
                        else
                        {
                            this.setContent(Function.GetThemeDictionarytostring("Lang_01047"), 0.64, BackgroundColor.DarkOrangeColor);
                            testtimestop(stopwatch, 1000, 2000, Function.GetThemeDictionarytostring("Lang_GetJDkey"));
                        }
                        // Ordinal string comparison against the first entry of the registration
                        // response. Any difference, including letter case, fails with the
                        // Lang_11048 message.
                        if (jdkey != criteriaQueryInfoModelRsp.Result.Datas[0].JdSecretKey)
                        {
                            this.setContent(Function.GetThemeDictionarytostring("Lang_11048"), 0.64, BackgroundColor.RedColor);
                            return false;
                        }
                        // When JD is the only cloud capability (for example a list of just [2]),
                        // the method finishes here. It pushes the firmware config when supported
                        // and returns true, skipping MAC handling, registration, config writes and
                        // all read-back. A list such as [2, 5] continues below.
                        if (this.tokenInfo.result.CloudCapabilityList.Count == 1)
                        {
                            stopwatch.Start();
                            if (Convert.ToBoolean(this.tokenInfo.result.SupportFirmwareConfig))
                            {
                                if (!this.wiFiAuthorizeBll.PushConfig())
                                {
                                    testtimestop(stopwatch, 2000, 6000, Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer"));
                                    return false;
                                }
                                else
                                    testtimestop(stopwatch, 2000, 6000, Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer"));
                            }
                            return true;
                        }
                    }
                }
                // First MAC/MUID read, taken before any MAC write. The same object is overwritten
                // by the read after the reset, so later checks see post-reset values.
                GetMacAndMuidRsp getMacAndMuidRsp = new GetMacAndMuidRsp();
                stopwatch.Start();
                if (!this.wiFiAuthorizeBll.GetMacAndMuid(ref getMacAndMuidRsp))
                {
                    TestItemRecord record1 = new TestItemRecord();
                    record1.Item = "获取MAC";
                    record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetMac"));
                    record1.Result = TestItemResult.Fail;
                    this.setContent(Function.GetThemeDictionarytostring("Lang_GetMacFailed"), -1, BackgroundColor.RedColor);
                    this.record.ItemRecords.Add(record1);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetMacFailed");
                    return false;
                }
                else
                {
                    TestItemRecord record1 = new TestItemRecord();
                    record1.Item = "获取MAC";
                    record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetMac"));
                    record1.Result = TestItemResult.Success;
                    record1.Data = getMacAndMuidRsp.Mac;
                    this.setContent(Function.GetThemeDictionarytostring("Lang_GetMacSuccess"), 0.65, BackgroundColor.DarkOrangeColor);
                    this.record.ItemRecords.Add(record1);
                }
                // Keeps the MAC as first read from the module, before any cloud-assigned MAC is
                // written.
                macFrommodule = getMacAndMuidRsp.Mac;
                // Case-insensitive substring match on the module MAC. A hit stops authorization
                // and puts the message into both errorMsgInfo and ErrorMsg.
                if (getMacAndMuidRsp.Mac.ToLower().Contains("0ead0000"))
                {
                    wiFiAuthorizeBll.errorMsgInfo.Msg = "MAC跳变嫌疑模组,请封存并寄回供应商";
                    ErrorMsg = "MAC跳变嫌疑模组,请封存并寄回供应商";
                    return false;
                }
                // In automation mode, any nonzero result from GetStackedBoard fails the run. The
                // detail text is added to the messages only when GetStackedBoard returned some.
                if (this._setModel.AutomationState)
                {
                    string stack_Info = string.Empty;
                    if (GetStackedBoard(ref stack_Info) != 0)
                    {
                        if (!string.IsNullOrEmpty(stack_Info))
                        {
                            wiFiAuthorizeBll.errorMsgInfo.Msg = "发生叠板!!!" + stack_Info;
                            ErrorMsg = "发生叠板!!!" + stack_Info;
                        }
                        return false;
                    }
                }
                // Filled by registration. Its result supplies uuid, the cloud MAC, accessKey, the
                // certificate and key with their CRC32 values, and the config written by
                // SetConfig. Later code reads result without null checks.
                AuthModelRsp criteriaRsp = new AuthModelRsp();
                stopwatch.Start();
                // Order mode registers through Register with the request id from nodeResetModelRsp
                // and adds a record. Token mode uses ToeknRegister and adds none.
                if (tokenInfo.ShowOrderMsg)
                {
                    if (!this.wiFiAuthorizeBll.Register(getMacAndMuidRsp, enterTestModeRsp, ref criteriaRsp,Sn, nodeResetModelRsp.result.requestId))
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "注册设备";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_RegistrationEquipment"));
                        record1.Result = TestItemResult.Fail;
                        this.record.ItemRecords.Add(record1);
                        ErrorMsg = "注册设备失败";
                        return false;
                    }
                    else
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "注册设备";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_RegistrationEquipment"));
                        // Null-conditional access stores null rather than throwing when the
                        // response lacks a result.
                        testLog.uuid = criteriaRsp?.result?.uuid;
                        record1.Data = criteriaRsp?.result?.uuid;
                        record1.Result = TestItemResult.Success;
                        this.record.ItemRecords.Add(record1);
                    }
                }
                else
                {
                    if (!this.wiFiAuthorizeBll.ToeknRegister(getMacAndMuidRsp, enterTestModeRsp, ref criteriaRsp, Sn))
                    {
                        testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_RegistrationEquipment"));
                        ErrorMsg = "注册设备失败";
                        return false;
                    }
                    else
                    {
                        testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_RegistrationEquipment"));
                        // Here result is dereferenced directly, so a successful ToeknRegister is
                        // relied on to have filled criteriaRsp.result.
                        testLog.uuid = criteriaRsp.result.uuid;
                    }
                }
                // The HomeKit sequence runs only in order mode for work orders that support
                // HomeKit. It fetches data from the cloud, writes it, reads it back, then reports
                // the access token as used. Every failure returns false without a record or
                // ErrorMsg.
                if (((this.tokenInfo.ShowOrderMsg) && (WorkOrderInfo != null && WorkOrderInfo.SupportHomekit)))
                {
                    GetHomeKitInfoRsp homeKitInfo = new GetHomeKitInfoRsp();
                    stopwatch.Start();
                    if (!wiFiAuthorizeBll.GetHomekit(Sn, ref homeKitInfo))
                    {
                        testtimestop(stopwatch, 1000, 2500, "云端获取Homekit数据");
                        return false;
                    }
                    else
                    {
                        testtimestop(stopwatch, 1000, 2500, "云端获取Homekit数据");
                    }
                        stopwatch.Start();
                    // The write request copies each HomeKit field from the cloud response and adds
                    // this run's serial number.
                    SetHomekitAtokenReq Req = new SetHomekitAtokenReq() { AccessoryName = homeKitInfo.result.accessoryName, Manufacture = homeKitInfo.result.manufacture,
                            Model = homeKitInfo.result.model, Sn = Sn, Auuid = homeKitInfo.result.auuid,
                            Atoken = homeKitInfo.result.atoken, SetupId = homeKitInfo.result.setupId,
                            SetupSalt = homeKitInfo.result.setupSalt,SetupVerify = homeKitInfo.result.setupVerify,
                        ProductData = homeKitInfo.result.productData,SetupCode = homeKitInfo.result.setupCode};
                    if (!wiFiAuthorizeBll.HomekitDataWrite(Req))
                    {
                        testtimestop(stopwatch, 3000, 5500, "写入Homekit数据");
                        this.setContent("写入Homekit数据失败", -1, BackgroundColor.RedColor);
                        return false;
                    }
                    else
                    {
                        testtimestop(stopwatch, 3000, 5500, "写入Homekit数据");
                        this.setContent("写入Homekit数据成功", -1, BackgroundColor.DarkOrangeColor);
                    }
                    stopwatch.Start();
                    // HomekitDataRead is given the same Req object that was just written, so the
                    // read-back is checked against exactly those values.
                    if (!wiFiAuthorizeBll.HomekitDataRead(Req))
                    {
                        testtimestop(stopwatch, 3000, 6500, "读取固件Homekit数据");
                        this.setContent("读取Homekit数据失败", -1, BackgroundColor.RedColor);
                        return false;
                    }
                    else
                    {
                        testtimestop(stopwatch, 3000, 6500, "读取固件Homekit数据");
                        this.setContent("读取Homekit数据成功", -1, BackgroundColor.DarkOrangeColor);
                    }
                        stopwatch.Start();
                    // Reports the used access token for this serial number. It comes after the
                    // write and read-back, so a token is reported only once the module holds its
                    // data.
                    if (!wiFiAuthorizeBll.CheckHomekit(Sn, homeKitInfo))
                    {
                        testtimestop(stopwatch, 1000, 2500, "上报已使用atoken");
                        return false;
                    }
                    else
                    {
                        testtimestop(stopwatch, 1000, 2500, "上报已使用atoken");
                    }
                }
                InductiveinfoRsp inductiveinfoRsp = new InductiveinfoRsp();
                // Non-inductive info is fetched only in order mode. The write and read-back below use
                // the same condition, so a newly constructed inductiveinfoRsp is never written.
                if ((this.tokenInfo.ShowOrderMsg) && (this.tokenInfo.result.SupportNonInductive))
                {
                    stopwatch.Start();
                    // Fetches the non-inductive network-config data by work-order code and serial
                    // number. On failure it adds a fail record and returns false without setting
                    // ErrorMsg.
                    if (!this.wiFiAuthorizeBll.GetInductiveInfo(this.WorkOrderInfo.result.OrderCode, Sn, ref inductiveinfoRsp))
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "获取云端无感配网信息";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, "获取云端无感配网信息");
                        record1.Result = TestItemResult.Fail;
                        this.record.ItemRecords.Add(record1);
                        return false;
                    }
                    else
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "获取云端无感配网信息";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, "获取云端无感配网信息");
                        record1.Result = TestItemResult.Success;
                        this.record.ItemRecords.Add(record1);
                    }
                }
                // Both objects are filled by GetFFSInfo. writeFFSInfoReq is then written to the
                // module and CRC-checked, and neither is used outside the FFS block.
                GetFFSInfoRsp getFFSInfoRsp = new GetFFSInfoRsp();
                WriteFFSInfoReq writeFFSInfoReq = new WriteFFSInfoReq();
                //FFS操作
                if ((this.tokenInfo.ShowOrderMsg) && (this.WorkOrderInfo != null && this.WorkOrderInfo.SupportFFS))
                {
                    stopwatch.Start();
                    // FFS data is handled only in order mode when the work order supports it.
                    // Fetch, write and CRC check must all pass, in that order.
                    if(!this.wiFiAuthorizeBll.GetFFSInfo(this.WorkOrderInfo ,Sn, ref getFFSInfoRsp,ref writeFFSInfoReq))
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "获取FFS信息";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, "获取FFS信息");
                        record1.Result = TestItemResult.Fail;
                        this.record.ItemRecords.Add(record1);
                        return false;
                    }
                    else
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "获取FFS信息";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, "获取FFS信息");
                        this.setContent("获取FFS信息成功", -1, BackgroundColor.DarkOrangeColor);
                        record1.Result = TestItemResult.Success;
                        this.record.ItemRecords.Add(record1);
                    }
                    stopwatch.Start();
                    // Writes the request prepared by GetFFSInfo. A failure adds a fail record and
                    // returns false without ErrorMsg.
                    if (!wiFiAuthorizeBll.WriteFFSInfo(writeFFSInfoReq))
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "写入FFS信息";
                        record1.UsedTime = testtimestop(stopwatch, 10000, 16000, "写入FFS信息");
                        record1.Result = TestItemResult.Fail;
                        this.record.ItemRecords.Add(record1);
                        return false;
                    }
                    else
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "写入FFS信息";
                        record1.UsedTime = testtimestop(stopwatch, 10000, 16000, "写入FFS信息");
                        record1.Result = TestItemResult.Success;
                        this.record.ItemRecords.Add(record1);
                        this.setContent("写入FFS信息", -1, BackgroundColor.DarkOrangeColor);
                    }
                    stopwatch.Start();
                    // The CRC check receives the same request that was written, so it checks the
                    // module against the data just sent.
                    if (!wiFiAuthorizeBll.CheckCRCFFSInfo(writeFFSInfoReq))
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "校验FFSCRC32信息";
                        record1.UsedTime = testtimestop(stopwatch, 10000, 10000, "校验FFSCRC32信息");
                        record1.Result = TestItemResult.Fail;
                        this.record.ItemRecords.Add(record1);
                        return false;
                    }
                    else
                    {

                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "校验FFSCRC32信息";
                        record1.UsedTime = testtimestop(stopwatch, 50000, 10000, "校验FFSCRC32信息");
                        record1.Result = TestItemResult.Success;
                        this.record.ItemRecords.Add(record1);
                        this.setContent("校验FFSCRC32信息", -1, BackgroundColor.DarkOrangeColor);
                    }
                }
                // This write uses the SPInfo slot, and the read-back later uses the same enum value.
                if (this.tokenInfo.ShowOrderMsg && this.tokenInfo.result.SupportNonInductive)
                {
                    stopwatch.Start();
                    // Writes the data fetched earlier into inductiveinfoRsp. A failure records the
                    // step, shows the message and sets ErrorMsg before returning false.
                    if (!this.wiFiAuthorizeBll.SetCurrencyConfig(SetCurrencyConfigEnum.SPInfo, inductiveinfoRsp))
                    {
                        {
                            TestItemRecord record1 = new TestItemRecord();
                            record1.Item = "写入电信无感配网";
                            record1.UsedTime = testtimestop(stopwatch, 1000, 3000, "写入电信无感配网");
                            record1.Result = TestItemResult.Fail;
                            this.record.ItemRecords.Add(record1);
                            this.setContent("写入电信无感配网失败", -1, BackgroundColor.RedColor);
                            ErrorMsg = "写入电信无感配网失败";
                        }
                        return false;
                    }
                    else
                    {
                        {
                            TestItemRecord record1 = new TestItemRecord();
                            record1.Item = "写入电信无感配网";
                            record1.UsedTime = testtimestop(stopwatch, 1000, 3000, "写入电信无感配网");
                            record1.Result = TestItemResult.Success;
                            this.record.ItemRecords.Add(record1);
                            this.setContent("写入电信无感配网成功", -1, BackgroundColor.DarkOrangeColor);
                        }
                    }
                }
   
                // Plain C# string inequality, which is ordinal and case-sensitive. A cloud MAC
                // that differs from the module's in any character, even only in letter case, is
                // written to the module. Equal strings skip the write.
                if (criteriaRsp.result.mac != getMacAndMuidRsp.Mac)
                {
                    SetMasterMacReq setMasterMacReq = new SetMasterMacReq() {Mac = criteriaRsp.result.mac };
                    stopwatch.Start();
                    if (!this.wiFiAuthorizeBll.SetMac(setMasterMacReq)) 
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "写入MAC";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetMac"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_SetMacFailed"), -1, BackgroundColor.RedColor);
                        record1.Result = TestItemResult.Fail;
                        // The record keeps the MAC that was attempted, so a failed write still
                        // shows which address was sent.
                        record1.Data = setMasterMacReq.Mac ;
                        this.record.ItemRecords.Add(record1);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_SetMacFailed");
                        return false;
                    }
                    else
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "写入MAC";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetMac"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_SetMacSuccess"), -1, BackgroundColor.DarkOrangeColor);
                        record1.Result = TestItemResult.Success;
                        record1.Data = setMasterMacReq.Mac;
                        this.record.ItemRecords.Add(record1);
                    }
                }
                // Saves stacked-board information in automation mode. Order mode saves channel Id,
                // serial number and cloud MAC, while token mode saves only channel Id and MAC.
                // Both read criteriaRsp.result.mac, which by now is the address the module should
                // carry.
                if (this._setModel.AutomationState)
                {
                    if (tokenInfo.ShowOrderMsg)
                    {
                        stopwatch.Start();
                        EvriVan.Help.Function.SaveStackedBoardInfo(Id, Sn, criteriaRsp?.result?.mac);
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "叠板核查信息保存";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SaveLocalStackedBoardInfo"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_SaveLocalStackedBoardInfoSuccess"), 0.75, BackgroundColor.DarkOrangeColor);
                        record1.Data = "Channel:" + Id + ",SN:" + Sn + ",MAC:" + criteriaRsp.result.mac;
                        record1.Result = TestItemResult.Success;
                        this.record.ItemRecords.Add(record1);
                    }
                    else
                    {
                        stopwatch.Start();
                        EvriVan.Help.Function.SaveStackedBoardInfo_Token(Id, criteriaRsp.result.mac);
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "叠板核查信息保存";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SaveLocalStackedBoardInfo"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_SaveLocalStackedBoardInfoSuccess"), 0.75, BackgroundColor.DarkOrangeColor);
                        record1.Data = "Channel:" + Id + ",MAC:" + criteriaRsp.result.mac;
                        record1.Result = TestItemResult.Success;
                        this.record.ItemRecords.Add(record1);
                    }
                }
                // Runs only when the test-mode reply reports device-certificate support.
                // Certificate and private key come from the registration response and are written
                // to the config partition together with their CRC32 values.
                if (enterTestModeRsp.IsDeviceCertificate)
                {
                    stopwatch.Start();
                    string certificateContent = criteriaRsp?.result?.certificateContent;
                    string privateKey = criteriaRsp?.result?.privateKey;
                    // Both values must be non-empty. If either is missing, nothing is written, no
                    // record is added, and ErrorMsg is set.
                    if(string.IsNullOrEmpty(certificateContent) || string.IsNullOrEmpty(privateKey))
                    {
                        this.setContent(Function.GetThemeDictionarytostring("Lang_CertificateKeyNull"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_CertificateKeyNull");
                        return false;
                    }
                    // The certificate is written first and the private key second. A success
                    // record is added only after both writes pass, and either failure adds the
                    // same fail record.
                    if (!wiFiAuthorizeBll.WriteConfigPartition(WriteCertificateKeyEnum.deviceCertificate, certificateContent, criteriaRsp.result.crc32CertificateContent))
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "写入双向认证证书和设备秘钥";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_WriteCertificateKey"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_WriteCerKeyFail"), -1, BackgroundColor.RedColor);
                        record1.Result = TestItemResult.Fail;
                        this.record.ItemRecords.Add(record1);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_WriteCerKeyFail");
                        return false;
                    }
                    if (!wiFiAuthorizeBll.WriteConfigPartition(WriteCertificateKeyEnum.privateKey, privateKey, criteriaRsp.result.crc32PrivateKey))
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "写入双向认证证书和设备秘钥";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_WriteCertificateKey"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_WriteCerKeyFail"), -1, BackgroundColor.RedColor);
                        record1.Result = TestItemResult.Fail;
                        this.record.ItemRecords.Add(record1);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_WriteCerKeyFail");
                        return false;
                    }
                    else
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "写入双向认证证书和设备秘钥";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_WriteCertificateKey"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_WriteCerKeySuccess"), 0.7, BackgroundColor.DarkOrangeColor);
                        record1.Result = TestItemResult.Success;
                        this.record.ItemRecords.Add(record1);
                    }
                }
                // This timing run covers the optional accessKey override and the SetConfig write.
                stopwatch.Start();
                // In standard plate-making mode the cloud accessKey is replaced before SetConfig.
                // ESP chips get Id followed by a run of 'A' characters, and all other chips get Id
                // alone.
                if (_setModel.Standardplatemaking)
                {
                    if (tokenInfo.result.ModuleModelChip.ToLower().Contains("esp"))
                    {
                        criteriaRsp.result.accessKey = Id + "AAAAAAAAAAAAAAAAAAAAAAAAAAAAA";
                    }
                    else
                    {
                        criteriaRsp.result.accessKey = Id;
                    }
                }
                // Writes the config from the test-mode reply and the registration response,
                // including any accessKey replaced just above.
                if (!wiFiAuthorizeBll.SetConfig(enterTestModeRsp, criteriaRsp))
                {
                    TestItemRecord record1 = new TestItemRecord();
                    record1.Item = "写入配置信息";
                    record1.UsedTime = testtimestop(stopwatch, 1000, 4000, Function.GetThemeDictionarytostring("Lang_SetConfigurationInformation"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_SetConfigurationInformationFailed"), -1, BackgroundColor.RedColor);
                    record1.Result = TestItemResult.Fail;
                    this.record.ItemRecords.Add(record1);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_SetConfigurationInformationFailed");
                    return false;
                }
                {
                    TestItemRecord record1 = new TestItemRecord();
                    record1.Item = "写入配置信息";
                    record1.UsedTime = testtimestop(stopwatch, 1000, 4000, Function.GetThemeDictionarytostring("Lang_SetConfigurationInformation"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_SetConfigurationInformationSuccess"), 0.75, BackgroundColor.DarkOrangeColor);
                    record1.Result = TestItemResult.Success;
                    this.record.ItemRecords.Add(record1);
                    // Standard plate-making stops here with true after a 3-second pause. It skips
                    // the country code, reset, all read-back, the MAC comparison and the key and
                    // cloud checks.
                    if (_setModel.Standardplatemaking)
                    {
                        setContent("合站标准版制作中请稍后", 0.8, BackgroundColor.DarkOrangeColor);
                        Thread.Sleep(3000);
                        return true;
                    }
                }
                // The country code comes from tokenInfo. An empty code skips both this write and
                // the matching read after the reset, so the two steps always run or skip together.
                SetCountryCodeReq setCountryCodeReq = new SetCountryCodeReq(){ Country = this.tokenInfo.result.CountryCode };
                string country = string.Empty;
                if (!string.IsNullOrEmpty(setCountryCodeReq.Country))
                {
                    stopwatch.Start();
                    if (!wiFiAuthorizeBll.SetCountryCode(setCountryCodeReq))
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "写入国家码";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetCountryCode"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_SetCountryCodeFailed"), -1, BackgroundColor.RedColor);
                        record1.Result = TestItemResult.Fail;
                        record1.Data = setCountryCodeReq.Country;
                        this.record.ItemRecords.Add(record1);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_SetCountryCodeFailed");
                        return false;
                    }
                    else
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "写入国家码";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetCountryCode"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_SetCountryCodeSuccess"), 0.78, BackgroundColor.DarkOrangeColor);
                        record1.Result = TestItemResult.Success;
                        record1.Data = setCountryCodeReq.Country;
                        this.record.ItemRecords.Add(record1);
                    }
                }
                // The module is reset before read-back, with a dedicated routine for the
                // ecr6600-ts2d chip and the general one for all others. After the reset it must
                // enter test mode again before any read.
                if (tokenInfo.result.ModuleModelChip.ToLower().Contains("ecr6600-ts2d"))
                {
                    EvriVan.Help.Function.ResetECR6600Model(wiFiComServer);
                }
                else
                {
                    EvriVan.Help.Function.ResetModel(wiFiComServer);
                }
                stopwatch.Start();
                // Re-enters test mode and refills enterTestModeRsp. KeyCheck and the cloud checks
                // below use this post-reset reply.
                if (!wiFiAuthorizeBll.SwitchTestMode(ref enterTestModeRsp, 120))
                {
                    TestItemRecord record1 = new TestItemRecord();
                    record1.Item = "进入产测模式";
                    record1.UsedTime = testtimestop(stopwatch, 3000, 8000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"),-1, BackgroundColor.RedColor);
                    record1.Result = TestItemResult.Fail;
                    this.record.ItemRecords.Add(record1);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest");
                    return false;
                }
                else
                {
                    TestItemRecord record1 = new TestItemRecord();
                    record1.Item = "进入产测模式";
                    record1.UsedTime = testtimestop(stopwatch, 3000, 8000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    record1.Result = TestItemResult.Success;
                    this.record.ItemRecords.Add(record1);
                }
                ConfigInfoReqAndRsp info = new ConfigInfoReqAndRsp();
                stopwatch.Start();
                // info receives the config read from the module. It is passed to KeyCheck and to
                // the order-mode or token-mode cloud check.
                if (!wiFiAuthorizeBll.GetConfig(ref info))
                {
                    TestItemRecord record1 = new TestItemRecord();
                    record1.Item = "读取配置信息";
                    record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed"), -1, BackgroundColor.RedColor);
                    record1.Result = TestItemResult.Fail;
                    this.record.ItemRecords.Add(record1);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed");
                    return false;
                }
                else
                {
                    TestItemRecord record1 = new TestItemRecord();
                    record1.Item = "读取配置信息";
                    record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationSuccess"), 0.85, BackgroundColor.DarkOrangeColor);
                    record1.Result = TestItemResult.Success;
                    this.record.ItemRecords.Add(record1);
                }
                if (!string.IsNullOrEmpty(setCountryCodeReq.Country))
                {
                    stopwatch.Start();
                    // No value is passed in, so the code written earlier is not handed to this
                    // call. The record shows the requested country code as its data.
                    if (!wiFiAuthorizeBll.GetCountryCode())
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "读取国家码";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetCountryCode"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_GetCountryCodeFailed"), -1, BackgroundColor.RedColor);
                        record1.Result = TestItemResult.Fail;
                        this.record.ItemRecords.Add(record1);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetCountryCodeFailed");
                        return false;
                    }
                    else
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "读取国家码";
                        record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetCountryCode"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_GetCountryCodeSuccess"), 0.90, BackgroundColor.DarkOrangeColor);
                        record1.Result = TestItemResult.Success;
                        record1.Data = setCountryCodeReq.Country;
                        this.record.ItemRecords.Add(record1);
                    }
                }

                if (this.tokenInfo.ShowOrderMsg && this.tokenInfo.result.SupportNonInductive)
                {
                    stopwatch.Start();
                    // Reads back the SPInfo config using the same inductiveinfoRsp object that was
                    // written. A failure sets ErrorMsg but adds no TestItemRecord.
                    if (!this.wiFiAuthorizeBll.GetCurrencyConfig(SetCurrencyConfigEnum.SPInfo, inductiveinfoRsp))
                    {
                        {
                            testtimestop(stopwatch, 1000, 3000, "读取电信无感配网");
                            this.setContent("读取电信无感配网失败", -1, BackgroundColor.RedColor);
                            ErrorMsg = "读取电信无感配网失败";
                        }
                        return false;
                    }
                    else
                    {
                        testtimestop(stopwatch, 1000, 3000, "读取电信无感配网");
                        this.setContent("读取电信无感配网成功", -1, BackgroundColor.DarkOrangeColor);
                    }
                }
                stopwatch.Start();
                // Second MAC/MUID read, into the same object as the first. From here on
                // getMacAndMuidRsp holds the post-reset values used by the comparison, CPK
                // statistics, KeyCheck and the cloud checks.
                if (!wiFiAuthorizeBll.GetMacAndMuid(ref getMacAndMuidRsp))
                {
                    TestItemRecord record1 = new TestItemRecord();
                    record1.Item = "读取MAC";
                    record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetMac"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_GetMacFailed"),-1, BackgroundColor.RedColor);
                    record1.Result = TestItemResult.Fail;
                    this.record.ItemRecords.Add(record1);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetMacFailed");
                    return false;
                }
                else
                {
                    TestItemRecord record1 = new TestItemRecord();
                    record1.Item = "读取MAC";
                    record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetMac"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_GetMacSuccess"),0.92, BackgroundColor.DarkOrangeColor);
                    record1.Result = TestItemResult.Success;
                    record1.Data = getMacAndMuidRsp.Mac ;
                    this.record.ItemRecords.Add(record1);
                }
                // Ordinal, case-sensitive comparison of the cloud MAC with the MAC the module
                // reports after the reset. A mismatch is logged, copied into errorMsgInfo and
                // ErrorMsg, and recorded as a fail.
                if (criteriaRsp.result.mac != getMacAndMuidRsp.Mac)
                {
                    this.setContent(Function.GetThemeDictionarytostring("Lang_ContrastMacFailed"), -1, BackgroundColor.RedColor);
                    logInfo.Message = "对比Mac失败：云端返回Mac为：" + criteriaRsp.result.mac + "模块Mac为：" + getMacAndMuidRsp.Mac;
                    logInfo.Result = false;
                    EvriVan.Log.Log.SetInfo<EvriVan.Log.LogBurnAuthorizeInfo>(logInfo);
                    wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                    TestItemRecord record1 = new TestItemRecord();
                    record1.Item = "对比Mac";
                    // The comparison step has no timed section, so its record uses a fixed
                    // UsedTime of 1.
                    record1.UsedTime = 1;
                    record1.Result = TestItemResult.Fail;
                    // Data is formatted as module MAC, a hyphen, then cloud MAC, for example
                    // "A1B2...-A1B2...".
                    record1.Data = getMacAndMuidRsp?.Mac + "-" + criteriaRsp?.result?.mac;
                    this.record.ItemRecords.Add(record1);
                    ErrorMsg = "对比Mac失败：云端返回Mac为：" + criteriaRsp.result.mac + "模块Mac为：" + getMacAndMuidRsp.Mac;
                    return false;
                }
                setContent(Function.GetThemeDictionarytostring("Lang_ContrastMacSuccess"), -1, BackgroundColor.DarkOrangeColor);
                {
                    TestItemRecord record1 = new TestItemRecord();
                    record1.Item = "对比Mac";
                    record1.UsedTime =1;
                    record1.Result = TestItemResult.Success;
                    record1.Data = getMacAndMuidRsp?.Mac + "-" + criteriaRsp?.result?.mac;
                    this.record.ItemRecords.Add(record1);
                }
                // testLog receives the MAC only after the comparison has passed, so it matches the
                // cloud-assigned address.
                testLog.mac = getMacAndMuidRsp.Mac;
               CpkDataModel cpkData5 = new CpkDataModel();
                // CPK statistics run only in order mode, for ESP chips, when PlatformName is
                // exactly "AuthAndRF".
                if (this.tokenInfo.ShowOrderMsg && (tokenInfo.result.ModuleModelChip.ToLower().Contains("esp")))
                {
                    if(this._setModel?.PlatformName == "AuthAndRF")
                    {
                        stopwatch.Start();
                        string mac =null;
                        // The identifier is chosen by protocol version: below 3 the MAC is sent,
                        // otherwise the MUID. For example, version 2 sends Mac and version 3 sends
                        // Muid.
                        if (enterTestModeRsp.ProtocolVersion < 3)
                        {
                            mac = getMacAndMuidRsp.Mac;
                        }
                        else
                        {
                            mac = getMacAndMuidRsp.Muid;
                        }
                        // A CPK failure adds a fail record and a red message but does not return.
                        // Authorization continues to the config push and key check.
                        if (!this.wiFiAuthorizeBll.CpkStatistics(mac, ref cpkData5))
                        {
                            TestItemRecord record1 = new TestItemRecord();
                            record1.Item = "乐鑫芯片平台CPK统计";
                            record1.UsedTime = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_CpkStatistics"));
                            this.setContent(Function.GetThemeDictionarytostring("Lang_CpkFuncFail"), -1, BackgroundColor.RedColor);
                            record1.Result = TestItemResult.Fail;
                            this.record.ItemRecords.Add(record1);
                        }
                        else
                        {
                            int num = testtimestop(stopwatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_CpkStatistics"));
                            this.setContent(Function.GetThemeDictionarytostring("Lang_CpkFuncSuccess"), -1, BackgroundColor.DarkOrangeColor);
                            // Each comma-separated value in TestResult becomes its own success
                            // record, all sharing the same UsedTime num. For example, "1.2,,3.4"
                            // yields records "1.2" and "3.4", with the empty piece skipped.
                            string[] strArray = cpkData5.TestResult?.Split(',');
                            // Split on a non-null string always yields at least one element, so
                            // the else branch runs only when TestResult is null. An empty
                            // TestResult gives one empty piece, which is skipped, and no record is
                            // added.
                            if ((strArray != null) && (strArray.Length != 0))
                            {
                                foreach (string str5 in strArray)
                                {
                                    if (!string.IsNullOrEmpty(str5))
                                    {
                                        // Each record gets the normal range under a key in its
                                        // CallBack, cast to a string-keyed dictionary. A fresh
                                        // record is created per value, so the key is added once
                                        // per record.
                                        TestItemRecord record1 = new TestItemRecord();
                                        record1.Item = "乐鑫芯片平台CPK统计";
                                        record1.UsedTime = num;
                                        record1.Result = TestItemResult.Success;
                                        ((IDictionary<string, object>)record1.CallBack).Add("标准范围", cpkData5.NomalRange);
                                        record1.Data = str5;
                                        this.record.ItemRecords.Add(record1);
                                    }
                                }
                            }
                            else
                            {
                                TestItemRecord record1 = new TestItemRecord();
                                record1.Item = "乐鑫芯片平台CPK统计";
                                record1.UsedTime = num;
                                record1.Result = TestItemResult.Success;
                                ((IDictionary<string, object>)record1.CallBack).Add("标准范围", cpkData5.NomalRange);
                                record1.Data = cpkData5.TestResult;
                                this.record.ItemRecords.Add(record1);
                            }
                        }
                    }
                }
                stopwatch.Start();
                // The firmware config is pushed only when SupportFirmwareConfig converts to true.
                // A failure sets ErrorMsg with a fixed text and returns false.
                if (Convert.ToBoolean(this.tokenInfo.result.SupportFirmwareConfig))
                {
                    if (!this.wiFiAuthorizeBll.PushConfig())
                    {
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "写入OEM配置文件";
                        record1.UsedTime = testtimestop(stopwatch, 2000, 6000, Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer"));
                        record1.Result = TestItemResult.Fail;
                        this.record.ItemRecords.Add(record1);
                        ErrorMsg = "写入OEM配置文件失败";
                        return false;
                    }
                    {
                        // This block is not an else. It runs only on success because the failure
                        // branch has already returned.
                        TestItemRecord record1 = new TestItemRecord();
                        record1.Item = "写入OEM配置文件";
                        record1.UsedTime = testtimestop(stopwatch, 2000, 6000, Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer"));
                        record1.Result = TestItemResult.Success;
                        this.record.ItemRecords.Add(record1);
                    }
                }
                stopwatch.Start();
                // KeyCheck uses the post-reset test-mode reply, the config read back into info,
                // and the post-reset MAC/MUID. A failure records the step and sets ErrorMsg.
                if (!this.wiFiAuthorizeBll.KeyCheck(enterTestModeRsp, info, getMacAndMuidRsp))
                {
                    TestItemRecord record1 = new TestItemRecord();
                    record1.Item = "key校验";
                    record1.UsedTime = testtimestop(stopwatch, 1000, 2000, Function.GetThemeDictionarytostring("Lang_CloudKeyCheck"));
                    record1.Result = TestItemResult.Fail;
                    this.record.ItemRecords.Add(record1);
                    ErrorMsg = "key校验失败";
                    return false;   
                }
                else
                {
                    TestItemRecord record1 = new TestItemRecord();
                    record1.Item = "key校验";
                    record1.UsedTime = testtimestop(stopwatch, 1000, 2000, Function.GetThemeDictionarytostring("Lang_CloudKeyCheck"));
                    record1.Result = TestItemResult.Success;
                    this.record.ItemRecords.Add(record1);
                    // Restarts timing for the cloud check, which runs only after KeyCheck has
                    // passed.
                    stopwatch.Start();
                    if (tokenInfo.ShowOrderMsg)
                    {
                        // The order-mode cloud check sends the post-reset data with serial number,
                        // request id, station code and operatorId. operatorId is empty when the
                        // module reported no encryption chip. A failure records the step but
                        // leaves ErrorMsg unchanged.
                        if (!this.wiFiAuthorizeBll.CloudCheckWithChipId(enterTestModeRsp, info, getMacAndMuidRsp, Sn, nodeResetModelRsp.result.requestId,CurStationInfo.Code ,operatorId, "s.pt.dev.production.auth.validate"))
                        {
                            TestItemRecord record2 = new TestItemRecord();
                            record2.Item = "校验服务信息";
                            record2.UsedTime = testtimestop(stopwatch, 1000, 2000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                            record2.Result = TestItemResult.Fail;
                            this.record.ItemRecords.Add(record2);
                            return false;
                        }
                        else
                        {
                            TestItemRecord record2 = new TestItemRecord();
                            record2.Item = "校验服务信息";
                            record2.UsedTime = testtimestop(stopwatch, 1000, 2000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                            record2.Result = TestItemResult.Success;
                            this.record.ItemRecords.Add(record2);
                        }
                    }
                    else
                    {
                        // The token-mode cloud check uses a separate service name and adds no
                        // TestItemRecord on either outcome.
                        if (!this.wiFiAuthorizeBll.TokenCloudCheck(enterTestModeRsp, info, getMacAndMuidRsp, Sn, "s.pt.dev.production.token.auth.validate"))
                        {
                            testtimestop(stopwatch, 1000, 2000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                            return false;
                        }
                        else
                        {
                            testtimestop(stopwatch, 1000, 2000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                        }
                    }
                }
            }
            else
            {
                // Reached when the server is null, including a failed cast, or when Start()
                // returns false. It logs, shows and returns the same fixed message.
                this.logInfo.Message = "串口启动失败";
                this.logInfo.Result = true;
                EvriVan.Log.Log.SetInfo<EvriVan.Log.LogBurnAuthorizeInfo>(this.logInfo);
                this.setContent("串口启动失败", -1, BackgroundColor.RedColor);
                ErrorMsg = "串口启动失败";
                return false;
            }
            // Reached only after every enabled step from test-mode entry through the cloud check
            // has passed.
            return true;
        }
    }
}
