/*
 * Drives one WiFi module through firmware burning and cloud authorization on a production line,
 * reporting each step through a progress callback and a shared log record. Burning takes one of
 * two paths chosen by the token's chip string. Chips containing "esp" run an external esptool
 * process on the released serial port. Other chips stream the firmware over the serial protocol in
 * a configure, start, chunks, end, reset sequence. Authorize enters test mode, reads the MAC, gets
 * a key from the cloud, writes and reads back the configuration, validates in the cloud and may
 * push a parameter file. Token and settings arrive as Messenger messages registered in the
 * constructor and must arrive before either entry point runs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Dynamic;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using EvriVan.Common;
using EvriVan.Help;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Style;
using EvriVan.UC;
using CalrebexCloudIfLib;
using Calrebex.Module;
using Calrebex.Module.ProtocolServer.WiFiCom;

namespace EvriVan.ModuleType.WiFi
{
    /// <summary>
    /// Implements the BurnAuthorize contract only for burning (Do_download), authorization
    /// (Authorize) and the stacked-board check, plus trivial CheckSn and GetErrorMsgInfo. The
    /// remaining station-related members throw NotSupportedException.
    /// </summary>
    public class WiFiBurnAuthorize : BurnAuthorize
    {
        /// <summary>
        /// The one log record reused by every step: each step overwrites Message and Result and
        /// then passes it to Log.SetInfo, so Type, Token, PortName and Sn stay as set in the
        /// constructor and the token message handler.
        /// </summary>
        private readonly LogBurnAuthorizeInfo logInfo;
        /// <summary>
        /// The UI control that owns the serial connection; every protocol step reads its
        /// wiFiComServer field, which Do_download and Authorize refresh from ComServer with an
        /// as-cast, leaving it null when ComServer is not a WiFiComServer.
        /// </summary>
        private readonly BurnAuthorizeShowUc BurnAuthorizeUc;
        /// <summary>
        /// Set only by the "WiFiTokenInfo" message; supplies firmware and config file paths, chip
        /// model, production id, country code and hotspot settings. Do_download and Authorize read
        /// it without a null check, so the message must have arrived first.
        /// </summary>
        private TokenInfoModel tokenInfo;
        /// <summary>
        /// Progress callback taking a display text, a progress value and a background color. Burn
        /// steps report 0 to 0.5 and authorization steps 0.5 to 0.99; failures pass -1 with the red
        /// color, though SwitchTestMode and SetMac also pass -1 with the orange color.
        /// </summary>
        readonly Action<string, double, Color> setContent;
        /// <summary>
        /// MAC read from the module during Authorize, kept so GetStackedBoard can pass it to the
        /// stacked-board check.
        /// </summary>
        private string macFrommodule { get; set; }

        public override SettingModel _setModel { get; set; }
        public override string PortName { get; set; }
        public override string Sn { get; set; }
        public override string Id { get; set; }
        public override IProductionTestLogAtopServiceModle testLog { get; set; }

        /// <summary>
        /// Station bookkeeping is not part of this WiFi flow; both accessors throw
        /// NotSupportedException.
        /// </summary>
        public override StationInfo CurStationInfo
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Stores the control and callback and subscribes to two Messenger tokens. The token
        /// handler copies PortName and Sn into logInfo at the moment the message arrives, so later
        /// changes to those properties reach the log only after the next token message.
        /// </summary>
        public WiFiBurnAuthorize(BurnAuthorizeShowUc _BurnAuthorizeUc, Action<string, double, Color> a)
        {
            BurnAuthorizeUc = _BurnAuthorizeUc;
            logInfo = new LogBurnAuthorizeInfo { Type = "WiFiBurnAuthorize" };
            Messenger.Default.Register<TokenInfoModel>( this, "WiFiTokenInfo", (TokenInfoModel msg) =>
            {
                tokenInfo = msg;
                logInfo.Token = tokenInfo.result.Id;
                logInfo.PortName = PortName;
                logInfo.Sn = Sn;
            }, false);
            // Settings arrive the same way; _setModel stays null until the first
            // "WiFiSettingModel" message, and most steps dereference it directly.
            Messenger.Default.Register<SettingModel>(this, "WiFiSettingModel", (SettingModel msg) => { _setModel = msg; }, false);
            setContent = a;
        }
        /// <summary>
        /// Returns an empty ErrorMsgInfoModel; this class reports errors through setContent and
        /// logInfo.
        /// </summary>
        public override ErrorMsgInfoModel GetErrorMsgInfo()
        {
            return new ErrorMsgInfoModel();
        }
        /// <summary>
        /// Always passes; no serial-number check is made here.
        /// </summary>
        public override bool CheckSn()
        {
            return true;
        }
        /// <summary>
        /// Burn entry point. PositionTest decides where the GPIO and RF tests run: when it is false
        /// they run here before burning, when true Authorize runs them after entering test mode. A
        /// chip string containing "esp" in any letter case takes the external-tool path; any other
        /// chip takes the serial-protocol path.
        /// </summary>
        public override bool Do_download()
        {
            BurnAuthorizeUc.wiFiComServer = BurnAuthorizeUc.ComServer as WiFiComServer;
            if (tokenInfo.result.ModuleModelChip.ToLower().Contains("esp"))
            {
                // Test mode and the GPIO/RF tests run on this path only when PositionTest is off;
                // the port is started only if it is not already open.
                if (!_setModel.PositionTest)
                {
                    Function.ResetModel(BurnAuthorizeUc.wiFiComServer);
                    if (!(BurnAuthorizeUc.wiFiComServer is null))
                        if (!BurnAuthorizeUc.wiFiComServer.ConnectEntity.IsOpen)
                            BurnAuthorizeUc.wiFiComServer.Start();
                    var rsp = new EnterTestModeRsp();
                    if (!SwitchTestMode(ref rsp)) return false;
                    if (!GPIOandRF(0)) return false;
                }
                // After the optional tests the module is reset with ResetModel2 and the connection
                // is stopped, which releases the serial port before the external tool opens the
                // same PortName.
                Thread.Sleep(100);
                Function.ResetModel2(BurnAuthorizeUc.wiFiComServer);
                if (!(BurnAuthorizeUc.wiFiComServer is null))
                    if (BurnAuthorizeUc.wiFiComServer.ConnectEntity.IsOpen)
                        BurnAuthorizeUc.wiFiComServer.Stop();
                setContent.Invoke("准备烧录", 0, BackgroundColor.DarkOrangeColor);
                // Do_download_task runs esptool as a separate process and reads its output for
                // progress.
                return Do_download_task();
            }
            else
            {
                // Serial-protocol path: reset, flush stale bytes, then enter test mode, which this
                // path requires regardless of PositionTest; a failure here aborts before any
                // firmware is sent.
                setContent.Invoke("准备进入产测模式", 0, BackgroundColor.DarkOrangeColor);
                Function.ResetModel(BurnAuthorizeUc.wiFiComServer);
                BurnAuthorizeUc.wiFiComServer?.ConnectEntity.ClearBuffer();
                var rsp = new EnterTestModeRsp();
                if (!SwitchTestMode(ref rsp)) return false;
                // When PositionTest is off, test mode is requested a second time before the
                // GPIO/RF tests, reusing the same rsp.
                if (!_setModel.PositionTest)
                {
                    if (!SwitchTestMode(ref rsp)) return false;
                    if (!GPIOandRF(0)) return false;
                }
                setContent.Invoke("准备烧录", 0, BackgroundColor.DarkOrangeColor);
                return Do_download_Realtek();
            }
        }
        /// <summary>
        /// Runs the five download stages in a fixed order, each building on the previous one:
        /// configure size, CRC and baud, start, send chunks, end, reset. The first failing stage
        /// shows its message in red and stops the chain, so later stages are never attempted.
        /// </summary>
        public bool Do_download_Realtek()
        {
            if (!UpgradeParameter())
            {
                setContent.Invoke("配置升级参数失败", -1, BackgroundColor.RedColor);
                return false;
            }
            if (!StartUpgrade())
            {
                setContent.Invoke("开始升级失败", -1, BackgroundColor.RedColor);
                return false;
            }
            if (!Upgrade())
            {
                setContent.Invoke("升级中失败", -1, BackgroundColor.RedColor);
                return false;
            }
            if (!EndUpgrade())
            {
                setContent.Invoke("升级结束失败", -1, BackgroundColor.RedColor);
                return false;
            }
            if (!Reset())
            {
                setContent.Invoke("复位失败", -1, BackgroundColor.RedColor);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads the firmware into buffer, where a non-zero return from ReadFileToByteArray means
        /// failure, then computes its CRC32 and sends size, CRC and burn baud rate to the module.
        /// Size is buffer.Length after the read, so it reflects whatever array the read leaves
        /// behind. The reply from UpgradeConfigParameter is not examined; this method fails only on
        /// the file read.
        /// </summary>
        private bool UpgradeParameter()
        {
            byte[] buffer = new byte[10];
            int num = Function.ReadFileToByteArray(tokenInfo.FirmwarePath, ref buffer);
            if (num != 0) return false;
            int crc32 = FileToCRC32.GetCRC32(buffer);
            // An empty BurnBaudRate defaults to 230400 and is written back to _setModel, so both
            // int.Parse calls below and any later reader see the same value; int.Parse throws on a
            // non-numeric setting.
            if (string.IsNullOrEmpty(_setModel.BurnBaudRate))
            {
                _setModel.BurnBaudRate = "230400";
            }
            var req = new UpgradeConfigParameterReq
            {
                Baud = int.Parse(_setModel.BurnBaudRate),
                Crc32 = crc32,
                Size = buffer.Length,
            };
            BaseRsp rsp;
            BurnAuthorizeUc.wiFiComServer.UpgradeConfigParameter(req, out rsp, 3, 300);
            // The module is told the new rate first; after a 500 ms pause the host port is
            // switched to the same rate, so both ends use the burn baud from StartUpgrade on.
            System.Threading.Thread.Sleep(500);
            Calrebex.Model.ComPortParas comPortParas1 = new Calrebex.Model.ComPortParas { BaudRate = int.Parse(_setModel.BurnBaudRate) };
            BurnAuthorizeUc.wiFiComServer.ConnectEntity.SetParas(comPortParas1);
            BurnAuthorizeUc.wiFiComServer.ConnectEntity.GetParas();
            return true;
        }
        /// <summary>
        /// Clears the receive buffer, then sends the start request. Because the result is a bool?,
        /// only an explicit true counts as a reply; false or null fails, and so does a reply whose
        /// Ret is false.
        /// </summary>
        private bool StartUpgrade()
        {
            BurnAuthorizeUc.wiFiComServer.ConnectEntity.ClearBuffer();
            bool? isOk = BurnAuthorizeUc.wiFiComServer.StartupUpgrade(out StartupUpgradeRsp rsp, 3, 300);
            if (isOk == true)
            {
                if (rsp.Ret)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the firmware in 4096-byte chunks; sum is length / 4096 + 1 and the last chunk
        /// takes the remainder. Example: a 10000-byte file gives sum = 3, chunks of 4096, 4096 and
        /// 1808 bytes, progress texts 33.33%, 66.67% and 100%, and progress values 0.17, 0.33 and
        /// 0.5, so burning fills the first half of the bar.
        /// </summary>
        private bool Upgrade()
        {
            int onesize = 4096;
            // The 2,000,000-byte array is passed by ref to the read; the chunking then uses
            // bufferreal.Length, so the length that counts is the one the read leaves.
            byte[] bufferreal = new byte[2000000];
            Function.ReadFileToByteArray(tokenInfo.FirmwarePath, ref bufferreal);
            int sum = Convert.ToInt32(bufferreal.Length / onesize + 1);
            for (int i = 1; i <= sum; i++)
            {
                byte[] buffer = new byte[i == sum ? bufferreal.Length - ((i - 1) * onesize) : onesize];
                Array.Copy(bufferreal, (i - 1) * onesize, buffer, 0, i == sum ? bufferreal.Length - ((i - 1) * onesize) : onesize);
                // Each chunk starts on an empty receive buffer, so a late reply to the previous
                // chunk is not taken as this chunk's answer.
                BurnAuthorizeUc.wiFiComServer.ConnectEntity.ClearBuffer();
                setContent.Invoke("烧录" + Math.Round(i * 1.0 / sum * 100, 2) + "%", Math.Round(i * 1.0 / sum / 2, 2), BackgroundColor.DarkOrangeColor);
                // The first chunk is sent with the numeric arguments 400 and 20, every later one
                // with 50 and 1. Otherwise the two branches handle the reply identically: no reply
                // or Ret false stops the transfer.
                if (i == 1)
                {
                    bool IsOk = BurnAuthorizeUc.wiFiComServer.Upgrade(buffer, out BaseRsp upgradeRsp, 400, 20);
                    if (IsOk)
                    {
                        if (upgradeRsp.Ret == false)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    bool IsOk = BurnAuthorizeUc.wiFiComServer.Upgrade(buffer, out BaseRsp upgradeRsp, 50, 1);
                    if (IsOk)
                    {
                        if (upgradeRsp.Ret == false)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                // Success is returned as soon as the last chunk is acknowledged.
                if (i == sum)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Asks the module to finish the upgrade; on Ret true it waits 500 ms before returning, so
        /// Reset is not sent immediately afterwards. A missing reply or Ret false fails.
        /// </summary>
        private bool EndUpgrade()
        {
            bool IsOk = BurnAuthorizeUc.wiFiComServer.EndUpgrade(out BaseRsp upgradeRsp, 3, 300);
            if (IsOk)
            {
                if (upgradeRsp.Ret)
                {
                    Thread.Sleep(500);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the external esptool with redirected streams and no window. Example: PortName COM3,
        /// the default baud and a path containing "QIO" give --port COM3 -b 230400 write_flash
        /// --flash_mode qio --flash_size keep 0x0 "path". The method blocks while reading stdout
        /// line by line and returns as soon as progress reaches 100 or a fatal error line appears.
        /// </summary>
        public bool Do_download_task()
        {
            string burnMode = string.Empty;
            Process p = new Process();
            p.StartInfo.FileName = "tools\\efrxx\\esptool.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            if (string.IsNullOrEmpty(_setModel.BurnBaudRate))
            {
                _setModel.BurnBaudRate = "230400";
            }
            // Flash mode comes from the firmware path alone, matched case-sensitively. "DOUT" is
            // checked first, so a path containing both uses dout; a path with neither fails before
            // the process starts.
            if (tokenInfo.FirmwarePath.Contains("DOUT"))
            {
                burnMode = $"--flash_mode dout";
            }
            else if (tokenInfo.FirmwarePath.Contains("QIO"))
            {
                burnMode = $"--flash_mode qio";
            }
            else
            {
                setContent.Invoke("不支持烧录固件的格式", -1, BackgroundColor.RedColor);
                return false;
            }
            string cmd = $"--port {PortName} -b {_setModel.BurnBaudRate} write_flash {burnMode} --flash_size keep 0x0 \"{tokenInfo.FirmwarePath}\"";
            p.StartInfo.Arguments = cmd;
            p.Start();
            // Standard error is read asynchronously with no handler attached, so its output is
            // drained without being examined; only stdout decides the result.
            p.BeginErrorReadLine();
            int index = 0;
            setContent.Invoke("启动烧录", 0, BackgroundColor.DarkOrangeColor);
            try
            {
                while (true)
                {
                    if (p.StandardOutput.EndOfStream)
                        break;
                    // Every stdout line is logged. Lines with index 0 to 15 are only logged; from
                    // the 17th line on, "Writing" lines are parsed for a percentage and "A fatal
                    // error" lines end the run as a failure.
                    string currentLine = p.StandardOutput.ReadLine();
                    logInfo.Message = "烧录" + currentLine;
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    //跳过串口判断
                    if (index > 15)
                    {
                        if (currentLine?.Contains("Writing") == true)
                        {
                            // Function.Get_num takes the number from the line, and the percentage
                            // maps to progress through division by 200: 50 gives 0.25 and 100
                            // gives 0.5, matching the half-bar range of the serial path. Only an
                            // exact 100 counts as success.
                            int currentValue = Function.Get_num(currentLine);
                            setContent.Invoke("烧录" + currentValue + "%", currentValue / 200.0, BackgroundColor.DarkOrangeColor);
                            if (currentValue == 100)
                            {
                                setContent.Invoke("烧录成功", 0.5, BackgroundColor.DarkOrangeColor);
                                logInfo.Message = "烧录成功";
                                logInfo.Result = true;
                                Log.Log.SetInfo(logInfo);
                                Thread.Sleep(100);
                                return true;
                            }
                        }
                        else if (currentLine?.Contains("A fatal error") == true)
                        {
                            setContent.Invoke("烧录失败", -1, BackgroundColor.RedColor);
                            logInfo.Message = "烧录失败" + currentLine;
                            logInfo.Result = false;
                            Log.Log.SetInfo(logInfo);
                            return false;
                        }
                    }
                    Thread.Sleep(5);
                    index++;
                }
                // Reached when stdout ends without a 100 percent line or a fatal error line; this
                // is treated as a failure.
                setContent.Invoke("烧录失败", -1, BackgroundColor.RedColor);
                logInfo.Message = "烧录失败";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                return false;
            }
            catch (Exception ex)
            {
                // Exceptions while reading are logged as a plain string and return false; the
                // finally block closes the Process object on every exit path, including the early
                // returns.
                Log.Log.SetInfo($"烧录乐鑫：{ex.Message}");
                return false;
            }
            finally
            {
                p.Close();
            }
        }
        /// <summary>
        /// Runs the optional GPIO test and then the optional WiFi RSSI test, each controlled by a
        /// _setModel flag and each skipped when _setModel is null. Success reports progressValue
        /// after GPIO and progressValue + 0.05 after WiFi; Authorize passes 0.6, giving 0.6 and
        /// 0.65. Returns true when neither test is enabled.
        /// </summary>
        private bool GPIOandRF(double progressValue)
        {
            if (!(_setModel is null) && _setModel.GpioTest)
            {
                if (!GPIOTest())
                {
                    setContent.Invoke("GPIO测试失败", -1, BackgroundColor.RedColor);
                    return false;
                }
                setContent.Invoke("GPIO测试成功", progressValue, BackgroundColor.DarkOrangeColor);
            }
            // req is built before the RssiTest check using the null-conditional form; when
            // _setModel is null, Ssid is null and the method returns true just below.
            var req = new WifiFunctionTestReq
            {
                Ssid = _setModel?.RssiTestName,
            };
            var rsp = new WifiFunctionTestRsp();
            if (_setModel is null || !_setModel.RssiTest)
            {
                return true;
            }
            if (!WiFiTest(req, rsp))
            {
                setContent.Invoke("WiFi测试失败", -1, BackgroundColor.RedColor);
                return false;
            }
            setContent.Invoke("WiFi测试成功", progressValue + 0.05, BackgroundColor.DarkOrangeColor);
            return true;
        }
        /// <summary>
        /// Authorization entry point; any failure returns false with a red message. Order: open the
        /// port, enter test mode, optional GPIO/RF, read MAC and MUID, optional stacked-board
        /// check, cloud registration, MAC write for protocol 3, config write, optional country
        /// code, reset and re-enter test mode, read back config, country code and MAC, cloud
        /// validation, optional parameter-file push. Any exception is logged with its full text and
        /// returns false.
        /// </summary>
        public override bool Authorize(ref string ErrorMsg)
        {
            try
            {
                BurnAuthorizeUc.wiFiComServer = BurnAuthorizeUc.ComServer as WiFiComServer;
                setContent.Invoke("准备授权", 0.5, BackgroundColor.DarkOrangeColor);
                Function.ResetModel(BurnAuthorizeUc.wiFiComServer);
                // Start is called only after the null check; a null server or a failed Start takes
                // the else branch and reports a port start failure.
                if (!(BurnAuthorizeUc.wiFiComServer is null) && BurnAuthorizeUc.wiFiComServer.Start())
                {
                    BurnAuthorizeUc.wiFiComServer.ConnectEntity.ClearBuffer();

                    var enterTestModeRsp = new EnterTestModeRsp();
                    if (!SwitchTestMode(ref enterTestModeRsp))
                    {
                        setContent.Invoke("进入产测模式失败", -1, BackgroundColor.RedColor);
                        return false;
                    }
                    setContent.Invoke("进入产测模式成功", 0.52, BackgroundColor.DarkOrangeColor);
                    // With PositionTest on, the GPIO/RF tests run here rather than in Do_download.
                    if (_setModel.PositionTest)
                    {
                        if (!GPIOandRF(0.6)) return false;
                    }
                    var getMacAndMuidRsp = new GetMacAndMuidRsp();
                    if (!GetMacAndMuid(ref getMacAndMuidRsp))
                    {
                        setContent.Invoke("获取Mac失败", -1, BackgroundColor.RedColor);
                        return false;
                    }
                    // Kept for GetStackedBoard, which runs next when the token's ShowOrderMsg is
                    // set. Any non-zero result from it, where 1 means a stacked-board risk, stops
                    // authorization and shows the returned message.
                    macFrommodule = getMacAndMuidRsp.Mac;
                    setContent.Invoke("获取Mac成功", 0.65, BackgroundColor.DarkOrangeColor);
                    string message = "";
                    if (tokenInfo.ShowOrderMsg)
                    {
                        if (GetStackedBoard(ref message) != 0)
                        {
                            setContent.Invoke($"叠板!!!{message}", -1, BackgroundColor.RedColor);
                            return false;
                        }
                    }
                    // Register fills rspParas from the cloud reply; its accessKey, id and mac feed
                    // the writes that follow.
                    var rspParas = new AuthRspParas();
                    if (!Register(getMacAndMuidRsp, enterTestModeRsp, ref rspParas)) return false;
                    // Only protocol version 3 writes a MAC back: the MAC carried in the authorize
                    // reply, which Register requested with the MAC the cloud returned from GetMac.
                    if (enterTestModeRsp.ProtocolVersion == 3)
                    {
                        var setMasterMacReq = new SetMasterMacReq
                        {
                            Mac = rspParas.result.mac
                        };
                        if (!SetMac(setMasterMacReq))
                        {
                            setContent.Invoke("写入MAC失败", -1, BackgroundColor.RedColor);
                            return false;
                        }
                        setContent.Invoke("写入MAC成功", -1, BackgroundColor.DarkOrangeColor);
                    }
                    if (!SetConfig(enterTestModeRsp, rspParas))
                    {
                        setContent.Invoke("写入配置信息失败", -1, BackgroundColor.RedColor);
                        return false;
                    }
                    setContent.Invoke("写入配置信息成功", 0.75, BackgroundColor.DarkOrangeColor);

                    // The country-code step is skipped entirely when the token has no country
                    // code; the same test guards the read-back further down.
                    var setCountryCodeReq = new SetCountryCodeReq()
                    {
                        Country = tokenInfo.result.CountryCode
                    };
                    if (!string.IsNullOrEmpty(setCountryCodeReq.Country))
                    {
                        if (!SetCountryCode(setCountryCodeReq))
                        {
                            setContent.Invoke("写入国家码失败", -1, BackgroundColor.RedColor);
                            return false;
                        }
                        setContent.Invoke("写入国家码成功", 0.78, BackgroundColor.DarkOrangeColor);
                    }
                    // After the writes the module is reset and put back into test mode, so the
                    // values read below come from the module after the reset rather than from what
                    // was just sent. This second SwitchTestMode reuses enterTestModeRsp, so its
                    // ProtocolVersion is the one CloudCheck sees.
                    Function.ResetModel(BurnAuthorizeUc.wiFiComServer);
                    if (!SwitchTestMode(ref enterTestModeRsp)) return false;
                    var configInfoRsp = new ConfigInfoReqAndRsp();
                    if (!GetConfig(ref configInfoRsp))
                    {
                        setContent.Invoke("读取配置失败", -1, BackgroundColor.RedColor);
                        return false;
                    }
                    setContent.Invoke("读取配置成功", 0.85, BackgroundColor.DarkOrangeColor);

                    if (!string.IsNullOrEmpty(setCountryCodeReq.Country))
                    {
                        if (!GetCountryCode())
                        {
                            setContent.Invoke("读取国家码失败", -1, BackgroundColor.RedColor);
                            return false;
                        }
                        setContent.Invoke("读取国家码成功", 0.9, BackgroundColor.DarkOrangeColor);
                    }
                    // The MAC is read again after the reset; CloudCheck uses this second reply for
                    // its hid and mac.
                    if (!GetMacAndMuid(ref getMacAndMuidRsp))
                    {
                        setContent.Invoke("获取Mac失败", -1, BackgroundColor.RedColor);
                        return false;
                    }

                    setContent.Invoke("获取Mac成功", 0.92, BackgroundColor.DarkOrangeColor);

                    if (!CloudCheck(enterTestModeRsp, configInfoRsp, getMacAndMuidRsp)) return false;

                    if (!PushConfig()) return false;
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
            catch (Exception e)
            {
                logInfo.Message = $"授权异常：{e.Message}" + $" 具体信息" + e;
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                setContent.Invoke("授权异常", -1, BackgroundColor.RedColor);
                return false;
            }
        }

        #region  授权各个步骤
        /// <summary>
        /// Tries up to 60 times, and only a missing reply leads to another attempt. The first reply
        /// decides: protocol version 0 or anything above 4 fails at once, and 1 to 4 succeed. Only
        /// version 1 writes a log entry, and version 4 shows no message. The version left in rsp
        /// later selects the v1 or v2 path in Register, SetConfig and CloudCheck.
        /// </summary>
        private bool SwitchTestMode(ref EnterTestModeRsp rsp)
        {
            for (int i = 0; i < 60; i++)
            {
                bool isOk = BurnAuthorizeUc.wiFiComServer.SwitchTestMode(out rsp, 10, 6);
                if (isOk)
                {
                    switch (rsp.ProtocolVersion)
                    {
                        case 0:
                            return false;
                        case 1:
                            setContent.Invoke("进入产测模式", -1, BackgroundColor.DarkOrangeColor);
                            logInfo.Message = "进入产测模式";
                            logInfo.Result = true;
                            Log.Log.SetInfo(logInfo);
                            return true;
                        case 2:
                            setContent.Invoke("进入产测模式", -1, BackgroundColor.DarkOrangeColor);
                            return true;
                        case 3:
                            setContent.Invoke("进入产测模式", -1, BackgroundColor.DarkOrangeColor);
                            return true;
                        case 4:
                            return true;
                        default:
                            return false;
                    }
                }
            }
            setContent.Invoke("进入产测模式失败", -1, BackgroundColor.RedColor);
            logInfo.Message = "进入产测模式失败,发送信息固件无返回";
            logInfo.Result = false;
            Log.Log.SetInfo(logInfo);
            return false;
        }
        /// <summary>
        /// Retries the fingerprint request up to three times on a missing reply. A reply with Ret
        /// true passes only when neither name nor version is empty and both equal the token's
        /// Fingerprint and FirmwareVersion. With the null-conditional access, a null token makes
        /// the comparison fail. The reply is kept only in the local parameter.
        /// </summary>
        private bool FirmwareFingerprint(GetMasterFirmwareFingerRsp rsp)
        {
            BurnAuthorizeUc.wiFiComServer.ConnectEntity.ClearBuffer();
            for (int i = 0; i < 3; i++)
            {
                bool isOk = BurnAuthorizeUc.wiFiComServer.FirmwareFingerprint(out rsp, 3, 300);
                if (isOk)
                {
                    if (rsp.Ret)
                    {
                        if (string.IsNullOrEmpty(rsp.MasterFirmwareName) || string.IsNullOrEmpty(rsp.MasterFirmwareVer))
                        {
                            setContent.Invoke("固件指纹匹配失败", -1, BackgroundColor.RedColor);
                            logInfo.Message = "获取固件指纹失败：获取到固件名或固件版本为空";
                            logInfo.Result = false;
                            Log.Log.SetInfo(logInfo);
                            return false;
                        }
                        else
                        {
                            if (rsp.MasterFirmwareName != tokenInfo?.result?.Fingerprint || rsp.MasterFirmwareVer != tokenInfo?.result?.FirmwareVersion)
                            {
                                setContent.Invoke("固件指纹匹配失败", -1, BackgroundColor.RedColor);
                                logInfo.Message = "固件指纹校验失败：固件名称不匹配或者固件版本不匹配";
                                logInfo.Result = false;
                                Log.Log.SetInfo(logInfo);
                                return false;
                            }
                            else
                            {
                                setContent.Invoke("固件指纹匹配成功", 0.55, BackgroundColor.DarkOrangeColor);
                                logInfo.Message = "固件指纹匹配成功";
                                logInfo.Result = true;
                                Log.Log.SetInfo(logInfo);
                                return true;
                            }
                        }
                    }
                    else
                    {
                        setContent.Invoke("固件指纹匹配失败", -1, BackgroundColor.RedColor);
                        logInfo.Message = "固件指纹匹配失败:固件返回错误";
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        return false;
                    }
                }
            }
            setContent.Invoke("固件指纹匹配失败", -1, BackgroundColor.RedColor);
            logInfo.Message = "固件指纹匹配失败:串口返回错误信息";
            logInfo.Result = false;
            Log.Log.SetInfo(logInfo);
            return false;
        }
        /// <summary>
        /// One attempt; passes only on a reply with Ret true. The caller shows the on-screen
        /// message, and this method only logs.
        /// </summary>
        private bool GPIOTest()
        {
            BurnAuthorizeUc.wiFiComServer.ConnectEntity.ClearBuffer();
            bool isOk = BurnAuthorizeUc.wiFiComServer.TestGpio(out BaseRsp GPIORsp, 30, 30);
            if (isOk)
            {
                if (GPIORsp.Ret)
                {
                    logInfo.Message = "GPIO测试成功";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                else
                {
                    logInfo.Message = "GPIO测试失败:固件返回错误";
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    return false;
                }
            }
            else
            {
                logInfo.Message = "GPIO测试失败:串口返回错误信息";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                return false;
            }
        }
        /// <summary>
        /// Returns true without contacting the module when RssiTest is off. Otherwise it makes up
        /// to four attempts, retried only on a missing reply. A reply passes when Ret is true and
        /// the parsed Rssi is at least RssiMinValue: -55 against a minimum of -70 passes, while -80
        /// fails. int.Parse throws on a non-numeric Rssi.
        /// </summary>
        private bool WiFiTest(WifiFunctionTestReq req, WifiFunctionTestRsp rsp)
        {
            BurnAuthorizeUc.wiFiComServer.ConnectEntity.ClearBuffer();
            if (!_setModel.RssiTest)
            {
                return true;
            }
            for (int i = 0; i < 4; i++)
            {
                bool isOk = BurnAuthorizeUc.wiFiComServer.WifiFunctionTest(req, out rsp, 150, 10);
                if (isOk)
                {
                    if (rsp.Ret)
                    {
                        if (int.Parse(rsp.Rssi) >= _setModel.RssiMinValue)
                        {
                            logInfo.Message = "WiFi测试成功";
                            logInfo.Result = true;
                            Log.Log.SetInfo(logInfo);
                            return true;
                        }
                        else
                        {
                            logInfo.Message = $"WiFi测试失败:返回值不在范围,RSSI:{rsp.Rssi}";
                            logInfo.Result = false;
                            Log.Log.SetInfo(logInfo);
                            return false;
                        }
                    }
                    else
                    {
                        logInfo.Message = "WiFi测试失败:固件返回错误";
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        return false;
                    }
                }
            }
            setContent.Invoke("WiFi测试失败", -1, BackgroundColor.RedColor);
            logInfo.Message = "WiFi测试失败:固件无返回信息";
            logInfo.Result = false;
            Log.Log.SetInfo(logInfo);
            return false;
        }
        /// <summary>
        /// Single attempt; the reply is written through ref, so callers keep Mac and Muid for
        /// Register, CloudCheck and macFrommodule.
        /// </summary>
        private bool GetMacAndMuid(ref GetMacAndMuidRsp rsp)
        {
            BurnAuthorizeUc.wiFiComServer.ConnectEntity.ClearBuffer();
            bool isOk = BurnAuthorizeUc.wiFiComServer.GetMacAndMuid(out rsp, 100, 30);
            if (isOk)
            {
                if (rsp.Ret)
                {
                    logInfo.Message = "获取Mac成功:" + rsp.Mac;
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                else
                {
                    logInfo.Message = "获取Mac失败:固件返回错误";
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    return false;
                }
            }
            else
            {
                logInfo.Message = "获取Mac失败:固件无返回信息";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                return false;
            }
        }
        /// <summary>
        /// Gets the access key from the cloud. Versions below 3 use the v1 Authorize call with id =
        /// ProductionId + module MAC, so ProductionId "P1" and MAC "A1B2" give "P1A1B2". Version 3
        /// first asks the cloud for a MAC through GetMac, while version 4 and above use the
        /// module's MAC directly; both then call AuthorizeV2 with that MAC as hid and mac. A null
        /// reply is reported as an unreachable server.
        /// </summary>
        private bool Register(GetMacAndMuidRsp getMacRsp, EnterTestModeRsp enterTestModeRsp, ref AuthRspParas rspParas)
        {
            if (enterTestModeRsp.ProtocolVersion < 3)
            {
                var authReq = new AuthReqParas
                {
                    id = tokenInfo.result.ProductionId + getMacRsp.Mac,
                    tokenId = tokenInfo.result.Id,
                    type = "wifi",
                    mac = getMacRsp.Mac,
                    muid = getMacRsp.Muid,
                    sn = Sn,
                    sftVersion = SoftwareInfo.SftVersion,
                };
                rspParas = CalrebexCloudIfLib.CalrebexCloudIf.Authorize(authReq,"1.0");
                if (rspParas is null)
                {
                    setContent.Invoke("请检查网络", -1, BackgroundColor.RedColor);
                    logInfo.Message = "请检查网络:访问超时,服务器无法访问!";
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    return false;
                }
                if (rspParas.success)
                {
                    setContent.Invoke("获取key成功", 0.7, BackgroundColor.DarkOrangeColor);
                    logInfo.Message = "获取key成功";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                else
                {
                    setContent.Invoke("获取key失败", -1, BackgroundColor.RedColor);
                    logInfo.Message = "获取key失败" + rspParas.errorMsg;
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    return false;
                }
            }
            else if (enterTestModeRsp.ProtocolVersion >= 3)
            {
                var getMacPs = new GetMACRspParas();
                if (enterTestModeRsp.ProtocolVersion == 3)
                {
                    getMacPs = CalrebexCloudIfLib.CalrebexCloudIf.GetMac(new GetMACReqParas()
                    {
                        tokenId = tokenInfo.result.Id,
                        type = "wifi",
                        mac = getMacRsp.Mac,
                        sftVersion = SoftwareInfo.SftVersion,
                    },"1.0");
                    if (getMacPs is null)
                    {
                        setContent.Invoke("请检查网络", -1, BackgroundColor.RedColor);
                        logInfo.Message = "请检查网络:访问超时,服务器无法访问!";
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        return false;
                    }
                    if (getMacPs.success)
                    {
                        // Both outcomes continue; the comparison only chooses the log text, which
                        // tells a newly assigned MAC from one the module already holds.
                        if (getMacPs.result.mac != getMacRsp.Mac)
                        {
                            setContent.Invoke("获取mac成功", 0.69, BackgroundColor.DarkOrangeColor);
                            logInfo.Message = "获取新分配的mac成功!";
                            logInfo.Result = false;
                            Log.Log.SetInfo(logInfo);
                        }
                        else
                        {
                            setContent.Invoke("获取mac成功", 0.69, BackgroundColor.DarkOrangeColor);
                            logInfo.Message = "固件已存在有效mac!";
                            logInfo.Result = false;
                            Log.Log.SetInfo(logInfo);
                        }
                    }
                    else
                    {
                        setContent.Invoke("云端获取MAC失败", -1, BackgroundColor.RedColor);
                        logInfo.Message = "云端获取MAC失败" + getMacPs.errorMsg;
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        return false;
                    }
                }
                else
                {
                    // For protocol 4 and above the module's own MAC is used without a cloud
                    // lookup.
                    getMacPs.result.mac = getMacRsp.Mac;
                }
                AuthReqParasV2 authReq = new AuthReqParasV2
                {
                    hid = getMacPs.result.mac,
                    tokenId = tokenInfo.result.Id,
                    type = "wifi",
                    macPrefix = string.Empty,
                    mac = getMacPs.result.mac,
                    sn = Sn,
                    sftVersion = SoftwareInfo.SftVersion,
                };
                rspParas = CalrebexCloudIfLib.CalrebexCloudIf.AuthorizeV2(authReq,"2.0");
                if (rspParas is null)
                {
                    setContent.Invoke("请检查网络", -1, BackgroundColor.RedColor);
                    logInfo.Message = "请检查网络:访问超时,服务器无法访问!";
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    return false;
                }
                if (rspParas.success)
                {
                    setContent.Invoke("获取key成功", 0.7, BackgroundColor.DarkOrangeColor);
                    logInfo.Message = "获取key成功";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                else
                {
                    setContent.Invoke("获取key失败", -1, BackgroundColor.RedColor);
                    logInfo.Message = "获取key失败" + rspParas.errorMsg;
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    return false;
                }
            }
            else
            {
                setContent.Invoke("模块类型无法授权", -1, BackgroundColor.RedColor);
                logInfo.Message = "模块类型无法授权" + rspParas.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                return false;
            }
        }
        /// <summary>
        /// Single attempt; Ret false or no reply fails, and the caller shows the on-screen message.
        /// </summary>
        private bool SetMac(SetMasterMacReq masterMacReq)
        {
            BurnAuthorizeUc.wiFiComServer.ConnectEntity.ClearBuffer();
            bool isOk = BurnAuthorizeUc.wiFiComServer.SetMasterMac(masterMacReq, out BaseRsp AuthBaseRsp, 30, 30);
            if (isOk)
            {
                if (AuthBaseRsp.Ret)
                {
                    logInfo.Message = "写入MAC成功";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                else
                {
                    logInfo.Message = "写入MAC失败,固件返回失败";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return false;
                }
            }
            else
            {
                logInfo.Message = "写入MAC失败,固件无返回";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                return false;
            }
        }
        /// <summary>
        /// Builds the config payload as a dynamic object whose fields depend on the protocol
        /// version. Below 3 it carries the production index; from 3 on it carries the uuid from the
        /// authorize reply. auzkey and prod_test are always set. With a token hotspot name, that
        /// SSID is sent and the password only if it is non-empty; without one, a fixed default SSID
        /// is sent with no password.
        /// </summary>
        private bool SetConfig(EnterTestModeRsp enterTestModeRsp, AuthRspParas rspParas)
        {
            dynamic getCfgRsp = new ExpandoObject();
            getCfgRsp.auzkey = rspParas.result.accessKey;
            if (enterTestModeRsp.ProtocolVersion < 3)
            {
                getCfgRsp.prod_idx = tokenInfo.result.ProductionId;
            }
            else
            {
                getCfgRsp.uuid = rspParas.result.id;
            }
            // Convert.ToBoolean accepts a bool, a number (non-zero is true) or the text
            // True/False, and throws for other strings.
            getCfgRsp.prod_test = Convert.ToBoolean(tokenInfo.result.Test);
            if (!string.IsNullOrEmpty(tokenInfo.result.WifiHotspotName))
            {
                getCfgRsp.ap_ssid = tokenInfo.result.WifiHotspotName;
                if (!string.IsNullOrEmpty(tokenInfo.result.WifiPassword))
                {
                    getCfgRsp.ap_pwd = tokenInfo.result.WifiPassword;
                }
            }
            else
            {
                getCfgRsp.ap_ssid = "SmartLife";
            }
            if (BurnAuthorizeUc.wiFiComServer.SetConfigInfo(getCfgRsp, out BaseRsp configRsp, 30, 30))
            {
                if (configRsp.Ret)
                {
                    logInfo.Message = "写入配置信息成功";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                else
                {
                    logInfo.Message = "写入配置信息失败:固件返回错误";
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    return false;
                }
            }
            else
            {
                logInfo.Message = "写入配置信息失败:固件无返回信息";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                return false;
            }
        }
        /// <summary>
        /// One attempt; the written value is confirmed later by GetCountryCode, which compares the
        /// module's value with the token.
        /// </summary>
        private bool SetCountryCode(SetCountryCodeReq req)
        {
            bool isOk = BurnAuthorizeUc.wiFiComServer.SetCountryCode(req, out BaseRsp rsp, 30, 30);
            if (isOk)
            {
                if (rsp.Ret)
                {
                    logInfo.Message = "写入国家码成功";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                else
                {
                    logInfo.Message = "写入国家码失败:固件返回错误";
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    return false;
                }
            }
            else
            {
                logInfo.Message = "写入国家码失败:串口返回错误信息";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                return false;
            }
        }
        /// <summary>
        /// ModuleReset's boolean result alone decides; on failure nothing is logged here and only
        /// the caller's on-screen message appears.
        /// </summary>
        private bool Reset()
        {
            bool isOk = BurnAuthorizeUc.wiFiComServer.ModuleReset(3, 300);
            if (isOk)
            {
                setContent.Invoke("复位成功", 0.5, BackgroundColor.DarkOrangeColor);
                logInfo.Message = "复位成功";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads back the module's stored config. CloudCheck takes the access key, test flag,
        /// firmware name and version, MAC and uuid from this reply rather than from what was
        /// written.
        /// </summary>
        private bool GetConfig(ref ConfigInfoReqAndRsp rsp)
        {
            bool isOk = BurnAuthorizeUc.wiFiComServer.GetConfigInfo(out rsp, 30, 30);
            if (isOk)
            {
                if (rsp.Ret)
                {
                    logInfo.Message = "读取配置成功";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                else
                {
                    logInfo.Message = "读取配置失败:固件返回错误";
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    return false;
                }
            }
            else
            {
                logInfo.Message = "读取配置失败:串口返回错误信息";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                return false;
            }
        }
        /// <summary>
        /// Passes only when the module's country code equals the token's in an exact string
        /// comparison.
        /// </summary>
        private bool GetCountryCode()
        {
            bool isOk = BurnAuthorizeUc.wiFiComServer.GetCountryCode(out GetCountryCodeRsp countryRsp, 30, 30);
            if (isOk)
            {
                if (countryRsp.Ret)
                {
                    if (countryRsp.Country == tokenInfo.result.CountryCode)
                    {
                        logInfo.Message = "读取国家码成功";
                        logInfo.Result = true;
                        Log.Log.SetInfo(logInfo);
                        return true;
                    }
                    else
                    {
                        logInfo.Message = "读取国家码失败:读取的国家码与授权码中的国家码不匹配";
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        return false;
                    }
                }
                else
                {
                    logInfo.Message = "读取国家码失败:串口返回错误信息";
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    return false;
                }
            }
            else
            {
                setContent.Invoke("读取国家码失败", -1, BackgroundColor.RedColor);
                logInfo.Message = "读取国家码失败:读取的国家码与授权码中的国家码不匹配";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                return false;
            }
        }
        /// <summary>
        /// Sends the read-back values to the cloud interface s.pt.dev.validate. Below protocol 3 it
        /// uses the default interface version; from 3 on it uses version 2.0 with id = config uuid
        /// and hid/mac = module MAC. After a non-null reply an auth log is uploaded whatever the
        /// validation outcome. Success needs both a passed validation and a successful log upload;
        /// the token's UsedAmount is then updated and the token is broadcast on "TokenInfo".
        /// </summary>
        private bool CloudCheck(EnterTestModeRsp rsp, ConfigInfoReqAndRsp configInfoRsp, GetMacAndMuidRsp getMacAndMuidRsp)
        {
            dynamic validateReq = new ExpandoObject();
            validateReq.tokenId = tokenInfo.result.Id;
            validateReq.accessKey = configInfoRsp.Auzkey;
            validateReq.wifiHotspotName = tokenInfo.result.WifiHotspotName;
            validateReq.wifiPassword = tokenInfo.result.WifiPassword;
            validateReq.test = configInfoRsp.ProdTest.ToString();
            validateReq.fingerprint = configInfoRsp.FirmName;
            validateReq.firmwareVersion = configInfoRsp.FirmVer;
            validateReq.sftVersion = SoftwareInfo.SftVersion;
            validateReq.sn = Sn;
            AuthValidateRspParas validateRsp;
            if (rsp.ProtocolVersion < 3)
            {
                // Same id composition as Register's v1 request, but with the MAC from the
                // read-back config.
                validateReq.id = tokenInfo.result.ProductionId + configInfoRsp.Mac;
                validateReq.muid = getMacAndMuidRsp.Muid;
                validateRsp = CalrebexCloudHelp.CallRemoteInterface<object, AuthValidateRspParas>(validateReq, "s.pt.dev.validate");
            }
            else
            {
                validateReq.id = configInfoRsp.Uuid;
                validateReq.hid = getMacAndMuidRsp.Mac;
                validateReq.mac = getMacAndMuidRsp.Mac;
                validateRsp = CalrebexCloudHelp.CallRemoteInterface<object, AuthValidateRspParas>(validateReq, "s.pt.dev.validate", "2.0");
            }
            if (validateRsp is null)
            {
                setContent.Invoke("请检查网络", -1, BackgroundColor.RedColor);
                logInfo.Message = "请检查网络:访问超时,服务器无法访问!";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                return false;
            }
            AddAuthLogReqParas addAuthLogPs = new AddAuthLogReqParas();
            addAuthLogPs.log.uuid = validateReq.id;
            addAuthLogPs.log.hid = getMacAndMuidRsp.Mac;
            addAuthLogPs.log.tokenId = tokenInfo.result.Id;
            addAuthLogPs.log.sn = Sn;
            // authStatus and authDepict are set from the validation result before the auth log is
            // uploaded.
            addAuthLogPs.log.authStatus = validateRsp.success ? 1 : 0;
            addAuthLogPs.log.authDepict = validateRsp.success ? "授权成功" : "授权失败";
            // The upload happens before the success check, so a failed validation is still
            // recorded with status 0.
            var addAuthLogRsp = CalrebexCloudIfLib.CalrebexCloudIf.AddAuthLog(addAuthLogPs,"1.0");
            if (validateRsp.success)
            {
                setContent.Invoke("云端校验成功", 0.95, BackgroundColor.DarkOrangeColor);
                // The validate reply's result replaces UsedAmount before tokenInfo is sent, so
                // receivers of "TokenInfo" get the updated count.
                tokenInfo.result.UsedAmount = validateRsp.result;
                Messenger.Default.Send(tokenInfo, "TokenInfo");
                logInfo.Message = "云端校验成功";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                if (addAuthLogRsp.success)
                {
                    setContent.Invoke("上传授权日志成功", 0.98, BackgroundColor.DarkOrangeColor);
                    logInfo.Message = "上传授权日志成功";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                else
                {
                    setContent.Invoke("上传授权日志失败", -1, BackgroundColor.RedColor);
                    logInfo.Message = "上传授权日志失败" + addAuthLogRsp.errorMsg;
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    return false;
                }
            }
            else
            {
                setContent.Invoke("云端校验失败", -1, BackgroundColor.RedColor);
                logInfo.Message = "云端校验失败" + validateRsp.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                return false;
            }
        }
        #endregion

        #region 夹具下载配置
        /// <summary>
        /// Runs only when the token's SupportFirmwareConfig converts to true. It requests a
        /// download with CRC32 and length, sends the file in chunks, then ends the transfer with
        /// the same CRC32 and length. Progress reaches 0.99 on success.
        /// </summary>
        private bool PushConfig()
        {
            if (!Convert.ToBoolean(tokenInfo.result.SupportFirmwareConfig))
            {
                return true;
            }
            if (!DownloadOEM())
            {
                setContent.Invoke("下载参数文件失败", -1, BackgroundColor.RedColor);
                return false;
            }
            setContent.Invoke("下载参数文件成功", 0.97, BackgroundColor.DarkOrangeColor);
            if (!ParametricFileTransfer())
            {
                setContent.Invoke("参数文件传输失败", -1, BackgroundColor.RedColor);
                return false;
            }
            setContent.Invoke("参数文件传输成功", 0.98, BackgroundColor.DarkOrangeColor);
            if (!EndOrCheckFile())
            {
                setContent.Invoke("结束文件传输失败", -1, BackgroundColor.RedColor);
                return false;
            }
            setContent.Invoke("结束文件传输成功", 0.99, BackgroundColor.DarkOrangeColor);
            return true;
        }
        /// <summary>
        /// The config file is read fresh here, and a non-zero read result fails before anything is
        /// sent. The CRC32 and length announce the file that ParametricFileTransfer then sends.
        /// </summary>
        private bool DownloadOEM()
        {
            byte[] buffer = new byte[10];
            int num = Function.ReadFileToByteArray(tokenInfo.ConfigPath, ref buffer);
            if (num == 0)
            {
                int crc32 = FileToCRC32.GetCRC32(buffer);
                var pars = new DownloadOrCheckFile()
                {
                    Crc32 = crc32,
                    Len = buffer.Length,
                };
                BurnAuthorizeUc.wiFiComServer.ConnectEntity.ClearBuffer();
                bool isOk = BurnAuthorizeUc.wiFiComServer.DownloadFile(pars, out BaseRsp rsp, 30, 30);

                if (isOk)
                {
                    if (rsp.Ret)
                    {
                        logInfo.Message = "请求下载参数文件成功";
                        logInfo.Result = true;
                        Log.Log.SetInfo(logInfo);
                        return true;
                    }
                    else
                    {
                        logInfo.Message = "请求下载参数文件：固件返回失败";
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        return false;
                    }
                }
                else
                {
                    logInfo.Message = "请求下载参数文件：固件无返回";
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    return false;
                }
            }
            else
            {
                logInfo.Message = "请求下载参数文件:文件不正确";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                return false;
            }
        }
        /// <summary>
        /// Same chunking as Upgrade but with 300-byte chunks: a 700-byte file gives sum = 3 and
        /// chunks of 300, 300 and 100. Every chunk uses the same numeric arguments and clears the
        /// receive buffer first. The first missing reply or Ret false stops the transfer. The
        /// read's result code is not checked here; DownloadOEM has already checked it.
        /// </summary>
        private bool ParametricFileTransfer()
        {
            int onesize = 300;
            byte[] file = new byte[20 * 10000];
            Function.ReadFileToByteArray(tokenInfo.ConfigPath, ref file);
            int sum = Convert.ToInt32(file.Length / onesize + 1);
            for (int i = 1; i <= sum; i++)
            {
                byte[] buffer = new byte[i == sum ? file.Length - ((i - 1) * onesize) : onesize];
                Array.Copy(file, (i - 1) * onesize, buffer, 0, i == sum ? file.Length - ((i - 1) * onesize) : onesize);
                BurnAuthorizeUc.wiFiComServer.ConnectEntity.ClearBuffer();
                bool isOk = BurnAuthorizeUc.wiFiComServer.ParametricFileTransfer(buffer, out BaseRsp rsp, 500, 20);
                if (isOk)
                {
                    if (!rsp.Ret)
                    {
                        logInfo.Message = "参数文件传输：固件返回失败";
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        return false;
                    }
                }
                else
                {
                    logInfo.Message = "参数文件传输：固件无返回信息";
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Recomputes CRC32 and length from the config file and sends them with EndOrCheckFile. If
        /// the file has not changed in between, the module receives the same figures DownloadOEM
        /// announced.
        /// </summary>
        private bool EndOrCheckFile()
        {
            byte[] buffer = new byte[10];
            int num = Function.ReadFileToByteArray(tokenInfo.ConfigPath, ref buffer);
            if (num == 0)
            {
                int crc32 = FileToCRC32.GetCRC32(buffer);
                var pars = new DownloadOrCheckFile()
                {
                    Crc32 = crc32,
                    Len = buffer.Length,
                };
                BurnAuthorizeUc.wiFiComServer.ConnectEntity.ClearBuffer();
                bool isOk = BurnAuthorizeUc.wiFiComServer.EndOrCheckFile(pars, out BaseRsp rsp, 3, 300);

                if (isOk)
                {
                    if (rsp.Ret)
                    {
                        logInfo.Message = "结束文件传输：固件返回成功";
                        logInfo.Result = true;
                        Log.Log.SetInfo(logInfo);
                        return true;
                    }
                    else
                    {
                        logInfo.Message = "结束文件传输:固件返回失败";
                        logInfo.Result = true;
                        Log.Log.SetInfo(logInfo);
                        return false;
                    }
                }
                else
                {
                    logInfo.Message = "结束文件传输:固件无返回";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return false;
                }
            }
            else
            {
                logInfo.Message = "结束文件传输:文件错误";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                return false;
            }
        }
        #endregion
        /// <summary>
        /// This override and the station, cloud-log, double-check, independent, test and panel
        /// overrides after it throw NotSupportedException.
        /// </summary>
        public override bool Stationstatus(EnumStationStatus enumStation)
        {
            throw new NotSupportedException();
        }

        public override bool TestLogToCloud(EnumStationStatus enumStation)
        {
            throw new NotSupportedException();
        }

        public override bool DoubleCheck(ref string ErrorMsg)
        {
            throw new NotSupportedException();
        }

        public override bool ReplacementInfoCheck()
        {
            throw new NotSupportedException();
        }

        public override bool JointStationCheck()
        {
            throw new NotSupportedException();
        }

        public override bool IndependentAuthorize()
        {
            throw new NotSupportedException();
        }

        public override bool IndependentDoubleCheck()
        {
            throw new NotSupportedException();
        }

        public override bool Test()
        {
            throw new NotSupportedException();
        }

        public override bool PanelBurn()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Checks Id, Sn and the MAC stored by Authorize with Function.CheckStackedBoardInfo. Both
        /// branches assign k, so the result is 0 when the check passes and 1, with a red
        /// stop-the-line message, when it does not; the -1 start value is never returned. msg is
        /// passed by ref to the check, and Authorize shows it on failure.
        /// </summary>
        public override int GetStackedBoard(ref string msg)
        {
            int k = -1;//-1表示没有校验
            Stopwatch sw = new Stopwatch();
            sw.Start();
            if (Function.CheckStackedBoardInfo(Id, Sn, macFrommodule, ref msg))
            {
                k = 0;
            }
            else
            {
                k = 1;
                setContent.Invoke("叠板风险,请停线处理", -1, BackgroundColor.RedColor);
            }
            return k;
        }
    }
}
