/*
 * Runs one module through a production authorization sequence by pairing serial commands sent
 * through a SubGComServer with calls to a cloud service. Each public step returns true or false.
 * On failure it writes a localized message into logInfo, logs it, copies it into errorMsgInfo.Msg
 * and usually records a numeric ErrorCode, so a caller can run the steps in order and stop at the
 * first false. Cloud steps also report a text, a number and a color through the constructor's
 * callback. The token used by the cloud and config-file steps arrives through a messenger
 * registration, and TokenCloudCheck sends an updated copy back out.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using System.Drawing;
using Calrebex.Model;
using CalrebexCloudIfLib;
using EvriVan.Common;
using EvriVan.Help;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Style;
using EvriVan.ModuleType.SubG;

namespace EvriVan.BLL
{
    /// <summary>
    /// Holds per-port state across the steps. logInfo is never assigned in this class, yet every
    /// result path writes to it, so the caller must set it before any step runs. tokenInfo.result
    /// is dereferenced without a null check by the cloud calls and the config-file steps, so a
    /// token must have arrived before those run.
    /// </summary>
    public class SubGAuthorizeBLL
    {
        /// <summary>
        /// Port name read from the connection parameters at construction; it stays null when those
        /// parameters are not ComPortParas.
        /// </summary>
        private readonly string _portName;
        /// <summary>
        /// Status callback supplied by the caller. Failure paths pass a localized text, -1 and red.
        /// Success paths pass a value such as 0.8, 0.86 or 0.95 with dark orange.
        /// </summary>
        private Action<string, double, Color> setContent;
        public SettingModel SetModel;

        //设置授权码
        #region 授权参数配置
        public LogBurnAuthorizeInfo logInfo { get; set; }
        /// <summary>
        /// Latest failure text. Steps overwrite Msg on failure and leave it untouched on success,
        /// so after a successful step it can still hold text from an earlier failure.
        /// </summary>
        public ErrorMsgInfoModel errorMsgInfo;
        /// <summary>
        /// Serial command channel shared by every device step. Most steps first call ClearBuffer on
        /// its ConnectEntity so leftover input is not read as the answer to the new command.
        /// </summary>
        public SubGComServer subGComServer { get; set; }
        /// <summary>
        /// Replaced as a whole whenever a TokenInfoModel is sent on the "BllTokenInfo" channel, and
        /// null until the first such message arrives.
        /// </summary>
        public TokenInfoModel tokenInfo { get; set; }
        /// <summary>
        /// Binds this instance to one serial server and one status callback. The Messenger
        /// registration uses this instance as recipient, so tokenInfo always follows whatever was
        /// last broadcast on that channel.
        /// </summary>
        public SubGAuthorizeBLL(SubGComServer _subGComServer, Action<string, double, Color> a)
        {
            subGComServer = _subGComServer;
            setContent = a;
            // The as-cast plus null-conditional makes a non-COM parameter object yield null
            // instead of throwing.
            _portName = (subGComServer.ConnectEntity.GetParas() as ComPortParas)?.PortName;

            Messenger.Default.Register<TokenInfoModel>(this, "BllTokenInfo", msg =>
            {
                this.tokenInfo = msg;
            });
            errorMsgInfo = new ErrorMsgInfoModel();
            // ErrorCode starts empty. Most failing steps replace it, and successful steps leave it
            // as it was.
            ErrorCode = string.Empty;
        }
        /// <summary>
        /// Code of the last failure. For local steps it is the digits of the Lang_ key used for the
        /// message, for example Lang_110011 pairs with "110011"; some cloud steps store the
        /// server's own code instead.
        /// </summary>
        public string ErrorCode { get; set; }
        //切换到模组测试模式
        public bool SwitchTestMode(EnterTestModeReq req, ref EnterTestModeRsp rsp)
        {
            // Sends the test-mode request up to 160 times and returns true on the first attempt
            // the server call reports as successful. rsp is overwritten by each attempt, so after
            // a failure it holds the last reply. The input buffer is not cleared before this loop.
            try
            {
                for (int i = 0; i < 160; i++)
                {
                    if (subGComServer.SwitchTestMode(req, out rsp, 2, 30))
                    {
                        return true; ;
                    }
                }

                // Reached only after all 160 attempts fail. This is the one step that also fills
                // errorMsgInfo.ErrorCode.
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110011");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.errorMsgInfo.ErrorCode = "110011";
                this.ErrorCode = "110011";

                return false;
            }
            catch (Exception ex)
            {
                // Exceptions are printed to the console and rethrown unchanged, so the caller
                // still receives them.
                Console.WriteLine(ex);
                throw;
            }
        }


        //固件指纹
        public bool FirmwareFingerprint(ref GetFirmwareFingerRsp rsp)
        {
            try
            {
                // Clears pending input, then tries up to three times. The loop only continues when
                // GetMasterFirmwareFinger returns false, because any reply it accepts returns from
                // the method whether Ret is true or false.
                subGComServer.ConnectEntity.ClearBuffer();
                for (int i = 0; i < 3; i++)
                {
                    if (subGComServer.GetMasterFirmwareFinger(out rsp, 50, 60))
                    {
                        if (rsp.Ret)
                        {
                            // A reply with an empty name or version fails as 110021 before any
                            // comparison with the token.
                            if (string.IsNullOrEmpty(rsp.FirmwareName) || string.IsNullOrEmpty(rsp.FirmwareVer))
                            {
                                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110021");
                                logInfo.Result = false;
                                Log.Log.SetInfo(logInfo);
                                this.errorMsgInfo.Msg = logInfo.Message;
                                this.ErrorCode = "110021";
                                return false;
                            }
                            else if (rsp.FirmwareName != tokenInfo?.result?.Fingerprint || rsp.FirmwareVer != tokenInfo?.result?.FirmwareVersion)
                            {
                                // Name and version must both equal the token's Fingerprint and
                                // FirmwareVersion. With no token loaded, the null-conditional
                                // chain yields null, which a non-empty name never equals, so the
                                // step fails here as 110022.
                                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110022");
                                logInfo.Result = false;
                                Log.Log.SetInfo(logInfo);
                                // Appends the device pair and the token pair to the shown message
                                // so the two can be compared side by side.
                                this.errorMsgInfo.Msg = logInfo.Message + "\nFirmware：" + rsp?.FirmwareName + " " + rsp?.FirmwareVer + "\nToken：" + tokenInfo?.result?.Fingerprint + " " + tokenInfo?.result?.FirmwareVersion;
                                this.ErrorCode = "110022";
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
                        else
                        {
                            // The device answered but reported Ret false, giving 110023.
                            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110023");
                            logInfo.Result = false;
                            Log.Log.SetInfo(logInfo);
                            this.errorMsgInfo.Msg = logInfo.Message;
                            this.ErrorCode = "110023";
                            return false;
                        }
                    }
                }

                // Reached only when none of the three attempts was accepted, giving 110024.
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110024");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = "110024";
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        //GPIO测试
        public bool GPIOTest()
        {
            // Makes a single attempt. A false return from TestGPIO maps to 110032, and a true
            // return with Ret false maps to 110031.
            subGComServer.ConnectEntity.ClearBuffer();
            if (subGComServer.TestGPIO(out BaseRsp rsp, 400, 20))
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
                    this.errorMsgInfo.Msg = logInfo.Message;
                    this.ErrorCode = "110031";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110032");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = "110032";
                return false;
            }
        }

        //Mac
        public bool GetMac(ref MACRsp rsp)
        {
            subGComServer.ConnectEntity.ClearBuffer();
            // Success depends only on ReadMAC returning true; the reply's Ret is not checked. The
            // MAC text is appended to the success log message.
            if (subGComServer.ReadMAC(out rsp, 200, 50))
            {
                logInfo.Message = "获取Mac成功" + rsp.MAC;
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                return true;
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110072");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = "110072";
                return false;
            }

        }
        //传输参数配置文件
        public bool ParametricFileTransfer()
        {
            subGComServer.ConnectEntity.ClearBuffer();
            // Reads the configuration file named by the token into a 200000-byte buffer passed by
            // ref. Whatever array the helper leaves in datas is what gets both downloaded and
            // hashed below.
            var datas = new byte[200000];
            Function.ReadFileToByteArray(tokenInfo.ConfigPath, ref datas);
            // Three failure codes separate the cases: 110241 when DownloadConfig returns false,
            // 110242 when the device answers with Ret false, and 110243 when the checksums
            // disagree.
            if (subGComServer.DownloadConfig(datas, out ConfigRsp rsp, 3, 1000))
            {
                if (rsp.Ret)
                {
                    var crc = FileToCRC32.GetCRC32(datas);
                    // The device reports its CRC32 as hex text, which is parsed as a 32-bit int.
                    // "1A2B" gives 6699, and an eight-digit value with the top bit set such as
                    // "FFFFFFFF" parses to -1. Text that is not valid hex throws, and nothing here
                    // catches it.
                    if (crc == int.Parse(rsp.Crc32, System.Globalization.NumberStyles.HexNumber))
                    {
                        return true;
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110243");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        // The mismatch message ends with the local CRC and the device CRC in
                        // decimal, separated by a colon.
                        this.errorMsgInfo.Msg = logInfo.Message + crc.ToString() + ":" + int.Parse(rsp.Crc32, System.Globalization.NumberStyles.HexNumber).ToString() + "";
                        this.ErrorCode = "110243";
                        return false;
                    }
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110242");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    this.errorMsgInfo.Msg = logInfo.Message;
                    this.ErrorCode = "110242";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110241");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = "110241";
                return false;
            }
        }
        //检查参数配置文件
        public bool CheckParametricFile()
        {
            subGComServer.ConnectEntity.ClearBuffer();
            // Hashes the local file the same way as ParametricFileTransfer, but only asks the
            // device for the CRC of the configuration it already holds, so no data is sent.
            var datas = new byte[200000];
            Function.ReadFileToByteArray(tokenInfo.ConfigPath, ref datas);
            // Codes follow the transfer step's pattern: 110251 when QueryConfig returns false,
            // 110252 for Ret false, and 110253 for a CRC mismatch.
            if (subGComServer.QueryConfig(out ConfigRsp rsp, 3, 1000))
            {
                if (rsp.Ret)
                {
                    var crc = FileToCRC32.GetCRC32(datas);
                    if (crc == int.Parse(rsp.Crc32, System.Globalization.NumberStyles.HexNumber))
                    {
                        return true;
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110253");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        this.errorMsgInfo.Msg = logInfo.Message + crc.ToString() + ":" + int.Parse(rsp.Crc32, System.Globalization.NumberStyles.HexNumber).ToString() + "";
                        this.ErrorCode = "110253";
                        return false;
                    }
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110252");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    this.errorMsgInfo.Msg = logInfo.Message;
                    this.ErrorCode = "110252";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110251");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = "110251";
                return false;
            }
        }
      public bool TestRF(RFTestReq req, ref RFTestRsp rsp)
      {
            // Signal check. The reply's Recieve field is either the literal text "false", which
            // fails with 110062, or numeric text compared against a threshold of 18.
            subGComServer.ConnectEntity.ClearBuffer();
            if (subGComServer.TestRF(req, out rsp, 200, 100))
            {
                if (rsp.Recieve == "false")
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110062");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    this.errorMsgInfo.Msg = logInfo.Message;
                    this.ErrorCode = "110062";
                    return false;
                }
                else
                {
                    // A value of 18 or more passes, so "25" logs success with 25 appended, while
                    // "12" fails with 110061. Any other non-numeric text makes int.Parse throw
                    // FormatException, which is not caught here.
                    if (int.Parse(rsp.Recieve) >= 18)
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_01006")+rsp.Recieve;
                        logInfo.Result = true;
                        Log.Log.SetInfo(logInfo);
                        return true;
                    }
                    else if (int.Parse(rsp.Recieve) < 18)
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110061") + rsp.Recieve;
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        this.errorMsgInfo.Msg = logInfo.Message;
                        this.ErrorCode = "110061";
                        return false;
                    }
                    logInfo.Message = "RSSI检测失败：未知错误";
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    this.errorMsgInfo.Msg = logInfo.Message;
                    return false;
                }
            }
            else
            {
                // TestRF itself returned false, giving 110063.
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110063");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = "110063";
                return false;
            }
        }

        //写入PID
        public bool SetPid(PIDReq req)
        {
            // Writes the PID in a single attempt. WritePID returning false gives 110261, and a
            // reply with Ret false gives 110262.
            subGComServer.ConnectEntity.ClearBuffer();
            if (subGComServer.WritePID(req, out BaseRsp rsp, 100, 50))
            {
                if (rsp.Ret)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_01026");
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110262");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    this.errorMsgInfo.Msg = logInfo.Message;
                    this.ErrorCode = "110262";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110261");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = "110261";
                return false;
            }
        }
        /// <summary>
        /// Asks the cloud endpoint "s.pt.dev.production.auth" to authorize one serial number. The
        /// request carries the token Id, the SN, the software version, an empty MAC and the
        /// caller's requestId. The reply is returned through rspParas on every path so the caller
        /// can read errorMsg or result. A null reply counts as a network failure (110081); success
        /// false gives 110082 with the server's errorMsg appended.
        /// </summary>
        public bool Register(ref AuthModelRsp rspParas, string Sn, string requestId)
        {
            dynamic postParas = new System.Dynamic.ExpandoObject();
            //接口参数：tokenId
            postParas.tokenId = tokenInfo.result.Id;
            postParas.sn = Sn;
            postParas.sftVersion = SoftwareInfo.SftVersion;
            postParas.mac = string.Empty;
            postParas.requestId = requestId;

            rspParas = CalrebexCloudHelp.CallRemoteInterface<object, AuthModelRsp>(postParas, "s.pt.dev.production.auth");
             if (rspParas == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                //云授权失败
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = "110081";

                return false;
            }
            else if (rspParas.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_GetKeySuccess"), 0.8, BackgroundColor.DarkOrangeColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_GetKeySuccess");
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                return true;
            }
            else
            {
                setContent(Function.GetThemeDictionarytostring("Lang_GetKeyFailed"), -1, BackgroundColor.RedColor);
                //云授权失败
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110082") + "," + rspParas.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = "110082";
                return false;
            }
        }

        /// <summary>
        /// Token-based counterpart of Register. It posts the same fields without requestId to
        /// "s.pt.dev.production.token.auth", and its reply handling and status reports match
        /// Register's.
        /// </summary>
        public bool TokenRegister(ref AuthModelRsp rspParas, string Sn)
        {
            dynamic postParas = new System.Dynamic.ExpandoObject();
            //接口参数：tokenId
            postParas.tokenId = tokenInfo.result.Id;
            postParas.sn = Sn;
            postParas.sftVersion = SoftwareInfo.SftVersion;
            postParas.mac = string.Empty;

            rspParas = CalrebexCloudHelp.CallRemoteInterface<object, AuthModelRsp>(postParas, "s.pt.dev.production.token.auth");
            if (rspParas == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                //云授权失败
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
            else if (rspParas.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_GetKeySuccess"), 0.8, BackgroundColor.DarkOrangeColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_GetKeySuccess");
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                return true;
            }
            else
            {
                setContent(Function.GetThemeDictionarytostring("Lang_GetKeyFailed"), -1, BackgroundColor.RedColor);
                //云授权失败
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110082") + "," + rspParas.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes the authorization key to the device in one attempt. A false return gives 110401,
        /// and a reply with Ret false gives 110402.
        /// </summary>
        public bool SetAuzkey(AuzkeyReq req)
        {
            subGComServer.ConnectEntity.ClearBuffer();
            if (subGComServer.SetAuzkey(req, out BaseRsp rsp, 3, 1000))
            {
                if (rsp.Ret)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_01040");
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110402");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    this.errorMsgInfo.Msg = logInfo.Message;
                    this.ErrorCode = "110402";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110401");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = "110401";
                return false;
            }
        }
    
        /// <summary>
        /// Reads the key back from the device. The Uuid in this reply is what CloudCheck and
        /// TokenCloudCheck later send to the cloud. A false return gives 110411, and Ret false
        /// gives 110412.
        /// </summary>
        public bool GetAuzkey(ref AuzkeyRsp rsp)
        {
            subGComServer.ConnectEntity.ClearBuffer();
            if (subGComServer.GetAuzkey(out rsp, 3, 1000))
            {
                if (rsp.Ret)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_01041");
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110412");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    this.errorMsgInfo.Msg = logInfo.Message;
                    this.ErrorCode = "110412";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110411");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = "110411";
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Makes up to three read attempts after a single buffer clear. Success depends only on
        /// ReadPID returning true and logs the same Lang_01026 text as SetPid. Three misses give
        /// 110271.
        /// </summary>
        public bool GetPid(ref PIDRsp rsp)
        {
            subGComServer.ConnectEntity.ClearBuffer();
            for (int i = 0; i < 3; i++)
            {
                if (subGComServer.ReadPID(out rsp, 15, 300))
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_01026");
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
            }
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110271");
            logInfo.Result = false;
            Log.Log.SetInfo(logInfo);
            this.errorMsgInfo.Msg = logInfo.Message;
            this.ErrorCode = "110271";
            return false;
        }

        //获取FirmwareKey
        public bool GetFirmwareKey(ref string FirmwareKey, string mac)
        {
            // Requests a signature for this MAC and token, using a fixed firmware name and the
            // version string "1.0". On success the result's sign is handed back for a later
            // SetFirmwareKey.
            GetModuleSignRspParas model = CalrebexCloudIf.GetModuleSign(new GetModuleSignReqParas
            {
                mac = mac,
                tokenId = tokenInfo.result.Id,
                firmwareName = "calrebex_zigbee",
            }, "1.0");

            // A null reply counts as a network failure, giving 110081.
            if (model == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = "110081";
                return false;
            }
            else if (model.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_01029"), 0.86, BackgroundColor.DarkOrangeColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_01029");
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                // FirmwareKey is written only on this path; on failure it keeps the caller's
                // value.
                FirmwareKey = model.result.sign;
                return true;
            }
            else
            {
                setContent(Function.GetThemeDictionarytostring("Lang_11029"), -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110292") + model.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                // When the server refuses, ErrorCode takes the server's own code rather than a
                // local one.
                this.ErrorCode = model.errorCode;
                return false;
            }
        }

        /// <summary>
        /// Writes the firmware key in one attempt. A false return gives 110301, and a reply with
        /// Ret false gives 110302.
        /// </summary>
        public bool SetFirmwareKey(WriteFirmwareKeyReq req)
        {
            subGComServer.ConnectEntity.ClearBuffer();
            if (subGComServer.WriteFirmwareKey(req, out BaseRsp rsp, 3, 1000))
            {
                if (rsp.Ret)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_01029");
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    return true;
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110302");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    this.errorMsgInfo.Msg = logInfo.Message;
                    this.ErrorCode = "110302";
                    return false;
                }

            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110301");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = "110301";
                return false;
            }
        }


        //云端校验
        public bool CloudCheck(AuzkeyRsp auzKeyRsp, AuthModelRsp Rsp, string Sn, string requestId, string nodecode, string validate = "s.pt.dev.production.auth.validate")
        {
            // Posts the device identity and keys for validation. accessKey comes from the
            // registration reply and is null when that reply's result is null. uuid comes from the
            // key read off the device, and SN, requestId and nodeCode are added. The endpoint
            // defaults to the production validate name and can be overridden. Success only reports
            // 0.95 through the callback and writes no log entry.
            dynamic postParas = new System.Dynamic.ExpandoObject();

            //接口参数：tokenId
            postParas.tokenId = tokenInfo.result.Id;
            postParas.mac = string.Empty;
            postParas.requestId = requestId;
            postParas.accessKey = Rsp.result?.accessKey;
            postParas.uuid = auzKeyRsp.Uuid;
            postParas.sftVersion = SoftwareInfo.SftVersion;
            postParas.sn = Sn;
            postParas.nodeCode = nodecode;
            ValidateRsp validateRsp = CalrebexCloudHelp.CallRemoteInterface<object, ValidateRsp>(postParas, validate);

            if (validateRsp == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                //云授权失败
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
            else if (validateRsp.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_CloudValidateSuccess"), 0.95, BackgroundColor.DarkOrangeColor);
                return true;
            }
            else
            {
                setContent(Function.GetThemeDictionarytostring("Lang_CloudValidateFailed"), -1, BackgroundColor.RedColor);
                //云验证失败
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_CloudValidateFailed") + validateRsp.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                // On a server rejection the server's errorCode is stored as ErrorCode.
                this.ErrorCode = validateRsp.errorCode;
                return false;
            }
        }

        //token云端校验
        public bool TokenCloudCheck(AuzkeyRsp auzKeyRsp, AuthModelRsp Rsp, string Sn, string validate)
        {
            // Token counterpart of CloudCheck. It sends neither requestId nor nodeCode, and the
            // caller must supply the endpoint name.
            dynamic postParas = new System.Dynamic.ExpandoObject();

            //接口参数：tokenId
            postParas.tokenId = tokenInfo.result.Id;
            postParas.mac = string.Empty;
            postParas.accessKey = Rsp.result?.accessKey;
            postParas.uuid = auzKeyRsp.Uuid;
            postParas.sftVersion = SoftwareInfo.SftVersion;
            postParas.sn = Sn;
            ValidateRsp validateRsp = CalrebexCloudHelp.CallRemoteInterface<object, ValidateRsp>(postParas, validate);

            if (validateRsp == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                //云授权失败
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = "110081";
                return false;
            }
            else if (validateRsp.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_CloudValidateSuccess"), 0.95, BackgroundColor.DarkOrangeColor);

                // On success the local token is updated from the reply. Amount is replaced only
                // when the token is marked for replacement, while UsedAmount always takes
                // successAmount. A reply with successAmount 41, for example, sets UsedAmount to 41
                // whatever it held before.
                if (tokenInfo.result.TokenReplacement)
                {
                    tokenInfo.result.Amount = validateRsp.result.amount;
                }
                tokenInfo.result.UsedAmount = validateRsp.result.successAmount;
                // The updated token is sent on the "TokenInfo" channel. This instance listens on
                // "BllTokenInfo", so its own registration does not receive this message.
                Messenger.Default.Send(tokenInfo, "TokenInfo");
                return true;
            }
            else
            {
                setContent(Function.GetThemeDictionarytostring("Lang_CloudValidateFailed"), -1, BackgroundColor.RedColor);
                //云验证失败
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_CloudValidateFailed") + validateRsp.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = validateRsp.errorCode; 
                return false;
            }
        }

        //token替换信息校验
        public bool ReplacementCheck(string mac, string sn, string uuid, string tokenId, string authKey)
        {
            // Asks the cloud whether this MAC, SN, uuid, token Id and key fit a token replacement.
            // Unlike the other cloud steps, the token Id comes from the caller rather than from
            // tokenInfo.
            Model.BaseResponse checkRsp = CalrebexCloudHelp.ReplacementInfoCheck(new ReplacementInfoReq { Mac = mac, Sn = sn, Uuid = uuid, TokenId = tokenId, AuthKey = authKey });

            if (checkRsp == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = "110081";
                return false;
            }
            else if (checkRsp.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementCheckSuccess"), 0.95, BackgroundColor.DarkOrangeColor);
                return true;
            }
            else
            {
                setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementCheckFailed"), -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_TokenReplacementCheckFailed") + checkRsp.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
        }

        //token替换sn上传
        public bool ReplacementSnAdd(string sn, string tokenId)
        {
            // Uploads an SN under a token for replacement. A null reply gives 110081, and a server
            // refusal appends its errorMsg to the shown message.
            Model.BaseResponse respose = CalrebexCloudHelp.ReplacementSnAdd(new ReplacementSnAddReq { Sn = sn, TokenId = tokenId });

            if (respose == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = "110081";
                return false;
            }
            else if (respose.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementAddSuccess"), 0.95, BackgroundColor.DarkOrangeColor);
                return true;
            }
            else
            {
                setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementAddFailed"), -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_TokenReplacementAddFailed") + respose.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
        }

        //token替换sn获取
        public bool ReplacementSnGet(string sn, string tokenId, ref ReplacementSnGetRsp rspParas)
        {
            ReplacementSnGetReq replacementSnGetReq = new ReplacementSnGetReq { Sn = sn, TokenId = tokenId };
            // rspParas is assigned before any check, so the caller receives the reply object, or
            // null, on every path. Success reports 0.0 through the callback.
            rspParas = CalrebexCloudHelp.ReplacementSnGet(replacementSnGetReq);

            if (rspParas == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = "110081";
                return false;
            }
            else if (rspParas.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementSnGetSuccess"), 0.0, BackgroundColor.DarkOrangeColor);
                return true;
            }
            else
            {
                setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementSnGetFailed"), -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_TokenReplacementSnGetFailed") + rspParas.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                this.errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
        }
    }
}
