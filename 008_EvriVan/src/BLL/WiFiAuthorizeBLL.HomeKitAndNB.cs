/*
 * Production steps for a device under test, split into cloud queries and firmware commands. Cloud
 * methods build a request and call CalrebexCloudHelp. They treat a null response as a network
 * failure and otherwise follow the response's success flag, showing status through setContent.
 * Firmware methods clear the wiFiComServer connection buffer, send one command and follow the
 * reply's Ret flag. Failure paths write logInfo, log it through Log.Log.SetInfo, copy the text to
 * errorMsgInfo.Msg and often set ErrorCode, so callers read those shared fields after a false
 * return. HomekitDataRead checks the firmware against the same request given to HomekitDataWrite.
 */
using EvriVan.Help;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Style;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalrebexCloudIfLib;
using Calrebex.Module.ProtocolServer;
using Calrebex.Module;
using Calrebex.Module.ProtocolServer.WiFiCom;
using Newtonsoft.Json.Converters;

namespace EvriVan.BLL
{
    public partial class WiFiAuthorizeBLL
    {
        /// <summary>
        /// 获取替换的SN
        /// </summary>
        /// <param name="sn">SN</param>
        /// <param name="tokenId">tokenId</param>
        /// <param name="rspParas">返回参数</param>
        /// <returns></returns>
        public bool ReplacementSnGet(string sn, string tokenId, ref ReplacementSnGetRsp rspParas)
        {
            // Asks the cloud for a replacement SN, keyed by the device SN and a token. rspParas is
            // overwritten with whatever the call returns, so it is null exactly when no response
            // came back, and callers should check the bool before reading it.
            ReplacementSnGetReq reqParas = new ReplacementSnGetReq()
            {
                Sn = sn,
                TokenId = tokenId,
            };
            rspParas = CalrebexCloudHelp.ReplacementSnGet(reqParas);
            // A missing response is treated as a network problem: the red check-network status is
            // shown and ErrorCode becomes 110081, which is the only path in this method that sets
            // ErrorCode.
            if (rspParas == null)
            {
                this.setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                this.logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                this.logInfo.Result = false;
                Log.Log.SetInfo(this.logInfo);
                errorMsgInfo.Msg = this.logInfo.Message;
                ErrorCode = "110081";
                return false;
            }
            else
            {
                // The lowercase success and errorMsg fields of this response decide the outcome;
                // the success branch only shows a status line and writes no log entry.
                if (rspParas.success)
                {
                    this.setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementSnGetSuccess"), 0, BackgroundColor.DarkOrangeColor);
                    return true;
                }
                else
                {
                    this.setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementSnGetFailed"), -1, BackgroundColor.RedColor);
                    // The server's errorMsg is appended straight after the localized text with no
                    // separator, so the log and errorMsgInfo carry both in one string.
                    this.logInfo.Message = Function.GetThemeDictionarytostring("Lang_TokenReplacementSnGetFailed") + (rspParas.errorMsg);
                    this.logInfo.Result = false;
                    Log.Log.SetInfo(this.logInfo);
                    errorMsgInfo.Msg = this.logInfo.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// 获取替换的SN - new
        /// </summary>
        /// <param name="uuid">uuid</param>
        /// <param name="rspParas">返回参数</param>
        /// <returns></returns>
        public bool ReplacementSnGetNew(string uuid, ref QuerySnByUuidRsp rspParas)
        {
            // Follows the same flow as ReplacementSnGet but looks the SN up by uuid alone and
            // reads the PascalCase Success and ErrorMsg fields of QuerySnByUuidRsp. A missing
            // response is reported as 120031 instead of 110081.
            QuerySnByUuidReq reqParas = new QuerySnByUuidReq()
            {
                Uuid = uuid
            };
            rspParas = CalrebexCloudHelp.GetSNByUuid(reqParas);
            if (rspParas == null)
            {
                this.setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                this.logInfo.Message = Function.GetThemeDictionarytostring("Lang_120031");
                this.logInfo.Result = false;
                Log.Log.SetInfo(this.logInfo);
                errorMsgInfo.Msg = this.logInfo.Message;
                ErrorCode = "120031";
                return false;
            }
            else
            {
                if (rspParas.Success)
                {
                    this.setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementSnGetSuccess"), 0, BackgroundColor.DarkOrangeColor);
                    return true;
                }
                else
                {
                    this.setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementSnGetFailed"), -1, BackgroundColor.RedColor);
                    this.logInfo.Message = Function.GetThemeDictionarytostring("Lang_TokenReplacementSnGetFailed") + (rspParas.ErrorMsg);
                    this.logInfo.Result = false;
                    Log.Log.SetInfo(this.logInfo);
                    errorMsgInfo.Msg = this.logInfo.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// 获取Homekit
        /// </summary>
        /// <param name="sn">SN</param>
        /// <param name="rsp">Homekit</param>
        /// <returns></returns>
        public bool GetHomekit(string sn, ref GetHomeKitInfoRsp rsp)
        {
            // Fetches the HomeKit record for an SN. On a true return, rsp holds the cloud
            // response, whose result is the object CheckHomekit reads its auuid from.
            GetHomeKitInfoReq req = new GetHomeKitInfoReq()
            {
                sn = sn,
            };
            rsp = CalrebexCloudHelp.GetHomeKitInfo(req);
            if (rsp == null)
            {
                this.setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                this.logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                this.logInfo.Result = false;
                Log.Log.SetInfo(this.logInfo);
                errorMsgInfo.Msg = this.logInfo.Message;
                ErrorCode = "110081";
                return false;
            }
            else
            {
                if (rsp.success)
                {
                    // These status strings are literals, not looked up through
                    // Function.GetThemeDictionarytostring like the other messages in this class.
                    this.setContent("云端获取Homekit数据成功", -1, BackgroundColor.DarkOrangeColor);
                    return true;
                }
                else
                {
                    this.setContent("云端获取Homekit数据失败", -1, BackgroundColor.RedColor);
                    this.logInfo.Message = "云端获取Homekit数据失败" + rsp.errorMsg;
                    this.logInfo.Result = false;
                    Log.Log.SetInfo(this.logInfo);
                    errorMsgInfo.Msg = this.logInfo.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// 写入Homekit 
        /// </summary>
        /// <param name="req">Homekit</param>
        /// <returns></returns>
        public bool HomekitDataWrite(SetHomekitAtokenReq req)
        {
            // The buffer is cleared before sending so that the reply read back belongs to this
            // command and not to an earlier one.
            wiFiComServer.ConnectEntity.ClearBuffer();

            BaseRsp rsp;
            // There are two kinds of failure. A false return from SetHomekitAtoken falls through
            // to the no-reply message below, while a reply with Ret false means the firmware
            // rejected the data. Neither path sets ErrorCode.
            if (wiFiComServer.SetHomekitAtoken(req, out rsp, 5, 2000))
            {
                if (rsp.Ret)
                {
                    this.logInfo.Message = "写入homekit";
                    this.logInfo.Result = true;
                    Log.Log.SetInfo(this.logInfo);
                    return true;
                }
                else
                {
                    this.logInfo.Message = "写入homekit数据失败：固件返回错误信息";
                    this.logInfo.Result = false;
                    Log.Log.SetInfo(this.logInfo);
                    errorMsgInfo.Msg = this.logInfo.Message;
                    return false;
                }
            }
            this.logInfo.Message = "写入homekit数据失败：固件无返回信息";
            this.logInfo.Result = false;
            Log.Log.SetInfo(this.logInfo);
            errorMsgInfo.Msg = this.logInfo.Message;
            return false;
        }

        /// <summary>
        /// 读取homekit数据
        /// </summary>
        /// <param name="req">Homekit</param>
        /// <returns></returns>
        public bool HomekitDataRead(SetHomekitAtokenReq req)
        {
            // Reads the HomeKit block back from the firmware and compares it with req, the same
            // object passed to HomekitDataWrite; req itself is not sent. Every compared property
            // of req must be non-null, because Equals is called on it and a null would throw
            // NullReferenceException.
            wiFiComServer.ConnectEntity.ClearBuffer();

            GetHomekitAtokenRsp rsp;
            if (wiFiComServer.GetHomekitAtoken(out rsp, 5, 2000))
            {
                if (rsp.Ret)
                {
                    // Fields are compared in a fixed order with ordinal, case-sensitive
                    // string.Equals. The first mismatch stops the check, logs the sent and
                    // received values and sets ErrorCode 110225.
                    if (!req.Sn.Equals(rsp.Sn))
                    {
                        this.logInfo.Message = "对比homekit数据SN失败:send->" + req.Sn + ",recv->" + rsp.Sn;
                        this.logInfo.Result = false;
                        Log.Log.SetInfo(this.logInfo);
                        errorMsgInfo.Msg = this.logInfo.Message;
                        this.ErrorCode = "110225";
                        return false;
                    }
                    if (!req.AccessoryName.Equals(rsp.AccessoryName))
                    {
                        this.logInfo.Message = "对比homekit数据AccessoryName失败:send->" + req.AccessoryName + ",recv->" + rsp.AccessoryName;
                        this.logInfo.Result = false;
                        Log.Log.SetInfo(this.logInfo);
                        errorMsgInfo.Msg = this.logInfo.Message;
                        this.ErrorCode = "110225";
                        return false;
                    }
                    if (!req.Manufacture.Equals(rsp.Manufacture))
                    {
                        this.logInfo.Message = "对比homekit数据Manufacture失败:send->" + req.Manufacture + ",recv->" + rsp.Manufacture;
                        this.logInfo.Result = false;
                        Log.Log.SetInfo(this.logInfo);
                        errorMsgInfo.Msg = this.logInfo.Message;
                        this.ErrorCode = "110225";
                        return false;
                    }
                    if (!req.Atoken.Equals(rsp.Atoken))
                    {
                        this.logInfo.Message = "对比homekit数据Atoken失败:send->" + req.Atoken + ",recv->" + rsp.Atoken;
                        this.logInfo.Result = false;
                        Log.Log.SetInfo(this.logInfo);
                        errorMsgInfo.Msg = this.logInfo.Message;
                        this.ErrorCode = "110225";
                        return false;
                    }
                    if (!req.Auuid.Equals(rsp.Auuid))
                    {
                        this.logInfo.Message = "对比homekit数据Auuid失败:send->" + req.Auuid + ",recv->" + rsp.Auuid;
                        this.logInfo.Result = false;
                        Log.Log.SetInfo(this.logInfo);
                        errorMsgInfo.Msg = this.logInfo.Message;
                        this.ErrorCode = "110225";
                        return false;
                    }
                    // For example, a written Model of "A1" read back as "a1" fails here, and the
                    // message ends with "send->A1,recv->a1".
                    if (!req.Model.Equals(rsp.Model))
                    {
                        this.logInfo.Message = "对比homekit数据Model失败:send->" + req.Model + ",recv->" + rsp.Model;
                        this.logInfo.Result = false;
                        Log.Log.SetInfo(this.logInfo);
                        errorMsgInfo.Msg = this.logInfo.Message;
                        this.ErrorCode = "110225";
                        return false;
                    }
                    if (!req.SetupSalt.Equals(rsp.SetupSalt))
                    {
                        this.logInfo.Message = "对比homekit数据SetupSalt失败:send->" + req.SetupSalt + ",recv->" + rsp.SetupSalt;
                        this.logInfo.Result = false;
                        Log.Log.SetInfo(this.logInfo);
                        errorMsgInfo.Msg = this.logInfo.Message;
                        this.ErrorCode = "110225";
                        return false;
                    }
                    if (!req.SetupVerify.Equals(rsp.SetupVerify))
                    {
                        this.logInfo.Message = "对比homekit数据SetupVerify失败:send->" + req.SetupVerify + ",recv->" + rsp.SetupVerify;
                        this.logInfo.Result = false;
                        Log.Log.SetInfo(this.logInfo);
                        errorMsgInfo.Msg = this.logInfo.Message;
                        this.ErrorCode = "110225";
                        return false;
                    }
                    if (!req.SetupId.Equals(rsp.SetupId))
                    {
                        this.logInfo.Message = "对比homekit数据SetupId失败:send->" + req.SetupId + ",recv->" + rsp.SetupId;
                        this.logInfo.Result = false;
                        Log.Log.SetInfo(this.logInfo);
                        errorMsgInfo.Msg = this.logInfo.Message;
                        this.ErrorCode = "110225";
                        return false;
                    }

                    // ProductData and SetupCode are compared only when the firmware reports Ver
                    // exactly "2.0". Any other version string, such as "2" or "2.00", returns true
                    // after the first nine fields match.
                    if (rsp.Ver == "2.0")
                    {
                        if (!req.ProductData.Equals(rsp.ProductData))
                        {
                            this.logInfo.Message = "对比homekit数据ProductData失败:send->" + req.ProductData + ",recv->" + rsp.ProductData;
                            this.logInfo.Result = false;
                            Log.Log.SetInfo(this.logInfo);
                            errorMsgInfo.Msg = this.logInfo.Message;
                            this.ErrorCode = "110225";
                            return false;
                        }
                        if (!req.SetupCode.Equals(rsp.SetupCode))
                        {
                            this.logInfo.Message = "对比homekit数据SetupCode失败:send->" + req.SetupCode + ",recv->" + rsp.SetupCode;
                            this.logInfo.Result = false;
                            Log.Log.SetInfo(this.logInfo);
                            errorMsgInfo.Msg = this.logInfo.Message;
                            this.ErrorCode = "110225";
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    // A reply with Ret false leaves ErrorCode unchanged, whereas getting no reply
                    // at all sets 110112 below.
                    this.logInfo.Message = "读取homekit数据失败：固件返回错误信息";
                    this.logInfo.Result = false;
                    Log.Log.SetInfo(this.logInfo);
                    errorMsgInfo.Msg = this.logInfo.Message;
                    return false;
                }
            }

            this.logInfo.Message = "读取homekit数据失败：固件无返回信息";
            this.logInfo.Result = false;
            Log.Log.SetInfo(this.logInfo);
            errorMsgInfo.Msg = this.logInfo.Message;
            this.ErrorCode = "110112";
            return false;
        }

        /// <summary>
        /// 检测SN和Homekit的一致性
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool CheckHomekit(string sn, GetHomeKitInfoRsp model)
        {
            // Sends the SN together with the auuid from a GetHomekit response to the cloud
            // HomekitAtoken call. Both model and model.result must be non-null, or building this
            // request throws. The method returns true only for a non-null response with success
            // set.
            DevHomekitAtokenReq req = new DevHomekitAtokenReq()
            {
                sn = sn,
                auuid = model.result.auuid,
            };
            DevHomekitAtokenRsp rsp = CalrebexCloudHelp.HomekitAtoken(req);
            if (rsp == null)
            {
                this.setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                this.logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                this.logInfo.Result = false;
                Log.Log.SetInfo(this.logInfo);
                errorMsgInfo.Msg = this.logInfo.Message;
                ErrorCode = "110081";
                return false;
            }
            else
            {
                if (rsp.success)
                {
                    this.setContent("上报Atoken数据成功", -1, BackgroundColor.DarkOrangeColor);
                    return true;
                }
                else
                {
                    this.setContent("上报Atoken数据失败", -1, BackgroundColor.RedColor);
                    this.logInfo.Message = "上报Atoken数据失败" + rsp.errorMsg;
                    this.logInfo.Result = false;
                    Log.Log.SetInfo(this.logInfo);
                    errorMsgInfo.Msg = this.logInfo.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// Downloads a file and returns its text synchronously. The file goes to
        /// ExternalFiles\FFSInfo under _workDir, and the folder is created if missing.
        /// CalrebexCloudIf.DownloadFile reports completion through workComplete, and the caller
        /// blocks on the event until then; content stays empty on failure.
        /// </summary>
        private bool DownloadFile(string url, string md5, int size, string fileName, out string content)
        {
            content = "";
            CalrebexCloudIf calrebexCloudIf = new CalrebexCloudIf();
            ManualResetEvent _qResetEvent = new ManualResetEvent(false);
            string _fileTempFolder = Path.Combine(_workDir, "ExternalFiles\\FFSInfo");
            if (!Directory.Exists(_fileTempFolder))
                Directory.CreateDirectory(_fileTempFolder);
            string _sFileName = Path.Combine(_fileTempFolder, fileName);
            bool isSuccess = false;
            DownloadFileReqParas bankCardListReqParas = new DownloadFileReqParas
            {
                url = url,
                md5 = md5,
                fileSize = size,
                DestinationFile = _sFileName,
                workComplete = (s, e) =>
                {
                    // e.Result must hold a boxed bool, or the cast throws inside the callback.
                    // isSuccess is written before Set, and WaitOne on the calling thread orders
                    // that write before the read below.
                    isSuccess = (bool)e.Result;
                    _qResetEvent.Set();
                },
            };
            calrebexCloudIf.DownloadFile(bankCardListReqParas, "1.0");
            // WaitOne has no timeout, so the method returns only after workComplete has run.
            _qResetEvent.WaitOne();
            if (isSuccess)
            {
                // ReadAllText loads the whole downloaded file into memory, detecting the encoding
                // from a byte order mark and defaulting to UTF-8.
                content = System.IO.File.ReadAllText(_sFileName);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Asks the NB firmware to report the RF flag. A reply with Ret false gives ErrorCode
        /// 110442, and no reply gives 110441.
        /// </summary>
        public bool GetCheckRF2()
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            BaseRsp rsp;
            if (wiFiComServer.NB_GetCheckRf(out rsp, 50, 60))
            {
                if (rsp.Ret)
                {
                    this.logInfo.Message = "读取RF标志位成功";
                    this.logInfo.Result = true;
                    Log.Log.SetInfo(this.logInfo);
                    return true;
                }
                else
                {
                    this.logInfo.Message = Function.GetThemeDictionarytostring("Lang_110442");
                    this.logInfo.Result = true;
                    Log.Log.SetInfo(this.logInfo);
                    errorMsgInfo.Msg = this.logInfo.Message;
                    ErrorCode = "110442";
                    return false;
                }
            }
            this.logInfo.Message = Function.GetThemeDictionarytostring("Lang_110441");
            this.logInfo.Result = false;
            Log.Log.SetInfo(this.logInfo);
            errorMsgInfo.Msg = this.logInfo.Message;
            ErrorCode = "110441";
            return false;
        }

        /// <summary>
        /// Polls SIM detection up to retrycount times, clearing the buffer once before the loop
        /// rather than on each attempt. A retrycount of zero or less skips the loop entirely and
        /// reports the no-reply message.
        /// </summary>
        public bool SIMCardDetection(int retrycount = 5)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            for (int i = 0; i < retrycount; i++)
            {
                BaseRsp rsp;
                // A false return (no reply) goes straight to the next attempt with no pause, while
                // a reply with Ret false waits 1000 ms first. With the default of 5, four rejected
                // replies followed by a fifth cost about 4 s of sleeping before the firmware-error
                // message.
                if (wiFiComServer.NB_SIMCardDetection(out rsp, 5, 600))
                {
                    if (rsp.Ret)
                    {
                        this.logInfo.Message = "SIM卡检测成功";
                        this.logInfo.Result = true;
                        Log.Log.SetInfo(this.logInfo);
                        return true;
                    }
                    else
                    {
                        // Only the last attempt turns a rejected reply into a failure. If the last
                        // attempt instead gets no reply, the loop ends and the no-reply message is
                        // logged even when earlier attempts were rejected; neither failure sets
                        // ErrorCode.
                        if (i == (retrycount - 1))
                        {
                            this.logInfo.Message = "SIM卡检测失败：固件返回错误信息";
                            this.logInfo.Result = true;
                            Log.Log.SetInfo(this.logInfo);
                            errorMsgInfo.Msg = this.logInfo.Message;
                            return false;
                        }
                        Thread.Sleep(1000);
                        continue;
                    }
                }
            }

            this.logInfo.Message = "SIM卡检测失败：固件无返回信息";
            this.logInfo.Result = false;
            Log.Log.SetInfo(this.logInfo);
            errorMsgInfo.Msg = this.logInfo.Message;
            return false;
        }

        /// <summary>
        /// Runs the firmware PSM test while a background task pulses the serial control lines. The
        /// result is true only when NB_PSMTest returns true and the callback has seen a reply with
        /// Ret set and Mode PSM_MODE_TAU_RPO.
        /// </summary>
        public bool PSMTest()
        {
            bool ret = false;
            wiFiComServer.ConnectEntity.ClearBuffer();
            CancellationTokenSource cts = new CancellationTokenSource();
            // The task is created but not started here. Each pass sets RTS high and DTR low, waits
            // 200 ms, drops RTS and waits 300 ms, giving one RTS pulse every 500 ms until cts is
            // cancelled. The token is checked only at the top of the loop, so a pass already in
            // progress finishes after cancellation.
            Task t = new Task(() =>
            {
                while (!cts.Token.IsCancellationRequested)
                {
                    wiFiComServer.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.RTS, true);
                    wiFiComServer.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.DTR, false);
                    Thread.Sleep(200);
                    wiFiComServer.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.RTS, false);
                    Thread.Sleep(300);
                }
            });
            // The callback runs for each receive, and a null response means nothing was parsed
            // yet, so CONTINUE keeps listening. PSM_MODE_OK starts the pulsing task and keeps
            // listening, while PSM_MODE_TAU_RPO sets ret and returns SUCCESS to stop. Any other
            // reply also returns SUCCESS but leaves ret false.
            if (wiFiComServer.NB_PSMTest((PSMTestRsp rsp) =>
            {
                if (rsp == null)
                    return ReceiveControl.CONTINUE;
                else
                {
                    if (rsp.Ret && rsp.Mode == PSMMode.PSM_MODE_OK)
                    {
                        t.Start();
                        return ReceiveControl.CONTINUE;
                    }
                    else if (rsp.Ret && rsp.Mode == PSMMode.PSM_MODE_TAU_RPO)
                    {
                        ret = true;
                        this.logInfo.Message = "PSM测试成功";
                        this.logInfo.Result = true;
                        Log.Log.SetInfo(this.logInfo);
                        return ReceiveControl.SUCCESS;
                    }
                    else
                    {
                        // Ret and Mode are appended through ToString with no separator, so the
                        // message reads as the failure text followed by True or False and then the
                        // mode name.
                        this.logInfo.Message = "PSM测试失败" + rsp.Ret.ToString() + rsp.Mode.ToString();
                        this.logInfo.Result = true;
                        Log.Log.SetInfo(this.logInfo);
                        errorMsgInfo.Msg = this.logInfo.Message;
                        return ReceiveControl.SUCCESS;
                    }
                }
            }, 20, 500))
            {
                // Cancelling on both exit paths ends the pulsing loop if it was started; if the
                // task never started, cancelling the token does nothing to it.
                cts.Cancel();
                return ret;
            }
            cts.Cancel();
            this.logInfo.Message = "PSM测试失败：固件无返回信息";
            this.logInfo.Result = false;
            Log.Log.SetInfo(this.logInfo);
            errorMsgInfo.Msg = this.logInfo.Message;
            return false;
        }

        /// <summary>
        /// Uses the generic BoolTest command with TestItem "usb". Its error codes match
        /// GetCheckRF2: 110442 when the firmware replies with Ret false, and 110441 when it does
        /// not reply.
        /// </summary>
        public bool NB_USBTest()
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            BaseRsp rsp;
            if (wiFiComServer.BoolTest(new BoolTestReq()
            {
                TestItem = "usb"
            }, out rsp, 50, 60))
            {
                if (rsp.Ret)
                {
                    this.logInfo.Message = "USB测试成功";
                    this.logInfo.Result = true;
                    Log.Log.SetInfo(this.logInfo);
                    return true;
                }
                else
                {
                    this.logInfo.Message = "USB测试失败：固件返回错误信息";
                    this.logInfo.Result = true;
                    Log.Log.SetInfo(this.logInfo);
                    errorMsgInfo.Msg = this.logInfo.Message;
                    ErrorCode = "110442";
                    return false;
                }
            }
            this.logInfo.Message = "USB测试失败：固件无返回信息";
            this.logInfo.Result = false;
            Log.Log.SetInfo(this.logInfo);
            errorMsgInfo.Msg = this.logInfo.Message;
            ErrorCode = "110441";
            return false;
        }

        /// <summary>
        /// Only rsp.Ret decides the outcome; no other field of NBRssiRsp is read, so this method
        /// checks no signal level itself.
        /// </summary>
        public bool NB_RssiTest()
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            NBRssiRsp rsp;
            if (wiFiComServer.NB_RssiTest(out rsp, 50, 60))
            {
                if (rsp.Ret)
                {
                    this.logInfo.Message = "NB信号强度测试成功";
                    this.logInfo.Result = true;
                    Log.Log.SetInfo(this.logInfo);
                    return true;
                }
                else
                {
                    this.logInfo.Message = Function.GetThemeDictionarytostring("Lang_110442");
                    this.logInfo.Result = true;
                    Log.Log.SetInfo(this.logInfo);
                    errorMsgInfo.Msg = this.logInfo.Message;
                    ErrorCode = "110442";
                    return false;
                }
            }
            this.logInfo.Message = Function.GetThemeDictionarytostring("Lang_110441");
            this.logInfo.Result = false;
            Log.Log.SetInfo(this.logInfo);
            errorMsgInfo.Msg = this.logInfo.Message;
            ErrorCode = "110441";
            return false;
        }

        /// <summary>
        /// 获取配置信息
        /// </summary>
        /// <param name="ProductionInfoType"></param>
        /// <param name="Value"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public bool GetProductionInfo(ProductionInfoTypeEnum ProductionInfoType, string Value, ref ProductionInfoDetailRsp rsp)
        {
            // Looks up production configuration by key type and value. rsp is replaced by the
            // cloud response, so callers should read it only after a true return.
            ProductionInfoDetailReq req = new ProductionInfoDetailReq()
            {
                KeyType = ProductionInfoType,
                Value = Value
            };
            rsp = CalrebexCloudHelp.GetProductionInfoDetail(req);
            // A missing response shows the network message but leaves ErrorCode unchanged, unlike
            // the null branches of the other cloud methods here.
            if (rsp == null)
            {
                this.setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                this.logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                this.logInfo.Result = false;
                Log.Log.SetInfo(this.logInfo);
                errorMsgInfo.Msg = this.logInfo.Message;
                return false;
            }
            else
            {
                // Unlike the other cloud lookups, success here is also logged, with Result set to
                // true.
                if (rsp.success)
                {
                    this.setContent(Function.GetThemeDictionarytostring("Lang_GetKeySuccess"), -1, BackgroundColor.DarkOrangeColor);
                    this.logInfo.Message = Function.GetThemeDictionarytostring("Lang_GetKeySuccess");
                    this.logInfo.Result = true;
                    Log.Log.SetInfo(this.logInfo);
                    return true;
                }
                else
                {
                    this.setContent(Function.GetThemeDictionarytostring("Lang_GetKeyFailed"), -1, BackgroundColor.RedColor);
                    // A rejection appends the server's errorCode after a comma, so a code X gives
                    // the Lang_110082 text followed by ",X". ErrorCode is set to 110081, the same
                    // value the other cloud methods use for a missing response.
                    this.logInfo.Message = Function.GetThemeDictionarytostring("Lang_110082") + "," + rsp.errorCode;
                    this.logInfo.Result = false;
                    Log.Log.SetInfo(this.logInfo);
                    errorMsgInfo.Msg = this.logInfo.Message;
                    ErrorCode = "110081";
                    return false;
                }
            }
        }
    }
}
