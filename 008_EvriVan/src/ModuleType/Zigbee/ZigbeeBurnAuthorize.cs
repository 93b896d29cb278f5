/*
 * Runs one Zigbee module slot on a production station through flashing, authorization,
 * re-verification and cloud reporting, and shows progress through the setContent callback. Token
 * and work-order data arrive through messenger registrations made in the constructor. CheckSn
 * stores the station-reset response, whose requestId later cloud checks send. Authorize stores the
 * module MAC that GetStackedBoard uses. Most device operations re-read the serial server from the
 * display control, hand it to the shared ZigBeeAuthorizeBLL, reset the module, then run the device
 * commands in order and stop at the first failed step. Step results and timings collect in record,
 * which TestLogToCloud serializes and uploads.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Dynamic;
using System.Linq;
using System.Threading;
using Calrebex.Module.LogTool.Models;
using EvriVan.BLL;
using EvriVan.Help;
using EvriVan.Help.ToolingBoard;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.UC;
using Calrebex.BurnCollection;
using EvriVan.Common;
using EvriVan.Style;
using System.Windows;
using System.Windows.Threading;
using Automatic_transfer_board;
using Newtonsoft.Json;
using Calrebex.IndependentAuthorize;
using Calrebex.IndependentAuthorize.Event;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Ioc;

namespace EvriVan.ModuleType.Zigbee
{
    /// <summary>
    /// Station workflow for one Zigbee slot. The base-class overrides are called by the station in
    /// a fixed order: CheckSn first, then flashing, authorization or checks, then Stationstatus and
    /// TestLogToCloud. They share the fields below, so the results of one call feed the next.
    /// Examples are nodeResetModelRsp from CheckSn, macFrommodule from Authorize, and record, which
    /// every step adds to.
    /// </summary>
    public class ZigbeeBurnAuthorize : BurnAuthorize
    {
        /// <summary>
        /// Serial port name of this slot. NxpDo_download puts it on the programmer command line,
        /// and the independent authorization paths pass it to AuthInit_SerialPort. It is copied
        /// into logInfo only when a token message arrives, so a later change is not seen in the log
        /// until the next token message.
        /// </summary>
        public override string PortName { get; set; }
        //sn码
        public override string Sn { get; set; }
        /// <summary>
        /// Slot identifier. TestLogToCloud removes "SN" and parses the rest as an integer, so "SN3"
        /// gives WaysID 3. With Standardplatemaking on, Authorize writes it to the module as the
        /// PID, and JointStationCheck later compares the PID read back against it.
        /// </summary>
        public override string Id { get; set; }
        /// <summary>
        /// Production test log for the cloud. CheckSn fills the order, node, SN, software version
        /// and token fields, and the registration step in Authorize adds the device uuid.
        /// TestLogToCloud adds the result fields and uploads it.
        /// </summary>
        public override IProductionTestLogAtopServiceModle testLog { get; set; }
        public override StationInfo CurStationInfo { get; set; }
        /// <summary>
        /// Station settings. Test steps read them to decide which checks run, and some BLE RSSI
        /// branches write -80 into ZigbeeType_BleRSSIMinValue, which changes the shared settings
        /// object for later calls.
        /// </summary>
        public override SettingModel _setModel { get; set; }
        /// <summary>
        /// Accumulated result for one unit. Flashing, authorization and check methods add a
        /// TestItemRecord for most steps, CheckSn sets StartTime, and TestLogToCloud sets the
        /// closing fields before it stores and serializes the record.
        /// </summary>
        public TestRecordChild record { get; set; }

        /// <summary>
        /// Returns the error details held by the BLL, or null when the BLL is not set.
        /// JlinkDo_download and the independent authorization paths write into this object, so the
        /// caller sees the latest failure text after a false return.
        /// </summary>
        public override ErrorMsgInfoModel GetErrorMsgInfo()
        {
            return zigBeeAuthorizeBll?.errorMsgInfo;
        }

        /// <summary>
        /// Work order from the last "BllWorkOrderInfo" message, held as a clone so that changes to
        /// PassAmount do not touch the sender's object. The updated copy is sent back out under
        /// "WorkOrderInfo".
        /// </summary>
        private WorkOrderInfoModel WorkOrderInfo;

        /// <summary>
        /// UI callback taking a message, a progress value and a colour. Every status and error text
        /// in this class goes through it. Failure messages are sent with red and, in most cases, -1
        /// as the progress value.
        /// </summary>
        private Action<string, double, Color> setContent;
        /// <summary>
        /// Serial server for talking to the module. It is taken from BurnAuthorizeUc.ComServer with
        /// an `as` cast, so it is null when the control holds another server type. Most operations
        /// reassign it and push it into the BLL before using it.
        /// </summary>
        private ZigbeeComServer zigbeeComServer;
        /// <summary>
        /// Device and cloud command layer shared by all operations. It owns errorMsgInfo and
        /// ErrorCode, which GetErrorMsgInfo and TestLogToCloud read back.
        /// </summary>
        public ZigBeeAuthorizeBLL zigBeeAuthorizeBll;

        /// <summary>
        /// Log entry shared with the BLL. The constructor hands the same instance over, so messages
        /// set here and in the BLL update one object. Token, port and SN fields are filled when a
        /// token message arrives.
        /// </summary>
        readonly LogBurnAuthorizeInfo logInfo;
        /// <summary>
        /// Display control for this slot. It provides the ComServer and the TestTimemodel
        /// collection that testtimestop fills on the UI thread.
        /// </summary>
        readonly BurnAuthorizeShowUc BurnAuthorizeUc;

        /// <summary>
        /// Token from the last "BllTokenInfo" message. Its result supplies the chip model, firmware
        /// path, product id, country code and token id. ShowOrderMsg chooses between the
        /// order-based and the token-based cloud calls throughout the class.
        /// </summary>
        private TokenInfoModel tokenInfo;
        /// <summary>
        /// Serial number of the debug probe. JlinkDo_download returns false at once when it is
        /// empty, and the erase and flash commands pass it as the serial number argument.
        /// </summary>
        public string JLinkSN = string.Empty;
        /// <summary>
        /// MAC read from the module during Authorize. It is set only there, so GetStackedBoard
        /// passes null unless Authorize got past the MAC read in this session.
        /// </summary>
        private string macFrommodule { get; set; }

        /// <summary>
        /// Response of the station-reset call, set only in CheckSn. Its result.requestId is sent by
        /// Register and CloudCheck whenever ShowOrderMsg is true. Stationstatus reads it through
        /// null-conditional access.
        /// </summary>
        private NodeResetModelRsp nodeResetModelRsp;

        /// <summary>
        /// Channel number sent with every EnterTestModeReq when entering production test mode.
        /// </summary>
        private int chanel;

        /// <summary>
        /// Index handed to the USB flasher's Test call in the EvkMonitor burn branch.
        /// </summary>
        private int BleID;

        /// <summary>
        /// Result flag for TLSR_download. It is reset to false before the script starts and
        /// rewritten by p_OutputDataReceived2 whenever a known output line arrives.
        /// </summary>
        private bool downloadresult;

        /// <summary>
        /// Wires the slot. It stores the slot parameters, subscribes to token and work-order
        /// messages, and builds the BLL on the control's serial server. The messenger holds this
        /// instance as recipient for both tokens, so the fields update whenever the station
        /// broadcasts new data. The final ResetModelZigbee call resets the module once at
        /// construction.
        /// </summary>
        public ZigbeeBurnAuthorize(BurnAuthorizeShowUc burnAuthorizeShowUc, Action<string, double, Color> a, int _chanel, string _JLinkSN, string _id, int _BleID) : base()
        {
            BleID = _BleID;
            JLinkSN = _JLinkSN;
            chanel = _chanel;
            logInfo = new LogBurnAuthorizeInfo();
            testLog = new IProductionTestLogAtopServiceModle();
            Id = _id;
            record = new TestRecordChild();
            // The handler copies PortName and Sn into logInfo at the moment the token arrives.
            // Values set after that reach the log only on the next token message.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<TokenInfoModel>(this, "BllTokenInfo", msg =>
            {
                tokenInfo = msg;
                logInfo.Token = tokenInfo?.result.Id;
                logInfo.PortName = PortName;
                logInfo.Sn = Sn;
            });
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<WorkOrderInfoModel>(this, "BllWorkOrderInfo", msg =>
            {
                // A clone is kept so that the PassAmount edits made in CheckSn, Stationstatus and
                // the independent paths do not change the broadcaster's object. A null message
                // clears the field.
                WorkOrderInfo = msg != null ? Function.Clone(msg) : null;
            });

            BurnAuthorizeUc = burnAuthorizeShowUc;
            setContent = a;


            // The `as` cast gives null for any other server type. Later code calls members on it,
            // so construction and most operations expect a ZigbeeComServer here.
            zigbeeComServer = BurnAuthorizeUc.ComServer as ZigbeeComServer;
            zigBeeAuthorizeBll = new ZigBeeAuthorizeBLL(zigbeeComServer, setContent);
            // Handing over the same logInfo lets log lines from the BLL carry the token, port and
            // SN set by the token handler.
            zigBeeAuthorizeBll.logInfo = logInfo;
            Function.ResetModelZigbee<ZigbeeComServer>(zigbeeComServer);
        }

        /// <summary>
        /// Pre-checks the SN before work starts. It fills testLog from the received work order and
        /// token, optionally asks the cloud whether this SN already passed the station, then resets
        /// the station record and stores the response for later calls. It returns true only when
        /// the reset call succeeds. A network failure, an already-passed SN or a cloud error each
        /// return false with a message.
        /// </summary>
        public override bool CheckSn()
        {
            // Marks the start of this unit's record. TestLogToCloud later sets EndTime, so the two
            // bound the whole run.
            record.StartTime = DateTime.Now;
            // These reads assume both messenger handlers have already fired: WorkOrderInfo,
            // tokenInfo and CurStationInfo must all be set before CheckSn runs.
            testLog.orderCode = WorkOrderInfo.result.OrderCode;
            testLog.nodeCode = CurStationInfo.Code;
            testLog.sn = Sn;
            testLog.ptVersion = SoftwareInfo.SftVersion;
            testLog.tokenId = tokenInfo.result.Id;
            // The pass-status query runs only in order mode (ShowOrderMsg) with StationCheck
            // enabled. Otherwise the method goes straight to the station reset.
            if (tokenInfo.ShowOrderMsg && _setModel.StationCheck)
            {
                dynamic param = new ExpandoObject();
                param.sn = Sn;
                param.nodeCode = CurStationInfo.Code;
                // Sends sn and nodeCode to the cloud with version "2.0". A null result is treated
                // as a network problem rather than as a rejection.
                CheckkStationRsp result = CalrebexCloudHelp.CallRemoteInterface<dynamic, CheckkStationRsp>(param, "s.pt.dev.check.node.isPassed", "2.0");
                if (result == null)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                    return false;
                }
                if (result.success)
                {
                    // result.result true means the SN already passed this node, so the unit is
                    // refused. False is the normal case and lets the method go on to the reset
                    // call below.
                    if (result.result)
                    {
                        logInfo.Message = "SN的过站状态:已过站";
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        setContent("当前SN的过站状态：已过站", -1, BackgroundColor.RedColor);
                        return false;
                    }
                    else
                    {
                        // A not-yet-passed SN is logged with Result false but does not stop the
                        // method. The orange message tells the operator and execution falls
                        // through to the station reset.
                        logInfo.Message =
                            "SN的过站状态:未过站";
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        setContent("获取SN的过站状态：未过站", -1, BackgroundColor.DarkOrangeColor);
                    }

                }
                else
                {
                    // The call reached the cloud but failed, so the server's errorMsg is shown as
                    // is.
                    setContent(result.errorMsg, 0, BackgroundColor.RedColor);
                    return false;
                }
            }


            // Station reset request built from SN, station code and order code. Its response is
            // stored in nodeResetModelRsp because Authorize, DoubleCheck, CancelSecondTest and
            // Stationstatus later send its requestId.
            dynamic paramStationReset = new ExpandoObject();
            paramStationReset.sn = Sn;
            paramStationReset.stationCode = CurStationInfo.Code;
            paramStationReset.orderCode = WorkOrderInfo.result.OrderCode;
            nodeResetModelRsp = CalrebexCloudHelp.CallRemoteInterface<dynamic, NodeResetModelRsp>(paramStationReset, "s.pt.dev.production.station.reset");
            if (nodeResetModelRsp == null)
            {
                logInfo.Message = "工位重置" + Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                setContent(Function.GetThemeDictionarytostring("Lang_StationResetFailed") + Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), 0, BackgroundColor.RedColor);
                return false;
            }

            // On success, the returned amount becomes the order's pass count. For example, amount
            // 120 sets PassAmount to "120" before the work order is broadcast.
            if (nodeResetModelRsp.success)
            {
                WorkOrderInfo.result.PassAmount = nodeResetModelRsp.result.amount.ToString();
                // Broadcasting under "WorkOrderInfo" lets other listeners refresh the produced
                // count.
                Messenger.Default.Send(WorkOrderInfo, "WorkOrderInfo");
                setContent(Function.GetThemeDictionarytostring("Lang_StationResetSuccess"), 0, BackgroundColor.DarkOrangeColor);
                return true;
            }
            else
            {
                setContent(nodeResetModelRsp.errorMsg, 0, BackgroundColor.RedColor);
                return false;
            }
        }

        /// <summary>
        /// Flashes firmware and picks the tool by the token's chip model. One chip literal uses
        /// NxpDo_download. The second uses a script or a USB flasher, depending on BleBurnWay.
        /// Everything else goes through the debug-probe commands. It starts with a module reset and
        /// adds a record entry for it. The burn step's entry uses a time limit that depends on the
        /// branch: 20000, 30000 or 10000 ms.
        /// </summary>
        public override bool Do_download()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            #region 模组重新上电
            // ResetModule may power-cycle the tooling board first. When it fails, the failed reset
            // is recorded and no flashing is tried.
            if (!ResetModule())
            {
                var temp = new TestItemRecord
                {
                    Item = "模组重新上电",
                    UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain")),
                    Result = TestItemResult.Failed
                };
                record.ItemRecords.Add(temp);
                return false;
            }
            // testtimestop has stopped and zeroed sw here, so the Start below times only the burn
            // step.
            record.ItemRecords.Add(new TestItemRecord
            {
                Item = "模组重新上电",
                UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain")),
                Result = TestItemResult.Success
            });
            #endregion

            #region 烧录

            sw.Start();
            // The first chip branch uses the serial programmer, which needs the COM port, so the
            // port is closed here when the serial server holds it open.
            if (tokenInfo.result.ModuleModelChip == "JN5189")
            {
                // The server is re-read from the control and given to the BLL so the Stop below
                // acts on the object the control currently holds.
                zigbeeComServer = BurnAuthorizeUc.ComServer as ZigbeeComServer;
                zigBeeAuthorizeBll.zigbeeComServer = zigbeeComServer;
                if (zigbeeComServer.ConnectEntity.IsOpen)
                {
                    //先关闭端口
                    zigbeeComServer.Stop();
                }

                // The result of NxpDo_download is the return value of Do_download. The burn record
                // is written in both outcomes with a 20000 ms limit.
                var nxpResult = NxpDo_download();
                var temp = new TestItemRecord
                {
                    Item = "烧录固件",
                    UsedTime = testtimestop(sw, 2000, 20000, "烧录固件"),
                    Result = nxpResult ? TestItemResult.Success : TestItemResult.Failed
                };
                record.ItemRecords.Add(temp);
                return nxpResult;
            }

            // Second chip branch. BleBurnWay chooses between the script (tcdb or any other value)
            // and the USB flasher (EvkMonitor). Both set flag, which becomes the record result and
            // the return value.
            if (tokenInfo.result.ModuleModelChip == "TLSR8258")
            {
                bool flag;
                if (tokenInfo.BleBurnWay == SettingModel.bleBurn.tcdb)
                {
                    flag = TLSR_download(); //这是Evksiwer烧录配置
                }
                else if (tokenInfo.BleBurnWay == SettingModel.bleBurn.EvkMonitor)
                {
                    zigbeeComServer = BurnAuthorizeUc.ComServer as ZigbeeComServer;
                    zigBeeAuthorizeBll.zigbeeComServer = zigbeeComServer;
                    // The module is reset through the serial server before the USB flasher starts,
                    // and the burn message is shown at progress 0.2.
                    Function.ResetModel<ZigbeeComServer>(zigbeeComServer);
                    string ErrorMsg = string.Empty;
                    setContent(Function.GetThemeDictionarytostring("Lang_Burning"), 0.2, BackgroundColor.DarkOrangeColor);
                    // Test receives an empty progress callback, BleID and 30, and reports its code
                    // through errCode. The code is turned into a description right after the call.
                    var downloadord = new Calrebex.BurnCollection.Core.TlUsb2_11();
                    int errCode = 0;
                    // ErrorMsg is the text of the tool's error code and shown only when flashing fails.
                    flag = downloadord.Test(p => { }, ref errCode, BleID, 30);
                    ErrorMsg = Calrebex.BurnCollection.Conf.InfoCodeDescription.GetCurrentInfoCodeDesc(errCode);
                    if (!flag)
                    {

                        setContent(Function.GetThemeDictionarytostring("Lang_BrunFailed") + ":" + ErrorMsg, -1, BackgroundColor.RedColor);
                    }
                }

                else
                {
                    flag = TLSR_download();
                }

                // Written for all three second-branch paths with a 30000 ms limit, so a failure
                // inside TLSR_download is recorded here too.
                var temp = new TestItemRecord
                {
                    Item = "烧录固件",
                    UsedTime = testtimestop(sw, 2000, 30000, "烧录固件"),
                    Result = flag ? TestItemResult.Success : TestItemResult.Failed
                };
                record.ItemRecords.Add(temp);
                return flag;

            }
            // Remaining chips go through the debug-probe command tool. An optional user-data page
            // erase runs first, and a failed erase returns false without adding a burn record.
            var cmd = string.Empty;
            // The more specific family substring is tested first. Any model containing it also
            // contains the shorter one, so swapping the tests would send it down the generic
            // branch. A model matching neither skips the erase and goes straight to flashing.
            if (tokenInfo.result.ModuleModelChip.ToLower().Contains("efr32mg21"))
            {
                // The command ends with "&exit" so the cmd.exe session closes after the tool runs.
                // This lets JlinkDo_download's ReadToEnd finish. clear=true only changes the
                // messages shown.
                cmd = @"tools\efrxx\commander.exe device pageerase --region @userdata -d efr32mg21 --serialno " + JLinkSN + "&exit";
                if (!JlinkDo_download(cmd, true))
                    return false;

            }
            else if (tokenInfo.result.ModuleModelChip.ToLower().Contains("efr32"))
            {
                cmd = @"tools\efrxx\commander.exe device pageerase --region @userdata -d efr32 --serialno " + JLinkSN + "&exit";
                if (!JlinkDo_download(cmd, true))
                    return false;
            }
            // The flash command mass-erases and writes the token's firmware path, quoted so that
            // paths with spaces stay one argument. Its result is recorded with a 10000 ms limit
            // and returned.
            cmd = @"tools\efrxx\commander.exe flash """ + tokenInfo.FirmwarePath + @""" --device ""EFR32"" --masserase  --serialno " + JLinkSN + "&exit";
            var result = JlinkDo_download(cmd);
            var temp1 = new TestItemRecord
            {
                Item = "烧录固件",
                UsedTime = testtimestop(sw, 2000, 10000, "烧录固件"),
                Result = result ? TestItemResult.Success : TestItemResult.Failed
            };
            record.ItemRecords.Add(temp1);
            return result;
            #endregion

        }

        /// <summary>
        /// Runs the TLSR8258 script and returns downloadresult. The output handler sets that field
        /// from whichever recognized line came last. If no line matches, false is returned.
        /// </summary>
        public bool TLSR_download()
        {
            // Cleared first so a run that prints no recognized line returns false rather than a
            // value left over from an earlier call.
            downloadresult = false;
            Process p = new Process();
            p.StartInfo.FileName = @"tools\tlsr82xx_zg\tlsr8258_zg.bat";
            // The script gets two space-separated arguments: the firmware path and the bin folder
            // from FilePathHelp. A firmware path containing spaces is not quoted here.
            p.StartInfo.Arguments = tokenInfo.FirmwarePath + " " + FilePathHelp.binPath();
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            // Both redirected streams go to event handlers. The output handler changes
            // downloadresult, while the error handler only shows messages.
            p.OutputDataReceived += p_OutputDataReceived2;
            p.ErrorDataReceived += p_ErrorDataReceived2;
            try
            {
                p.Start();//启动程序
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                // The parameterless WaitForExit also waits for the asynchronous output and error
                // events to finish, so downloadresult is final when it is returned below.
                p.WaitForExit();
                p.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                p.Close();
            }
            return downloadresult;

        }

        /// <summary>
        /// Maps each script output line to a status message and sets downloadresult. Lines with no
        /// known text leave the flag unchanged, so the last recognized line decides the outcome.
        /// For example, "TC32 EVK: Swire OK" followed by "connect failed" ends as false.
        /// </summary>
        private void p_OutputDataReceived2(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                // Tested before the plain reset text because "Slave MCU Reset" is a prefix of this
                // line. With the order swapped, a failed reset would set the flag to true.
                if (e.Data.Contains("Slave MCU Reset Failed"))
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_SlaveMCUResetFailed"), -1, BackgroundColor.DarkOrangeColor);
                    downloadresult = false;
                }
                else if (e.Data.Contains("Slave MCU Reset"))
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_SlaveMCUReset"), 0.1, BackgroundColor.DarkOrangeColor);
                    downloadresult = true;
                }
                else if (e.Data.Contains("Flash Sector (4K) Erase at address 7f000"))
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_EraseTheSuccess"), 0.25, BackgroundColor.DarkOrangeColor);
                    downloadresult = true;
                }
                else if (e.Data.Contains("TC32 EVK: Swire OK"))
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_ResetSuccessfully"), -1, BackgroundColor.DarkOrangeColor);
                    downloadresult = true;
                }
                else if (e.Data.Contains("Flash Sector (4K) Erase & Program at address"))
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_Burning"), 0.3, BackgroundColor.DarkOrangeColor);
                    downloadresult = true;
                }
                else if (e.Data.Contains("file dowload to 00000000"))
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_BrunSuccess"), 0.5, BackgroundColor.DarkOrangeColor);
                    downloadresult = true;
                }
                else if (e.Data.Contains("connect failed"))
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_ConnectionError"), -1, BackgroundColor.RedColor);
                    downloadresult = false;
                }
                else if (e.Data.Contains("TC32 EVK: Not Found"))
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_NotFoundTC32"), -1, BackgroundColor.RedColor);
                    downloadresult = false;
                }
                else if (e.Data.Contains("Can not open file"))
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_Cannotopenfile"), -1, BackgroundColor.RedColor);
                    downloadresult = false;
                }
                else if (e.Data.Contains("No Swire Slave Devic"))
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_NoSwireSlaveDevic"), -1, BackgroundColor.RedColor);
                    downloadresult = false;
                }
                else if (e.Data.Contains("Erase flash start"))
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_EraseFlashStart"), -1, BackgroundColor.RedColor);
                    downloadresult = true;
                }
                else if (e.Data.Contains("Erase flash failed"))
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_EraseFlashFailed"), -1, BackgroundColor.RedColor);
                    downloadresult = false;
                }
                else if (e.Data.Contains("Erase flash sucess"))
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_EraseFlashSucess"), -1, BackgroundColor.RedColor);
                    downloadresult = true;
                }
                else if (e.Data.Contains("Donwload flash start"))
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_DonwloadFlashStart"), -1, BackgroundColor.RedColor);
                    downloadresult = true;
                }
                else if (e.Data.Contains("Donwload flash failed"))
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_DonwloadFlashFailed"), -1, BackgroundColor.RedColor);
                    downloadresult = false;
                }
                else if (e.Data.Contains("Donwload flash sucess"))
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_DonwloadFlashSucess"), -1, BackgroundColor.RedColor);
                    downloadresult = true;
                }
            }
        }


        /// <summary>
        /// Shows error-stream lines from the script as messages. It never changes downloadresult,
        /// so error text alone does not fail TLSR_download. Any line not listed is shown as unknown
        /// with its raw text appended.
        /// </summary>
        private void p_ErrorDataReceived2(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                if (e.Data.Contains("The file specified could not be found"))
                {
                    setContent("找不到指定的文件！", -1, BackgroundColor.RedColor);
                }
                else if (e.Data.Contains("There is no debugger connected to the PC"))
                {
                    setContent("没有调试程序连接到PC！", 0.5, BackgroundColor.RedColor);
                }
                else if (e.Data.Contains("JLinkARM DLL reported an error"))
                {
                    setContent("jlinkarm错误！", 0.5, BackgroundColor.RedColor);
                }
                else if (e.Data.Contains("Can not open file"))
                {
                    setContent("不能打开文件！", 0.5, BackgroundColor.RedColor);
                }
                else if (e.Data.Contains("No Swire Slave Device"))
                {
                    setContent("连接中断", -1, BackgroundColor.RedColor);
                }
                else if (e.Data.Contains("Connect failed"))
                {
                    setContent("链接失败", -1, BackgroundColor.RedColor);
                }
                else
                {
                    setContent("未知错误" + e.Data, -1, BackgroundColor.RedColor);
                }
            }
        }

        /// <summary>
        /// Runs one tool command inside cmd.exe and judges it by the captured output. Any "ERROR"
        /// text fails the call and stores the whole output in errorMsgInfo.Msg. Otherwise "DONE"
        /// passes, and anything else fails. clear only switches the messages between erase and burn
        /// wording.
        /// </summary>
        public bool JlinkDo_download(string _cmd, bool clear = false)
        {
            // Without a probe serial number the command cannot target a probe, so the method
            // returns false before starting any process and shows no message.
            if (string.IsNullOrEmpty(JLinkSN))
                return false;

            #region 烧录

            Process p = new Process
            {
                StartInfo =
                {
                    FileName = "cmd.exe",
                    UseShellExecute = false, RedirectStandardInput = true, RedirectStandardError = true,

                    CreateNoWindow = true, RedirectStandardOutput = true
                }
            };
            p.Start();
            // Standard error is read asynchronously with no handler attached. Its lines are thrown
            // away, but the stream keeps draining so the child cannot block on a full error pipe
            // while standard output is read.
            p.BeginErrorReadLine();
            if (clear)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_Erasure"), 0.1, BackgroundColor.DarkOrangeColor);
            }
            else
            {
                setContent(Function.GetThemeDictionarytostring("Lang_BrunReady"), 0.1, BackgroundColor.DarkOrangeColor);
            }

            string cmd = _cmd;
            // The command line is written to the shell's input. Its trailing "&exit" ends the
            // shell, which closes standard output and lets ReadToEnd return.
            p.StandardInput.WriteLine(cmd);
            p.StandardInput.AutoFlush = true;
            // ReadToEnd blocks until the shell exits, so the whole tool output is known before
            // either keyword is checked.
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // "ERROR" is checked before "DONE", so output that holds both counts as a failure.
            if (output.Contains("ERROR"))
            {
                zigBeeAuthorizeBll.errorMsgInfo.Msg = output;
                setContent(Function.GetThemeDictionarytostring("Lang_BrunFailed"), -1, BackgroundColor.RedColor);
                return false;
            }
            if (output.Contains("DONE"))
            {
                if (clear)
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_Success"), -1, BackgroundColor.DarkOrangeColor);
                }
                else
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_BrunSuccess"), 0.5, BackgroundColor.DarkOrangeColor);
                }
                // Short pause after a successful command before the caller issues the next one,
                // such as flashing right after erasing.
                Thread.Sleep(300);
                return true;
            }
            setContent(Function.GetThemeDictionarytostring("Lang_BrunFailed"), 0.5, BackgroundColor.RedColor);
            return false;
            #endregion
        }

        /// <summary>
        /// Flashes the first chip family with a serial programmer run through cmd.exe. It reads
        /// output line by line, logs each line, moves progress on the known stage texts, and
        /// returns true only after the verified-success line. Any line containing "Error", or the
        /// end of output before success, returns false. Exceptions are logged and also give false.
        /// </summary>
        public bool NxpDo_download()
        {
            #region 烧录
            Process p = new Process();
            /* 设定程序名 */
            p.StartInfo.FileName = "cmd.exe";
            /* 关闭Shell的使用 */
            p.StartInfo.UseShellExecute = false;
            /* 重定向标准输入 */
            p.StartInfo.RedirectStandardInput = true;
            /* 重定向标准输出 */
            p.StartInfo.RedirectStandardOutput = true;
            /* 重定向错误输出 */
            p.StartInfo.RedirectStandardError = true;
            /* 设置不显示错误窗口 */
            p.StartInfo.CreateNoWindow = true;
            p.Start();
            // Standard error is drained asynchronously without a handler so the programmer cannot
            // stall on it while standard output is read line by line.
            p.BeginErrorReadLine();
            setContent(Function.GetThemeDictionarytostring("Lang_BrunReady"), 0.1, BackgroundColor.DarkOrangeColor);
            // The programmer gets PortName, a baud value of 1000000, an erase range and the token
            // firmware path. The port must be free, which is why Do_download stops the serial
            // server before calling this.
            var cmd = @"tools\NXP\DK6Programmer.exe -Y -V 2 -P 1000000 -s " + PortName + @" -e FLASH: 647168@0  -f " + tokenInfo.FirmwarePath + " -v \"&exit";
            p.StandardInput.WriteLine(cmd);
            p.StandardInput.AutoFlush = true;
            try
            {
                // Each pass reads one line. EndOfStream blocks until a line is available or the
                // shell exits, so the loop ends either on the success line or when output runs
                // out.
                while (true)
                {
                    if (!p.StandardOutput.EndOfStream)
                    {
                        var cmdContent = p.StandardOutput.ReadLine();
                        // Every line is logged with Result true, including error lines. The pass
                        // or fail decision is made only by the checks that follow.
                        logInfo.Message = "烧录" + cmdContent;
                        logInfo.Result = true;
                        Log.Log.SetInfo(logInfo);

                        // An error line is held on screen for one second before the red message,
                        // and the method then returns false at once.
                        if (cmdContent != null && cmdContent.Contains("Error"))
                        {
                            Thread.Sleep(1000);
                            setContent(cmdContent, 0.5, BackgroundColor.RedColor);
                            return false;
                        }
                        if (cmdContent != null && cmdContent.Contains("Programming FLASH"))
                        {
                            setContent(Function.GetThemeDictionarytostring("Lang_Erasure"), 0.3, BackgroundColor.DarkOrangeColor);
                        }
                        else if (cmdContent != null && cmdContent.Contains("Verifying FLASH"))
                        {
                            setContent(Function.GetThemeDictionarytostring("Lang_Burning"), 0.4, BackgroundColor.DarkOrangeColor);
                        }
                        else if (cmdContent != null && cmdContent.Contains("Memory verified successfully"))
                        {
                            // The verified-success line ends the loop, which leads to the success
                            // message and a true return. Lines after it are not read.
                            break;
                        }
                    }
                    else
                    {
                        // Output ended without the success line, for example when the programmer
                        // exits early, so the burn is reported as failed.
                        setContent(Function.GetThemeDictionarytostring("Lang_BrunFailed"), -1, BackgroundColor.RedColor);
                        return false;
                    }
                }
                setContent(Function.GetThemeDictionarytostring("Lang_BrunSuccess"), 0.5, BackgroundColor.DarkOrangeColor);
                return true;
            }
            catch (Exception ex)
            {
                EvriVan.Log.Log.SetInfo("烧录nxp：" + ex.Message);
                return false;
            }

            #endregion
        }

        private void p_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
        }

        private void p_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Authorizes the module over the serial port. It resets the module, enters production test
        /// mode, then reads the fingerprint and MAC. It may write and check the OEM parameter file,
        /// then writes PID, registers with the cloud, and writes the key and country code. After
        /// that it resets again, runs the enabled RF and GPIO tests, reads back PID, key and
        /// country code, and finally validates with the cloud. ErrorMsg is set on most failures.
        /// Flags from the test-mode response decide which write and read steps run.
        /// </summary>
        public override bool Authorize(ref string ErrorMsg)
        {
            // The server is re-read from the control and given to the BLL, so all commands below
            // use the port the control currently holds.
            zigbeeComServer = BurnAuthorizeUc.ComServer as ZigbeeComServer;
            zigBeeAuthorizeBll.zigbeeComServer = zigbeeComServer;
            #region 授权

            setContent(Function.GetThemeDictionarytostring("Lang_AuthReady"), 0.5, BackgroundColor.DarkOrangeColor);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            #region 模组重新上电
            if (!ResetModule())
            {
                var temp = new TestItemRecord
                {
                    Item = "模组重新上电",
                    UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain")),
                    Result = TestItemResult.Failed
                };
                record.ItemRecords.Add(temp);
                return false;
            }
            record.ItemRecords.Add(new TestItemRecord
            {
                Item = "模组重新上电",
                UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain")),
                Result = TestItemResult.Success
            });
            #endregion

            // If the server is null or Start fails, the whole sequence is skipped and the
            // port-failure branch at the end returns false.
            if (zigbeeComServer != null && zigbeeComServer.Start())
            {
                // Bytes left over from reset or boot are cleared so the first test-mode reply is
                // not mixed with stale data.
                zigbeeComServer.ConnectEntity.ClearBuffer();


                //进入产测模式
                var enterTestModeRsp = new EnterTestModeRsp();
                // enterTestModeRsp is filled by SwitchTestMode. Its IsWritePid, IsWriteAuzkey,
                // IsWriteSN and IsSupportCountryCodeV2 flags gate the write and read steps later
                // in this method.
                var enterTestModeReq = new EnterTestModeReq
                {
                    ChannelNumber = chanel
                };
                sw.Start();
                if (!zigBeeAuthorizeBll.SwitchTestMode(enterTestModeReq, ref enterTestModeRsp))
                {
                    var temp = new TestItemRecord
                    {
                        Item = "进入产测模式",
                        UsedTime = testtimestop(sw, 2000, 15000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                        Result = TestItemResult.Failed
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest");
                    return false;
                }
                else
                {
                    var temp = new TestItemRecord
                    {
                        Item = "进入产测模式",
                        UsedTime = testtimestop(sw, 2000, 15000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                        Result = TestItemResult.Success
                    };
                    record.ItemRecords.Add(temp);
                }


                setContent(Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccessfully"), 0.5, BackgroundColor.DarkOrangeColor);


                //获取固件指纹
                var getFirmwareFingerRsp = new GetFirmwareFingerRsp();
                sw.Start();
                // The fingerprint step records firmware name and version in Data whether it passes
                // or fails. The ?. guards cover a response the BLL may have replaced with null.
                if (!zigBeeAuthorizeBll.FirmwareFingerprint(ref getFirmwareFingerRsp))
                {
                    var temp = new TestItemRecord
                    {
                        Item = "获取固件指纹",
                        UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint")),
                        Result = TestItemResult.Failed,
                        Data = getFirmwareFingerRsp?.FirmwareName + getFirmwareFingerRsp?.FirmwareVer
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed");
                    return false;
                }
                else
                {
                    var temp = new TestItemRecord
                    {
                        Item = "获取固件指纹",
                        UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint")),
                        Result = TestItemResult.Success,
                        Data = getFirmwareFingerRsp?.FirmwareName + getFirmwareFingerRsp?.FirmwareVer
                    };
                    record.ItemRecords.Add(temp);
                }

                setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintFatchSuccessful"), 0.55, BackgroundColor.DarkOrangeColor);

                //获取Mac
                var macRsp = new MACRsp();
                sw.Start();
                // The MAC from this read feeds registration, the firmware key request and the
                // cloud checks, and is kept in macFrommodule for stacked-board detection.
                if (!zigBeeAuthorizeBll.GetMac(ref macRsp))
                {
                    var temp = new TestItemRecord
                    {
                        Item = "获取MAC",
                        UsedTime = testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_GetMac")),
                        Result = TestItemResult.Failed
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_GetMacFailed"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetMacFailed");
                    return false;
                }
                else
                {
                    var temp = new TestItemRecord
                    {
                        Item = "获取MAC",
                        UsedTime = testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_GetMac")),
                        Result = TestItemResult.Success,
                        Data = macRsp?.MAC
                    };
                    record.ItemRecords.Add(temp);
                }

                setContent(Function.GetThemeDictionarytostring("Lang_GetMacSuccess"), 0.6, BackgroundColor.DarkOrangeColor);


                macFrommodule = macRsp?.MAC;

                //写入参数文件
                if (Convert.ToBoolean(tokenInfo.result.SupportFirmwareConfig))
                {
                    // Parameter file writing and checking run only when the token says the
                    // firmware supports configuration. Each has its own record entry and error
                    // text.
                    sw.Start();
                    if (!zigBeeAuthorizeBll.ParametricFileTransfer())
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "写入OEM配置文件",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer")),
                            Result = TestItemResult.Failed
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_11024"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11024");
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "写入OEM配置文件",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer")),
                            Result = TestItemResult.Success
                        };
                        record.ItemRecords.Add(temp);
                    }
                    setContent(Function.GetThemeDictionarytostring("Lang_01024"), 0.65, BackgroundColor.DarkOrangeColor);
                }
                //读取参数文件
                if (Convert.ToBoolean(tokenInfo.result.SupportFirmwareConfig))
                {
                    // Read-back check of the configuration that was just written, under the same
                    // token flag as the write.
                    sw.Start();
                    if (!zigBeeAuthorizeBll.CheckParametricFile())
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "读取OEM配置文件",
                            UsedTime = testtimestop(sw, 1000, 3000, "Read OEM"),
                            Result = TestItemResult.Failed
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_11025"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11025");
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "读取OEM配置文件",
                            UsedTime = testtimestop(sw, 1000, 3000, "Read OEM"),
                            Result = TestItemResult.Success
                        };
                        record.ItemRecords.Add(temp);
                    }
                    setContent(Function.GetThemeDictionarytostring("Lang_01025"), 0.68, BackgroundColor.DarkOrangeColor);


                }
                //写入PID
                var pIDReq = new PIDReq();
                // PID writing runs only when the module asks for it in its test-mode reply. The
                // same flag later enables the PID read-back compare.
                if (enterTestModeRsp.IsWritePid)
                {
                    // An empty ProductId is replaced by "00000000". The test is against
                    // string.Empty only, so a null ProductId stays null and is sent as null.
                    pIDReq.PID = tokenInfo.result.ProductId != string.Empty ? tokenInfo.result.ProductId : "00000000";
                    // In Standardplatemaking mode the slot Id is written as the PID instead of the
                    // product id. JointStationCheck relies on this when it compares the read PID
                    // with Id.
                    if (_setModel.Standardplatemaking)
                        pIDReq.PID = Id;
                    sw.Start();
                    if (!zigBeeAuthorizeBll.SetPid(pIDReq))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "写入Pid信息",
                            UsedTime = testtimestop(sw, 1500, 5000, "Set Pid"),
                            Result = TestItemResult.Failed,
                            Data = pIDReq?.PID
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_11026"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11026");
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "写入Pid信息",
                            UsedTime = testtimestop(sw, 1500, 5000, "Set Pid"),
                            Result = TestItemResult.Success,
                            Data = pIDReq?.PID
                        };
                        record.ItemRecords.Add(temp);
                    }
                    setContent(Function.GetThemeDictionarytostring("Lang_01026"), 0.75, BackgroundColor.DarkOrangeColor);
                    // Standardplatemaking ends authorization right after the PID write. It waits
                    // three seconds and returns true, skipping registration, key writing, tests
                    // and cloud checks.
                    if (_setModel.Standardplatemaking)
                    {
                        setContent("合站标准版制作中请稍后", 0.8, BackgroundColor.DarkOrangeColor);
                        Thread.Sleep(3000);
                        return true;
                    }
                }

                //注册设备
                AuthModelRsp authModelRsp = new AuthModelRsp();
                sw.Start();
                // Order mode registers through Register with the station-reset requestId from
                // CheckSn. Token mode uses TokenRegister without it. Both fill authModelRsp, and
                // the uuid goes into testLog.
                if (tokenInfo.ShowOrderMsg)
                {
                    // nodeResetModelRsp.result is read without a null check, so this branch needs
                    // CheckSn to have completed its reset call first.
                    if (!zigBeeAuthorizeBll.Register(macRsp, ref authModelRsp, Sn, nodeResetModelRsp.result.requestId))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "注册设备",
                            UsedTime = testtimestop(sw, 1500, 3000, Function.GetThemeDictionarytostring("Lang_RegistrationEquipment")),
                            Result = TestItemResult.Failed
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_GetKeyFailed"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetKeyFailed");
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "注册设备",
                            UsedTime = testtimestop(sw, 1500, 3000, Function.GetThemeDictionarytostring("Lang_RegistrationEquipment")),
                            Result = TestItemResult.Success
                        };
                        record.ItemRecords.Add(temp);
                    }
                    // The cloud-assigned uuid is stored so TestLogToCloud links the uploaded log
                    // to this device.
                    testLog.uuid = authModelRsp.result.uuid;
                    setContent(Function.GetThemeDictionarytostring("Lang_GetKeySuccess"), 0.78, BackgroundColor.DarkOrangeColor);
                }
                else
                {
                    if (!zigBeeAuthorizeBll.TokenRegister(macRsp, ref authModelRsp, Sn))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "注册设备",
                            UsedTime = testtimestop(sw, 1500, 3000, Function.GetThemeDictionarytostring("Lang_RegistrationEquipment")),
                            Result = TestItemResult.Failed
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_GetKeyFailed"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetKeyFailed");
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "注册设备",
                            UsedTime = testtimestop(sw, 1500, 3000, Function.GetThemeDictionarytostring("Lang_RegistrationEquipment")),
                            Result = TestItemResult.Success
                        };
                        record.ItemRecords.Add(temp);
                    }
                    testLog.uuid = authModelRsp.result.uuid;
                    setContent(Function.GetThemeDictionarytostring("Lang_GetKeySuccess"), 0.78, BackgroundColor.DarkOrangeColor);
                }


                //写入Auzkey信息
                if (enterTestModeRsp.IsWriteAuzkey)
                {
                    // The access key and uuid written to the module come from the registration
                    // just done, so this step depends on a registration that succeeded.
                    var setAuzkeyReq = new AuzkeyReq();
                    setAuzkeyReq.AuzKey = authModelRsp.result.accessKey;
                    setAuzkeyReq.Uuid = authModelRsp.result.uuid;
                    sw.Start();
                    if (!zigBeeAuthorizeBll.SetAuzkey(setAuzkeyReq))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "写入Auzkey信息",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetAuzkey")),
                            Result = TestItemResult.Failed,
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_11040"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11040");
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "写入Auzkey信息",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetAuzkey")),
                            Result = TestItemResult.Success,
                        };
                        record.ItemRecords.Add(temp);
                    }
                    setContent(Function.GetThemeDictionarytostring("Lang_01040"), 0.8, BackgroundColor.DarkOrangeColor);
                }

                //获取国家码
                var setCountryCodeReq = new Calrebex.Module.ProtocolServer.WiFiCom.SetCountryCodeReq
                {
                    Country = tokenInfo.result.CountryCode
                };
                // countrycode is filled by SetCountryCodeV2 and later passed to GetCountryCodeV2
                // to check the module's value. It stays empty when the write step is skipped.
                string countrycode = string.Empty;
                // Country code is written only when the token has one and the module reports
                // support for it. The same condition gates the read-back later.
                if (!string.IsNullOrEmpty(setCountryCodeReq.Country) && enterTestModeRsp.IsSupportCountryCodeV2)
                {
                    sw.Start();
                    // On failure the record and message are set, but ErrorMsg is left as the
                    // caller passed it.
                    if (!zigBeeAuthorizeBll.SetCountryCodeV2(tokenInfo, ref countrycode))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "写入国家码",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetCountryCode")),
                        };
                        setContent(Function.GetThemeDictionarytostring("Lang_SetCountryCodeFailed"), -1, BackgroundColor.RedColor);
                        temp.Result = TestItemResult.Failed;
                        temp.Data = setCountryCodeReq.Country;
                        record.ItemRecords.Add(temp);
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "写入国家码",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetCountryCode")),
                        };
                        setContent(Function.GetThemeDictionarytostring("Lang_SetCountryCodeSuccess"), 0.78, BackgroundColor.DarkOrangeColor);
                        temp.Result = TestItemResult.Success;
                        temp.Data = setCountryCodeReq.Country;
                        record.ItemRecords.Add(temp);
                    }
                }

                //重启模组

                Function.ResetModel<ZigbeeComServer>(zigbeeComServer);

                // After the module reset, production test mode must be entered again, and
                // enterTestModeRsp is refilled from the new reply, so later flag checks use the
                // post-reset values.
                sw.Start();
                if (!zigBeeAuthorizeBll.SwitchTestMode(enterTestModeReq, ref enterTestModeRsp))
                {
                    var temp = new TestItemRecord
                    {
                        Item = "进入产测模式",
                        UsedTime = testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                        Result = TestItemResult.Failed
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest");
                    return false;
                }
                else
                {
                    var temp = new TestItemRecord
                    {
                        Item = "进入产测模式",
                        UsedTime = testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                        Result = TestItemResult.Success
                    };
                    record.ItemRecords.Add(temp);

                }
                setContent(Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccess"), 0.8, BackgroundColor.DarkOrangeColor);
                // True only in order mode when NewPlatformName holds an entry named "Auth" whose
                // Test is false. A null list gives null from ?. and so does not skip. It gates
                // GPIO, Zigbee RSSI and the order-mode BLE RSSI test.
                var skipAuthTests = tokenInfo.ShowOrderMsg && _setModel.NewPlatformName?.FirstOrDefault(p => p.Name == "Auth" && !p.Test) != null;

                #region GPIO测试
                // GPIO test uses the pin data in the refreshed test-mode reply and runs only when
                // GpioTest is enabled.
                if (!skipAuthTests && _setModel.GpioTest)
                {
                    sw.Start();
                    if (!zigBeeAuthorizeBll.GPIOTest(enterTestModeRsp))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "GPIO测试",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest")),
                            Result = TestItemResult.Failed
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestFailed"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_GPIOTestFailed");
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "GPIO测试",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest")),
                            Result = TestItemResult.Success
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestSuccess"), 0.81, BackgroundColor.DarkOrangeColor);
                    }
                }
                #endregion
                #region RSSI测试
                if (!skipAuthTests && _setModel.RssiTest)
                {
                    // The RF test request carries Send = 30. The reply's Recieve value is stored
                    // as Data for both outcomes, with limits of 5000 and 10000 ms.
                    var Rfsendreq = new RFTestReq
                    {
                        Send = 30
                    };
                    var rfrsendsp = new RFTestRsp();
                    sw.Start();
                    if (!zigBeeAuthorizeBll.TestRF(Rfsendreq, ref rfrsendsp))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "ZigbeeRSSI测试",
                            UsedTime = testtimestop(sw, 5000, 10000, Function.GetThemeDictionarytostring("Lang_RssiTest")),
                            Result = TestItemResult.Failed,
                            Data = rfrsendsp?.Recieve
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_11006"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11006");
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "ZigbeeRSSI测试",
                            UsedTime = testtimestop(sw, 5000, 10000, Function.GetThemeDictionarytostring("Lang_RssiTest")),
                            Result = TestItemResult.Success,
                            Data = rfrsendsp?.Recieve
                        };
                        record.ItemRecords.Add(temp);
                    }
                    setContent(Function.GetThemeDictionarytostring("Lang_01006"), 0.83, BackgroundColor.DarkOrangeColor);
                }
                #endregion
                #region BLERSSI测试
                // Order-mode BLE RSSI test with the configured SSID, or "none" when empty, and the
                // configured minimum value.
                if (!skipAuthTests && _setModel.ZigbeeType_BleRSSI && tokenInfo.ShowOrderMsg)
                {
                    sw.Start();
                    var BleTest = new ZigbeeBleRssiTestReq()
                    {
                        Ssid = string.IsNullOrEmpty(_setModel.BleRssiTestName) ? "none" : _setModel.BleRssiTestName,
                        Type = "ble"
                    };
                    var Bleresponse = new ZigbeeBleRssiTestRsp();

                    if (!zigBeeAuthorizeBll.BleRssiTest(BleTest, ref Bleresponse, _setModel.ZigbeeType_BleRSSIMinValue))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "ZBle信号强度",
                            UsedTime = testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest")),
                            Result = TestItemResult.Failed,
                            Data = Bleresponse?.Rssi?.ToString()
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_11005") + "  " + BleTest.Ssid, -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11005") + "  " + BleTest.Ssid;
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "ZBle信号强度",
                            UsedTime = testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest")),
                            Result = TestItemResult.Success,
                            Data = Bleresponse?.Rssi?.ToString()
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_01005"), -1, BackgroundColor.DarkOrangeColor);
                    }
                }
                else if (!tokenInfo.ShowOrderMsg && !string.IsNullOrEmpty(_setModel.BleRssiTestName))
                {
                    // Token-mode BLE RSSI runs when a test name is set and RssiTest is on.
                    // skipAuthTests needs ShowOrderMsg, so it is always false here. This path adds
                    // only timings, not record entries.
                    if (_setModel != null)
                    {
                        if (_setModel.RssiTest)
                        {
                            sw.Start();
                            var BleTest = new ZigbeeBleRssiTestReq()
                            {
                                Ssid = string.IsNullOrEmpty(_setModel.BleRssiTestName) ? "none" : _setModel.BleRssiTestName,
                                Type = "ble"
                            };
                            var Bleresponse = new ZigbeeBleRssiTestRsp();
                            // The minimum is forced to -80 before the test and the value stays in
                            // the shared settings. Any later order-mode BLE test in this session
                            // also compares against -80.
                            _setModel.ZigbeeType_BleRSSIMinValue = -80;
                            if (!zigBeeAuthorizeBll.BleRssiTest(BleTest, ref Bleresponse, _setModel.ZigbeeType_BleRSSIMinValue))
                            {
                                testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest"));
                                setContent(Function.GetThemeDictionarytostring("Lang_11005") + "  " + BleTest.Ssid, -1, BackgroundColor.RedColor);
                                ErrorMsg = Function.GetThemeDictionarytostring("Lang_11005") + "  " + BleTest.Ssid;
                                return false;
                            }
                            else
                            {
                                testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest"));
                                setContent(Function.GetThemeDictionarytostring("Lang_01005"), -1, BackgroundColor.DarkOrangeColor);
                            }
                        }
                    }

                }

                #endregion

                //读取Pic信息
                var getPIDRsp = new PIDRsp();
                // PID read-back compares with the value written earlier in this method. With
                // IsWritePid set, pIDReq.PID was assigned above, because Standardplatemaking has
                // already returned by this point.
                if (enterTestModeRsp.IsWritePid)
                {
                    sw.Start();
                    if (!zigBeeAuthorizeBll.GetPid(ref getPIDRsp))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "读取Pid信息",
                            UsedTime = testtimestop(sw, 2000, 13500, Function.GetThemeDictionarytostring("Lang_GetPid")),
                            Result = TestItemResult.Failed
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_11027"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11027");
                        return false;
                    }
                    // Exact string compare. For example, a written "00000000" read back as
                    // "00000000" passes, while any change in case or padding fails with its own
                    // error text.
                    if (getPIDRsp.PID == pIDReq.PID)
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "读取Pid信息",
                            UsedTime = testtimestop(sw, 2000, 13500, Function.GetThemeDictionarytostring("Lang_GetPid")),
                            Result = TestItemResult.Success,
                            Data = getPIDRsp?.PID
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_01027"), 0.85, BackgroundColor.DarkOrangeColor);
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "读取Pid信息",
                            UsedTime = testtimestop(sw, 2000, 13500, Function.GetThemeDictionarytostring("Lang_GetPid")),
                            Result = TestItemResult.Failed,
                            Data = getPIDRsp?.PID
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_110281"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_110281");
                        return false;
                    }
                }


                //写入固件签名
                if (enterTestModeRsp.IsWriteSN)
                {
                    // Firmware signing needs a key obtained for this MAC first. If getting the key
                    // fails, the method returns false with no record entry and no message.
                    string key = string.Empty;
                    if (!zigBeeAuthorizeBll.GetFirmwareKey(ref key, macRsp.MAC))
                    {
                        return false;
                    }
                    var writeFirmwareKeyReq = new WriteFirmwareKeyReq
                    {
                        Key = key
                    };
                    sw.Start();
                    if (!zigBeeAuthorizeBll.SetFirmwareKey(writeFirmwareKeyReq))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "写入固件签名",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetFirmwareKey")),
                            Result = TestItemResult.Failed
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_11030"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11030");
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "写入固件签名",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetFirmwareKey")),
                            Result = TestItemResult.Success
                        };
                        record.ItemRecords.Add(temp);

                    }
                    setContent(Function.GetThemeDictionarytostring("Lang_01030"), 0.88, BackgroundColor.DarkOrangeColor);
                }
                //读取Auzkey信息
                AuzkeyRsp getAuzkeyRsp = new AuzkeyRsp();
                // Key read-back runs when the module asked for key writing. The key read here
                // replaces authModelRsp.result.accessKey, so the later cloud check sends the value
                // actually stored on the module.
                if (enterTestModeRsp.IsWriteAuzkey)
                {
                    sw.Start();
                    if (!zigBeeAuthorizeBll.GetAuzkey(ref getAuzkeyRsp))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "读取Auzkey信息",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetAuzkey")),
                            Result = TestItemResult.Failed
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_11041"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11041");
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "读取Auzkey信息",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetAuzkey")),
                            Result = TestItemResult.Success
                        };
                        record.ItemRecords.Add(temp);
                    }
                    setContent(Function.GetThemeDictionarytostring("Lang_01041"), 0.9, BackgroundColor.DarkOrangeColor);
                    authModelRsp.result.accessKey = getAuzkeyRsp.AuzKey;
                    // When the module reports Check_uuid, its stored uuid must equal the one from
                    // registration, or authorization fails without a record entry.
                    if (getAuzkeyRsp.Check_uuid && getAuzkeyRsp.Uuid != authModelRsp.result.uuid)
                    {
                        setContent("uuid对比失败", 0.9, BackgroundColor.RedColor);
                        ErrorMsg = "uuid对比失败";
                        return false;
                    }

                }


                //读取国家码
                if (!string.IsNullOrEmpty(setCountryCodeReq.Country) && enterTestModeRsp.IsSupportCountryCodeV2)
                {
                    // Checks the module's country code against the value SetCountryCodeV2
                    // returned. Only the success path stores the country in Data.
                    sw.Start();
                    if (!zigBeeAuthorizeBll.GetCountryCodeV2(countrycode))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "读取国家码",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetCountryCode"))
                        };
                        setContent(Function.GetThemeDictionarytostring("Lang_GetCountryCodeFailed"), -1, BackgroundColor.RedColor);
                        temp.Result = TestItemResult.Failed;
                        record.ItemRecords.Add(temp);
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "读取国家码",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetCountryCode"))
                        };
                        setContent(Function.GetThemeDictionarytostring("Lang_GetCountryCodeSuccess"), 0.9, BackgroundColor.DarkOrangeColor);
                        temp.Result = TestItemResult.Success;
                        temp.Data = setCountryCodeReq.Country;
                        record.ItemRecords.Add(temp);
                    }
                }

                //云端信息检测==================================================
                sw.Start();
                // Final cloud validation with the MAC, the read-back key and the uuid. Order mode
                // also sends requestId and station code. Token mode adds only timing, with no
                // record entry.
                if (tokenInfo.ShowOrderMsg)
                {
                    if (!zigBeeAuthorizeBll.CloudCheck(macRsp, authModelRsp, Sn, nodeResetModelRsp.result.requestId, CurStationInfo.Code, "s.pt.dev.production.auth.validate"))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "校验服务信息",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation")),
                            Result = TestItemResult.Failed
                        };
                        record.ItemRecords.Add(temp);
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "校验服务信息",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation")),
                            Result = TestItemResult.Success
                        };
                        record.ItemRecords.Add(temp);
                    }
                }
                else
                {
                    if (!zigBeeAuthorizeBll.TokenCloudCheck(macRsp, authModelRsp, Sn, "s.pt.dev.production.token.auth.validate"))
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                        return false;
                    }
                    else
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                    }
                }


            }
            else
            {
                // Port failure is logged with Result true while the UI shows the red failure
                // message and the method returns false.
                logInfo.Message = "串口启动失败";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                setContent("串口启动失败", -1, BackgroundColor.RedColor);
                ErrorMsg = "串口启动失败";
                return false;
            }

            #endregion

            // Reached only when every enabled step passed, or the port was open and every gated
            // step was skipped.
            return true;
        }

        /// <summary>
        /// Re-verifies a unit with stored authorization data. The test-mode request and reply,
        /// written PID, MAC and registration reply come from zigbeeAuthorizeParam. It resets the
        /// module and re-enters test mode, runs the enabled tests, then compares PID, re-signs the
        /// firmware and checks the key and uuid. It also reads the fingerprint and a fresh MAC
        /// before the cloud check. No ErrorMsg is reported; messages go only through setContent.
        /// </summary>
        private bool CancelSecondTest(Model.ZigbeeAuthorizeParam zigbeeAuthorizeParam)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            #region 重启模组
            if (!ResetModule())
            {
                var temp = new TestItemRecord
                {
                    Item = "模组重新上电",
                    UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain")),
                    Result = TestItemResult.Failed
                };
                record.ItemRecords.Add(temp);
                return false;
            }
            record.ItemRecords.Add(new TestItemRecord
            {
                Item = "模组重新上电",
                UsedTime = testtimestop(sw, 2000, 10000, Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain")),
                Result = TestItemResult.Success
            });
            #endregion
            //进入产测模式
            sw.Start();
            // The reply is written back into the parameter object by ref, so the later flag checks
            // in this method use the values from this new entry into test mode.
            if (!zigBeeAuthorizeBll.SwitchTestMode(zigbeeAuthorizeParam.EnterTestModeReq, ref zigbeeAuthorizeParam.EnterTestModeRsp))
            {
                var temp = new TestItemRecord
                {
                    Item = "进入产测模式",
                    UsedTime = testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                    Result = TestItemResult.Failed
                };
                record.ItemRecords.Add(temp);
                setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                return false;
            }
            else
            {
                var temp = new TestItemRecord
                {
                    Item = "进入产测模式",
                    UsedTime = testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                    Result = TestItemResult.Success
                };
                record.ItemRecords.Add(temp);
                setContent(Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccess"), 0.8, BackgroundColor.DarkOrangeColor);

            }

            #region GPIO测试
            if (_setModel.GpioTest)
            {
                sw.Start();
                if (!zigBeeAuthorizeBll.GPIOTest(zigbeeAuthorizeParam.EnterTestModeRsp))
                {
                    var temp = new TestItemRecord
                    {
                        Item = "GPIO测试",
                        UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest")),
                        Result = TestItemResult.Failed
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestFailed"), -1, BackgroundColor.RedColor);
                    return false;
                }
                else
                {
                    var temp = new TestItemRecord
                    {
                        Item = "GPIO测试",
                        UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest")),
                        Result = TestItemResult.Success
                    };
                    record.ItemRecords.Add(temp);

                    setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestSuccess"), 0.81, BackgroundColor.DarkOrangeColor);

                }
            }
            #endregion
            #region RSSI测试
            if (_setModel.RssiTest)
            {
                var Rfsendreq = new RFTestReq
                {
                    Send = 30
                };
                var rfrsendsp = new RFTestRsp();
                sw.Start();
                if (!zigBeeAuthorizeBll.TestRF(Rfsendreq, ref rfrsendsp))
                {
                    var temp = new TestItemRecord
                    {
                        Item = "ZigbeeRSSI测试",
                        UsedTime = testtimestop(sw, 5000, 10000, Function.GetThemeDictionarytostring("Lang_RssiTest")),
                        Result = TestItemResult.Failed,
                        Data = rfrsendsp?.Recieve
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_11006"), -1, BackgroundColor.RedColor);
                    return false;
                }
                else
                {
                    var temp = new TestItemRecord
                    {
                        Item = "ZigbeeRSSI测试",
                        UsedTime = testtimestop(sw, 5000, 10000, Function.GetThemeDictionarytostring("Lang_RssiTest")),
                        Result = TestItemResult.Success,
                        Data = rfrsendsp?.Recieve
                    };
                    record.ItemRecords.Add(temp);
                }
                setContent(Function.GetThemeDictionarytostring("Lang_01006"), 0.6, BackgroundColor.DarkOrangeColor);
            }
            #endregion
            #region BLERSSI测试
            if (_setModel.ZigbeeType_BleRSSI && tokenInfo.ShowOrderMsg)
            {
                sw.Start();
                var BleTest = new ZigbeeBleRssiTestReq()
                {
                    Ssid = string.IsNullOrEmpty(_setModel.BleRssiTestName) ? "none" : _setModel.BleRssiTestName,
                    Type = "ble"
                };
                var Bleresponse = new ZigbeeBleRssiTestRsp();

                if (!zigBeeAuthorizeBll.BleRssiTest(BleTest, ref Bleresponse, _setModel.ZigbeeType_BleRSSIMinValue))
                {
                    var temp = new TestItemRecord
                    {
                        Item = "ZBle信号强度",
                        UsedTime = testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest")),
                        Result = TestItemResult.Failed,
                        Data = Bleresponse?.Rssi?.ToString()
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_11005") + "  " + BleTest.Ssid, -1, BackgroundColor.RedColor);
                    return false;
                }
                else
                {
                    var temp = new TestItemRecord
                    {
                        Item = "ZBle信号强度",
                        UsedTime = testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest")),
                        Result = TestItemResult.Success,
                        Data = Bleresponse?.Rssi?.ToString()
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_01005"), -1, BackgroundColor.DarkOrangeColor);
                }
            }
            else if (!tokenInfo.ShowOrderMsg && !string.IsNullOrEmpty(_setModel.BleRssiTestName) && _setModel != null && _setModel.RssiTest)
            {
                sw.Start();
                var BleTest = new ZigbeeBleRssiTestReq()
                {
                    Ssid = string.IsNullOrEmpty(_setModel.BleRssiTestName) ? "none" : _setModel.BleRssiTestName,
                    Type = "ble"
                };
                var Bleresponse = new ZigbeeBleRssiTestRsp();
                _setModel.ZigbeeType_BleRSSIMinValue = -80;
                if (!zigBeeAuthorizeBll.BleRssiTest(BleTest, ref Bleresponse, _setModel.ZigbeeType_BleRSSIMinValue))
                {
                    testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest"));
                    setContent(Function.GetThemeDictionarytostring("Lang_11005") + "  " + BleTest.Ssid, -1, BackgroundColor.RedColor);
                    return false;
                }
                else
                {
                    testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest"));
                    setContent(Function.GetThemeDictionarytostring("Lang_01005"), -1, BackgroundColor.DarkOrangeColor);
                }
            }

            #endregion



            //读取Pic信息
            var getPIDRsp = new PIDRsp();
            if (zigbeeAuthorizeParam.EnterTestModeRsp.IsWritePid)
            {
                sw.Start();
                if (!zigBeeAuthorizeBll.GetPid(ref getPIDRsp))
                {
                    var temp = new TestItemRecord
                    {
                        Item = "读取Pid信息",
                        UsedTime = testtimestop(sw, 2000, 13500, Function.GetThemeDictionarytostring("Lang_GetPid")),
                        Result = TestItemResult.Failed
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_11027"), -1, BackgroundColor.RedColor);
                    return false;
                }
                // Compares against the PID stored in the parameter object, meaning the value an
                // earlier authorization wrote.
                if (getPIDRsp.PID == zigbeeAuthorizeParam.PIDReq.PID)
                {
                    var temp = new TestItemRecord
                    {
                        Item = "读取Pid信息",
                        UsedTime = testtimestop(sw, 2000, 13500, Function.GetThemeDictionarytostring("Lang_GetPid")),
                        Result = TestItemResult.Success,
                        Data = getPIDRsp?.PID
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_01027"), 0.8, BackgroundColor.DarkOrangeColor);
                }
                else
                {
                    var temp = new TestItemRecord
                    {
                        Item = "读取Pid信息",
                        UsedTime = testtimestop(sw, 2000, 13500, Function.GetThemeDictionarytostring("Lang_GetPid")),
                        Result = TestItemResult.Failed,
                        Data = getPIDRsp?.PID
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_110281"), -1, BackgroundColor.RedColor);
                    return false;
                }
            }


            //写入固件签名
            if (zigbeeAuthorizeParam.EnterTestModeRsp.IsWriteSN)
            {
                string key = string.Empty;
                // The firmware key is requested for the MAC stored in the parameters, not the one
                // read later in this method.
                if (!zigBeeAuthorizeBll.GetFirmwareKey(ref key, zigbeeAuthorizeParam.MACRsp.MAC))
                {
                    return false;
                }
                var writeFirmwareKeyReq = new WriteFirmwareKeyReq
                {
                    Key = key
                };
                sw.Start();
                if (!zigBeeAuthorizeBll.SetFirmwareKey(writeFirmwareKeyReq))
                {
                    var temp = new TestItemRecord
                    {
                        Item = "写入固件签名",
                        UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetFirmwareKey")),
                        Result = TestItemResult.Failed
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_11030"), -1, BackgroundColor.RedColor);
                    return false;
                }
                else
                {
                    var temp = new TestItemRecord
                    {
                        Item = "写入固件签名",
                        UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_SetFirmwareKey")),
                        Result = TestItemResult.Success
                    };
                    record.ItemRecords.Add(temp);

                }
                setContent(Function.GetThemeDictionarytostring("Lang_01030"), 0.88, BackgroundColor.DarkOrangeColor);
            }
            //读取Auzkey信息
            AuzkeyRsp getAuzkeyRsp = new AuzkeyRsp();
            if (zigbeeAuthorizeParam.EnterTestModeRsp.IsWriteAuzkey)
            {
                sw.Start();
                if (!zigBeeAuthorizeBll.GetAuzkey(ref getAuzkeyRsp))
                {
                    var temp = new TestItemRecord
                    {
                        Item = "读取Auzkey信息",
                        UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetAuzkey")),
                        Result = TestItemResult.Failed
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_11041"), -1, BackgroundColor.RedColor);
                    return false;
                }
                else
                {
                    var temp = new TestItemRecord
                    {
                        Item = "读取Auzkey信息",
                        UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetAuzkey")),
                        Result = TestItemResult.Success
                    };
                    record.ItemRecords.Add(temp);
                }
                setContent(Function.GetThemeDictionarytostring("Lang_01041"), 0.9, BackgroundColor.DarkOrangeColor);
                // As in Authorize, the stored registration reply gets the key read from the module
                // before the cloud check uses it.
                zigbeeAuthorizeParam.AuthModelRsp.result.accessKey = getAuzkeyRsp.AuzKey;
                if (getAuzkeyRsp.Check_uuid && getAuzkeyRsp.Uuid != zigbeeAuthorizeParam.AuthModelRsp.result.uuid)
                {
                    setContent("uuid对比失败", 0.9, BackgroundColor.RedColor);
                    return false;
                }

            }
            sw.Start();
            //获取固件指纹
            var getFirmwareFingerRsp = new GetFirmwareFingerRsp();
            if (!zigBeeAuthorizeBll.FirmwareFingerprint(ref getFirmwareFingerRsp))
            {
                var temp = new TestItemRecord
                {
                    Item = "获取固件指纹",
                    UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint")),
                    Result = TestItemResult.Failed,
                    Data = getFirmwareFingerRsp?.FirmwareName + getFirmwareFingerRsp?.FirmwareVer
                };
                record.ItemRecords.Add(temp);
                setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed"), -1, BackgroundColor.RedColor);
                return false;
            }
            else
            {
                var temp = new TestItemRecord
                {
                    Item = "获取固件指纹",
                    UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint")),
                    Result = TestItemResult.Success,
                    Data = getFirmwareFingerRsp?.FirmwareName + getFirmwareFingerRsp?.FirmwareVer
                };
                record.ItemRecords.Add(temp);
            }
            setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintFatchSuccessful"), 0.2, BackgroundColor.DarkOrangeColor);

            //获取Mac
            sw.Start();
            var macRsp = new MACRsp();
            if (!zigBeeAuthorizeBll.GetMac(ref macRsp))
            {
                var temp = new TestItemRecord
                {
                    Item = "获取MAC",
                    UsedTime = testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_GetMac")),
                    Result = TestItemResult.Failed
                };
                record.ItemRecords.Add(temp);
                setContent(Function.GetThemeDictionarytostring("Lang_GetMacFailed"), -1, BackgroundColor.RedColor);
                return false;
            }
            else
            {
                var temp = new TestItemRecord
                {
                    Item = "获取MAC",
                    UsedTime = testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_GetMac")),
                    Result = TestItemResult.Success,
                    Data = macRsp?.MAC
                };
                record.ItemRecords.Add(temp);
            }
            setContent(Function.GetThemeDictionarytostring("Lang_GetMacSuccess"), 0.7, BackgroundColor.DarkOrangeColor);



            sw.Start();
            //云端信息检测==================================================
            if (tokenInfo.ShowOrderMsg)
            {
                // Order mode uses the same validate method as Authorize, with the MAC read just
                // above and the stored registration reply.
                if (!zigBeeAuthorizeBll.CloudCheck(macRsp, zigbeeAuthorizeParam.AuthModelRsp, Sn, nodeResetModelRsp.result.requestId, CurStationInfo.Code, "s.pt.dev.production.auth.validate"))
                {
                    var temp = new TestItemRecord
                    {
                        Item = "校验服务信息",
                        UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation")),
                        Result = TestItemResult.Failed
                    };
                    record.ItemRecords.Add(temp);
                    return false;
                }
                else
                {
                    var temp = new TestItemRecord
                    {
                        Item = "校验服务信息",
                        UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation")),
                        Result = TestItemResult.Success
                    };
                    record.ItemRecords.Add(temp);
                }
            }
            else
            {
                if (!zigBeeAuthorizeBll.TokenCloudCheck(macRsp, zigbeeAuthorizeParam.AuthModelRsp, Sn, "s.pt.dev.production.token.auth.validate"))
                {
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                    return false;
                }
                else
                {
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                }
            }

            return true;
        }

        /// <summary>
        /// Resets the module before a sequence. When CancelSecondTest is set, the tooling board is
        /// first switched off, held 100 ms and switched on, and either switch failing returns false
        /// with a message and an error log. Function.ResetModel then runs in every case that gets
        /// past the board, and the method returns true.
        /// </summary>
        private bool ResetModule()
        {
            bool flag = false;
            if(_setModel.CancelSecondTest)
            {
                if (!ToolingBoardHelper.PowerOff(zigbeeComServer))
                {
                    setContent("Tooling Board Power Off Fail", -1, BackgroundColor.RedColor);
                    Log.Log.Logger.Error("Tooling Board Power Off Fail");
                    return flag;
                }
                // Gives the board time to drop power before it is switched back on.
                Thread.Sleep(100);
                if (!ToolingBoardHelper.PowerOn(zigbeeComServer))
                {
                    setContent("Tooling Board Power On Fail", -1, BackgroundColor.RedColor);
                    Log.Log.Logger.Error("Tooling Board Power On Fail");
                    return flag;
                }
            }
            Function.ResetModel<ZigbeeComServer>(zigbeeComServer);
            flag = true;
            return flag;
        }

        /// <summary>
        /// Reports the station outcome for this SN to the cloud. The null-conditional reads send
        /// null instead of throwing when CheckSn or the messages have not filled their fields. On
        /// success the returned count becomes PassAmount and the work order is broadcast. On
        /// failure a red message is shown and false is returned.
        /// </summary>
        public override bool Stationstatus(EnumStationStatus enumStation)
        {
            dynamic param = new ExpandoObject();
            param.sn = Sn;
            param.stationCode = CurStationInfo?.Code;
            param.requestId = nodeResetModelRsp?.result?.requestId;
            param.status = (int)enumStation;
            param.orderCode = WorkOrderInfo?.result?.OrderCode;
            StationStatusCommitRsp result = CalrebexCloudHelp.CallRemoteInterface<dynamic, StationStatusCommitRsp>(param, "s.pt.dev.production.station.status.commit");
            if (result != null && result.success)
            {
                logInfo.Message = "工位更新成功";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);

                // result.result is the new produced count. For example, 121 becomes PassAmount
                // "121".
                WorkOrderInfo.result.PassAmount = result.result.ToString();
                Messenger.Default.Send(WorkOrderInfo, "WorkOrderInfo");//刷新已生产的数量
                return true;
            }
            else
            {
                logInfo.Message = "工位更新失败";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                setContent(Function.GetThemeDictionarytostring("Lang_StationUpdateFailed"), -1, BackgroundColor.RedColor);
                return false;
            }
        }
        /// <summary>
        /// Closes and uploads the unit's record. It stamps the end time and pass flag, copies the
        /// BLL error code into both record and testLog, keeps a local copy, and sends testLog with
        /// the record serialized as JSON. The return value reflects only the upload.
        /// </summary>
        public override bool TestLogToCloud(EnumStationStatus enumStation)
        {
            record.EndTime = DateTime.Now;
            // Only EnumStationStatus.Pass counts as success. testResult below carries the raw enum
            // number for every status.
            record.IsSuccess = enumStation == EnumStationStatus.Pass;
            record.ErrorCode = zigBeeAuthorizeBll?.ErrorCode;
            record.WorkOrder = WorkOrderInfo.result.OrderCode;
            record.Sn = Sn;
            // The slot number comes from Id with "SN" removed. "SN7" gives 7, while an Id whose
            // remainder is not an integer makes int.Parse throw before anything is stored or sent.
            record.WaysID = int.Parse(Id.Replace("SN", ""));
            // 本地记录库（数据分析读取）
            TestRecordContainer.Add(record);
            testLog.failureCode = zigBeeAuthorizeBll?.ErrorCode;
            testLog.testResult = (int)enumStation;
            // The whole record, with every step entry, travels inside testLog as one JSON string,
            // sent with interface version "3.0".
            testLog.testResultData = JsonConvert.SerializeObject(record);
            var rsp = CalrebexCloudHelp.CallRemoteInterface<IProductionTestLogAtopServiceModle, testlogRsp>(testLog, "s.pt.production.log.test.add", "3.0");
            if (rsp != null && rsp.success)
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
        /// Second check after authorization. It resets the module, enters test mode and reads the
        /// fingerprint. Unless the "DoubleCheck" platform entry disables them, it runs the enabled
        /// GPIO, RSSI and BLE tests. It then reads MAC and PID, reads the key when the module
        /// reports one, and asks the cloud to check the device. The cloud calls use the "check"
        /// methods rather than the "validate" ones used by Authorize.
        /// </summary>
        public override bool DoubleCheck(ref string ErrorMsg)
        {
            #region 授权检测

            zigbeeComServer = BurnAuthorizeUc.ComServer as ZigbeeComServer;
            zigBeeAuthorizeBll.zigbeeComServer = zigbeeComServer;

            setContent(Function.GetThemeDictionarytostring("Lang_TheTwoTestReady"), 0, BackgroundColor.DarkOrangeColor);

            // The module is reset before the port is started, and this path does not call
            // ResetModule, so no tooling-board power cycle happens.
            Function.ResetModel<ZigbeeComServer>(zigbeeComServer);

            if (zigbeeComServer != null && zigbeeComServer.Start())
            {
                Stopwatch sw = new Stopwatch();
                zigbeeComServer.ConnectEntity.ClearBuffer();
                //进入产测模式
                var enterTestModeRsp = new EnterTestModeRsp();
                var enterTestModeReq = new EnterTestModeReq
                {
                    ChannelNumber = chanel
                };
                sw.Start();
                if (!zigBeeAuthorizeBll.SwitchTestMode(enterTestModeReq, ref enterTestModeRsp))
                {
                    var temp = new TestItemRecord
                    {
                        Item = "进入产测模式",
                        UsedTime = testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                        Result = TestItemResult.Failed
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest");
                    return false;
                }
                else
                {
                    var temp = new TestItemRecord
                    {
                        Item = "进入产测模式",
                        UsedTime = testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                        Result = TestItemResult.Success
                    };
                    record.ItemRecords.Add(temp);
                }


                setContent(Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccessfully"), 0.1, BackgroundColor.DarkOrangeColor);

                //获取固件指纹
                sw.Start();
                var getFirmwareFingerRsp = new GetFirmwareFingerRsp();
                if (!zigBeeAuthorizeBll.FirmwareFingerprint(ref getFirmwareFingerRsp))
                {
                    var temp = new TestItemRecord
                    {
                        Item = "获取固件指纹",
                        UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint")),
                        Result = TestItemResult.Failed,
                        Data = getFirmwareFingerRsp?.FirmwareName + getFirmwareFingerRsp?.FirmwareVer
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed");
                    return false;
                }
                else
                {
                    var temp = new TestItemRecord
                    {
                        Item = "获取固件指纹",
                        UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint")),
                        Result = TestItemResult.Success,
                        Data = getFirmwareFingerRsp?.FirmwareName + getFirmwareFingerRsp?.FirmwareVer
                    };
                    record.ItemRecords.Add(temp);
                }
                setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintFatchSuccessful"), 0.2, BackgroundColor.DarkOrangeColor);

                //测试二次检测优化
                var skipDoubleCheckTests = tokenInfo.ShowOrderMsg && _setModel.NewPlatformName?.FirstOrDefault(p => p.Name == "DoubleCheck" && !p.Test) != null;
                // skipDoubleCheckTests mirrors skipAuthTests but looks for an entry named
                // "DoubleCheck". It skips only the GPIO and RF tests; MAC, PID, key and cloud
                // checks always run.
                if (!skipDoubleCheckTests)
                {
                    #region GPIO测试
                    // Start on a running stopwatch does nothing. When GPIO is off, the RSSI time
                    // is therefore measured from this Start, not from the RSSI section's own
                    // Start.
                    sw.Start();
                    if (_setModel.GpioTest)
                    {
                        if (!zigBeeAuthorizeBll.GPIOTest(enterTestModeRsp))
                        {
                            var temp = new TestItemRecord
                            {
                                Item = "GPIO测试",
                                UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest")),
                                Result = TestItemResult.Failed
                            };
                            record.ItemRecords.Add(temp);
                            setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestFailed"), -1, BackgroundColor.RedColor);
                            ErrorMsg = Function.GetThemeDictionarytostring("Lang_GPIOTestFailed");
                            return false;
                        }
                        else
                        {
                            var temp = new TestItemRecord
                            {
                                Item = "GPIO测试",
                                UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest")),
                                Result = TestItemResult.Success
                            };
                            record.ItemRecords.Add(temp);
                            setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestSuccess"), 0.4, BackgroundColor.DarkOrangeColor);

                        }
                    }
                    #endregion
                    #region RSSI测试
                    sw.Start();
                    if (_setModel.RssiTest)
                    {
                        var Rfsendreq = new RFTestReq
                        {
                            Send = 30
                        };
                        var rfrsendsp = new RFTestRsp();
                        if (!zigBeeAuthorizeBll.TestRF(Rfsendreq, ref rfrsendsp))
                        {
                            var temp = new TestItemRecord
                            {
                                Item = "ZigbeeRSSI测试",
                                UsedTime = testtimestop(sw, 5000, 10000, Function.GetThemeDictionarytostring("Lang_RssiTest")),
                                Result = TestItemResult.Failed,
                                Data = rfrsendsp?.Recieve
                            };
                            record.ItemRecords.Add(temp);
                            setContent(Function.GetThemeDictionarytostring("Lang_11006"), -1, BackgroundColor.RedColor);
                            ErrorMsg = Function.GetThemeDictionarytostring("Lang_11006");
                            return false;
                        }
                        else
                        {
                            var temp = new TestItemRecord
                            {
                                Item = "ZigbeeRSSI测试",
                                UsedTime = testtimestop(sw, 5000, 10000, Function.GetThemeDictionarytostring("Lang_RssiTest")),
                                Result = TestItemResult.Success,
                                Data = rfrsendsp?.Recieve
                            };
                            record.ItemRecords.Add(temp);
                        }
                        setContent(Function.GetThemeDictionarytostring("Lang_01006"), 0.6, BackgroundColor.DarkOrangeColor);
                    }
                    #endregion
                    #region BLERSSI测试
                    if (_setModel.ZigbeeType_BleRSSI && tokenInfo.ShowOrderMsg)
                    {
                        sw.Start();
                        var BleTest = new ZigbeeBleRssiTestReq()
                        {
                            Ssid = string.IsNullOrEmpty(_setModel.BleRssiTestName) ? "none" : _setModel.BleRssiTestName,
                            Type = "ble"
                        };
                        var Bleresponse = new ZigbeeBleRssiTestRsp();

                        if (!zigBeeAuthorizeBll.BleRssiTest(BleTest, ref Bleresponse, _setModel.ZigbeeType_BleRSSIMinValue))
                        {
                            var temp = new TestItemRecord
                            {
                                Item = "ZBle信号强度",
                                UsedTime = testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest")),
                                Result = TestItemResult.Failed,
                                Data = Bleresponse?.Rssi?.ToString()
                            };
                            record.ItemRecords.Add(temp);
                            setContent(Function.GetThemeDictionarytostring("Lang_11005") + "  " + BleTest.Ssid, -1, BackgroundColor.RedColor);
                            ErrorMsg = Function.GetThemeDictionarytostring("Lang_11005") + "  " + BleTest.Ssid;
                            return false;
                        }
                        else
                        {
                            var temp = new TestItemRecord
                            {
                                Item = "ZBle信号强度",
                                UsedTime = testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest")),
                                Result = TestItemResult.Success,
                                Data = Bleresponse?.Rssi?.ToString()
                            };
                            record.ItemRecords.Add(temp);
                            setContent(Function.GetThemeDictionarytostring("Lang_01005"), -1, BackgroundColor.DarkOrangeColor);
                        }
                    }
                    else if (!tokenInfo.ShowOrderMsg && !string.IsNullOrEmpty(_setModel.BleRssiTestName))
                    {
                        if (_setModel != null)
                        {
                            if (_setModel.RssiTest)
                            {
                                var BleTest = new ZigbeeBleRssiTestReq()
                                {
                                    Ssid = string.IsNullOrEmpty(_setModel.BleRssiTestName) ? "none" : _setModel.BleRssiTestName,
                                    Type = "ble"
                                };
                                var Bleresponse = new ZigbeeBleRssiTestRsp();
                                _setModel.ZigbeeType_BleRSSIMinValue = -80;
                                if (!zigBeeAuthorizeBll.BleRssiTest(BleTest, ref Bleresponse, _setModel.ZigbeeType_BleRSSIMinValue))
                                {
                                    testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest"));
                                    setContent(Function.GetThemeDictionarytostring("Lang_11005") + "  " + BleTest.Ssid, -1, BackgroundColor.RedColor);
                                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_11005") + "  " + BleTest.Ssid;
                                    return false;
                                }
                                else
                                {
                                    testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest"));
                                    setContent(Function.GetThemeDictionarytostring("Lang_01005"), -1, BackgroundColor.DarkOrangeColor);
                                }
                            }
                        }

                    }

                    #endregion
                }

                //获取Mac
                sw.Start();
                var macRsp = new MACRsp();
                if (!zigBeeAuthorizeBll.GetMac(ref macRsp))
                {
                    var temp = new TestItemRecord
                    {
                        Item = "获取MAC",
                        UsedTime = testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_GetMac")),
                        Result = TestItemResult.Failed
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_GetMacFailed"), -1, BackgroundColor.RedColor);
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_GetMacFailed");
                    return false;
                }
                else
                {
                    var temp = new TestItemRecord
                    {
                        Item = "获取MAC",
                        UsedTime = testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_GetMac")),
                        Result = TestItemResult.Success,
                        Data = macRsp?.MAC
                    };
                    record.ItemRecords.Add(temp);
                }

                setContent(Function.GetThemeDictionarytostring("Lang_GetMacSuccess"), 0.7, BackgroundColor.DarkOrangeColor);

                //读取Pic信息
                sw.Start();
                // The expected PID is rebuilt from the token, with "00000000" for an empty product
                // id. The slot-Id variant used by Standardplatemaking is not applied here.
                var pIDReq = new PIDReq
                {
                    PID = tokenInfo.result.ProductId != string.Empty ? tokenInfo.result.ProductId : "00000000"
                };
                var getPIDRsp = new PIDRsp();
                if (enterTestModeRsp.IsWritePid)
                {
                    if (!zigBeeAuthorizeBll.GetPid(ref getPIDRsp))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "读取Pid信息",
                            UsedTime = testtimestop(sw, 2000, 13500, Function.GetThemeDictionarytostring("Lang_GetPid")),
                            Result = TestItemResult.Failed
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_11027"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11027");
                        return false;
                    }
                    if (getPIDRsp.PID == pIDReq.PID)
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "读取Pid信息",
                            UsedTime = testtimestop(sw, 2000, 13500, Function.GetThemeDictionarytostring("Lang_GetPid")),
                            Result = TestItemResult.Success,
                            Data = getPIDRsp?.PID
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_01027"), 0.8, BackgroundColor.DarkOrangeColor);
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "读取Pid信息",
                            UsedTime = testtimestop(sw, 2000, 13500, Function.GetThemeDictionarytostring("Lang_GetPid")),
                            Result = TestItemResult.Failed,
                            Data = getPIDRsp?.PID
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_110281"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_110281");
                        return false;
                    }
                }


                AuzkeyRsp getAuzkeyRsp = new AuzkeyRsp();
                // A fresh registration reply is built because DoubleCheck does not register. It
                // gets a result object only when a key is read, so its content for the cloud check
                // depends on IsWriteAuzkey.
                AuthModelRsp authModelRsp = new AuthModelRsp();
                sw.Start();
                if (enterTestModeRsp.IsWriteAuzkey)
                {
                    //读取Auzkey信息
                    if (!zigBeeAuthorizeBll.GetAuzkey(ref getAuzkeyRsp))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "读取Auzkey信息",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetAuzkey")),
                            Result = TestItemResult.Failed
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_11041"), -1, BackgroundColor.RedColor);
                        ErrorMsg = Function.GetThemeDictionarytostring("Lang_11041");
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "读取Auzkey信息",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetAuzkey")),
                            Result = TestItemResult.Success
                        };
                        record.ItemRecords.Add(temp);
                    }
                    setContent(Function.GetThemeDictionarytostring("Lang_01041"), 0.9, BackgroundColor.DarkOrangeColor);
                    // Only accessKey is filled, so the cloud check compares the MAC and the key
                    // stored on the module.
                    authModelRsp.result = new AuthResult();
                    authModelRsp.result.accessKey = getAuzkeyRsp.AuzKey;
                }


                //校验服务

                sw.Start();
                if (tokenInfo.ShowOrderMsg)
                {
                    // Order mode sends the requestId from CheckSn and the station code to the
                    // check method. Token mode returns false on failure without a record entry or
                    // message.
                    if (!zigBeeAuthorizeBll.CloudCheck(macRsp, authModelRsp, Sn, nodeResetModelRsp.result.requestId, CurStationInfo.Code, "s.pt.dev.production.auth.check"))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "校验服务信息",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation")),
                            Result = TestItemResult.Failed
                        };
                        record.ItemRecords.Add(temp);
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "校验服务信息",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation")),
                            Result = TestItemResult.Success
                        };
                        record.ItemRecords.Add(temp);
                    }
                }
                else
                {
                    if (!zigBeeAuthorizeBll.TokenCloudCheck(macRsp, authModelRsp, Sn, "s.pt.dev.production.token.auth.check"))
                    {
                        return false;
                    }
                }
            }
            else
            {
                logInfo.Message = "串口启动失败";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                setContent("串口启动失败", -1, BackgroundColor.RedColor);
                ErrorMsg = "串口启动失败";
                return false;
            }

            return true;
            #endregion
        }


        /// <summary>
        /// Closes one timed step. It stops sw, truncates the elapsed time to whole milliseconds
        /// (2345.7 ms gives 2345), and queues a TestTimeModel with the step's standard and longest
        /// limits onto the UI. It then zeroes sw and returns the time, which callers store as
        /// UsedTime. Because of the reset, each step's time starts at its own sw.Start.
        /// </summary>
        public int testtimestop(Stopwatch sw, int StandardTime, int LongestTime, string testName)
        {
            sw.Stop();
            var Test = new TestTimeModel();
            Test.TestTime = (int)sw.Elapsed.TotalMilliseconds;
            Test.StandardTime = StandardTime;
            Test.LongestTime = LongestTime;
            Test.TestName = testName;

            // The entry is added through the WPF dispatcher because TestTimemodel belongs to the
            // UI. The thread-pool hop and Post make the add happen later without blocking the test
            // thread.
            ThreadPool.QueueUserWorkItem
              (delegate
              {
                  SynchronizationContext.SetSynchronizationContext
                  (
                      new DispatcherSynchronizationContext(Application.Current.Dispatcher)
                  );
                  SynchronizationContext.Current.Post
                  (
                      pl =>
                      {
                          BurnAuthorizeUc.TestTimemodel.Add(Test); 
                      },
                      null
                  );
              }
              );
            // Reset stops and zeroes sw, so a second testtimestop without a Start in between
            // reports 0.
            sw.Reset();
            return Test.TestTime;
        }

        /// <summary>
        /// Checks a replacement unit. It rejects an empty SN, then asks the cloud for the SN's
        /// replacement entry, and status 1 returns true without touching the module. Otherwise it
        /// enters test mode and reads MAC and key. It adds a replacement entry when none exists,
        /// then asks the cloud to check MAC, SN, token id and key. Only timings are kept; no record
        /// entries are written.
        /// </summary>
        public override bool ReplacementInfoCheck()
        {
            #region 授权检测

            zigbeeComServer = BurnAuthorizeUc.ComServer as ZigbeeComServer;
            zigBeeAuthorizeBll.zigbeeComServer = zigbeeComServer;
            if (string.IsNullOrEmpty(Sn))
            {
                setContent(Function.GetThemeDictionarytostring("Lang_SnIsEmpty"), 0, BackgroundColor.RedColor);
                return false;
            }

            var rsp = new ReplacementSnGetRsp();
            if (!zigBeeAuthorizeBll.ReplacementSnGet(Sn, tokenInfo.result.Id, ref rsp))
            {
                return false;
            }
            // A status of 1 on an existing entry settles the check, so the module is not reset or
            // queried.
            if (rsp.data != null && rsp.data.status == 1)
                return true;

            // The Stopwatch is created before the port check, and each step restarts it so timing
            // covers only that step.
            Function.ResetModel<ZigbeeComServer>(zigbeeComServer);
            Stopwatch sw = new Stopwatch();
            if (zigbeeComServer != null && zigbeeComServer.Start())
            {
                zigbeeComServer.ConnectEntity.ClearBuffer();
                //进入产测模式
                var enterTestModeRsp = new EnterTestModeRsp();
                var enterTestModeReq = new EnterTestModeReq
                {
                    ChannelNumber = chanel
                };
                sw.Start();
                if (!zigBeeAuthorizeBll.SwitchTestMode(enterTestModeReq, ref enterTestModeRsp))
                {
                    testtimestop(sw, 2000, 15000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                    return false;
                }
                testtimestop(sw, 2000, 15000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                setContent(Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccessfully"), 0.5, BackgroundColor.DarkOrangeColor);


                //获取Mac
                var macRsp = new MACRsp();
                sw.Start();
                if (!zigBeeAuthorizeBll.GetMac(ref macRsp))
                {
                    testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_GetMac"));
                    setContent(Function.GetThemeDictionarytostring("Lang_GetMacFailed"), -1, BackgroundColor.RedColor);
                    return false;
                }
                testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_GetMac"));
                setContent(Function.GetThemeDictionarytostring("Lang_GetMacSuccess"), 0.7, BackgroundColor.DarkOrangeColor);

                AuzkeyRsp getAuzkeyRsp = new AuzkeyRsp();
                AuthModelRsp authModelRsp = new AuthModelRsp();
                // Without key support the key stays at the empty reply's default, which is what
                // ReplacementCheck receives.
                if (enterTestModeRsp.IsWriteAuzkey)
                {
                    sw.Start();
                    //读取Auzkey信息
                    if (!zigBeeAuthorizeBll.GetAuzkey(ref getAuzkeyRsp))
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetAuzkey"));
                        setContent(Function.GetThemeDictionarytostring("Lang_11041"), -1, BackgroundColor.RedColor);
                        return false;
                    }
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetAuzkey"));
                    setContent(Function.GetThemeDictionarytostring("Lang_01041"), 0.9, BackgroundColor.DarkOrangeColor);
                    authModelRsp.result = new AuthResult();
                    authModelRsp.result.accessKey = getAuzkeyRsp.AuzKey;
                }
                // A missing cloud entry is created before the check; an entry with another status
                // is checked as it stands.
                if (rsp.data == null)
                {
                    sw.Start();
                    if (!zigBeeAuthorizeBll.ReplacementSnAdd(Sn, tokenInfo.result.Id))
                    {
                        testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementAdd"));
                        return false;
                    }
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementAdd"));
                }
                //云端信息检测==================================================
                sw.Start();
                // The module MAC fills both MAC arguments, together with SN, token id and the key
                // read from the module.
                if (!zigBeeAuthorizeBll.ReplacementCheck(macRsp.MAC, Sn, macRsp.MAC, tokenInfo.result.Id, getAuzkeyRsp.AuzKey))
                {
                    testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementCheck"));
                    return false;
                }
                testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_TokenReplacementCheck"));
            }
            else
            {
                logInfo.Message = "串口启动失败";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                setContent("串口启动失败", -1, BackgroundColor.RedColor);
                return false;
            }

            return true;
            #endregion
        }

        /// <summary>
        /// Checks that the module carries the PID written in Standardplatemaking mode. It resets
        /// the module, starts the port, enters test mode without checking that result, reads the
        /// PID and returns whether it equals the slot Id. A port failure returns false with no
        /// message.
        /// </summary>
        public override bool JointStationCheck()
        {
            zigbeeComServer = BurnAuthorizeUc.ComServer as ZigbeeComServer;
            zigBeeAuthorizeBll.zigbeeComServer = zigbeeComServer;

            setContent(Function.GetThemeDictionarytostring("Lang_TheTwoTestReady"), 0, BackgroundColor.DarkOrangeColor);
            Function.ResetModel<ZigbeeComServer>(zigbeeComServer);
            if (zigbeeComServer != null && zigbeeComServer.Start())
            {
                Stopwatch sw = new Stopwatch();
                zigbeeComServer.ConnectEntity.ClearBuffer();
                //进入产测模式
                var enterTestModeRsp = new EnterTestModeRsp();
                var enterTestModeReq = new EnterTestModeReq
                {
                    ChannelNumber = chanel
                };
                zigBeeAuthorizeBll.SwitchTestMode(enterTestModeReq, ref enterTestModeRsp);

                var getPIDRsp = new PIDRsp();
                if (!zigBeeAuthorizeBll.GetPid(ref getPIDRsp))
                {
                    // sw was never started in this method, so this failure entry records a time of
                    // 0.
                    var temp = new TestItemRecord
                    {
                        Item = "读取Pid信息",
                        UsedTime = testtimestop(sw, 2000, 13500, Function.GetThemeDictionarytostring("Lang_GetPid")),
                        Result = TestItemResult.Failed
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_11027"), -1, BackgroundColor.RedColor);
                    return false;
                }
                setContent(Function.GetThemeDictionarytostring("Lang_01027"), 0.8, BackgroundColor.DarkOrangeColor);
                // Exact compare with the slot Id. For Id "SN2" the module must report "SN2".
                return getPIDRsp.PID == Id;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Hands authorization to the independent authorization library over the serial port. It
        /// releases the port, starts the library with order code, PortName, the configured baud
        /// rate and station code, resets the module, releases the port again, then authorizes the
        /// SN. Library errors are copied into a new errorMsgInfo. A usable used count updates the
        /// work order.
        /// </summary>
        public override bool IndependentAuthorize()
        {
            #region 独立授权
            zigbeeComServer = BurnAuthorizeUc.ComServer as ZigbeeComServer;
            zigBeeAuthorizeBll.zigbeeComServer = zigbeeComServer;

            //先关闭端口
            if (zigbeeComServer != null && zigbeeComServer.ConnectEntity.IsOpen)
            {
                // The library opens PortName itself, so this class's server must not hold the port
                // during initialization.
                zigbeeComServer.Stop();
            }
            IndependentAuth independentAuth = new Calrebex.IndependentAuthorize.IndependentAuth();
            independentAuth.progressEvent += IndependentAuthorizeProgress;
            // The baud rate is parsed from the settings string, and a non-numeric value throws
            // before the library starts.
            if (!independentAuth.AuthInit_SerialPort(WorkOrderInfo.result.OrderCode, PortName, int.Parse(_setModel.AuthorizeBaudRate), CurStationInfo.Code))
            {
                string getErrorCode = string.Empty;
                string message = string.Empty;
                // Error code and message come from the library. Only the message is kept, in a new
                // ErrorMsgInfoModel that GetErrorMsgInfo returns.
                independentAuth.GetErrorCode(ref getErrorCode, ref message);
                zigBeeAuthorizeBll.errorMsgInfo = new ErrorMsgInfoModel();
                zigBeeAuthorizeBll.errorMsgInfo.Msg = message;
                setContent("初始化失败", 0.2, BackgroundColor.RedColor);
                return false;
            }
            setContent("初始化成功", 0.2, BackgroundColor.DarkOrangeColor);
            // The port is reopened just long enough to reset the module through it, then closed so
            // Auth can use the port.
            if (!zigbeeComServer.ConnectEntity.IsOpen)
            {
                zigbeeComServer.Start();
            }
            Function.ResetModel<ZigbeeComServer>(zigbeeComServer);
            zigbeeComServer.Stop();
            if (!independentAuth.Auth(Sn))
            {
                string getErrorCode = string.Empty;
                string message = string.Empty;
                independentAuth.GetErrorCode(ref getErrorCode, ref message);
                zigBeeAuthorizeBll.errorMsgInfo = new ErrorMsgInfoModel();
                zigBeeAuthorizeBll.errorMsgInfo.Msg = message;
                setContent("独立授权失败", -1, BackgroundColor.DarkOrangeColor);
                return false;
            }
            setContent("独立授权成功", 0.8, BackgroundColor.DarkOrangeColor);
            // A negative UsedAmount leaves the pass count alone. Zero or more becomes PassAmount
            // and is broadcast.
            if (independentAuth.UsedAmount >= 0)
            {
                //刷新已生产的数量
                WorkOrderInfo.result.PassAmount = independentAuth.UsedAmount.ToString();
                Messenger.Default.Send(WorkOrderInfo, "WorkOrderInfo");
            }
            return true;
            #endregion
        }
        /// <summary>
        /// Shows each library progress message at a fixed progress of 0.2 in orange.
        /// </summary>
        private void IndependentAuthorizeProgress(object sender, ProgressEventArgs e)
        {
            setContent(e.Message, 0.2, BackgroundColor.DarkOrangeColor);
        }

        /// <summary>
        /// Same flow as IndependentAuthorize but ends with the library's AuthCheck for the SN, and
        /// it resets the module once more before the first port release.
        /// </summary>
        public override bool IndependentDoubleCheck()
        {
            #region 授权检测
            zigbeeComServer = BurnAuthorizeUc.ComServer as ZigbeeComServer;
            zigBeeAuthorizeBll.zigbeeComServer = zigbeeComServer;
            Function.ResetModel<ZigbeeComServer>(zigbeeComServer);

            //先关闭端口
            if (zigbeeComServer != null && zigbeeComServer.ConnectEntity.IsOpen)
            {
                zigbeeComServer.Stop();
            }

            IndependentAuth independentAuth = new Calrebex.IndependentAuthorize.IndependentAuth();
            independentAuth.progressEvent += IndependentAuthorizeProgress;
            if (!independentAuth.AuthInit_SerialPort(WorkOrderInfo.result.OrderCode, PortName, int.Parse(_setModel.AuthorizeBaudRate), CurStationInfo.Code))
            {
                string getErrorCode = string.Empty;
                string message = string.Empty;
                independentAuth.GetErrorCode(ref getErrorCode, ref message);
                zigBeeAuthorizeBll.errorMsgInfo = new ErrorMsgInfoModel();
                zigBeeAuthorizeBll.errorMsgInfo.Msg = message;
                setContent("初始化失败", 0.2, BackgroundColor.RedColor);
                return false;
            }
            setContent("初始化成功", 0.2, BackgroundColor.DarkOrangeColor);
            if (!zigbeeComServer.ConnectEntity.IsOpen)
            {
                zigbeeComServer.Start();
            }
            Function.ResetModel<ZigbeeComServer>(zigbeeComServer);
            zigbeeComServer.Stop();
            // AuthCheck verifies an existing authorization for the SN. Its failure copies the
            // library message into errorMsgInfo just like the authorize path.
            if (!independentAuth.AuthCheck(Sn))
            {
                string getErrorCode = string.Empty;
                string message = string.Empty;
                independentAuth.GetErrorCode(ref getErrorCode, ref message);
                zigBeeAuthorizeBll.errorMsgInfo = new ErrorMsgInfoModel();
                zigBeeAuthorizeBll.errorMsgInfo.Msg = message;
                setContent("独立授权二次检测失败", -1, BackgroundColor.DarkOrangeColor);
                return false;
            }
            setContent("独立授权二次检测成功", 0.8, BackgroundColor.DarkOrangeColor);
            if (independentAuth.UsedAmount >= 0)
            {
                //刷新已生产的数量
                WorkOrderInfo.result.PassAmount = independentAuth.UsedAmount.ToString();
                Messenger.Default.Send(WorkOrderInfo, "WorkOrderInfo");
            }
            return true;
            #endregion
        }

        /// <summary>
        /// Second test without cloud work. It resets the module, starts the port, enters test mode,
        /// then runs the enabled GPIO, Zigbee RSSI and BLE RSSI tests with the same rules as
        /// Authorize. No platform skip flag applies.
        /// </summary>
        public override bool Test()
        {
            #region 二次测试
            zigbeeComServer = BurnAuthorizeUc.ComServer as ZigbeeComServer;
            zigBeeAuthorizeBll.zigbeeComServer = zigbeeComServer;
            setContent(Function.GetThemeDictionarytostring("Lang_TheTwoTestReady"), 0, BackgroundColor.DarkOrangeColor);

            Function.ResetModel<ZigbeeComServer>(zigbeeComServer);
            if (zigbeeComServer != null && zigbeeComServer.Start())
            {
                Stopwatch sw = new Stopwatch();
                zigbeeComServer.ConnectEntity.ClearBuffer();
                //进入产测模式

                var enterTestModeRsp = new EnterTestModeRsp();
                var enterTestModeReq = new EnterTestModeReq
                {
                    ChannelNumber = chanel
                };
                sw.Start();
                if (!zigBeeAuthorizeBll.SwitchTestMode(enterTestModeReq, ref enterTestModeRsp))
                {

                    var temp = new TestItemRecord
                    {
                        Item = "进入产测模式",
                        UsedTime = testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                        Result = TestItemResult.Failed
                    };
                    record.ItemRecords.Add(temp);
                    setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, BackgroundColor.RedColor);
                    return false;
                }
                else
                {
                    var temp = new TestItemRecord
                    {
                        Item = "进入产测模式",
                        UsedTime = testtimestop(sw, 1000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                        Result = TestItemResult.Success
                    };
                    record.ItemRecords.Add(temp);
                }

                setContent(Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccessfully"), 0.1, BackgroundColor.DarkOrangeColor);



                // One Start covers GPIO. When GPIO is off, the stopwatch keeps running, so the
                // RSSI time also counts the time from here.
                sw.Start();
                #region GPIO测试
                if (_setModel.GpioTest)
                {
                    if (!zigBeeAuthorizeBll.GPIOTest(enterTestModeRsp))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "GPIO测试",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest")),
                            Result = TestItemResult.Failed
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestFailed"), -1, BackgroundColor.RedColor);
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "GPIO测试",
                            UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GpioTest")),
                            Result = TestItemResult.Success
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_GPIOTestSuccess"), 0.4, BackgroundColor.DarkOrangeColor);
                    }
                }
                #endregion
                #region RSSI测试
                sw.Start();
                if (_setModel.RssiTest)
                {
                    var Rfsendreq = new RFTestReq
                    {
                        Send = 30
                    };
                    var rfrsendsp = new RFTestRsp();
                    if (!zigBeeAuthorizeBll.TestRF(Rfsendreq, ref rfrsendsp))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "ZigbeeRSSI测试",
                            UsedTime = testtimestop(sw, 5000, 10000, Function.GetThemeDictionarytostring("Lang_RssiTest")),
                            Result = TestItemResult.Failed,
                            Data = rfrsendsp?.Recieve
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_11006"), -1, BackgroundColor.RedColor);
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "ZigbeeRSSI测试",
                            UsedTime = testtimestop(sw, 5000, 10000, Function.GetThemeDictionarytostring("Lang_RssiTest")),
                            Result = TestItemResult.Success,
                            Data = rfrsendsp?.Recieve
                        };
                        record.ItemRecords.Add(temp);

                    }

                    setContent(Function.GetThemeDictionarytostring("Lang_01006"), 0.6, BackgroundColor.DarkOrangeColor);
                }
                #endregion
                #region BLERSSI测试
                // Order mode uses the configured minimum. Token mode with a test name and RssiTest
                // on forces -80 into the shared settings and records only the timing.
                if (_setModel.ZigbeeType_BleRSSI && tokenInfo.ShowOrderMsg)
                {
                    sw.Start();
                    var BleTest = new ZigbeeBleRssiTestReq()
                    {
                        Ssid = string.IsNullOrEmpty(_setModel.BleRssiTestName) ? "none" : _setModel.BleRssiTestName,
                        Type = "ble"
                    };
                    var Bleresponse = new ZigbeeBleRssiTestRsp();

                    if (!zigBeeAuthorizeBll.BleRssiTest(BleTest, ref Bleresponse, _setModel.ZigbeeType_BleRSSIMinValue))
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "ZBle信号强度",
                            UsedTime = testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest")),
                            Result = TestItemResult.Failed,
                            Data = Bleresponse?.Rssi?.ToString()
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_11005") + "  " + BleTest.Ssid, -1, BackgroundColor.RedColor);
                        return false;
                    }
                    else
                    {
                        var temp = new TestItemRecord
                        {
                            Item = "ZBle信号强度",
                            UsedTime = testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest")),
                            Result = TestItemResult.Success,
                            Data = Bleresponse?.Rssi?.ToString()
                        };
                        record.ItemRecords.Add(temp);
                        setContent(Function.GetThemeDictionarytostring("Lang_01005"), -1, BackgroundColor.DarkOrangeColor);
                    }
                }
                else if (!tokenInfo.ShowOrderMsg && !string.IsNullOrEmpty(_setModel.BleRssiTestName))
                {
                    if (_setModel != null && _setModel.RssiTest)
                    {
                        var BleTest = new ZigbeeBleRssiTestReq()
                        {
                            Ssid = string.IsNullOrEmpty(_setModel.BleRssiTestName) ? "none" : _setModel.BleRssiTestName,
                            Type = "ble"
                        };
                        var Bleresponse = new ZigbeeBleRssiTestRsp();
                        _setModel.ZigbeeType_BleRSSIMinValue = -80;
                        if (!zigBeeAuthorizeBll.BleRssiTest(BleTest, ref Bleresponse, _setModel.ZigbeeType_BleRSSIMinValue))
                        {
                            testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest"));
                            setContent(Function.GetThemeDictionarytostring("Lang_11005") + "  " + BleTest.Ssid, -1, BackgroundColor.RedColor);
                            return false;
                        }
                        else
                        {
                            testtimestop(sw, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest"));
                            setContent(Function.GetThemeDictionarytostring("Lang_01005"), -1, BackgroundColor.DarkOrangeColor);
                        }
                    }

                   
                }
                #endregion
            }
            else
            {
                logInfo.Message = "串口启动失败";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                setContent("串口启动失败", -1, BackgroundColor.RedColor);
                return false;
            }

            return true;
            #endregion
        }

        /// <summary>
        /// Stacked-board check with slot Id, SN and the MAC from Authorize. It returns 0 and a
        /// success entry when Function.CheckStackedBoardInfo passes, and 1 with a failure entry and
        /// a prompt to swap the module otherwise. msg is filled by the check and stored as Data.
        /// </summary>
        public override int GetStackedBoard(ref string msg)
        {
            // -1 is only the start value. Both branches below overwrite it, so the method returns
            // 0 or 1.
            int result = -1;
            #region 叠板检测
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // macFrommodule is null unless Authorize read a MAC earlier, and the check receives
            // that value as is.
            if (Function.CheckStackedBoardInfo(Id, Sn, macFrommodule, ref msg))
            {

                result = 0;
                var temp = new TestItemRecord
                {
                    Item = "叠板检测",
                    UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_CheckStackedBoard")),
                };
                setContent(Function.GetThemeDictionarytostring("Lang_CheckStackedBoardSuccess"), 0.85, BackgroundColor.DarkOrangeColor);
                temp.Result = TestItemResult.Success;
                temp.Data = msg;
                record.ItemRecords.Add(temp);
            }
            else
            {
                var temp = new TestItemRecord
                {
                    Item = "叠板检测",
                    UsedTime = testtimestop(sw, 1000, 3000, Function.GetThemeDictionarytostring("Lang_CheckStackedBoard")),
                };
                setContent(Function.GetThemeDictionarytostring("Lang_CheckStackedBoardFail"), 0.85, BackgroundColor.RedColor);
                temp.Result = TestItemResult.Failed;
                temp.Data = msg;
                record.ItemRecords.Add(temp);
                // 1 marks a stacked board. The second message asks the operator to swap the
                // module.
                result = 1;
                setContent("发生叠板,请换模组", -1, BackgroundColor.RedColor);
            }
            #endregion
            return result;
        }

        /// <summary>
        /// 拼板烧录：Zigbee模组按芯片烧录（同Do_download）
        /// </summary>
        public override bool PanelBurn()
        {
            // Panel flashing runs the same reset and chip-based burn, adding its entries to the
            // same record.
            return Do_download();
        }
    }
}
