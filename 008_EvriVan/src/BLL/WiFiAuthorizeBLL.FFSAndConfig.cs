/*
 * Drives a series of request/reply exchanges over wiFiComServer to provision a device. It
 * validates FFS credential data and packs it into a request, then streams it as 512-byte chunks
 * between a start request (total length) and an end request (CRC32 of the whole payload). It then
 * reads back a CRC32 for each stored field and compares them. It also writes a JSON config value
 * and reads it back to compare four fields, sets a MAC, and pushes a byte array as numbered
 * 240-byte packets alongside separate download and end/check requests. Every method returns a bool
 * and reports its outcome through shared state: setContent for on-screen messages, logInfo written
 * through Log.SetInfo, errorMsgInfo.Msg and ErrorCode.
 */
using EvriVan.Help;
using EvriVan.Log;
using EvriVan.Model;
using Newtonsoft.Json;
using System;
using System.Text;
using Calrebex.Module.ProtocolServer;
using Calrebex.Module.ProtocolServer.WiFiCom;
using System.Windows;
using EvriVan.Style;

namespace EvriVan.BLL
{
    public partial class WiFiAuthorizeBLL
    {
        /// <summary>
        /// Validates the fetched FFS result and the certificate chain, and copies them into rsp
        /// only when every field is non-empty. On the first empty field it shows a red message
        /// naming that field and returns false, leaving rsp untouched. The check order is PIN,
        /// private key, certificate, DSN, public key, then the work order's FFSPid.
        /// </summary>
        public bool CheckFFSInfo(WorkOrderInfoModel WorkOrderInfo, GetFFSInfoRsp Req, ref WriteFFSInfoReq rsp, string certificateData)
        {
            // A null response returns false without any on-screen message, unlike the field checks
            // below.
            if (Req == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(Req.Result.pin))
            {
                setContent("FFS PIN信息数据为空", -1, BackgroundColor.RedColor);
                return false;
            }
            if (string.IsNullOrEmpty(Req.Result.privateKeyData))
            {
                setContent("FFS 私钥信息数据为空", -1, BackgroundColor.RedColor);
                return false;
            }
            if (string.IsNullOrEmpty(certificateData))
            {
                setContent("FFS 证书链信息数据为空", -1, BackgroundColor.RedColor);
                return false;
            }
            if (string.IsNullOrEmpty(Req.Result.sn))
            {
                setContent("FFS DSN信息数据为空", -1, BackgroundColor.RedColor);
                return false;
            }
            if (string.IsNullOrEmpty(Req.Result.yubiKeyPublicKeyData))
            {
                setContent("FFS Amazon服务器公钥信息数据为空", -1, BackgroundColor.RedColor);
                return false;
            }
            if (string.IsNullOrEmpty(WorkOrderInfo.FFSPid))
            {
                setContent("FFS FFPid信息数据为空", -1, BackgroundColor.RedColor);
                return false;
            }
            // In this mapping, sn becomes DSNData and yubiKeyPublicKeyData becomes DpssData.
            // CheckCRCFFSInfo later hashes these same properties, so the two methods must stay in
            // step.
            rsp.DSNData = Req.Result.sn;
            rsp.CertData = certificateData;
            rsp.PINData = Req.Result.pin;
            rsp.PIDData = WorkOrderInfo.FFSPid;
            rsp.KeyData = Req.Result.privateKeyData;
            rsp.DpssData = Req.Result.yubiKeyPublicKeyData;

            return true;
        }

        /// <summary>
        /// Sends rsp to the device in three phases: a start request carrying the total byte length,
        /// the payload in 512-byte chunks, and an end request carrying the CRC32 of the whole
        /// payload. Any missing or negative reply stops the sequence and returns false.
        /// </summary>
        public bool WriteFFSInfo(WriteFFSInfoReq rsp)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            // The payload is the UTF-8 JSON of the whole request object, so the length in the
            // start request and the CRC in the end request both refer to exactly these bytes.
            byte[] buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(rsp));
            StartWritingFFSInfoReq start = new StartWritingFFSInfoReq()
            {
                Length = buffer.Length,
            };
            // A missing reply, a null response and Ret false all count as failure here.
            var res = wiFiComServer.StartWritingFFSInfo(start, out BaseRsp startRsp, 50, 60);
            if (!res || startRsp == null || !startRsp.Ret)
            {
                setContent("FFS 信息写入启动失败", -1, BackgroundColor.RedColor);
                return false;
            }
            
            // Example: a 1200-byte payload gives MaxLen = 1200/512 + 1 = 3, so the chunks sent are
            // 512, 512 and then 1200 - 2*512 = 176 bytes.
            int bytelen = 512;
            int MaxLen = buffer.Length / bytelen + 1;
            for (int i = 1; i <= MaxLen; i++)
            {
                // Every chunk except the last is a full 512 bytes; the last takes whatever remains
                // after MaxLen - 1 full chunks.
                byte[] buffer2 = new byte[i == MaxLen ? (buffer.Length - (i - 1) * bytelen) : bytelen];
                Array.Copy(buffer, (i - 1) * bytelen, buffer2, 0, i == MaxLen ? (buffer.Length - (i - 1) * bytelen) : bytelen);
                // Chunks go through the base class's generic SendData with a fixed command value
                // and a two-byte sub-code. Each chunk must be acknowledged with Ret true before
                // the next one is sent.
                var OtaData = ((ComServerBase)wiFiComServer).SendData<byte[], BaseRsp>(240, new byte[] { 12, 5 }, buffer2, out BaseRsp ffsRsp, 6, 400);
                if (!OtaData || ffsRsp == null || !ffsRsp.Ret)
                {
                    setContent("FFS 信息写入失败", -1, BackgroundColor.RedColor);
                    return false;
                }
            }

            // The CRC32 covers the full serialized buffer, not individual chunks, so it checks the
            // payload as a whole.
            EndWritingFFSInfo crc = new EndWritingFFSInfo()
            {
                CRC32 = FileToCRC32.GetCRC32(buffer)
            };
            var CRCres = wiFiComServer.EndWritingFFSInfo(crc, out BaseRsp CRCRsp, 50, 60);
            // Unlike the start and chunk phases, this end phase also writes a log entry and sets
            // errorMsgInfo.Msg on failure, with distinct messages for an error reply and for no
            // reply.
            if (CRCres)
            {
                if (CRCRsp.Ret)
                {
                    return true;
                }
                else
                {
                    setContent("结束FFS信息写入失败", -1, BackgroundColor.RedColor);
                    logInfo.Message = "结束FFS信息写入失败:固件返回错误信息";
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    return false;
                }
            }
            else
            {
                setContent("结束FFS信息写入失败", -1, BackgroundColor.RedColor);
                logInfo.Message = "结束FFS信息写入失败:固件无返回信息";
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
        }

        /// <summary>
        /// Asks the device for the CRC32 of each stored FFS field and compares each with the CRC32
        /// of the matching string in rsp, which should be the object passed to WriteFFSInfo. Fields
        /// are compared in the order key, certificate, PID, PIN, DSN, public key. The first
        /// mismatch shows a red message and returns false.
        /// </summary>
        public bool CheckCRCFFSInfo(WriteFFSInfoReq rsp)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            var CRCres = wiFiComServer.CheckCRCFFSInfo(out CRCFFSInfo CRCRsp, 70, 90);
            if (CRCres)
            {
                if (CRCRsp.Ret)
                {
                    if (CRCRsp.KeyDataCRC32 != FileToCRC32.GetCRC32(rsp.KeyData))
                    {
                        setContent("FFS 秘钥信息CRC32校验失败", -1, BackgroundColor.RedColor);
                        return false;
                    }
                    if (CRCRsp.CertDataCRC32 != FileToCRC32.GetCRC32(rsp.CertData))
                    {
                        setContent("FFS 证书链信息CRC32校验失败", -1, BackgroundColor.RedColor);
                        return false;
                    }
                    if (CRCRsp.PIDDataCRC32 != FileToCRC32.GetCRC32(rsp.PIDData))
                    {
                        setContent("FFS PID信息CRC32校验失败", -1, BackgroundColor.RedColor);
                        return false;
                    }
                    if (CRCRsp.PINDataCRC32 != FileToCRC32.GetCRC32(rsp.PINData))
                    {
                        setContent("FFS PIN信息CRC32校验失败", -1, BackgroundColor.RedColor);
                        return false;
                    }
                    if (CRCRsp.DSNDataCRC32 != FileToCRC32.GetCRC32(rsp.DSNData))
                    {
                        setContent("FFS DSN信息CRC32校验失败", -1, BackgroundColor.RedColor);
                        return false;
                    }
                    if (CRCRsp.DpssDataCRC32 != FileToCRC32.GetCRC32(rsp.DpssData))
                    {
                        setContent("FFS Amazon服务器公钥信息CRC32校验失败", -1, BackgroundColor.RedColor);
                        return false;
                    }
                    return true;
                }
                else
                {
                    // An error reply and no reply are both shown on screen and logged, each with
                    // its own message.
                    setContent("校验FFSCRC32信息:固件返回错误信息", -1, BackgroundColor.RedColor);
                    logInfo.Message = "校验FFSCRC32信息:固件返回错误信息";
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    return false;
                }
            }
            else
            {
                setContent("校验FFSCRC32信息:固件无返回信息", -1, BackgroundColor.RedColor);
                logInfo.Message = "校验FFSCRC32信息:固件无返回信息";
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds an Inductiveinfo from the response's result, serializes it to JSON and writes it
        /// to the device as a config value. The fields are filled only when keyEnum is SPInfo;
        /// otherwise a default-constructed object is serialized. The key sent is SPInfo in either
        /// case.
        /// </summary>
        public bool SetCurrencyConfig(SetCurrencyConfigEnum keyEnum, InductiveinfoRsp inductiveinfo)
        {
            Inductiveinfo CurrencyConfigInfo = new Inductiveinfo();
            if (keyEnum == SetCurrencyConfigEnum.SPInfo)
            {
                CurrencyConfigInfo.CXEI = inductiveinfo.result.IdentificationValue;
                CurrencyConfigInfo.CXCC = inductiveinfo.result.ChannelCode;
                CurrencyConfigInfo.SN = inductiveinfo.result.Sn;
                CurrencyConfigInfo.custModel = inductiveinfo.result.CustomerProductModel;            
            }


            // This write uses Type 0x00, while GetCurrencyConfig reads with Type 0x04.
            SetCurrencyConfigInfoReq config = new SetCurrencyConfigInfoReq()
            {
                Type = 0x00,
                Key = SetCurrencyConfigEnum.SPInfo.ToString(),
                Value = JsonConvert.SerializeObject(CurrencyConfigInfo)
            };
            var res = wiFiComServer.SetCurrencyConfigInfo(config, out SetCurrencyConfigInfoRsp configRsp, 20, 200);
            if (res)
            {
                // A successful write logs the four written values joined by hyphens, which can be
                // matched against a later read-back.
                if (configRsp.Ret)
                {
                    //写入成功记录日志
                    logInfo.Message = "写入电信无感配置成功" + CurrencyConfigInfo.CXEI + "-" + CurrencyConfigInfo.CXCC + "-" + CurrencyConfigInfo.SN + "-" + CurrencyConfigInfo.custModel;
                    logInfo.Result = true;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    return true;
                }
                else
                {
                    // Only the error-reply path sets ErrorCode; the no-reply path below leaves it
                    // as it was.
                    logInfo.Message = "写入电信无感配置失败：固件返回错误信息" + configRsp.ErrCode + "\n" + configRsp.ErrMsg;
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110091";
                    return false;
                }
            }
            else
            {
                logInfo.Message = "写入电信无感配置失败: 固件无返回信息";
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
        }

        /// <summary>
        /// Reads the config value for keyEnum, deserializes the JSON into Inductiveinfo and checks
        /// all four fields against the response used for the write: ChannelCode against CXCC,
        /// IdentificationValue against CXEI, Sn against SN and CustomerProductModel against
        /// custModel. Any difference, an empty value, an error reply or no reply returns false with
        /// a logged reason.
        /// </summary>
        public bool GetCurrencyConfig(SetCurrencyConfigEnum keyEnum, InductiveinfoRsp inductiveinfo)
        {
            GetCurrencyConfigInfoReq config = new GetCurrencyConfigInfoReq()
            {
                Type = 0x04,
                Key = keyEnum.ToString(),
            };
            var res = wiFiComServer.GetCurrencyConfigInfo(config, out GetCurrencyConfigInfoRsp configRsp, 20, 200);
            if (res)
            {
                if (configRsp.Ret)
                {
                    if (!string.IsNullOrEmpty(configRsp.Value))
                    {
                        var readInfo = JsonConvert.DeserializeObject<Inductiveinfo>(configRsp.Value);
                        if (inductiveinfo.result.ChannelCode == readInfo.CXCC &&
                                inductiveinfo.result.IdentificationValue == readInfo.CXEI &&
                                inductiveinfo.result.Sn == readInfo.SN &&
                                inductiveinfo.result.CustomerProductModel == readInfo.custModel)
                        {
                            logInfo.Message = "读取电信无感配置成功";
                            logInfo.Result = true;
                            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                            // errorMsgInfo.Msg is set on success too, so after this call it holds
                            // the latest outcome of the read, not only errors.
                            errorMsgInfo.Msg = logInfo.Message;
                            return true;
                        }
                        else
                        {
                            logInfo.Message = "读取电信无感配置失败：写入与读取不一致";
                            logInfo.Result = false;
                            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                            errorMsgInfo.Msg = logInfo.Message;
                            return false;
                        }

                    }
                    else
                    {
                        logInfo.Message = "读取电信无感配置失败：Value为空";
                        logInfo.Result = false;
                        Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        return false;
                    }
                }
                else
                {
                    //读取失败打印日志
                    logInfo.Message = "读取电信无感配置失败：固件返回失败信息" + configRsp.ErrCode + "\n" + configRsp.ErrMsg;
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    return false;
                }
            }
            else
            {
                logInfo.Message = "读取电信无感配置失败：固件无返回信息";
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes the MAC in masterMacReq, and a successful write logs the MAC. An error reply maps
        /// to ErrorCode 110091 and no reply to 110092, each with a message looked up from the theme
        /// dictionary under the matching key.
        /// </summary>
        public bool SetMac(SetMasterMacReq masterMacReq)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            var res = wiFiComServer.SetMasterMac(masterMacReq, out BaseRsp rsp, 50, 60);
            if (res)
            {
                if (rsp.Ret)
                {
                    logInfo.Message = "写入MAC成功" + masterMacReq?.Mac;
                    logInfo.Result = true;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    return true;
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110091");
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110091";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110092");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110092";
                return false;
            }
        }

        /// <summary>
        /// Sends the download request and maps each outcome to a localized log message: key
        /// Lang_01020 on success, 110192 for an error reply and 110191 for no reply. On failure the
        /// code is also set as ErrorCode.
        /// </summary>
        public bool DownloadFile2(DownloadOrCheckFile2 req)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            var res = wiFiComServer.DownloadFile2(req, out BaseRsp rsp, 50, 60);
            if (res)
            {
                if (rsp.Ret)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_01020");
                    logInfo.Result = true;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    return true;
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110192");
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110192";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110191");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110191";
                return false;
            }
        }

        /// <summary>
        /// Sends by as numbered packets, each holding a 4-byte sequence number from
        /// Function.IntToBytes(i), starting at 1, followed by up to 240 data bytes. The first
        /// failed or negative reply stops the loop and returns false, so success requires every
        /// packet to be acknowledged.
        /// </summary>
        public bool ParametricFileTransfer2(byte[] by)
        {
            try
            {
                int bytelen = 240;
                byte[] buffer = by;
                // Example: 500 bytes gives 500/240 = 2 with remainder 20, so MaxLen becomes 3. The
                // packets carry 240, 240 and 20 data bytes, which is 244, 244 and 24 bytes with
                // the header. An empty array gives MaxLen 0, sends nothing and returns true.
                int MaxLen = Convert.ToInt32(buffer.Length / bytelen);
                MaxLen = buffer.Length % bytelen == 0 ? MaxLen : MaxLen + 1;

                for (int i = 1; i <= MaxLen; i++)
                {
                    // The data starts at offset 4, leaving the first four bytes for the sequence
                    // number written below.
                    byte[] buffer2 = new byte[i == MaxLen ? (buffer.Length - (i - 1) * bytelen) + 4 : bytelen + 4];
                    Array.Copy(buffer, (i - 1) * bytelen, buffer2, 4, i == MaxLen ? (buffer.Length - (i - 1) * bytelen) : bytelen);
                    byte[] byId = Function.IntToBytes(i);
                    buffer2[0] = byId[0];
                    buffer2[1] = byId[1];
                    buffer2[2] = byId[2];
                    buffer2[3] = byId[3];
                    // Clearing the receive buffer before each packet discards leftover bytes, so
                    // the reply read belongs to this packet. A 30 ms pause follows before the
                    // packet is sent.
                    wiFiComServer.ConnectEntity.ClearBuffer();
                    System.Threading.Thread.Sleep(30);
                    var res1 = wiFiComServer.ParametricFileTransfer(buffer2, out BaseRsp rsp1, 500, 20);
                    if (res1)
                    {
                        if (!rsp1.Ret)
                        {
                            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110202");
                            logInfo.Result = false;
                            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                            errorMsgInfo.Msg = logInfo.Message;
                            ErrorCode = "110202";
                            return false;
                        }
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110201");
                        logInfo.Result = false;
                        Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110201";
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // The exception is printed to the console and rethrown unchanged, so callers still
                // see it. The shared log and error state are not updated on this path.
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Sends the end/check request that closes a transfer. Success maps to Lang_01021, an error
        /// reply to ErrorCode 110212 and no reply to 110211. It is private, so only members of this
        /// partial class can call it.
        /// </summary>
        private bool EndOrCheckFile2(EndCheckFile req)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            var res = wiFiComServer.EndOrCheckFile(req, out BaseRsp rsp, 50, 60);
            if (res)
            {
                if (rsp.Ret)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_01021");
                    logInfo.Result = true;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    return true;
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110212");
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110212";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110211");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110211";
                return false;
            }
        }
    }
}
