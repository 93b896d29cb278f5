/*
 * Runs the WiFi module steps of a burn-and-authorize station: independent authorization and its
 * second check through a serial authorizer, entering production test mode with optional
 * firmware-fingerprint and BLE signal checks, packet-by-packet firmware burning, a stacked-board
 * check, and an encryption-chip handshake with a cloud service. The methods share the
 * wiFiComServer connection, wiFiAuthorizeBll (which is pointed at that same server), the record
 * item list, testResult and logInfo. Progress and failures go to the screen through setContent,
 * and failure text is copied into wiFiAuthorizeBll.errorMsgInfo. Burning runs as parameters,
 * start, packet upload, end, then reset, because the first step changes the port's baud rate.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using Newtonsoft.Json;

using EvriVan.Model;
using EvriVan.Log;
using Calrebex.Module.ProtocolServer.WiFiCom;
using CalrebexCloudIfLib;
using GalaSoft.MvvmLight.Messaging;
using EvriVan.BLL;
using Calrebex.IndependentAuthorize;
using Calrebex.Module.LogTool.Models;
using System.Windows.Forms;
using Calrebex.Module.ProtocolServer.BleCom;
using EnterTestModeRsp = Calrebex.Module.ProtocolServer.WiFiCom.EnterTestModeRsp;
using GetMasterFirmwareFingerRsp = Calrebex.Module.ProtocolServer.WiFiCom.GetMasterFirmwareFingerRsp;
using SetCountryCodeReq = Calrebex.Module.ProtocolServer.WiFiCom.SetCountryCodeReq;
using EvriVan.Help;
using Calrebex;

namespace EvriVan.ModuleType.WiFi
{
    public partial class NewWiFiBurnAuthorize : BurnAuthorize
    {
        /// <summary>
        /// 独立授权
        /// </summary>
        /// <returns></returns>
        public override bool IndependentAuthorize()
        {
            // If the module connection is open, it is stopped before the authorizer opens
            // PortName. It is reopened later only to send the reset command, then stopped again
            // before Auth runs.
            if (wiFiComServer != null && ((Calrebex.Module.CommunicationServer)wiFiComServer).ConnectEntity.IsOpen)
            {
                ((Calrebex.Module.CommunicationServer)wiFiComServer).Stop();
            }

            // A new authorizer is built on each call, so no state carries over from an earlier
            // run. The progress handler is attached to this instance only.
            IndependentAuth independentAuth = new IndependentAuth();

            //注册语言接口
            independentAuth.progressEvent += IndependentAuthorizeProgress;

            //串口初始化
            if (!independentAuth.AuthInit_SerialPort(WorkOrderInfo.result.OrderCode, PortName, int.Parse(_setModel.AuthorizeBaudRate), CurStationInfo.Code))
            {
                // GetErrorCode fills both strings by reference. Only the message text is kept; the
                // code is read and then discarded.
                string error = string.Empty, errCode = string.Empty;

                independentAuth.GetErrorCode(ref errCode, ref error);

                // A fresh ErrorMsgInfoModel replaces any earlier one, so the message reported
                // afterwards is the one from this failure.
                wiFiAuthorizeBll.errorMsgInfo = new ErrorMsgInfoModel();
                wiFiAuthorizeBll.errorMsgInfo.Msg = error;

                // The second argument is a progress fraction (0.2 here, 0.8 after authorization).
                // Failure paths elsewhere pass -1 instead of a fraction.
                setContent("初始化失败", 0.2, EvriVan.Style.BackgroundColor.RedColor);
                return false;
            }

            // Initialization has succeeded, so the module server is started again if it is closed.
            // This lets the reset command below reach the module.
            setContent("初始化成功", 0.2, EvriVan.Style.BackgroundColor.DarkOrangeColor);


            // Unlike the check at the top of the method, this line does not test wiFiComServer for
            // null before casting it.
            if (!((Calrebex.Module.CommunicationServer)wiFiComServer).ConnectEntity.IsOpen)
            {
                ((Calrebex.Module.CommunicationServer)wiFiComServer).Start();
            }

            // The chip name is lowercased before matching, so "ECR6600-TS2D" and "ecr6600-ts2d"
            // both take the ECR6600 reset. Any other chip takes the generic reset.
            if (tokenInfo.result.ModuleModelChip.ToLower().Contains("ecr6600-ts2d"))
            {
                Function.ResetECR6600Model(wiFiComServer);
            }
            else
            {
                Function.ResetModel(wiFiComServer);
            }

            ((Calrebex.Module.CommunicationServer)wiFiComServer).Stop();


            //判断是否通过
            if (!independentAuth.Auth(Sn))
            {
                string error = string.Empty, errCode = string.Empty;

                independentAuth.GetErrorCode(ref errCode, ref error);

                wiFiAuthorizeBll.errorMsgInfo = new ErrorMsgInfoModel();
                wiFiAuthorizeBll.errorMsgInfo.Msg = error;

                setContent("独立授权失败", -1, EvriVan.Style.BackgroundColor.DarkOrangeColor);
                return false;
            }

            // The server was stopped just before this call, so Auth(Sn) runs while the module
            // connection is closed.
            setContent("独立授权成功", 0.8, EvriVan.Style.BackgroundColor.DarkOrangeColor);


            // A negative UsedAmount leaves the work order untouched. Otherwise the count is stored
            // as text in PassAmount and the whole work order is broadcast on the MvvmLight
            // messenger under the token "WorkOrderInfo".
            if (independentAuth.UsedAmount >= 0)
            {
                WorkOrderInfo.result.PassAmount = independentAuth.UsedAmount.ToString();

                Messenger.Default.Send<WorkOrderInfoModel>(WorkOrderInfo, "WorkOrderInfo");
            }

            return true;
        }

        /// <summary>
        /// Receives the authorizer's progressEvent and shows its message at a fixed 0.2 progress,
        /// whatever stage the authorizer reports.
        /// </summary>
        private void IndependentAuthorizeProgress(object sender, Calrebex.IndependentAuthorize.Event.ProgressEventArgs e)
        {
            setContent(e.Message, 0.2, EvriVan.Style.BackgroundColor.DarkOrangeColor);
        }


        /// <summary>
        /// 独立二次授权检测
        /// </summary>
        /// <returns></returns>
        public override bool IndependentDoubleCheck()
        {

            // Follows the same stop, initialize, restart, reset, stop sequence as
            // IndependentAuthorize. The differences are that it calls AuthCheck instead of Auth
            // and shows the second-check messages.
            if (wiFiComServer != null && ((Calrebex.Module.CommunicationServer)wiFiComServer).ConnectEntity.IsOpen)
            {
                ((Calrebex.Module.CommunicationServer)wiFiComServer).Stop();
            }


            IndependentAuth independentAuth = new IndependentAuth();

            //注册语言接口
            independentAuth.progressEvent += IndependentAuthorizeProgress;

            //串口初始化
            if (!independentAuth.AuthInit_SerialPort(WorkOrderInfo.result.OrderCode, PortName, int.Parse(_setModel.AuthorizeBaudRate), CurStationInfo.Code))
            {
                string error = string.Empty, errCode = string.Empty;

                independentAuth.GetErrorCode(ref errCode, ref error);

                wiFiAuthorizeBll.errorMsgInfo = new ErrorMsgInfoModel();
                wiFiAuthorizeBll.errorMsgInfo.Msg = error;

                setContent("初始化失败", 0.2, EvriVan.Style.BackgroundColor.RedColor);
                return false;
            }

            setContent("初始化成功", 0.2, EvriVan.Style.BackgroundColor.DarkOrangeColor);


            if (!((Calrebex.Module.CommunicationServer)wiFiComServer).ConnectEntity.IsOpen)
            {
                ((Calrebex.Module.CommunicationServer)wiFiComServer).Start();
            }


            if (tokenInfo.result.ModuleModelChip.ToLower().Contains("ecr6600-ts2d"))
            {
                Function.ResetECR6600Model(wiFiComServer);
            }
            else
            {
                Function.ResetModel(wiFiComServer);
            }

            ((Calrebex.Module.CommunicationServer)wiFiComServer).Stop();


            //判断是否通过
            if (!independentAuth.AuthCheck(Sn))
            {
                string error = string.Empty, errCode = string.Empty;

                independentAuth.GetErrorCode(ref errCode, ref error);

                wiFiAuthorizeBll.errorMsgInfo = new ErrorMsgInfoModel();
                wiFiAuthorizeBll.errorMsgInfo.Msg = error;

                setContent("独立授权二次检测失败", -1, EvriVan.Style.BackgroundColor.DarkOrangeColor);
                return false;
            }

            setContent("独立授权二次检测成功", 0.8, EvriVan.Style.BackgroundColor.DarkOrangeColor);


            // A count of zero or more updates PassAmount and is broadcast in the same way as after
            // the first authorization.
            if (independentAuth.UsedAmount >= 0)
            {
                WorkOrderInfo.result.PassAmount = independentAuth.UsedAmount.ToString();

                Messenger.Default.Send<WorkOrderInfoModel>(WorkOrderInfo, "WorkOrderInfo");

            }

            return true;
        }

        /// <summary>
        /// 切换测试模式
        /// </summary>
        /// <returns></returns>
        public override bool Test()
        {
            // The shared connection comes from the user control through an "as" cast, which yields
            // null if it is not a WiFiComServer. The null check only happens further down, after
            // the reset call.
            wiFiComServer = BurnAuthorizeUc.ComServer as Calrebex.Module.ProtocolServer.WiFiCom.WiFiComServer;

            setContent(Function.GetThemeDictionarytostring("Lang_TestReady"), 0, EvriVan.Style.BackgroundColor.DarkOrangeColor);

            if (tokenInfo.result.ModuleModelChip.ToLower().Contains("ecr6600-ts2d"))
            {
                Function.ResetECR6600Model(wiFiComServer);
            }
            else
            {
                Function.ResetModel(wiFiComServer);
            }

            // wiFiAuthorizeBll is pointed at the same server, so its SwitchTestMode,
            // FirmwareFingerprint and BleTest calls use this connection.
            wiFiAuthorizeBll.wiFiComServer = wiFiComServer;

            // Everything after this point needs the port to start. If it does not start, the else
            // branch logs and shows "串口启动失败" and returns false.
            if (wiFiComServer != null && wiFiComServer.Start())
            {
                Stopwatch stopWatch = new Stopwatch();

                // Buffered input is cleared before the first request, so bytes left from the reset
                // are not read as its reply.
                wiFiComServer.ConnectEntity.ClearBuffer();

                //测试模式
                EnterTestModeRsp enterTestModeRsp = new EnterTestModeRsp();

                stopWatch.Start();

                // Entering test mode is recorded as a timed test item whether it passes or fails.
                // On failure the method returns at once, so none of the later checks run.
                if (!wiFiAuthorizeBll.SwitchTestMode(ref enterTestModeRsp, 120))
                {
                    TestItemRecord tiR = new TestItemRecord();
                    tiR.Item = "进入产测模式";
                    tiR.UsedTime = testtimestop(stopWatch, 1000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                    tiR.Result = TestItemResult.Fail;
                    record.ItemRecords.Add(tiR);

                    setContent(Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, EvriVan.Style.BackgroundColor.RedColor);
                    return false;
                }

                TestItemRecord tiSuccess = new TestItemRecord();
                tiSuccess.Item = "进入产测模式";
                tiSuccess.UsedTime = testtimestop(stopWatch, 1000, 10000, Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement"));
                tiSuccess.Result = TestItemResult.Successful;
                record.ItemRecords.Add(tiSuccess);

                setContent(Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccessfully"), -1, EvriVan.Style.BackgroundColor.DarkOrangeColor);

                // The firmware fingerprint is checked only when FirmwareCompare is enabled. A
                // mismatch records a failed item and ends the test.
                if (_setModel.FirmwareCompare)
                {
                    GetMasterFirmwareFingerRsp getMasterFirmwareFingerRsp = new GetMasterFirmwareFingerRsp();
                    stopWatch.Start();
                    if (!wiFiAuthorizeBll.FirmwareFingerprint(ref getMasterFirmwareFingerRsp, true))
                    {
                        TestItemRecord tiR = new TestItemRecord();
                        tiR.Item = "获取固件指纹";
                        tiR.UsedTime = testtimestop(stopWatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint"));
                        tiR.Result = TestItemResult.Fail;
                        // If the reply is null, the null-conditional parts give null, and C#
                        // string concatenation treats null as empty, so Data becomes "" rather
                        // than throwing.
                        tiR.Data = getMasterFirmwareFingerRsp?.MasterFirmwareName + getMasterFirmwareFingerRsp?.MasterFirmwareVer;
                        record.ItemRecords.Add(tiR);

                        setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed"), -1, EvriVan.Style.BackgroundColor.RedColor);
                        return false;
                    }

                    TestItemRecord tiSuccessFinger = new TestItemRecord();
                    tiSuccessFinger.Item = "获取固件指纹";
                    tiSuccessFinger.UsedTime = testtimestop(stopWatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint"));
                    tiSuccessFinger.Result = TestItemResult.Successful;
                    tiSuccessFinger.Data = getMasterFirmwareFingerRsp?.MasterFirmwareName + getMasterFirmwareFingerRsp?.MasterFirmwareVer;
                    record.ItemRecords.Add(tiSuccessFinger);

                    setContent(Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintFatchSuccessful"), 0.2, EvriVan.Style.BackgroundColor.DarkOrangeColor);

                }

                // GPIO and RF checks are handed off with a starting progress of 0.3 and the
                // test-mode reply. A false result ends Test with no item added here.
                if (!GPIOandRF(0.3, enterTestModeRsp))
                {
                    return false;
                }

                // The recorded BLE signal test runs only when it is configured and ShowOrderMsg is
                // true. An empty BleRssiTestName is sent as the SSID "none".
                if (_setModel.WiFiType_BleRSSI && tokenInfo.ShowOrderMsg)
                {
                    stopWatch.Start();
                    BleFunctionTestReq bleFunctionTestReq = new BleFunctionTestReq();
                    bleFunctionTestReq.Ssid = String.IsNullOrEmpty(_setModel.BleRssiTestName) ? "none" : _setModel.BleRssiTestName;
                    BleFunctionTestRsp bleFunctionTestRsp = new BleFunctionTestRsp();

                    if (!wiFiAuthorizeBll.BleTest(bleFunctionTestReq, ref bleFunctionTestRsp, _setModel.WiFiType_BleRSSIMinValue))
                    {
                        TestItemRecord tiR = new TestItemRecord();
                        tiR.Item = "WBle信号强度";
                        tiR.UsedTime = testtimestop(stopWatch, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest"));
                        tiR.Result = TestItemResult.Fail;
                        // On failure, testResult keeps the configured minimum. The measured value
                        // is stored only when the reply carries a non-empty Rssi, which is parsed
                        // as an integer.
                        testResult.Rssi_WBle.success = false;
                        testResult.Rssi_WBle.MinValue = _setModel.WiFiType_BleRSSIMinValue;
                        if (!String.IsNullOrEmpty(bleFunctionTestRsp?.Rssi))
                        {
                            testResult.Rssi_WBle.Value = Int32.Parse(bleFunctionTestRsp?.Rssi);
                            tiR.Data = bleFunctionTestRsp?.Rssi;
                        }
                        record.ItemRecords.Add(tiR);
                        setContent(Function.GetThemeDictionarytostring("Lang_11005") + "  " + bleFunctionTestReq.Ssid, -1, EvriVan.Style.BackgroundColor.RedColor);
                        return false;
                    }

                    // On success the item is filled in the same way as on failure, but it is added
                    // to the record only after the RSSI value has been copied.
                    TestItemRecord tiRelease = new TestItemRecord();
                    tiRelease.Item = "WBle信号强度";
                    tiRelease.UsedTime = testtimestop(stopWatch, 1000, 6000, "Ble " + Function.GetThemeDictionarytostring("Lang_RssiTest"));
                    tiRelease.Result = TestItemResult.Successful;
                    setContent(Function.GetThemeDictionarytostring("Lang_01005"), 0.6, EvriVan.Style.BackgroundColor.DarkOrangeColor);
                    testResult.Rssi_WBle.success = true;
                    testResult.Rssi_WBle.MinValue = _setModel.WiFiType_BleRSSIMinValue;
                    if (!String.IsNullOrEmpty(bleFunctionTestRsp?.Rssi))
                    {
                        testResult.Rssi_WBle.Value = Int32.Parse(bleFunctionTestRsp.Rssi);
                        tiRelease.Data = bleFunctionTestRsp?.Rssi;
                    }
                    record.ItemRecords.Add(tiRelease);
                }
                else if (!tokenInfo.ShowOrderMsg && !String.IsNullOrEmpty(_setModel.BleRssiTestName) && _setModel != null && _setModel.RssiTest)
                {
                    //防呆Ble判断
                    BleFunctionTestReq bleFunctionTestReq = new BleFunctionTestReq();
                    bleFunctionTestReq.Ssid = String.IsNullOrEmpty(_setModel.BleRssiTestName) ? "none" : _setModel.BleRssiTestName;
                    BleFunctionTestRsp bleFunctionTestRsp = new BleFunctionTestRsp();
                    // The threshold is fixed at -80 by writing it into _setModel. This overwrites
                    // the configured WiFiType_BleRSSIMinValue, so any later read of that setting
                    // sees -80.
                    _setModel.WiFiType_BleRSSIMinValue = -80;
                    if (!wiFiAuthorizeBll.BleTest(bleFunctionTestReq, ref bleFunctionTestRsp, _setModel.WiFiType_BleRSSIMinValue))
                    {
                        setContent(Function.GetThemeDictionarytostring("Lang_11005") + "  " + bleFunctionTestReq.Ssid, -1, EvriVan.Style.BackgroundColor.RedColor);
                        return false;
                    }
                    else
                    {
                        setContent(Function.GetThemeDictionarytostring("Lang_01005"), 0.6, EvriVan.Style.BackgroundColor.DarkOrangeColor);

                    }
                }

            }
            else
            {
                // This is reached when wiFiComServer is null or Start returns false. The failure
                // is logged through logInfo and shown in red.
                logInfo.Message = "串口启动失败";
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                setContent("串口启动失败", -1, EvriVan.Style.BackgroundColor.RedColor);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 模组烧录
        /// </summary>
        /// <returns></returns>
        public override bool PanelBurn()
        {
            // The same shared connection is taken again and handed to wiFiAuthorizeBll, so the
            // burn is independent of whether Test ran first.
            wiFiComServer = BurnAuthorizeUc.ComServer as Calrebex.Module.ProtocolServer.WiFiCom.WiFiComServer;

            wiFiAuthorizeBll.wiFiComServer = wiFiComServer;

            wiFiComServer?.ConnectEntity.ClearBuffer();
            string burn_Path = string.Empty;
            // Chips matching "bk7231n" burn FirmwareProductPath. "bk7231s" and every other chip
            // burn FirmwarePath.
            if (tokenInfo.result.ModuleModelChip.ToLower().Contains("bk7231s"))
            {
                burn_Path = tokenInfo.FirmwarePath;
            }
            else if (tokenInfo.result.ModuleModelChip.ToLower().Contains("bk7231n"))
            {
                burn_Path = tokenInfo.FirmwareProductPath;
            }
            else
            {
                burn_Path = tokenInfo.FirmwarePath;
            }
            return Do_download_Realtek2(burn_Path);
        }


        /// <summary>
        /// Runs the burn steps in a fixed order. UpgradeParameter2 switches the local port to the
        /// burn baud rate, so every later step depends on it having succeeded. Each failing step
        /// shows its own message and stops the sequence, and a final module reset is needed for
        /// success.
        /// </summary>
        public bool Do_download_Realtek2(String path)
        {

            if (!UpgradeParameter2(path))
            {
                setContent("配置升级参数失败", -1, EvriVan.Style.BackgroundColor.RedColor);
                return false;
            }

            StartupUpgradeRsp startupUpgradeRsp = new StartupUpgradeRsp();
            if (!StartUpgrade(ref startupUpgradeRsp))
            {
                setContent(Function.GetThemeDictionarytostring("Lang_11015"), -1, EvriVan.Style.BackgroundColor.RedColor);
                return false;
            }

            if (!Upgrade2(startupUpgradeRsp, path))
            {
                setContent(Function.GetThemeDictionarytostring("Lang_11016"), -1, EvriVan.Style.BackgroundColor.RedColor);
                return false;
            }

            if (!EndUpgrade())
            {
                setContent(Function.GetThemeDictionarytostring("Lang_11017"), -1, EvriVan.Style.BackgroundColor.RedColor);
                return false;
            }
            // Reset is sent only after EndUpgrade succeeds. A reset failure still makes the whole
            // burn fail.
            if (!wiFiAuthorizeBll.Reset())
            {
                setContent(Function.GetThemeDictionarytostring("Lang_11018"), -1, EvriVan.Style.BackgroundColor.RedColor);
                return false;
            }
            return true;
        }




        /// <summary>
        /// 发送升级参数
        /// </summary>
        /// <param name="path">固件路径</param>
        private bool UpgradeParameter2(String path)
        {
            byte[] content = new byte[10];
            // A return value of 0 from the file reader is treated as success. CRC32 and Size are
            // then taken from content as it stands after the read.
            if (Function.ReadFileToByteArray(path, ref content) == 0)
            {
                //CRC32
                int crc32 = EvriVan.Help.FileToCRC32.GetCRC32(content);
                UpgradeConfigParameterReq upgradeConfigParameterReq = new UpgradeConfigParameterReq();
                upgradeConfigParameterReq.Baud = int.Parse(_setModel.BurnBaudRate);
                upgradeConfigParameterReq.Crc32 = crc32;
                upgradeConfigParameterReq.Size = content.Length;
                // The module is told the burn baud rate, CRC and size. The call's result and reply
                // are not inspected; after a 500 ms pause the local port is switched to the same
                // baud rate. For example, BurnBaudRate "921600" puts both ends at 921600.
                wiFiComServer.UpgradeConfigParameter(upgradeConfigParameterReq, out _, 3, 300);
                Thread.Sleep(500);
                Calrebex.Model.ComPortParas comPortParas = new Calrebex.Model.ComPortParas() { BaudRate = int.Parse(_setModel.BurnBaudRate) };
                wiFiComServer.ConnectEntity.SetParas(comPortParas);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 升级
        /// </summary>
        /// <param name="startupUpgradeRsp"></param>
        /// <param name="path"></param>
        private bool Upgrade2(StartupUpgradeRsp startupUpgradeRsp, String path)
        {
            int packegebyte = 1024 * 4; //每包的字节数
            // The default packet is 4 KB. A reported PackSize above 4 scales it, so PackSize 8
            // gives 8192 bytes; null, or any value of 4 or less, keeps 4096.
            if (startupUpgradeRsp.PackSize != null && 4 < startupUpgradeRsp.PackSize)
            {
                packegebyte = (int)startupUpgradeRsp.PackSize * 1024;
            }

            byte[] content = new byte[2000000];
            Function.ReadFileToByteArray(path, ref content);
            // This is a ceiling division. For example, a 10000-byte file with 4096-byte packets
            // gives 10000/4096 = 2, and the remainder 1808 adds a third packet.
            int packetCount = Convert.ToInt32(content.Length / packegebyte);//分包数目
            packetCount = content.Length % packegebyte == 0 ? packetCount : packetCount + 1;

            for (int j = 1; j <= packetCount; j++)
            {
                // Every packet but the last is full size. The last one holds what is left: in the
                // example, 10000 - 2*4096 = 1808 bytes.
                byte[] packageContent = new byte[j == packetCount ? content.Length - (j - 1) * packegebyte : packegebyte];
                Array.Copy(content, (j - 1) * packegebyte, packageContent, 0, j == packetCount ? content.Length - (j - 1) * packegebyte : packegebyte);
                // The first packet is sent with different numeric arguments to Upgrade (500, 40)
                // than later packets (1000, 5), and it is shown with the erase message rather than
                // a percentage.
                if (j == 1)
                {
                    setContent(Function.GetThemeDictionarytostring("Lang_Erasure"), -1, EvriVan.Style.BackgroundColor.DarkOrangeColor);
                    Thread.Sleep(5);
                    //进入调试模式
                    if (wiFiComServer.Upgrade(packageContent, out var baseRsp, 500, 40))
                    {
                        // Upgrade returning true only means a reply arrived. Ret false in that
                        // reply is still a failure, with its own message, separate from the
                        // no-reply case.
                        if (!baseRsp.Ret)
                        {
                            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110163");
                            logInfo.Result = false;
                            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                            wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                            return false;

                        }
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110164");
                        logInfo.Result = false;
                        Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                        wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                        return false;

                    }
                }
                else
                {
                    // The text shows j/packetCount as a percentage, while the progress bar gets
                    // half that fraction. For example, packet 2 of 3 shows "66.67%" with progress
                    // 0.33.
                    setContent(Function.GetThemeDictionarytostring("Lang_Brun") + Math.Round(((double)j / (double)packetCount) * 100, 2).ToString() + "%", Math.Round(((double)j / (double)packetCount)  / 2,2), EvriVan.Style.BackgroundColor.DarkOrangeColor);

                    //进入调试模式
                    if (wiFiComServer.Upgrade(packageContent, out var baseRsp, 1000, 5))
                    {
                        if (!baseRsp.Ret)
                        {
                            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110161");
                            logInfo.Result = false;
                            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                            wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                            return false;

                        }
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110162");
                        logInfo.Result = false;
                        Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                        wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                        return false;
                    }
                }
                // Success is returned only after the last packet is accepted. An empty file gives
                // packetCount 0, the loop never runs, and the method returns false.
                if (j == packetCount)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 叠板检测
        /// </summary>
        /// <returns></returns>
        public override int GetStackedBoard(ref String msg)
        {
            // The result is 0 when the check passes and 1 when it fails. Both branches overwrite
            // the -1 start value, so -1 is never returned.
            int count = -1; ;
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            bool result = false;

            // In order mode the check uses Id, Sn and the module MAC. In token mode it uses only
            // Id and the MAC. The called function also fills msg, which is stored as the item's
            // data.
            if (tokenInfo.ShowOrderMsg)
            {
                result = Function.CheckStackedBoardInfo(Id, Sn, macFrommodule, ref msg);
            }
            else
            {
                result = Function.CheckStackedBoardInfo_Token(Id, macFrommodule, ref msg);
            }

            if (result)
            {
                count = 0;
                TestItemRecord tiSuccess = new TestItemRecord();
                tiSuccess.Item = "叠板检测";
                tiSuccess.UsedTime = testtimestop(stopWatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_CheckStackedBoard"));
                setContent(Function.GetThemeDictionarytostring("Lang_CheckStackedBoardSuccess"), 0.85, EvriVan.Style.BackgroundColor.DarkOrangeColor);
                tiSuccess.Result = TestItemResult.Successful;
                tiSuccess.Data = msg;
                record.ItemRecords.Add(tiSuccess);
            }
            else
            {
                // A failed check records a failed item and then shows a second red message telling
                // the line to stop. This second message replaces the first on screen.
                TestItemRecord tiR = new TestItemRecord();
                tiR.Item = "叠板检测";
                tiR.UsedTime = testtimestop(stopWatch, 1000, 3000, Function.GetThemeDictionarytostring("Lang_CheckStackedBoard"));
                setContent(Function.GetThemeDictionarytostring("Lang_CheckStackedBoardFail"), 0.85, EvriVan.Style.BackgroundColor.RedColor);
                tiR.Result = TestItemResult.Fail;
                tiR.Data = msg;
                record.ItemRecords.Add(tiR);
                count = 1;
                setContent("叠板风险,请停线处理", -1, EvriVan.Style.BackgroundColor.RedColor);
            }

            return count;
        }

        #region   加密芯片
        /// <summary>
        /// Performs a two-way authentication with the encryption chip. The chip's ID, randomA and
        /// authCode1 go to the cloud SecretAuth call with version "1.0", and the returned randomB
        /// and secureCode2 go back down to the chip. chipId is written only when every step
        /// succeeds.
        /// </summary>
        private bool EncryptChipAuth(Calrebex.Module.ProtocolServer.WiFiCom.WiFiComServer server, bool selectFirst, ref string chipId)
        {

            // A failed app selection is fatal only when selectFirst is true. Otherwise the method
            // carries on to chip initialization anyway.
            if (!(server.SelectEncryptChipApp(out var rspSelechip, 10, 300, 300) && rspSelechip.Ret))
            {
                if (selectFirst)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_SelectEncryptChipAppFail");
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                    return false;
                }
            }

            // Only the call's return value is checked here; its reply supplies the chip ID and the
            // random challenge values sent to the cloud.
            if (!server.EncryptChipInit(out var rspChipInit, 5, 300, 300))
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_EncryptChipInitFail");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                return false;
            }

            SecretAuthReqParas secretAuthReqData = new SecretAuthReqParas();
            secretAuthReqData.chipId = rspChipInit.selChipID;
            secretAuthReqData.randomA = rspChipInit.randomA;
            secretAuthReqData.secureCode1 = rspChipInit.authCode1;

            // A false success flag from the cloud service stops the handshake before anything is
            // sent back to the chip.
            var rspSecretAuth = CalrebexCloudIf.SecretAuth(secretAuthReqData, "1.0");

            if (!rspSecretAuth.success)
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_CallRemoteInterfaceFail");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                return false;
            }

            EncryptChipDownLinkAuthReq downLinkAuthReq =
                new EncryptChipDownLinkAuthReq();
            downLinkAuthReq.randomB = rspSecretAuth.result.randomB;
            downLinkAuthReq.authCode2 = rspSecretAuth.result.secureCode2;



            // Both the transport result and the chip's Ret flag must be true. Either one failing
            // gives the same downlink-authentication error.
            if (!server.EncryptChipDownLinkAuth(downLinkAuthReq, out var rspEncryptchip, 5, 300, 300) ||
                !rspEncryptchip.Ret)
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_DownLinkAuthFail");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
            // The ID returned is the one the chip reported during initialization, not a value from
            // the cloud reply.
            chipId = rspChipInit.selChipID;
            return true;
        }
        #endregion
    }
}
