/*
 * Drives one test channel's BLE module through firmware burning, authorization, re-checks and
 * cloud reporting, as overrides of the BurnAuthorize steps. The constructor subscribes to token
 * and work-order messages, and almost every step reads that data, so both messages must arrive
 * before CheckSn or Authorize run. CheckSn stores the station reset reply, and its requestId later
 * feeds Register, CloudCheck and Stationstatus, so CheckSn has to succeed first. Module-facing
 * methods such as Authorize, DoubleCheck and Test take the protocol server from
 * BurnAuthorizeShowUc, build a BleAuthorizeBLL around it, time each step with testtimestop and
 * append pass or fail items to record. TestLogToCloud then serializes record and uploads it.
 * Burning picks its route from the chip string in the token: the BurnCollection library, serial
 * line toggling, external command-line tools whose text output is parsed, or attribute-tagged
 * methods found by reflection.
 */
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using EvriVan.BLL;
using EvriVan.Help;
using EvriVan.Help.ToolingBoard;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Model.Attribute;
using EvriVan.ModuleType.Ble.Model;
using EvriVan.Style;
using EvriVan.UC;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Calrebex.BurnCollection;
using Calrebex.IndependentAuthorize;
using Calrebex.Model;
using Calrebex.Module;
using Calrebex.Module.LogTool.Models;
using Calrebex.Module.ProtocolServer;
using Calrebex.Module.ProtocolServer.BleCom;
using Calrebex.Module.ProtocolServer.WiFiCom;
using EnterTestModeRsp = Calrebex.Module.ProtocolServer.BleCom.EnterTestModeRsp;
using GetMasterFirmwareFingerRsp = Calrebex.Module.ProtocolServer.BleCom.GetMasterFirmwareFingerRsp;
using SetCountryCodeReq = Calrebex.Module.ProtocolServer.BleCom.SetCountryCodeReq;

namespace EvriVan.ModuleType.Ble
{
    /// <summary>
    /// One instance serves one channel: BleID, Id and JLinkSN come from the constructor, while the
    /// settings, port, Sn and station are assigned by the caller before any step runs.
    /// </summary>
    public class BleBurnAuthorize : BurnAuthorize
    {
        /// <summary>
        /// 授权工单信息
        /// </summary>
        WorkOrderInfoModel WorkOrderInfo;
        /// <summary>
        /// Each module-facing method reassigns this from BurnAuthorizeShowUc.ComServer with an
        /// as-cast, so it is null whenever ComServer is not this BleComServer type. The methods
        /// that test it before Start treat null as a serial start failure.
        /// </summary>
        private Calrebex.Module.ProtocolServer.BleCom.BleComServer _bleComServer;
        /// <summary>
        /// 授权Log
        /// </summary>
        private readonly LogBurnAuthorizeInfo _logInfo;
        /// <summary>
        /// Token信息
        /// </summary>
        private TokenInfoModel _tokenInfo;
        /// <summary>
        /// Settings, port name, Sn, test log and station are set from outside. The constructor only
        /// assigns Id and testLog, so the others must be filled before CheckSn, Do_download or
        /// Authorize are called.
        /// </summary>
        public override SettingModel _setModel { get; set; }
        public override string PortName { get; set; }
        public override string Sn { get; set; }
        public override string Id { get; set; }
        public override Log.IProductionTestLogAtopServiceModle testLog { get; set; }
        public override StationInfo CurStationInfo { get; set; }
        /// <summary>
        /// Supplies ComServer to every step that talks to the module, and receives the
        /// TestTimeModel entries that testtimestop posts to its TestTimemodel collection.
        /// </summary>
        public BurnAuthorizeShowUc BurnAuthorizeShowUc;
        /// <summary>
        /// UI callback that takes a message, a progress value and a colour. The calls in this class
        /// pass fractions such as 0.2 or 0.85, 0, or -1, and some come from process output handlers
        /// running on reader threads rather than the caller's thread.
        /// </summary>
        private readonly Action<string, double, Color> _setContent;
        /// <summary>
        /// Returns null until a step has created babll. Later steps replace babll with a new
        /// instance, so this returns the error info of the most recent instance only.
        /// </summary>
        public override ErrorMsgInfoModel GetErrorMsgInfo()
        {
            return babll?.errorMsgInfo;
        }
        /// <summary>
        /// Recreated at the start of most module-facing steps with the current token, settings and
        /// log. Do_download creates it only in its phy6222 and efr32 branches, because only those
        /// branches write error details into it.
        /// </summary>
        public BleAuthorizeBLL babll;
        /// <summary>
        /// Set by CheckSn from the station reset call. Stationstatus always reads result.requestId
        /// from it, and Authorize, CancelSecondTest and DoubleCheck read it for order-based tokens,
        /// so CheckSn must have succeeded before these run.
        /// </summary>
        private NodeResetModelRsp nodeResetModelRsp;
        /// <summary>
        /// Written by p_OutputDataReceived as tool output lines are recognized, and returned by the
        /// tlsr82xx and nrf5x download tasks. Nothing in this class clears it between runs, so a
        /// run in which no known line appears returns the value left by an earlier run.
        /// </summary>
        private bool downloadresult;
        /// <summary>
        /// Read only by the EvkMonitor burn branch of Do_download.
        /// </summary>
        private int BleID;
        /// <summary>
        /// Authorize fills both the GPIO flag and the RSSI values. DoubleCheck and Test set only
        /// the GPIO flag, and TestLogToCloud copies the failure code into it.
        /// </summary>
        public testResultData testResult;

        /// <summary>
        /// Appended to the commander command lines in the efr32 branch. JlinkDo_download refuses to
        /// run when it is empty or holds anything other than letters and digits.
        /// </summary>
        private string JLinkSN = string.Empty;
        /// <summary>
        /// Collects the TestItemRecord entries of this channel's run in the order the steps finish.
        /// TestLogToCloud stamps it, stores it locally and serializes it into the uploaded log.
        /// </summary>
        public TestRecordChild record { get; set; }

        /// <summary>
        /// Creates fresh log, record and result objects and subscribes to two Messenger tokens.
        /// Until messages under "BllTokenInfo" and "BllWorkOrderInfo" have been sent, _tokenInfo
        /// and WorkOrderInfo stay null and every step that reads them throws.
        /// </summary>
        public BleBurnAuthorize(BurnAuthorizeShowUc burnAuthorizeShowUc, Action<string,double,Color> a, int _BleID, string _id, string _JLinkSN)
        {
            BleID = _BleID;
            _logInfo = new LogBurnAuthorizeInfo();
            testLog = new IProductionTestLogAtopServiceModle();
            record = new TestRecordChild();
            JLinkSN = _JLinkSN;
            Id = _id;
            testResult = new testResultData();
            testResult.Gpio = new GPIO();
            testResult.Rssi = new RSSI();
            // The log's PortName and Sn are copied at the moment a token message arrives. If those
            // properties change later, _logInfo keeps the old values until the next token message.
            Messenger.Default.Register<TokenInfoModel>(this, "BllTokenInfo", msg =>
            {
                _tokenInfo = msg;
                _logInfo.Token = _tokenInfo?.result?.Id;
                _logInfo.PortName = PortName;
                _logInfo.Sn = Sn;
            });
            Messenger.Default.Register<WorkOrderInfoModel>(this, "BllWorkOrderInfo", msg =>
            {
                // Keeps the object returned by Function.Clone instead of the sent instance. A null
                // message clears the field, after which CheckSn, Stationstatus and the independent
                // authorize methods cannot read WorkOrderInfo.result.
                WorkOrderInfo = msg != null ? Function.Clone(msg) : null;
            });
            BurnAuthorizeShowUc = burnAuthorizeShowUc;

            _setContent = a;
        }

        /// <summary>
        /// Fills the cloud test log header, optionally asks the cloud whether Sn has already passed
        /// this station, then asks the cloud to reset the station. It returns true only when that
        /// reset call succeeds.
        /// </summary>
        public override bool CheckSn()
        {
            // The start time is stamped here, so the record spans from the Sn check to the EndTime
            // set in TestLogToCloud.
            record.StartTime = DateTime.Now;
            // These header reads need WorkOrderInfo, CurStationInfo and _tokenInfo to be set. A
            // null in any of them throws NullReferenceException before any cloud call is made.
            testLog.orderCode = WorkOrderInfo.result.OrderCode;
            testLog.nodeCode = CurStationInfo.Code;
            testLog.sn = Sn;
            testLog.ptVersion = Common.SoftwareInfo.SftVersion;
            testLog.tokenId = _tokenInfo.result.Id;

            // The pass check runs only for order-based tokens with StationCheck enabled. Otherwise
            // the method goes straight to the station reset.
            if (_tokenInfo.ShowOrderMsg && _setModel.StationCheck)
            {
                dynamic ta = new System.Dynamic.ExpandoObject();
                ta.sn = Sn;
                ta.nodeCode = CurStationInfo.Code;
                // The remote call uses interface version "2.0". A result of true means Sn has
                // already passed this station, which blocks the run. A result of false lets the
                // method continue to the reset with an orange notice.
                CheckkStationRsp checkkStationRsp = Help.CalrebexCloudHelp.CallRemoteInterface<dynamic, CheckkStationRsp>(ta, "s.pt.dev.check.node.isPassed", "2.0");
                // A null reply is logged and shown as a failure of the station-status query, and
                // the run stops.
                if (checkkStationRsp==null)
                {
                    _logInfo.Message = "SN的过站状态:云端返回null";
                    _logInfo.Result = false;
                    Log.Log.SetInfo(_logInfo);
                    _setContent("获取SN的过站状态：", -1, BackgroundColor.RedColor);
                    return false;
                }
                if (checkkStationRsp.success)
                {
                    if(checkkStationRsp.result)
                    {
                        _logInfo.Message = "SN的过站状态:已过站";
                        _logInfo.Result = false;
                        Log.Log.SetInfo(_logInfo);
                        _setContent("当前SN的过站状态：已过站", -1, BackgroundColor.RedColor);
                        return false;
                    }
                    else
                    {
                        // The not-passed case is still logged with Result false, but it falls
                        // through to the reset instead of returning.
                        _logInfo.Message = "SN的过站状态:未过站";
                        _logInfo.Result = false;
                        Log.Log.SetInfo(_logInfo);
                        _setContent("获取SN的过站状态：未过站", -1, BackgroundColor.DarkOrangeColor);
                    }
                }
                else
                {
                    // An unsuccessful reply shows the cloud's errorMsg with progress 0 and stops
                    // without writing a log entry.
                    _setContent(checkkStationRsp.errorMsg, 0, BackgroundColor.RedColor);
                    return false;
                }
            }

            // The reset request carries Sn, the station code and the order code. Its reply is kept
            // in nodeResetModelRsp so later steps can read its requestId.
            dynamic tb = new System.Dynamic.ExpandoObject();
            tb.sn = Sn;
            tb.stationCode = CurStationInfo.Code;
            tb.orderCode = WorkOrderInfo.result.OrderCode;
            nodeResetModelRsp = Help.CalrebexCloudHelp.CallRemoteInterface<dynamic, NodeResetModelRsp>(tb, "s.pt.dev.production.station.reset");
            // A null reply is reported as a station reset failure with a prompt to check the
            // network.
            if (nodeResetModelRsp == null)
            {
                _logInfo.Message = "工位重置" + Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                _logInfo.Result = false;
                Log.Log.SetInfo(_logInfo);
                _setContent(Function.GetThemeDictionarytostring("Lang_StationResetFailed") + Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                return false;
            }
            if (nodeResetModelRsp.success)
            {
                // The cloud's amount is stored as a string in PassAmount on this class's
                // WorkOrderInfo object. Nothing is broadcast at this point.
                WorkOrderInfo.result.PassAmount = nodeResetModelRsp.result.amount.ToString();
                _setContent(Function.GetThemeDictionarytostring("Lang_StationResetSuccess") , 0, BackgroundColor.DarkOrangeColor);
                return true;
            }
            else
            {
                // An unsuccessful reset shows the cloud's errorMsg and returns false. In that case
                // nodeResetModelRsp holds a reply whose result the later steps cannot rely on.
                _setContent(nodeResetModelRsp.errorMsg, 0, BackgroundColor.RedColor);
                return false;
            }
        }

        /// <summary>
        /// Resets or power-cycles the module, burns firmware by the route chosen from the token's
        /// ModuleModelChip and BleBurnWay, and records a timed item for the reset and one for the
        /// burn. It returns the burn result.
        /// </summary>
        public override bool Do_download()
        {
            Stopwatch sw = new Stopwatch();

            sw.Start();
            _setContent(Function.GetThemeDictionarytostring("Lang_BrunReady"), 0, BackgroundColor.DarkOrangeColor);
            _bleComServer = BurnAuthorizeShowUc.ComServer as Calrebex.Module.ProtocolServer.BleCom.BleComServer;
            // Calling Start on a Stopwatch that is already running has no effect, so timing still
            // counts from the first Start above.
            sw.Start();
            // When ResetModule fails, the power-on item is recorded as failed and the method
            // returns before any burn is attempted.
            if (!ResetModule())
            {
                TestItemRecord shut = new TestItemRecord();
                shut.Item = "模组重新上电";
                shut.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"));
                shut.Result = TestItemResult.Fail;
                record.ItemRecords.Add(shut);
                return false;
            }
            else
            {
                TestItemRecord bres = new TestItemRecord();
                bres.Item = "模组重新上电";
                bres.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"));
                bres.Result = TestItemResult.Pass;
                record.ItemRecords.Add(bres);
            }
            // testtimestop stopped and reset the watch, so it is started again here to time the
            // burn alone.
            sw.Start();
            bool result;
            // The branches test lowercase substrings in this order, so the first matching key
            // wins. Strings that match none of "phy6222", "bk3432" or "efr32" fall through to the
            // BleBurnWay selection.
            if (_tokenInfo.result.ModuleModelChip.ToLower().Contains("phy6222"))
            {
                #region 烧录固件
                try
                {
                    // This branch creates babll first so the failure path below has an instance
                    // whose errorMsgInfo and ErrorCode it can fill.
                    babll = new BleAuthorizeBLL(this._bleComServer, this._setContent)
                    {
                        logInfo = _logInfo,
                        tokenInfo = _tokenInfo,
                        SetModel = _setModel
                    };
                    // The module is reset and the input buffer cleared. The protocol server is
                    // then stopped if its connection is open, so the port is closed by the time
                    // PHY6222Burn receives PortName.
                    Function.ResetModel(_bleComServer);
                    _bleComServer?.ConnectEntity?.ClearBuffer();
                    if (_bleComServer != null && _bleComServer.ConnectEntity.IsOpen)
                    {
                        _bleComServer.Stop();
                    }
                    _setContent(Function.GetThemeDictionarytostring("Lang_BrunStart"), 0, BackgroundColor.DarkOrangeColor);
                    Calrebex.BurnCollection.BurnCollection burn = new Calrebex.BurnCollection.BurnCollection();
                    // Library messages reach the UI through BurnMessageNew, which drops one
                    // constant start message. No progress handler is attached on this route.
                    burn.BurnMessageEvent += BurnMessageNew;
                    IList<Calrebex.BurnCollection.Model.FirmwareInfoModel> firmwareInfos = new List<Calrebex.BurnCollection.Model.FirmwareInfoModel>();
                    // Exactly one firmware file, the token's FirmwarePath, is burned, with
                    // IsNeedFormat set.
                    firmwareInfos.Add(new Calrebex.BurnCollection.Model.FirmwareInfoModel
                    {
                        FilePath = _tokenInfo.FirmwarePath,
                        IsNeedFormat = true
                    });
                    // The directory of the running assembly is passed to PHY6222Burn as its path
                    // argument.
                    var autoresetpath = Assembly.GetExecutingAssembly().Location;
                    autoresetpath = Path.GetDirectoryName(autoresetpath);
                    Calrebex.BurnCollection.Model.BurnResultModel res;
                    // int.Parse throws FormatException on a non-numeric BurnBaudRate. The catch
                    // below turns that into a false return.
                    result = burn.PHY6222Burn(PortName, int.Parse(_setModel.BurnBaudRate), firmwareInfos, autoresetpath, out res);
                    if (!result)
                    {
                        // On failure the library's MessageDetail and the constant error code
                        // "110521" are stored on babll, where GetErrorMsgInfo and TestLogToCloud
                        // read them.
                        babll.errorMsgInfo.Msg = res.MessageDetail;
                        babll.ErrorCode = "110521";
                    }
                }
                catch (Exception ex)
                {
                    // Any exception returns false at once, so no burn item is added to record for
                    // this attempt.
                    Log.Log.SetInfo("固件烧录：" + ex.Message);
                    return false;
                }
                #endregion
            }
            else if (_tokenInfo.result.ModuleModelChip.ToLower().Contains("bk3432"))
            {
                #region 烧录固件
                try
                {
                    // The bk3432 route sends no data from this process. It only drives the port's
                    // RTS and DTR lines and then watches DSR.
                    var signal = _bleComServer.GetConnectExtensions<IComPortSignal>();

                    // The same pair, RTS high and DTR low, is set three times 10 ms apart. Then
                    // 500 ms pass before polling starts.
                    signal.SetSignal(SignalType.RTS, true);
                    signal.SetSignal(SignalType.DTR, false);
                    System.Threading.Thread.Sleep(10);
                    signal.SetSignal(SignalType.RTS, true);
                    signal.SetSignal(SignalType.DTR, false);
                    System.Threading.Thread.Sleep(10);
                    signal.SetSignal(SignalType.RTS, true);
                    signal.SetSignal(SignalType.DTR, false);
                    System.Threading.Thread.Sleep(500);
                    int i = 0;
                    _setContent(Function.GetThemeDictionarytostring("Lang_BrunStart"), 0.1, BackgroundColor.DarkOrangeColor);
                    // DSR is polled every 100 ms, and i counts the polls that saw it low. If DSR
                    // never rises, the loop runs for i from 0 to 200, which is 201 polls or about
                    // 20 seconds, and leaves i at 201.
                    while (!signal.GetSignal(SignalType.DSR) && i <= 200)
                    {
                        i++;
                        System.Threading.Thread.Sleep(100);
                    }
                    // i exceeds 200 only when DSR never rose. A DSR seen on any poll, even the
                    // first one with i at 0, counts as a successful burn.
                    if (i > 200)
                    {
                        result = false;
                        _setContent(Function.GetThemeDictionarytostring("Lang_BrunFailed"), 0.2, BackgroundColor.DarkOrangeColor);
                    }
                    else
                    {
                        result = true;
                        _setContent(Function.GetThemeDictionarytostring("Lang_BrunSuccess"), 0.2, BackgroundColor.DarkOrangeColor);
                    }
                }
                catch (Exception ex)
                {
                    Log.Log.SetInfo("固件烧录：" + ex.Message);
                    return false;
                }
                #endregion
            }
            else if (_tokenInfo.result.ModuleModelChip.ToLower().Contains("efr32"))
            {
                // babll is created before any tool runs because JlinkDo_download writes the tool's
                // text output into babll.errorMsgInfo on error.
                babll = new BleAuthorizeBLL(this._bleComServer, this._setContent)
                {
                    logInfo = _logInfo,
                    tokenInfo = _tokenInfo,
                    SetModel = _setModel
                };
                // Each command is sent to cmd.exe as one line and ends with "&exit", so the shell
                // exits once the tool finishes.
                string cmd = string.Empty;
                // Strings containing "efr32mg21" erase with that device name. Any other "efr32"
                // string uses the generic name, and the inner else-if always holds because the
                // outer branch already matched "efr32".
                if (_tokenInfo.result.ModuleModelChip.ToLower().Contains("efr32mg21"))
                {
                    //https://www.silabs.com/wireless/bluetooth/efr32mg21-series-1-modules/device.brd4253a?tab=software
                    cmd = "tools\\efrxx\\commander.exe device pageerase --region @userdata -d efr32mg21 --serialno " + JLinkSN + "&exit";
                    // clear set to true switches JlinkDo_download to erase wording. A failed erase
                    // returns false before the flash and before the burn item is recorded.
                    if (!JlinkDo_download(cmd, true))
                        return false;
                }
                else if (_tokenInfo.result.ModuleModelChip.ToLower().Contains("efr32"))
                {
                    cmd = "tools\\efrxx\\commander.exe device pageerase --region @userdata -d efr32 --serialno " + JLinkSN + "&exit";
                    if (!JlinkDo_download(cmd, true))
                        return false;
                }
                // The flash command quotes FirmwarePath so a path containing spaces stays one
                // argument, and requests a mass erase before writing.
                cmd = "tools\\efrxx\\commander.exe flash \"" + _tokenInfo.FirmwarePath + "\" --device \"EFR32\" --masserase  --serialno " + JLinkSN + "&exit";
                result = JlinkDo_download(cmd);
            }
            else
            {
                // The tcdb branch and the final fallback branch run the same chip switch. Only
                // EvkMonitor takes a different route.
                if(_tokenInfo.BleBurnWay == SettingModel.bleBurn.tcdb)
                {
                    // "nrf52832" and "rtl8762c" select their own tasks. Every other string goes to
                    // do_tlsr82xx_download_task, which matches on FirmwareChip rather than
                    // ModuleModelChip and returns false for values it does not list.
                    switch (_tokenInfo.result.ModuleModelChip.ToLower())
                    {
                        case "nrf52832":
                            result = do_nrf5x_download_task();
                            break;
                        case "rtl8762c":
                            result = do_rtl8762c_download_task();
                            break;
                        default:
                            result = do_tlsr82xx_download_task();
                            break;
                    }
                }
                else if (_tokenInfo.BleBurnWay == SettingModel.bleBurn.EvkMonitor)
                {
                    string Err = string.Empty;
                    _setContent(Function.GetThemeDictionarytostring("Lang_Burning"), 0.2, BackgroundColor.DarkOrangeColor);
                    // A new TlUsb2_11 is created for each burn, and its progress callback is an
                    // empty lambda.
                    var tlUsb2 = new Calrebex.BurnCollection.Core.TlUsb2_11();
                    int errCode = 0;
                    // The EvkMonitor tool gets the BleID channel index and 30. The text of its error
                    // code is appended to the failure message.
                    result = tlUsb2.Test(p => { }, ref errCode, BleID, 30);
                    // The description of errCode is looked up even on success, but it is shown
                    // only when result is false.
                    Err = Calrebex.BurnCollection.Conf.InfoCodeDescription.GetCurrentInfoCodeDesc(errCode);
                    if (!result)
                    {
                        _setContent(Function.GetThemeDictionarytostring("Lang_BrunFailed")+ ":"+ Err, -1, BackgroundColor.RedColor);
                    }
                }
                else
                {
                    switch (_tokenInfo.result.ModuleModelChip.ToLower())
                    {
                        case "nrf52832":
                            result = do_nrf5x_download_task();
                            break;
                        case "rtl8762c":
                            result = do_rtl8762c_download_task();
                            break;
                        default:
                            result = do_tlsr82xx_download_task();
                            break;
                    }
                }
                
            }
            // Every branch that reaches this point records one burn item, timed from the restart
            // above against a 2000 ms standard and a 30000 ms limit.
            TestItemRecord bbres = new TestItemRecord();
            bbres.Item = "烧录固件";
            bbres.UsedTime = testtimestop(sw, 2000, 30000, "烧录固件");
            bbres.Result = result ? TestItemResult.Pass : TestItemResult.Fail;
            record.ItemRecords.Add(bbres);
            return result;
        }

        /// <summary>
        /// Stops the protocol server so the tool can open the port, runs mpcli with the port, baud
        /// rate and firmware path, and waits for it to exit. It returns true whatever the tool
        /// printed, since the rtl8762c branch of p_OutputDataReceived does nothing with the lines.
        /// </summary>
        private bool do_rtl8762c_download_task()
        {
            _bleComServer.Stop();
            Process p = new Process();
            p.StartInfo.FileName = "tools\\rtl8762c\\mpcli.exe";
            // The arguments are joined without quoting, so a FirmwarePath containing spaces
            // reaches mpcli as several arguments.
            p.StartInfo.Arguments = "-c " + PortName + " -b " +_setModel.BurnBaudRate+ " -P " + _tokenInfo.FirmwarePath + " -r -M 1";
            //不使用系统外壳程序启动
            p.StartInfo.UseShellExecute = false;
            //重定向标准输入
            p.StartInfo.RedirectStandardInput = true;
            //重定向标准输出
            p.StartInfo.RedirectStandardOutput = true;
            //重定向错误输出
            p.StartInfo.RedirectStandardError = true;
            //不显示DOS窗口
            p.StartInfo.CreateNoWindow = true;
            //注册异步事件响应，用于实时读取运行日志
            p.OutputDataReceived += new DataReceivedEventHandler(p_OutputDataReceived);
            //启动程序
            p.Start();
            //开始异步读取
            p.BeginOutputReadLine();
            // Standard error is read asynchronously with no ErrorDataReceived handler attached, so
            // its lines are drained and discarded.
            p.BeginErrorReadLine();
            // The parameterless WaitForExit also waits for the asynchronous readers to reach end
            // of stream, so no output event fires after Close.
            p.WaitForExit();
            //关闭进程
            p.Close();
            // The result does not depend on the exit code or on the output.
            return true;
        }

        /// <summary>
        /// Makes the tool's app_MP.bin match the token's firmware. It copies the file when the
        /// target is absent or when the MD5 results differ, then compares again. It returns false
        /// on a remaining mismatch or on any exception.
        /// </summary>
        private bool CheckFirmware()
        {
            try
            {
                // The first copy only covers a target that does not exist. The MD5 comparison
                // below then catches an existing but different file.
                if (!File.Exists("tools\\rtl8762c\\image\\app_MP.bin"))
                {
                    File.Copy(_tokenInfo.FirmwarePath, "tools\\rtl8762c\\image\\app_MP.bin",true);
                }
                if(FileHelp.MD5EncryptFile(_tokenInfo.FirmwarePath)!= FileHelp.MD5EncryptFile("tools\\rtl8762c\\image\\app_MP.bin"))
                {
                    File.Copy(_tokenInfo.FirmwarePath, "tools\\rtl8762c\\image\\app_MP.bin", true);
                }
                // The second comparison confirms the overwrite took effect before reporting
                // success.
                if (FileHelp.MD5EncryptFile(_tokenInfo.FirmwarePath) != FileHelp.MD5EncryptFile("tools\\rtl8762c\\image\\app_MP.bin"))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // Exceptions are printed to the console, not shown through _setContent.
                Console.WriteLine(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Chooses a batch file from FirmwareChip and FirmwareProtocolType, runs it with the
        /// firmware path and FilePathHelp.binPath() as arguments, and returns whatever the output
        /// handlers last stored in downloadresult.
        /// </summary>
        private bool do_tlsr82xx_download_task()
        {
            // An empty protocol type shows a tooltip message. The later returns for unknown chip
            // or type values show nothing.
            if(string.IsNullOrEmpty(_tokenInfo.result.FirmwareProtocolType))
            {
                _setContent(Function.GetThemeDictionarytostring("Lang_BleFirmProtocolTypeToolTip"), -1, BackgroundColor.RedColor);
                return false;
            }
            Process p = new Process();
            // The match uses lowercase FirmwareChip, not the ModuleModelChip that routed here. A
            // null FirmwareChip throws NullReferenceException before any process starts.
            switch (_tokenInfo.result.FirmwareChip.ToLower())
            {
                case "tlsr8250":
                    if (_tokenInfo.result.FirmwareProtocolType.ToLower()== "mesh")
                    {
                        //FirmwareProtocolType = 00 ,使用包名tlsr825x_mesh.bat批处理
                        p.StartInfo.FileName = "tools\\tlsr82xx\\tlsr825x_mesh.bat";
                    }
                    else
                    {
                        return false;
                    }
                    break;
                case "tlsr8266f512":
                    if (_tokenInfo.result.FirmwareProtocolType.ToLower()== "single-point")
                    {
                        //FirmwareProtocolType = 02,使用包名tlsr8266.bat批处理
                        p.StartInfo.FileName = "tools\\tlsr82xx\\tlsr8266.bat";
                    }
                    else if (_tokenInfo.result.FirmwareProtocolType.ToLower() == "mesh")
                    {
                        //FirmwareProtocolType = 00,使用包名tlsr8266_mesh.bat批处理
                        p.StartInfo.FileName = "tools\\tlsr82xx\\tlsr8266_mesh.bat";
                    }
                    else
                    {
                        return false;
                    }
                    break;
                case "tlsr8267":
                    if (_tokenInfo.result.FirmwareProtocolType.ToLower() == "mesh")
                    {
                        //FirmwareProtocolType = 00,使用包名tlsr8267_mesh.bat批处理
                        p.StartInfo.FileName = "tools\\tlsr82xx\\tlsr8267_mesh.bat";
                    }
                    else if (_tokenInfo.result.FirmwareProtocolType.ToLower() == "single-point")
                    {
                        //FirmwareProtocolType = 02,使用包名tlsr8267.bat单点批处理
                        p.StartInfo.FileName = "tools\\tlsr82xx\\tlsr8267.bat";
                    }
                    else
                    {
                        return false;
                    }
                    break;
                // For this chip both "single-point" and "mesh" map to the same tlsr825x_mesh.bat
                // file.
                case "tlsr82532f512":
                    if (_tokenInfo.result.FirmwareProtocolType.ToLower() == "single-point")
                    {
                        //FirmwareProtocolType = 02,使用包名tlsr825x_mesh.bat批处理
                        p.StartInfo.FileName = "tools\\tlsr82xx\\tlsr825x_mesh.bat";
                    }
                    else if (_tokenInfo.result.FirmwareProtocolType.ToLower() == "mesh")
                    {
                        //FirmwareProtocolType = 00,使用包名tlsr825x_mesh.bat批处理
                        p.StartInfo.FileName = "tools\\tlsr82xx\\tlsr825x_mesh.bat";
                    }
                    else
                    {
                        return false;
                    }
                    break;
                // tlsr8269 reuses the tlsr8267 batch files for both protocol types.
                case "tlsr8269":
                    if (_tokenInfo.result.FirmwareProtocolType.ToLower() == "single-point")
                    {
                        //FirmwareProtocolType = 02,使用包名tlsr8267.bat批处理
                        p.StartInfo.FileName = "tools\\tlsr82xx\\tlsr8267.bat";
                    }
                    else if (_tokenInfo.result.FirmwareProtocolType.ToLower() == "mesh")
                    {
                        //FirmwareProtocolType = 00,使用包名tlsr8267_mesh.bat批处理
                        p.StartInfo.FileName = "tools\\tlsr82xx\\tlsr8267_mesh.bat";
                    }
                    else
                    {
                        return false;
                    }
                    break;
                // An unlisted FirmwareChip returns false without starting a process or showing a
                // message.
                default:
                    return false;
            }
            // The two arguments are joined with one space and not quoted, so a FirmwarePath
            // containing spaces reaches the batch file as several arguments.
            p.StartInfo.Arguments = _tokenInfo.FirmwarePath + " " + FilePathHelp.binPath();
            //不使用系统外壳程序启动
            p.StartInfo.UseShellExecute = false;
            //重定向标准输入
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            // Both streams have handlers. Standard output lines can change downloadresult, while
            // standard error lines only post messages.
            p.OutputDataReceived += new DataReceivedEventHandler(p_OutputDataReceived);
            p.ErrorDataReceived += new DataReceivedEventHandler(p_ErrorDataReceived);

            try
            {
                p.Start();
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                // WaitForExit without a timeout blocks until the batch file ends and its
                // redirected output has passed through the handlers, so downloadresult is final
                // when it is read below.
                p.WaitForExit();
                p.Close();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                p.Close();
            }
            // The last recognized line decides the result. For example, a "file dowload to
            // 00000000" line followed by "connect failed" leaves false.
            return downloadresult;
        }

        /// <summary>
        /// Runs myrun.bat on FirmwarePath and returns downloadresult. The nrf52832 branch of the
        /// output handler only ever sets the field to true, so failure text reaches the user only
        /// through p_ErrorDataReceived.
        /// </summary>
        private bool do_nrf5x_download_task()
        {
            Process p = new Process();
            p.StartInfo.FileName = "tools\\nrf5x\\myrun.bat";

            p.StartInfo.Arguments = _tokenInfo.FirmwarePath;//参数
                                                            //不使用系统外壳程序启动
            p.StartInfo.UseShellExecute = false;
            //重定向标准输入
            p.StartInfo.RedirectStandardInput = true;
            //重定向标准输出
            p.StartInfo.RedirectStandardOutput = true;
            //重定向错误输出
            p.StartInfo.RedirectStandardError = true;
            //不显示DOS窗口
            p.StartInfo.CreateNoWindow = true;
            //注册异步事件响应，用于实时读取运行日志
            p.OutputDataReceived += new DataReceivedEventHandler(p_OutputDataReceived);
            // Standard error goes to p_ErrorDataReceived, which turns known tool and debugger
            // messages into red notices.
            p.ErrorDataReceived += new DataReceivedEventHandler(p_ErrorDataReceived);
            try
            {
                //启动程序
                p.Start();
                //开始异步读取
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                p.WaitForExit();
                //关闭进程
                p.Close();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                p.Close();
            }
            return downloadresult;
        }

        /// <summary>
        /// Maps known tool output lines to UI messages and to downloadresult, branching on
        /// lowercase ModuleModelChip. It runs on the process reader thread, and it skips the null
        /// Data that marks the end of the stream.
        /// </summary>
        private void p_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                // Any one of these nrf52832 milestones sets downloadresult to true, so a single
                // recognized line is enough for the task to report success.
                if (_tokenInfo.result.ModuleModelChip.ToLower() == "nrf52832")
                {
                    if (e.Data.Contains("Run."))
                    {
                        _setContent("复位中！", 0.1, BackgroundColor.DarkOrangeColor);
                        downloadresult = true;
                    }
                    else if (e.Data.Contains("Erasing addresses 0x0 to 0x5FFFF") || e.Data.Contains("Erasing code and UICR flash areas"))
                    {
                        _setContent("擦除成功！", 0.25, BackgroundColor.DarkOrangeColor);
                        downloadresult = true;
                    }
                    else if (e.Data.Contains("Erasing page at address 0x1D000"))
                    {
                        _setContent("烧录boot成功，烧录用户固件中...！", -1, BackgroundColor.DarkOrangeColor);
                        downloadresult = true;
                    }
                    else if (e.Data.Contains("Erasing page at address 0x29000"))
                    {
                        _setContent("烧录用户区成功，复位中...", 0.3, BackgroundColor.DarkOrangeColor);
                        downloadresult = true;
                    }
                }
                else if (_tokenInfo.result.ModuleModelChip.ToLower() == "rtl8762c")
                {

                }
                else
                {
                    // Order matters here: "Slave MCU Reset" is a prefix of "Slave MCU Reset
                    // Failed", so the failure text must be tested first or it would be taken as a
                    // successful reset.
                    if (e.Data.Contains("Slave MCU Reset Failed"))
                    {
                        _setContent(Function.GetThemeDictionarytostring("Lang_SlaveMCUResetFailed"), -1, BackgroundColor.DarkOrangeColor);
                        downloadresult = false;
                    }
                    else if (e.Data.Contains("Slave MCU Reset"))
                    {
                        _setContent(Function.GetThemeDictionarytostring("Lang_SlaveMCUReset"), 0.1, BackgroundColor.DarkOrangeColor);
                        downloadresult = true;
                    }
                    else if (e.Data.Contains("Flash Sector (4K) Erase at address 7f000"))
                    {
                        _setContent(Function.GetThemeDictionarytostring("Lang_EraseTheSuccess"), 0.25, BackgroundColor.DarkOrangeColor);
                        downloadresult = true;
                    }
                    else if (e.Data.Contains("TC32 EVK: Swire OK"))
                    {
                        _setContent(Function.GetThemeDictionarytostring("Lang_ResetSuccessfully"), -1, BackgroundColor.DarkOrangeColor);
                        downloadresult = true;
                    }
                    else if (e.Data.Contains("Flash Sector (4K) Erase & Program at address"))
                    {
                        _setContent(Function.GetThemeDictionarytostring("Lang_Burning"), 0.3, BackgroundColor.DarkOrangeColor);
                        downloadresult = true;
                    }
                    else if (e.Data.Contains("file dowload to 00000000"))
                    {
                        _setContent(Function.GetThemeDictionarytostring("Lang_BrunSuccess"), 0.5, BackgroundColor.DarkOrangeColor);
                        downloadresult = true;
                    }
                    else if (e.Data.Contains("connect failed"))
                    {
                        _setContent(Function.GetThemeDictionarytostring("Lang_ConnectionError"), -1, BackgroundColor.RedColor);
                        downloadresult = false;
                    }
                    else if (e.Data.Contains("TC32 EVK: Not Found"))
                    {
                        _setContent(Function.GetThemeDictionarytostring("Lang_NotFoundTC32"), -1, BackgroundColor.RedColor);
                        downloadresult = false;
                    }
                    else if (e.Data.Contains("Can not open file"))
                    {
                        _setContent(Function.GetThemeDictionarytostring("Lang_Cannotopenfile"), -1, BackgroundColor.RedColor);
                        downloadresult = false;
                    }
                    else if (e.Data.Contains("No Swire Slave Devic"))
                    {
                        _setContent(Function.GetThemeDictionarytostring("Lang_NoSwireSlaveDevic"), -1, BackgroundColor.RedColor);
                        downloadresult = false;
                    }
                }
            }
        }

        /// <summary>
        /// Turns known standard error lines into red messages and shows any other line as an
        /// unknown-error prefix followed by the line itself. It never changes downloadresult.
        /// </summary>
        private void p_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                if (e.Data.Contains("The file specified could not be found"))
                {
                    _setContent("找不到指定的文件！", -1, BackgroundColor.RedColor);
                }
                else if (e.Data.Contains("There is no debugger connected to the PC"))
                {
                    _setContent("没有调试程序连接到PC！", 0.5, BackgroundColor.RedColor);
                }
                else if (e.Data.Contains("JLinkARM DLL reported an error"))
                {
                    _setContent("jlinkarm错误！", 0.5, BackgroundColor.RedColor);
                }
                else if (e.Data.Contains("Can not open file"))
                {
                    _setContent("不能打开文件！", 0.5, BackgroundColor.RedColor);
                }
                else if(e.Data.Contains("No Swire Slave Device"))
                {
                    _setContent("连接中断", -1, BackgroundColor.RedColor);
                }
                else
                {
                    // Because every unmatched line lands here, a tool that writes progress to
                    // standard error shows each such line as an error.
                    _setContent("未知错误" + e.Data, -1, BackgroundColor.RedColor);
                }
            }
        }

        /// <summary>
        /// Runs one command line through cmd.exe, reads all of its standard output and judges the
        /// text. Any "ERROR" means failure, otherwise "DONE" means success, and anything else is a
        /// failure. babll must exist before this is called.
        /// </summary>
        public bool JlinkDo_download(string _cmd,bool clear=false)
        {
            // JLinkSN is appended to the command text, so an empty value or one with characters
            // other than letters and digits is refused before a shell starts. This return shows no
            // message.
            if (string.IsNullOrEmpty(JLinkSN) || !JLinkSN.All(char.IsLetterOrDigit))
                return false;
            Process p = new Process()
            {
                StartInfo =
                {
                    FileName = @"cmd.exe",
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                }
            };
            p.Start();
            // Standard error is read asynchronously with no handler, draining it while standard
            // output is read synchronously below.
            p.BeginErrorReadLine();
            if (clear)
            {
                _setContent(Function.GetThemeDictionarytostring("Lang_Erasure"), 0.1, BackgroundColor.DarkOrangeColor);
            }
            else
            {
                _setContent(Function.GetThemeDictionarytostring("Lang_BrunReady"), 0.1, BackgroundColor.DarkOrangeColor);
            }
            string burnCommand = _cmd;
            // The command goes to the shell's input as one line. Its trailing "&exit" ends cmd.exe
            // after the tool, which lets ReadToEnd return.
            p.StandardInput.WriteLine(burnCommand);
            p.StandardInput.AutoFlush = true;
            // ReadToEnd blocks until the shell closes its output, so a tool that never finishes
            // blocks this call as well.
            string output1 = p.StandardOutput.ReadToEnd();
            p.WaitForExit();

            // "ERROR" is checked before "DONE", so output containing both counts as failure. The
            // whole output is stored in babll.errorMsgInfo.Msg for the failure report.
            if (output1.Contains("ERROR"))
            {
                babll.errorMsgInfo.Msg = output1;
                _setContent(Function.GetThemeDictionarytostring("Lang_BrunFailed"), -1, BackgroundColor.RedColor);
                return false;
            }
            else if (output1.Contains("DONE"))
            {
                if (clear)
                    _setContent(Function.GetThemeDictionarytostring("Lang_Success"), -1, BackgroundColor.DarkOrangeColor);
                else
                    _setContent(Function.GetThemeDictionarytostring("Lang_BrunSuccess"), 0.5, BackgroundColor.DarkOrangeColor);
                Thread.Sleep(300);
                return true;
            }
            else
            {
                _setContent(Function.GetThemeDictionarytostring("Lang_BrunFailed"), 0.5, BackgroundColor.RedColor);
                return false;
            }
        }

        /// <summary>
        /// Compares the MD5 of the token's firmware with the EvkMonitor tool's boot1.bin. A
        /// mismatch or any exception returns false, and exceptions are only printed to the console.
        /// </summary>
        private bool EvkMonitorFileCheck()
        {
            try
            {
               
                if (FileHelp.MD5EncryptFile(_tokenInfo.FirmwarePath) != FileHelp.MD5EncryptFile("tools\\EvkMonitor\\platform\\default\\boot1.bin"))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the full authorization on an open protocol server. The order is test mode,
        /// fingerprint, optional GPIO, RSSI, OEM config and Homekit steps, device id, cloud
        /// registration and config write, then either the second-test route or a reset and readback
        /// with certificate and key writes and cloud validation. A failing step records a failed
        /// item where one is kept and returns false at once, but not every failure sets ErrorMsg.
        /// </summary>
        public override bool Authorize(ref string ErrorMsg)
        {
            this._bleComServer = this.BurnAuthorizeShowUc.ComServer as Calrebex.Module.ProtocolServer.BleCom.BleComServer;
            this._setContent(Function.GetThemeDictionarytostring("Lang_AuthReady"), 0.5, BackgroundColor.DarkOrangeColor);
            Stopwatch sw = new Stopwatch();
            // babll is built before the reset so all later calls share the same token, settings
            // and log object.
            babll = new BleAuthorizeBLL(this._bleComServer, this._setContent)
            {
                logInfo = _logInfo,
                tokenInfo = _tokenInfo,
                SetModel = _setModel
            };
            sw.Start();
            if (!ResetModule())
            {
                TestItemRecord shut = new TestItemRecord();
                shut.Item = "模组重新上电";
                shut.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"));
                shut.Result = TestItemResult.Fail;
                record.ItemRecords.Add(shut);
                return false;
            }
            else
            {
                TestItemRecord bres = new TestItemRecord();
                bres.Item = "模组重新上电";
                bres.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"));
                bres.Result = TestItemResult.Pass;
                record.ItemRecords.Add(bres);
            }
            // A null server or a failed Start skips everything below and ends in the serial start
            // failure branch at the end of the method.
            if (this._bleComServer != null && this._bleComServer.Start()) //根据端口启动蓝牙协议
            {
                this._bleComServer.ConnectEntity.ClearBuffer();
                // Header byte 0 is set to 102 before any request, as in the other methods here
                // that talk to the module.
                this._bleComServer.Header[0] = 102;

                #region 进入产测模式
                // SwitchTestMode fills enterTestModeRsp, and later steps read it: GPIOTest,
                // SetConfig, IsCountry and IsNeedWriteEncryCertificate. This step must therefore
                // come before all of them.
                EnterTestModeRsp enterTestModeRsp = new EnterTestModeRsp();
                sw.Start();
                if (!babll.SwitchTestMode(ref enterTestModeRsp))
                {
                    TestItemRecord bres8 = new TestItemRecord();
                    bres8.Item = "进入产测模式";
                    bres8.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    bres8.Result = TestItemResult.Fail;
                    record.ItemRecords.Add(bres8);
                    ErrorMsg = "进入产测模式失败";
                    return false;
                }
                else
                {
                    TestItemRecord bres9 = new TestItemRecord();
                    bres9.Item = "进入产测模式";
                    bres9.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    bres9.Result = TestItemResult.Pass;
                    record.ItemRecords.Add(bres9);
                }
                #endregion
                #region 获取固件指纹
                // The fingerprint reply is kept and passed to the cloud validation at the end of
                // the method.
                GetMasterFirmwareFingerRsp getMasterFirmwareFingerRsp = new GetMasterFirmwareFingerRsp();
                sw.Start();
                if (!babll.FirmwareFingerprint(ref getMasterFirmwareFingerRsp))
                {
                    TestItemRecord bres2 = new TestItemRecord();
                    bres2.Item = "获取固件指纹";
                    bres2.UsedTime = testtimestop(sw, 2000, 9000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint"));
                    _setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed"), -1, BackgroundColor.RedColor);
                    bres2.Result = TestItemResult.Fail;
                    record.ItemRecords.Add(bres2);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed");
                    return false;
                }
                else
                {
                    TestItemRecord bres3 = new TestItemRecord();
                    bres3.Item = "获取固件指纹";
                    bres3.UsedTime = testtimestop(sw, 2000, 9000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint"));
                    _setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintFatchSuccessful"), -1, BackgroundColor.DarkOrangeColor);
                    bres3.Result = TestItemResult.Pass;
                    record.ItemRecords.Add(bres3);
                }
                #endregion
                #region 授权
                // GPIO and RSSI are skipped only for order-based tokens whose NewPlatformName list
                // has an "Auth" entry with Test false. With a null list the expression becomes
                // null != null, which is false, so the tests run.
                bool skipTest = _tokenInfo.ShowOrderMsg && _setModel.NewPlatformName?.FirstOrDefault(p => p.Name == "Auth" && !p.Test) != null;
                #endregion
                if (!skipTest)
                {
                    #region GPIO测试
                    sw.Start();
                    if (_setModel.GpioTest)
                    {
                        // When FirmwareChip is "phy6222", an extra GPIO setup call and a
                        // one-second wait come before the GPIO test.
                        if (_tokenInfo.result?.FirmwareChip?.ToLower() == "phy6222")
                        {
                            Function.GPIOPHY6222(_bleComServer);
                            Thread.Sleep(1000);
                        }
                        if (!babll.GPIOTest(enterTestModeRsp))
                        {
                            TestItemRecord gpfail = new TestItemRecord();
                            gpfail.Item = "GPIO测试";
                            gpfail.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest"));
                            _setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestFailed"), -1, BackgroundColor.RedColor);
                            testResult.Gpio.success = false;
                            gpfail.Result = TestItemResult.Fail;
                            record.ItemRecords.Add(gpfail);

                            ErrorMsg = Function.GetThemeDictionarytostring("Lang_GPIOTestFailed");
                            return false;
                        }
                        else
                        {
                            TestItemRecord gppass = new TestItemRecord();
                            gppass.Item = "GPIO测试";
                            gppass.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest"));
                            _setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestSuccess"), 0.65, BackgroundColor.DarkOrangeColor);
                            testResult.Gpio.success = true;
                            gppass.Result = TestItemResult.Pass;
                            record.ItemRecords.Add(gppass);
                        }
                    }
                    #endregion
                    #region RSSI测试
                    if (_setModel.RssiTest)
                    {
                        sw.Start();
                        // Ssid defaults to "none" and is replaced by BleRssiTestName when that
                        // setting is non-empty. The Ssid used appears in the failure message and
                        // in ErrorMsg.
                        BleFunctionTestReq bleFunctionTestReq = new BleFunctionTestReq() { Ssid = "none" };
                        if (!string.IsNullOrEmpty(_setModel.BleRssiTestName))
                        {
                            bleFunctionTestReq.Ssid = _setModel.BleRssiTestName;
                        }
                        BleFunctionTestRsp bleFunctionTestRsp = new BleFunctionTestRsp();
                        if (!babll.RFTest(bleFunctionTestReq, ref bleFunctionTestRsp))
                        {
                            TestItemRecord gpfail = new TestItemRecord();
                            gpfail.Item = "BleRSSI测试";
                            gpfail.UsedTime = testtimestop(sw, 1000, 6000, Function.GetThemeDictionarytostring("Lang_RssiTest"));
                            _setContent(Function.GetThemeDictionarytostring("Lang_11005")+"  "+ bleFunctionTestReq.Ssid, -1, BackgroundColor.RedColor);
                            testResult.Rssi.success = false;
                            testResult.Rssi.MinValue = _setModel.RssiMinValue;
                            // The RSSI text is parsed with int.Parse, so a non-numeric value
                            // throws FormatException. An empty or null value leaves
                            // testResult.Rssi.Value and the item's Data unchanged.
                            if (!String.IsNullOrEmpty(bleFunctionTestRsp?.Rssi))
                            {
                                testResult.Rssi.Value = int.Parse(bleFunctionTestRsp.Rssi);
                                gpfail.Data = bleFunctionTestRsp.Rssi;
                            }
                            gpfail.Result = TestItemResult.Fail;
                            record.ItemRecords.Add(gpfail);
                            ErrorMsg = Function.GetThemeDictionarytostring("Lang_11005") + "  " + bleFunctionTestReq.Ssid;
                            return false;
                        }
                        else
                        {
                            TestItemRecord gppass = new TestItemRecord();
                            gppass.Item = "BleRSSI测试";
                            gppass.UsedTime = testtimestop(sw, 1000, 6000, Function.GetThemeDictionarytostring("Lang_RssiTest"));
                            _setContent(Function.GetThemeDictionarytostring("Lang_01005"), 0.67, BackgroundColor.DarkOrangeColor);
                            testResult.Rssi.success = true;
                            testResult.Rssi.MinValue = _setModel.RssiMinValue;
                            if (!String.IsNullOrEmpty(bleFunctionTestRsp?.Rssi))
                            {
                                testResult.Rssi.Value = int.Parse(bleFunctionTestRsp.Rssi);
                                gppass.Data = bleFunctionTestRsp.Rssi;
                            }
                            gppass.Result = TestItemResult.Pass;
                            record.ItemRecords.Add(gppass);
                        }
                    }
                    #endregion
                }

                #region 写入OEM配置信息
                // Convert.ToBoolean gives false for null and accepts "true" or "false" in any
                // letter case. Other text throws FormatException.
                if (Convert.ToBoolean(_tokenInfo.result.SupportFirmwareConfig))
                {
                    sw.Start();
                    if (!babll.ParametricFileTransfer())
                    {
                        TestItemRecord aafail = new TestItemRecord();
                        aafail.Item = "写入OEM配置文件";
                        aafail.UsedTime = testtimestop(sw, 1000, 2500, Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer"));
                        _setContent(Function.GetThemeDictionarytostring("Lang_11022"), -1, BackgroundColor.RedColor);
                        aafail.Result = TestItemResult.Fail;
                        record.ItemRecords.Add(aafail);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11022");
                        return false;
                    }
                    else
                    {
                        TestItemRecord aapass = new TestItemRecord();
                        aapass.Item = "写入OEM配置文件";
                        aapass.UsedTime = testtimestop(sw, 1000, 2500, Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer"));
                        _setContent(Function.GetThemeDictionarytostring("Lang_01022"), 0.65, BackgroundColor.DarkOrangeColor);
                        aapass.Result = TestItemResult.Pass;
                        record.ItemRecords.Add(aapass);
                    }
                }
                #endregion
                #region Homekit

                // The Homekit steps run only for order-based tokens whose work order has
                // SupportHomekit set. They fetch the data from the cloud, write it to the module,
                // read it back, then report the used atoken, and each failure stops the run with
                // its own item and ErrorMsg.
                if (_tokenInfo.ShowOrderMsg && WorkOrderInfo != null && WorkOrderInfo.SupportHomekit)
                {
                    GetHomeKitInfoRsp getHomeKitInfoRsp = new GetHomeKitInfoRsp();
                    sw.Start();
                    if (!babll.GetHomekit(Sn, ref getHomeKitInfoRsp))
                    {
                        TestItemRecord falseTestItem = new TestItemRecord();
                        falseTestItem.Item = "云端获取Homekit数据";
                        falseTestItem.UsedTime = testtimestop(sw, 1000, 2500, "云端获取Homekit数据");
                        falseTestItem.Result = TestItemResult.Fail;
                        record.ItemRecords.Add(falseTestItem);
                        ErrorMsg = "云端获取Homekit数据失败";
                        return false;
                    }
                    else
                    {
                        TestItemRecord successTestItem = new TestItemRecord();
                        successTestItem.Item = "云端获取Homekit数据";
                        successTestItem.UsedTime = testtimestop(sw, 1000, 2500, "云端获取Homekit数据");
                        successTestItem.Result = TestItemResult.Pass;
                        record.ItemRecords.Add(successTestItem);

                    }
                    sw.Start();
                    // The cloud reply's fields are copied into one SendHomekitDataModel together
                    // with this Sn. The same object is serialized for the write and then passed to
                    // ReadHomekit.
                    SendHomekitDataModel sendHomekitDataModel = new SendHomekitDataModel() { AccessoryName = getHomeKitInfoRsp.result.accessoryName, Manufacture = getHomeKitInfoRsp.result.manufacture, Model = getHomeKitInfoRsp.result.model, Sn = Sn, Auuid = getHomeKitInfoRsp.result.auuid, Atoken = getHomeKitInfoRsp.result.atoken, SetupCode = getHomeKitInfoRsp.result.setupCode, SetupId = getHomeKitInfoRsp.result.setupId };
                    // The payload is sent as JSON, with "10" as the first argument to DataWrite.
                    if (!babll.DataWrite("10", JsonConvert.SerializeObject(sendHomekitDataModel)))
                    {
                        TestItemRecord falseTestItem = new TestItemRecord();
                        falseTestItem.Item = "写入Homekit数据";
                        falseTestItem.UsedTime = testtimestop(sw, 1000, 2500, "写入Homekit数据");
                        falseTestItem.Result = TestItemResult.Fail;
                        record.ItemRecords.Add(falseTestItem);
                        ErrorMsg = "写入Homekit数据失败";
                        return false;
                    }
                    else
                    {
                        TestItemRecord successTestItem = new TestItemRecord();
                        successTestItem.Item = "写入Homekit数据";
                        successTestItem.UsedTime = testtimestop(sw, 1000, 2500, "写入Homekit数据");
                        successTestItem.Result = TestItemResult.Pass;
                        record.ItemRecords.Add(successTestItem);
                    }
                    sw.Start();
                    if (!babll.ReadHomekit(sendHomekitDataModel))
                    {
                        TestItemRecord falseTestItem = new TestItemRecord();
                        falseTestItem.Item = "读取固件Homekit数据";
                        falseTestItem.UsedTime = testtimestop(sw, 1000, 2500, "读取固件Homekit数据");
                        falseTestItem.Result = TestItemResult.Fail;
                        record.ItemRecords.Add(falseTestItem);
                        ErrorMsg = "读取固件Homekit数据失败";
                        return false;
                    }
                    else
                    {
                        TestItemRecord successTestItem = new TestItemRecord();
                        successTestItem.Item = "读取固件Homekit数据";
                        successTestItem.UsedTime = testtimestop(sw, 1000, 2500, "读取固件Homekit数据");
                        successTestItem.Result = TestItemResult.Pass;
                        record.ItemRecords.Add(successTestItem);
                    }
                    sw.Start();
                    if (!babll.CheckHomekit(Sn, getHomeKitInfoRsp))
                    {
                        TestItemRecord falseTestItem = new TestItemRecord();
                        falseTestItem.Item = "上报已使用atoken";
                        falseTestItem.UsedTime = testtimestop(sw, 1000, 2500, "上报已使用atoken");
                        falseTestItem.Result = TestItemResult.Fail;
                        ErrorMsg = "上报已使用atoken失败";
                        record.ItemRecords.Add(falseTestItem);
                        return false;
                    }
                    else
                    {
                        TestItemRecord successTestItem = new TestItemRecord();
                        successTestItem.Item = "上报已使用atoken";
                        successTestItem.UsedTime = testtimestop(sw, 1000, 2500, "上报已使用atoken");
                        successTestItem.Result = TestItemResult.Pass;
                        record.ItemRecords.Add(successTestItem);
                    }

                }
                // A new Snowflake id, as a string, becomes Hid. This write adds no record item on
                // either outcome, and a failure stops the run with the SetHidFailed message.
                GetEquipmentIdReq getEquipmentIdReq = new GetEquipmentIdReq();
                getEquipmentIdReq.Hid = (new Snowflake()).GetId().ToString();
                if (!babll.SetDeviceId(getEquipmentIdReq))
                {
                    _setContent(Function.GetThemeDictionarytostring("Lang_SetHidFailed"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_SetHidFailed");
                    return false;
                }
                _setContent(Function.GetThemeDictionarytostring("Lang_SetHidSuccess"), 0.65, BackgroundColor.DarkOrangeColor);
                #endregion
                #region 注册设备
                sw.Start();
                AuthModelRsp authModelRsp = new AuthModelRsp();
                // Order-based tokens register through Register with the requestId saved by CheckSn
                // and get a record item. Other tokens use TokenRegister, which is timed but adds
                // no item.
                if (_tokenInfo.ShowOrderMsg)
                {
                    if (!babll.Register(Sn, ref authModelRsp, nodeResetModelRsp.result.requestId))
                    {
                        TestItemRecord falseTestItem = new TestItemRecord();
                        falseTestItem.Item = "注册设备";
                        falseTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_RegistrationEquipment"));
                        falseTestItem.Result = TestItemResult.Fail;
                        record.ItemRecords.Add(falseTestItem);
                        ErrorMsg = "注册设备失败";
                        return false;
                    }
                    else
                    {
                        TestItemRecord successTestItem = new TestItemRecord();
                        successTestItem.Item = "注册设备";
                        successTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_RegistrationEquipment"));
                        // The registered uuid is stored in the cloud test log header.
                        testLog.uuid = authModelRsp.result.uuid;
                        successTestItem.Result = TestItemResult.Pass;
                        record.ItemRecords.Add(successTestItem);
                    }
                }
                else
                {
                    if (!babll.TokenRegister(Sn, ref authModelRsp))
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_RegistrationEquipment"));
                        ErrorMsg = "注册设备失败";
                        return false;
                    }
                    else
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_RegistrationEquipment"));
                        testLog.uuid = authModelRsp.result.uuid;
                    }
                }

                #endregion
                #region 写入配置信息
                sw.Start();
                // Standard plate making replaces the cloud's accessKey with Id followed by a
                // constant run of 'A' before it is written, which is the pattern JointStationCheck
                // checks for.
                if (_setModel.Standardplatemaking)
                {
                    authModelRsp.result.accessKey = Id + "AAAAAAAAAAAAAAAAAAAAAAAAAAAAA";
                }
                if (!babll.SetConfig(authModelRsp, enterTestModeRsp))
                {
                    TestItemRecord falseTestItem = new TestItemRecord();
                    falseTestItem.Item = "写入配置信息";
                    falseTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetConfigurationInformation"));
                    _setContent(Function.GetThemeDictionarytostring("Lang_SetConfigurationInformationFailed"), -1, BackgroundColor.RedColor);
                    falseTestItem.Result = TestItemResult.Fail;
                    record.ItemRecords.Add(falseTestItem);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_SetConfigurationInformationFailed");
                    return false;
                }
                else
                {
                    TestItemRecord successTestItem = new TestItemRecord();
                    successTestItem.Item = "写入配置信息";
                    successTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetConfigurationInformation"));
                    _setContent(Function.GetThemeDictionarytostring("Lang_SetConfigurationInformationSuccess"), 0.75, BackgroundColor.DarkOrangeColor);
                    successTestItem.Result = TestItemResult.Pass;
                    record.ItemRecords.Add(successTestItem);
                }

                // Standard plate making ends here with success after a three-second notice. It
                // skips the country code, reset, readback, certificate writes and cloud
                // validation.
                if (_setModel.Standardplatemaking)
                {
                    _setContent("合站标准版制作中请稍后", 0.8, BackgroundColor.DarkOrangeColor);
                    Thread.Sleep(3000);
                    return true;
                }
                if (_tokenInfo.ShowOrderMsg)
                {
                    // With automation on, order-based runs save Id, Sn and the registered mac
                    // through SaveStackedBoardInfo. The item's Data holds the same three values
                    // after "Channel:", "SN:" and "MAC:".
                    if (_setModel.AutomationState)
                    {
                        sw.Start();
                        Help.Function.SaveStackedBoardInfo(Id, Sn, authModelRsp.result.mac);
                        TestItemRecord successTestItem = new TestItemRecord();
                        successTestItem.Item = "叠板核查信息保存";
                        successTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SaveLocalStackedBoardInfo"));
                        _setContent(Function.GetThemeDictionarytostring("Lang_SaveLocalStackedBoardInfoSuccess"), 0.75, BackgroundColor.DarkOrangeColor);
                        successTestItem.Data = "Channel:" + Id + ",SN:" + Sn + ",MAC:" + authModelRsp.result.mac;
                        successTestItem.Result = TestItemResult.Pass;
                        record.ItemRecords.Add(successTestItem);
                    }
                }
                #endregion
                #region 写入国家码
                //写入前需要进入产测模式（一次）
                SetCountryCodeReq sReg = new SetCountryCodeReq() { Country = _tokenInfo.result.CountryCode };
                // setCountryCodeReqV2 is never filled here and is only handed on to
                // CancelSecondTest.
                SetCountryCodeReqV2 setCountryCodeReqV2 = new SetCountryCodeReqV2();
                // The country code is written only when the test-mode reply sets IsCountry. In
                // that case an empty CountryCode in the token fails the run.
                if (enterTestModeRsp.IsCountry)
                {
                    sw.Start();
                    if (!string.IsNullOrEmpty(sReg.Country))
                    {
                        if (!babll.SetCountryCode(sReg))
                        {
                            TestItemRecord falseTestItem = new TestItemRecord();
                            falseTestItem.Item = "写入国家码";
                            falseTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetCountryCode"));
                            _setContent(Function.GetThemeDictionarytostring("Lang_SetCountryCodeFailed"), -1, BackgroundColor.RedColor);
                            falseTestItem.Result = TestItemResult.Fail;
                            record.ItemRecords.Add(falseTestItem);
                            ErrorMsg = Function.GetThemeDictionarytostring("Lang_SetCountryCodeFailed");
                            return false;
                        }
                        else
                        {
                            TestItemRecord successTestItem = new TestItemRecord();
                            successTestItem.Item = "写入国家码";
                            successTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetCountryCode"));
                            _setContent(Function.GetThemeDictionarytostring("Lang_SetCountryCodeSuccess"), 0.78, BackgroundColor.DarkOrangeColor);
                            successTestItem.Result = TestItemResult.Pass;
                            record.ItemRecords.Add(successTestItem);
                        }
                    }
                    else
                    {
                        // This is the empty-code case: the method shows the failure message, sets
                        // ErrorMsg and returns false without calling the module.
                        TestItemRecord successTestItem = new TestItemRecord();
                        successTestItem.Item = "写入国家码";
                        successTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetCountryCode"));
                        _setContent(Function.GetThemeDictionarytostring("Lang_SetCountryCodeFailed"), -1, BackgroundColor.RedColor);
                        successTestItem.Result = TestItemResult.Pass;
                        record.ItemRecords.Add(successTestItem);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_SetCountryCodeFailed");
                        return false;
                    }
                }
                #endregion
                #region 取消二次测试
                // With CancelSecondTest on, the method returns the result of CancelSecondTest. The
                // reset, readback and certificate and key writes below are not reached on that
                // route.
                if (_setModel.CancelSecondTest)
                {
                    BleAuthorizeParam bleAuthorizeParam = new BleAuthorizeParam();
                    bleAuthorizeParam.EnterTestModeRsp = enterTestModeRsp;
                    bleAuthorizeParam.SetCountryCodeReq = sReg;
                    bleAuthorizeParam.SetCountryCodeReqV2 = setCountryCodeReqV2;
                    return CancelSecondTest(bleAuthorizeParam);
                }
                #endregion
                #region 复位
                // After a successful reset the module is put back into test mode, which refreshes
                // enterTestModeRsp, before GetConfig reads the stored values.
                if (!babll.Reset())
                {
                    _setContent(Function.GetThemeDictionarytostring("Lang_ResetFailed"), -1, BackgroundColor.RedColor);
                    return false;
                }
                else
                {
                    _setContent(Function.GetThemeDictionarytostring("Lang_ResetSuccess"), 0.8, BackgroundColor.DarkOrangeColor);
                }
                // nrf52832 modules get an extra 200 ms before test mode is entered. The same pause
                // appears in CancelSecondTest, ReplacementInfoCheck and GetStackedBoard.
                if (_tokenInfo.result.ModuleModelChip.ToLower() == "nrf52832")
                {
                    System.Threading.Thread.Sleep(200);
                }
                sw.Start();
                if (!babll.SwitchTestMode(ref enterTestModeRsp))
                {
                    TestItemRecord bres5 = new TestItemRecord();
                    bres5.Item = "进入产测模式";
                    bres5.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    _setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                    bres5.Result = TestItemResult.Fail;
                    record.ItemRecords.Add(bres5);
                    return false;
                }
                else
                {
                    TestItemRecord bres7 = new TestItemRecord();
                    bres7.Item = "进入产测模式";
                    bres7.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    bres7.Result = TestItemResult.Pass;
                    record.ItemRecords.Add(bres7);
                }
                sw.Start();
                GetConfigInfoRsp configInfo = new GetConfigInfoRsp();
                if (!babll.GetConfig(ref configInfo))
                {
                    TestItemRecord falseTestItem = new TestItemRecord();
                    falseTestItem.Item = "获取配置信息";
                    falseTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation"));
                    _setContent(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed"), 0.85, BackgroundColor.RedColor);
                    falseTestItem.Result = TestItemResult.Fail;
                    record.ItemRecords.Add(falseTestItem);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed");
                    return false;
                }
                else
                {
                    TestItemRecord successTestItem = new TestItemRecord();
                    successTestItem.Item = "获取配置信息";
                    successTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation"));
                    _setContent(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationSuccess"), 0.85, BackgroundColor.DarkOrangeColor);
                    successTestItem.Result = TestItemResult.Pass;
                    record.ItemRecords.Add(successTestItem);
                }
                #region 读取国家码
                // The country code is read back only when it was written above, meaning IsCountry
                // was set and the token had a code.
                if (enterTestModeRsp.IsCountry && !string.IsNullOrEmpty(sReg.Country))
                {
                    sw.Start();
                    if (!babll.GetCountryCode())
                    {
                        TestItemRecord falseTestItem = new TestItemRecord();
                        falseTestItem.Item = "读取国家码";
                        falseTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetCountryCode"));
                        _setContent(Function.GetThemeDictionarytostring("Lang_GetCountryCodeFailed"), -1, BackgroundColor.RedColor);
                        falseTestItem.Result = TestItemResult.Fail;
                        record.ItemRecords.Add(falseTestItem);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetCountryCodeFailed");
                        return false;
                    }
                    else
                    {
                        TestItemRecord successTestItem = new TestItemRecord();
                        successTestItem.Item = "读取国家码";
                        successTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetCountryCode"));
                        _setContent(Function.GetThemeDictionarytostring("Lang_GetCountryCodeSuccess"), 0.9, BackgroundColor.DarkOrangeColor);
                        successTestItem.Result = TestItemResult.Pass;
                        record.ItemRecords.Add(successTestItem);
                    }
                }

                #endregion
                // The mac reported by the module after the reset is stored in the cloud test log
                // header.
                testLog.mac = configInfo.Mac;
                #region 写入证书和写入密钥
                // The certificate and the private key are each written only when the test-mode
                // reply asks for it and the cloud reply supplied the value. A null value is
                // skipped without failing the run.
                if (enterTestModeRsp.IsNeedWriteEncryCertificate)
                {
                    if (!(authModelRsp.result.certificateContent is null))
                    {
                        if (WritePrivateKeyOrCertificateToModule(Calrebex.IndependentAuthorize.ComServer.Model.Bluetooth.KV_KEY.deviceCertificate, authModelRsp.result.certificateContent, authModelRsp.result.crc32CertificateContent))
                        {
                            TestItemRecord successTestItem = new TestItemRecord();
                            successTestItem.Item = "写入证书";
                            successTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetCertificate"));
                            _setContent(Function.GetThemeDictionarytostring("Lang_SetCertificateSuccess"), 0.9, BackgroundColor.DarkOrangeColor);
                            successTestItem.Result = TestItemResult.Pass;
                            record.ItemRecords.Add(successTestItem);
                        }
                        else
                        {
                            TestItemRecord falseTestItem = new TestItemRecord();
                            falseTestItem.Item = "写入证书";
                            falseTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetCertificate"));
                            _setContent(Function.GetThemeDictionarytostring("Lang_SetCertificateFailed"), -1, BackgroundColor.RedColor);
                            falseTestItem.Result = TestItemResult.Fail;
                            record.ItemRecords.Add(falseTestItem);
                            return false;
                        }
                    }
                    // The key goes through the same three-phase write as the certificate, with its
                    // own crc32 from the cloud reply.
                    if (!(authModelRsp.result.privateKey is null))
                    {
                        if (WritePrivateKeyOrCertificateToModule(Calrebex.IndependentAuthorize.ComServer.Model.Bluetooth.KV_KEY.privateKey, authModelRsp.result.privateKey, authModelRsp.result.crc32PrivateKey))
                        {
                            TestItemRecord successTestItem = new TestItemRecord();
                            successTestItem.Item = "写入密钥";
                            successTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetPrivateKey"));
                            _setContent(Function.GetThemeDictionarytostring("Lang_SetPrivateKeySuccess"), 0.9, BackgroundColor.DarkOrangeColor);
                            successTestItem.Result = TestItemResult.Pass;
                            record.ItemRecords.Add(successTestItem);
                        }
                        else
                        {
                            TestItemRecord falseTestItem = new TestItemRecord();
                            falseTestItem.Item = "写入密钥";
                            falseTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetPrivateKey"));
                            _setContent(Function.GetThemeDictionarytostring("Lang_SetPrivateKeyFailed"), -1, BackgroundColor.RedColor);
                            falseTestItem.Result = TestItemResult.Fail;
                            record.ItemRecords.Add(falseTestItem);
                            return false;
                        }
                    }
                }
                #endregion
                //云端校验写入代码
                sw.Start();
                // Validation here uses the "auth.validate" interfaces, while DoubleCheck uses the
                // "auth.check" ones.
                if (_tokenInfo.ShowOrderMsg)
                {
                    if (!babll.CloudCheck(configInfo, getMasterFirmwareFingerRsp, Sn, nodeResetModelRsp.result.requestId, CurStationInfo.Code, "s.pt.dev.production.auth.validate"))
                    {
                        TestItemRecord falseTestItem = new TestItemRecord();
                        falseTestItem.Item = "云端校验";
                        falseTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                        falseTestItem.Result = TestItemResult.Fail;
                        record.ItemRecords.Add(falseTestItem);
                        ErrorMsg = "云端校验失败";
                        return false;
                    }
                    else
                    {
                        TestItemRecord successTestItem = new TestItemRecord();
                        successTestItem.Item = "云端校验";
                        successTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                        successTestItem.Result = TestItemResult.Pass;
                        record.ItemRecords.Add(successTestItem);
                    }
                }
                else
                {
                    // The token route validates without a record item. A failure returns false and
                    // leaves ErrorMsg unchanged.
                    if (!babll.TokenCloudCheck(configInfo, getMasterFirmwareFingerRsp, Sn, "s.pt.dev.production.token.auth.validate"))
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                        return false;
                    }
                    else
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                    }
                }
                #endregion
            }
            else
            {
                // Reached when _bleComServer is null or its Start returns false. ErrorMsg gets the
                // same text that is shown on the UI.
                _logInfo.Message = "串口启动失败";
                _logInfo.Result = true;
                Log.Log.SetInfo(_logInfo);
                _setContent("串口启动失败", -1, BackgroundColor.RedColor);
                ErrorMsg = "串口启动失败";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 写令牌至模组
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="crc32"></param>
        /// <returns></returns>
        private bool WritePrivateKeyOrCertificateToModule(Calrebex.IndependentAuthorize.ComServer.Model.Bluetooth.KV_KEY key, string value, int crc32)
        {
            // Writes one value in three phases: a start packet with its length, data in slices,
            // and a finish packet with the cloud's crc32. It stops at the first phase that fails.
            if (!GeneralConfigWritePartitionStart(_bleComServer, key, value))
            {
                return false;
            }
            if (!GeneralConfigWritePartitionData(_bleComServer, key, value))
            {
                return false;
            }
            if (!GeneralConfigWritePartitionFinish(_bleComServer, key, crc32))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 通用配置：写入分区Start：pc->evb 开始包
        /// </summary>
        /// <param name="server"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        bool GeneralConfigWritePartitionStart(Calrebex.Module.ProtocolServer.BleCom.BleComServer server, Calrebex.IndependentAuthorize.ComServer.Model.Bluetooth.KV_KEY key, string value)
        {
            // size is the string's character count, which matches the character offsets the data
            // phase sends.
            GeneralConfigPartitionStartReq generalConfigPartitionStartReq = new GeneralConfigPartitionStartReq()
            {
                key = key.ToString(),
                size = value.Length
            };
            // A false return from the call, a null reply and a reply with ret false all count as
            // failure.
            if (!server.GeneralConfigWritePartitionStart(generalConfigPartitionStartReq, out GeneralConfigWriteOnceRsp generalConfigWriteOnceRsp, 5, 300))
            {
                return false;
            }
            if (generalConfigWriteOnceRsp == null)
            {
                return false;
            }
            if (!generalConfigWriteOnceRsp.ret)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 通用配置：写入分区Data：pc->evb 数据包
        /// </summary>
        /// <param name="server"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>

        bool GeneralConfigWritePartitionData(Calrebex.Module.ProtocolServer.BleCom.BleComServer server, Calrebex.IndependentAuthorize.ComServer.Model.Bluetooth.KV_KEY key, string value)
        {
            // The rsp created here is replaced by the out argument on each call below.
            GeneralConfigWriteOnceRsp rsp = new GeneralConfigWriteOnceRsp();
            int offset = 0;
            // value is sent in slices of at most MAX_PARTITION_PACKAGE_SIZE characters, each
            // tagged with its offset. For example, with a limit of 200, a 450-character value goes
            // as 200 at 0, 200 at 200 and 50 at 400. An empty value sends nothing and returns
            // true.
            while (offset < value.Length)
            {
                GeneralConfigPartitionDataReq req = new GeneralConfigPartitionDataReq();
                int packagesize = Math.Min(value.Length - offset, server.MAX_PARTITION_PACKAGE_SIZE);
                req.key = key.ToString();
                req.value = value.Substring(offset, packagesize);
                req.offset = offset;
                bool result = server.GeneralConfigWritePartitionData(req, out rsp, 5, 300);
                // Any failed slice ends the write without sending the remaining slices.
                if (rsp == null || !rsp.ret || !result)
                {
                    return false;
                }
                offset += packagesize;
            }
            return true;
        }

        /// <summary>
        /// Re-verifies the module inside the same run. It power-cycles, re-enters test mode, reads
        /// the config and country code back, reads the fingerprint, then validates with the cloud.
        /// result stays false until every step has passed.
        /// </summary>
        private bool CancelSecondTest(BleAuthorizeParam bleAuthorizeParam)
        {
            bool result = false;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            #region 复位模块
            // ResetModule takes its tooling-board route here, since this method is reached only
            // when CancelSecondTest is on.
            if (!ResetModule())
            {
                TestItemRecord shut = new TestItemRecord();
                shut.Item = "模组重新上电";
                shut.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"));
                shut.Result = TestItemResult.Fail;
                record.ItemRecords.Add(shut);
                return false;
            }
            else
            {
                TestItemRecord bres = new TestItemRecord();
                bres.Item = "模组重新上电";
                bres.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain"));
                bres.Result = TestItemResult.Pass;
                record.ItemRecords.Add(bres);
            }
            #endregion
            #region 进入产测模式
            // nrf52832 modules get an extra 200 ms after the power cycle before test mode is
            // entered.
            if (_tokenInfo.result.ModuleModelChip.ToLower() == "nrf52832")
            {
                System.Threading.Thread.Sleep(200);
            }
            sw.Start();
            // EnterTestModeRsp is passed by ref, which the language allows only for a field, so
            // SwitchTestMode may replace the reply that Authorize produced.
            if (!babll.SwitchTestMode(ref bleAuthorizeParam.EnterTestModeRsp))
            {
                TestItemRecord bres8 = new TestItemRecord();
                bres8.Item = "进入产测模式";
                bres8.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                _setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                bres8.Result = TestItemResult.Fail;
                record.ItemRecords.Add(bres8);
                return result;
            }
            else
            {
                TestItemRecord bres9 = new TestItemRecord();
                bres9.Item = "进入产测模式";
                bres9.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                bres9.Result = TestItemResult.Pass;
                record.ItemRecords.Add(bres9);
            }
            #endregion
            #region 获取配置信息
            GetConfigInfoRsp configInfo = new GetConfigInfoRsp();
            sw.Start();
            if (!babll.GetConfig(ref configInfo))
            {
                TestItemRecord falseTestItem = new TestItemRecord();
                falseTestItem.Item = "获取配置信息";
                falseTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation"));
                _setContent(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed"), 0.8, BackgroundColor.RedColor);
                falseTestItem.Result = TestItemResult.Fail;
                record.ItemRecords.Add(falseTestItem);
                return result;
            }
            else
            {
                TestItemRecord successTestItem = new TestItemRecord();
                successTestItem.Item = "获取配置信息";
                successTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation"));
                _setContent(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationSuccess"), 0.8, BackgroundColor.DarkOrangeColor);
                successTestItem.Result = TestItemResult.Pass;
                record.ItemRecords.Add(successTestItem);
            }
            #endregion
            #region 读取国家码
            // The country code is read back only when the module reported IsCountry and the token
            // carried a code, as in Authorize.
            if (bleAuthorizeParam.EnterTestModeRsp.IsCountry && !string.IsNullOrEmpty(bleAuthorizeParam.SetCountryCodeReq.Country))
            {
                sw.Start();
                if (!babll.GetCountryCode())
                {
                    TestItemRecord falseTestItem = new TestItemRecord();
                    falseTestItem.Item = "读取国家码";
                    falseTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetCountryCode"));
                    _setContent(Function.GetThemeDictionarytostring("Lang_GetCountryCodeFailed"), -1, BackgroundColor.RedColor);
                    falseTestItem.Result = TestItemResult.Fail;
                    record.ItemRecords.Add(falseTestItem);
                    return false;
                }
                else
                {
                    TestItemRecord successTestItem = new TestItemRecord();
                    successTestItem.Item = "读取国家码";
                    successTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetCountryCode"));
                    _setContent(Function.GetThemeDictionarytostring("Lang_GetCountryCodeSuccess"), 0.85, BackgroundColor.DarkOrangeColor);
                    successTestItem.Result = TestItemResult.Pass;
                    record.ItemRecords.Add(successTestItem);
                }
            }
            #endregion
            #region 获取固件指纹
            sw.Start();
            GetMasterFirmwareFingerRsp getMasterFirmwareFingerRsp = new GetMasterFirmwareFingerRsp();
            if (!babll.FirmwareFingerprint(ref getMasterFirmwareFingerRsp))
            {
                _setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed"), -1, BackgroundColor.RedColor);
                TestItemRecord bres2 = new TestItemRecord();
                bres2.Item = "获取固件指纹";
                bres2.UsedTime = testtimestop(sw, 2000, 9000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint"));
                bres2.Result = TestItemResult.Fail;
                record.ItemRecords.Add(bres2);
                return false;
            }
            else
            {
                TestItemRecord bres3 = new TestItemRecord();
                bres3.Item = "获取固件指纹";
                bres3.UsedTime = testtimestop(sw, 2000, 9000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint"));
                bres3.Result = TestItemResult.Pass;
                record.ItemRecords.Add(bres3);
            }
            #endregion
            #region 校验
            sw.Start();
            // Order-based tokens use the same "auth.validate" interface as Authorize, with the
            // requestId from CheckSn.
            if (_tokenInfo.ShowOrderMsg)
            {
                if (!babll.CloudCheck(configInfo, getMasterFirmwareFingerRsp, Sn, nodeResetModelRsp.result.requestId, CurStationInfo.Code, "s.pt.dev.production.auth.validate"))
                {
                    TestItemRecord falseTestItem = new TestItemRecord();
                    falseTestItem.Item = "云端校验";
                    falseTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                    falseTestItem.Result = TestItemResult.Fail;
                    record.ItemRecords.Add(falseTestItem);
                    return result;
                }
                else
                {
                    TestItemRecord successTestItem = new TestItemRecord();
                    successTestItem.Item = "云端校验";
                    successTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                    successTestItem.Result = TestItemResult.Pass;
                    record.ItemRecords.Add(successTestItem);
                }
            }
            else
            {
                if (!babll.TokenCloudCheck(configInfo, getMasterFirmwareFingerRsp, Sn, "s.pt.dev.production.token.auth.validate"))
                {
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                    return result;
                }
                else
                {
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                }
            }

            #endregion
            result = true;
            return result;
        }

        /// <summary>
        /// 模组重新上电
        /// </summary>
        /// <returns></returns>
        private bool ResetModule()
        {
            // With CancelSecondTest on, the module is power-cycled through the tooling board and
            // RTS and DTR are then set low. Otherwise it is reset through Function.ResetModel plus
            // a chip-specific reset. Only the tooling-board route can return false.
            bool result = false;
            // result stays false through both tooling-board failure returns and becomes true only
            // at the end.
            if (_setModel.CancelSecondTest)
            {
                if (!ToolingBoardHelper.PowerOff(_bleComServer))
                {
                    _setContent("Tooling Board Power Off Fail", -1, BackgroundColor.RedColor);
                    Log.Log.Logger.Error("Tooling Board Power Off Fail");
                    return result;
                }
                if (!ToolingBoardHelper.PowerOn(_bleComServer))
                {
                    _setContent("Tooling Board Power On Fail", -1, BackgroundColor.RedColor);
                    Log.Log.Logger.Error("Tooling Board Power On Fail");
                    return result;
                }
                _bleComServer.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.RTS, false);
                _bleComServer.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.DTR, false);
            }
            else
            {
                // Function.ResetModel runs first for every chip. Chips other than "rtl8762c" and
                // "phy6222" get a second ResetModel call in the final branch.
                Function.ResetModel(_bleComServer);
                if (_tokenInfo.result?.FirmwareChip?.ToLower() == "rtl8762c")
                {
                    // rtl8762c gets its own reset call and a 500 ms wait.
                    Function.ResetModel_rtl8762c(_bleComServer);
                    Thread.Sleep(500);
                }
                else if (_tokenInfo.result?.FirmwareChip?.ToLower() == "phy6222")
                {
                    Function.ResetModelPHY6222(_bleComServer);
                }
                else
                {
                    Function.ResetModel(_bleComServer);
                }
            }
            result = true;
            return result;
        }

        /// <summary>
        /// 写写令牌完成 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="crc32"></param>
        /// <returns></returns>
        bool GeneralConfigWritePartitionFinish(Calrebex.Module.ProtocolServer.BleCom.BleComServer server, Calrebex.IndependentAuthorize.ComServer.Model.Bluetooth.KV_KEY key, int crc32)
        {
            // The rsp created here is replaced by the out argument of the call below.
            GeneralConfigWriteOnceRsp rsp = new GeneralConfigWriteOnceRsp();
            GeneralConfigPartitionFinishReq req = new GeneralConfigPartitionFinishReq();
            req.key = key.ToString();
            req.crc32 = crc32;
            // The failure rules match the data phase. The first numeric argument is 10 here, where
            // the start and data phases pass 5.
            bool result = server.GeneralConfigWritePartitionFinish(req, out rsp, 10, 300);
            if (rsp == null || !rsp.ret || !result)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 工位更新
        /// </summary>
        /// <param name="enumStation"></param>
        /// <returns></returns>
        public override bool Stationstatus(EnumStationStatus enumStation)
        {
            // Commits this station's status for Sn with the requestId from CheckSn. On success the
            // cloud's count becomes PassAmount and the work order is broadcast under
            // "WorkOrderInfo", a different token from the "BllWorkOrderInfo" this class listens
            // on.
            dynamic ta = new System.Dynamic.ExpandoObject();
            ta.sn = Sn;
            ta.stationCode = CurStationInfo.Code;
            ta.requestId = nodeResetModelRsp.result.requestId;
            // The cloud receives the enum's integer value.
            ta.status = (int)enumStation;
            ta.orderCode = WorkOrderInfo.result.OrderCode;
            StationStatusCommitRsp stationStatusCommitRsp = Help.CalrebexCloudHelp.CallRemoteInterface<dynamic, StationStatusCommitRsp>(ta, "s.pt.dev.production.station.status.commit");
            if (stationStatusCommitRsp.success)
            {
                _logInfo.Message = "工位更新成功";
                _logInfo.Result = true;
                Log.Log.SetInfo(_logInfo);
                // The broadcast carries this class's WorkOrderInfo object itself, with the updated
                // PassAmount.
                WorkOrderInfo.result.PassAmount = stationStatusCommitRsp.result.ToString();
                Messenger.Default.Send<WorkOrderInfoModel>(WorkOrderInfo, "WorkOrderInfo");
                return true;
            }
            else
            {
                _logInfo.Message = "工位更新失败" + stationStatusCommitRsp.errorMsg;
                _logInfo.Result = false;
                Log.Log.SetInfo(_logInfo);
                _setContent(Function.GetThemeDictionarytostring("Lang_StationUpdateFailed"), -1, BackgroundColor.RedColor);
                return false;
            }
        }

        /// <summary>
        /// 上传日志
        /// </summary>
        /// <param name="enumStation"></param>
        /// <returns></returns>
        public override bool TestLogToCloud(EnumStationStatus enumStation)
        {
            // Closes the local record, stores it in TestRecordContainer, then uploads the cloud
            // log with the record serialized inside. It returns false only when the upload reply
            // is unsuccessful.
            record.EndTime = DateTime.Now;
            // Only EnumStationStatus.Pass counts as success.
            record.IsSuccess = enumStation == EnumStationStatus.Pass;
            record.ErrorCode = babll?.ErrorCode;
            record.WorkOrder = WorkOrderInfo.result.OrderCode;
            record.Sn = Sn;
            // WaysID is what remains after removing "SN" from Id, parsed as an integer: "SN3"
            // gives 3. An Id that leaves non-digits throws FormatException before anything is
            // stored or uploaded.
            record.WaysID = int.Parse(Id.Replace("SN", ""));
            // 本地记录库（数据分析读取）
            TestRecordContainer.Add(record);
            // The same babll error code goes to the record, the cloud log and testResult. It is
            // null when no babll has been created.
            testLog.failureCode = babll?.ErrorCode;
            testLog.testResult = (int)enumStation;
            testResult.ErrorCode = testLog.failureCode;
            // record is serialized after all its fields are set, so the uploaded JSON includes
            // EndTime, the success flag and the error code.
            testLog.testResultData = JsonConvert.SerializeObject(record);


            // The log is sent with interface version "3.0".
            var json = Help.CalrebexCloudHelp.CallRemoteInterface<IProductionTestLogAtopServiceModle, testlogRsp>(testLog, "s.pt.production.log.test.add", "3.0");
            if (!json.success)
            {
                _logInfo.Message = "日志上传失败";
                _logInfo.Result = false;
                Log.Log.SetInfo(_logInfo);
                return false;
            }
            else
            {
                _logInfo.Message = "日志上传成功";
                _logInfo.Result = true;
                Log.Log.SetInfo(_logInfo);
            }
            return true;
        }

        /// <summary>
        /// 二次检测方法入口
        /// </summary>
        /// <param name="ErrorMsg"></param>
        /// <returns></returns>
        public override bool DoubleCheck(ref string ErrorMsg)
        {
            // Checks an authorized module a second time. It resets, starts the server, enters test
            // mode, reads the fingerprint, runs optional GPIO and RSSI tests, reads the config
            // back and checks with the cloud through the "check" interfaces.
            this._bleComServer = this.BurnAuthorizeShowUc.ComServer as Calrebex.Module.ProtocolServer.BleCom.BleComServer;
            this._setContent(Function.GetThemeDictionarytostring("Lang_TheTwoTestReady"), 0, BackgroundColor.DarkOrangeColor);
            this.babll = new BleAuthorizeBLL(this._bleComServer, this._setContent)
            {
                logInfo = _logInfo,
                tokenInfo = _tokenInfo,
                SetModel = _setModel
            };
            // The same reset sequence as ResetModule's non-tooling route is used here, whatever
            // CancelSecondTest is set to.
            Function.ResetModel(_bleComServer);
            if (_tokenInfo.result?.FirmwareChip?.ToLower() == "rtl8762c")
            {
                Function.ResetModel_rtl8762c(_bleComServer);
                Thread.Sleep(500);
            }
            else if (_tokenInfo.result?.FirmwareChip?.ToLower() == "phy6222")
            {
                Function.ResetModelPHY6222(_bleComServer);
            }
            else
            {
                Function.ResetModel(_bleComServer);
            }
            if (this._bleComServer != null && this._bleComServer.Start()) //根据端口启动蓝牙协议
            {
                this._bleComServer.ConnectEntity.ClearBuffer();
                this._bleComServer.Header[0] = 102;

                Stopwatch sw = new Stopwatch();
                EnterTestModeRsp enterTestModeRsp = new EnterTestModeRsp();
                sw.Start();
                if (!babll.SwitchTestMode(ref enterTestModeRsp))
                {
                    TestItemRecord bres8 = new TestItemRecord();
                    bres8.Item = "进入产测模式";
                    bres8.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    bres8.Result = TestItemResult.Fail;
                    record.ItemRecords.Add(bres8);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest");
                    return false;
                }
                else
                {
                    TestItemRecord bres9 = new TestItemRecord();
                    bres9.Item = "进入产测模式";
                    bres9.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    bres9.Result = TestItemResult.Pass;
                    record.ItemRecords.Add(bres9);
                }
                sw.Start();
                #region 获取固件指纹
                GetMasterFirmwareFingerRsp getMasterFirmwareFingerRsp = new GetMasterFirmwareFingerRsp();
                if (!babll.FirmwareFingerprint(ref getMasterFirmwareFingerRsp))
                {
                    _setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed"), -1, BackgroundColor.RedColor);
                    TestItemRecord bres2 = new TestItemRecord();
                    bres2.Item = "获取固件指纹";
                    bres2.UsedTime = testtimestop(sw, 2000, 9000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint"));
                    bres2.Result = TestItemResult.Fail;
                    record.ItemRecords.Add(bres2);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed");
                    return false;
                }
                else
                {
                    TestItemRecord bres3 = new TestItemRecord();
                    bres3.Item = "获取固件指纹";
                    bres3.UsedTime = testtimestop(sw, 2000, 9000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint"));
                    bres3.Result = TestItemResult.Pass;
                    record.ItemRecords.Add(bres3);
                }
                #endregion

                // The skip rule is the same as in Authorize, but it looks for an entry named
                // "DoubleCheck".
                bool skipTest = _tokenInfo.ShowOrderMsg && _setModel.NewPlatformName?.FirstOrDefault(p => p.Name == "DoubleCheck" && !p.Test) != null;
                if (!skipTest)
                {
                    // Unlike Authorize, the phy6222 GPIO setup runs here even when GpioTest is
                    // off, as long as the tests are not skipped.
                    if (_tokenInfo.result?.FirmwareChip?.ToLower() == "phy6222")
                    {
                        Function.GPIOPHY6222(_bleComServer);
                        Thread.Sleep(1000);
                    }
                    #region GPIO测试
                    if (_setModel.GpioTest)
                    {
                        sw.Start();
                        if (!babll.GPIOTest(enterTestModeRsp))
                        {
                            _setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestFailed"), -1, BackgroundColor.RedColor);
                            TestItemRecord gpfail = new TestItemRecord();
                            gpfail.Item = "GPIO测试";
                            gpfail.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest"));
                            testResult.Gpio.success = false;
                            gpfail.Result = TestItemResult.Fail;
                            record.ItemRecords.Add(gpfail);
                            ErrorMsg = Function.GetThemeDictionarytostring("Lang_GPIOTestFailed");
                            return false;
                        }
                        else
                        {
                            _setContent("GPIO测试成功", 0.65, BackgroundColor.DarkOrangeColor);
                            TestItemRecord gppass = new TestItemRecord();
                            gppass.Item = "GPIO测试";
                            gppass.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest"));
                            testResult.Gpio.success = true;
                            gppass.Result = TestItemResult.Pass;
                            record.ItemRecords.Add(gppass);
                        }
                    }

                    #endregion
                    #region RSSI测试
                    // RSSI here records only the item's Data. testResult.Rssi keeps the values
                    // Authorize set.
                    if (_setModel.RssiTest)
                    {
                        sw.Start();
                        BleFunctionTestReq bleFunctionTestReq = new BleFunctionTestReq() { Ssid = "none" };
                        if (!string.IsNullOrEmpty(_setModel.BleRssiTestName))
                        {
                            bleFunctionTestReq.Ssid = _setModel.BleRssiTestName;
                        }
                        BleFunctionTestRsp bleFunctionTestRsp = new BleFunctionTestRsp();
                        if (!babll.RFTest(bleFunctionTestReq, ref bleFunctionTestRsp))
                        {
                            _setContent("RSSI测试失败热点名称为" + bleFunctionTestReq.Ssid, -1, BackgroundColor.RedColor);
                            TestItemRecord gpfail = new TestItemRecord();
                            gpfail.Item = "BleRSSI测试";
                            gpfail.UsedTime = testtimestop(sw, 1000, 6000, Function.GetThemeDictionarytostring("Lang_RssiTest"));
                            if (!String.IsNullOrEmpty(bleFunctionTestRsp?.Rssi))
                            {
                                gpfail.Data = bleFunctionTestRsp.Rssi;
                            }
                            gpfail.Result = TestItemResult.Fail;
                            record.ItemRecords.Add(gpfail);
                            ErrorMsg = "RSSI测试失败热点名称为" + bleFunctionTestReq.Ssid;
                            return false;
                        }
                        else
                        {
                            _setContent("RSSI测试成功", 0.67, BackgroundColor.DarkOrangeColor);
                            TestItemRecord gppass = new TestItemRecord();
                            gppass.Item = "BleRSSI测试";
                            gppass.UsedTime = testtimestop(sw, 1000, 6000, Function.GetThemeDictionarytostring("Lang_RssiTest"));
                            if (!String.IsNullOrEmpty(bleFunctionTestRsp?.Rssi))
                            {
                                gppass.Data = bleFunctionTestRsp.Rssi;
                            }
                            gppass.Result = TestItemResult.Pass;
                            record.ItemRecords.Add(gppass);
                        }
                    }

                    #endregion
                }
                #region 获取配置信息
                GetConfigInfoRsp configInfo = new GetConfigInfoRsp();
                sw.Start();
                if (!babll.GetConfig(ref configInfo))
                {
                    _setContent(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed"), 0.85, BackgroundColor.RedColor);
                    TestItemRecord falseTestItem = new TestItemRecord();
                    falseTestItem.Item = "获取配置信息";
                    falseTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation"));
                    falseTestItem.Result = TestItemResult.Fail;
                    record.ItemRecords.Add(falseTestItem);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed");
                    return false;
                }
                else
                {
                    _setContent("获取配置信息成功", 0.85, BackgroundColor.DarkOrangeColor);
                    TestItemRecord successTestItem = new TestItemRecord();
                    successTestItem.Item = "获取配置信息";
                    successTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation"));
                    successTestItem.Result = TestItemResult.Pass;
                    record.ItemRecords.Add(successTestItem);
                }
                #endregion
                // The mac read back from the module replaces the one in the cloud test log header.
                testLog.mac = configInfo.Mac;
                #region 校验
                if (_tokenInfo.ShowOrderMsg)
                {
                    sw.Start();
                    if (!babll.CloudCheck(configInfo, getMasterFirmwareFingerRsp, Sn, nodeResetModelRsp.result.requestId, CurStationInfo.Code, "s.pt.dev.production.auth.check"))
                    {
                        TestItemRecord falseTestItem = new TestItemRecord();
                        falseTestItem.Item = "云端校验";
                        falseTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                        falseTestItem.Result = TestItemResult.Fail;
                        record.ItemRecords.Add(falseTestItem);
                        return false;
                    }
                    else
                    {
                        TestItemRecord successTestItem = new TestItemRecord();
                        successTestItem.Item = "云端校验";
                        successTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                        successTestItem.Result = TestItemResult.Pass;
                        record.ItemRecords.Add(successTestItem);
                    }
                }
                else
                {
                    // The token route adds no record item and sets no ErrorMsg on failure.
                    if (!babll.TokenCloudCheck(configInfo, getMasterFirmwareFingerRsp, Sn,  "s.pt.dev.production.token.auth.check"))
                        return false;
                }
                #endregion
            }
            else
            {
                _logInfo.Message = "串口启动失败";
                _logInfo.Result = true;
                Log.Log.SetInfo(_logInfo);
                _setContent("串口启动失败", -1, BackgroundColor.RedColor);
                ErrorMsg = "串口启动失败";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts protocol log events but takes no action for any OpType.
        /// </summary>
        public void ServerLog(object s, ComLogInfo info)
        {
            switch (info.OpType)
            {
                case OperateType.Error:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Stops sw, builds a TestTimeModel, queues its addition to
        /// BurnAuthorizeShowUc.TestTimemodel on the UI dispatcher, resets sw and returns the
        /// elapsed whole milliseconds. Because sw is reset, callers start it again before timing
        /// the next step.
        /// </summary>
        public int testtimestop(Stopwatch sw, int StandardTime, int LongestTime, string testName)
        {
            sw.Stop();
            TestTimeModel Test = new TestTimeModel();
            // The cast truncates, so 1234.7 ms gives 1234.
            Test.TestTime = (int)sw.Elapsed.TotalMilliseconds;
            Test.StandardTime = StandardTime;
            Test.LongestTime = LongestTime;
            Test.TestName = testName;
            // A thread-pool thread sets its context to the application's dispatcher and posts the
            // add, so the collection changes on the UI thread while this method returns without
            // waiting.
            ThreadPool.QueueUserWorkItem((object a) =>
            {
                //在线程中更新UI
                SynchronizationContext.SetSynchronizationContext(
                        new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post((pl) =>
                {
                    BurnAuthorizeShowUc.TestTimemodel.Add(Test);
                }, null);
            });

            // Reset leaves sw stopped at zero. Test.TestTime was already taken, so the queued item
            // is unaffected.
            sw.Reset();
            return Test.TestTime;
        }

        /// <summary>
        /// 更换夹具信息校验
        /// </summary>
        /// <returns></returns>
        public override bool ReplacementInfoCheck()
        {
            // Checks a module against the replacement records. An empty Sn fails, and a cloud
            // entry with status 1 passes at once. Otherwise the module is reset and read in test
            // mode, added as an entry when the cloud had none, and checked with its mac, uuid and
            // Auzkey.
            _bleComServer = BurnAuthorizeShowUc.ComServer as Calrebex.Module.ProtocolServer.BleCom.BleComServer;
            if (string.IsNullOrEmpty(Sn))
            {
                _setContent(Function.GetThemeDictionarytostring("Lang_SnIsEmpty"), 0, BackgroundColor.RedColor);
                return false;
            }
            Stopwatch sw = new Stopwatch();
            babll = new BleAuthorizeBLL(this._bleComServer, this._setContent)
            {
                logInfo = _logInfo,
                tokenInfo = _tokenInfo,
                SetModel=_setModel
            };

            ReplacementSnGetRsp replacementSnGetRsp = new ReplacementSnGetRsp();
            // A failed lookup returns false without touching the module.
            if (!babll.ReplacementSnGet(Sn,_tokenInfo.result.Id, ref replacementSnGetRsp))
            {
                return false;
            }
            // Status 1 returns true without starting the port or touching the module.
            if(replacementSnGetRsp.data !=null && replacementSnGetRsp.data.status==1)
            {
                return true;
            }
            // Only "rtl8762c" gets an extra reset here, and there is no phy6222 case. A null
            // FirmwareChip throws NullReferenceException.
            Function.ResetModel(_bleComServer);
            if(_tokenInfo.result.FirmwareChip.ToLower() == "rtl8762c")
            {
                Function.ResetModel_rtl8762c(_bleComServer);
                Thread.Sleep(500);
            }
            else
            {
                Function.ResetModel(_bleComServer);
            }
            
            if (_bleComServer != null && _bleComServer.Start()) //根据端口启动蓝牙协议
            {
                if (_tokenInfo.result.ModuleModelChip.ToLower() == "nrf52832")
                {
                    Thread.Sleep(200);
                }
                _bleComServer.ConnectEntity.ClearBuffer();
                _bleComServer.Header[0] = 102;

                EnterTestModeRsp enterTestModeRsp = new EnterTestModeRsp();
                sw.Start();
                if (!babll.SwitchTestMode(ref enterTestModeRsp))
                {
                    testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    _setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                    return false;
                }
                else
                {
                    testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                }
                #region 获取配置信息             
                GetConfigInfoRsp configInfo = new GetConfigInfoRsp();
                sw.Start();
                if (!babll.GetConfig(ref configInfo))
                {
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation"));
                    _setContent(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed"), 0.85, BackgroundColor.RedColor);
                    return false;
                }
                else
                {
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation"));
                    _setContent(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationSuccess"), 0.85, BackgroundColor.DarkOrangeColor);
                }
                #endregion

                //如果确定夹具要被合站，则不需要添加，因为添加代表允许此夹具合站了
                if (replacementSnGetRsp.data == null && replacementSnGetRsp.data?.status != 0 && replacementSnGetRsp.data?.status != 2)
                {
                    // The condition above holds exactly when data is null, because data?.status is
                    // then null, and null differs from 0 and from 2. An entry is added only when
                    // the cloud returned none.
                    sw.Start();
                    if (!babll.ReplacementSnAdd(Sn, _tokenInfo.result.Id))
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementAdd"));
                        return false;
                    }
                    else
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementAdd"));
                    }
                }
                sw.Start();
                // The final check sends the module's mac, Sn, uuid, the token's result Id and the
                // Auzkey read from the module.
                if (!babll.ReplacementCheck(configInfo.Mac, Sn, configInfo.Uuid, _tokenInfo.result.Id,configInfo.Auzkey))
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
                _logInfo.Message = "串口启动失败";
                _logInfo.Result = true;
                Log.Log.SetInfo(_logInfo);
                _setContent("串口启动失败", -1, BackgroundColor.RedColor);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 合站完成才允许启动的信息校验
        /// </summary>
        /// <returns></returns>
        public override bool JointStationCheck()
        {
            // Reads the module's config and compares its Auzkey with Id.
            _bleComServer = BurnAuthorizeShowUc.ComServer as Calrebex.Module.ProtocolServer.BleCom.BleComServer;
            babll = new BleAuthorizeBLL(this._bleComServer, this._setContent)
            {
                logInfo = _logInfo,
                tokenInfo = _tokenInfo,
                SetModel=_setModel
            };
            // The port is not started here. Function.ResetModel, SwitchTestMode and GetConfig work
            // with the server in whatever state earlier steps left it.
            Function.ResetModel(_bleComServer);
            _bleComServer.Header[0] = 102;
            EnterTestModeRsp enterTestModeRsp = new EnterTestModeRsp();
            // The method goes on to GetConfig whatever SwitchTestMode returns, so a test-mode
            // failure shows up only if GetConfig then fails.
            babll.SwitchTestMode(ref enterTestModeRsp);
            #region 获取配置信息
            GetConfigInfoRsp configInfo = new GetConfigInfoRsp();
            if (!babll.GetConfig(ref configInfo))
            {
                _setContent(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed"), -1, BackgroundColor.RedColor);
                return false;
            }
            else
            {
                _setContent(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationSuccess"), 0.85, BackgroundColor.DarkOrangeColor);
            }
            #endregion
            // The access key written in standard plate making is Id followed by a run of 'A'. For
            // example, Id "SN2" yields "SN2AAAA…", and the key must begin with Id. A key of four
            // characters or fewer must equal Id as a whole.
            if (configInfo.Auzkey.Length >4)
            {
                return configInfo.Auzkey.StartsWith(Id);
            }
            else
            {
                return configInfo.Auzkey == Id;
            }
        }

        /// <summary>
        /// Hands authorization to IndependentAuth on PortName. The protocol server is stopped so
        /// the library can open the port, initialization uses the order code, the authorize baud
        /// rate and the station code, and Auth(Sn) follows. Progress events go to the UI.
        /// </summary>
        public override bool IndependentAuthorize()
        {
            this._bleComServer = this.BurnAuthorizeShowUc.ComServer as Calrebex.Module.ProtocolServer.BleCom.BleComServer;
            if (_bleComServer != null && _bleComServer.ConnectEntity.IsOpen)
            {
                _bleComServer.Stop();
            }
            // Each call uses a new IndependentAuth, with IndependentAuthorizeProgress attached
            // before anything runs.
            IndependentAuth auth = new IndependentAuth();
            auth.progressEvent += IndependentAuthorizeProgress;
            babll = new BleAuthorizeBLL(this._bleComServer, this._setContent)
            {
                logInfo = _logInfo,
                tokenInfo = _tokenInfo,
                SetModel = _setModel
            };
            //初始化授权
            if (!auth.AuthInit_SerialPort(WorkOrderInfo.result.OrderCode, PortName, int.Parse(_setModel.AuthorizeBaudRate), CurStationInfo.Code))
            {
                string cmd = string.Empty;
                string msg = string.Empty;
                // GetErrorCode fills cmd and msg. Only msg is kept, in a new errorMsgInfo on
                // babll, where GetErrorMsgInfo reads it.
                auth.GetErrorCode(ref cmd, ref msg);
                babll.errorMsgInfo = new ErrorMsgInfoModel();
                babll.errorMsgInfo.Msg = msg;
                _setContent("初始化失败", 0.2, BackgroundColor.RedColor);
                return false;
            }
            _setContent("初始化成功", 0.2, BackgroundColor.DarkOrangeColor);
            //授权
            if (!auth.Auth(Sn))
            {
                string cmd = string.Empty;
                string msg = string.Empty;
                auth.GetErrorCode(ref cmd, ref msg);
                babll.errorMsgInfo = new ErrorMsgInfoModel();
                babll.errorMsgInfo.Msg = msg;
                _setContent("独立授权失败", -1, BackgroundColor.DarkOrangeColor);
                return false;
            }
            _setContent("独立授权成功", 0.8, BackgroundColor.DarkOrangeColor);
            //授权完成获取已使用次数
            if (auth.UsedAmount >= 0)
            {
                // A negative UsedAmount leaves PassAmount unchanged. Otherwise the count is stored
                // and the work order is broadcast under "WorkOrderInfo".
                WorkOrderInfo.result.PassAmount = auth.UsedAmount.ToString();
                Messenger.Default.Send(WorkOrderInfo, "WorkOrderInfo");
            }

            return true;
        }

        private void IndependentAuthorizeProgress(object sender, Calrebex.IndependentAuthorize.Event.ProgressEventArgs e)
        {
            // Every progress event shows its message with 0.2 as the progress value.
            _setContent(e.Message, 0.2, BackgroundColor.DarkOrangeColor);
        }

        /// <summary>
        /// Works like IndependentAuthorize but finishes with AuthCheck instead of Auth.
        /// </summary>
        public override bool IndependentDoubleCheck()
        {
            this._bleComServer = this.BurnAuthorizeShowUc.ComServer as Calrebex.Module.ProtocolServer.BleCom.BleComServer;
            if (_bleComServer != null && _bleComServer.ConnectEntity.IsOpen)
            {
                _bleComServer.Stop();
            }
            IndependentAuth auth = new IndependentAuth();
            auth.progressEvent += IndependentAuthorizeProgress;
            babll = new BleAuthorizeBLL(this._bleComServer, this._setContent)
            {
                logInfo = _logInfo,
                tokenInfo = _tokenInfo,
                SetModel = _setModel
            };
            //初始化授权
            if (!auth.AuthInit_SerialPort(WorkOrderInfo.result.OrderCode, PortName, int.Parse(_setModel.AuthorizeBaudRate), CurStationInfo.Code))
            {
                string cmd = string.Empty;
                string msg = string.Empty;
                auth.GetErrorCode(ref cmd, ref msg);
                babll.errorMsgInfo = new ErrorMsgInfoModel();
                babll.errorMsgInfo.Msg = msg;
                _setContent("初始化失败", 0.2, BackgroundColor.RedColor);
                return false;
            }
            _setContent("初始化成功", 0.2, BackgroundColor.DarkOrangeColor);
            // Between initialization and AuthCheck the protocol server is opened if needed, used
            // for Function.ResetModel, and stopped again, so the port is free when AuthCheck runs.
            if (!_bleComServer.ConnectEntity.IsOpen)
            {
                _bleComServer.Start();
            }
            Function.ResetModel(_bleComServer);
            _bleComServer.Stop();
            //授权二次检测
            if (!auth.AuthCheck(Sn))
            {
                string cmd = string.Empty;
                string msg = string.Empty;
                auth.GetErrorCode(ref cmd, ref msg);
                babll.errorMsgInfo = new ErrorMsgInfoModel();
                babll.errorMsgInfo.Msg = msg;
                _setContent("独立授权二次检测失败", -1, BackgroundColor.DarkOrangeColor);
                return false;
            }
            _setContent("独立授权二次检测成功", 0.8, BackgroundColor.DarkOrangeColor);
            //授权完成获取已使用次数
            if (auth.UsedAmount >= 0)
            {
                WorkOrderInfo.result.PassAmount = auth.UsedAmount.ToString();
                Messenger.Default.Send(WorkOrderInfo, "WorkOrderInfo");
            }
            return true;
        }

        /// <summary>
        /// Runs only the function tests: reset, start the server, enter test mode, then optional
        /// GPIO and RSSI items. There is no fingerprint, config or cloud step, and no ErrorMsg is
        /// set.
        /// </summary>
        public override bool Test()
        {
            this._bleComServer = this.BurnAuthorizeShowUc.ComServer as Calrebex.Module.ProtocolServer.BleCom.BleComServer;
            this._setContent(Function.GetThemeDictionarytostring("Lang_TestReady"), 0, BackgroundColor.DarkOrangeColor);
            this.babll = new BleAuthorizeBLL(this._bleComServer, this._setContent)
            {
                logInfo = _logInfo,
                tokenInfo = _tokenInfo,
                SetModel = _setModel
            };
            // Only the plain Function.ResetModel runs here, with no chip-specific reset.
            Function.ResetModel(_bleComServer);
            if (this._bleComServer != null && this._bleComServer.Start()) //根据端口启动蓝牙协议
            {
                this._bleComServer.ConnectEntity.ClearBuffer();
                this._bleComServer.Header[0] = 102;

                Stopwatch sw = new Stopwatch();
                EnterTestModeRsp enterTestModeRsp = new EnterTestModeRsp();
                sw.Start();
                if (!babll.SwitchTestMode(ref enterTestModeRsp))
                {
                    TestItemRecord bres8 = new TestItemRecord();
                    bres8.Item = "进入产测模式";
                    bres8.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    bres8.Result = TestItemResult.Fail;
                    record.ItemRecords.Add(bres8);
                    return false;
                }
                else
                {
                    TestItemRecord bres9 = new TestItemRecord();
                    bres9.Item = "进入产测模式";
                    bres9.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    bres9.Result = TestItemResult.Pass;
                    record.ItemRecords.Add(bres9);
                }
                #region GPIO测试
                if (_setModel.GpioTest)
                {
                    sw.Start();
                    if (!babll.GPIOTest(enterTestModeRsp))
                    {
                        _setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestFailed"), -1, BackgroundColor.RedColor);
                        TestItemRecord gpfail = new TestItemRecord();
                        gpfail.Item = "GPIO测试";
                        gpfail.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest"));
                        testResult.Gpio.success = false;
                        gpfail.Result = TestItemResult.Fail;
                        record.ItemRecords.Add(gpfail);
                        return false;
                    }
                    else
                    {
                        _setContent("GPIO测试成功", 0.65, BackgroundColor.DarkOrangeColor);
                        TestItemRecord gppass = new TestItemRecord();
                        gppass.Item = "GPIO测试";
                        gppass.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest"));
                        testResult.Gpio.success = true;
                        gppass.Result = TestItemResult.Pass;
                        record.ItemRecords.Add(gppass);
                    }
                }

                #endregion
                #region RSSI测试
                if (_setModel.RssiTest)
                {
                    sw.Start();
                    BleFunctionTestReq bleFunctionTestReq = new BleFunctionTestReq() { Ssid = "none" };
                    if (!string.IsNullOrEmpty(_setModel.BleRssiTestName))
                    {
                        bleFunctionTestReq.Ssid = _setModel.BleRssiTestName;
                    }
                    BleFunctionTestRsp bleFunctionTestRsp = new BleFunctionTestRsp();
                    if (!babll.RFTest(bleFunctionTestReq, ref bleFunctionTestRsp))
                    {
                        _setContent("RSSI测试失败热点名称为" + bleFunctionTestReq.Ssid, -1, BackgroundColor.RedColor);
                        TestItemRecord gpfail = new TestItemRecord();
                        gpfail.Item = "BleRSSI测试";
                        gpfail.UsedTime = testtimestop(sw, 1000, 6000, Function.GetThemeDictionarytostring("Lang_RssiTest"));
                        if (!String.IsNullOrEmpty(bleFunctionTestRsp?.Rssi))
                        {
                            gpfail.Data = bleFunctionTestRsp.Rssi;
                        }
                        gpfail.Result = TestItemResult.Fail;
                        record.ItemRecords.Add(gpfail);
                        return false;
                    }
                    else
                    {
                        _setContent("RSSI测试成功", 0.67, BackgroundColor.DarkOrangeColor);
                        TestItemRecord gppass = new TestItemRecord();
                        gppass.Item = "BleRSSI测试";
                        gppass.UsedTime = testtimestop(sw, 1000, 6000, Function.GetThemeDictionarytostring("Lang_RssiTest"));
                        if (!String.IsNullOrEmpty(bleFunctionTestRsp?.Rssi))
                        {
                            gppass.Data = bleFunctionTestRsp.Rssi;
                        }
                        gppass.Result = TestItemResult.Pass;
                        record.ItemRecords.Add(gppass);
                    }
                }

                #endregion
            }
            else
            {
                _logInfo.Message = "串口启动失败";
                _logInfo.Result = true;
                Log.Log.SetInfo(_logInfo);
                _setContent("串口启动失败", -1, BackgroundColor.RedColor);
                return false;
            }
            return true;
        }

        /// <summary>
        /// PanelBurn_reflex invokes this method only when ModuleModelChip equals "BK3432" exactly,
        /// letter case included.
        /// </summary>
        [PrepareBurn("BK3432")]
        public bool PanelBurn_BK3432(Calrebex.BurnCollection.BurnCollection burn, string firmwarePath, string path)
        {
            bool result = false;
            // A folder named PortName plus "i" is prepared under binPath and the token result's
            // Id, replacing any earlier one, and the firmware is copied into it.
            var xx = new DirectoryInfo(FilePathHelp.binPath() + "\\" + _tokenInfo.result.Id); //最外层.bin保存文件夹
            var bst = Path.Combine(FilePathHelp.binPath(), _tokenInfo.result.Id, PortName + "i");
            if (Directory.Exists(bst))
            {
                Directory.Delete(bst, true);
            }
            xx.CreateSubdirectory(PortName + "i");
            var f = new FileInfo(firmwarePath);
            string fpath = bst + "\\" + f.Name;
            File.Copy(firmwarePath, fpath, true);


            Calrebex.BurnCollection.Model.BurnResultModel res = new Calrebex.BurnCollection.Model.BurnResultModel();
            IList<Calrebex.BurnCollection.Model.FirmwareInfoModel> firmwareInfos = new List<Calrebex.BurnCollection.Model.FirmwareInfoModel>();
            #region 解包符合3432格式的固件
            string firmwarePath_3432;
            // GetBK3432Firmware produces, from firmwarePath, the file passed to BK3432Burn. If it
            // does not succeed, no burn runs and result stays false.
            var x = Calrebex.BurnCollection.Help.FirmwareHelper.GetBK3432Firmware(firmwarePath, out firmwarePath_3432);
            if (x.Success)
            {
                firmwareInfos.Add(new Calrebex.BurnCollection.Model.FirmwareInfoModel
                {
                    FilePath = firmwarePath_3432
                });
                result = burn.BK3432Burn(PortName, int.Parse(_setModel.BurnBaudRate), firmwareInfos, path, out res);
            }
            #endregion      

            // On failure, res is either the library's reply or the empty model created above. Its
            // Message and the constant code "110521" go into babll.errorMsgInfo, and the detail
            // goes to the local log.
            if (!result)
            {
                babll.errorMsgInfo.Msg = res.Message;
                babll.errorMsgInfo.ErrorCode = "110521";
                _logInfo.Message = "烧录失败：" + res.MessageDetail;
                _logInfo.Result = false;
                Log.Log.SetInfo(_logInfo);
            }
            return result;
        }

        /// <summary>
        /// Burns through the BurnCollection library using the method PanelBurn_reflex picks for the
        /// chip. The protocol server is stopped first so the library can open PortName.
        /// </summary>
        public override bool PanelBurn()
        {
            Stopwatch sw = new Stopwatch();
            this._bleComServer = this.BurnAuthorizeShowUc.ComServer as Calrebex.Module.ProtocolServer.BleCom.BleComServer;
            if (_bleComServer != null && _bleComServer.ConnectEntity.IsOpen)
            {
                _bleComServer.Stop();
            }
            _setContent(Function.GetThemeDictionarytostring("Lang_BrunReady"), 0, BackgroundColor.DarkOrangeColor);
            // This babll gets only the server and the callback, with no token, settings or log.
            // PanelBurn_BK3432 uses it only to store error details.
            babll = new BleAuthorizeBLL(this._bleComServer, this._setContent);
            sw.Start();
            Calrebex.BurnCollection.BurnCollection burn = new Calrebex.BurnCollection.BurnCollection();
            // Messages and progress both reach the UI. Progress is scaled by BurnProgress.
            burn.BurnMessageEvent += BurnMessage;
            burn.BurnProgressEvent += BurnProgress;
            var autoresetpath = Assembly.GetExecutingAssembly().Location;
            autoresetpath = Path.GetDirectoryName(autoresetpath);
            sw.Start();
            var result = PanelBurn_reflex(burn, _tokenInfo.FirmwarePath, autoresetpath);
            TestItemRecord bres = new TestItemRecord();
            bres.Item = "烧录固件";
            record.ItemRecords.Add(bres);
            bres.UsedTime = testtimestop(sw, 10000, 15000, "烧录固件");

            bres.Result = result ? TestItemResult.Pass : TestItemResult.Fail;
            return result;
        }

        /// <summary>
        /// 反射获得模组对应的烧录函数
        /// </summary>
        /// <param name="burn"></param>
        /// <param name="firmwarePath"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool PanelBurn_reflex(Calrebex.BurnCollection.BurnCollection burn, string firmwarePath,string path)
        {
            // Scans the public instance methods for PrepareBurnAttribute and invokes those whose
            // FunName equals ModuleModelChip, passing burn, firmwarePath and path. The first false
            // result stops the scan, and with no match the result is false. A tagged method must
            // take these three arguments and return bool, or Invoke or the cast throws.
            bool result = false;
            MethodInfo[] MInfo = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public);
            foreach (var item in MInfo)
            {
                object[] objs = item.GetCustomAttributes(typeof(PrepareBurnAttribute), true);
                if (objs.Any())
                {
                    string name = (objs[0] as PrepareBurnAttribute)?.FunName;
                    // The comparison is case-sensitive, unlike the lowercase substring checks in
                    // Do_download.
                    if (name == _tokenInfo.result.ModuleModelChip)
                    {
                        result = (bool)item.Invoke(this, new object[]{burn, firmwarePath, path });
                        if (!result)
                        {
                            return false;
                        }
                    }
                }
            }
            return result;
        }

        private void BurnMessage(object ob, Calrebex.BurnCollection.Event.MessageEventArgs e)
        {
            // Messages are shown with -1 as the progress value.
            _setContent(e.Message, -1, BackgroundColor.DarkOrangeColor);
        }

        private void BurnProgress(object sender, Calrebex.BurnCollection.Event.ProgressEventArgs e)
        {
            // Library progress is divided by 200 and sent with an empty message. For example, a
            // progress of 100 shows as 0.5.
            double progress = e.Progress / 200d;
            _setContent("", progress, BackgroundColor.DarkOrangeColor);
        }

        private void BurnMessageNew(object ob, Calrebex.BurnCollection.Event.MessageEventArgs e)
        {
            // One constant start message from the library is dropped, and every other message is
            // shown.
            if (!e.Message.Equals("开始烧录"))
            {
                _setContent(e.Message, -1, BackgroundColor.DarkOrangeColor);
            }
        }

        private void BurnProgressNew(object sender, Calrebex.BurnCollection.Event.ProgressEventArgs e)
        {
        }

        /// <summary>
        /// 叠板检测，0成功，1叠板风险，需要返回风险反馈，2已烧录，需要返回风险反馈，报错返回-1
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public override int GetStackedBoard(ref string msg)
        {
            // After special-firmware handling, tries to enter test mode and read the mac. No test
            // mode or no mac counts as unburned (0), and a mac is checked with
            // CheckStackedBoardInfo, whose true gives 0 and false gives 1. A port failure gives
            // -1, and 2 is only an intermediate value that is never returned.
            int result = -1;
            this._bleComServer = this.BurnAuthorizeShowUc.ComServer as Calrebex.Module.ProtocolServer.BleCom.BleComServer;
            this._setContent(Function.GetThemeDictionarytostring("Lang_StartCheckStackedBoard"), 0.5, BackgroundColor.DarkOrangeColor);
            Stopwatch sw = new Stopwatch();
            GetConfigInfoRsp configInfo = new GetConfigInfoRsp();
            this.babll = new BleAuthorizeBLL(this._bleComServer, this._setContent)
            {
                logInfo = _logInfo,
                tokenInfo = _tokenInfo,
                SetModel = _setModel
            };
            // The reset sequence matches DoubleCheck: ResetModel, then the rtl8762c or phy6222
            // reset, or a second ResetModel for other chips.
            Function.ResetModel(_bleComServer);
            if(_tokenInfo.result?.FirmwareChip?.ToLower() == "rtl8762c")
            {
                Function.ResetModel_rtl8762c(_bleComServer);
                Thread.Sleep(500);
            }
            else if(_tokenInfo.result?.FirmwareChip?.ToLower() == "phy6222")
            {
                Function.ResetModelPHY6222(_bleComServer);
            }
            else
            {
                Function.ResetModel(_bleComServer);
            }
            // BLEtimeout defaults to 15 and is handed to StackedBoardSwitchTestMode.
            int BLEtimeout = 15;
            //检查是否有特殊固件需要增加进测时间
            BluetoothSpecialHanding bluetoothSpecialHanding =Help.Function.JsontoModel<BluetoothSpecialHanding>(FilePathHelp.BluetoothSpecialHandingFilePath());
            // The special handling file is read on every call. The timeout list below is consulted
            // only when StackedBoardDirtyDatas is non-empty.
            if(bluetoothSpecialHanding !=null && bluetoothSpecialHanding.StackedBoardDirtyDatas.Count>0)
            {
                // A firmware key listed in StackedBoardDirtyDatas skips the check and returns 0
                // before the port is started.
                if (bluetoothSpecialHanding.StackedBoardDirtyDatas.Find(p => p.FirmwareKey == _tokenInfo.result.FirmwareKey) != null)
                {
                    sw.Start();
                    TestItemRecord BLETimeItem = new TestItemRecord();
                    BLETimeItem.Item = "特殊固件key,跳过叠板检测";
                    BLETimeItem.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_EscapeBLEStackedBoardEnteringProductionMeasurement"));
                    BLETimeItem.Result = TestItemResult.Pass;
                    record.ItemRecords.Add(BLETimeItem);
                    return 0;
                }
                var hand = bluetoothSpecialHanding.SwitchTestModeTimeouts.Find(p => p.FirmwareKey == _tokenInfo.result.FirmwareKey);
                if (hand != null)
                {
                    // The timeout text is in seconds and is trimmed first. "2" gives 2 * 1000 / 80
                    // = 25, and "3" gives 3000 / 80 = 37 through integer division. Non-numeric
                    // text throws FormatException.
                    BLEtimeout = Convert.ToInt32(hand.Timeout.Trim()) * 1000 / 80;
                    sw.Start();
                    TestItemRecord MatchItem = new TestItemRecord();
                    MatchItem.Item = "特殊固件key,增加进测时间";
                    MatchItem.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_IncreaseBLEStackedBoardEnteringProductionTime"));
                    MatchItem.Data = hand.Timeout + "S";
                    MatchItem.Result = TestItemResult.Pass;
                    record.ItemRecords.Add(MatchItem);
                }
            }         
            if (this._bleComServer != null && this._bleComServer.Start()) //根据端口启动蓝牙协议
            {
                this._bleComServer.ConnectEntity.ClearBuffer();
                this._bleComServer.Header[0] = 102;

                EnterTestModeRsp enterTestModeRsp = new EnterTestModeRsp();
                sw.Start();
                if (_tokenInfo.result.ModuleModelChip.ToLower() == "nrf52832")
                {
                    Thread.Sleep(200);
                }
                if (!babll.StackedBoardSwitchTestMode(ref enterTestModeRsp, BLEtimeout))
                {
                    TestItemRecord falseTestItem = new TestItemRecord();
                    falseTestItem.Item = "进入叠板产测模式";
                    falseTestItem.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_BLEStackedBoardEnteringProductionMeasurement"));
                    _setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                    falseTestItem.Result = TestItemResult.Fail;
                    record.ItemRecords.Add(falseTestItem);
                    result = 0; //如果进入产测模式失败，认为此模组没有被烧录
                }
                else
                {
                    TestItemRecord successTestItem = new TestItemRecord();
                    successTestItem.Item = "进入叠板产测模式";
                    successTestItem.UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_BLEStackedBoardEnteringProductionMeasurement"));
                    successTestItem.Result = TestItemResult.Pass;
                    record.ItemRecords.Add(successTestItem);
                    #region 获取配置信息                
                    sw.Start();
                    if (!babll.GetConfig(ref configInfo))
                    {
                        TestItemRecord falseTestItem = new TestItemRecord();
                        falseTestItem.Item = "已烧录模组未获取到mac";
                        falseTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetBLEMACforStackedBoard"));
                        _setContent(Function.GetThemeDictionarytostring("Lang_GetBLEMACforStackedBoardFail"), 0.85, BackgroundColor.DarkOrangeColor);
                        // The no-mac item is recorded as Pass and leaves result at 0.
                        falseTestItem.Result = TestItemResult.Pass;
                        record.ItemRecords.Add(falseTestItem);
                        result = 0;
                    }
                    else
                    {
                        TestItemRecord macTestItem = new TestItemRecord();
                        macTestItem.Item = "已烧录模组获取mac信息";
                        macTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetBLEMACforStackedBoard"));
                        _setContent(Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationSuccess"), 0.85, BackgroundColor.DarkOrangeColor);
                        macTestItem.Result = TestItemResult.Pass;
                        macTestItem.Data = configInfo.Mac;
                        record.ItemRecords.Add(macTestItem);
                        result = 2;
                    }
                    #endregion
                }
            }
            else
            {
                _logInfo.Message = "串口启动失败";
                _logInfo.Result = true;
                Log.Log.SetInfo(_logInfo);
                _setContent("串口启动失败", -1, BackgroundColor.RedColor);
                return -1;
            }
            bool r;
            // At this point result is 0 or 2, since the -1 case has already returned.
            if (result == 0)
            {
                sw.Start();
                // With no mac, the stacked-board info check still runs with an empty mac. Its
                // return value is not used, and the item is recorded as passed with msg as Data.
                Help.Function.CheckStackedBoardInfo(Id, Sn, string.Empty, ref msg);
                TestItemRecord successTestItem = new TestItemRecord();
                successTestItem.Item = "叠板检测";
                successTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_CheckStackedBoard"));
                _setContent(Function.GetThemeDictionarytostring("Lang_CheckStackedBoardSuccess"), 0.85, BackgroundColor.DarkOrangeColor);
                successTestItem.Result = TestItemResult.Pass;
                successTestItem.Data = msg;
                record.ItemRecords.Add(successTestItem);
            }
            if (result == 2)
            {
                sw.Start();
                // With a mac, CheckStackedBoardInfo decides: true gives 0, and false gives 1
                // together with a red notice asking for the line to be stopped.
                r = Help.Function.CheckStackedBoardInfo(Id, Sn, configInfo.Mac, ref msg);
                if (r)
                {
                    result = 0;
                    TestItemRecord successTestItem = new TestItemRecord();
                    successTestItem.Item = "叠板检测";
                    successTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_CheckStackedBoard"));
                    _setContent(Function.GetThemeDictionarytostring("Lang_CheckStackedBoardSuccess"), 0.85, BackgroundColor.DarkOrangeColor);
                    successTestItem.Result = TestItemResult.Pass;
                    successTestItem.Data = msg;
                    record.ItemRecords.Add(successTestItem);
                }
                else
                {
                    TestItemRecord falseTestItem = new TestItemRecord();
                    falseTestItem.Item = "叠板检测";
                    falseTestItem.UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_CheckStackedBoard"));
                    _setContent(Function.GetThemeDictionarytostring("Lang_CheckStackedBoardFail"), 0.85,BackgroundColor.RedColor);
                    falseTestItem.Result = TestItemResult.Fail;
                    falseTestItem.Data = msg;
                    record.ItemRecords.Add(falseTestItem);
                    result = 1;
                    _setContent("叠板风险,请停线处理", -1, BackgroundColor.RedColor);
                }
            }
            return result;
        }
    }
}
