/*
 * Builds a validation request from the device's test-mode, config and MAC/MUID responses plus the
 * current token, sends it to the cloud through CalrebexCloudHelp, and reports the result. It reads
 * tokenInfo and writes logInfo, errorMsgInfo and ErrorCode, which are shared with the class's
 * other parts, so tokenInfo must already hold a result before the call.
 */
using System;
using Newtonsoft.Json;
using EvriVan.Help;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Properties;
using EvriVan.Common;
using EvriVan.Style;
using System.Windows;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Calrebex.Module.ProtocolServer.WiFiCom;
using System.Security.Principal;
using Window = System.Windows.Window;
using Application = System.Windows.Application;
using System.Windows.Threading;
using System.Drawing.Imaging;

namespace EvriVan.BLL
{
    public partial class WiFiAuthorizeBLL  //WiFi授权
    {
        /// <summary>
        /// 智能云验证
        /// </summary>
        public bool CloudCheckWithChipId(EnterTestModeRsp rsp,ConfigInfoReqAndRsp configInfoRsp,GetMacAndMuidRsp getMacAndMuidRsp, string Sn, string requestId,string nodecode, string chipId,string api= "s.pt.dev.production.auth.validate")
        {
            // An ExpandoObject lets muid and uuid be added to the request only when they apply.
            dynamic request = new System.Dynamic.ExpandoObject();
            request.tokenId = tokenInfo.result.Id;
            request.mac = getMacAndMuidRsp.Mac;
            request.requestId = requestId;
            // A token of type "nbIot" sends Authkey; any other type sends Auzkey.
            request.accessKey = tokenInfo.result.Type=="nbIot"? configInfoRsp.Authkey : configInfoRsp.Auzkey;
            // A null SSID or password is sent as an empty string.
            request.wifiHotspotName = configInfoRsp.ApSsid == null ? "" : configInfoRsp.ApSsid;
            request.wifiPassword = configInfoRsp.Appwd == null ? "" : configInfoRsp.Appwd;
            request.sftVersion = SoftwareInfo.SftVersion;
            request.sn = Sn;
            request.nodeCode = nodecode;
            request.chipId = chipId;
            // Any chip model containing "esp", in any letter case, also sends the module MUID.
            if (tokenInfo.result.ModuleModelChip.ToLower().Contains("esp"))
            {
                request.muid = getMacAndMuidRsp.Muid;
            } 
            // Below protocol version 3 the uuid is built by joining ProductionId and the config
            // MAC, e.g. "P1" and "AABB" give "P1AABB"; version 3 and later use the Uuid the device
            // reports.
            if(rsp.ProtocolVersion< 3)
            {
                request.uuid = tokenInfo.result.ProductionId + configInfoRsp.Mac;
            }
            else
            {
                request.uuid = configInfoRsp.Uuid;
            }
            ValidateRsp validateRsp = CalrebexCloudHelp.CallRemoteInterface<dynamic, ValidateRsp>(request, api);
            // A null reply is treated as a network failure and gets the fixed error code 110081.
            if (validateRsp == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message ;
                this.ErrorCode = "110081";
                return false;
            }

            if (validateRsp.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_CloudValidateSuccess"), 0.95, BackgroundColor.DarkOrangeColor);
                return true;
            }
            else
            {
                // A rejection logs the cloud's errorMsg after the failure text and keeps the
                // cloud's own errorCode.
                setContent(Function.GetThemeDictionarytostring("Lang_CloudValidateFailed"), -1, BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_CloudValidateFailed") + validateRsp.errorMsg;
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);

                errorMsgInfo.Msg = logInfo.Message;
                this.ErrorCode = validateRsp.errorCode;
                return false;
            }
        }
    }
}
