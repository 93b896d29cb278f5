/*
 * Handles the production steps that give a Wi-Fi module its credentials: reading a key back from
 * the device over the Wi-Fi link, asking the cloud to register a device by MAC and serial number,
 * and fetching inductive-provisioning and FFS data for a serial number. All the methods report
 * through the same shared state. They fill logInfo and write it to the log, copy the message into
 * errorMsgInfo on failure, often set ErrorCode, and show a status line through setContent. Each
 * result comes back as a bool plus a ref parameter, so callers check the bool before using the
 * response. Register and ToeknRegister read tokenInfo.result's Id and chip model, so that token
 * must already be loaded.
 */
using EvriVan.Common;
using EvriVan.Help;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Style;
using System;
using System.Linq;
using Calrebex.Module.ProtocolServer.WiFiCom;

namespace EvriVan.BLL
{
    public partial class WiFiAuthorizeBLL
    {
        /// <summary>
        /// 获取JDkey
        /// </summary>
        /// <param name="jdkey"></param>
        /// <returns></returns>
        public bool GetJDkey(ref string jdkey)
        {
            // Empties the connection buffer before asking, so leftover bytes from an earlier
            // exchange are not read as this reply.
            wiFiComServer.ConnectEntity.ClearBuffer();
            // A false return from GetCkeyValue is handled as the timeout branch with code 110471.
            // A reply that arrives but reports Ret false is a separate failure with code 110472.
            if (wiFiComServer.GetCkeyValue(out GetCkeyValueRsp getCkeyValueRsp, 50, 60))
            {
                if (getCkeyValueRsp.Ret)
                {
                    logInfo.Message = ("读取JD秘钥成功");
                    logInfo.Result = true;
                    Log.Log.SetInfo(logInfo);
                    // jdkey is written only here, so on either failure the caller's value is left
                    // unchanged.
                    jdkey = getCkeyValueRsp.Ckey;
                    return true;
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110472");  //("读取JD秘钥失败");
                    logInfo.Result = false;
                    Log.Log.SetInfo(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110472";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110471"); //"读取JD秘钥超时";
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110471";
                return false;
            }
        }

        /// <summary>
        /// 工厂模式注册
        /// </summary>
        /// <param name="getMacRsp"></param>
        /// <param name="enterTestModeRsp"></param>
        /// <param name="rspParas"></param>
        /// <returns></returns>
        public bool Register(GetMacAndMuidRsp getMacRsp, EnterTestModeRsp enterTestModeRsp, ref AuthModelRsp rspParas, string Sn, string requestId)
        {
            // The request body is an ExpandoObject so that the muid member exists on it only for
            // ESP chips.
            dynamic parameter = new System.Dynamic.ExpandoObject();
            parameter.tokenId = tokenInfo.result.Id;
            parameter.sn = Sn;
            parameter.sftVersion = SoftwareInfo.SftVersion;
            parameter.mac = getMacRsp.Mac;
            parameter.requestId = requestId;
            //ESP模组工厂模式注册需要加上muid字段
            if (tokenInfo.result.ModuleModelChip.ToLower().Contains("esp"))
            {
                // The chip check lowercases the model and looks for a substring, so any model
                // string containing esp in any case, such as 'Esp-01', adds muid.
                parameter.muid = getMacRsp.Muid;
            }

            // A null result is treated as a network failure. A non-null result with success false
            // carries the server's own errorMsg and errorCode.
            rspParas = (AuthModelRsp)CalrebexCloudHelp.CallRemoteInterface<object, AuthModelRsp>(
              parameter, "s.pt.dev.production.auth");
            if (rspParas == null)
            {
                // The network hint is shown on screen, while the log and errorMsgInfo get the
                // message looked up by key 110081.
                setContent((Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork")),
                    -1, BackgroundColor.RedColor);                                        //("请检查网络是否连接正常！");     

                logInfo.Message = ((Function.GetThemeDictionarytostring("Lang_110081")));//向云端申请密钥失败，请检查网络是否连接正常
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }
            else if (rspParas.success)
            {
                setContent((Function.GetThemeDictionarytostring("Lang_GetKeySuccess")), 0.7, BackgroundColor.DarkOrangeColor); //("获取密钥成功");
                logInfo.Message = ((Function.GetThemeDictionarytostring("Lang_GetKeySuccess")));
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                return true;
            }
            else
            {
                setContent((Function.GetThemeDictionarytostring("Lang_GetKeyFailed")), -1, BackgroundColor.RedColor);//("获取密钥失败");
                // Appends the server's errorMsg after a comma to the looked-up text, so the log
                // keeps the cloud's own reason.
                logInfo.Message = (Function.GetThemeDictionarytostring("Lang_110082")) + "," + rspParas.errorMsg;   //获取密钥失败
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                // ErrorCode takes the server's code here, unlike the fixed codes set in the other
                // branches.
                ErrorCode = rspParas?.errorCode;
                return false;
            }
        }

        /// <summary>
        /// Builds the same request as Register but without requestId, and sends it to the token
        /// variant of the production auth interface. The null, success and failure paths follow the
        /// same pattern as Register.
        /// </summary>
        public bool ToeknRegister(GetMacAndMuidRsp getMacRsp, EnterTestModeRsp enterTestModeRsp, ref AuthModelRsp rspParas, string Sn)
        {
            dynamic parameter = new System.Dynamic.ExpandoObject();
            parameter.tokenId = tokenInfo.result.Id;
            parameter.sn = Sn;
            parameter.sftVersion = SoftwareInfo.SftVersion;
            parameter.mac = getMacRsp.Mac;
            //ESP模组工厂模式注册需要加上muid字段
            if (tokenInfo.result.ModuleModelChip.ToLower().Contains("esp"))
            {
                parameter.muid = getMacRsp.Muid;
            }
            // rspParas receives whatever the remote call returns, including null, before it is
            // checked.
            rspParas = (AuthModelRsp)CalrebexCloudHelp.CallRemoteInterface<object, AuthModelRsp>(
                parameter, "s.pt.dev.production.token.auth");
            if (rspParas == null)
            {
                setContent((Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork")),
                    -1, BackgroundColor.RedColor);                                        //("请检查网络是否连接正常！");     

                logInfo.Message = ((Function.GetThemeDictionarytostring("Lang_110081")));//向云端申请密钥失败，请检查网络是否连接正常
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
            else if (rspParas.success)
            {
                setContent((Function.GetThemeDictionarytostring("Lang_GetKeySuccess")), 0.7, BackgroundColor.DarkOrangeColor); //("获取密钥成功");
                logInfo.Message = ((Function.GetThemeDictionarytostring("Lang_GetKeySuccess")));
                logInfo.Result = true;
                Log.Log.SetInfo(logInfo);
                return true;
            }
            else
            {
                setContent((Function.GetThemeDictionarytostring("Lang_GetKeyFailed")), -1, BackgroundColor.RedColor);//("获取密钥失败");
                logInfo.Message = (Function.GetThemeDictionarytostring("Lang_110082")) + "," + rspParas.errorMsg;   //获取密钥失败
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }
        }

        /// <summary>
        ///  无感配网工厂模式注册
        /// </summary>
        /// <param name="ordercode"></param>
        /// <param name="sn"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public bool GetInductiveInfo(string ordercode, string sn, ref InductiveinfoRsp rsp)
        {
            // Builds a request from the order code and serial number. rsp is assigned whatever the
            // helper returns, including null.
            InductiveInfoReq req = new InductiveInfoReq();
            req.OrderCode = ordercode;
            req.Sn = sn;
            rsp = CalrebexCloudHelp.InductiveInfo(req);
            if (rsp == null)
            {
                setContent((Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork")),
                   -1, BackgroundColor.RedColor);                                        //("请检查网络是否连接正常！");     
                logInfo.Message = ((Function.GetThemeDictionarytostring("Lang_110081")));//向云端申请密钥失败，请检查网络是否连接正常
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                // The null branch shows the network hint and then the logged message through
                // setContent.
                setContent(logInfo.Message, -1, BackgroundColor.RedColor);
                return false;
            }
            else if (rsp.success)
            {
                // On success nothing is shown or logged, and the data is left in rsp for the
                // caller.
                return true;
            }
            else
            {
                // Shows the server's errorMsg as it is and logs it behind a fixed prefix.
                setContent(rsp.errorMsg, -1, BackgroundColor.RedColor);
                logInfo.Message = ("获取云端无感配网数据失败：" + rsp.errorMsg);
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
        }

        /// <summary>
        /// 获取云端sram数据
        /// </summary>
        /// <param name="WorkOrderInfo"></param>
        /// <param name="sn"></param>
        /// <param name="rsp"></param>
        /// <param name="writeFFSInfoReq"></param>
        /// <returns></returns>
        public bool GetFFSInfo(WorkOrderInfoModel WorkOrderInfo, string sn, ref GetFFSInfoRsp rsp, ref WriteFFSInfoReq writeFFSInfoReq)
        {
            // Reuses the inductive-info request type, taking the order code from the work order's
            // result rather than from a plain string.
            InductiveInfoReq req = new InductiveInfoReq();
            req.OrderCode = WorkOrderInfo.result.OrderCode;
            req.Sn = sn;
            rsp = CalrebexCloudHelp.GetFfsBySn(req);
            if (rsp == null)
            {
                setContent((Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork")),
                   -1, BackgroundColor.RedColor);                                        //("请检查网络是否连接正常！");     
                logInfo.Message = ((Function.GetThemeDictionarytostring("Lang_110081")));//向云端申请密钥失败，请检查网络是否连接正常
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                setContent(logInfo.Message, -1, BackgroundColor.RedColor);
                return false;
            }
            else if (rsp.success)
            {
                // On success the certificate chain file is downloaded using the URL, md5 and size
                // from the response. It is saved under a name built from the serial number, so sn
                // 'A1' gives 'device_A1.pem'.
                string localfileName = string.Empty;
                //下载证书链文件
                if (!DownloadFile(rsp.Result.certificateFile.url, rsp.Result.certificateFile.md5, rsp.Result.certificateFile.size
                    , "device_" + sn + ".pem", out localfileName))
                {
                    // A failed download only sets the status line and returns false, with no log
                    // entry or errorMsgInfo, unlike the other failures here.
                    setContent("云端下载文件[设备证书链文件]失败", -1, BackgroundColor.RedColor);
                    return false;
                }
                else
                {
                    // Only after the download succeeds does CheckFFSInfo get the response and
                    // local path. Its return value, and whatever it puts in writeFFSInfoReq,
                    // become this method's result.
                    return CheckFFSInfo(WorkOrderInfo, rsp, ref writeFFSInfoReq, localfileName);
                }
            }
            else
            {
                // A non-success reply shows the server's errorMsg and logs it with a fixed prefix.
                // writeFFSInfoReq is left untouched.
                setContent(rsp.errorMsg, -1, BackgroundColor.RedColor);
                logInfo.Message = ("获取FFS数据失败：" + rsp.errorMsg);
                logInfo.Result = false;
                Log.Log.SetInfo(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                return false;
            }
        }
    }
}
