/*
 * Drives one test-fixture channel through the production steps for a Sub-G module: a cloud station
 * check and reset, firmware flashing through an external command-line tool, authorization, a
 * second check, a replacement check, a plain function test and an independent-authorization path.
 * Settings, work order, station and token data arrive through MvvmLight Messenger handlers
 * registered in the constructor. CheckSn has to run before the cloud-bound steps, because it fills
 * the test log and stores the station-reset response whose requestId later calls send back. Each
 * hardware step goes through the shared SubGAuthorizeBLL over the serial server taken from the UI
 * control, reports progress through the setContent callback and, where timed, records its duration
 * via testtimestop. Every flow stops at its first failing step and returns false.
 */
using GalaSoft.MvvmLight.Messaging;
using EvriVan.BLL;
using EvriVan.Common;
using EvriVan.Help;
using EvriVan.Help.ToolingBoard;
using EvriVan.Log;
using EvriVan.ModuleType.SubG.Model;
using EvriVan.Model;
using EvriVan.Style;
using EvriVan.UC;
using System;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace EvriVan.ModuleType.SubG
{
    /// <summary>
    /// 单次授权
    /// </summary>
    public class SubGZBurnAuthorize : BurnAuthorize
    {
        /// <summary>
        /// Serial number of the probe that Do_download selects. It is inserted unquoted into a
        /// shell command line, so Do_download refuses to run unless it is non-empty and every
        /// character is a letter or digit.
        /// </summary>
        public string JLinkSN = string.Empty;

        /// <summary>
        /// Work order from the "BllWorkOrderInfo" message. Its OrderCode goes into station calls,
        /// and its PassAmount is overwritten and rebroadcast after a station reset, a status commit
        /// or an independent authorization. It must be set before CheckSn, Stationstatus or
        /// RunIndependentAuth runs, because they dereference it directly.
        /// </summary>
        private WorkOrderInfoModel WorkOrderInfo;

        /// <summary>
        /// 设置状态栏进度条
        /// </summary>     
        System.Action<string, double, System.Drawing.Color> setContent;

        /// <summary>
        /// 串口
        /// </summary>
        SubGComServer subGComServer;

        /// <summary>
        /// 授权BLL
        /// </summary>
        public SubGAuthorizeBLL subGAuthorizeBll;

        /// <summary>
        /// Log record shared with the BLL: the constructor hands this same instance to it. Messages
        /// and results are set on it before each Log.Log.SetInfo call.
        /// </summary>
        readonly LogBurnAuthorizeInfo logInfo;

        /// <summary>
        /// 授权界面总控件
        /// </summary>
        readonly BurnAuthorizeShowUc BurnAuthorizeUc;

        /// <summary>
        /// Settings from the "SettingModel" message. CancelSecondTest, StationCheck, GpioTest,
        /// RssiTest, Standardplatemaking, NewPlatformName and AuthorizeBaudRate decide which steps
        /// run and how.
        /// </summary>
        public override SettingModel _setModel { get; set; }

        /// <summary>
        /// Serial port name. The token handler copies it into logInfo, and RunIndependentAuth
        /// passes it to the independent authorization library.
        /// </summary>
        public override string PortName { get; set; }

        /// <summary>
        /// Serial number of the unit in the fixture, sent in every cloud call. logInfo.Sn only
        /// copies it when a token message arrives, so a later change does not reach the log record
        /// until the next token message.
        /// </summary>
        public override string Sn { get; set; }

        /// <summary>
        /// Channel Id. In standard plate-making mode Authorize writes it as the PID, and
        /// JointStationCheck succeeds only when the PID read back equals it.
        /// </summary>
        public override string Id { get; set; }

        /// <summary>
        /// Cloud test-log payload. CheckSn fills order, node, serial, software version and token
        /// id, Authorize adds the uuid, and TestLogToCloud sets the result and uploads it.
        /// </summary>
        public override IProductionTestLogAtopServiceModle testLog { get; set; }

        /// <summary>
        /// Token data from "BllTokenInfo". ShowOrderMsg picks between the work-order cloud calls
        /// (Register and CloudCheck with a requestId) and the token-only calls (TokenRegister and
        /// TokenCloudCheck). FirmwarePath feeds Do_download, and result.ProductId and
        /// SupportFirmwareConfig steer Authorize.
        /// </summary>
        TokenInfoModel tokenInfo;

        /// <summary>
        /// Station from "BllCurStationInfo"; its Code is sent as node or station code in every
        /// cloud payload.
        /// </summary>
        public override StationInfo CurStationInfo { get; set; }

        /// <summary>
        /// Response of the station reset in CheckSn. Its result.requestId is read by Register and
        /// CloudCheck when ShowOrderMsg is on, and always by Stationstatus, so those calls depend
        /// on CheckSn having stored a successful reset first.
        /// </summary>
        NodeResetModelRsp nodeResetModelRsp;

        /// <summary>
        /// Exposes the BLL's current error details. Do_download writes into this object and
        /// RunIndependentAuth replaces it, so callers also read those errors here. Returns null
        /// while the BLL does not exist.
        /// </summary>
        public override ErrorMsgInfoModel GetErrorMsgInfo()
        {
            return subGAuthorizeBll?.errorMsgInfo;
        }

        /// <summary>
        /// Channel number given to the constructor; each entry into test mode sends it as
        /// EnterTestModeReq.ChannelNumber.
        /// </summary>
        int chanel;

        /// <summary>
        /// 单次授权
        /// </summary>
        public SubGZBurnAuthorize(BurnAuthorizeShowUc burnAuthorizeShowUc, Action<string, double, System.Drawing.Color> a, int _chanel,string _JLink, string _id)
        {
            JLinkSN = _JLink;
            chanel = _chanel;
            Id = _id;
            logInfo = new LogBurnAuthorizeInfo();
            testLog = new IProductionTestLogAtopServiceModle();
            // Each Register call subscribes this instance under a string token, and only a Send
            // with the same message type and token runs the lambda. The fields below stay unset
            // until the matching messages are sent. For a token message, logInfo also captures the
            // token Id, PortName and Sn at that moment. A null message leaves Token null, because
            // ?. short-circuits the rest of the chain.
            Messenger.Default.Register<TokenInfoModel>(this, "BllTokenInfo", (msg) => 
            {
                this.tokenInfo = msg;
                logInfo.Token = this.tokenInfo?.result.Id;
                logInfo.PortName = this.PortName;
                logInfo.Sn = this.Sn;
            });
            // The settings, work-order and station handlers store the result of Function.Clone on
            // the message. A null message is passed through as null without calling Clone.
            Messenger.Default.Register<SettingModel>(this, "SettingModel", (msg) => { this._setModel = msg is null ? null : Function.Clone(msg); });
            Messenger.Default.Register<WorkOrderInfoModel>(this, "BllWorkOrderInfo", (msg) => WorkOrderInfo = msg is null ? null : Function.Clone(msg));
            Messenger.Default.Register<StationInfo>(this, "BllCurStationInfo", (msg) => CurStationInfo = msg is null ? null : Function.Clone(msg));
            this.BurnAuthorizeUc = burnAuthorizeShowUc;
            this.setContent = a;
            // Uses the UI control's serial server only if it is a SubGComServer, otherwise null.
            // The entry points repeat this lookup, so a server replaced on the control later is
            // picked up.
            subGComServer = this.BurnAuthorizeUc.ComServer is SubGComServer ? (SubGComServer)this.BurnAuthorizeUc.ComServer : null;
            // The BLL is built with this server and the same progress callback, and receives the
            // shared log record. Entry points later overwrite its subGComServer with their own
            // lookup.
            subGAuthorizeBll = new SubGAuthorizeBLL(subGComServer, setContent);
            subGAuthorizeBll.logInfo = logInfo;
        }

        /// <summary>
        /// Prepares the test log and resets the station in the cloud before any module work. With
        /// station checking enabled, it first asks whether this serial has already passed the node.
        /// Then it calls the station reset; on success it stores the response, sets PassAmount from
        /// result.amount and broadcasts the work order. It needs the token, settings, work-order
        /// and station messages to have arrived, since it dereferences them without checks.
        /// </summary>
        public override bool CheckSn()
        {
            testLog.orderCode = WorkOrderInfo.result.OrderCode;
            testLog.nodeCode = CurStationInfo.Code;
            testLog.sn = this.Sn;
            testLog.ptVersion = SoftwareInfo.SftVersion;
            testLog.tokenId = tokenInfo.result.Id;
            // The pass-state query runs only when both the token's ShowOrderMsg and the
            // StationCheck setting are true; otherwise the method goes straight to the station
            // reset.
            if (tokenInfo.ShowOrderMsg && _setModel.StationCheck)
            {
                //校验sn信息
                dynamic parmeter = new ExpandoObject();
                parmeter.sn = Sn;
                parmeter.nodeCode = CurStationInfo.Code;
                // Interface version "2.0" is requested; a null response is treated as a network
                // problem and fails the check.
                CheckkStationRsp rsp = CalrebexCloudHelp.CallRemoteInterface<object, CheckkStationRsp>(parmeter,
                "s.pt.dev.check.node.isPassed", "2.0");
                if (rsp == null)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    this.setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                    return false;
                }
                if (rsp.success)
                {
                    // A true result (already passed) stops the flow here with a red message. False
                    // is logged, shown in orange, and the method falls through to the station
                    // reset.
                    if (rsp.result == true)
                    {
                        logInfo.Message = "SN的过站状态:已过站";
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        this.setContent("当前SN的过站状态：已过站", -1, BackgroundColor.RedColor);
                        return false;
                    }
                    else
                    {
                        logInfo.Message = "SN的过站状态:未过站";
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        this.setContent("获取SN的过站状态：未过站", -1, BackgroundColor.DarkOrangeColor);
                    }
                }
                else
                {
                    // A non-success reply shows the server's errorMsg, with progress 0 rather than
                    // -1, and fails.
                    setContent(rsp.errorMsg, 0, BackgroundColor.RedColor);
                    return false;
                }
            }
            dynamic parmeter1 = new ExpandoObject();
            parmeter1.sn = Sn;
            parmeter1.stationCode = CurStationInfo.Code;
            parmeter1.orderCode = WorkOrderInfo.result.OrderCode;
            // Posts serial, station code and order code. The response is kept in the field because
            // later calls read result.requestId from it.
            nodeResetModelRsp = CalrebexCloudHelp.CallRemoteInterface<object, NodeResetModelRsp>(parmeter1, "s.pt.dev.production.station.reset");
            if (nodeResetModelRsp == null)
            {
                // No response from the reset call is logged and shown as a station-reset failure
                // combined with the network hint.
                logInfo.Message = "工位重置" + Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.setContent(Function.GetThemeDictionarytostring("Lang_StationResetFailed") + Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), 0, BackgroundColor.RedColor);
                return false;
            }
            if (nodeResetModelRsp.success)
            {
               
                // The pass count in the shared work order becomes result.amount as text, and the
                // work order is sent under "WorkOrderInfo" so subscribers can show the new count.
                // For example, an amount of 42 gives PassAmount "42".
                this.WorkOrderInfo.result.PassAmount = nodeResetModelRsp.result.amount.ToString();
                Messenger.Default.Send<WorkOrderInfoModel>(this.WorkOrderInfo, "WorkOrderInfo");
                this.setContent(Function.GetThemeDictionarytostring("Lang_StationResetSuccess"), 0, BackgroundColor.DarkOrangeColor);
                return true;
            }
            else
            {
                this.setContent(nodeResetModelRsp.errorMsg, 0, BackgroundColor.RedColor);
                return false;
            }
        }

        /// <summary>
        /// Flashes the token's firmware file onto the module through a command shell that runs the
        /// bundled flashing tool with mass erase, selecting the probe by JLinkSN. The outcome is
        /// decided only by searching the tool's standard output text. "ERROR" anywhere fails and
        /// stores the whole output as the error message; otherwise "DONE" succeeds; output with
        /// neither word fails.
        /// </summary>
        public override bool Do_download()
        {
            // char.IsLetterOrDigit over every character rules out spaces, quotes and shell
            // separators such as & in the probe serial. An empty serial returns false without
            // showing any message.
            if (string.IsNullOrEmpty(JLinkSN) || !JLinkSN.All(char.IsLetterOrDigit)) 
            {
                return false;
            }
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            // The module is reset first, power-cycled when CancelSecondTest is set. The reset time
            // is recorded with limits of 2000 and 10000 ms whether it succeeds or not.
            if (!ResetModule())
            {
                testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"));
                this.setContent(Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"), -1, BackgroundColor.RedColor);
                return false;
            }
            testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"));
            this.setContent(Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"), 0.5, BackgroundColor.DarkOrangeColor);
            // The firmware path is wrapped in double quotes on the command line, so a path
            // containing a quote would end that argument early; such paths are refused. A null
            // FirmwarePath passes this check and becomes an empty quoted argument.
            if (tokenInfo.FirmwarePath != null && tokenInfo.FirmwarePath.Contains("\""))
            {
                this.setContent(Function.GetThemeDictionarytostring("Lang_BrunFailed"), -1, BackgroundColor.RedColor);
                return false;
            }
            // Shell execute is turned off so the standard streams can be redirected, and no
            // console window is created.
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;       //接受来自调用程序的输入信息
            p.StartInfo.RedirectStandardError = true;       //重定向标准错误输出 
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.RedirectStandardOutput = true;         //由调用程序获取输出信息 
            p.Start();
            // Error output is read asynchronously, so its pipe keeps draining while standard
            // output is read synchronously below. No ErrorDataReceived handler is attached, so
            // those lines are not inspected.
            p.BeginErrorReadLine();
            this.setContent(Function.GetThemeDictionarytostring("Lang_BrunReady"), 0.1, BackgroundColor.DarkOrangeColor);
            // Example with FirmwarePath C:\fw\app.bin and JLinkSN 123456: the tool gets flash
            // "C:\fw\app.bin", the device option, --masserase and --serialno 123456. The trailing
            // &exit closes cmd after the tool ends, which lets ReadToEnd return.
            string strInput = @"tools\efrxx\commander.exe flash " + "\"" + tokenInfo.FirmwarePath + "\"" + " --device \"EFR32\" --masserase " + " --serialno " + JLinkSN + "&exit";
            p.StandardInput.WriteLine(strInput);
            // Setting AutoFlush to true also flushes what is already buffered, which pushes the
            // command line to cmd before ReadToEnd starts waiting.
            p.StandardInput.AutoFlush = true;
            // ReadToEnd blocks until cmd closes its output, after the tool has finished and exit
            // has run. There is no timeout on this wait.
            string strRst = p.StandardOutput.ReadToEnd();
            p.WaitForExit();//等待程序执行完退出进程
            // ERROR is tested before DONE, so output that contains both words counts as a failure.
            if (strRst.Contains("ERROR"))
            {
                subGAuthorizeBll.errorMsgInfo.Msg = strRst;
                // The full tool output becomes the error message that GetErrorMsgInfo returns.
                this.setContent(Function.GetThemeDictionarytostring("Lang_BrunFailed"), -1, BackgroundColor.RedColor);
                return false;
            }
            else if (strRst.Contains("DONE"))
            {
                this.setContent(Function.GetThemeDictionarytostring("Lang_BrunSuccess"), 0.5, BackgroundColor.DarkOrangeColor);
                Thread.Sleep(300);
                return true;
            }
            else
            {
                // Output with neither keyword fails with the burn-failed text at progress 0.5
                // rather than -1.
                this.setContent(Function.GetThemeDictionarytostring("Lang_BrunFailed"), 0.5, BackgroundColor.RedColor);
                return false;
            }

        }

        /// <summary>
        /// 授权
        /// </summary>
        public override bool Authorize(ref string ErrorMsg)
        {
            // Refreshes the serial server from the UI and hands it to the BLL, so every step below
            // talks over the same port.
            subGComServer = this.BurnAuthorizeUc.ComServer is SubGComServer ? (SubGComServer)this.BurnAuthorizeUc.ComServer : null;
            subGAuthorizeBll.subGComServer = subGComServer;
            // Authorization runs in two module sessions. The first session enters test mode and
            // writes data (parameter file, PID, auth key). The module is then reset and enters
            // test mode again to read everything back and compare it before the cloud validation.
            // Most failures set ErrorMsg; key derivation and cloud validation return false without
            // setting it.
            this.setContent(Function.GetThemeDictionarytostring("Lang_AuthReady"), 0.5, BackgroundColor.DarkOrangeColor);
            // One stopwatch times every step. Each step calls Start, and testtimestop stops,
            // records and resets it, so each recorded time covers only that step.
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            if (!ResetModule())
            {
                testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"));
                this.setContent(Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"), -1, BackgroundColor.RedColor);
                return false;
            }
            testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"));
            this.setContent(Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"), 0.5, BackgroundColor.DarkOrangeColor);
            
            // Start is tried only when a server was found. A null server or a failed start takes
            // the else branch at the end of the method.
            if (subGComServer != null && subGComServer.Start())
            {
                // Buffered bytes are cleared so earlier input cannot be read as the reply to the
                // test-mode command.
                subGComServer.ConnectEntity.ClearBuffer();
                //进入测试指令
                EnterTestModeRsp enterTestModeRsp = new EnterTestModeRsp();
                EnterTestModeReq enterTestModeReq = new EnterTestModeReq();
                enterTestModeReq.ChannelNumber = chanel;
                sw.Start();
                // The reply's IsWritePid, IsWriteAuzkey and IsWriteSN flags decide which write
                // steps follow. The second test-mode entry overwrites them before the read-back
                // steps.
                if (!subGAuthorizeBll.SwitchTestMode(enterTestModeReq, ref enterTestModeRsp))
                {
                    testtimestop(sw, 2000, 15000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    // The status line and ErrorMsg get the same localized text, which is the
                    // pattern for the failure branches below.
                    this.setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest");
                    return false;
                }
                testtimestop(sw, 2000, 15000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                this.setContent(Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccessfully"), 0.5, BackgroundColor.DarkOrangeColor);
                //模组通讯指纹获取
                GetFirmwareFingerRsp getFirmwareFingerRsp = new GetFirmwareFingerRsp();
                sw.Start();
                // Fingerprint check, timed against 1000 and 3000 ms; a failure stops
                // authorization.
                if (!subGAuthorizeBll.FirmwareFingerprint(ref getFirmwareFingerRsp))
                {
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed");
                    return false;
                }
                testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint"));
                this.setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintFatchSuccessful"), 0.55, BackgroundColor.DarkOrangeColor);
                //读取MAC信息
                MACRsp mACRsp = new MACRsp();
                sw.Start();
                // The MAC read here is reused later to derive the firmware key when IsWriteSN is
                // set.
                if (!subGAuthorizeBll.GetMac(ref mACRsp))
                {
                    testtimestop(sw,1000,10000, Function.GetThemeDictionarytostring("Lang_GetMac"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_GetMacFailed"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetMacFailed");
                    return false;
                }
                testtimestop(sw, 1000,10000, Function.GetThemeDictionarytostring("Lang_GetMac"));
                this.setContent(Function.GetThemeDictionarytostring("Lang_GetMacSuccess"), 0.65, BackgroundColor.DarkOrangeColor);
                // Both parameter-file steps run only when the token's SupportFirmwareConfig
                // converts to true; Convert.ToBoolean gives false for a null value.
                if (Convert.ToBoolean(tokenInfo.result.SupportFirmwareConfig))
                {
                    //设备端参数文件传输
                    sw.Start();
                    // Sends the parameter file to the module; failure uses the Lang_11024 text for
                    // both status and ErrorMsg.
                    if (!subGAuthorizeBll.ParametricFileTransfer())
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_11024"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11024");
                        return false;
                    }
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_01024"), 0.68, BackgroundColor.DarkOrangeColor);
                }
                // Under the same condition, after a successful transfer, the file is checked in a
                // second block that is timed under the fixed name "Read OEM".
                if (Convert.ToBoolean(tokenInfo.result.SupportFirmwareConfig))
                {
                    //读取配置文件
                    sw.Start();
                    if (!subGAuthorizeBll.CheckParametricFile())
                    {
                        testtimestop(sw, 1000, 3000, "Read OEM");
                        this.setContent(Function.GetThemeDictionarytostring("Lang_11025"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11025");
                        return false;
                    }
                    testtimestop(sw, 1000, 3000, "Read OEM");
                    this.setContent(Function.GetThemeDictionarytostring("Lang_01025"), 0.68, BackgroundColor.DarkOrangeColor);
                }
                //平台配置中 Auth 项未勾选测试时，跳过GPIO与RSSI测试
                if (!tokenInfo.ShowOrderMsg || _setModel.NewPlatformName?.FirstOrDefault(p => p.Name == "Auth" && p.Test == false) == null)
                {
                    //gpio测试
                    if (_setModel.GpioTest)
                    {
                        sw.Start();
                        // GPIO test, run only if enabled in the settings; it is timed against 1000
                        // and 3000 ms.
                        if (!subGAuthorizeBll.GPIOTest())
                        {
                            testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest"));
                            this.setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestFailed"), -1, BackgroundColor.RedColor);
                            ErrorMsg = Function.GetThemeDictionarytostring("Lang_GPIOTestFailed");
                            return false;
                        }
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestSuccess"), 0.60, BackgroundColor.DarkOrangeColor);
                    }
                    
                    //RSSI测试
                    if (_setModel.RssiTest)
                    {
                        //RSSI测试进去
                        RFTestReq rFTestReq = new RFTestReq() { Send = 30 };
                        RFTestRsp rFTestRsp = new RFTestRsp();
                        sw.Start();
                        // RSSI test, run only if enabled in the settings; it is timed against 5000
                        // and 10000 ms.
                        if (!subGAuthorizeBll.TestRF(rFTestReq, ref rFTestRsp))
                        {
                            testtimestop(sw, 5000, 10000,Function.GetThemeDictionarytostring("Lang_RssiTest"));
                            this.setContent(Function.GetThemeDictionarytostring("Lang_11006"), -1, BackgroundColor.RedColor);
                            ErrorMsg = Function.GetThemeDictionarytostring("Lang_11006");
                            return false;
                        }
                        testtimestop(sw,5000,10000, Function.GetThemeDictionarytostring("Lang_RssiTest"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_01006"), 0.7, BackgroundColor.DarkOrangeColor);
                    }
                }

                //写入pid
                PIDReq pIDReq = new PIDReq();
                // A PID is written only when the module's test-mode reply asks for it. Otherwise
                // pIDReq stays unfilled, and the read-back comparison below is skipped as well.
                if (enterTestModeRsp.IsWritePid)
                {
                    // An empty ProductId becomes "00000000". A null ProductId is not equal to
                    // string.Empty and is passed on as null.
                    pIDReq.PID = tokenInfo.result.ProductId != string.Empty ? tokenInfo.result.ProductId : "00000000";
                    // In standard plate-making mode the slot Id is written as the PID, which
                    // JointStationCheck compares with the PID read back (as Zigbee does).
                    if (_setModel.Standardplatemaking)
                        pIDReq.PID = Id;
                    sw.Start();
                    // PID write, timed against 1500 and 5000 ms under the name "Set Pid".
                    if (!subGAuthorizeBll.SetPid(pIDReq))
                    {
                        testtimestop(sw, 1500, 5000, "Set Pid");
                        this.setContent(Function.GetThemeDictionarytostring("Lang_11026"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11026");
                        return false;
                    }
                    testtimestop(sw, 1500, 5000, "Set Pid");
                    this.setContent(Function.GetThemeDictionarytostring("Lang_01026"), 0.75, BackgroundColor.DarkOrangeColor);
                    // Standard plate-making stops after the PID write, as Zigbee does.
                    if (_setModel.Standardplatemaking)
                    {
                        this.setContent("合站标准版制作中请稍后", 0.8, BackgroundColor.DarkOrangeColor);
                        // Waits 3000 ms and returns success, with no registration, no auth-key
                        // write and no read-back.
                        Thread.Sleep(3000);
                        return true;
                    }
                }
                //授权云端请求类
                EvriVan.Model.AuthModelRsp authModelRsp = new EvriVan.Model.AuthModelRsp();

                sw.Start();
                // With ShowOrderMsg, registration sends the requestId from the station reset, so
                // CheckSn must have stored nodeResetModelRsp. Otherwise TokenRegister uses only
                // the serial. Both branches put the returned uuid into the test log.
                if (tokenInfo.ShowOrderMsg)
                {
                    //注册设备
                    if (!subGAuthorizeBll.Register(ref authModelRsp, Sn, nodeResetModelRsp.result.requestId))
                    {
                        testtimestop(sw, 1500, 3000, Function.GetThemeDictionarytostring("Lang_RegistrationEquipment"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_GetKeyFailed"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetKeyFailed");
                        return false;
                    }
                    testtimestop(sw, 1500, 3000, Function.GetThemeDictionarytostring("Lang_RegistrationEquipment"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_GetKeySuccess"), 0.78, BackgroundColor.DarkOrangeColor);
                    testLog.uuid = authModelRsp.result.uuid;
                }
                else
                {
                    if (!subGAuthorizeBll.TokenRegister(ref authModelRsp, Sn))
                    {
                        testtimestop(sw, 1500, 3000, Function.GetThemeDictionarytostring("Lang_RegistrationEquipment"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_GetKeyFailed"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetKeyFailed");
                        return false;
                    }
                    testtimestop(sw, 1500, 3000, Function.GetThemeDictionarytostring("Lang_RegistrationEquipment"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_GetKeySuccess"), 0.78, BackgroundColor.DarkOrangeColor);
                    testLog.uuid = authModelRsp.result.uuid;
                }
                //写入Authkey
                AuzkeyReq authkeyReq = new AuzkeyReq();
                if (enterTestModeRsp.IsWriteAuzkey)
                {
                    // The access key and uuid returned by registration are written to the module,
                    // if its test-mode reply asked for them.
                    authkeyReq.AuzKey = authModelRsp.result.accessKey;
                    authkeyReq.Uuid = authModelRsp.result.uuid;
                    sw.Start();
                    if (!subGAuthorizeBll.SetAuzkey(authkeyReq))
                    {
                        testtimestop(sw, 1000,3000, Function.GetThemeDictionarytostring("Lang_SetAuzkey"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_11040"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11040");
                        return false;
                    }
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetAuzkey"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_01040"), 0.8, BackgroundColor.DarkOrangeColor);
                }
                // The module is reset and enters test mode again, so the values below are read in
                // a new session after the writes.
                Function.ResetModel(subGComServer);
                sw.Start();
                //进入测试指令
                if (!subGAuthorizeBll.SwitchTestMode(enterTestModeReq, ref enterTestModeRsp))
                {
                    testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest");
                    return false;
                }
                testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                this.setContent(Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccess"), 0.8, BackgroundColor.DarkOrangeColor);

                //读取pid
                PIDRsp pIDRsp = new PIDRsp();
                if (enterTestModeRsp.IsWritePid)
                {
                    sw.Start();
                    // PID read-back, timed against 2000 and 13500 ms.
                    if (!subGAuthorizeBll.GetPid(ref pIDRsp))
                    {
                        testtimestop(sw, 2000, 13500, Function.GetThemeDictionarytostring("Lang_GetPid"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_11027"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11027");
                        return false;
                    }
                    testtimestop(sw, 2000, 13500, Function.GetThemeDictionarytostring("Lang_GetPid"));
                    // Compares against the value just written (the token ProductId, or
                    // "00000000"); a mismatch fails with the Lang_110281 text.
                    if (pIDRsp.PID == pIDReq.PID)
                    {
                        this.setContent(Function.GetThemeDictionarytostring("Lang_01027"), 0.85, BackgroundColor.DarkOrangeColor);
                    }
                    else
                    {
                        this.setContent(Function.GetThemeDictionarytostring("Lang_110281"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_110281");
                        return false;
                    }
                }
                //读取sn信息
                if (enterTestModeRsp.IsWriteSN)
                {
                    string Key = string.Empty;
                    // A key is derived from the MAC read in the first session. Failure returns
                    // false without a status message or ErrorMsg.
                    if (!subGAuthorizeBll.GetFirmwareKey(ref Key, mACRsp.MAC))
                    {
                        return false;
                    }
                    WriteFirmwareKeyReq writeFirmwareKeyReq = new WriteFirmwareKeyReq();
                    writeFirmwareKeyReq.Key = Key;
                    sw.Start();
                    // The derived key is written, timed against 1000 and 3000 ms.
                    if (!subGAuthorizeBll.SetFirmwareKey(writeFirmwareKeyReq))
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetFirmwareKey"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_11030"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11030");
                        return false;
                    }
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetFirmwareKey"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_01030"), 0.88, BackgroundColor.DarkOrangeColor);
                }

                //读取authkey
                AuzkeyRsp authkeyRsp = new AuzkeyRsp();
                if (enterTestModeRsp.IsWriteAuzkey)
                {
                    sw.Start();
                    if (!subGAuthorizeBll.GetAuzkey(ref authkeyRsp))
                    {
                        testtimestop(sw, 1000,3000, Function.GetThemeDictionarytostring("Lang_GetAuzkey"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_11041"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11041");
                        return false;
                    }
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetAuzkey"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_01041"), 0.90, BackgroundColor.DarkOrangeColor);
                    // The key read back replaces the registration key in authModelRsp, so the
                    // cloud validation below works on what the module holds.
                    authModelRsp.result.accessKey = authkeyRsp.AuzKey;
                    // The uuid is compared only when the module reports Check_uuid. For example,
                    // Check_uuid false skips the comparison even if the values differ.
                    if (authkeyRsp.Check_uuid && authkeyRsp.Uuid != authModelRsp.result.uuid)
                    {
                        setContent("uuid对比失败", 0.90, BackgroundColor.RedColor);
                        ErrorMsg = "uuid对比失败";

                        return false;
                    }
                }

                //云端校验授权信息
                sw.Start();
                // Validation uses the ".validate" endpoints: with requestId and station code when
                // ShowOrderMsg is on, otherwise the token-only variant. Failure returns false
                // without setting ErrorMsg.
                if (tokenInfo.ShowOrderMsg)
                {
                    if (!subGAuthorizeBll.CloudCheck(authkeyRsp, authModelRsp, Sn, nodeResetModelRsp.result.requestId, CurStationInfo.Code, "s.pt.dev.production.auth.validate"))
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                        return false;
                    }
                    testtimestop(sw, 1000,3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                }
                else
                {
                    if (!subGAuthorizeBll.TokenCloudCheck(authkeyRsp, authModelRsp, Sn, "s.pt.dev.production.token.auth.validate"))
                    {
                        testtimestop(sw,1000,3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                        return false;
                    }
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                }

            }
            else
            {
                // Reached when the control holds no SubGComServer or its Start fails. The log
                // record is written, and the status line and ErrorMsg get the same text.
                logInfo.Message = "串口启动失败";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                this.setContent("串口启动失败", -1, BackgroundColor.RedColor);
                ErrorMsg = "串口启动失败";

                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs only the read-back half of authorization on a module that was already written. It
        /// resets the module (power-cycling it when CancelSecondTest is set), enters test mode,
        /// checks PID, firmware key, auth key and uuid, runs GPIO and RSSI, then validates in the
        /// cloud. The earlier pass's requests, responses and MAC come in through
        /// subGZAuthorizeParam. Failures only show status; nothing sets an error message here.
        /// </summary>
        private bool CancelSecondTest(SubGZAuthorizeParam subGZAuthorizeParam)
        {
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            if (!ResetModule())
            {
                testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"));
                this.setContent(Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"), -1, BackgroundColor.RedColor);
                return false;
            }
            testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"));
            this.setContent(Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"), 0.5, BackgroundColor.DarkOrangeColor);

            //进入测试指令
            sw.Start();
            // EnterTestModeRsp is passed by ref, so the parameter object ends up holding this
            // entry's flags, and they decide the reads below.
            if (!subGAuthorizeBll.SwitchTestMode(subGZAuthorizeParam.EnterTestModeReq, ref subGZAuthorizeParam.EnterTestModeRsp))
            {
                testtimestop(sw, 1000,10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                this.setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                return false;
            }
            testtimestop(sw, 1000,10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
            this.setContent(Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccess"), 0.8, BackgroundColor.DarkOrangeColor);
            //读取pid
            PIDRsp pIDRsp = new PIDRsp();
            if (subGZAuthorizeParam.EnterTestModeRsp.IsWritePid)
            {
                sw.Start();
                if (!subGAuthorizeBll.GetPid(ref pIDRsp))
                {
                    testtimestop(sw, 2000, 13500, Function.GetThemeDictionarytostring("Lang_GetPid"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_11027"), -1, BackgroundColor.RedColor);
                    return false;
                }
                testtimestop(sw, 2000, 13500, Function.GetThemeDictionarytostring("Lang_GetPid"));
                // Compares against the PID the earlier pass wrote, held in
                // subGZAuthorizeParam.PIDReq.
                if (pIDRsp.PID == subGZAuthorizeParam.PIDReq.PID)
                {
                    this.setContent(Function.GetThemeDictionarytostring("Lang_01027"), 0.85, BackgroundColor.DarkOrangeColor);
                }
                else
                {
                    this.setContent(Function.GetThemeDictionarytostring("Lang_110281"), -1, BackgroundColor.RedColor);
                    return false;
                }
            }
            //读取sn信息
            if (subGZAuthorizeParam.EnterTestModeRsp.IsWriteSN)
            {
                string Key = string.Empty;
                // The key is derived from the MAC stored in the parameter object, not from a fresh
                // read.
                if (!subGAuthorizeBll.GetFirmwareKey(ref Key, subGZAuthorizeParam.MACRsp.MAC))
                {
                    return false;
                }
                WriteFirmwareKeyReq writeFirmwareKeyReq = new WriteFirmwareKeyReq();
                writeFirmwareKeyReq.Key = Key;
                sw.Start();
                if (!subGAuthorizeBll.SetFirmwareKey(writeFirmwareKeyReq))
                {
                   testtimestop(sw,1000,3000, Function.GetThemeDictionarytostring("Lang_SetFirmwareKey"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_11030"), -1, BackgroundColor.RedColor);
                    return false;
                }
                testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetFirmwareKey"));
                this.setContent(Function.GetThemeDictionarytostring("Lang_01030"), 0.88, BackgroundColor.DarkOrangeColor);
            }
            //读取authkey
            AuzkeyRsp authkeyRsp = new AuzkeyRsp();
            if (subGZAuthorizeParam.EnterTestModeRsp.IsWriteAuzkey)
            {
                sw.Start();
                if (!subGAuthorizeBll.GetAuzkey(ref authkeyRsp))
                {
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetAuzkey"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_11041"), -1, BackgroundColor.RedColor);
                    return false;
                }
                testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetAuzkey"));
                this.setContent(Function.GetThemeDictionarytostring("Lang_01041"), 0.90, BackgroundColor.DarkOrangeColor);
                // The AuthModelRsp inside the parameter object is updated in place with the key
                // read back, before the uuid comparison and the cloud validation.
                subGZAuthorizeParam.AuthModelRsp.result.accessKey = authkeyRsp.AuzKey;
                if (authkeyRsp.Check_uuid && authkeyRsp.Uuid != subGZAuthorizeParam.AuthModelRsp.result.uuid)
                {
                    setContent("uuid对比失败", 0.90, BackgroundColor.RedColor);

                    return false;
                }
            }

            //检查GPIO
            if (_setModel.GpioTest)
            {
                // GPIO and RSSI here are untimed and are not filtered by NewPlatformName.
                if (!subGAuthorizeBll.GPIOTest())
                {
                    this.setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestFailed"), -1, BackgroundColor.RedColor);
                    return false;
                }
                this.setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestSuccess"), 0.4, BackgroundColor.DarkOrangeColor);
            }

            //检查RSSI
            if (_setModel.RssiTest)
            {
                //RSSI测试进去
                RFTestReq rFTestReq = new RFTestReq() { Send = 30 };
                RFTestRsp rFTestRsp = new RFTestRsp();
                if (!subGAuthorizeBll.TestRF(rFTestReq, ref rFTestRsp))
                {
                    // The failure text appends rFTestRsp.Recieve to the localized message.
                    this.setContent(Function.GetThemeDictionarytostring("Lang_11006") + rFTestRsp.Recieve, -1, BackgroundColor.RedColor);
                    return false;
                }
                this.setContent(Function.GetThemeDictionarytostring("Lang_01006"), 0.6, BackgroundColor.DarkOrangeColor);
            }

            //云端校验授权信息
            sw.Start();
            if (tokenInfo.ShowOrderMsg)
            {
                // Cloud validation follows the same ShowOrderMsg split and ".validate" endpoints
                // as Authorize.
                if (!subGAuthorizeBll.CloudCheck(authkeyRsp, subGZAuthorizeParam.AuthModelRsp, Sn, nodeResetModelRsp.result.requestId,CurStationInfo.Code, "s.pt.dev.production.auth.validate"))
                {
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));

                    return false;
                }
                testtimestop(sw, 1000,3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
            }
            else
            {
                if (!subGAuthorizeBll.TokenCloudCheck(authkeyRsp, subGZAuthorizeParam.AuthModelRsp,Sn,"s.pt.dev.production.token.auth.validate"))
                {
                    testtimestop(sw,1000,3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                    return false;
                }
                testtimestop(sw,1000,3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
            }
            return true;
        }

        /// <summary>
        /// Returns false only when CancelSecondTest is set and the tooling board fails to power off
        /// or on. In that mode it waits 100 ms between off and on and 150 ms after on. In every
        /// other case it resets the module over the serial server and returns true.
        /// </summary>
        private bool ResetModule()
        {
            bool value = false;
            if (_setModel.CancelSecondTest)
            {
                if (!ToolingBoardHelper.PowerOff(subGComServer))
                {
                    this.setContent("Tooling Board Power Off Fail", -1, BackgroundColor.RedColor);
                    Log.Log.Logger.Error("Tooling Board Power Off Fail");
                    return value;
                }
                Thread.Sleep(100);
                if (!ToolingBoardHelper.PowerOn(subGComServer))
                {
                    this.setContent("Tooling Board Power On Fail", -1, BackgroundColor.RedColor);
                    Log.Log.Logger.Error("Tooling Board Power On Fail");
                    return value;
                }
                Thread.Sleep(150);
            }
            Function.ResetModel(subGComServer);
            value = true;
            return value;
        }

        /// <summary>
        /// Commits the station status for this serial to the cloud with the requestId from
        /// CheckSn's reset, so CheckSn must have succeeded first. The enum is sent as its integer
        /// value. On success the returned result becomes PassAmount and the work order is
        /// rebroadcast.
        /// </summary>
        public override bool Stationstatus(EnumStationStatus enumStation)
        {
            dynamic d = new ExpandoObject();
            d.sn = Sn;
            d.stationCode = CurStationInfo.Code;
            d.requestId = nodeResetModelRsp.result.requestId;
            d.status = (int)enumStation; ;
            d.orderCode = WorkOrderInfo.result.OrderCode;
            StationStatusCommitRsp stationStatusCommitRsp = CalrebexCloudHelp.CallRemoteInterface<object, StationStatusCommitRsp>(d, "s.pt.dev.production.station.status.commit");
            // The response is read without a null check.
            if (stationStatusCommitRsp.success)
            {
                logInfo.Message = "工位更新成功";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                this.WorkOrderInfo.result.PassAmount = stationStatusCommitRsp.result.ToString();
                Messenger.Default.Send<WorkOrderInfoModel>(this.WorkOrderInfo, "WorkOrderInfo");
                return true;
            }
            else
            {
                logInfo.Message = "工位更新失败";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.setContent(Function.GetThemeDictionarytostring("Lang_StationUpdateFailed"), -1, BackgroundColor.RedColor);
                return false;
            }
        }

        /// <summary>
        /// Uploads testLog with interface version "3.0" after setting testResult to the enum's
        /// integer. CheckSn and Authorize must already have filled its other fields. Only the log
        /// record reflects the outcome; no status text is shown.
        /// </summary>
        public override bool TestLogToCloud(EnumStationStatus enumStation)
        {
            testLog.testResult = (int)enumStation;
            testlogRsp testlogRsp = CalrebexCloudHelp.CallRemoteInterface<IProductionTestLogAtopServiceModle, testlogRsp>(testLog, "s.pt.production.log.test.add", "3.0");
            if (testlogRsp.success)
            {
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
                return false;
            }
        }

        /// <summary>
        /// 双次测试
        /// </summary>
        public override bool DoubleCheck(ref string ErrorMsg)
        {
            // The second check writes nothing. Unlike Authorize it has no tooling power cycle and
            // no step timing, only Function.ResetModel before the port opens. It reads the
            // fingerprint, PID and auth key and asks the cloud to check them.
            subGComServer = this.BurnAuthorizeUc.ComServer is SubGComServer ? (SubGComServer)BurnAuthorizeUc.ComServer : null;
            subGAuthorizeBll.subGComServer = subGComServer;
            this.setContent(Function.GetThemeDictionarytostring("Lang_TheTwoTestReady"), 0, BackgroundColor.DarkOrangeColor);
            Function.ResetModel(subGComServer);
            if (subGComServer != null && subGComServer.Start())
            {
                subGComServer.ConnectEntity.ClearBuffer();
                //进入测试指令
                EnterTestModeRsp enterTestModeRsp = new EnterTestModeRsp();
                EnterTestModeReq enterTestModeReq = new EnterTestModeReq();
                enterTestModeReq.ChannelNumber = chanel;
                // Test mode is entered with the same channel number as in Authorize; its flags
                // decide which reads follow.
                if (!subGAuthorizeBll.SwitchTestMode(enterTestModeReq, ref enterTestModeRsp))
                {
                    this.setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest");
                    return false;
                }
                this.setContent(Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccessfully"), 0.1, BackgroundColor.DarkOrangeColor);
                //模组通讯指纹获取
                GetFirmwareFingerRsp getFirmwareFingerRsp = new GetFirmwareFingerRsp();
                if (!subGAuthorizeBll.FirmwareFingerprint(ref getFirmwareFingerRsp))
                {
                    this.setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed");
                    return false;
                }
                this.setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintFatchSuccessful"), 0.2, BackgroundColor.DarkOrangeColor);

                //平台配置中 DoubleCheck 项未勾选测试时，跳过GPIO与RSSI测试
                if (!tokenInfo.ShowOrderMsg || _setModel.NewPlatformName?.FirstOrDefault(p => p.Name == "DoubleCheck" && p.Test == false) == null)
                {
                    //检查GPIO
                    if (_setModel.GpioTest)
                    {
                        if (!subGAuthorizeBll.GPIOTest())
                        {
                            this.setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestFailed"), -1, BackgroundColor.RedColor);
                            ErrorMsg = Function.GetThemeDictionarytostring("Lang_GPIOTestFailed");
                            return false;
                        }
                        this.setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestSuccess"), 0.4, BackgroundColor.DarkOrangeColor);
                    }

                    //检查RSSI
                    if (_setModel.RssiTest)
                    {
                        //RSSI测试进去
                        RFTestReq rFTestReq = new RFTestReq() { Send = 30 };
                        RFTestRsp rFTestRsp = new RFTestRsp();
                        if (!subGAuthorizeBll.TestRF(rFTestReq, ref rFTestRsp))
                        {
                            this.setContent(Function.GetThemeDictionarytostring("Lang_11006") + rFTestRsp.Recieve, -1, BackgroundColor.RedColor);
                            ErrorMsg = Function.GetThemeDictionarytostring("Lang_11006") + rFTestRsp.Recieve;
                            return false;
                        }
                        this.setContent(Function.GetThemeDictionarytostring("Lang_01006"), 0.6, BackgroundColor.DarkOrangeColor);
                    }
                }

                // The expected PID is built the same way as in Authorize: the token ProductId, or
                // "00000000" when it is empty.
                PIDReq pIDReq = new PIDReq()
                {
                    PID = tokenInfo.result.ProductId != string.Empty ? tokenInfo.result.ProductId : "00000000"
                };
                PIDRsp pIDRsp = new PIDRsp();
                if (enterTestModeRsp.IsWritePid)
                {
                    if (!subGAuthorizeBll.GetPid(ref pIDRsp))
                    {
                        this.setContent(Function.GetThemeDictionarytostring("Lang_11027"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11027");
                        return false;
                    }
                    if (pIDRsp.PID == pIDReq.PID)
                    {
                        this.setContent(Function.GetThemeDictionarytostring("Lang_01027"), 0.8, BackgroundColor.DarkOrangeColor);
                    }
                    else
                    {
                        this.setContent(Function.GetThemeDictionarytostring("Lang_110281"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_110281");
                        return false;
                    }
                }
                AuzkeyRsp authkeyRsp = new AuzkeyRsp();
                // authModelRsp.result is created only when IsWriteAuzkey is set, and then holds
                // just the key read back. Otherwise the response object goes to the cloud check as
                // constructed.
                EvriVan.Model.AuthModelRsp authModelRsp = new EvriVan.Model.AuthModelRsp();
                if (enterTestModeRsp.IsWriteAuzkey)
                {
                    if (!subGAuthorizeBll.GetAuzkey(ref authkeyRsp))
                    {
                        this.setContent(Function.GetThemeDictionarytostring("Lang_11041"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11041");
                        return false;
                    }
                    this.setContent(Function.GetThemeDictionarytostring("Lang_01041"), 0.9, BackgroundColor.DarkOrangeColor);
                    authModelRsp.result = new EvriVan.Model.AuthResult();
                    authModelRsp.result.accessKey = authkeyRsp.AuzKey;
                }
                //云端校验授权信息
                if (tokenInfo.ShowOrderMsg)
                {
                    // Uses the ".check" endpoints rather than Authorize's ".validate" ones.
                    // Failures return without setting ErrorMsg.
                    if (!subGAuthorizeBll.CloudCheck(authkeyRsp, authModelRsp, Sn, nodeResetModelRsp.result.requestId,CurStationInfo.Code, "s.pt.dev.production.auth.check"))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!subGAuthorizeBll.TokenCloudCheck(authkeyRsp, authModelRsp, Sn, "s.pt.dev.production.token.auth.check"))
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Same serial-start failure handling as in Authorize, including ErrorMsg.
                logInfo.Message = "串口启动失败";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                this.setContent("串口启动失败", -1, BackgroundColor.RedColor);
                ErrorMsg = "串口启动失败";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops the stopwatch and records the elapsed time, truncated to whole milliseconds, with
        /// the given standard and longest limits and the step name; for example, 1234.8 ms is
        /// stored as 1234. The record is added to the control's TestTimemodel on the UI dispatcher
        /// without waiting. The stopwatch is then reset, so the next Start counts from zero.
        /// </summary>
        public void testtimestop(System.Diagnostics.Stopwatch sw, int StandardTime, int LongestTime, string testName)
        {
            sw.Stop();
            TestTimeModel Test = new TestTimeModel();
            Test.TestTime = (int)sw.Elapsed.TotalMilliseconds;
            Test.StandardTime = StandardTime;
            Test.LongestTime = LongestTime;
            Test.TestName = testName;
            ThreadPool.QueueUserWorkItem((a) =>
            {
                // The pool thread installs a dispatcher context only so that
                // SynchronizationContext.Current reaches the UI dispatcher. Post then queues the
                // Add on the UI thread.
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    this.BurnAuthorizeUc.TestTimemodel.Add(Test);
                }, null);
            });
            // Reset zeroes the elapsed time and leaves the stopwatch stopped, so every timed step
            // must call Start again.
            sw.Reset();
        }

        /// <summary>
        /// Checks the token replacement record for this serial before touching the module. A failed
        /// lookup returns false, and a record with status 1 returns true at once. Otherwise it
        /// resets the module, enters test mode, reads the MAC and, when flagged, the auth key, adds
        /// a record if none existed, and sends the collected data to the replacement check.
        /// </summary>
        public override bool ReplacementInfoCheck()
        {
            subGComServer = this.BurnAuthorizeUc.ComServer is SubGComServer ? (SubGComServer)this.BurnAuthorizeUc.ComServer : null;
            subGAuthorizeBll.subGComServer = subGComServer;
            ReplacementSnGetRsp replacementSnGet = new ReplacementSnGetRsp();
            if (!subGAuthorizeBll.ReplacementSnGet(Sn, tokenInfo.result.Id, ref replacementSnGet))
            {
                return false;
            }
            // Only data with status 1 short-circuits to success; null data or any other status
            // continues to the module.
            if (replacementSnGet.data != null && replacementSnGet.data.status == 1)
            {
                return true;
            }
            Function.ResetModel(subGComServer);
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            if (subGComServer != null && subGComServer.Start())
            {
                subGComServer.ConnectEntity.ClearBuffer();
                //进入测试指令
                EnterTestModeRsp enterTestModeRsp = new EnterTestModeRsp();
                EnterTestModeReq enterTestModeReq = new EnterTestModeReq();
                enterTestModeReq.ChannelNumber = chanel;
                sw.Start();
                // Test mode is timed against 2000 and 15000 ms, as in Authorize.
                if (!subGAuthorizeBll.SwitchTestMode(enterTestModeReq, ref enterTestModeRsp))
                {
                    testtimestop(sw, 2000, 15000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                    return false;
                }
                testtimestop(sw, 2000, 15000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                this.setContent(Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccessfully"), 0.5, BackgroundColor.DarkOrangeColor);
                //读取MAC信息
                MACRsp mACRsp = new MACRsp();
                sw.Start();
                // The MAC read here is sent to the replacement check below.
                if (!subGAuthorizeBll.GetMac(ref mACRsp))
                {
                    testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_GetMac"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_GetMacFailed"), -1, BackgroundColor.RedColor);
                    return false;
                }
                testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_GetMac"));
                this.setContent(Function.GetThemeDictionarytostring("Lang_GetMacSuccess"), 0.7, BackgroundColor.DarkOrangeColor);
                AuzkeyRsp authkeyRsp = new AuzkeyRsp();
                EvriVan.Model.AuthModelRsp authModelRsp = new EvriVan.Model.AuthModelRsp();
                if (enterTestModeRsp.IsWriteAuzkey)
                {
                    //读取authkey
                    sw.Start();
                    // The auth key is read only when the test-mode reply flags it; the replacement
                    // check uses this key.
                    if (!subGAuthorizeBll.GetAuzkey(ref authkeyRsp))
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetAuzkey"));
                        this.setContent(Function.GetThemeDictionarytostring("Lang_11041"), -1, BackgroundColor.RedColor);
                        return false;
                    }
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetAuzkey"));
                    this.setContent(Function.GetThemeDictionarytostring("Lang_01041"), 0.9, BackgroundColor.DarkOrangeColor);
                    authModelRsp.result = new EvriVan.Model.AuthResult();
                    authModelRsp.result.accessKey = authkeyRsp.AuzKey;
                }
                #region 新的Token回写检测验证

                //未添加记录
                if (replacementSnGet.data == null)
                {
                    sw.Start();
                    // A record is added only when the lookup returned none. An existing record
                    // with another status goes straight to the check.
                    if (!subGAuthorizeBll.ReplacementSnAdd(Sn, tokenInfo.result.Id))
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementAdd"));
                        return false;
                    }
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementAdd"));
                }
                sw.Start();
                // The MAC is passed in two argument positions. When IsWriteAuzkey is false, the
                // key comes from an AuzkeyRsp that no read has filled.
                if (!subGAuthorizeBll.ReplacementCheck(mACRsp.MAC, Sn, mACRsp.MAC, tokenInfo.result.Id, authkeyRsp.AuzKey))
                {
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementCheck"));
                    return false;
                }
                testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementCheck"));
                #endregion 新的Token回写检测验证
            }
            else
            {
                logInfo.Message = "串口启动失败";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                this.setContent("串口启动失败", -1, BackgroundColor.RedColor);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Plain function test: module reset without a power cycle, test mode, then GPIO and RSSI
        /// if enabled. It makes no cloud calls, records no timings and sets no error message.
        /// </summary>
        public override bool Test()
        {
            subGComServer = this.BurnAuthorizeUc.ComServer is SubGComServer ? (SubGComServer)this.BurnAuthorizeUc.ComServer : null;

            subGAuthorizeBll.subGComServer = subGComServer;
            this.setContent(Function.GetThemeDictionarytostring("Lang_TestReady"), 0, BackgroundColor.DarkOrangeColor);
            Function.ResetModel(subGComServer);
            if (subGComServer != null && subGComServer.Start())
            {
                subGComServer.ConnectEntity.ClearBuffer();
                //进入测试指令
                EnterTestModeRsp enterTestModeRsp = new EnterTestModeRsp();
                EnterTestModeReq enterTestModeReq = new EnterTestModeReq();
                enterTestModeReq.ChannelNumber = chanel;
                if (!subGAuthorizeBll.SwitchTestMode(enterTestModeReq, ref enterTestModeRsp))
                {
                    this.setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                    return false;
                }
                this.setContent(Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccessfully"), 0.1, BackgroundColor.DarkOrangeColor);
                //检查GPIO
                if (_setModel.GpioTest)
                {
                    if (!subGAuthorizeBll.GPIOTest())
                    {
                        this.setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestFailed"), -1, BackgroundColor.RedColor);
                        return false;
                    }
                    this.setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestSuccess"), 0.4, BackgroundColor.DarkOrangeColor);
                }

                //检查RSSI
                if (_setModel.RssiTest)
                {
                    //RSSI测试进去
                    RFTestReq rFTestReq = new RFTestReq() { Send = 30 };
                    RFTestRsp rFTestRsp = new RFTestRsp();
                    if (!subGAuthorizeBll.TestRF(rFTestReq, ref rFTestRsp))
                    {
                        this.setContent(Function.GetThemeDictionarytostring("Lang_11006") + rFTestRsp.Recieve, -1, BackgroundColor.RedColor);
                        return false;
                    }
                    this.setContent(Function.GetThemeDictionarytostring("Lang_01006"), 0.6, BackgroundColor.DarkOrangeColor);
                }
            }
            else
            {
                logInfo.Message = "串口启动失败";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                this.setContent("串口启动失败", -1, BackgroundColor.RedColor);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 联合工站检测：模组里的PID等于本通道Id（同Zigbee）
        /// </summary>
        public override bool JointStationCheck()
        {
            // as yields null when the control's server is another type, and the check below turns
            // that into failure.
            subGComServer = BurnAuthorizeUc.ComServer as SubGComServer;
            subGAuthorizeBll.subGComServer = subGComServer;
            setContent(Function.GetThemeDictionarytostring("Lang_TheTwoTestReady"), 0, BackgroundColor.DarkOrangeColor);
            Function.ResetModel<SubGComServer>(subGComServer);
            if (subGComServer == null || !subGComServer.Start())
            {
                return false;
            }
            subGComServer.ConnectEntity.ClearBuffer();
            var enterTestModeRsp = new EnterTestModeRsp();
            // The result of entering test mode is not checked; the PID read decides the outcome.
            subGAuthorizeBll.SwitchTestMode(new EnterTestModeReq { ChannelNumber = chanel }, ref enterTestModeRsp);
            var getPIDRsp = new PIDRsp();
            if (!subGAuthorizeBll.GetPid(ref getPIDRsp))
            {
                setContent(Function.GetThemeDictionarytostring("Lang_11027"), -1, BackgroundColor.RedColor);
                return false;
            }
            setContent(Function.GetThemeDictionarytostring("Lang_01027"), 0.8, BackgroundColor.DarkOrangeColor);
            // Returns true only when the PID read back equals Id exactly; for example, Id "03"
            // matches only a PID of "03". A mismatch returns false without a status message.
            return getPIDRsp.PID == Id;
        }

        /// <summary>
        /// 独立授权（004）：关闭本工位串口，授权库初始化，复位模组后授权（同Zigbee）
        /// </summary>
        public override bool IndependentAuthorize()
        {
            // Authorizes through the independent library instead of the BLL's step sequence.
            return RunIndependentAuth(false);
        }

        /// <summary>
        /// 独立授权二次检测（004）
        /// </summary>
        public override bool IndependentDoubleCheck()
        {
            return RunIndependentAuth(true);
        }

        /// <summary>
        /// Shared by IndependentAuthorize (check false) and IndependentDoubleCheck (check true).
        /// The station's open port is stopped, the library is initialized on PortName, and the
        /// module is reset through a brief reopen of the station port. Then Auth or AuthCheck runs
        /// for Sn. Library errors go into a new ErrorMsgInfoModel so that GetErrorMsgInfo reports
        /// them.
        /// </summary>
        private bool RunIndependentAuth(bool check)
        {
            subGComServer = BurnAuthorizeUc.ComServer as SubGComServer;
            subGAuthorizeBll.subGComServer = subGComServer;
            // The port is stopped only when a server exists and its connection is open; a closed
            // or missing port is left alone.
            if (subGComServer != null && subGComServer.ConnectEntity.IsOpen)
            {
                subGComServer.Stop();
            }
            var independentAuth = new Calrebex.IndependentAuthorize.IndependentAuth();
            // Every progress event from the library shows its message at a fixed progress of 0.2.
            independentAuth.progressEvent += (s, e) => setContent(e.Message, 0.2, BackgroundColor.DarkOrangeColor);
            string getErrorCode = string.Empty, message = string.Empty;
            // int.Parse on AuthorizeBaudRate throws for empty or non-numeric text; for example,
            // "115200" becomes 115200.
            if (!independentAuth.AuthInit_SerialPort(WorkOrderInfo.result.OrderCode, PortName, int.Parse(_setModel.AuthorizeBaudRate), CurStationInfo.Code))
            {
                // The error code is fetched but only the message is kept.
                independentAuth.GetErrorCode(ref getErrorCode, ref message);
                subGAuthorizeBll.errorMsgInfo = new ErrorMsgInfoModel { Msg = message };
                setContent("初始化失败", 0.2, BackgroundColor.RedColor);
                return false;
            }
            setContent("初始化成功", 0.2, BackgroundColor.DarkOrangeColor);
            // The station port is started just long enough to reset the module and is stopped
            // again before the library authorizes.
            if (subGComServer != null)
            {
                subGComServer.Start();
                Function.ResetModel<SubGComServer>(subGComServer);
                subGComServer.Stop();
            }
            // check chooses AuthCheck over Auth. A failure is shown with the orange color at
            // progress -1.
            if (!(check ? independentAuth.AuthCheck(Sn) : independentAuth.Auth(Sn)))
            {
                independentAuth.GetErrorCode(ref getErrorCode, ref message);
                subGAuthorizeBll.errorMsgInfo = new ErrorMsgInfoModel { Msg = message };
                setContent(check ? "独立授权二次检测失败" : "独立授权失败", -1, BackgroundColor.DarkOrangeColor);
                return false;
            }
            setContent(check ? "独立授权二次检测成功" : "独立授权成功", 0.8, BackgroundColor.DarkOrangeColor);
            // Only a non-negative UsedAmount updates PassAmount and rebroadcasts the work order; a
            // negative value leaves the count unchanged.
            if (independentAuth.UsedAmount >= 0)
            {
                WorkOrderInfo.result.PassAmount = independentAuth.UsedAmount.ToString();
                Messenger.Default.Send(WorkOrderInfo, "WorkOrderInfo");
            }
            return true;
        }

        public override int GetStackedBoard(ref string msg)
        {
            // This type does not support stacked boards; callers get NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// 拼板烧录：Sub-G模组经J-Link烧录（同Do_download）
        /// </summary>
        public override bool PanelBurn()
        {
            // Panel burning runs the same single-module flash, so it has Do_download's checks on
            // the probe serial and the firmware path.
            return Do_download();
        }
    }
}
