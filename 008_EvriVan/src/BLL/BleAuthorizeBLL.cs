/*
 * Drives one device through production testing and authorization over a BleComServer link and a
 * cloud service. The steps enter test mode, check firmware, GPIO and RSSI, obtain keys, write the
 * configuration, country code, parameter files and HomeKit data, then read them back and validate
 * them with the cloud. Most public steps are separate bool-returning methods whose order the
 * caller chooses, but some consume earlier results: SetConfig needs the AuthModelRsp filled by
 * Register or TokenRegister, and GetCountryCodeV2 needs the object filled by SetCountryCodeV2. All
 * steps share mutable state: each one overwrites logInfo and hands it to Log.Log.SetInfo, and
 * failures fill errorMsgInfo and usually ErrorCode. The caller must assign logInfo, tokenInfo and,
 * for RFTest, SetModel before the steps that read them, because the constructor sets none of them.
 */
using System;
using System.Drawing;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using CalrebexCloudIfLib;
using Calrebex.Model;
using Calrebex.Module.ProtocolServer.BleCom;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Help;
using EvriVan.Style;
using Newtonsoft.Json;
using EvriVan.Common;
using GalaSoft.MvvmLight.Messaging;
using Calrebex.Module.ProtocolServer.WiFiCom;
using BaseRsp = Calrebex.Module.ProtocolServer.BleCom.BaseRsp;
using EnterTestModeRsp = Calrebex.Module.ProtocolServer.BleCom.EnterTestModeRsp;
using GetCountryCodeRsp = Calrebex.Module.ProtocolServer.BleCom.GetCountryCodeRsp;
using GetMasterFirmwareFingerRsp = Calrebex.Module.ProtocolServer.BleCom.GetMasterFirmwareFingerRsp;
using SetCountryCodeReq = Calrebex.Module.ProtocolServer.BleCom.SetCountryCodeReq;

namespace EvriVan.BLL
{
    /// <summary>
    /// One instance wraps one BleComServer connection. Outcome fields are overwritten by later
    /// steps and are never cleared on success, so read ErrorCode and errorMsgInfo right after a
    /// false return and before calling the next step.
    /// </summary>
    public class BleAuthorizeBLL
    {
        private readonly BleComServer bleComServer;                    //执行操作的串口
        /// <summary>
        /// RFTest reads RssiMinValue from here. Nothing in this class assigns it, so it must be set
        /// before RFTest runs.
        /// </summary>
        public SettingModel SetModel;
        private Action<string, double, Color> setContent;               //日志输出
        /// <summary>
        /// The same object is reused by every step. Each step overwrites Message and Result before
        /// passing it to Log.Log.SetInfo, so the record only holds the latest step.
        /// </summary>
        public LogBurnAuthorizeInfo logInfo { get; set; }               //产测流水记录
        public TokenInfoModel tokenInfo { get; set; }                   //令牌信息
        private readonly string _portName;                              //端口名称
        /// <summary>
        /// Created once in the constructor and afterwards only mutated. Failure paths overwrite
        /// Msg, and some also overwrite ErrorCode on it, so it reflects the most recent failure.
        /// </summary>
        public ErrorMsgInfoModel errorMsgInfo;                          //弹框信息
        /// <summary>
        /// Starts empty and is set by most failure paths. Some failure paths leave it untouched
        /// (several device and cloud failures only set errorMsgInfo), and a success never resets
        /// it.
        /// </summary>
        public string ErrorCode { get; set; }                           //错误码
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_bleComServer"></param>
        /// <param name="a"></param>
        public BleAuthorizeBLL(BleComServer _bleComServer, Action<string, double, Color> a)
        {
            bleComServer = _bleComServer;
            setContent = a;
            // The null-conditional chain yields a null port name when the server, its
            // ConnectEntity, or a parameter object that is not ComPortParas is missing. Other
            // methods still dereference bleComServer.ConnectEntity directly.
            _portName = (bleComServer?.ConnectEntity?.GetParas() as ComPortParas)?.PortName;
            errorMsgInfo = new ErrorMsgInfoModel();
            ErrorCode = string.Empty;
        }
        #endregion

        /// <summary>
        /// 切换产测模式
        /// </summary>
        /// <returns></returns>
        public bool SwitchTestMode(ref EnterTestModeRsp rsp)
        {
            // Pending received bytes are discarded once before the retry loop rather than before
            // each attempt.
            bleComServer.ConnectEntity.ClearBuffer();
            // 250 attempts with a 20 ms pause after each failed one give at least about 5 seconds
            // of sleeping alone, plus whatever wait each SwitchTestMode call spends.
            for (int i = 0; i < 250; i++)     //进入产测模式的重试次数
            {
                // Any completed exchange counts as success; rsp fields are not checked here.
                // Callers pass the filled rsp on to GPIOTest (IsNewGPIO) and SetConfig
                // (IsWritePid).
                if (bleComServer.SwitchTestMode(out rsp,2, 40))
                {
                    string log = Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccess");
                    setContent(log, -1, BackgroundColor.DarkOrangeColor);
                    return true;
                }
                Thread.Sleep(20);
            }
            {
                string log = Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest");
                setContent(log, -1, BackgroundColor.RedColor);
                //资料记录
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110011");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                errorMsgInfo.ErrorCode = "110011";
                ErrorCode = "110011";
                return false;
            }
        }

        /// <summary>
        /// 堆叠板切换产测模式
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public bool StackedBoardSwitchTestMode(ref EnterTestModeRsp rsp,int retrycount=15)
        {
            // Same sequence as SwitchTestMode, but the attempt count comes from the caller. With
            // the default of 15, failure takes at least about 300 ms of pauses.
            bleComServer.ConnectEntity.ClearBuffer();
            for (int i = 0; i < retrycount; i++)     //进入产测模式的重试次数
            {
                if (bleComServer.SwitchTestMode(out rsp ,2, 40))
                {
                    string log = Function.GetThemeDictionarytostring("Lang_EnterProductionTestSuccess");
                    setContent(log, -1, BackgroundColor.DarkOrangeColor);
                    return true;
                }
                Thread.Sleep(20);
            }
            {
                string log = Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest");
                setContent(log, -1, BackgroundColor.RedColor);
                //资料记录
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110011");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                errorMsgInfo.ErrorCode = "110011";
                ErrorCode = "110011";
                return false;
            }
        }

        /// <summary>
        /// 获取固件指纹
        /// </summary>
        /// <returns></returns>
        public bool FirmwareFingerprint(ref GetMasterFirmwareFingerRsp rsp)
        {
            // A retry happens only when no reply arrives. Any reply, whether a failure or a
            // success, ends the method on the first pass.
            for (int i = 0; i < 3; i++)
            {
                if (bleComServer.GetMasterFirmwareFinger(out rsp, 2, 1500))
                {
                    // Ret false from the firmware maps to 110023, which is distinct from an empty
                    // name or version (110021) and a mismatch with the token (110022).
                    if (rsp.Ret)
                    {
                        // Either field being null or empty is rejected before comparison, so an
                        // empty device value can never match an empty token value.
                        if (string.IsNullOrEmpty(rsp.MasterFirmwareName) || string.IsNullOrEmpty(rsp.MasterFirmwareVer))
                        {
                            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110021");
                            logInfo.Result = false;
                            Log.Log.SetInfo(logInfo);
                            errorMsgInfo.Msg = logInfo.Message;
                            errorMsgInfo.ErrorCode = "110021";
                            return false;
                        }
                        else
                        {
                            // Both name and version must equal the token's Fingerprint and
                            // FirmwareVersion exactly (ordinal, case-sensitive). If tokenInfo or
                            // result is null, the comparison is against null and always fails,
                            // because the device values are already known to be non-empty.
                            if (rsp.MasterFirmwareName != tokenInfo?.result?.Fingerprint || rsp.MasterFirmwareVer != tokenInfo?.result?.FirmwareVersion)
                            {
                                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110022");
                                logInfo.Result = false;
                                Log.Log.SetInfo(logInfo);
                                // The popup text shows both pairs for diagnosis, for example
                                // "…Firmware:fwA 1.0.2\nToken:fwA 1.0.3" when only the versions
                                // differ.
                                errorMsgInfo.Msg = logInfo.Message + "Firmware:" + rsp?.MasterFirmwareName + " " + rsp?.MasterFirmwareVer + "\nToken:" + tokenInfo?.result?.Fingerprint + " " + tokenInfo?.result?.FirmwareVersion; ;
                                errorMsgInfo.ErrorCode = "110022";
                                return false;
                            }
                            else
                            {
                                logInfo.Message = "固件指纹匹配成功";
                                logInfo.Result = true;
                                Log.Log.SetInfo(logInfo);
                                return true;
                            }
                        }
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110023");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        errorMsgInfo.ErrorCode = "110023";
                        return false;
                    }
                }
            }
            // Reached only when all three attempts got no reply. This path sets ErrorCode but
            // leaves errorMsgInfo.ErrorCode as it was, while the branches above do the opposite.
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110024");
            logInfo.Result = false;
            Log.Log.SetInfo(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110024";
            return false;
        }

        /// <summary>
        /// GPIO测试
        /// </summary>
        /// <returns></returns>
        public bool GPIOTest(EnterTestModeRsp enterTestModeRsp)
        {
            // Stale input is cleared before either GPIO variant sends its request.
            bleComServer.ConnectEntity.ClearBuffer();

            // The test-mode reply decides the protocol. The newer variant sends the pin groups
            // configured in the cloud, while the older one sends a bare test command.
            if (enterTestModeRsp.IsNewGPIO)
            {
                var gpio = new SequenceInfoReq();
                // Only SequenceConfigInfo and result are null-guarded; tokenInfo itself must be
                // non-null here.
                gpio.G = tokenInfo.SequenceConfigInfo?.result?.sequenceInfos;       // sequenceInfos

                // If the cloud supplies no groups (null or empty), the step passes without any
                // device exchange.
                if (gpio.G == null || !gpio.G.Any())
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("拉取不到云端GPIO测试引脚,不需要进测GPIO测试");
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }

                // One attempt only; no reply maps to 110032 and a negative reply to 110031.
                if (bleComServer.NewTestGpio(gpio, out SequenceInfoRsp rsp, 50, 60))
                {
                    if (rsp.Ret)
                    {
                        logInfo.Message = "GPIO测试成功";
                        logInfo.Result = true;
                        Log.Log.SetInfo(logInfo);
                        return true;
                    }
                    else
                    {
                        // The failing groups reported by the device are appended to the message.
                        // For example, rsp.G = [1, 3] produces the suffix " Group:1 Group:3" on a
                        // new line.
                        if (rsp.G != null && rsp.G.Any())
                        {
                            string groups = string.Empty;
                            foreach (var g in rsp.G)
                            {
                                groups += " Group:" + g;
                            }

                            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110031") + "\n" + groups;
                        }
                        else
                        {
                            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110031");
                        }

                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        errorMsgInfo.ErrorCode = "110031";
                        ErrorCode = "110031";
                        return false;
                    }
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110032");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    errorMsgInfo.ErrorCode = "110032";
                    ErrorCode = "110032";
                    return false;
                }
            }
            else
            {
                // Legacy path with no group list. A negative reply carries no group details, so
                // only the 110031 text is shown.
                if (bleComServer.TestGpio(out BaseRsp rsp, 50, 60))
                {
                    if (rsp.Ret)
                    {
                        logInfo.Message = "GPIO测试成功";
                        logInfo.Result = true;
                        Log.Log.SetInfo(logInfo);
                        return true;
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110031");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        errorMsgInfo.ErrorCode = "110031";
                        ErrorCode = "110031";
                        return false;
                    }
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110032");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    errorMsgInfo.ErrorCode = "110032";
                    ErrorCode = "110032";
                    return false;
                }
            }
        }

        /// <summary>
        /// 信号强度测试
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public bool RFTest(BleFunctionTestReq req, ref BleFunctionTestRsp rsp)
        {
            // Stale input is cleared once before the retry loop.
            bleComServer.ConnectEntity.ClearBuffer();
            // Up to four attempts, retried only when no reply arrives. The first reply of any kind
            // decides the outcome.
            for (int i = 0; i < 4; i++)
            {
                if (bleComServer.BleFunctionTest(req, out rsp, 150, 10))
                {
                    if (rsp.Ret)
                    {
                        // Rssi arrives as text and is parsed with int.Parse, which throws on
                        // non-integer text. For example, "-60" against a minimum of -70 passes,
                        // while "-75" fails with 110051 and the value appended.
                        if (int.Parse(rsp.Rssi) >= SetModel.RssiMinValue)
                        {
                            logInfo.Message = "RSSI测试成功";
                            logInfo.Result = true;
                            Log.Log.SetInfo(logInfo);
                            return true;
                        }
                        else
                        {
                            // The measured value is appended so the popup shows how far below the
                            // limit it was.
                            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110051") + " RSSI：" + rsp.Rssi;
                            logInfo.Result = false;
                            Log.Log.SetInfo(logInfo);
                            errorMsgInfo.Msg = logInfo.Message;
                            errorMsgInfo.ErrorCode = "110051";
                            return false;
                        }
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110052");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        errorMsgInfo.ErrorCode = "110052";
                        return false;
                    }
                }
            }
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110053");
            logInfo.Result = false;
            Log.Log.SetInfo(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            errorMsgInfo.ErrorCode = "110053";
            // This path sets errorMsgInfo.ErrorCode but not ErrorCode, as do the other RFTest
            // failures.
            return false;
        }

        /// <summary>
        /// 读取设备ID
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public bool GetDeviceId(ref GetEquipmentIdRsp rsp)
        {
            bleComServer.ConnectEntity.ClearBuffer();
            // Single attempt with no retry. The filled rsp is returned to the caller through ref.
            if (bleComServer.GetDeviceId(out rsp, 150, 10))
            {
                if (rsp.Ret)
                {
                    logInfo.Message = "获取hid成功";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                else
                {
                    // Both failure branches still record Result = true and leave errorMsgInfo and
                    // ErrorCode unchanged, so only the return value signals failure.
                    logInfo.Message = "获取hid失败:固件返回失败";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return false;
                }
            }
            else
            {
                logInfo.Message = "获取hid失败:固件无返回信息";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                return false;
            }
        }

        /// <summary>
        /// 写入设备ID
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public bool SetDeviceId(GetEquipmentIdReq req)
        {
            bleComServer.ConnectEntity.ClearBuffer();
            // Single attempt after clearing the buffer. The request comes fully built from the
            // caller.
            if (bleComServer.SetDeviceID(req, out BaseRsp rsp, 150, 20))
            {
                if (rsp.Ret)
                {
                    logInfo.Message = "写入hid成功";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110231");
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    // Failures here set ErrorCode and errorMsgInfo.Msg but not
                    // errorMsgInfo.ErrorCode, and the logged Result stays true.
                    ErrorCode = "110231";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110232");
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110232";
                return false;
            }
        }

        /// <summary>
        /// 获取令牌
        /// </summary>
        /// <param name="rspParas"></param>
        /// <returns></returns>
        public bool Register(string sn, ref AuthModelRsp rspParas, string requestId)
        {
            // The MAC is always sent empty. The device MAC comes back in rspParas.result.mac,
            // which SetConfig later writes. requestId is passed through from the caller unchanged.
            var req = new
            {
                tokenId = tokenInfo.result.Id,
                sn = sn,
                sftVersion = SoftwareInfo.SftVersion,
                mac = string.Empty,
                requestId = requestId
            };
            // A null reply is treated as a network problem (110081), separate from a reply whose
            // success flag is false.
            rspParas = CalrebexCloudHelp.CallRemoteInterface<object, AuthModelRsp>(req, "s.pt.dev.production.auth");

            if (rspParas == null)
            {
                string log = Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }
            if (rspParas.success)
            {
                string log = Function.GetThemeDictionarytostring("Lang_GetKeySuccess");
                // Success steps pass a fixed fraction (0.7 here) as the numeric argument, while
                // every failure message in this class passes -1.
                setContent(log, 0.7, BackgroundColor.DarkOrangeColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_GetKeySuccess");
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                return true;
            }
            else
            {
                string log = Function.GetThemeDictionarytostring("Lang_GetKeyFailed");
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110082") + "," + rspParas.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                // ErrorCode takes whatever code the server returned, so it may not be one of the
                // fixed local codes. TokenRegister always uses 110082 instead.
                ErrorCode = rspParas.errorCode;
                return false;
            }
        }

        /// <summary>
        /// 获取令牌
        /// </summary>
        /// <param name="rspParas"></param>
        /// <returns></returns>
        public bool TokenRegister(string sn, ref AuthModelRsp rspParas)
        {
            // Same flow as Register but sent to the token-auth interface without a requestId, and
            // with a fixed error code on rejection.
            var req = new
            {
                tokenId = tokenInfo.result.Id,
                sn = sn,
                sftVersion = SoftwareInfo.SftVersion,
                mac = string.Empty,
            };
            rspParas = CalrebexCloudHelp.CallRemoteInterface<object, AuthModelRsp>(req, "s.pt.dev.production.token.auth");

            if (rspParas == null)
            {
                string log = Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }
            if (rspParas.success)
            {
                string log = Function.GetThemeDictionarytostring("Lang_GetKeySuccess");
                setContent(log, 0.7, BackgroundColor.DarkOrangeColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_GetKeySuccess");
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                return true;
            }
            else
            {
                string log = Function.GetThemeDictionarytostring("Lang_GetKeyFailed");
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110082") + "," + rspParas.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110082";
                return false;
            }
        }

        /// <summary>
        /// 将mac倒序
        /// </summary>
        /// <param name="mac"></param>
        /// <returns></returns>
        private string GetReverseMac(string mac)
        {
            // Reverses the order of two-character groups while keeping each group's own character
            // order. For example, "0A1B2C3D4E5F" becomes "5F4E3D2C1B0A": index 0 takes temp[10]
            // '5', index 1 takes temp[11] 'F', index 2 takes temp[8] '4', and so on.
            char[] temp = mac.ToArray();
            char[] newMac = new char[temp.Length];
            for (int i = 0; i < temp.Length; i++)
            {
                // Even positions take the first character of the mirrored pair (Length - i - 2),
                // and odd positions take its second (Length - i). The pairing relies on an even
                // number of characters.
                if (i % 2 == 0)
                {
                    newMac[i] = temp[temp.Length - i - 2];
                }
                else
                {
                    newMac[i] = temp[temp.Length - i];
                }
            }
            // The reversal is its own inverse for even-length input. That is why SetConfig
            // reverses before writing and GetConfig reverses again after reading, which restores
            // the cloud's order.
            string value = "";
            foreach(var d in newMac)
            {
                value += d.ToString();
            }
            return value;
        }

        /// <summary>
        /// 写入产测配置信息
        /// </summary>
        /// <param name="rspParas"></param>
        /// <param name="endModeRsp"></param>
        /// <returns></returns>
        public bool SetConfig(AuthModelRsp rspParas, EnterTestModeRsp endModeRsp)
        {
            // An ExpandoObject is used so that the pid member exists only when the test-mode reply
            // asks for it. Otherwise the request object has no pid at all, rather than an empty
            // one.
            dynamic req = new ExpandoObject();
            // The key, uuid and MAC come from the authorization reply, so Register or
            // TokenRegister must have succeeded first and left rspParas.result non-null.
            req.auzkey = rspParas.result.accessKey;
            req.uuid = rspParas.result.uuid;
            req.mac = GetReverseMac(rspParas.result.mac);
            req.prod_test = Convert.ToBoolean(tokenInfo.result.Test);
            if (endModeRsp.IsWritePid)
            {
                req.pid = tokenInfo.result.ProductId;
            }

            // Unlike the test steps, this write does not clear the receive buffer first, and it
            // makes only one attempt.
            if (bleComServer.SetConfigInfo(req, out BaseRsp rsp, 60, 50))
            {
                if (rsp.Ret)
                {
                    logInfo.Message = "写入配置信息成功";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110101");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110101";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110102");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110102";
                return false;
            }
        }

        /// <summary>
        /// 配置国家码 (写入WiFi设备国家码)
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public bool SetCountryCode(SetCountryCodeReq req)
        {
            // Single attempt without clearing the buffer. Only the reply flag is checked here;
            // GetCountryCode does the value comparison.
            if (bleComServer.SetCountry(req, out BaseRsp rsp, 50, 60))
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
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110111");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110111";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110112");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110112";
                return false;
            }
        }


        /// <summary>
        /// 配置国家码 (写入ws63国家码)
        /// </summary>
        /// <param name="CountryCodeV2"></param>
        /// <returns></returns>
        public bool SetCountryCodeV2(ref SetCountryCodeReqV2 CountryCodeV2)
        {
            // The country parameters are downloaded and written into the caller's object before
            // anything is sent. A false download result maps to 110113, while exceptions thrown
            // during the download are not caught here.
            if(!DownLoadCountryCode(ref CountryCodeV2))
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110113");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110113";
                return false;
            }
            // The object just downloaded is sent. The caller keeps it through ref so
            // GetCountryCodeV2 can compare the read-back against it.
            if (bleComServer.SetCountryCodeV2(CountryCodeV2, out BaseRsp rsp, 50, 50))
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
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110111");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110111";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110112");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110112";
                return false;
            }
        }


        /// <summary>
        /// 下载各国参数文件
        /// </summary>
        /// <param name="CountryCodeV2"></param>
        /// <returns></returns>
        public bool DownLoadCountryCode(ref SetCountryCodeReqV2 CountryCodeV2)
        {
            // The URL comes from the token. WebRequest.Create throws on a null or malformed URL,
            // and GetResponse throws WebException for HTTP error statuses, so those reach the
            // caller as exceptions, not as false.
            string DownLoadPath = tokenInfo.result.PowerParamFileUrl;
            string result = string.Empty;

            using (HttpWebResponse response = WebRequest.Create(DownLoadPath).GetResponse() as HttpWebResponse)
            {
                // The as-cast gives null for non-HTTP responses, such as a file URI. That is the
                // only way this method returns false.
                if (response != null)
                {
                    using (Stream stream = response.GetResponseStream())
                    using (MemoryStream memory = new MemoryStream())
                    {
                        byte[] buffer = new byte[128];
                        // The body is read in chunks of up to 128 bytes until the stream ends, so
                        // the whole JSON is collected. Trailing '\0' bytes are trimmed before parsing.
                        int count;
                        while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            memory.Write(buffer, 0, count);
                        }
                        result = Encoding.Default.GetString(memory.ToArray()).TrimEnd('\0');
                        // The parsed object replaces the caller's reference. Malformed JSON makes
                        // JsonConvert throw instead of returning false.
                        CountryCodeV2 = JsonConvert.DeserializeObject<SetCountryCodeReqV2>(result);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 读取国家码 (读取WiFi设备国家码)
        /// </summary>
        /// <returns></returns>
        public bool GetCountryCode()
        {
            // Compares the device's country code with the token's CountryCode using an exact,
            // case-sensitive string match.
            if (bleComServer.GetCountry(out GetCountryCodeRsp rsp, 50, 60))
            {
                if (rsp.Ret)
                {
                    if (rsp.Country == tokenInfo.result.CountryCode)
                    {
                        logInfo.Message = "读取国家码成功";
                        logInfo.Result = true;
                        Log.Log.SetInfo(logInfo);
                        return true;
                    }
                    else
                    {
                        // A readable but different code maps to 110123, kept apart from a negative
                        // reply (110121) and no reply (110122).
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110123");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110123";
                        return false;
                    }
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110121");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110121";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110122");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110122";
                return false;
            }
        }

        /// <summary>
        /// 读取国家码 (读取ws63设备国家码)
        /// </summary>
        /// <returns></returns>
        public bool GetCountryCodeV2(SetCountryCodeReqV2 CountryCode)
        {
            // A null rsp is handled like a negative reply (110121), even though the exchange
            // itself completed.
            if (bleComServer.GetCountryCodeV2(out GetCountryCodeRspV2 rsp, 50, 60))
            {
                if(rsp != null)
                {
                    if (rsp.Ret)
                    {
                        // The expected value is the compact JSON that Newtonsoft produces for the
                        // object sent earlier. The device's Info must match it character for
                        // character, including property order and spacing.
                        string strCountryCode = JsonConvert.SerializeObject(CountryCode);
                        if (rsp.Info == strCountryCode)
                        {
                            logInfo.Message = "读取国家码成功";
                            logInfo.Result = true;
                            Log.Log.SetInfo(logInfo);
                            return true;
                        }
                        else
                        {
                            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110123");
                            logInfo.Result = false;
                            Log.Log.SetInfo(logInfo);
                            errorMsgInfo.Msg = logInfo.Message;
                            ErrorCode = "110123";
                            return false;
                        }
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110121");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110121";
                        return false;
                    }
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110121");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110121";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110122");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110122";
                return false;
            }
        }
        /// <summary>
        /// 复位设备
        /// </summary>
        /// <returns></returns>
        public bool Reset()
        {
            // Single call; the outcome depends only on whether a reply arrived, and rsp.Ret is not
            // inspected.
            if (bleComServer.ModuleReset(out BaseRsp rsp, 3, 300))
            {
                logInfo.Message = "复位成功";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                return true;
            }
            else
            {
                // Both outcomes record Result = true, and errorMsgInfo and ErrorCode are not
                // touched, so only the return value tells a failed reset apart.
                logInfo.Message = "复位失败:固件返回错误信息";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                return false;
            }
        }
        /// <summary>
        /// Reads back the stored configuration. On success it converts the MAC to the cloud's
        /// order, so the filled rsp can feed CloudCheck or TokenCloudCheck directly.
        /// </summary>
        public bool GetConfig(ref GetConfigInfoRsp rsp)
        {
            if (bleComServer.GetConfigInfo(out rsp, 30, 100))
            {
                if (rsp.Ret)
                {
                    logInfo.Message = "读取配置成功";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    // Undoes the reversal applied in SetConfig. For example, a stored
                    // "5F4E3D2C1B0A" is returned as "0A1B2C3D4E5F".
                    rsp.Mac = GetReverseMac(rsp.Mac);
                    return true;
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110131");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110131";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110132");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110132";
                return false;
            }
        }

        /// <summary>
        /// 云端检查
        /// </summary>
        /// <param name="configInfoRsp"></param>
        /// <returns></returns>
        public bool CloudCheck(GetConfigInfoRsp configInfoRsp, GetMasterFirmwareFingerRsp firmwareFingerRsp, string Sn, string requestId, string nodecode, string validata = "s.pt.dev.production.auth.validate")
        {
            // Every identity value sent comes from the device read-back (uuid, key, MAC), not from
            // the authorization reply. The cloud therefore checks what the device actually holds.
            // The interface name defaults to the validate endpoint but can be overridden.
            var req = new
            {
                tokenId = tokenInfo.result.Id,
                uuid = configInfoRsp.Uuid,
                accessKey = configInfoRsp.Auzkey,
                sftVersion = SoftwareInfo.SftVersion,
                sn = Sn,
                mac = configInfoRsp.Mac,
                requestId = requestId,
                nodeCode = nodecode,
            };
            // Only the success flag, errorCode and errorMsg of the reply are used here.
            var rsp = CalrebexCloudHelp.CallRemoteInterface<object, ValidateRsp>(req, validata);
            if (rsp == null)
            {
                string log = Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }
            if (rsp.success)
            {
                string log = Function.GetThemeDictionarytostring("Lang_CloudValidateSuccess");
                // On success nothing is written to logInfo, so the log keeps the previous step's
                // record.
                setContent(log, 0.95, BackgroundColor.DarkOrangeColor);
                return true;
            }
            else
            {
                string log = Function.GetThemeDictionarytostring("Lang_CloudValidateFailed");
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_CloudValidateFailed") + rsp.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                // As in Register, the server's code is passed through as ErrorCode.
                ErrorCode = rsp.errorCode;
                return false;
            }
        }

        /// <summary>
        /// 云端检查
        /// </summary>
        /// <param name="configInfoRsp"></param>
        /// <returns></returns>
        public bool TokenCloudCheck(GetConfigInfoRsp configInfoRsp, GetMasterFirmwareFingerRsp firmwareFingerRsp, string Sn, string validate)
        {
            // Same validation without requestId or nodeCode. On success it also updates the
            // token's counters from the reply.
            var req = new
            {
                tokenId = tokenInfo.result.Id,
                uuid = configInfoRsp.Uuid,
                accessKey = configInfoRsp.Auzkey,
                sftVersion = SoftwareInfo.SftVersion,
                sn = Sn,
                mac = configInfoRsp.Mac,
            };
            var rsp = CalrebexCloudHelp.CallRemoteInterface<object, ValidateRsp>(req, validate);
            if (rsp == null)
            {
                string log = Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }
            if (rsp.success)
            {
                string log = Function.GetThemeDictionarytostring("Lang_CloudValidateSuccess");
                setContent(log, 0.95, BackgroundColor.DarkOrangeColor);
                // The total amount is replaced only for tokens in replacement mode, while the used
                // count is always refreshed from successAmount.
                if (tokenInfo.result.TokenReplacement)
                {
                    tokenInfo.result.Amount = rsp.result.amount;
                }
                tokenInfo.result.UsedAmount = rsp.result.successAmount;
                // MvvmLight delivers this only to recipients registered for TokenInfoModel under
                // the "TokenInfo" token. The same mutable instance is shared, not a copy.
                Messenger.Default.Send(tokenInfo, "TokenInfo");
                return true;
            }
            else
            {
                string log = Function.GetThemeDictionarytostring("Lang_CloudValidateFailed");
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_CloudValidateFailed") + rsp.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = rsp.errorCode;
                return false;
            }
        }

        /// <summary>
        /// 参数文件传输
        /// </summary>
        /// <returns></returns>
        public bool ParametricFileTransfer()
        {
            // 240 data bytes per packet. For example, 500 bytes give 500 / 240 = 2 with remainder
            // 20, so 3 packets, the last holding 500 - 2 * 240 = 20 bytes.
            int Pack_Size = 240;//每包大小
            // The buffer is passed by ref, so the reader may replace it. The packet count is
            // computed from whatever length the buffer has after the call. If it still holds
            // 200000 bytes, that gives 833 full packets plus an 80-byte one, 834 in total.
            byte[] mergeBuffer = new byte[200000];

            Function.ReadFileToByteArray(tokenInfo.ConfigPath, ref mergeBuffer);

            //总包数
            int packageNum = Convert.ToInt32(mergeBuffer.Length / Pack_Size);
            packageNum = (mergeBuffer.Length % Pack_Size == 0) ? packageNum : (packageNum + 1);

            // A file that fits in one packet is sent raw, with no two-byte index and no start or
            // end frames. Larger files use the framed sequence below.
            if (packageNum == 1)
            {

                for (int i = 1; i <= packageNum; i++)
                {
                    // The ternary sizes the last packet to the remaining bytes, and every other
                    // packet to 240. With one packet this is the whole buffer.
                    byte[] tempBuffer = new byte[(i == packageNum) ? (mergeBuffer.Length - (i - 1) * Pack_Size) : Pack_Size];
                    Array.Copy(mergeBuffer, (i - 1) * Pack_Size, tempBuffer, 0, (i == packageNum) ? (mergeBuffer.Length - (i - 1) * Pack_Size) : Pack_Size);
                    // The receive buffer is cleared before each packet, so every reply check
                    // starts clean.
                    bleComServer.ConnectEntity.ClearBuffer();
                    if (bleComServer.ParametricFileTransfer(tempBuffer, out BaseRsp rsp, 500, 20))
                    {
                        if (!rsp.Ret)
                        {
                            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110222");
                            logInfo.Result = false;
                            Log.Log.SetInfo(logInfo);
                            errorMsgInfo.Msg = logInfo.Message;
                            ErrorCode = "110222";
                            return false;
                        }
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110221");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110221";
                        return false;
                    }
                }
            }
            else
            {
                // The transfer is announced with command "9", the packet count, and a CRC32 over
                // the entire buffer. The device can then check the reassembled data against it.
                var req = new StartSubcontractReq()
                {
                    cmd = "9",
                    PackageNum = packageNum,
                    Crc32 = FileToCRC32.GetCRC32(mergeBuffer)
                };

                // If the announcement is refused or unanswered, no packets are sent.
                if (bleComServer.StartSubcontract(req, out BaseRsp rsp1, 50, 50))
                {
                    if (!rsp1.Ret)
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110223");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110223";
                        return false;
                    }
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110224");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110224";
                    return false;
                }

                for (int i = 1; i <= packageNum; i++)
                {
                    // Each framed packet is 2 bytes longer than its payload, and the payload is
                    // copied starting at offset 2.
                    byte[] tempBuffer = new byte[((i == packageNum) ? (mergeBuffer.Length - (i - 1) * Pack_Size) : Pack_Size) + 2];
                    Array.Copy(mergeBuffer, (i - 1) * Pack_Size, tempBuffer, 2, (i == packageNum) ? (mergeBuffer.Length - (i - 1) * Pack_Size) : Pack_Size);
                    // The zero-based packet index is stored big-endian in the first two bytes. For
                    // example, packet i = 300 has index 299, giving bytes 1 and 43. Indexes up to
                    // 65535 fit.
                    tempBuffer[0] = (byte)((i - 1) / 256);
                    tempBuffer[1] = (byte)((i - 1) % 256);
                    bleComServer.ConnectEntity.ClearBuffer();
                    // Each packet gets one attempt. The first failure aborts the whole transfer
                    // without sending the end frame.
                    if (bleComServer.ParametricFileTransfer(tempBuffer, out BaseRsp rsp3, 500, 20))
                    {
                        if (!rsp3.Ret)
                        {
                            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110222");
                            logInfo.Result = false;
                            Log.Log.SetInfo(logInfo);
                            errorMsgInfo.Msg = logInfo.Message;
                            ErrorCode = "110222";
                            return false;
                        }
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110221");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110221";
                        return false;
                    }
                }

                // The end frame is sent only after every packet has been accepted. A negative
                // reply maps to 110225 and no reply to 110226.
                if (bleComServer.EndSubcontract(out BaseRsp rsp2, 50, 50))
                {
                    if (!rsp2.Ret)
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110225");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110225";
                        return false;
                    }
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110226");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110226";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 传输数据
        /// </summary>
        /// <param name="datamodel"></param>
        /// <returns></returns>
        public bool DataWrite(string cmd, string datamodel)
        {
            // Uses the same framing as ParametricFileTransfer, but always with start and end
            // frames, even for a single packet, and with the command chosen by the caller. The
            // text is sent as UTF-8 bytes.
            int Pack_Size = 240;//每包大小
            byte[] mergeBuffer = Encoding.UTF8.GetBytes(datamodel);

            // Empty text gives 0 packets. The start frame then announces 0 packets and the end
            // frame follows directly.
            int packageNum = Convert.ToInt32(mergeBuffer.Length / Pack_Size);
            packageNum = (mergeBuffer.Length % Pack_Size == 0) ? packageNum : (packageNum + 1);

            var req = new StartSubcontractReq()
            {
                cmd = cmd,
                PackageNum = packageNum,
                Crc32 = FileToCRC32.GetCRC32(mergeBuffer)
            };


            // No receive-buffer clearing happens anywhere in this method.
            if (bleComServer.StartSubcontract(req, out BaseRsp rsp1, 50, 50))
            {
                if (!rsp1.Ret)
                {
                    logInfo.Message = "命令" + cmd + " " + Function.GetThemeDictionarytostring("Lang_110223");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110223";
                    return false;
                }
            }
            else
            {
                logInfo.Message = "命令" + cmd + " " + Function.GetThemeDictionarytostring("Lang_110224");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110224";
                return false;
            }

            for (int i = 1; i <= packageNum; i++)
            {
                // Packet layout matches the framed file transfer: a big-endian index in bytes 0
                // and 1, followed by up to 240 payload bytes.
                byte[] tempBuffer = new byte[((i == packageNum) ? (mergeBuffer.Length - (i - 1) * Pack_Size) : Pack_Size) + 2];
                Array.Copy(mergeBuffer, (i - 1) * Pack_Size, tempBuffer, 2, (i == packageNum) ? (mergeBuffer.Length - (i - 1) * Pack_Size) : Pack_Size);
                tempBuffer[0] = (byte)((i - 1) / 256);
                tempBuffer[1] = (byte)((i - 1) % 256);

               
                // Each packet gets up to three attempts. An accepted reply breaks out to the next
                // packet, and only the third consecutive failure aborts.
                for (int j = 0; j < 3; j++)
                {
                    if (bleComServer.SendHomekitDatas(tempBuffer, out BaseRsp rsp3, 100, 20))
                    {
                        if (rsp3.Ret)
                            break;
                        else
                        {
                            if (j == 2)
                            {
                                // Packet failures here set errorMsgInfo.Msg but leave ErrorCode
                                // unchanged.
                                logInfo.Message = "命令" + cmd + " " + "写入数据错误：固件返回错误信息";
                                logInfo.Result = false;
                                Log.Log.SetInfo(logInfo);
                                errorMsgInfo.Msg = logInfo.Message;
                                return false;
                            }
                        }
                    }
                    else
                    {
                        if (j == 2)
                        {
                            logInfo.Message = "命令" + cmd + " " + "写入数据错误：固件无返回信息";
                            logInfo.Result = false;
                            Log.Log.SetInfo(logInfo);
                            errorMsgInfo.Msg = logInfo.Message;
                            return false;
                        }
                    }
                }
            }
            // The end frame also gets up to three attempts. The first accepted reply returns true,
            // and only a failure on the third attempt sets 110225 or 110226.
            for (int i = 0; i < 3; i++)
            {
                if (bleComServer.EndSubcontract(out BaseRsp rsp2, 50, 50))
                {
                    if (!rsp2.Ret)
                    {
                        if (i == 2)
                        {
                            logInfo.Message = "命令" + cmd + " " + Function.GetThemeDictionarytostring("Lang_110225");
                            logInfo.Result = false;
                            Log.Log.SetInfo(logInfo);
                            errorMsgInfo.Msg = logInfo.Message;
                            ErrorCode = "110225";
                            return false;
                        }
                    }
                    else return true;
                }
                else
                {
                    if (i == 2)
                    {
                        logInfo.Message = "命令" + cmd + " " + Function.GetThemeDictionarytostring("Lang_110226");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110226";
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 读取Homekit数据进行对比
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ReadHomekit(SendHomekitDataModel model)
        {
            // Single read. The reply is compared field by field against the data that was written.
            if (bleComServer.ReadHomekitDatas(out ReadHomekitRsp rsp, 200, 20))
            {
                if (rsp.Ret)
                {
                    // The fields are checked in a fixed order (Sn, AccessoryName, Manufacture,
                    // Atoken, Auuid, Model, SetupCode, SetupId) and the first mismatch is
                    // reported. Each model field must be non-null, since Equals is called on it,
                    // and the comparison is ordinal and case-sensitive.
                    if (!model.Sn.Equals(rsp.Sn))
                    {
                        logInfo.Message = "对比homekit数据SN失败:send->" + model.Sn + ",recv->" + rsp.Sn;
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        // Every mismatch uses the same code 110225, so the failing field can only
                        // be identified from the message text, which shows the sent and received
                        // values.
                        ErrorCode = "110225";
                        return false;
                    }
                    if (!model.AccessoryName.Equals(rsp.AccessoryName))
                    {
                        logInfo.Message = "对比homekit数据AccessoryName失败:send->" + model.AccessoryName + ",recv->" + rsp.AccessoryName;
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110225";
                        return false;
                    }
                    if (!model.Manufacture.Equals(rsp.Manufacture))
                    {
                        logInfo.Message = "对比homekit数据Manufacture失败:send->" + model.Manufacture + ",recv->" + rsp.Manufacture;
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110225";
                        return false;
                    }
                    if (!model.Atoken.Equals(rsp.Atoken))
                    {
                        logInfo.Message = "对比homekit数据Atoken失败:send->" + model.Atoken + ",recv->" + rsp.Atoken;
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110225";
                        return false;
                    }
                    if (!model.Auuid.Equals(rsp.Auuid))
                    {
                        logInfo.Message = "对比homekit数据Auuid失败:send->" + model.Auuid + ",recv->" + rsp.Auuid;
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110225";
                        return false;
                    }
                    if (!model.Model.Equals(rsp.Model))
                    {
                        logInfo.Message = "对比homekit数据Model失败:send->" + model.Model + ",recv->" + rsp.Model;
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110225";
                        return false;
                    }
                    if (!model.SetupCode.Equals(rsp.SetupCode))
                    {
                        logInfo.Message = "对比homekit数据SetupCode失败:send->" + model.SetupCode + ",recv->" + rsp.SetupCode;
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110225";
                        return false;
                    }
                    if (!model.SetupId.Equals(rsp.SetupId))
                    {
                        logInfo.Message = "对比homekit数据SetupId失败:send->" + model.SetupId + ",recv->" + rsp.SetupId;
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110225";
                        return false;
                    }
                    return true;
                }
                else
                {
                    // Read failures set only the message; ErrorCode is left as it was.
                    logInfo.Message = "读取homekit数据失败：固件返回错误信息";
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    return false;
                }
            }
            else
            {
                logInfo.Message = "读取homekit数据失败：固件无返回信息";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
        }

        /// <summary>
        /// 云端获取homekit数据
        /// </summary>
        /// <returns></returns>
        public bool GetHomekit(string sn, ref GetHomeKitInfoRsp rsp)
        {
            var req = new GetHomeKitInfoReq()
            {
                sn = sn,
            };
            // The filled reply goes back through ref. CheckHomekit later needs its result.auuid.
            rsp = CalrebexCloudHelp.GetHomeKitInfo(req);
            if (rsp == null)
            {
                string log = Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }
            if (rsp.success)
            {
                string log = "云端获取Homekit数据成功";
                // Unlike the other cloud steps, success here passes -1 as the numeric argument,
                // the same value used for failures.
                setContent(log, -1, BackgroundColor.DarkOrangeColor);
                return true;
            }
            else
            {
                string log = "云端获取Homekit数据失败";
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = "云端获取Homekit数据失败" + rsp.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                // Rejection by the service leaves ErrorCode unchanged, and only a null reply sets
                // 110081.
                return false;
            }
        }

        /// <summary>
        /// 上报Homekit值
        /// </summary>
        /// <returns></returns>
        public bool CheckHomekit(string sn, GetHomeKitInfoRsp model)
        {
            // Takes the auuid from a GetHomekit reply, so that call must have succeeded and
            // model.result must be non-null.
            var req = new DevHomekitAtokenReq()
            {
                sn = sn,
                auuid = model.result.auuid,
            };
            // The reply's success flag decides the result, and its errorMsg is appended on
            // failure.
            var rsp = CalrebexCloudHelp.HomekitAtoken(req);
            if (rsp == null)
            {
                string log = Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }
            if (rsp.success)
            {
                string log = "上报Atoken数据成功";
                setContent(log, -1, BackgroundColor.DarkOrangeColor);
                return true;
            }
            else
            {
                string log = "上报Atoken数据失败";
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = "上报Atoken数据失败" + rsp.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
        }

        /// <summary>
        /// 串口收发日志回调
        /// </summary>
        /// <param name="s"></param>
        /// <param name="info"></param>
        public void ServerLog(object s, ComLogInfo info)
        {
        }

        /// <summary>
        /// 令牌替换
        /// </summary>
        /// <param name="tokenId"></param>
        /// <param name="mac"></param>
        /// <param name="sn"></param>
        /// <param name="uuid"></param>
        /// <param name="authKey"></param>
        /// <returns></returns>
        public bool ReplacementCheck(string mac, string sn, string uuid, string tokenId, string authKey)
        {
            // All five identity values are passed in by the caller rather than read from tokenInfo
            // or the device.
            var req = new ReplacementInfoReq()
            {
                Mac = mac,
                Sn = sn,
                Uuid = uuid,
                TokenId = tokenId,
                AuthKey = authKey
            };
            // A null reply means no answer (110081). A reply with success false only fills the
            // messages.
            var rsp = CalrebexCloudHelp.ReplacementInfoCheck(req);
            if (rsp == null)
            {
                string log = Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }
            if (rsp.success)
            {
                string log = Function.GetThemeDictionarytostring("Lang_TokenReplacementCheckSuccess");
                // Success passes 0.95 as the numeric argument, the same value CloudCheck uses.
                setContent(log, 0.95, BackgroundColor.DarkOrangeColor);
                return true;
            }
            else
            {
                string log = Function.GetThemeDictionarytostring("Lang_TokenReplacementCheckFailed");
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_TokenReplacementCheckFailed") + rsp.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                // ErrorCode is not updated on this path.
                return false;
            }
        }
        /// <summary>
        /// 令牌替换
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="tokenId"></param>
        /// <returns></returns>
        public bool ReplacementSnAdd(string sn, string tokenId)
        {
            // Records an SN against a token ID. It follows the same null, success and failure
            // pattern as ReplacementCheck.
            var req = new ReplacementSnAddReq()
            {
                Sn = sn,
                TokenId = tokenId
            };
            var rsp = CalrebexCloudHelp.ReplacementSnAdd(req);
            if (rsp == null)
            {
                string log = Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }
            if (rsp.success)
            {
                string log = Function.GetThemeDictionarytostring("Lang_TokenReplacementAddSuccess");
                setContent(log, 0.95, BackgroundColor.DarkOrangeColor);
                return true;
            }
            else
            {
                string log = Function.GetThemeDictionarytostring("Lang_TokenReplacementAddFailed");
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_TokenReplacementAddFailed") + rsp.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                // ErrorCode is only set for a null reply, not when the service refuses.
                return false;
            }
        }
        /// <summary>
        /// 获取替换的令牌id
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="tokenId"></param>
        /// <param name="rspParas"></param>
        /// <returns></returns>
        public bool ReplacementSnGet(string sn, string tokenId, ref ReplacementSnGetRsp rspParas)
        {
            // The reply, including the replacement token ID it carries, is returned through ref
            // for the caller to use.
            ReplacementSnGetReq Req = new ReplacementSnGetReq()
            {
                Sn = sn,
                TokenId = tokenId,
            };

            rspParas = CalrebexCloudHelp.ReplacementSnGet(Req);

            if (rspParas == null)
            {
                string log = Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }
            if (rspParas.success)
            {
                string log = Function.GetThemeDictionarytostring("Lang_TokenReplacementSnGetSuccess");
                // Success passes 0 as the numeric argument, while failures pass -1 as everywhere
                // else.
                setContent(log, 0, BackgroundColor.DarkOrangeColor);
                return true;
            }
            else
            {
                string log = Function.GetThemeDictionarytostring("Lang_TokenReplacementSnGetFailed");
                setContent(log, -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_TokenReplacementSnGetFailed") + rspParas.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                // As with the other replacement calls, a refusal fills the messages but leaves
                // ErrorCode unchanged.
                return false;
            }
        }
    }
}
