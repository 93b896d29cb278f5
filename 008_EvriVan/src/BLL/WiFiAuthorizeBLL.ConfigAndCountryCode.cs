/*
 * Wraps the module's configuration, country-code, reset and RF-flag commands sent through
 * wiFiComServer so that each step of a test flow returns a plain bool. Every method that can fail
 * records its outcome the same way: it fills the shared logInfo, passes it to Log.Log.SetInfo, and
 * on failure copies the message into errorMsgInfo.Msg and sets ErrorCode, which the caller reads
 * after a false return. SetConfig, GetConfig and GetCountryCode read the shared tokenInfo, so it
 * must be populated before they are called. The read methods clear the connection buffer before
 * sending. SetCountryCodeV2 downloads the country-code text and hands it back through its ref
 * parameter, decoded the same way GetCountryCodeV2 decodes the module's reply.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using EvriVan.Help;
using EvriVan.Log;
using EvriVan.Model;
using Calrebex.Module.ProtocolServer.WiFiCom;
using Newtonsoft.Json.Linq;
using System.Data;
using Calrebex.Module;

namespace EvriVan.BLL
{
    public partial class WiFiAuthorizeBLL
    {
        /// <summary>
        /// Writes the module configuration built from the authorization response and tokenInfo.
        /// Returns true only when the call succeeds and the module's reply has Ret set.
        /// </summary>
        public bool SetConfig(EnterTestModeRsp enterTestModeRsp,AuthModelRsp rspParas)
        {
            // An ExpandoObject only gains the members that are assigned, so an optional field that
            // is skipped below is absent from the object rather than present with a null value.
            dynamic configParas = new System.Dynamic.ExpandoObject();
            configParas.auzkey = rspParas.result.accessKey;
            // The protocol version decides which identifier is sent. For example, version 2 sends
            // prod_idx and no uuid, while version 3 or higher sends uuid and no prod_idx.
            if (enterTestModeRsp.ProtocolVersion < 3)
            {
                configParas.prod_idx = tokenInfo.result.ProductionId;
            }
            else
            {
                configParas.uuid = rspParas.result.uuid;
            }
            configParas.prod_test = Convert.ToBoolean(tokenInfo.result.Test);
            // When the token gives a hotspot name, it is used and the password is added only if it
            // is non-empty. When the name is empty, "SmartLife" is sent and no password is
            // included, even if the token has one.
            if (!string.IsNullOrEmpty(tokenInfo.result.WifiHotspotName))
            {
                configParas.ap_ssid = tokenInfo.result.WifiHotspotName;
                if (!string.IsNullOrEmpty(tokenInfo.result.WifiPassword))
                {
                    configParas.ap_pwd = tokenInfo.result.WifiPassword;
                }
            }
            else
            {
                configParas.ap_ssid = "SmartLife";
            }
            // pskKey is included only when the module reported IsPskkey while entering test mode.
            if (enterTestModeRsp.IsPskkey)
            {
                configParas.pskKey = rspParas.result.pskKey;
            }

            //authorize
            if (!string.IsNullOrEmpty(tokenInfo.result.ProductId))
            {
                configParas.fac_pin = tokenInfo.result.ProductId;
            }

            // There are two failure codes: 110101 when the module replied but Ret is false, and
            // 110102 when SetConfigInfo itself returned false.
            if (wiFiComServer.SetConfigInfo(configParas, out BaseRsp rsp, 50, 90))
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
        /// Sends the prepared request unchanged. It uses 110111 when the module rejects the request
        /// and 110112 when the call fails.
        /// </summary>
        public bool SetCountryCode(SetCountryCodeReq req)
        {
            if (wiFiComServer.SetCountryCode(req, out BaseRsp rsp,50,60))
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

        public bool SetCountryCodeV2(TokenInfoModel takeInfo,ref string CountryCodeV2)
        {
            // A failed request throws from GetResponse rather than returning null, so the false
            // branch below only covers a response that is not an HttpWebResponse. The response and
            // its stream are closed once the body is read.
            var myResponse =
                            ((HttpWebRequest)WebRequest.Create(takeInfo.result.PowerParamFileUrl)).GetResponse() as HttpWebResponse;
            // The null-conditional only guards the cast. The null check on the next line keeps
            // streamResponse from being used when it is null.
            Stream streamResponse = myResponse?.GetResponseStream();
            if (myResponse != null)
            {
                using (var memory = new MemoryStream())
                {
                    streamResponse.CopyTo(memory);
                    myResponse.Close();
                    var backBytes = memory.ToArray();
                    // Encoding.Default depends on the runtime: the system ANSI code page on .NET
                    // Framework and UTF-8 on .NET Core. GetCountryCodeV2 decodes with the same
                    // encoding, so the two strings stay comparable.
                    CountryCodeV2 = System.Text.Encoding.Default.GetString(backBytes);
                }
            }
            else
            {
                return false;
            }
            // CountryCodeV2 is assigned before this write, so the caller receives the downloaded
            // text even when the write then fails. The error codes match SetCountryCode, so a code
            // alone does not show which version failed.
            if (wiFiComServer.SetCountryCodeV2(CountryCodeV2.ToBytes(), out BaseRsp rsp, 10, 300))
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
        /// On failure this neither logs nor sets ErrorCode or errorMsgInfo, so those keep whatever
        /// an earlier step left in them.
        /// </summary>
        public bool Reset()
        {
            if (wiFiComServer.ModuleReset(3, 300))
            {
                logInfo.Message = "复位成功";
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the configuration into rsp and, when the firmware asks for it, checks that its
        /// Fac_pin matches the token's ProductId.
        /// </summary>
        public bool GetConfig(ref ConfigInfoReqAndRsp rsp)
        {
            // Clearing first stops leftover bytes from an earlier exchange from being parsed as
            // this reply.
            wiFiComServer.ConnectEntity.ClearBuffer();
            if (wiFiComServer.GetConfigInfo(out rsp, 60,50))
            {
                if (rsp.Ret)
                {
                    // The PIN/PID check applies only when the firmware reports one of these flags.
                    // It passes when both sides are empty or both are equal. A mismatch returns
                    // false, logs Result as false and sets ErrorCode 110131.
                    if (rsp.Check_pin||rsp.Check_pid)
                    {
                        if (string.IsNullOrEmpty(tokenInfo.result.ProductId) && string.IsNullOrEmpty(rsp.Fac_pin))
                        {
                            logInfo.Message = "读取配置成功";
                            logInfo.Result = true;
                            Log.Log.SetInfo(logInfo);
                            return true;
                        }
                        else
                        {
                            // Example: ProductId "" and Fac_pin "ABC" fails the both-empty test
                            // and then differs, giving 110131. ProductId "ABC" with Fac_pin "ABC"
                            // falls through to the success path below. The comparison is exact and
                            // case-sensitive.
                            if (rsp.Fac_pin != tokenInfo.result.ProductId)
                            {
                                // Unlike the other failures, this message is a fixed text that
                                // carries both values rather than a localized dictionary entry. It
                                // shares code 110131 with the Ret-false case below, so only the
                                // message tells the two apart.
                                logInfo.Message = "生产识别码匹配失败：固件：" + rsp.Fac_pin + " Token：" + tokenInfo.result.ProductId;
                                logInfo.Result = false;
                                Log.Log.SetInfo(logInfo);
                                errorMsgInfo.Msg = logInfo.Message;
                                ErrorCode = "110131";
                                return false;
                            }
                        }
                    }
                    logInfo.Message = "读取配置成功";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110131");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110131";
                return false;
            }
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110132");
            logInfo.Result = false;
            Log.Log.SetInfo(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110132";
            return false;
        }
        /// <summary>
        /// Performs the same read as GetConfig without the PIN/PID comparison. It still returns rsp
        /// to the caller and uses the same error codes, 110131 and 110132.
        /// </summary>
        public bool GetConfigReplacementInfoCheck(ref ConfigInfoReqAndRsp rsp)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            if (wiFiComServer.GetConfigInfo(out rsp, 60, 50))
            {
                if (rsp.Ret)
                {
                    logInfo.Message = "读取配置成功";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110131");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110131";
                return false;
            }
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110132");
            logInfo.Result = false;
            Log.Log.SetInfo(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110132";
            return false;
        }
        /// <summary>
        /// Checks that the module's country code equals tokenInfo.result.CountryCode, using
        /// ordinal, case-sensitive string equality.
        /// </summary>
        public bool GetCountryCode()
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            // Three failure codes apply: 110122 when the call fails, 110121 when Ret is false, and
            // 110123 when the read succeeded but the values differ.
            if (wiFiComServer.GetCountryCode(out GetCountryCodeRsp rsp, 50, 60))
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
        /// Checks the module's raw country-code data against the given string, normally the text
        /// that SetCountryCodeV2 downloaded.
        /// </summary>
        public bool GetCountryCodeV2(string CountryCode)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            if (wiFiComServer.GetCountryCodeV2(out byte[] data, 50,60))
            {
                // A successful call with null data is treated like a rejected read and uses code
                // 110121 rather than 110123.
                if (data!=null)
                {
                    var countryCode = System.Text.Encoding.Default.GetString(data);
                    // The comparison is exact, so any difference in whitespace, line endings or
                    // extra bytes between the downloaded file and the module's data gives 110123.
                    if (CountryCode == countryCode)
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
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110122");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110122";
                return false;
            }

        }

        /// <summary>
        /// Returns true only when the RF check call succeeds and Ret is set. It uses 110442 when
        /// the module replies with Ret false and 110441 when the call itself fails.
        /// </summary>
        public bool GetCheckRF()
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            if (wiFiComServer.GetCheckRf(out BaseRsp rsp, 50, 60))
            {
                if (rsp.Ret)
                {
                    logInfo.Message = "读取RF标志位成功";
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110442");
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110442";
                return false;
            }
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110441");
            logInfo.Result = false;
            Log.Log.SetInfo(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110441";
            return false;
        }
    }
}
