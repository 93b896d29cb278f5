/*
 * Drives an NB module through the production-line steps over a serial link: burning firmware,
 * writing and verifying authorization data, repeat checks, station bookkeeping and uploading the
 * test log. The class is fed by two Messenger broadcasts (token and work order) and takes its
 * serial server from the authorization UC at each public entry. It hands that server to a
 * WiFiAuthorizeBLL, which performs each module command and cloud exchange. Every step times itself
 * with a Stopwatch through testtimestop and appends a TestItemRecord to record, which
 * TestLogToCloud later serializes. CheckSn has to run before the order-based paths of Authorize
 * and DoubleCheck, because it stores the station-reset reply whose requestId those cloud calls
 * send.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using EvriVan.BLL;
using EvriVan.Common;
using EvriVan.Help;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Model.Attribute;
using EvriVan.UC;
using Newtonsoft.Json;
using Calrebex.Module.LogTool.Models;
using Calrebex.Module.ProtocolServer.WiFiCom;
using System.Diagnostics;
using Calrebex.BurnCollection;
using Calrebex.BurnCollection.Enums;
using Calrebex.BurnCollection.Event;
using Calrebex.BurnCollection.Model;
using EnterTestModeRsp = Calrebex.Module.ProtocolServer.WiFiCom.EnterTestModeRsp;
using System.Data.SqlTypes;
using System.Threading;
using EvriVan.ModuleType.NB_IOT.Model;

namespace EvriVan.ModuleType.NB_IOT
{
    /// <summary>
    /// Holds per-instance state across calls: the latest token and work order, the station-reset
    /// reply, the accumulated test record and the format flag for the next burn. The base-class
    /// overrides are the entry points; the private helpers below them only run inside those flows.
    /// </summary>
    public class NBBurnAuthorize:BurnAuthorize
    {
        /// <summary>
        /// sn
        /// </summary>
        public override string Sn { get; set; }

        /// <summary>
        /// 串口名
        /// </summary>
        public override string PortName { get; set; }

        /// <summary>
        /// Identifier passed in by the constructor. It is also handed to WiFiAuthorizeBLL, used by
        /// GetStackedBoard in the stacked-board comparison, and matched by JointStationCheck as the
        /// prefix of the module's stored key.
        /// </summary>
        public override string Id { get; set; }
        /// <summary>
        /// Latest token broadcast under "BllTokenInfo"; null until one arrives. Authorize,
        /// DoubleCheck, CheckSn and the burn path dereference it without a null check, so a token
        /// must have been broadcast before they run. Its ShowOrderMsg flag selects the order-based
        /// path (station check, registration with requestId, auth.validate service) over the
        /// token-only path.
        /// </summary>
        private TokenInfoModel tokenInfo = null;
        /// <summary>
        /// 日志
        /// </summary>
        private readonly LogBurnAuthorizeInfo logInfo;

        /// <summary>
        /// 产测记录
        /// </summary>
        public override IProductionTestLogAtopServiceModle testLog { get; set; }

        /// <summary>
        /// 授权页面的UC
        /// </summary>
        private readonly BurnAuthorizeShowUc BurnAuthorizeUc;

        /// <summary>
        /// 当前工位信息
        /// </summary>
        public override StationInfo CurStationInfo { get; set; }
        /// <summary>
        /// Holds the result of Function.Clone for the last work order broadcast under
        /// "BllWorkOrderInfo", or null after a null message. CheckSn reads result.OrderCode without
        /// a null check, so it needs a work order. Stationstatus writes the new pass count into it
        /// and rebroadcasts it.
        /// </summary>
        private WorkOrderInfoModel WorkOrderInfo;

        /// <summary>
        /// Takes a message, a progress value and a colour. Failure paths pass -1 with red.
        /// BurnProgress passes an empty message so that only the bar moves.
        /// </summary>
        private Action<string, double, System.Drawing.Color> setContent; // 进度条内容委托

        /// <summary>
        /// 数据库配置
        /// </summary>
        public override SettingModel _setModel { get; set; }

        /// <summary>
        /// Set only by CheckSn's station reset. The order-based branches of Authorize, DoubleCheck
        /// and CancelSecondTest read result.requestId directly, so they need a successful CheckSn
        /// first or they throw NullReferenceException at that call. Stationstatus reads it through
        /// null-conditionals instead.
        /// </summary>
        private NodeResetModelRsp nodeResetModelRsp;

        //串口
        private WiFiComServer wiFiComServer;

        /// <summary>
        /// Performs each module command and cloud exchange for this class. It shares logInfo and
        /// the progress delegate with this instance. Every public entry point reassigns its
        /// wiFiComServer, so both sides talk through the same server. Its errorMsgInfo and
        /// ErrorCode carry failure details out through GetErrorMsgInfo and TestLogToCloud.
        /// </summary>
        public WiFiAuthorizeBLL wiFiAuthorizeBll;
        /// <summary>
        /// Collects one TestItemRecord per recorded step, in the order the steps ran, from every
        /// method of this instance. TestLogToCloud serializes the whole list as the test result
        /// data.
        /// </summary>
        public TestRecordChild record { get; set; }
        public testResultData testResult;



        /// <summary>
        /// Passed, together with Id and Sn, to Function.CheckStackedBoardInfo by GetStackedBoard.
        /// </summary>
        private string macFrommodule { get; set; }

        /// <summary>
        /// Set by PreBurn for one Do_download run. It is copied into the FirmwareInfoModel, decides
        /// the record item name, and is set back to false once Burn_public returns, so a later
        /// plain Do_download burns without it.
        /// </summary>
        private bool _IsNeedFormat = false;


        /// <summary>
        /// Wires the instance to the UI and to messaging: subscribes to the token and work-order
        /// broadcasts with this instance as recipient, takes the serial server from the UC, and
        /// builds the WiFiAuthorizeBLL around that server with the same progress delegate and Id.
        /// </summary>
        public NBBurnAuthorize(BurnAuthorizeShowUc burnAuthorizeShowUc, Action<string, double, System.Drawing.Color> a,string _id)
        {
            record = new TestRecordChild();
            logInfo = new LogBurnAuthorizeInfo();
            testLog = new IProductionTestLogAtopServiceModle();
            // The handler stamps the token id, PortName and Sn into logInfo using whatever those
            // properties hold when the message arrives, so setting Sn or PortName later does not
            // change logInfo here. tokenInfo?.result.Id yields null for a null message, but throws
            // when the message is non-null and its result is null.
            Messenger.Default.Register<TokenInfoModel>(this, "BllTokenInfo", (msg) =>
            {
                tokenInfo = msg;
                logInfo.Token = tokenInfo?.result.Id;
                logInfo.PortName = PortName;
                logInfo.Sn = Sn;

            });

            Messenger.Default.Register<WorkOrderInfoModel>(this, "BllWorkOrderInfo", (msg) =>
            {
                // A null message clears the stored work order instead of keeping the previous one;
                // Clone runs only for non-null messages.
                WorkOrderInfo = (msg != null) ? EvriVan.Help.Function.Clone(msg) : null;
            });
            BurnAuthorizeUc = burnAuthorizeShowUc;

            // The as-cast gives null when the UC's server is not a WiFiComServer. The null checks
            // before Start in Authorize, DoubleCheck and Test then send those methods to their
            // serial-start failure branch.
            wiFiComServer = BurnAuthorizeUc.ComServer as WiFiComServer;

            this.setContent = a;
            wiFiAuthorizeBll = new WiFiAuthorizeBLL(wiFiComServer, setContent, _id);
            Id = _id;
            // Assigns the same logInfo object, so this class and the BLL write through one log
            // info instance.
            wiFiAuthorizeBll.logInfo = this.logInfo;
        }

        /// <summary>
        /// 写码
        /// </summary>
        /// <returns></returns>
        public override bool Authorize(ref string ErrorMsg)
        {
            // Re-reads the server from the UC on every run, so a server replaced after
            // construction is used. It reaches the BLL only at the assignment after the power-on
            // step; ResetModule already uses the new reference through this field.
            wiFiComServer = BurnAuthorizeUc.ComServer as WiFiComServer;
            // Clears bizType so that TestLogToCloud serializes record for this run; only a bizType
            // of "itest" makes it keep an existing testResultData.
            testLog.bizType = "";

            // Authorize uses the upper part of the progress bar. It starts at 0.5 and climbs
            // through 0.55, 0.57, 0.6–0.65, 0.7, 0.75 and 0.78 to 0.85 and 0.9 in the read-back
            // phase.
            setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_AuthReady"), 0.5, Style.BackgroundColor.DarkOrangeColor);
            // One Stopwatch times every step. testtimestop stops and resets it, so each step calls
            // sw.Start() again and its recorded time covers only that step.
            Stopwatch sw = new Stopwatch();//计时器
            sw.Start();

            #region NB重新上电
            // With CancelSecondTest set, ResetModule power-cycles the module through the tooling
            // board before resetting it. Both outcomes add a record item under the same name, so
            // the log shows the step either way. The failure return leaves ErrorMsg as the caller
            // passed it.
            if (!ResetModule())
            {
                var testitem = new TestItemRecord
                {
                    Item = "模组重新上电",
                    UsedTime = testtimestop(sw, 2000, 10000, Help.Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain")),
                    Result = TestItemResult.Unqualified
                };
                record.ItemRecords.Add(testitem);
                return false;
            }
            var testitem1 = new TestItemRecord
            {
                Item = "模组重新上电",
                UsedTime = testtimestop(sw, 2000, 10000, Help.Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain")),
                Result = TestItemResult.Qualified
            };
            record.ItemRecords.Add(testitem1);
            #endregion

            wiFiAuthorizeBll.wiFiComServer = wiFiComServer;

            #region 进入产测模式

            // Start() is called only when the server is non-null. The whole authorization flow
            // lives inside this branch, and a failed start falls through to the else branch at the
            // end.
            if (wiFiComServer != null && wiFiComServer.Start())
            {
                // Empties the receive buffer before the first exchange, so the test-mode reply is
                // not read together with bytes left over from before the reset.
                wiFiComServer.ConnectEntity.ClearBuffer();
                // The watch was reset by testtimestop in the power-on step, so timing for
                // test-mode entry starts here.
                sw.Start();

                #region 进入产测模式
                EnterTestModeRsp rsp = new EnterTestModeRsp();

                // The first entry passes 250, and the re-entry after the restart further down
                // passes 120. rsp receives the module's reply and is used by GPIOTest, Register
                // and SetConfig2. The second entry overwrites it, so KeyCheck and the cloud check
                // see the second reply.
                if (!wiFiAuthorizeBll.SwitchTestMode(ref rsp, 250))
                {
                    var TestItem = new TestItemRecord
                    {
                        Item = "进入产测模式",
                        UsedTime = testtimestop(sw, 2000, 15000, Help.Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                        Result = TestItemResult.Unqualified
                    };
                    setContent(Help.Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, Style.BackgroundColor.RedColor);
                    record.ItemRecords.Add(TestItem);
                    ErrorMsg = Help.Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest");
                    return false;
                }
                var TestItem1 = new TestItemRecord
                {
                    UsedTime = testtimestop(sw, 2000, 15000, Help.Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                    Item = "进入产测模式",
                    Result = TestItemResult.Qualified
                };

                // Uses -1 as the progress value; the bar is next moved to 0.55 after the
                // fingerprint step.
                setContent(Help.Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccessfully"), -1, Style.BackgroundColor.DarkOrangeColor);
                record.ItemRecords.Add(TestItem1);
                #endregion


                #region 固件指纹匹配
                GetMasterFirmwareFingerRsp getMasterFirmwareFinger = new GetMasterFirmwareFingerRsp();
                sw.Start();
                // The true argument is forwarded unchanged to FirmwareFingerprint. The reply
                // object filled here is not read again in this method; only the success flag
                // matters.
                if (!wiFiAuthorizeBll.FirmwareFingerprint(ref getMasterFirmwareFinger, true))
                {
                    var TestItem2 = new TestItemRecord
                    {
                        Item = "获取固件指纹",
                        UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint")),
                        Result = TestItemResult.Unqualified
                    };
                    setContent(Help.Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed"), -1, Style.BackgroundColor.RedColor);
                    record.ItemRecords.Add(TestItem2);
                    ErrorMsg = Help.Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed");
                    return false;
                }
                var TestItem3 = new TestItemRecord
                {
                    Item = "获取固件指纹",
                    UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint")),
                    Result = TestItemResult.Qualified
                };
                setContent(Help.Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintFatchSuccessful"), 0.55, Style.BackgroundColor.DarkOrangeColor);
                record.ItemRecords.Add(TestItem3);
                #endregion

                #region 非产测模式未获取订单RF标志位
                // Only order-based tokens read the RF flag. tokenInfo is dereferenced without a
                // null check here and throughout the rest of the method.
                if (tokenInfo.ShowOrderMsg)
                {
                    sw.Start();
                    if (!wiFiAuthorizeBll.GetCheckRF2())
                    {
                        var TestItem4 = new TestItemRecord
                        {
                            UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetRFFlag")),
                            Item = "获取RF标志位",
                            Result = TestItemResult.Unqualified
                        };
                        setContent(Help.Function.GetThemeDictionarytostring("Lang_GetRFFlagFailed"), -1, Style.BackgroundColor.RedColor);
                        ErrorMsg = Help.Function.GetThemeDictionarytostring("Lang_GetRFFlagFailed");
                        record.ItemRecords.Add(TestItem4);
                        return false;
                    }
                    var TestItem5 = new TestItemRecord
                    {

                        Item = "获取RF标志位",
                        UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetRFFlag")),
                        Result = TestItemResult.Qualified
                    };
                    setContent(Help.Function.GetThemeDictionarytostring("Lang_GetRFFlagSuccess"), 0.57, Style.BackgroundColor.DarkOrangeColor);
                    record.ItemRecords.Add(TestItem5);
                }
                #endregion

                #region NB授权（非产测NB模组授权、获取工单、GPIO、检测卡、云端交互获取imei、psk);产测NB模组授权、获取工单、检测卡、扫描ICCID、云端交互获取imei、psk）
                // Hardware tests run when the token is token-only, or when NewPlatformName is null
                // or has no entry with Name "Auth" and Test false. Example: an order-based token
                // with an entry { Name = "Auth", Test = false } skips all four tests; with that
                // entry's Test set to true, they run. Each enabled test still depends on its own
                // setting flag.
                if (!tokenInfo.ShowOrderMsg || (this._setModel.NewPlatformName?.FirstOrDefault(p => p.Name == "Auth" && p.Test == false)) == null)//新平台同步屏蔽
                {
                    if (_setModel.GpioTest)
                    {
                        // A failing test returns false at once. The helper has already added the
                        // unqualified record item and shown the failure, but ErrorMsg stays as the
                        // caller passed it; the SIM, PSM and USB failures below behave the same
                        // way.
                        if (!GPIOTest(0.6, rsp))
                        {
                            return false;
                        }
                    }
                    //SIM卡检测
                    if (_setModel.IsSIMCardDetection)
                    {
                        if (!SIMCardDetectionTest(0.62))
                        {
                            return false;
                        }
                    }
                    if (_setModel.IsPSMTest)
                    {
                        if (!NBPSMTest(0.64))
                        {
                            return false;
                        }
                    }
                    if (_setModel.NB_USB)
                    {
                        if (!BoolTest_USB(0.65))
                        {
                            return false;
                        }
                    }

                }
                #endregion

                #region 京东云key
                // Filled by JDRegister. It is passed to SetJDkey and compared with the key read
                // back, and it is left as constructed when the block below is skipped.
                SnQueryInfoModelRsp snQueryInfoModelRsp = new SnQueryInfoModelRsp();
                // Entered only for chips whose ModuleModelChip contains "RTL" (case-sensitive
                // substring test), with an order-based token and a non-empty capability list.
                // ModuleModelChip must be non-null, because Contains is called on it directly.
                if (tokenInfo.result.ModuleModelChip.Contains("RTL") && tokenInfo.ShowOrderMsg && tokenInfo.result.CloudCapabilityList != null && tokenInfo.result.CloudCapabilityList.Any())
                {
                    // List.Find returns default(int), which is 0, when no element matches, so the
                    // test is true exactly when the list contains 2. Example: [1, 2] enters the
                    // block; [1, 3] yields 0 and skips it.
                    if (tokenInfo.result.CloudCapabilityList.Find(p => p == 2) == 2)
                    {
                        sw.Start();
                        // Reads WorkOrderInfo.result.OrderCode, so a work order must have been
                        // received. The failure paths in this block record timing only, with no
                        // record item and no ErrorMsg.
                        if (!wiFiAuthorizeBll.JDRegister(this.WorkOrderInfo.result.OrderCode, this.Sn, ref snQueryInfoModelRsp))
                        {
                            testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_GetJDkey"));
                            return false;
                        }
                        testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_GetJDkey"));

                        sw.Start();
                        // Writes the key data from JDRegister's reply into the module before it is
                        // read back.
                        if (!wiFiAuthorizeBll.SetJDkey(snQueryInfoModelRsp))
                        {
                            setContent(Help.Function.GetThemeDictionarytostring("Lang_11046"), -1, Style.BackgroundColor.RedColor);
                            testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_SetJDkey"));
                            return false;
                        }
                        setContent(Help.Function.GetThemeDictionarytostring("Lang_01046"), 0.64, Style.BackgroundColor.DarkOrangeColor);
                        testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_SetJDkey"));

                        sw.Start();
                        string key = string.Empty;
                        // Reads the key stored in the module into key for the comparison below.
                        if (!wiFiAuthorizeBll.GetJDkey(ref key))
                        {
                            setContent(Help.Function.GetThemeDictionarytostring("Lang_11047"), 0.64, Style.BackgroundColor.RedColor);
                            testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_GetJDkey"));
                            return false;
                        }
                        setContent(Help.Function.GetThemeDictionarytostring("Lang_01047"), 0.64, Style.BackgroundColor.DarkOrangeColor);
                        testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_GetJDkey"));

                        // Only the first entry of Result.Datas is compared, so Datas must hold at
                        // least one element or the indexer throws. A mismatch returns false after
                        // showing the failure in red, without a record item or ErrorMsg.
                        if (key != snQueryInfoModelRsp.Result.Datas[0].JdSecretKey)
                        {
                            setContent(Help.Function.GetThemeDictionarytostring("Lang_11048"), 0.64, Style.BackgroundColor.RedColor);
                            return false;
                        }
                        // When 2 is the only capability, authorization ends here. After an
                        // optional PushConfig it returns true, skipping production info,
                        // registration, configuration writing, the restart, the read-backs and the
                        // key and cloud checks. Example: [2] ends here; [2, 5] carries on below.
                        if (tokenInfo.result.CloudCapabilityList.Count == 1)
                        {
                            sw.Start();
                            // Convert.ToBoolean turns the token's flag into a bool; a null object
                            // converts to false, so a missing value skips the push.
                            if (Convert.ToBoolean(tokenInfo.result.SupportFirmwareConfig))
                            {
                                if (!wiFiAuthorizeBll.PushConfig())
                                {
                                    testtimestop(sw, 2000, 6000, Help.Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer"));
                                    return false;
                                }
                                testtimestop(sw, 2000, 6000, Help.Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer"));
                            }
                            return true;
                        }
                    }
                }
                #endregion

                #region 云端交互获取IMEI和PSK
                // Starts timing for the production-info fetch. Every later step in this branch
                // restarts the same watch.
                sw.Start();
                ProductionInfoDetailRsp productionInfoDetailRsp = new ProductionInfoDetailRsp();//获取信息返回实体

                // Fetches the production data keyed by SN. The reply is kept for SetConfig2
                // further down, which combines it with the test-mode reply and the registration
                // reply.
                if (!wiFiAuthorizeBll.GetProductionInfo(ProductionInfoTypeEnum.SN, this.Sn, ref productionInfoDetailRsp))
                {
                    var TestItemConfigurationInformation = new TestItemRecord
                    {
                        UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_SetConfigurationInformation")),
                        Item = "获取IMEI和PSK",
                        Result = TestItemResult.Unqualified
                    };
                    setContent(Help.Function.GetThemeDictionarytostring("Lang_SetConfigurationInformationFailed"), -1, Style.BackgroundColor.RedColor);
                    record.ItemRecords.Add(TestItemConfigurationInformation);
                    ErrorMsg = Help.Function.GetThemeDictionarytostring("Lang_SetConfigurationInformationFailed");
                    return false;
                }
                var TestItemConfigurationInformation1 = new TestItemRecord
                {
                    Item = "获取IMEI和PSK",
                    UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_SetConfigurationInformation")),
                    Result = TestItemResult.Qualified
                };
                setContent(Help.Function.GetThemeDictionarytostring("Lang_SetConfigurationInformationSuccess"), 0.70, Style.BackgroundColor.DarkOrangeColor);
                record.ItemRecords.Add(TestItemConfigurationInformation1);
                #endregion

                #region 写入NB参数，注册NB模组，sn相关
                // Filled by either registration call and consumed by SetConfig2. The uuid it
                // carries is copied into testLog for the upload.
                AuthModelRsp authModelRsp = new AuthModelRsp();

                sw.Start();
                // Order-based tokens register with the station requestId from CheckSn and add a
                // record item. Token-only registration only records its timing.
                if (tokenInfo.ShowOrderMsg)
                {
                    // Passes a newly constructed GetMacAndMuidRsp rather than one read from the
                    // module, along with the first test-mode reply, this SN and the requestId.
                    if (!wiFiAuthorizeBll.Register(new GetMacAndMuidRsp(), rsp, ref authModelRsp, this.Sn, nodeResetModelRsp.result.requestId))
                    {
                        var Result = new TestItemRecord
                        {
                            Item = "注册设备",
                            UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_RegistrationEquipment")),
                            Result = TestItemResult.Unqualified
                        };
                        record.ItemRecords.Add(Result);
                        ErrorMsg = "注册设备失败";
                        return false;
                    }
                    var Result1 = new TestItemRecord
                    {
                        Item = "注册设备",
                        UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_RegistrationEquipment")),
                        Result = TestItemResult.Qualified
                    };

                    // The uuid goes both into the upload log and into the record item's Data. The
                    // null-conditionals leave both null when the reply has no result.
                    testLog.uuid = authModelRsp?.result?.uuid;
                    Result1.Data = authModelRsp?.result?.uuid;
                    record.ItemRecords.Add(Result1);
                }
                else
                {
                    // On failure this branch sets ErrorMsg like the order-based one, but adds no
                    // record item.
                    if (!wiFiAuthorizeBll.ToeknRegister(new GetMacAndMuidRsp(), rsp, ref authModelRsp, this.Sn))
                    {
                        testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_RegistrationEquipment"));
                        ErrorMsg = "注册设备失败";
                        return false;
                    }
                    testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_RegistrationEquipment"));
                    // Reads authModelRsp.result directly, so ToeknRegister must leave result set
                    // whenever it returns true.
                    testLog.uuid = authModelRsp.result.uuid;
                }


                #region Homekit 
                // The GetHomekit, HomekitDataWrite, HomekitDataRead and CheckHomekit steps run in
                // that order, only for order-based tokens whose work order flags SupportHomekit.
                // Any failure returns false with timing recorded but no record item and no
                // ErrorMsg.
                if (tokenInfo.ShowOrderMsg && (WorkOrderInfo != null) && WorkOrderInfo.SupportHomekit)
                {
                    GetHomeKitInfoRsp homeKitInfo = new GetHomeKitInfoRsp();
                    sw.Start();
                    if (!wiFiAuthorizeBll.GetHomekit(this.Sn, ref homeKitInfo))
                    {
                        testtimestop(sw, 1000, 2500, "云端获取Homekit数据");
                        return false;
                    }
                    testtimestop(sw, 1000, 2500, "云端获取Homekit数据");

                    sw.Start();
                    // Built from the cloud reply's fields plus this SN. The same object is passed
                    // to HomekitDataRead, so the read-back step works from exactly the values that
                    // were written.
                    var HomekitData = new SetHomekitAtokenReq()
                    {
                        AccessoryName = homeKitInfo.result.accessoryName,
                        Manufacture = homeKitInfo.result.manufacture,
                        Model = homeKitInfo.result.model,
                        Sn = this.Sn,
                        Auuid = homeKitInfo.result.auuid,
                        Atoken = homeKitInfo.result.atoken,
                        SetupId = homeKitInfo.result.setupId,
                        SetupSalt = homeKitInfo.result.setupSalt,
                        SetupVerify = homeKitInfo.result.setupVerify
                    };

                    if (!wiFiAuthorizeBll.HomekitDataWrite(HomekitData))
                    {
                        testtimestop(sw, 3000, 5500, "写入Homekit数据");
                        setContent("写入Homekit数据失败", -1, Style.BackgroundColor.RedColor);
                        return false;
                    }
                    testtimestop(sw, 3000, 5500, "写入Homekit数据");

                    setContent("写入Homekit数据成功", -1, Style.BackgroundColor.DarkOrangeColor);

                    sw.Start();
                    if (!wiFiAuthorizeBll.HomekitDataRead(HomekitData))
                    {
                        testtimestop(sw, 3000, 6500, "读取固件Homekit数据");
                        setContent("读取Homekit数据失败", -1, Style.BackgroundColor.RedColor);
                        return false;
                    }
                    testtimestop(sw, 3000, 6500, "读取固件Homekit数据");

                    setContent("读取Homekit数据成功", -1, Style.BackgroundColor.DarkOrangeColor);

                    sw.Start();
                    // Runs last, only after both the write and the read-back succeeded, and
                    // receives the full cloud reply from GetHomekit.
                    if (!wiFiAuthorizeBll.CheckHomekit(this.Sn, homeKitInfo))
                    {
                        testtimestop(sw, 1000, 2500, "上报已使用atoken");
                        return false;
                    }
                    testtimestop(sw, 1000, 2500, "上报已使用atoken");
                }
                #endregion

                //获取和设置无感配网
                InductiveinfoRsp inductiveinfo = new InductiveinfoRsp();
                // The non-inductive pairing info is fetched only for order-based tokens. The write
                // and read-back below use the same condition, so they only write an InductiveinfoRsp
                // that was filled in here.
                if (tokenInfo.ShowOrderMsg && (tokenInfo.result.SupportNonInductive))
                {
                    sw.Start();
                    // Reads WorkOrderInfo.result.OrderCode, so order-based tokens with
                    // non-inductive support need a work order to have been received.
                    if (!wiFiAuthorizeBll.GetInductiveInfo(WorkOrderInfo.result.OrderCode, Sn, ref inductiveinfo))
                    {
                        var Item = new TestItemRecord
                        {
                            Item = "获取云端无感配网信息",
                            UsedTime = testtimestop(sw, 1000, 3000, "获取云端无感配网信息"),
                            Result = TestItemResult.Unqualified
                        };
                        record.ItemRecords.Add(Item);

                        return false;
                    }
                    else
                    {
                        var Item3 = new TestItemRecord
                        {
                            Item = "获取云端无感配网信息",
                            UsedTime = testtimestop(sw, 1000, 3000, "获取云端无感配网信息"),
                            Result = TestItemResult.Qualified
                        };
                        record.ItemRecords.Add(Item3);
                    }

                }

                // Both objects are filled by GetFFSInfo. writeFFSInfoReq is then written and
                // CRC-checked, and both stay as constructed when the work order does not flag
                // SupportFFS.
                GetFFSInfoRsp getFFSInfoRsp = new GetFFSInfoRsp();

                WriteFFSInfoReq writeFFSInfoReq = new WriteFFSInfoReq();
                //FFS

                if (tokenInfo.ShowOrderMsg && (WorkOrderInfo != null) && WorkOrderInfo.SupportFFS)
                {
                    sw.Start();
                    // Receives the whole work order, which the condition above has already checked
                    // for null.
                    if (!wiFiAuthorizeBll.GetFFSInfo(WorkOrderInfo, Sn, ref getFFSInfoRsp, ref writeFFSInfoReq))
                    {
                        var Item = new TestItemRecord
                        {
                            Item = "获取FFS信息",
                            UsedTime = testtimestop(sw, 1000, 3000, "获取FFS信息"),
                            Result = TestItemResult.Unqualified
                        };
                        record.ItemRecords.Add(Item);

                        return false;
                    }
                    else
                    {
                        var Item3 = new TestItemRecord
                        {
                            Item = "获取FFS信息",
                            UsedTime = testtimestop(sw, 1000, 3000, "获取FFS信息"),
                            Result = TestItemResult.Qualified
                        };
                        setContent("获取FFS信息成功", -1, Style.BackgroundColor.DarkOrangeColor);
                        record.ItemRecords.Add(Item3);
                    }

                    sw.Start();
                    // Writing is given the widest time limits of the run, a 10 s standard and a 16
                    // s longest, passed to testtimestop below.
                    if (!wiFiAuthorizeBll.WriteFFSInfo(writeFFSInfoReq))
                    {
                        var Item = new TestItemRecord
                        {
                            Item = "写入FFS信息",
                            UsedTime = testtimestop(sw, 10000, 16000, "写入FFS信息"),
                            Result = TestItemResult.Unqualified
                        };
                        record.ItemRecords.Add(Item);

                        return false;
                    }
                    else
                    {
                        var Item3 = new TestItemRecord
                        {
                            Item = "写入FFS信息",
                            UsedTime = testtimestop(sw, 10000, 16000, "写入FFS信息"),
                            Result = TestItemResult.Qualified
                        };
                        record.ItemRecords.Add(Item3);
                    }

                    setContent("写入FFS信息", -1, Style.BackgroundColor.DarkOrangeColor);

                    sw.Start();
                    // Checks the written data through CRC32 using the same request object that was
                    // written, so it must follow WriteFFSInfo.
                    if (!wiFiAuthorizeBll.CheckCRCFFSInfo(writeFFSInfoReq))
                    {
                        var Item = new TestItemRecord
                        {
                            Item = "校验FFSCRC32信息",
                            UsedTime = testtimestop(sw, 10000, 10000, "校验FFSCRC32信息"),
                            Result = TestItemResult.Unqualified
                        };
                        record.ItemRecords.Add(Item);
                        return false;
                    }
                    else
                    {
                        var Item3 = new TestItemRecord
                        {
                            Item = "校验FFSCRC32信息",
                            UsedTime = testtimestop(sw, 50000, 10000, "校验FFSCRC32信息"),
                            Result = TestItemResult.Qualified
                        };
                        record.ItemRecords.Add(Item3);
                    }


                    setContent("校验FFSCRC32信息", -1, Style.BackgroundColor.DarkOrangeColor);
                }

                // Runs after the FFS block and before SetConfig2. On failure it sets ErrorMsg and
                // adds an unqualified record item.
                if (tokenInfo.ShowOrderMsg && tokenInfo.result.SupportNonInductive)
                {
                    sw.Start();
                    if (!wiFiAuthorizeBll.SetCurrencyConfig(SetCurrencyConfigEnum.SPInfo, inductiveinfo))
                    {
                        var Item = new TestItemRecord
                        {
                            Item = "写入电信无感配网",
                            UsedTime = testtimestop(sw, 1000, 3000, "写入电信无感配网"),
                            Result = TestItemResult.Unqualified
                        };
                        record.ItemRecords.Add(Item);

                        setContent("写入电信无感配网失败", -1, Style.BackgroundColor.RedColor);
                        ErrorMsg = "写入电信无感配网失败";
                        return false;
                    }
                    else
                    {
                        var Item3 = new TestItemRecord
                        {
                            Item = "写入电信无感配网",
                            UsedTime = testtimestop(sw, 1000, 3000, "写入电信无感配网"),
                            Result = TestItemResult.Qualified
                        };
                        record.ItemRecords.Add(Item3);
                    }
                    setContent("写入电信无感配网成功", -1, Style.BackgroundColor.DarkOrangeColor);

                }

                sw.Start();
                // Writes the combined configuration built from the first test-mode reply, the
                // registration reply and the production info, so it must come after all three of
                // those steps.
                if (!wiFiAuthorizeBll.SetConfig2(rsp, authModelRsp, productionInfoDetailRsp))
                {
                    var item = new TestItemRecord
                    {
                        Item = "写入配置信息",
                        UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_SetConfigurationInformation")),
                        Result = TestItemResult.Unqualified
                    };
                    setContent(Help.Function.GetThemeDictionarytostring("Lang_SetConfigurationInformationFailed"), -1, Style.BackgroundColor.RedColor);
                    record.ItemRecords.Add(item);
                    ErrorMsg = Help.Function.GetThemeDictionarytostring("Lang_SetConfigurationInformationFailed");
                    return false;
                }
                var item1 = new TestItemRecord
                {
                    Item = "写入配置信息",
                    UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_SetConfigurationInformation")),
                    Result = TestItemResult.Qualified
                };
                setContent(Help.Function.GetThemeDictionarytostring("Lang_SetConfigurationInformationSuccess"), 0.75, Style.BackgroundColor.DarkOrangeColor);
                record.ItemRecords.Add(item1);

                // In standard-build mode the run ends here after a fixed 3 s Thread.Sleep on the
                // calling thread. The country code, restart, read-backs and key and cloud checks
                // are not run.
                if (_setModel.Standardplatemaking)
                {
                    setContent("合站标准版制作中请稍后", 0.8, Style.BackgroundColor.DarkOrangeColor);
                    Thread.Sleep(3000);
                    return true;

                }
                // Takes the country code from the token. A null or empty code skips both the write
                // here and the read-back after the restart, because both test this same request
                // object.
                SetCountryCodeReq setCountryCodeReq = new SetCountryCodeReq { Country = tokenInfo.result.CountryCode };
                if (!string.IsNullOrEmpty(setCountryCodeReq.Country))
                {
                    sw.Start();
                    if (!wiFiAuthorizeBll.SetCountryCode(setCountryCodeReq))
                    {
                        var countrycodeItem = new TestItemRecord
                        {
                            Item = "写入国家码",
                            UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_SetCountryCode")),
                            Result = TestItemResult.Unqualified,
                            Data = setCountryCodeReq.Country
                        };
                        setContent(Help.Function.GetThemeDictionarytostring("Lang_SetCountryCodeFailed"), -1, Style.BackgroundColor.RedColor);
                        record.ItemRecords.Add(countrycodeItem);
                        ErrorMsg = Help.Function.GetThemeDictionarytostring("Lang_SetCountryCodeFailed");
                        return false;
                    }
                    var countrycodeItem1 = new TestItemRecord
                    {
                        Item = "写入国家码",
                        UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_SetCountryCode")),
                        Result = TestItemResult.Qualified,
                        Data = setCountryCodeReq.Country
                    };
                    setContent(Help.Function.GetThemeDictionarytostring("Lang_SetCountryCodeSuccess"), 0.78, Style.BackgroundColor.DarkOrangeColor);
                    record.ItemRecords.Add(countrycodeItem1);
                }

                #region 重启模组
                // Restarts the module with two ResetModel calls in a row, so that the values
                // written above are read back after a restart. Test mode has to be entered again
                // after this.
                Help.Function.ResetModel<WiFiComServer>(wiFiComServer);
                Help.Function.ResetModel<WiFiComServer>(wiFiComServer);
                #endregion

                #region 进入产测模式
                sw.Start();
                // The second entry passes 120. It overwrites rsp, and this failure path leaves
                // ErrorMsg unset.
                if (!wiFiAuthorizeBll.SwitchTestMode(ref rsp, 120))
                {
                    var TestItem = new TestItemRecord
                    {
                        Item = "进入产测模式",
                        UsedTime = testtimestop(sw, 3000, 8000, Help.Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                        Result = TestItemResult.Unqualified
                    };
                    setContent(Help.Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, Style.BackgroundColor.RedColor);
                    record.ItemRecords.Add(TestItem);
                    return false;
                }
                var TestItem6 = new TestItemRecord
                {
                    Item = "进入产测模式",
                    UsedTime = testtimestop(sw, 3000, 8000, Help.Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                    Result = TestItemResult.Qualified
                };
                record.ItemRecords.Add(TestItem6);
                #endregion

                #region 读取配置信息
                ConfigInfoReqAndRsp dtuRsp = new ConfigInfoReqAndRsp();
                sw.Start();
                // dtuRsp receives the configuration read from the module; it is the input to
                // KeyCheck and to the cloud check below.
                if (!wiFiAuthorizeBll.GetConfig(ref dtuRsp))
                {
                    var item = new TestItemRecord
                    {
                        Item = "读取配置信息",
                        UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation")),
                        Result = TestItemResult.Unqualified
                    };
                    setContent(Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed"), -1, Style.BackgroundColor.RedColor);
                    record.ItemRecords.Add(item);
                    ErrorMsg = Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed");
                    return false;
                }
                var readConfigItem = new TestItemRecord
                {
                    Item = "读取配置信息",
                    UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation")),
                    Result = TestItemResult.Qualified
                };
                setContent(Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationSuccess"), 0.85, Style.BackgroundColor.DarkOrangeColor);
                record.ItemRecords.Add(readConfigItem);
                #region 读取国家码
                // Read back only when a code was written before the restart; the record item's
                // Data repeats the written code.
                if (!string.IsNullOrEmpty(setCountryCodeReq.Country))
                {
                    sw.Start();
                    if (!wiFiAuthorizeBll.GetCountryCode())
                    {
                        var countrycodeItem = new TestItemRecord
                        {
                            Item = "读取国家码",
                            UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetCountryCode")),
                            Result = TestItemResult.Unqualified
                        };
                        setContent(Help.Function.GetThemeDictionarytostring("Lang_GetCountryCodeFailed"), -1, Style.BackgroundColor.RedColor);
                        record.ItemRecords.Add(countrycodeItem);
                        ErrorMsg = Help.Function.GetThemeDictionarytostring("Lang_GetCountryCodeFailed");
                        return false;
                    }
                    var countrycodeItem1 = new TestItemRecord
                    {
                        Item = "读取国家码",
                        UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetCountryCode")),
                        Result = TestItemResult.Qualified,
                        Data = setCountryCodeReq.Country
                    };
                    setContent(Help.Function.GetThemeDictionarytostring("Lang_GetCountryCodeSuccess"), 0.9, Style.BackgroundColor.DarkOrangeColor);
                    record.ItemRecords.Add(countrycodeItem1);
                }
                #endregion
                #endregion
                // Reads the pairing info back into the same object that was written. The shared
                // condition means it is only used for order-based tokens with non-inductive
                // support.
                if (tokenInfo.ShowOrderMsg && tokenInfo.result.SupportNonInductive)
                {
                    sw.Start();
                    if (!wiFiAuthorizeBll.GetCurrencyConfig(SetCurrencyConfigEnum.SPInfo, inductiveinfo))
                    {
                        testtimestop(sw, 1000, 3000, "读取电信无感配网");
                        setContent("读取电信无感配网失败", -1, Style.BackgroundColor.RedColor);
                        ErrorMsg = "读取电信无感配网失败";
                        return false;
                    }
                    testtimestop(sw, 1000, 3000, "读取电信无感配网");
                    setContent("读取电信无感配网成功", -1, Style.BackgroundColor.DarkOrangeColor);
                }




                sw.Start();
                // The OEM configuration push runs after the read-backs and before the key check.
                // When it is skipped, the watch started just above keeps running. Stopwatch.Start
                // on a running watch does nothing, so KeyCheck's recorded time then counts from
                // here.
                if (Convert.ToBoolean(tokenInfo.result.SupportFirmwareConfig))
                {
                    if (!wiFiAuthorizeBll.PushConfig())
                    {
                        var item2 = new TestItemRecord
                        {
                            Item = "写入OEM配置文件",
                            UsedTime = testtimestop(sw, 2000, 6000, Help.Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer")),
                            Result = TestItemResult.Unqualified
                        };
                        record.ItemRecords.Add(item2);
                        ErrorMsg = "写入OEM配置文件失败";
                        return false;
                    }
                    var item3 = new TestItemRecord
                    {
                        Item = "写入OEM配置文件",
                        UsedTime = testtimestop(sw, 2000, 6000, Help.Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer")),
                        Result = TestItemResult.Qualified
                    };
                    record.ItemRecords.Add(item3);
                }

                //校验
                sw.Start();
                // Checks the keys using the second test-mode reply and the configuration just
                // read. The MAC argument is a newly constructed GetMacAndMuidRsp.
                if (!wiFiAuthorizeBll.KeyCheck(rsp, dtuRsp, new GetMacAndMuidRsp()))
                {
                    var item2 = new TestItemRecord
                    {
                        Item = "key校验",
                        UsedTime = testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_CloudKeyCheck")),
                        Result = TestItemResult.Unqualified
                    };
                    record.ItemRecords.Add(item2);
                    ErrorMsg = "key校验失败";
                    return false;
                }
                var item4 = new TestItemRecord
                {
                    Item = "key校验",
                    UsedTime = testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_CloudKeyCheck")),
                    Result = TestItemResult.Qualified
                };
                record.ItemRecords.Add(item4);

                sw.Start();
                // Order-based tokens validate under "s.pt.dev.production.auth.validate" with the
                // requestId and station code. Token-only runs use
                // "s.pt.dev.production.token.auth.validate" and record only timing. DoubleCheck
                // makes the same pair of calls with the names ending in .check.
                if (tokenInfo.ShowOrderMsg)
                {
                    if (!wiFiAuthorizeBll.CloudCheck(rsp, dtuRsp, new GetMacAndMuidRsp(), Sn, nodeResetModelRsp.result.requestId, CurStationInfo.Code, "s.pt.dev.production.auth.validate"))
                    {
                        var item5 = new TestItemRecord
                        {
                            Item = "校验服务信息",
                            UsedTime = testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation")),
                            Result = TestItemResult.Unqualified
                        };
                        record.ItemRecords.Add(item5);
                        ErrorMsg = "校验服务信息失败";
                        return false;
                    }

                    var item6 = new TestItemRecord
                    {
                        Item = "校验服务信息",
                        UsedTime = testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation")),
                        Result = TestItemResult.Qualified
                    };
                    record.ItemRecords.Add(item6);
                }
                else
                {
                    if (!wiFiAuthorizeBll.TokenCloudCheck(rsp, dtuRsp, new GetMacAndMuidRsp(), Sn, "s.pt.dev.production.token.auth.validate"))
                    {
                        testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                        return false;
                    }
                    testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                }
                #endregion
            }
            else
            {
                #region 串口启动失败
                // Serial-start failure: logs the message, shows it and sets ErrorMsg. Nothing is
                // added to record and no step after the power-on has run.
                logInfo.Message = "串口启动失败";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                setContent("串口启动失败", -1, Style.BackgroundColor.RedColor);
                ErrorMsg = "串口启动失败";
                return false;
                #endregion
            }

            #endregion
            // Reached after the final cloud check. The single-capability path and the
            // standard-build path returned true earlier, with fewer steps run.
            return true;
        }


        #region NB授权
        /// <summary>
        /// 取消二次检测:进入/退出产测、固件指纹检测、Gpio测试、Usb测试、二次模组key校验、二次模块服务信息校验
        /// </summary>
        /// <param name="nbAuthorizeParam"></param>
        /// <returns></returns>
        bool CancelSecondTest(NBAuthorizeParam nbAuthorizeParam)
        {
            // Runs the verification steps in a different order from Authorize: reset, test mode,
            // configuration read, country code, pairing read-back, OEM push, key check,
            // fingerprint, hardware tests and cloud validation. All inputs come through
            // nbAuthorizeParam. Unlike Authorize, this method does not start the serial server or
            // set an error message.
            Stopwatch sw = new Stopwatch();//计时器
            sw.Start();

            if (!ResetModule())
            {
                var testitem = new TestItemRecord
                {
                    Item = "模组重新上电",
                    UsedTime = testtimestop(sw, 2000, 10000, Help.Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain")),
                    Result = TestItemResult.Unqualified
                };
                record.ItemRecords.Add(testitem);
                return false;
            }
            var testitem1 = new TestItemRecord
            {
                Item = "模组重新上电",
                UsedTime = testtimestop(sw, 2000, 10000, Help.Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain")),
                Result = TestItemResult.Qualified
            };
            record.ItemRecords.Add(testitem1);

            sw.Start();
            // Passing a field of nbAuthorizeParam by ref puts the reply into that object, where
            // KeyCheck, GPIOTest and CloudCheck below read it.
            if (!wiFiAuthorizeBll.SwitchTestMode(ref nbAuthorizeParam.EnterTestModeRsp, 120))
            {
                var TestItem = new TestItemRecord
                {
                    Item = "进入产测模式",
                    UsedTime = testtimestop(sw, 3000, 8000, Help.Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                    Result = TestItemResult.Unqualified
                };
                setContent(Help.Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, Style.BackgroundColor.RedColor);
                record.ItemRecords.Add(TestItem);
                return false;
            }
            var TestItem1 = new TestItemRecord
            {
                Item = "进入产测模式",
                UsedTime = testtimestop(sw, 3000, 8000, Help.Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                Result = TestItemResult.Qualified
            };
            record.ItemRecords.Add(TestItem1);

            #region 读取配置信息
            ConfigInfoReqAndRsp dtuRsp = new ConfigInfoReqAndRsp();
            sw.Start();
            if (!wiFiAuthorizeBll.GetConfig(ref dtuRsp))
            {
                var item = new TestItemRecord
                {
                    Item = "读取配置信息",
                    UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation")),
                    Result = TestItemResult.Unqualified
                };
                setContent(Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed"), -1, Style.BackgroundColor.RedColor);
                record.ItemRecords.Add(item);
                return false;
            }
            var item1 = new TestItemRecord
            {
                Item = "读取配置信息",
                UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation")),
                Result = TestItemResult.Qualified
            };
            setContent(Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationSuccess"), 0.85, Style.BackgroundColor.DarkOrangeColor);
            record.ItemRecords.Add(item1);
            #region 读取国家码
            // Uses the country request carried in nbAuthorizeParam, so a Country left null or
            // empty skips the read-back.
            if (!string.IsNullOrEmpty(nbAuthorizeParam.SetCountryCodeReq.Country))
            {
                sw.Start();
                if (!wiFiAuthorizeBll.GetCountryCode())
                {
                    var countrycodeItem = new TestItemRecord
                    {
                        Item = "读取国家码",
                        UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetCountryCode")),
                        Result = TestItemResult.Unqualified
                    };
                    setContent(Help.Function.GetThemeDictionarytostring("Lang_GetCountryCodeFailed"), -1, Style.BackgroundColor.RedColor);
                    record.ItemRecords.Add(countrycodeItem);
                    return false;
                }
                var countrycodeItem1 = new TestItemRecord
                {
                    Item = "读取国家码",
                    UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetCountryCode")),
                    Result = TestItemResult.Qualified,
                    Data = nbAuthorizeParam.SetCountryCodeReq.Country
                };
                setContent(Help.Function.GetThemeDictionarytostring("Lang_GetCountryCodeSuccess"), 0.9, Style.BackgroundColor.DarkOrangeColor);
                record.ItemRecords.Add(countrycodeItem1);
            }
            #endregion
            #endregion
            // Tests only SupportNonInductive, without ShowOrderMsg, and reads into the
            // InductiveinfoRsp carried by nbAuthorizeParam.
            if (tokenInfo.result.SupportNonInductive)
            {
                sw.Start();
                if (!wiFiAuthorizeBll.GetCurrencyConfig(SetCurrencyConfigEnum.SPInfo, nbAuthorizeParam.InductiveinfoRsp))
                {
                    testtimestop(sw, 1000, 3000, "读取电信无感配网");
                    setContent("读取电信无感配网失败", -1, Style.BackgroundColor.RedColor);
                    return false;
                }
                testtimestop(sw, 1000, 3000, "读取电信无感配网");
                setContent("读取电信无感配网成功", -1, Style.BackgroundColor.DarkOrangeColor);
            }




            sw.Start();
            if (Convert.ToBoolean(tokenInfo.result.SupportFirmwareConfig))
            {
                if (!wiFiAuthorizeBll.PushConfig())
                {
                    var item2 = new TestItemRecord
                    {
                        Item = "写入OEM配置文件",
                        UsedTime = testtimestop(sw, 2000, 6000, Help.Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer")),
                        Result = TestItemResult.Unqualified
                    };
                    record.ItemRecords.Add(item2);
                    return false;
                }
                var item3 = new TestItemRecord
                {
                    Item = "写入OEM配置文件",
                    UsedTime = testtimestop(sw, 2000, 6000, Help.Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer")),
                    Result = TestItemResult.Qualified
                };
                record.ItemRecords.Add(item3);
            }

            //校验
            sw.Start();
            if (!wiFiAuthorizeBll.KeyCheck(nbAuthorizeParam.EnterTestModeRsp, dtuRsp, new GetMacAndMuidRsp()))
            {
                var item2 = new TestItemRecord
                {
                    Item = "key校验",
                    UsedTime = testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_CloudKeyCheck")),
                    Result = TestItemResult.Unqualified
                };
                record.ItemRecords.Add(item2);
                return false;
            }
            var item4 = new TestItemRecord
            {
                Item = "key校验",
                UsedTime = testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_CloudKeyCheck")),
                Result = TestItemResult.Qualified
            };
            record.ItemRecords.Add(item4);

            #region 固件指纹匹配
            GetMasterFirmwareFingerRsp getMasterFirmwareFinger = new GetMasterFirmwareFingerRsp();
            sw.Start();
            if (!wiFiAuthorizeBll.FirmwareFingerprint(ref getMasterFirmwareFinger, true))
            {
                var TestItem2 = new TestItemRecord
                {
                    Item = "获取固件指纹",
                    UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint")),
                    Result = TestItemResult.Unqualified
                };
                setContent(Help.Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed"), -1, Style.BackgroundColor.RedColor);
                record.ItemRecords.Add(TestItem2);
                return false;
            }
            var TestItem3 = new TestItemRecord
            {
                Item = "获取固件指纹",
                UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint")),
                Result = TestItemResult.Qualified
            };
            setContent(Help.Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintFatchSuccessful"), 0.10, Style.BackgroundColor.DarkOrangeColor);
            record.ItemRecords.Add(TestItem3);
            #endregion
            // The hardware tests here depend only on their own settings; the NewPlatformName
            // filter used in Authorize and DoubleCheck is not applied.
            if (_setModel.GpioTest)
            {
                if (!GPIOTest(0.2, nbAuthorizeParam.EnterTestModeRsp))
                {
                    return false;
                }
            }
            if (_setModel.IsSIMCardDetection)
            {
                if (!SIMCardDetectionTest(0.3))
                {
                    return false;
                }
            }
            if (_setModel.IsPSMTest)
            {
                if (!NBPSMTest(0.4))
                {
                    return false;
                }
            }
            if (_setModel.NB_USB)
            {
                if (!BoolTest_USB(0.5))
                {
                    return false;
                }
            }

            sw.Start();
            // The same order-based or token-only split as in Authorize, using the requestId stored
            // by CheckSn.
            if (tokenInfo.ShowOrderMsg)
            {
                if (!wiFiAuthorizeBll.CloudCheck(nbAuthorizeParam.EnterTestModeRsp, dtuRsp, new GetMacAndMuidRsp(), Sn, nodeResetModelRsp.result.requestId, CurStationInfo.Code, "s.pt.dev.production.auth.validate"))
                {
                    var item5 = new TestItemRecord
                    {
                        Item = "校验服务信息",
                        UsedTime = testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation")),
                        Result = TestItemResult.Unqualified
                    };
                    record.ItemRecords.Add(item5);
                    return false;
                }

                var item6 = new TestItemRecord
                {
                    Item = "校验服务信息",
                    UsedTime = testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation")),
                    Result = TestItemResult.Qualified
                };
                record.ItemRecords.Add(item6);
            }
            else
            {
                if (!wiFiAuthorizeBll.TokenCloudCheck(nbAuthorizeParam.EnterTestModeRsp, dtuRsp, new GetMacAndMuidRsp(), Sn, "s.pt.dev.production.token.auth.validate"))
                {
                    testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                    return false;
                }
                testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
            }

            return true;
        }
        #endregion

        #region 公共方法
        /// <summary>
        /// 模块重启
        /// </summary>
        /// <returns></returns>
        private bool ResetModule()
        {
            // Returns false only when the tooling board fails to switch off or on. ResetModel's
            // outcome is not checked, so every other path returns true.
            bool flag = false;
            // With CancelSecondTest set, the tooling board is switched off and on through the same
            // serial server, waiting 100 ms after switching off and 150 ms after switching on.
            if (_setModel.CancelSecondTest)
            {
                if (!Help.ToolingBoard.ToolingBoardHelper.PowerOff(wiFiComServer))
                {
                    setContent("Tooling Board Power Off Fail", -1, Style.BackgroundColor.RedColor);
                    Log.Log.Logger.Error("Tooling Board Power Off Fail");
                    return flag;
                }
                System.Threading.Thread.Sleep(100);
                if (!Help.ToolingBoard.ToolingBoardHelper.PowerOn(wiFiComServer))
                {
                    setContent("Tooling Board Power On Fail", -1, Style.BackgroundColor.RedColor);
                    Log.Log.Logger.Error("Tooling Board Power On Fail");
                    return flag;
                }
                System.Threading.Thread.Sleep(150);
            }

            // The reset runs in both modes, after the power cycle when there is one.
            Help.Function.ResetModel<WiFiComServer>(wiFiComServer);
            flag = true;
            return flag;
        }

        /// <summary>
        /// Times and records one GPIO test on the given test-mode reply; the caller's progress
        /// value is shown only on success. It returns true without doing anything when _setModel is
        /// null or GpioTest is off, so callers that already check the flag get the same result
        /// either way.
        /// </summary>
        private bool GPIOTest(double progressValue, EnterTestModeRsp rsp)
        {
            #region GPIO检测
            Stopwatch sw = new Stopwatch();
            if (this._setModel != null && _setModel.GpioTest)
            {
                sw.Start();
                if (!wiFiAuthorizeBll.GPIOTest(rsp))
                {
                    var testGPIO = new TestItemRecord
                    {
                        Item = "GPIO测试",
                        UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest")),
                        Result = TestItemResult.Unqualified
                    };

                    setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestFailed"), -1, Style.BackgroundColor.RedColor);
                    record.ItemRecords.Add(testGPIO);
                    return false;
                }
                var testGPIO1 = new TestItemRecord
                {
                    Item = "GPIO测试",
                    UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest")),
                    Result = TestItemResult.Qualified
                };
                setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestSuccess"), progressValue, Style.BackgroundColor.DarkOrangeColor);
                record.ItemRecords.Add(testGPIO1);
                return true;

            }
            return true;
            #endregion
        }

        /// <summary>
        /// Same pattern as GPIOTest for SIM-card detection, gated on IsSIMCardDetection. The
        /// argument 5 is passed to SIMCardDetection unchanged. Failure and success show the same
        /// text, told apart by colour and by -1 versus the progress value.
        /// </summary>
        private bool SIMCardDetectionTest(double progressValue)
        {
            Stopwatch sw = new Stopwatch();
            if (this._setModel != null && _setModel.IsSIMCardDetection)
            {
                sw.Start();
                if (!wiFiAuthorizeBll.SIMCardDetection(5))
                {
                    var testSIMCard = new TestItemRecord
                    {
                        Item = "SIM卡检测",
                        UsedTime = testtimestop(sw, 1000, 3000, "SIM卡检测"),
                        Result = TestItemResult.Unqualified
                    };
                    setContent("SIM卡检测", -1, Style.BackgroundColor.RedColor);
                    record.ItemRecords.Add(testSIMCard);
                    return false;
                }
                var testSIMCard1 = new TestItemRecord
                {
                    Item = "SIM卡检测",
                    UsedTime = testtimestop(sw, 1000, 3000, "SIM卡检测"),
                    Result = TestItemResult.Qualified
                };
                setContent("SIM卡检测", progressValue, Style.BackgroundColor.DarkOrangeColor);
                record.ItemRecords.Add(testSIMCard1);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Same pattern for the PSM test, gated on IsPSMTest; the record item is named and timed
        /// like the others with 1 s and 3 s limits.
        /// </summary>
        private bool NBPSMTest(double progressValue)
        {
            Stopwatch sw = new Stopwatch();
            if (this._setModel != null && _setModel.IsPSMTest)
            {
                sw.Start();
                if (!wiFiAuthorizeBll.PSMTest())
                {
                    var testSIMCard = new TestItemRecord
                    {
                        Item = "PSM测试",
                        UsedTime = testtimestop(sw, 1000, 3000, "PSM测试"),
                        Result = TestItemResult.Unqualified
                    };
                    setContent("PSM测试", -1, Style.BackgroundColor.RedColor);
                    record.ItemRecords.Add(testSIMCard);
                    return false;
                }
                var testSIMCard1 = new TestItemRecord
                {
                    Item = "PSM测试",
                    UsedTime = testtimestop(sw, 1000, 3000, "PSM测试"),
                    Result = TestItemResult.Qualified
                };
                setContent("PSM测试", progressValue, Style.BackgroundColor.DarkOrangeColor);
                record.ItemRecords.Add(testSIMCard1);
                return true;
            }
            return true;
        }

        /// <summary>
        /// USB检测
        /// </summary>
        /// <param name="progressValue"></param>
        /// <returns></returns>
        private bool BoolTest_USB(double progressValue)
        {
            // Unlike the other test helpers it does not check a setting itself. All four callers
            // (Authorize, CancelSecondTest, DoubleCheck and Test) gate it on _setModel.NB_USB.
            Stopwatch sw = new Stopwatch();

            sw.Start();
            if (!wiFiAuthorizeBll.NB_USBTest())
            {
                var testSIMCard = new TestItemRecord
                {
                    Item = "USB测试",
                    UsedTime = testtimestop(sw, 1000, 3000, "USB测试"),
                    Result = TestItemResult.Unqualified
                };
                setContent("USB测试", -1, Style.BackgroundColor.RedColor);
                record.ItemRecords.Add(testSIMCard);
                return false;
            }
            var testSIMCard1 = new TestItemRecord
            {
                Item = "USB测试",
                UsedTime = testtimestop(sw, 1000, 3000, "USB测试"),
                Result = TestItemResult.Qualified
            };
            setContent("USB测试", progressValue, Style.BackgroundColor.DarkOrangeColor);
            record.ItemRecords.Add(testSIMCard1);
            return true;
        }

        /// <summary>
        /// Runs NB_RssiTest when _setModel is set and GpioTest is on, records the outcome and
        /// reuses the GPIO timing label.
        /// </summary>
        private bool NBRssiTest(double progressValue)
        {
            #region NB信号强度测试
            Stopwatch sw = new Stopwatch();
            if (this._setModel != null && _setModel.GpioTest)
            {
                sw.Start();
                if (!wiFiAuthorizeBll.NB_RssiTest())
                {
                    var testNBRssi = new TestItemRecord
                    {
                        Item = "NB信号强度测试",
                        UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest")),
                        Result = TestItemResult.Unqualified
                    };
                    setContent("NB信号强度测试", -1, Style.BackgroundColor.RedColor);
                    record.ItemRecords.Add(testNBRssi);
                    return false;
                }
                var testNBRssi1 = new TestItemRecord
                {
                    Item = "NB信号强度测试",
                    UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest")),
                    Result = TestItemResult.Qualified
                };
                setContent("NB信号强度测试", progressValue, Style.BackgroundColor.DarkOrangeColor);
                record.ItemRecords.Add(testNBRssi1);
                return true;
            }
            return true;
            #endregion
        }
        #endregion

        #region 工位测试
        /// <summary>
        /// Fills the upload log's identity fields, optionally checks that the SN has not already
        /// passed this station, then resets the station and stores the reply whose requestId later
        /// calls send. WorkOrderInfo, CurStationInfo and tokenInfo must all be set, since the first
        /// lines dereference them without checks.
        /// </summary>
        public override bool CheckSn()
        {
            #region 工位相关
            testLog.orderCode = WorkOrderInfo.result.OrderCode;
            testLog.nodeCode = CurStationInfo.Code;
            testLog.sn = Sn;
            testLog.ptVersion = SoftwareInfo.SftVersion;
            testLog.tokenId = tokenInfo.result.Id;
            #region 工位校验
            // Runs only for order-based tokens with StationCheck on. A null reply is reported as a
            // network problem. success with result true means the SN already passed and stops
            // here; result false continues to the reset. success false shows the cloud's errorMsg.
            if (this.tokenInfo.ShowOrderMsg && this._setModel.StationCheck)
            {
                dynamic param = new ExpandoObject();
                param.sn = Sn;
                param.nodeCode = CurStationInfo.Code;

                CheckkStationRsp checkStationRsp = CalrebexCloudHelp.CallRemoteInterface<dynamic, CheckkStationRsp>(param, "s.pt.dev.check.node.isPassed", "2.0");
                if (checkStationRsp == null)
                {
                    this.logInfo.Message = EvriVan.Help.Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                    this.logInfo.Result = false;
                    Log.Log.SetInfo(this.logInfo);
                    this.setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, Style.BackgroundColor.RedColor);
                    return false;
                }
                if (checkStationRsp.success == true)
                {
                    if (checkStationRsp.result == true)
                    {
                        this.logInfo.Message = "SN的过站状态:已过站";
                        this.logInfo.Result = false;
                        Log.Log.SetInfo(this.logInfo);
                        this.setContent("当前SN的过站状态：已过站", -1, Style.BackgroundColor.RedColor);
                        return false;
                    }
                    else
                    {
                        this.logInfo.Message = "SN的过站状态:未过站";
                        this.logInfo.Result = false;
                        Log.Log.SetInfo(this.logInfo);
                        this.setContent("获取SN的过站状态：未过站", -1, Style.BackgroundColor.DarkOrangeColor);
                    }
                }
                else
                {
                    this.setContent(checkStationRsp.errorMsg, 0, Style.BackgroundColor.RedColor);
                    return false;
                }
            }

            #endregion

            #region 工位重置
            {
                // The station reset runs for every token type, including when the check above was
                // skipped, and its success decides the method's result.
                dynamic param = new ExpandoObject();
                param.sn = Sn;
                param.stationCode = CurStationInfo.Code;
                param.orderCode = WorkOrderInfo.result.OrderCode;

                // Stored in the field whatever it reports, so later calls see this reply. A null
                // reply leaves the field null, which the order-based calls in Authorize and
                // DoubleCheck cannot use.
                this.nodeResetModelRsp = CalrebexCloudHelp.CallRemoteInterface<dynamic, NodeResetModelRsp>(param, "s.pt.dev.production.station.reset");
                if (nodeResetModelRsp == null)
                {
                    this.logInfo.Message = "工位重置" + EvriVan.Help.Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                    this.logInfo.Result = false;
                    Log.Log.SetInfo(this.logInfo);
                    this.setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_StationResetFailed") + EvriVan.Help.Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, Style.BackgroundColor.RedColor);
                    return false;
                }
                // A successful reset shows its message with the bar at 0, ready for the next
                // phase.
                if (nodeResetModelRsp.success == true)
                {
                    this.setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_StationResetSuccess"), 0, Style.BackgroundColor.DarkOrangeColor);
                    return true;
                }
                else
                {
                    this.setContent(nodeResetModelRsp.errorMsg, 0, Style.BackgroundColor.RedColor);
                    return false;
                }
            }
            #endregion
            #endregion
        }
        #endregion

        #region 二次检测    
        /// <summary>
        /// nb二次检测
        /// 去掉叠板
        /// </summary>
        /// <returns></returns>
        public override bool DoubleCheck(ref string ErrorMsg)
        {
            // Repeat check of an authorized module. It does a ResetModel with no tooling-board
            // power cycle, then runs test mode, fingerprint, the optional hardware tests, the
            // configuration and country-code read-back, and the cloud check under the .check
            // service names. Progress runs from 0 through 0.1–0.5 to 0.85.
            wiFiComServer = BurnAuthorizeUc.ComServer as WiFiComServer;
            setContent(Help.Function.GetThemeDictionarytostring("Lang_TheTwoTestReady"), 0, Style.BackgroundColor.DarkOrangeColor);
            //模块重启
            Help.Function.ResetModel<WiFiComServer>(wiFiComServer);

            // Created stopped; timing begins at the sw.Start() after the buffer is cleared.
            Stopwatch sw = new Stopwatch();//计时器
            wiFiAuthorizeBll.wiFiComServer = wiFiComServer;

            // Same start-and-clear sequence as Authorize: the whole check runs inside this branch,
            // and a failed start goes to the else branch below.
            if (wiFiComServer != null && wiFiComServer.Start())
            {
                wiFiComServer.ConnectEntity.ClearBuffer();
                sw.Start();
                #region 进入产测模式
                EnterTestModeRsp rsp = new EnterTestModeRsp();
                if (!wiFiAuthorizeBll.SwitchTestMode(ref rsp, 250))
                {
                    var TestItem = new TestItemRecord
                    {
                        Item = "进入产测模式",
                        UsedTime = testtimestop(sw, 2000, 15000, Help.Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                        Result = TestItemResult.Unqualified
                    };
                    setContent(Help.Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, Style.BackgroundColor.RedColor);
                    record.ItemRecords.Add(TestItem);
                    ErrorMsg = Help.Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest");
                    return false;
                }
                var TestItem1 = new TestItemRecord
                {
                    UsedTime = testtimestop(sw, 2000, 15000, Help.Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                    
                    Result = TestItemResult.Qualified
                };

                setContent(Help.Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccessfully"), -1, Style.BackgroundColor.DarkOrangeColor);
                TestItem1.Item = "进入产测模式";
                record.ItemRecords.Add(TestItem1);
                #endregion                
                #region 固件指纹匹配
                GetMasterFirmwareFingerRsp getMasterFirmwareFinger = new GetMasterFirmwareFingerRsp();
                sw.Start();
                if (!wiFiAuthorizeBll.FirmwareFingerprint(ref getMasterFirmwareFinger, true))
                {
                    var TestItem2 = new TestItemRecord
                    {
                        Item = "获取固件指纹",
                        UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint")),
                        Result = TestItemResult.Unqualified
                    };
                    setContent(Help.Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed"), -1, Style.BackgroundColor.RedColor);
                    record.ItemRecords.Add(TestItem2);
                    ErrorMsg = Help.Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed");
                    return false;
                }
                var TestItem3 = new TestItemRecord
                {
                    Item = "获取固件指纹",
                    UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint")),
                    Result = TestItemResult.Qualified
                };
                setContent(Help.Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintFatchSuccessful"), 0.1, Style.BackgroundColor.DarkOrangeColor);
                record.ItemRecords.Add(TestItem3);
                #endregion

                //2021-07-24对于非产测模式(无工单检测)确定还是需要测试Gpio，因为发现了Gpio问题没有测试出来就生成授权信息会吃掉授权码，所以该为无工单Gpio测试也有。
                if (!tokenInfo.ShowOrderMsg || (this._setModel.NewPlatformName?.FirstOrDefault(p => p.Name == "DoubleCheck" && p.Test == false)) == null)//新平台同步屏蔽
                {
                    // Same filter as in Authorize, but keyed on the platform entry named
                    // "DoubleCheck", so the two phases can be switched separately.
                    if (_setModel.GpioTest)
                    {
                        if (!GPIOTest(0.2, rsp))
                        {
                            return false;
                        }

                    }
                    //SIM卡检测
                    if (_setModel.IsSIMCardDetection)
                    {
                        if (!SIMCardDetectionTest(0.3))
                        {
                            return false;
                        }
                    }
                    if (_setModel.IsPSMTest)
                    {
                        if (!NBPSMTest(0.4))
                        {
                            return false;
                        }
                    }
                    if (_setModel.NB_USB)
                    {
                        if (!BoolTest_USB(0.5))
                        {
                            return false;
                        }
                    }

                }



                ConfigInfoReqAndRsp dtuRsp = new ConfigInfoReqAndRsp();
                sw.Start();
                if (!wiFiAuthorizeBll.GetConfig(ref dtuRsp))
                {
                    var item = new TestItemRecord
                    {
                        Item = "读取配置信息",
                        UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation")),
                        Result = TestItemResult.Unqualified
                    };
                    setContent(Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed"), -1, Style.BackgroundColor.RedColor);
                    record.ItemRecords.Add(item);
                    ErrorMsg = Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed");
                    return false;
                }
                var item1 = new TestItemRecord
                {
                    Item = "读取配置信息",
                    UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation")),
                    Result = TestItemResult.Qualified
                };
                setContent(Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationSuccess"), 0.85, Style.BackgroundColor.DarkOrangeColor);
                record.ItemRecords.Add(item1);
                #region 读取国家码
                // Reads the country code back when the token has one, taking it from tokenInfo
                // directly rather than from a request object; the record item's Data carries that
                // code.
                if (!string.IsNullOrEmpty(tokenInfo.result.CountryCode))
                {
                    sw.Start();
                    if (!wiFiAuthorizeBll.GetCountryCode())
                    {
                        var countrycodeItem = new TestItemRecord
                        {
                            Item = "读取国家码",
                            UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetCountryCode")),
                            Result = TestItemResult.Unqualified
                        };
                        record.ItemRecords.Add(countrycodeItem);
                        setContent(Help.Function.GetThemeDictionarytostring("Lang_GetCountryCodeFailed"), -1, Style.BackgroundColor.RedColor);
                        ErrorMsg = Help.Function.GetThemeDictionarytostring("Lang_GetCountryCodeFailed");
                        return false;
                    }
                    var countrycodeItem1 = new TestItemRecord
                    {
                        Item = "读取国家码",
                        UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetCountryCode")),
                        Result = TestItemResult.Qualified,
                        Data = tokenInfo?.result?.CountryCode
                    };
                    record.ItemRecords.Add(countrycodeItem1);
                    setContent(Help.Function.GetThemeDictionarytostring("Lang_GetCountryCodeSuccess"), 0.85, Style.BackgroundColor.DarkOrangeColor);
                }
                #endregion

                #region 云端交互获取生产机测
                if (tokenInfo.ShowOrderMsg)
                {
                    sw.Start();
                    // The same call as in Authorize, but the service name ends in .check instead
                    // of .validate. It uses the first and only test-mode reply of this run.
                    if (!wiFiAuthorizeBll.CloudCheck(rsp, dtuRsp, new GetMacAndMuidRsp(), Sn, nodeResetModelRsp.result.requestId, CurStationInfo.Code, "s.pt.dev.production.auth.check"))
                    {
                        var item5 = new TestItemRecord
                        {
                            Item = "校验服务信息",
                            UsedTime = testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation")),
                            Result = TestItemResult.Unqualified
                        };
                        record.ItemRecords.Add(item5);
                        return false;
                    }

                    var item6 = new TestItemRecord
                    {
                        Item = "校验服务信息",
                        UsedTime = testtimestop(sw, 1000, 2000, Help.Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation")),
                        Result = TestItemResult.Qualified
                    };
                    record.ItemRecords.Add(item6);

                   
                }
                else
                {
                    // The token-only branch records neither timing nor an item and leaves ErrorMsg
                    // unset on failure.
                    if (!wiFiAuthorizeBll.TokenCloudCheck(rsp, dtuRsp, new GetMacAndMuidRsp(), Sn, "s.pt.dev.production.token.auth.check"))
                    {
                        return false;
                    }
                }
                #endregion

            }
            #region 串口启动失败
            else
            {
                logInfo.Message = "串口启动失败";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                setContent("串口启动失败", -1, Style.BackgroundColor.RedColor);
                ErrorMsg = "串口启动失败";
                return false;
            }
            #endregion

            return true;
        }
        #endregion

        #region 烧录
        /// <summary>
        /// 烧录
        /// </summary>
        /// <returns></returns>
        public override bool Do_download()
        {
            // Burns firmware through the burn library. It resets the module, releases the serial
            // server, selects a chip-specific burn method by attribute and records one timed item.
            // A plain burn, PreBurn and PanelBurn all come through here.
            wiFiComServer = BurnAuthorizeUc.ComServer as WiFiComServer;
            wiFiAuthorizeBll.wiFiComServer = wiFiComServer;
            Stopwatch sw = new Stopwatch();//计时器
            // This first timing covers the power-on step; testtimestop resets the watch before the
            // burn.
            sw.Start();

            if (!ResetModule())
            {
                var testitem = new TestItemRecord
                {
                    Item = "模组重新上电",
                    UsedTime = testtimestop(sw, 2000, 10000, Help.Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain")),
                    Result = TestItemResult.Unqualified
                };
                record.ItemRecords.Add(testitem);
                return false;
            }
            var testitem1 = new TestItemRecord
            {
                Item = "模组重新上电",
                UsedTime = testtimestop(sw, 2000, 10000, Help.Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain")),
                Result = TestItemResult.Qualified
            };
            record.ItemRecords.Add(testitem1);
            // Clears leftover input and stops the server when its port is open, so the burner can
            // open the same serial port by PortName; Windows serial ports admit only one open
            // handle.
            wiFiComServer?.ConnectEntity.ClearBuffer();
            if (wiFiComServer != null && wiFiComServer.ConnectEntity.IsOpen)
            {
                wiFiComServer.Stop();
            }
            setContent(Help.Function.GetThemeDictionarytostring("Lang_BrunReady"), 0, Style.BackgroundColor.DarkOrangeColor);
            // Started here and again before Burn_public. Start on a running Stopwatch has no
            // effect, so the burn time also includes setting up the burner and the firmware list.
            sw.Start();


            Calrebex.BurnCollection.BurnCollection burn = new Calrebex.BurnCollection.BurnCollection();
            // The burner's events drive the UI: messages go to the status text, and progress goes
            // to the bar through BurnProgress.
            burn.BurnMessageEvent += BurnMessage;
            burn.BurnProgressEvent += BurnProgress;

            IList<FirmwareInfoModel> firmwareInfoModels = new List<FirmwareInfoModel>();
            // A single firmware entry, taken from the token's FirmwarePath, with the format flag
            // set by PreBurn.
            firmwareInfoModels.Add(new FirmwareInfoModel
            {
                FilePath = tokenInfo.FirmwarePath, IsNeedFormat = _IsNeedFormat
            });

            // Directory of the running assembly, passed to the selected burn method as path.
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            sw.Start();
            // Burn_public picks the burn method by chip name; it also returns false when no method
            // matches.
            bool flag = Burn_public(burn, firmwareInfoModels, path);            

            var testitem2 = new TestItemRecord();
            if (_IsNeedFormat)
            {
                testitem2.Item = "预烧录固件";
            }
            else
            {
                testitem2.Item = "烧录固件";
            }

            _IsNeedFormat = false;
            // The item is added before its fields are set. The list holds the same object, so the
            // UsedTime and Result assigned next still show up in record.
            record.ItemRecords.Add(testitem2);
            testitem2.UsedTime = testtimestop(sw, 10000, 15000, "烧录固件");
            testitem2.Result = flag ? TestItemResult.Qualified : TestItemResult.Unqualified;

            return flag;
        }

        /// <summary>
        /// Sets the format flag for one Do_download, which clears it after burning and records the
        /// item under the pre-burn name.
        /// </summary>
        public bool PreBurn()
        {
            _IsNeedFormat = true;

            return Do_download();
        }

        /// <summary>
        /// 公共方法
        /// </summary>
        /// <param name="burn"></param>
        /// <param name="firmwareList"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool Burn_public(Calrebex.BurnCollection.BurnCollection burn, IList<FirmwareInfoModel> firmwareList, string path)
        {
            // Scans this type's public instance methods for PrepareBurnAttribute and invokes each
            // one whose FunName equals tokenInfo.result.ModuleModelChip, passing (burn,
            // firmwareList, path). Example: "EC616" runs only Burn_EigenCOMMBurn; "MTK2625" runs
            // only Burn_MTK_MT2625 and not the DPA or SC methods, because the match is exact. With
            // no match burnSuc stays false.
            bool burnSuc = false;
            // GetType() returns the runtime type, so public tagged methods declared on a derived
            // type are found as well.
            MethodInfo[] methodsInfo = this.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance);
            foreach (var methodInfo in methodsInfo)
            {
                var obj = methodInfo.GetCustomAttributes(typeof(PrepareBurnAttribute), true);
                if (obj.Any())
                {
                    // Only the first attribute on a method is consulted. A method whose FunName
                    // differs from the chip name is skipped without being called.
                    if ((obj[0] as PrepareBurnAttribute)?.FunName != tokenInfo.result.ModuleModelChip)
                        continue;
                    // A tagged method must take these three parameters and return bool, or Invoke
                    // or the unboxing cast throws. Exceptions raised inside it arrive wrapped in
                    // TargetInvocationException.
                    burnSuc = (bool)methodInfo.Invoke(this, new object[] { burn, firmwareList, path });
                    // Stops at the first failing match; when several methods match, all of them
                    // must succeed.
                    if (!burnSuc)
                        return burnSuc;
                }
            }
            return burnSuc;
        }

        /// <summary>
        /// MTK烧录
        /// </summary>
        /// <param name="burn"></param>
        /// <param name="firmwareList"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        [PrepareBurn("MTK2625SC")]
        public bool Burn_MTK_MT2625SC(Calrebex.BurnCollection.BurnCollection burn, IList<FirmwareInfoModel> firmwareList, string path)
        {
            BurnResultModel burnResult;
            // The chip type given to the burner comes from the attribute and not from the method
            // name. This method is selected by "MTK2625SC" and burns with MTK2625SC.
            bool burnSuc = burn.Mtk2625Burn(MtkChipType.MTK2625SC, PortName, firmwareList, path, out burnResult);

            // On failure, the burner's Message goes to the BLL's error info with a fixed error
            // code, and MessageDetail goes to the local log. GetErrorMsgInfo exposes the former to
            // callers.
            if (!burnSuc)
            {
                wiFiAuthorizeBll.errorMsgInfo.Msg = burnResult.Message;
                wiFiAuthorizeBll.errorMsgInfo.ErrorCode = "110521";
                this.logInfo.Message = "烧录失败：" + burnResult.MessageDetail;
                this.logInfo.Result = false;
                Log.Log.SetInfo(this.logInfo);
            }
            return burnSuc;
        }
        /// <summary>
        /// MTK烧录
        /// </summary>
        /// <param name="burn"></param>
        /// <param name="firmwareList"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        [PrepareBurn("MT2625DPA")]
        public bool Burn_MTK_MT2625DPA(Calrebex.BurnCollection.BurnCollection burn, IList<FirmwareInfoModel> firmwareList, string path)
        {
            BurnResultModel burnResult;
            // Selected by "MT2625DPA", burns with MtkChipType.MTK2625DPA.
            bool burnSuc = burn.Mtk2625Burn(MtkChipType.MTK2625DPA, PortName, firmwareList, path, out burnResult);

            // Same failure handling as the MTK2625SC method.
            if (!burnSuc)
            {
                wiFiAuthorizeBll.errorMsgInfo.Msg = burnResult.Message;
                wiFiAuthorizeBll.errorMsgInfo.ErrorCode = "110521";
                this.logInfo.Message = "烧录失败：" + burnResult.MessageDetail;
                this.logInfo.Result = false;
                Log.Log.SetInfo(this.logInfo);
            }
            return burnSuc;
        }

        /// <summary>
        /// MTK烧录
        /// </summary>
        /// <param name="burn"></param>
        /// <param name="firmwareList"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        [PrepareBurn("MTK2625")]
        public bool Burn_MTK_MT2625(Calrebex.BurnCollection.BurnCollection burn, IList<FirmwareInfoModel> firmwareList, string path)
        {
            BurnResultModel burnResult;
            // Selected by "MTK2625", burns with MtkChipType.MTK2625.
            bool burnSuc = burn.Mtk2625Burn(MtkChipType.MTK2625, PortName, firmwareList, path, out burnResult);

            if (!burnSuc)
            {
                wiFiAuthorizeBll.errorMsgInfo.Msg = burnResult.Message;
                wiFiAuthorizeBll.errorMsgInfo.ErrorCode = "110521";
                this.logInfo.Message = "烧录失败：" + burnResult.MessageDetail;
                this.logInfo.Result = false;
                Log.Log.SetInfo(this.logInfo);
            }
            return burnSuc;
        }

        /// <summary>
        /// 烧录
        /// </summary>
        /// <returns></returns>
        [PrepareBurn("EC616")]
        public bool Burn_EigenCOMMBurn(Calrebex.BurnCollection.BurnCollection burn, IList<FirmwareInfoModel> firmwareList, string path)
        {
            BurnResultModel burnResult;
            // BurnBaudRate is a string setting parsed with int.Parse. A non-numeric or empty value
            // throws FormatException and null throws ArgumentNullException, before burning starts.
            bool burnSuc = burn.EigenCOMMBurn(PortName, int.Parse(_setModel.BurnBaudRate), firmwareList, path, out burnResult);
            if (!burnSuc)
            {
                wiFiAuthorizeBll.errorMsgInfo.Msg = burnResult.Message;
                wiFiAuthorizeBll.errorMsgInfo.ErrorCode = "110521";
                this.logInfo.Message = "烧录失败：" + burnResult.MessageDetail;
                this.logInfo.Result = false;
                Log.Log.SetInfo(this.logInfo);
            }
            return burnSuc;
        }
        /// <summary>
        /// 烧录
        /// </summary>
        /// <returns></returns>
        [PrepareBurn("XY1100")]
        public bool Burn_XinYiBurn(Calrebex.BurnCollection.BurnCollection burn, IList<FirmwareInfoModel> firmwareList, string path)
        {
            BurnResultModel burnResult;
            // Same baud-rate parsing and failure handling as the EC616 method.
            bool burnSuc = burn.XinYiBurn(PortName, int.Parse(_setModel.BurnBaudRate), firmwareList, path, out burnResult);
            if (!burnSuc)
            {
                wiFiAuthorizeBll.errorMsgInfo.Msg = burnResult.Message;
                wiFiAuthorizeBll.errorMsgInfo.ErrorCode = "110521";
                this.logInfo.Message = "烧录失败：" + burnResult.MessageDetail;
                this.logInfo.Result = false;
                Log.Log.SetInfo(this.logInfo);
            }
            return burnSuc;
        }

        private void BurnMessage(object ob, MessageEventArgs e)
        {

            // Burner messages are shown in the neutral colour with -1 as the progress value.
            this.setContent(e.Message, -1, Style.BackgroundColor.DarkOrangeColor);
        }

        private void BurnProgress(object sender, ProgressEventArgs e)
        {
            //重载仅用来展示进度
            var value = (double)e.Progress / 200;
            // Casting before dividing avoids integer division: a progress of 100 becomes 0.5 and
            // 50 becomes 0.25, while 1 becomes 0.005 instead of 0.
            this.setContent("", value, Style.BackgroundColor.DarkOrangeColor);
        }
        #endregion

        public override ErrorMsgInfoModel GetErrorMsgInfo()
        {
            // Returns null only when the BLL is null. Otherwise it returns the object that the
            // burn methods and TestLogToCloud fill.
            return wiFiAuthorizeBll?.errorMsgInfo;
        }

        /// <summary>
        /// Commits this SN's station status to the cloud. The null-conditionals let the call go out
        /// with null station code, requestId or order code instead of throwing. On success, though,
        /// WorkOrderInfo.result is written directly, so a work order must be present.
        /// </summary>
        public override bool Stationstatus(EnumStationStatus enumStation)
        {
            dynamic param = new ExpandoObject();
            param.sn = Sn;
            param.stationCode = CurStationInfo?.Code;
            param.requestId = nodeResetModelRsp?.result?.requestId;
            param.status = (int)enumStation;
            param.orderCode = WorkOrderInfo?.result?.OrderCode;
            StationStatusCommitRsp stationsStatusCommitRsp = Help.CalrebexCloudHelp.CallRemoteInterface<dynamic, StationStatusCommitRsp>(param, "s.pt.dev.production.station.status.commit");
            if (stationsStatusCommitRsp == null)
            {
                logInfo.Message = "工位更新失败:云端返回null";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, Style.BackgroundColor.RedColor);
                return false;
            }
            if (stationsStatusCommitRsp.success == true)
            {
                //成功
                logInfo.Message = "工位更新成功";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);

                // The cloud's result becomes PassAmount through ToString; a result of 42 becomes
                // "42". The updated work order is then rebroadcast under "WorkOrderInfo".
                WorkOrderInfo.result.PassAmount = stationsStatusCommitRsp.result.ToString();
                Messenger.Default.Send(WorkOrderInfo, "WorkOrderInfo");
                return true;
            }
            else
            {
                logInfo.Message = "工位更新失败" + stationsStatusCommitRsp.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_StationUpdateFailed"), -1, Style.BackgroundColor.RedColor);
                return false;
            }

        }

        /// <summary>
        /// Hardware-only test: reset, serial start, test mode, then the enabled GPIO, SIM, PSM and
        /// USB tests at progress 0.2, 0.4, 0.5 and 0.8. No token, NewPlatformName filter or cloud
        /// call is involved.
        /// </summary>
        public override bool Test()
        {
            wiFiComServer = BurnAuthorizeUc.ComServer as WiFiComServer;
            setContent(Help.Function.GetThemeDictionarytostring("Lang_TheTwoTestReady"), 0, Style.BackgroundColor.DarkOrangeColor);
            //模块重启
            Help.Function.ResetModel<WiFiComServer>(wiFiComServer);

            Stopwatch sw = new Stopwatch();//计时器
            wiFiAuthorizeBll.wiFiComServer = wiFiComServer;

            if (wiFiComServer != null && wiFiComServer.Start())
            {
                wiFiComServer.ConnectEntity.ClearBuffer();
                sw.Start();
                #region 进入产测模式
                EnterTestModeRsp rsp = new EnterTestModeRsp();
                if (!wiFiAuthorizeBll.SwitchTestMode(ref rsp, 250))
                {
                    var TestItem = new TestItemRecord
                    {
                        Item = "进入产测模式",
                        UsedTime = testtimestop(sw, 2000, 15000, Help.Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                        Result = TestItemResult.Unqualified
                    };
                    setContent(Help.Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, Style.BackgroundColor.RedColor);

                   
                    record.ItemRecords.Add(TestItem);
                    return false;
                }
                var TestItem1 = new TestItemRecord
                {
                    UsedTime = testtimestop(sw, 2000, 15000, Help.Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                    Result = TestItemResult.Qualified
                };
                setContent(Help.Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccessfully"), -1, Style.BackgroundColor.DarkOrangeColor);
                TestItem1.Item = "进入产测模式";
                record.ItemRecords.Add(TestItem1);
                #endregion

                if (_setModel.GpioTest)
                {
                    if (!GPIOTest(0.2, rsp))
                    {
                        return false;
                    }


                }

                //SIM卡检测
                if (_setModel.IsSIMCardDetection)
                {
                    if (!SIMCardDetectionTest(0.4))
                    {
                        return false;
                    }
                }
                if (_setModel.IsPSMTest)
                {
                    if (!NBPSMTest(0.5))
                    {
                        return false;
                    }
                }
                if (_setModel.NB_USB)
                {
                    if (!BoolTest_USB(0.8))
                    {
                        return false;
                    }
                }
            }
            #region 串口启动失败
            else
            {
                logInfo.Message = "串口启动失败";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                setContent("串口启动失败", -1, Style.BackgroundColor.RedColor);
                return false;
            }
            #endregion
            return true;

        }

        public override bool TestLogToCloud(EnumStationStatus enumStation)
        {
            // 2021-01-18：更新错误码。
            testLog.failureCode = wiFiAuthorizeBll.ErrorCode;
            // The status enum is sent as its integer value.
            testLog.testResult = (int)enumStation;
            #region 日志相关
            // For bizType "itest" the testResultData already set is kept; otherwise the whole
            // record list is serialized with Json.NET.
            if (this.testLog.bizType != "itest")
            {
                this.testLog.testResultData = Newtonsoft.Json.JsonConvert.SerializeObject(record);
            }            
            testlogRsp testlogRsp = Help.CalrebexCloudHelp.CallRemoteInterface<IProductionTestLogAtopServiceModle, testlogRsp>(this.testLog, "s.pt.production.log.test.add", "3.0");                       
            // bizType is cleared right after the upload, whatever the outcome, so the next upload
            // serializes record again unless bizType is set anew.
            this.testLog.bizType = "";
            if (testlogRsp == null)
            {
                logInfo.Message = "日志上传失败:云端返回null";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, Style.BackgroundColor.RedColor);
                return false;
            }
            if (testlogRsp.success == true)
            {
                //成功
                logInfo.Message = "日志上传成功";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                return true;
            }
            else
            {
                logInfo.Message = "日志上传失败";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                // The cloud's error message is passed on through the BLL's error info, where
                // GetErrorMsgInfo exposes it.
                wiFiAuthorizeBll.errorMsgInfo.Msg = testlogRsp.errorMsg;
                setContent("日志上传失败", -1, Style.BackgroundColor.RedColor);
                return false;
            }
            #endregion
        }

        /// <summary>
        /// Stops the watch, builds a TestTimeModel from the elapsed time and the given standard and
        /// longest limits, and queues it for the UC's TestTimemodel list. It then resets the watch
        /// and returns the elapsed milliseconds, which callers store as UsedTime.
        /// </summary>
        public int testtimestop(Stopwatch sw, int StandardTime, int LongestTime, string testName)
        {
            sw.Stop();
            TestTimeModel Test = new TestTimeModel();
            // The cast truncates toward zero: 1234.9 ms becomes 1234. It would overflow only after
            // about 24.8 days.
            Test.TestTime = (int)sw.Elapsed.TotalMilliseconds;
            Test.StandardTime = StandardTime;
            Test.LongestTime = LongestTime;

            Test.TestName = testName;

            // A pool thread installs a DispatcherSynchronizationContext for Application.Current's
            // dispatcher and posts the Add to it. The list is therefore changed on the UI thread,
            // and this method does not wait, so the entry may appear after it returns.
            ThreadPool.QueueUserWorkItem((a) =>
            {
                SynchronizationContext.SetSynchronizationContext(
                    new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    BurnAuthorizeUc.TestTimemodel.Add(Test);
                }, null);
            });
            // Reset zeroes the elapsed time and leaves the watch stopped, which is why each step
            // calls Start again.
            sw.Reset();   // 归零                   

            return Test.TestTime;
        }

        /// <summary>
        /// 模块信息比对
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public override int GetStackedBoard(ref string msg)
        {
            // Returns 0 when CheckStackedBoardInfo accepts Id, Sn and macFrommodule, and 1 when it
            // does not; the initial -1 is replaced in both branches. msg is filled by the check
            // and stored as the record item's Data either way.
            int flag = -1;
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // Both branches add one record item and show their result at progress 0.85; the
            // failure branch then shows a second red message with -1.
            if (Function.CheckStackedBoardInfo(Id, Sn, macFrommodule, ref msg))
            {
                flag = 0;
                var StackBoardItem = new TestItemRecord
                {
                    Item = "叠板检测",
                    UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_CheckStackedBoard")),
                    Result = TestItemResult.Qualified,
                    Data = msg
                };
                record.ItemRecords.Add(StackBoardItem);

                setContent(Help.Function.GetThemeDictionarytostring("Lang_CheckStackedBoardSuccess"), 0.85, Style.BackgroundColor.DarkOrangeColor);
            }
            else
            {
                var StackBoardItem = new TestItemRecord
                {
                    Item = "叠板检测",
                    UsedTime = testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_CheckStackedBoard")),
                    Result = TestItemResult.Unqualified,
                    Data = msg
                };
                setContent(Help.Function.GetThemeDictionarytostring("Lang_CheckStackedBoardFail"), 0.85, Style.BackgroundColor.RedColor);
                record.ItemRecords.Add(StackBoardItem);
                flag = 1;
                setContent("叠板风险,请停线处理", -1, Style.BackgroundColor.RedColor);
            }


            return flag;
        }

        /// <summary>
        /// 联合工站检测：模组配置里的授权key以本通道Id开头（同WiFi）
        /// </summary>
        public override bool JointStationCheck()
        {
            // Re-reads the server and hands it to the BLL, then clears the buffer and resets the
            // module before entering test mode.
            wiFiComServer = BurnAuthorizeUc.ComServer as WiFiComServer;
            wiFiAuthorizeBll.wiFiComServer = wiFiComServer;
            wiFiComServer?.ConnectEntity.ClearBuffer();
            Help.Function.ResetModel(wiFiComServer);
            EnterTestModeRsp enterRsp = new EnterTestModeRsp();
            // The return value is not checked; the configuration read that follows decides the
            // outcome.
            wiFiAuthorizeBll.SwitchTestMode(ref enterRsp, 120);
            var configInfoReqAndRsp = new ConfigInfoReqAndRsp();
            if (!wiFiAuthorizeBll.GetConfig(ref configInfoReqAndRsp))
            {
                setContent.Invoke(Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed"), -1, Style.BackgroundColor.RedColor);
                return false;
            }
            setContent.Invoke(Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationSuccess"), 0.85, Style.BackgroundColor.DarkOrangeColor);
            // True only when the module's Auzkey is non-null and starts with this instance's Id.
            // Example: Id "A1" with Auzkey "A1xyz" passes, and "B1xyz" fails.
            return configInfoReqAndRsp.Auzkey != null && configInfoReqAndRsp.Auzkey.StartsWith(this.Id);
        }

        /// <summary>
        /// 替换检测：查SN替换表，读模组MAC与配置，加替换记录并云端检测（同WiFi）
        /// </summary>
        public override bool ReplacementInfoCheck()
        {
            // Re-reads the server and hands it to the BLL. replacementSnGetInfo stays as
            // constructed when SN checking is off, and its data is tested again further down.
            wiFiComServer = BurnAuthorizeUc.ComServer as WiFiComServer;
            wiFiAuthorizeBll.wiFiComServer = wiFiComServer;
            ReplacementSnGetRsp replacementSnGetInfo = new ReplacementSnGetRsp();
            // With CheckSN, the cloud replacement table is consulted first. An empty SN fails, a
            // failed query fails, and a record with status 1 ends the check with true without
            // touching the module.
            if (_setModel.CheckSN)
            {
                if (string.IsNullOrEmpty(this.Sn))
                {
                    setContent.Invoke(Help.Function.GetThemeDictionarytostring("Lang_SnIsEmpty"), 0, Style.BackgroundColor.RedColor);
                    return false;
                }
                if (!wiFiAuthorizeBll.ReplacementSnGet(this.Sn, tokenInfo.result.Id, ref replacementSnGetInfo))
                {
                    return false;
                }
                if (replacementSnGetInfo.data != null && replacementSnGetInfo.data.status == 1)
                {
                    return true;
                }
            }
            // From here the module itself is read: reset, serial start, test mode, MAC and
            // configuration, each timed.
            Help.Function.ResetModel(wiFiComServer);
            if (wiFiComServer == null || !wiFiComServer.Start())
            {
                logInfo.Message = "串口启动失败";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                setContent.Invoke("串口启动失败", -1, Style.BackgroundColor.RedColor);
                return false;
            }
            Stopwatch sw = new Stopwatch();
            sw.Start();
            EnterTestModeRsp enterRsp = new EnterTestModeRsp();
            if (!wiFiAuthorizeBll.SwitchTestMode(ref enterRsp, 250))
            {
                // The 2 * 1000 and 15 * 1000 limits are 2 s and 15 s, the same as for the first
                // test-mode entry in Authorize.
                testtimestop(sw, 2 * 1000, 15 * 1000, Help.Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                setContent.Invoke(Help.Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, Style.BackgroundColor.RedColor);
                return false;
            }
            testtimestop(sw, 2 * 1000, 15 * 1000, Help.Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
            var mac = new GetMacAndMuidRsp();
            sw.Start();
            if (!wiFiAuthorizeBll.GetMacAndMuid(ref mac))
            {
                testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetMac"));
                setContent.Invoke(Help.Function.GetThemeDictionarytostring("Lang_GetMacFailed"), -1, Style.BackgroundColor.RedColor);
                return false;
            }
            testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetMac"));
            var configInfoReqAndRsp = new ConfigInfoReqAndRsp();
            sw.Start();
            if (!wiFiAuthorizeBll.GetConfigReplacementInfoCheck(ref configInfoReqAndRsp))
            {
                testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation"));
                setContent.Invoke(Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed"), -1, Style.BackgroundColor.RedColor);
                return false;
            }
            testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation"));
            if (!_setModel.CheckSN)
            {
                // 不按SN检测时，用模组身份（协议版本3以下为产品序号+MAC，否则uuid）查已绑定的SN
                var querySnByUuidRsp = new QuerySnByUuidRsp();
                if (!wiFiAuthorizeBll.ReplacementSnGetNew(enterRsp.ProtocolVersion < 3 ? configInfoReqAndRsp.Prod_idx + mac.Mac : configInfoReqAndRsp.Uuid, ref querySnByUuidRsp))
                {
                    return false;
                }
                // Sn is replaced by the SN bound to the module's identity. It becomes null when
                // the reply has no Result, and that null is then used by the add and the check
                // below.
                this.Sn = querySnByUuidRsp.Result?.Sn;
            }
            // A replacement record is added when SN checking is off, or when it is on but the
            // table had no record for this SN. With a record whose status is not 1, the add is
            // skipped and only the check runs.
            if (!_setModel.CheckSN || replacementSnGetInfo.data == null)
            {
                sw.Start();
                bool added = wiFiAuthorizeBll.ReplacementSnAdd(this.Sn, tokenInfo.result.Id);
                testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_TokenReplacementAdd"));
                if (!added)
                {
                    return false;
                }
            }
            sw.Start();
            // The final check uses the test-mode reply, the module MAC, the SN (looked up when
            // CheckSN is off), the configuration and the token id; its result is the method's
            // result.
            bool check = wiFiAuthorizeBll.ReplacementCheck(enterRsp, mac.Mac, this.Sn, configInfoReqAndRsp, tokenInfo.result.Id);
            testtimestop(sw, 1000, 3000, Help.Function.GetThemeDictionarytostring("Lang_TokenReplacementCheck"));
            return check;
        }

        /// <summary>
        /// 独立授权：004不受理nbIot令牌，NB不支持
        /// </summary>
        public override bool IndependentAuthorize()
        {
            // Throws on every call; NB modules have to go through Authorize and DoubleCheck
            // instead.
            throw new NotSupportedException();
        }

        /// <summary>
        /// 独立授权二次检测：NB不支持
        /// </summary>
        public override bool IndependentDoubleCheck()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 拼板烧录：NB模组按芯片经烧录库烧录（同Do_download）
        /// </summary>
        public override bool PanelBurn()
        {
            // Same path as a plain Do_download, with the format flag off because only PreBurn sets
            // it.
            return Do_download();
        }
    }



}
