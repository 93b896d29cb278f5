/*
 * Request and reply shapes for the cloud calls, mapped to JSON by Json.NET through their lowercase
 * property names. Request objects become the data member of the posted envelope. Reply classes
 * extend CloudRspParas for success, errorCode and errorMsg and add a typed result, often a nested
 * class. A few properties start as an empty object or list, so callers can fill or read them
 * without a null check.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace CalrebexCloudIfLib
{
    /// <summary>云端应答公共部分</summary>
    public class CloudRspParas
    {
        /// <summary>
        /// Filled from the top-level reply keys; UserLogin takes a token only when success is true
        /// and result is present.
        /// </summary>
        public bool success { get; set; }
        public string errorCode { get; set; }
        public string errorMsg { get; set; }
    }

    #region 登录
    public class UserLoginReqParas
    {
        public string username { get; set; }
        public string password { get; set; }
    }

    public class UserLoginResult
    {
        /// <summary>
        /// UserLogin stores this and sends it as the token of each later request.
        /// </summary>
        public string token { get; set; }
    }

    public class UserLoginRspParas : CloudRspParas
    {
        public UserLoginResult result { get; set; }
    }

    /// <summary>
    /// Has no properties, so it is sent as {}, the same data a null request produces.
    /// </summary>
    public class GetUserInfoReq
    {
    }

    public class GetUserInfoRsp : CloudRspParas
    {
        public UserInfo result { get; set; }

        public class UserInfo
        {
            public string factoryCode { get; set; }
            public string factoryName { get; set; }
            public string username { get; set; }
        }
    }
    #endregion

    #region 工单 / token / 工艺线
    public class GetWorkOrderInfoReq
    {
        public string orderCode { get; set; }
    }

    public class GetWorkOrderInfoRsp : CloudRspParas
    {
        public WorkOrderInfo result { get; set; }

        public class WorkOrderInfo
        {
            public string tokenId { get; set; }
        }
    }

    public class GetTokenInfoReqParas
    {
        public string tokenId { get; set; }
    }

    public class TokenInfo
    {
        public string id { get; set; }
        public string type { get; set; }
        public string productId { get; set; }
        public string productionId { get; set; }
        public string productionWay { get; set; }
        public string wifiHotspotName { get; set; }
        public string wifiPassword { get; set; }
        /// <summary>
        /// Value-type members such as amount read as 0 when the reply omits them.
        /// </summary>
        public int amount { get; set; }
    }

    public class GetTokenInfoRspParas : CloudRspParas
    {
        public TokenInfo result { get; set; }
    }

    public class GetCraftLineReq
    {
        public string orderCode { get; set; }
    }

    public class GetCraftLineRsp : CloudRspParas
    {
        public CraftLineNodes result { get; set; }

        public class CraftLineNodes
        {
            /// <summary>
            /// No default list is set, so this is null when the reply has no nodeList.
            /// </summary>
            public List<CraftLineNode> nodeList { get; set; }
        }

        public class CraftLineNode
        {
            public string code { get; set; }
            public string programs { get; set; }
        }
    }
    #endregion

    #region 工站
    public class StationResetReq
    {
        public string sn { get; set; }
        public string orderCode { get; set; }
        public string stationCode { get; set; }
    }

    public class StationResetRsp : CloudRspParas
    {
        public StationResetResult result { get; set; }

        public class StationResetResult
        {
            /// <summary>
            /// The same string field name appears on StationStatusCommitReq, IndependentAuthReq and
            /// IndependentValidateReq.
            /// </summary>
            public string requestId { get; set; }
        }
    }

    public class StationStatusCommitReq
    {
        public string sn { get; set; }
        public string orderCode { get; set; }
        public string stationCode { get; set; }
        public int status { get; set; }
        public string requestId { get; set; }
    }

    public class StationStatusCommitRsp : CloudRspParas
    {
        /// <summary>已使用数量</summary>
        public int result { get; set; }
    }

    public class GetErrorCodeInfoReq
    {
        public string code { get; set; }
        /// <summary>
        /// lang is set per request here, separately from the envelope language chosen by
        /// SetLanguage.
        /// </summary>
        public string lang { get; set; }
    }

    public class GetErrorCodeInfoRsp : CloudRspParas
    {
        public ErrorCodeInfo result { get; set; }

        public class ErrorCodeInfo
        {
            public string desc { get; set; }
        }
    }
    #endregion

    #region 独立授权
    public class IndependentAuthReq
    {
        public string mac { get; set; }
        public string requestId { get; set; }
        public string tokenId { get; set; }
        public string stationCode { get; set; }
        public string sftVersion { get; set; }
        public string sn { get; set; }
        public bool lexin { get; set; }
    }

    public class IndependentAuthRsp : CloudRspParas
    {
        public IndependentAuthResult result { get; set; }

        public class IndependentAuthResult
        {
            public string mac { get; set; }
            public string accessKey { get; set; }
            public string uuid { get; set; }
            public string pskKey { get; set; }
            public string certificateContent { get; set; }
            public string privateKey { get; set; }
            public int crc32CertificateContent { get; set; }
            public int crc32PrivateKey { get; set; }
        }
    }

    public class IndependentCheckReq
    {
        public string mac { get; set; }
        public string tokenId { get; set; }
        public string stationCode { get; set; }
        public string sftVersion { get; set; }
        public string sn { get; set; }
        public string accessKey { get; set; }
        public string uuid { get; set; }
        public string wifiHotspotName { get; set; }
        public string wifiPassword { get; set; }
        public bool lexin { get; set; }
    }

    /// <summary>
    /// Sent with every IndependentCheckReq field plus requestId in one data object.
    /// </summary>
    public class IndependentValidateReq : IndependentCheckReq
    {
        public string requestId { get; set; }
    }

    /// <summary>
    /// Only the common success and error fields are read; a result member in the reply has nowhere
    /// to go and is skipped.
    /// </summary>
    public class IndependentValidateRsp : CloudRspParas
    {
    }

    public class IndependentCheckRsp : CloudRspParas
    {
    }

    /// <summary>
    /// With Json.NET's default enum handling these are written as numbers: key as 0 and pskKey as
    /// 1.
    /// </summary>
    public enum KeyType { key, pskKey }

    public class KeysItem
    {
        public KeyType type { get; set; }
        public string val { get; set; }
    }

    public class CheckSecretKeyReq
    {
        public string uuid { get; set; }
        /// <summary>
        /// Starts as an empty list so keys can be added directly; an untouched list is sent as [].
        /// </summary>
        public List<KeysItem> keys { get; set; } = new List<KeysItem>();
    }

    public class CheckSecretKeyRsp : CloudRspParas
    {
    }

    public class SecretAuthReqParas
    {
        public string chipId { get; set; }
        public string randomA { get; set; }
        public string secureCode1 { get; set; }
    }

    public class SecretAuthRspParas : CloudRspParas
    {
        public SecretAuthResult result { get; set; }

        public class SecretAuthResult
        {
            public string randomB { get; set; }
            public string secureCode2 { get; set; }
        }
    }

    public class GetModuleSignReqParas
    {
        public string firmwareName { get; set; }
        public string mac { get; set; }
        public string tokenId { get; set; }
    }

    public class GetModuleSignRspParas : CloudRspParas
    {
        public ModuleSign result { get; set; }

        public class ModuleSign
        {
            public string sign { get; set; }
        }
    }
    #endregion

    #region 旧授权接口
    public class AuthReqParas
    {
        public string id { get; set; }
        public string mac { get; set; }
        public string muid { get; set; }
        public string sftVersion { get; set; }
        public string sn { get; set; }
        public string tokenId { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// Replaces id and muid of AuthReqParas with hid and macPrefix; AuthorizeV2 sends it.
    /// </summary>
    public class AuthReqParasV2
    {
        public string hid { get; set; }
        public string mac { get; set; }
        public string macPrefix { get; set; }
        public string sftVersion { get; set; }
        public string sn { get; set; }
        public string tokenId { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// Shared by Authorize and AuthorizeV2 whichever request version is used.
    /// </summary>
    public class AuthRspParas : CloudRspParas
    {
        public AuthResult result { get; set; }

        public class AuthResult
        {
            public string mac { get; set; }
            public string accessKey { get; set; }
            public string id { get; set; }
        }
    }

    /// <summary>
    /// Has the same int result shape as StationStatusCommitRsp, so a null or missing result reads
    /// as 0.
    /// </summary>
    public class AuthValidateRspParas : CloudRspParas
    {
        /// <summary>已使用数量</summary>
        public int result { get; set; }
    }

    public class GetMACReqParas
    {
        public string mac { get; set; }
        public string sftVersion { get; set; }
        public string tokenId { get; set; }
        public string type { get; set; }
    }

    public class GetMACRspParas : CloudRspParas
    {
        /// <summary>
        /// Pre-created, so result stays a non-null object with a null mac when the reply omits
        /// result or sends it as null, because null values are skipped when reading.
        /// </summary>
        public MacResult result { get; set; } = new MacResult();

        public class MacResult
        {
            public string mac { get; set; }
        }
    }

    public class AddAuthLogReqParas
    {
        /// <summary>
        /// Pre-created so callers can set the log fields directly; the request goes out as
        /// data.log.
        /// </summary>
        public AuthLog log { get; set; } = new AuthLog();

        public class AuthLog
        {
            public string uuid { get; set; }
            public string hid { get; set; }
            public string tokenId { get; set; }
            public string sn { get; set; }
            public int authStatus { get; set; }
            public string authDepict { get; set; }
        }
    }

    public class AddAuthLogRspParas : CloudRspParas
    {
    }
    #endregion

    #region 软件版本 / 文件
    public class SoftwareVerUpgradeReqParas
    {
        /// <summary>软件（插件）名</summary>
        public string name { get; set; }
        /// <summary>本地版本</summary>
        public string version { get; set; }
    }

    /// <summary>result 为 null 表示已是最新版本</summary>
    public class SoftwareVerUpgradeRspParas : CloudRspParas
    {
        /// <summary>
        /// Each SoftwareFile carries a url, md5 and size, matching the inputs that Download checks
        /// through DownloadFileReqParas.
        /// </summary>
        public SoftwareVersion result { get; set; }

        public class SoftwareVersion
        {
            public string name { get; set; }
            public string version { get; set; }
            public List<SoftwareFile> fileList { get; set; }
        }

        public class SoftwareFile
        {
            public string name { get; set; }
            public string url { get; set; }
            public string md5 { get; set; }
            public int size { get; set; }
        }
    }

    /// <summary>
    /// Read by DownloadFile and Download rather than sent through CallApi. A fileSize of 0 or less,
    /// or an empty md5, turns off that check. A null workComplete means no completion callback.
    /// </summary>
    public class DownloadFileReqParas
    {
        public string url { get; set; }
        public string md5 { get; set; }
        public int fileSize { get; set; }
        /// <summary>
        /// If this path can't be written, Download reports false.
        /// </summary>
        public string DestinationFile { get; set; }
        /// <summary>下载结束回调，e.Result 为 bool</summary>
        public RunWorkerCompletedEventHandler workComplete { get; set; }
    }
    #endregion
}
