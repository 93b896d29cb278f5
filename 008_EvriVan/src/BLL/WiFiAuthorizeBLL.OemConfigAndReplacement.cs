/*
 * Validates a device's token against the cloud, pushes a firmware configuration file to the device
 * over the WiFi link, and checks or records replacement tokens in the cloud. TokenCloudCheck
 * builds its request from the device's earlier responses and the shared tokenInfo, then writes the
 * cloud's counts back into tokenInfo and broadcasts it. PushConfig runs three device steps in a
 * fixed order: DownloadOEM announces the file's CRC32 and length, ParametricFileTransfer streams
 * the file in 256-byte chunks, and EndOrCheckFile sends the CRC32 and length again. Each step
 * reads the file at tokenInfo.ConfigPath itself. On failure, most paths write the message to
 * logInfo and errorMsgInfo, many also set ErrorCode, and setContent shows red with progress -1.
 */
using GalaSoft.MvvmLight.Messaging;
using EvriVan.Common;
using EvriVan.Help;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Properties;
using EvriVan.Style;
using System;
using System.Linq;
using Calrebex.Module;
using Calrebex.Module.ProtocolServer.WiFiCom;

namespace EvriVan.BLL
{
    public partial class WiFiAuthorizeBLL
    {
        /// <summary>
        /// Needs tokenInfo.result to be filled before the call. Returns false both when no response
        /// arrives and when the cloud reports failure; only the success path changes tokenInfo.
        /// </summary>
        public bool TokenCloudCheck(EnterTestModeRsp rsp, ConfigInfoReqAndRsp configInfoRsp, GetMacAndMuidRsp getMacAndMuidRsp, string Sn, string api)
        {
            // An ExpandoObject is used so that properties set below only under a condition, such
            // as muid, are left out of the request entirely rather than sent empty.
            dynamic tokenDynamic = new System.Dynamic.ExpandoObject();
            tokenDynamic.tokenId = tokenInfo.result.Id;
            tokenDynamic.mac = getMacAndMuidRsp.Mac;
            tokenDynamic.accessKey = configInfoRsp.Auzkey;
            tokenDynamic.wifiHotspotName = configInfoRsp.ApSsid ?? "";
            tokenDynamic.wifiPassword = configInfoRsp.Appwd ?? "";
            tokenDynamic.sftVersion = SoftwareInfo.SftVersion;
            tokenDynamic.sn = Sn;
            // The chip-name test ignores case, so "ESP32" and "esp8266" both match and get the
            // module's muid.
            if (tokenInfo.result.ModuleModelChip.ToLower().Contains("esp"))
            {
                tokenDynamic.muid = getMacAndMuidRsp.Muid;
            }
            // Devices on protocol versions below 3 get a uuid built from the token's ProductionId
            // and the configured Mac. Newer devices report their own Uuid in the config response.
            if (rsp.ProtocolVersion < 3)
            {
                tokenDynamic.uuid = tokenInfo.result.ProductionId + configInfoRsp.Mac;
            }
            else
            {
                tokenDynamic.uuid = configInfoRsp.Uuid;
            }
            
            // The generic call result is cast to ValidateRsp here. The null check below is what
            // catches a missing reply.
            var validateRsp = (ValidateRsp)CalrebexCloudHelp.CallRemoteInterface<object, ValidateRsp>(tokenDynamic, api);

            // A null reply counts as a network problem. Unlike ReplacementCheck, this path leaves
            // ErrorCode unchanged.
            if (validateRsp == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
               
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
               
                return false;
            }
            if (validateRsp.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_CloudValidateSuccess"), 0.95, BackgroundColor.DarkOrangeColor);
                // The cloud's total amount replaces the local one only for replacement tokens. The
                // used count is taken from successAmount in every successful case.
                if (tokenInfo.result.TokenReplacement)
                {
                    tokenInfo.result.Amount = validateRsp.result.amount;
                }
                tokenInfo.result.UsedAmount = validateRsp.result.successAmount;
                // Subscribers registered under the "TokenInfo" token receive the updated object
                // with the new counts.
                Messenger.Default.Send(tokenInfo, "TokenInfo");
                return true;
            }
            else
            {
                setContent(Function.GetThemeDictionarytostring("Lang_CloudValidateFailed"), -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_CloudValidateFailed") + validateRsp.errorMsg;
                logInfo.Result = false;
                
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                
                return false;
            }
        }

        /// <summary>
        /// Returns true without touching the device when the token does not support firmware
        /// config. Otherwise the three steps must run in this order, because the device is told the
        /// file's CRC and length before the data and checks them after. The first failing step
        /// stops the chain. Progress rises 0.93, 0.94, 0.95 as each step succeeds.
        /// </summary>
        public bool PushConfig()
        {
            if (!Convert.ToBoolean(tokenInfo.result.SupportFirmwareConfig))
            {
                return true;
            }

            if (!DownloadOEM())
            {
                setContent(Function.GetThemeDictionarytostring("Lang_11019"), -1, BackgroundColor.RedColor);
                return false;
            }
            setContent(Function.GetThemeDictionarytostring("Lang_01019"), 0.93, BackgroundColor.DarkOrangeColor);

            if (!ParametricFileTransfer())
            {
                setContent(Function.GetThemeDictionarytostring("Lang_11020"), -1, BackgroundColor.RedColor);
                return false;
            }
            setContent(Function.GetThemeDictionarytostring("Lang_01020"), 0.94, BackgroundColor.DarkOrangeColor);

            if (!EndOrCheckFile())
            {
                setContent(Function.GetThemeDictionarytostring("Lang_11021"), -1, BackgroundColor.RedColor);
                return false;
            }
            setContent(Function.GetThemeDictionarytostring("Lang_01021"), 0.95, BackgroundColor.DarkOrangeColor);
            return true;
        }

        /// <summary>
        /// ReadFileToByteArray returning 0 is treated as success. The 10-byte array is passed by
        /// ref, so the length sent is whatever filedate holds after the read, not 10. Failures are
        /// split three ways: file read (110193), no device reply (110191), device answered with Ret
        /// false (110192).
        /// </summary>
        private bool DownloadOEM()
        {
            byte[] filedate = new byte[10];
            if (Function.ReadFileToByteArray(tokenInfo.ConfigPath, ref filedate) == 0)
            {
                int crc = FileToCRC32.GetCRC32(filedate);
                DownloadOrCheckFile DownLoad = new DownloadOrCheckFile();
                DownLoad.Crc32 = crc;
                DownLoad.Len = filedate.Length;
                ((CommunicationServer)this.wiFiComServer).ConnectEntity.ClearBuffer();
                if (this.wiFiComServer.DownloadFile(DownLoad, out BaseRsp rsp1, 50, 60))
                {
                    if (rsp1.Ret)
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_01020");
                        logInfo.Result = true;
                        Log.Log.SetInfo(logInfo);
                        return true;
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110192");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110192";
                        return false;
                    }
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110191");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110191";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110193");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110193";
                return false;
            }
        }

        /// <summary>
        /// The chunk count is the file length divided by 256, rounded up. For 600 bytes, 600/256 is
        /// 2 with 88 left over, so count becomes 3 and the chunks are 256, 256 and 88 bytes. The
        /// return value of the file read is not checked here.
        /// </summary>
        private bool ParametricFileTransfer()
        {
            int singleTimeoutLen = 256;

            byte[] databyte = new byte[200000];
            Function.ReadFileToByteArray(tokenInfo.ConfigPath, ref databyte);
            int count = Convert.ToInt32(databyte.Length / singleTimeoutLen);
            if (databyte.Length % singleTimeoutLen != 0)
            {
                count = count + 1;
            }

            for (int i = 1; i <= count; i++)
            {
                // Chunks are numbered from 1, so chunk i starts at (i-1)*256. Only the last chunk
                // takes the remaining length. For a 512-byte file that is 512-256 = 256, so an
                // exact multiple still ends with a full chunk.
                byte[] data = new byte[i == count ? (databyte.Length - (i - 1) * singleTimeoutLen) : singleTimeoutLen];
                Array.Copy(databyte, (i - 1) * singleTimeoutLen, data, 0, i == count ? (databyte.Length - (i - 1) * singleTimeoutLen) : singleTimeoutLen);
                ((CommunicationServer)this.wiFiComServer).ConnectEntity.ClearBuffer();
                System.Threading.Thread.Sleep(30);
                // The transfer stops at the first bad chunk and does not retry. 110201 means no
                // reply for the chunk; 110202 means the device answered with Ret false.
                if (!this.wiFiComServer.ParametricFileTransfer(data, out BaseRsp rsp1, 500, 20))
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110201");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110201";
                    return false;
                }
                else if (!rsp1.Ret)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110202");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110202";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Rereads the file and recomputes CRC32 and length instead of reusing DownloadOEM's
        /// values, so a change to the file between steps would show up as a mismatch on the device.
        /// The error codes mirror DownloadOEM: 110213 for the read, 110211 for no reply, 110212 for
        /// rejection.
        /// </summary>
        private bool EndOrCheckFile()
        {
            byte[] filedate = new byte[10];
            if (Function.ReadFileToByteArray(tokenInfo.ConfigPath, ref filedate) == 0)
            {
                int crc = FileToCRC32.GetCRC32(filedate);
                DownloadOrCheckFile DownLoad = new DownloadOrCheckFile();
                DownLoad.Crc32 = crc;
                DownLoad.Len = filedate.Length;
                ((CommunicationServer)this.wiFiComServer).ConnectEntity.ClearBuffer();
                if (this.wiFiComServer.EndOrCheckFile(DownLoad, out BaseRsp rsp1, 50, 60))
                {
                    if (rsp1.Ret)
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_01021");
                        logInfo.Result = true;
                        Log.Log.SetInfo(logInfo);
                        return true;
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110212");
                        logInfo.Result = false;
                        Log.Log.SetInfo(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110212";
                        return false;
                    }
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110211");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110211";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110213");
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110213";
                return false;
            }
        }

        /// <summary>
        /// The uuid rule matches TokenCloudCheck's protocol split, but for old protocols it uses
        /// configinfo.Prod_idx and the mac argument. Because mac is a string, this is text
        /// concatenation: a Prod_idx of 12 and mac "AABB" give "12AABB".
        /// </summary>
        public bool ReplacementCheck(EnterTestModeRsp enterTestMode, string mac, string sn, ConfigInfoReqAndRsp configinfo, string tokenId)
        {
            string uuid = string.Empty;
            if (enterTestMode.ProtocolVersion < 3)
            {
                uuid = configinfo.Prod_idx + mac;
            }
            else
            {
                uuid = configinfo.Uuid;
            }
            BaseResponse res = CalrebexCloudHelp.ReplacementInfoCheck(new ReplacementInfoReq()
            {
                Mac = mac,
                Sn = sn,
                Uuid = uuid,
                TokenId = tokenId,
                AuthKey = configinfo.Auzkey
            });
            // A null result sets ErrorCode 110081. A failed result appends the cloud's errorMsg to
            // the message but leaves ErrorCode unchanged.
            if (res == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;

                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }
            if (res.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementCheckSuccess"), 0.95, BackgroundColor.DarkOrangeColor);
                return true;
            }
            else
            {
                setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementCheckFailed"), -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_TokenReplacementCheckFailed") + res.errorMsg;
                logInfo.Result = false;

                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;

                return false;
            }
        }

        /// <summary>
        /// Sends only the serial number and token id. Results are handled exactly as in
        /// ReplacementCheck: null means network failure with ErrorCode 110081, success shows
        /// progress 0.95, and failure appends the cloud's errorMsg.
        /// </summary>
        public bool ReplacementSnAdd(string sn, string tokenId)
        {
            BaseResponse res = CalrebexCloudHelp.ReplacementSnAdd(new ReplacementSnAddReq()
            {
                Sn = sn,
                TokenId = tokenId,
            });
            if (res == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;

                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }
            if (res.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementAddSuccess"), 0.95, BackgroundColor.DarkOrangeColor);
                return true;
            }
            else
            {
                setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementAddFailed"), -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_TokenReplacementAddFailed") + res.errorMsg;
                logInfo.Result = false;

                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;

                return false;
            }
        }
    }
}
