/*
 * Runs the device-side steps of a WiFi module authorization through a WiFiComServer connection,
 * with a few cloud queries mixed in. Steps include entering test mode, checking the firmware
 * fingerprint and flash size, testing GPIO, WiFi and BLE signal, reading the MAC, and fetching and
 * writing a JD key. Each step returns a bool. On failure most steps put a localized message in
 * errorMsgInfo.Msg and a numeric code in ErrorCode, and record the outcome through logInfo. Some
 * steps feed later ones. The EnterTestModeRsp from SwitchTestMode decides the GPIO protocol, the
 * fingerprint response goes to MatchBottomFirmAndAppFirm, and the JDRegister response goes to
 * SetJDkey. Several steps also read tokenInfo, which arrives by messenger.
 */
#region

using System;
using System.Drawing;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using EvriVan.Help;
using EvriVan.Log;
using EvriVan.Model;
using Newtonsoft.Json;
using Calrebex.Module.ProtocolServer.BleCom;
using Calrebex.Module.ProtocolServer.WiFiCom;
using BaseRsp = Calrebex.Module.ProtocolServer.WiFiCom.BaseRsp;
using EnterTestModeRsp = Calrebex.Module.ProtocolServer.WiFiCom.EnterTestModeRsp;
using GetMacAndMuidRsp = Calrebex.Module.ProtocolServer.WiFiCom.GetMacAndMuidRsp;
using GetMasterFirmwareFingerRsp = Calrebex.Module.ProtocolServer.WiFiCom.GetMasterFirmwareFingerRsp;
using SetCkeyValueReq = Calrebex.Module.ProtocolServer.WiFiCom.SetCkeyValueReq;
using WifiFunctionTestReq = Calrebex.Module.ProtocolServer.WiFiCom.WifiFunctionTestReq;
using WifiFunctionTestRsp = Calrebex.Module.ProtocolServer.WiFiCom.WifiFunctionTestRsp;

#endregion

namespace EvriVan.BLL
{
    /// <summary>
    /// WiFi module authorization steps over the serial port.
    /// </summary>
    /// <remarks>
    /// WiFi模组授权业务类。
    /// </remarks>
    public partial class WiFiAuthorizeBLL
    {
        /// <summary>
        /// Set the content of the display
        /// </summary>
        private Action<string, double, Color> setContent;

        /// <summary>
        /// Read once from the connection's parameters. It is null when they are not ComPortParas,
        /// because the as-cast yields null and ?. stops there instead of throwing.
        /// </summary>
        private readonly string _portName;
        public SettingModel SetModel;
        private string Id;
        /// <summary>
        /// The constructor wires the connection, the display callback and the message subscription.
        /// It does not create logInfo. The steps write to logInfo without a null check, so a caller
        /// must assign it before running any step.
        /// </summary>
        public WiFiAuthorizeBLL(WiFiComServer _wifiComServer, Action<string, double, Color> a, string _id)
        {
            wiFiComServer = _wifiComServer;
            setContent = a;
            _portName = (wiFiComServer.ConnectEntity.GetParas() as Calrebex.Model.ComPortParas)?.PortName;
            Id = _id;
            //接收工程解析量产授权
            Messenger.Default.Register<TokenInfoModel>(this, "BllTokenInfo", msg =>
            {
                tokenInfo = msg;
            });
            // One instance is reused for the object's lifetime. Steps overwrite Msg on failure and
            // never clear it on success, so it can still hold text from an earlier failed step.
            errorMsgInfo = new ErrorMsgInfoModel();
            // Steps assign ErrorCode only on failure paths, so after a success it keeps whatever
            // an earlier step left there.
            ErrorCode = string.Empty;
        }

        public ErrorMsgInfoModel errorMsgInfo;

        /// <summary>
        /// 每次传输并编程长度
        /// </summary>
        public readonly int MAX_PARTITION_PACKAGE_SIZE = 512;

        /// <summary>
        /// Gets or sets the log information.
        /// </summary>
        /// <value>
        /// The log information.
        /// </value>
        public LogBurnAuthorizeInfo logInfo { get; set; }

        /// <summary>
        /// Gets the handler com.
        /// </summary>
        /// <value>
        /// The handler com.
        /// </value>
        public WiFiComServer wiFiComServer { get; set; }

        /// <summary>
        /// Gets or sets the token information.
        /// </summary>
        /// <value>
        /// The token information.
        /// </value>
        public TokenInfoModel tokenInfo { get; set; }


        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public string ErrorCode { get; set; }

        #region 进入产测（Enter the test）
        /// <summary>
        /// 电商授权-进入产测
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public bool SwitchTestMode(ref EnterTestModeRsp rsp, int num = 120)
        {

            try
            {
                // Tries up to num times (120 by default). Only a false return from the command
                // moves on to the next attempt. Once a reply arrives, its ProtocolVersion decides
                // the result at once. If num is zero or negative the loop is skipped and the
                // 110011 failure below is reported.
                for (int i = 0; i < num; i++)
                {
                    if (wiFiComServer.SwitchTestMode(out rsp, 6, 10))
                    {
                        // Versions 1 to 4 count as success and are logged identically. Version 0
                        // fails with 110012 but writes no log entry.
                        switch (rsp.ProtocolVersion)
                        {
                            case 0:
                                errorMsgInfo.Msg = Function.GetThemeDictionarytostring("Lang_110012");
                                ErrorCode = "110012";
                                return false;
                            case 1:
                                logInfo.Message = "进入产测模式";
                                logInfo.Result = true;
                                Log.Log.SetInfo(logInfo);
                                return true;
                            case 2:
                                logInfo.Message = "进入产测模式";
                                logInfo.Result = true;
                                Log.Log.SetInfo(logInfo);
                                return true;
                            case 3:
                                logInfo.Message = "进入产测模式";
                                logInfo.Result = true;
                                Log.Log.SetInfo(logInfo);
                                return true;
                            case 4:
                                logInfo.Message = "进入产测模式";
                                logInfo.Result = true;
                                Log.Log.SetInfo(logInfo);
                                return true;
                            // An unknown version returns false without touching errorMsgInfo or
                            // ErrorCode, so the caller sees their previous values.
                            default:
                                return false;
                        }
                    }
                }

                // Reached only when every one of the num attempts got no reply from the command.
                errorMsgInfo.Msg = Function.GetThemeDictionarytostring("Lang_110011");
                errorMsgInfo.ErrorCode = "110011";
                ErrorCode = "110011";
                logInfo.Message = errorMsgInfo.Msg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                return false;
            }
            catch (Exception e)
            {
                // The exception is written to the console and rethrown with throw;, which keeps
                // its stack trace, so the caller still has to handle it.
                Console.WriteLine(e);
                throw;
            }
        }
        #endregion

        #region 固件指纹（Firmware fingerprint）

        /// <summary>
        /// 电商授权-串口获取固件指纹
        /// </summary>
        public bool FirmwareFingerprint(ref GetMasterFirmwareFingerRsp rsp, bool check = true)
        {
            // Empties the connection's buffer before the command is sent, as the other serial
            // steps here do.
            wiFiComServer.ConnectEntity.ClearBuffer();
            //重试2次
            for (var i = 0; i < 2; i++)
            {
                // Two attempts. Only a missing reply retries. A reply with Ret false ends the step
                // with 110023 immediately. With check false, a reply with Ret true returns success
                // without comparing anything or writing a log.
                if (wiFiComServer.FirmwareFingerprint(out rsp, 15, 100))
                {
                    if (rsp.Ret)
                    {
                        if (check)
                        {
                            // Both the name and the version must be non-empty before they are
                            // compared with the token.
                            if (string.IsNullOrEmpty(rsp.MasterFirmwareName) ||
                                string.IsNullOrEmpty(rsp.MasterFirmwareVer))
                            {
                                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110021");
                                logInfo.Result = false;
                                Log.Log.SetInfo(logInfo);
                                ErrorCode = "110021";
                                errorMsgInfo.Msg = logInfo.Message;
                                return false;
                            }

                            // The token values are read with ?., so a null tokenInfo does not
                            // throw. For example, with no token and a device name of "X", "X" !=
                            // null, and the step fails with 110022.
                            if (rsp.MasterFirmwareName != tokenInfo?.result?.Fingerprint ||
                                rsp.MasterFirmwareVer != tokenInfo?.result?.FirmwareVersion)
                            {
                                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110022");
                                ErrorCode = "110022";
                                logInfo.Result = false;
                                Log.Log.SetInfo(logInfo);
                                // Puts both sides in the message for display, for example
                                // Firmware:X 1.0 then a newline and Token:Y 1.1.
                                errorMsgInfo.Msg = logInfo.Message + "Firmware:" + rsp?.MasterFirmwareName + " " +
                                                   rsp?.MasterFirmwareVer + "\nToken:" + tokenInfo?.result?.Fingerprint +
                                                   " " +
                                                   tokenInfo?.result?.FirmwareVersion;
                                return false;
                            }

                            logInfo.Message = "固件指纹匹配成功";
                            logInfo.Result = true;
                            Log.Log.SetInfo(logInfo);
                            return true;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110023");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110023";
                        return false;
                    }
                }
            }

            // Reached when both attempts got no reply.
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110024");
            logInfo.Result = false;
            Log.Log.SetInfo(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110024";
            return false;
        }
        /// <summary>
        /// 匹配底部固件和需要烧录的固件flash大小
        /// </summary>
        /// <param name="firmwareFingerRsp"></param>
        /// <returns></returns>
        public bool MatchBottomFirmAndAppFirm(GetMasterFirmwareFingerRsp firmwareFingerRsp)
        {
            // Builds a payload with a single fingerprint property. The cloud call uses it to look
            // up the flash size for the base firmware reported by the device.
            dynamic dy = new ExpandoObject();
            dy.fingerprint = firmwareFingerRsp.MasterFirmwareName;
            GetFirmwareFlashSizeRsp result = CalrebexCloudHelp.CallRemoteInterface<object, GetFirmwareFlashSizeRsp>(
                dy, "s.pt.production.flash.size.get");
            // A failed cloud call copies the server's errorMsg but leaves ErrorCode and logInfo
            // unchanged.
            if (!result.success)
            {
                errorMsgInfo.Msg = result.errorMsg;
                return false;
            }

            // The cloud's flash size must equal the token's FlashSize. Any difference fails with
            // 110370, and the message lists both sizes and the base firmware name.
            if (result.result == tokenInfo.result.FlashSize)
            {
                logInfo.Message = "Flash对比成功";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                return true;
            }

            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110370") + $" 目标固件Flash大小：{tokenInfo.result.FlashSize} 底部固件Flash大小：{result.result} 底部固件名称：" + dy.fingerprint;
            logInfo.Result = false;
            Log.Log.SetInfo(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110370";
            return false;
        }

        #endregion

        #region GPIO测试（GPIO test）

        /// <summary>
        /// GPIO测试
        /// </summary>
        public bool GPIOTest(EnterTestModeRsp rsp)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();

            // The response from SwitchTestMode chooses the protocol. When IsNewGPIO is false, a
            // single TestGpio command is sent with no retry. A reply with Ret false gives 110031,
            // and no reply gives 110032.
            if (!rsp.IsNewGPIO)
            {
                //老的GPIO测试
                if (wiFiComServer.TestGpio(out BaseRsp testRsp, 30, 100))
                {
                    if (testRsp.Ret)
                    {
                        logInfo.Message = "GPIO测试成功";
                        logInfo.Result = true;
                        EvriVan.Log.Log.SetInfo(logInfo);
                        return true;
                    }
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110031");
                    logInfo.Result = false;
                    EvriVan.Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    errorMsgInfo.ErrorCode = "110031";
                    ErrorCode = "110031";
                    return false;
                }
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110032");
                logInfo.Result = false;
                EvriVan.Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                errorMsgInfo.ErrorCode = "110032";
                ErrorCode = "110032";
                return false;

            }

            //新的GPIO测试
            var req = new SequenceInfoReq();
            // The pin sequence comes from the token's sequence configuration. ?. turns a missing
            // configuration into null, but tokenInfo itself is dereferenced directly.
            req.G = tokenInfo.SequenceConfigInfo?.result?.sequenceInfos;
            // With no configured sequence, the step is logged as passed and returns true without
            // sending any command.
            if (req.G == null || !req.G.Any())
            {
                //云端没有配置GPIO测试
                logInfo.Message = Function.GetThemeDictionarytostring("拉取不到云端GPIO测试引脚,不需要进测GPIO测试");
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                return true;
            }
            // A single attempt. The failure codes match the old path: 110031 for a reply with Ret
            // false and 110032 for no reply.
            if (wiFiComServer.NewTestGpio(req, out SequenceInfoRsp sequenceInfoRsp, 30, 100))
            {
                if (sequenceInfoRsp.Ret)
                {
                    logInfo.Message = "GPIO测试成功";
                    logInfo.Result = true;
                    EvriVan.Log.Log.SetInfo(logInfo);
                    return true;
                }
                // When the device names failing groups, each one is appended. For example, groups
                // 1 and 3 give the localized 110031 text, a newline, then " Group:1 Group:3".
                if (sequenceInfoRsp.G != null && sequenceInfoRsp.G.Any())
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    foreach (var g in sequenceInfoRsp.G)
                    {
                        stringBuilder.Append(" Group:" + g);
                    }

                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110031") + "\n" + stringBuilder;
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110031");
                }


                logInfo.Result = false;
                EvriVan.Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                errorMsgInfo.ErrorCode = "110031";
                ErrorCode = "110031";
                return false;
            }
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110032");
            logInfo.Result = false;
            EvriVan.Log.Log.SetInfo(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            errorMsgInfo.ErrorCode = "110032";
            ErrorCode = "110032";
            return false;
        }

        #endregion

        #region F9射频测试

        /// <summary>
        /// WiFi测试（WiFi test）
        /// </summary>
        public bool WiFiTest(WifiFunctionTestReq req, ref WifiFunctionTestRsp rsp, int rssiMinValue)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            //重试3次
            for (var i = 0; i < 3; i++)
            {
                if (wiFiComServer.WifiFunctionTest(req, out rsp, 40, 100))
                {
                    if (rsp.Ret)
                    {
                        // Rssi arrives as a string and is parsed with int.Parse, which throws
                        // FormatException on non-numeric text and is not caught here. Example:
                        // with rssiMinValue -70, "-65" passes because -65 >= -70, while "-75"
                        // fails and retries.
                        if (int.Parse(rsp.Rssi) >= rssiMinValue)
                        {
                            logInfo.Message = "WiFi测试成功";
                            logInfo.Result = true;
                            EvriVan.Log.Log.SetInfo(logInfo);
                            return true;
                        }

                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110041") + "：" + rsp.Rssi;
                        logInfo.Result = false;
                        EvriVan.Log.Log.SetInfo(logInfo);

                        // i >= 2 marks the third and last attempt. Earlier attempts only log the
                        // failure and try again.
                        if (i >= 2)
                        {
                            errorMsgInfo.Msg = logInfo.Message;
                            ErrorCode = "110041";
                            return false;
                        }
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110042");
                        logInfo.Result = false;
                        EvriVan.Log.Log.SetInfo(logInfo);

                        if (i >= 2)
                        {
                            errorMsgInfo.Msg = logInfo.Message;
                            ErrorCode = "110042";
                            return false;
                        }
                    }
                }
            }

            // Reached whenever the third attempt gets no reply, even if earlier attempts got
            // failing replies. Only this path also shows a red message on the display through
            // setContent.
            setContent(Function.GetThemeDictionarytostring("Lang_11004"), -1, Style.BackgroundColor.RedColor);
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110043");
            logInfo.Result = false;
            EvriVan.Log.Log.SetInfo(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110043";
            return false;
        }



        /// <summary>
        /// Ble测试（Ble test）
        /// </summary>
        public bool BleTest(BleFunctionTestReq req, ref BleFunctionTestRsp rsp, int rssiMinValue = -80)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            //重试3次
            for (var i = 0; i < 3; i++)
            {
                if (wiFiComServer.BleRssiTest(req, out rsp, 400, 10))
                {
                    if (rsp.Ret)
                    {
                        if (int.Parse(rsp.Rssi) >= rssiMinValue)
                        {
                            logInfo.Message = "Ble测试成功";
                            logInfo.Result = true;
                            EvriVan.Log.Log.SetInfo(logInfo);
                            return true;
                        }

                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110051") + " RSSI：" + rsp.Rssi;
                        logInfo.Result = false;
                        EvriVan.Log.Log.SetInfo(logInfo);

                        if (i >= 2)
                        {
                            errorMsgInfo.Msg = logInfo.Message;
                            ErrorCode = "110051";
                            return false;
                        }
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110052");
                        logInfo.Result = false;
                        EvriVan.Log.Log.SetInfo(logInfo);

                        if (i >= 2)
                        {
                            errorMsgInfo.Msg = logInfo.Message;
                            ErrorCode = "110052";
                            return false;
                        }
                    }
                }
            }

            // Reached when the third attempt gets no reply. Unlike WiFiTest, nothing is sent to
            // the display.
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110053");
            logInfo.Result = false;
            EvriVan.Log.Log.SetInfo(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110053";
            return false;
        }

        #endregion

        #region 获取Mac（Get Mac）

        /// <summary>
        /// 电商授权-获取Mac地址
        /// </summary>
        public bool GetMacAndMuid(ref GetMacAndMuidRsp rsp)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();

            // Four attempts. Only a missing reply retries. A reply with Ret false fails with
            // 110071 at once. Success logs the returned Mac.
            for (var i = 0; i < 4; i++)
            {
                if (wiFiComServer.GetMacAndMuid(out rsp, 40, 50))
                {
                    if (rsp.Ret)
                    {
                        logInfo.Message = "获取Mac成功:" + rsp.Mac;
                        logInfo.Result = true;
                        EvriVan.Log.Log.SetInfo(logInfo);
                        return true;
                    }

                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110071");
                    logInfo.Result = false;
                    EvriVan.Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110071";
                    return false;
                }
            }

            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110072");
            logInfo.Result = false;
            EvriVan.Log.Log.SetInfo(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110072";
            return false;
        }

        #endregion

        #region 京东注册（JD registration）

        /// <summary>
        /// 京东电商授权-获取京东云端秘钥
        /// </summary>
        public bool JDRegister(string ordercode, string Sn, ref SnQueryInfoModelRsp rsp)
        {
            // Builds the cloud query from the order code, the token's Id and the serial number
            // given as the key. tokenInfo.result is dereferenced without a check.
            SnQueryInfoModelReq sendReq = new SnQueryInfoModelReq
            {
                OrderCode = ordercode,
                TokenId = tokenInfo.result.Id,
                KeyType = SnQueryKeyTypeEnum.sn,
                Key = Sn,
                Printed = "Y",
                Offset = 0,
                Limit = 50
            };
            rsp = CalrebexCloudHelp.SnQueryInfo(sendReq);
            // A null response is treated as a network problem. The network message is shown in red
            // and the 110081 text is logged, but ErrorCode is left unchanged.
            if (rsp == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, Style.BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                EvriVan.Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                return false;
            }

            // On success the key-obtained message is shown in dark orange. The response is
            // returned through rsp for SetJDkey to use.
            if (rsp.Success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_GetKeySuccess"), -1, Style.BackgroundColor.DarkOrangeColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_GetKeySuccess");
                logInfo.Result = true;
                EvriVan.Log.Log.SetInfo(logInfo);
                return true;
            }

            setContent(Function.GetThemeDictionarytostring("Lang_GetKeyFailed"), -1, Style.BackgroundColor.RedColor);
            // The server's own ErrorCode is appended to the localized text so it appears in the
            // log and in errorMsgInfo.
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110082") + "," + rsp.ErrorCode;
            logInfo.Result = false;
            EvriVan.Log.Log.SetInfo(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110082";
            return false;
        }


        /// <summary>
        /// 京东电商授权-写入京东云端秘钥
        /// </summary>
        public bool SetJDkey(SnQueryInfoModelRsp snQueryInfo)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            // Expects a successful JDRegister response, since Result and Datas are read without
            // null checks. An empty Datas list fails without setting ErrorCode.
            if (snQueryInfo.Result.Datas.Count == 0)
            {
                logInfo.Message = "写入JD秘钥失败:京东秘钥数据为空";
                logInfo.Result = false;
                EvriVan.Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
            // Only the first record's JdSecretKey is written. Any further records are ignored.
            var setAuthInfoReq = new SetCkeyValueReq()
            {
                Ckey = snQueryInfo.Result.Datas[0].JdSecretKey
            };
            // A single attempt. A reply with Ret false gives 110462, and no reply gives 110461.
            if (wiFiComServer.SetCkeyValue(setAuthInfoReq, out BaseRsp setAuthInfoRsp, 50, 60))
            {
                if (setAuthInfoRsp.Ret)
                {
                    logInfo.Message = "写入JD秘钥成功";
                    logInfo.Result = true;
                    EvriVan.Log.Log.SetInfo(logInfo);
                    return true;
                }

                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110462");
                logInfo.Result = false;
                EvriVan.Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110462";
                return false;
            }
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110461");
            logInfo.Result = false;
            EvriVan.Log.Log.SetInfo(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110461";
            return false;
        }

        #endregion
    }
}
