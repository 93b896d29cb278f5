/*
 * Prepares a WiFi module for burning and authorization, then checks the device's SN against cloud
 * services before burning starts. The constructor connects a shared WiFi communication server, a
 * `WiFiAuthorizeBLL` and one shared log record, and registers messenger handlers that cache the
 * token and work order info. `CheckSn` needs `_setModel`, `CurStationInfo`, `Sn` and both cached
 * messages to be set before it runs. It may reset the module into test mode, fills `testLog`, may
 * check whether the SN already passed the station, fetches the cloud test log, and resets the
 * station.
 */
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using EvriVan.BLL;
using EvriVan.Common;
using EvriVan.Help;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Style;
using EvriVan.UC;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Calrebex.Module.ProtocolServer.WiFiCom;

namespace EvriVan.ModuleType.WiFi
{
    public partial class NewWiFiBurnAuthorize : BurnAuthorize
    {
        /// <summary>
        /// Assigned only by the "BllWorkOrderInfo" messenger handler. `CheckSn` reads its
        /// `result.OrderCode`.
        /// </summary>
        WorkOrderInfoModel WorkOrderInfo;
        readonly LogBurnAuthorizeInfo logInfo;
        readonly BurnAuthorizeShowUc BurnAuthorizeUc;
        /// <summary>
        /// Assigned only by the "BllTokenInfo" messenger handler. `CheckSn` uses its chip model,
        /// its id and `ShowOrderMsg`.
        /// </summary>
        private TokenInfoModel tokenInfo;
        WiFiComServer wiFiComServer;
        /// <summary>
        /// Status display callback taking a message, a number and a color. The same delegate is
        /// handed to the BLL, so both write to one display.
        /// </summary>
        private Action<string, double, System.Drawing.Color> setContent;
        public WiFiAuthorizeBLL wiFiAuthorizeBll;
        public override SettingModel _setModel { get; set; }
        public override string PortName { get; set; }
        public override string Sn { get; set; }
        public override string Id { get; set; }
        public override IProductionTestLogAtopServiceModle testLog { get; set; }

        NodeResetModelRsp nodeResetModelRsp;
        public testResultData testResult;
        public NewTestResultData newtestResult { get; set; }
        public override StationInfo CurStationInfo { get; set; }
        public GetLogTestCloudRsp logTestCloudRsp;
        public TestRecordChild record { get; set; }

        string macFrommodule { get; set; }
        public override ErrorMsgInfoModel GetErrorMsgInfo()
        {
            // Returns null when the BLL has not been created.
            return wiFiAuthorizeBll?.errorMsgInfo;
        }

        public NewWiFiBurnAuthorize(BurnAuthorizeShowUc _burnAuthorizeUc, Action<string, double, System.Drawing.Color> a, string _id)
        {
            setContent = a;
            logInfo = new LogBurnAuthorizeInfo();
            BurnAuthorizeUc = _burnAuthorizeUc;
            // The `as` cast yields null when the control's server is not a `WiFiComServer`.
            wiFiComServer = BurnAuthorizeUc.ComServer as WiFiComServer;
            wiFiAuthorizeBll = new WiFiAuthorizeBLL(wiFiComServer, setContent, _id);
            Id = _id;
            // The BLL and this class share one log object, so each fills the same record.
            wiFiAuthorizeBll.logInfo = logInfo;
            record = new TestRecordChild();
            testLog = new IProductionTestLogAtopServiceModle();
            testResult = new testResultData()
            {
                Gpio = new GPIO(),
                Rssi = new RSSI(),
                Rssi_5G = new RSSI_5G(),
                Rssi_WBle = new RSSI_WBle()
            };
            newtestResult = new NewTestResultData()
            {
                ItemLogs = new List<ItemLogsItem>()
            };
            // Handlers are keyed by token, so only messages sent with "BllTokenInfo" arrive here.
            // `PortName` and `Sn` are copied into the log when the message arrives, so they must
            // already be set by then or the log gets stale values.
            Messenger.Default.Register<TokenInfoModel>(this, "BllTokenInfo", msg =>
            {
                tokenInfo = msg;
                logInfo.Token = tokenInfo?.result?.Id;
                logInfo.PortName = PortName;
                logInfo.Sn = Sn;
            });
            Messenger.Default.Register<WorkOrderInfoModel>(this, "BllWorkOrderInfo", msg =>
            {
                WorkOrderInfo = msg;
            });
        }


        public override bool CheckSn()
        {
            record.StartTime = DateTime.Now;

            #region 检查工站是否过站
            // Test mode entry is skipped for the "RF" platform and for chips matched after
            // lowercasing. For example, "ESP32-C3" becomes "esp32-c3", which contains "esp", so it
            // is skipped.
            if (_setModel.PlatformName != "RF" && !tokenInfo.result.ModuleModelChip.ToLower().Contains("esp") && !tokenInfo.result.ModuleModelChip.ToLower().Contains("bk7231") && !tokenInfo.result.ModuleModelChip.ToLower().Equals("mt7682m") && !tokenInfo.result.ModuleModelChip.ToLower().Equals("xr809") && !tokenInfo.result.ModuleModelChip.ToLower().Equals("ecr6600-ts2d"))
            {


                //进入产测模式开始
                wiFiComServer = BurnAuthorizeUc.ComServer as WiFiComServer;
                // Re-reads the control's server and gives it to the BLL, so both use the same
                // connection for the reset.
                wiFiAuthorizeBll.wiFiComServer = wiFiComServer;
                // Clears buffered bytes before the reset so old data is not read as a reply.
                wiFiComServer?.ConnectEntity.ClearBuffer();
                //进入产测模式
                if (!_setModel.RTLPreBurn && !_setModel.RFtestEnable)
                {
                    // Also skipped when any `NewPlatformName` entry is named "PreBurn". A null
                    // list does not skip.
                    if (!(_setModel.NewPlatformName != null && _setModel.NewPlatformName.Exists(p => p.Name == "PreBurn")))
                    {
                        EnterTestModeRsp enterTestModeRsp = new EnterTestModeRsp();
                        //一键配网App登录模组可能导致更改大小写，所以模组判断统一没得统一这里加小写判断
                        if (tokenInfo.result.ModuleModelChip.ToLower().Contains("ecr6600-ts2d"))
                        {
                            Function.ResetECR6600Model(wiFiComServer);
                        }
                        else
                        {
                            Function.ResetModel(wiFiComServer);
                        }

                        // The response is filled through `ref`. The 120 is passed to the BLL as
                        // given.
                        wiFiAuthorizeBll.SwitchTestMode(ref enterTestModeRsp, 120);

                    }

                }
            }

            #endregion 检查工站是否过站
            // These fields are set whether or not test mode was entered.
            testLog.orderCode = WorkOrderInfo.result.OrderCode;
            testLog.nodeCode = CurStationInfo.Code;
            testLog.sn = Sn;
            testLog.ptVersion = SoftwareInfo.SftVersion;
            testLog.tokenId = tokenInfo.result.Id;
            // The station check runs only when the token's `ShowOrderMsg` and the `StationCheck`
            // setting are both true.
            if (tokenInfo.ShowOrderMsg && _setModel.StationCheck)
            {

                dynamic sendData = new ExpandoObject();
                sendData.sn = Sn;
                sendData.nodeCode = CurStationInfo.Code;
                CheckkStationRsp CheckkStationRsp = CalrebexCloudHelp.CallRemoteInterface<object, CheckkStationRsp>(sendData, "s.pt.dev.check.node.isPassed", "2.0");
                // A null response is treated as a network problem and stops the check.
                if (CheckkStationRsp == null)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                    logInfo.Result = false;
                    EvriVan.Log.Log.SetInfo(logInfo);
                    setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                    return false;
                }
                else if (CheckkStationRsp.success)
                {
                    // A true `result` means the SN already passed this station, so the check is
                    // rejected. A false `result` only shows an orange notice and the check
                    // continues.
                    if (CheckkStationRsp.result)
                    {
                        logInfo.Message = "SN的过站状态:已过站";
                        logInfo.Result = false;
                        EvriVan.Log.Log.SetInfo(logInfo);
                        setContent("当前SN的过站状态：已过站", -1, BackgroundColor.RedColor);
                        return false;
                    }
                    else
                    {
                        logInfo.Message = "SN的过站状态:未过站";
                        logInfo.Result = false;
                        EvriVan.Log.Log.SetInfo(logInfo);
                        setContent("获取SN的过站状态：未过站", -1, BackgroundColor.DarkOrangeColor);
                    }
                }
                else
                {
                    // A failure reported by the service shows its `errorMsg` and stops without
                    // writing a log entry.
                    setContent(CheckkStationRsp.errorMsg, 0, BackgroundColor.RedColor);
                    return false;
                }
            }
            #region  检查工站是否过站
            // The request uses `bizType` "itest", with the same SN, order and station code as
            // above.
            GetLogTestCloudReq GetLogTestCloudReq = new GetLogTestCloudReq()
            {
                sn = Sn,
                orderCode = WorkOrderInfo.result.OrderCode,
                nodeCode = CurStationInfo.Code,
                bizType = "itest"

            };
            //检查模组是否过站
            logTestCloudRsp = CalrebexCloudHelp.GetLogTest(GetLogTestCloudReq);
            #endregion

            //重置工位
            dynamic reqData = new ExpandoObject();
            reqData.sn = Sn;
            reqData.stationCode = CurStationInfo.Code;
            reqData.orderCode = WorkOrderInfo.result.OrderCode;
            // Calls the station reset with no version argument, unlike the check above, which
            // passes "2.0".
            nodeResetModelRsp = CalrebexCloudHelp.CallRemoteInterface<object, NodeResetModelRsp>(reqData, "s.pt.dev.production.station.reset");
            // A null response counts as a network failure. Its message joins the reset-failed text
            // with the network text.
            if (nodeResetModelRsp == null)
            {
                logInfo.Message = "工位重置" + Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                logInfo.Result = false;
                EvriVan.Log.Log.SetInfo(logInfo);
                setContent(Function.GetThemeDictionarytostring("Lang_StationResetFailed") + Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                return false;
            }
            else if (nodeResetModelRsp.success)
            {

                setContent(Function.GetThemeDictionarytostring("Lang_StationResetSuccess"), 0, BackgroundColor.DarkOrangeColor);


                // This is the only path that returns true: the SN was not rejected and the station
                // reset succeeded.
                return true;
            }
            else
            {
                // The reset service reported failure, so its `errorMsg` is shown.
                setContent(nodeResetModelRsp.errorMsg, 0, BackgroundColor.RedColor);
                return false;
            }

        }
    }
}
