/*
 * A client for a JSON-over-HTTP cloud interface. Each typed wrapper goes through CallApi, which
 * wraps the request in an envelope carrying the API name, version, language, login token and
 * software name and version. CallApi posts that envelope synchronously to a base URL read from
 * environment variables and deserializes the reply into the wrapper's response type. Language,
 * software identity and environment type are static state set through SetLanguage and
 * SetUrlSftVer, and a successful UserLogin stores the token; all of these apply to every later
 * call in the process. DownloadFile runs a separate download-and-verify path on a BackgroundWorker
 * and reports a bool through the caller's completion handler.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalrebexCloudIfLib
{
    /// <summary>
    /// 云平台接口。每个调用把请求 JSON 以 POST 发到基地址，包体写明接口名与版本；
    /// 应答为 {success, errorCode, errorMsg, result}。连接失败返回 null。
    /// 基地址由 SetUrlSftVer 选的环境类型和运行时设置 CALREBEX_CLOUD_URL_&lt;类型&gt; 或 CALREBEX_CLOUD_URL 给出。
    /// </summary>
    public class CalrebexCloudIf
    {
        public enum _lang { zhCN, enUS, CN, USA, Zh, En }

        public enum _LoginUrlType { cn, pre, RELEASE, Preview, Daily }

        /// <summary>基地址设置名（环境变量）</summary>
        public const string UrlSetting = "CALREBEX_CLOUD_URL";

        /// <summary>
        /// A single client is shared by every call and download; its 30-second timeout bounds how
        /// long each one blocks its thread.
        /// </summary>
        private static readonly HttpClient m_http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        // 失败应答的 result 为 null，int 型 result 保持 0
        private static readonly JsonSerializerSettings m_jsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        /// <summary>
        /// These defaults hold until SetUrlSftVer, SetLanguage or UserLogin change them: the
        /// RELEASE environment, empty software name and version, zh language and an empty token.
        /// </summary>
        private static _LoginUrlType m_urlType = _LoginUrlType.RELEASE;
        private static string m_sftVersion = "";
        private static string m_sftName = "";
        private static string m_lang = "zh";
        private static string m_token = "";

        public static void SetLanguage(_lang lang)
        {
            // zhCN, CN and Zh map to zh; enUS, USA and En map to en.
            m_lang = (lang == _lang.zhCN || lang == _lang.CN || lang == _lang.Zh) ? "zh" : "en";
        }

        public static void SetUrlSftVer(string version, string name, _LoginUrlType type)
        {
            m_sftVersion = version;
            m_sftName = name;
            // Nothing is cached: GetUrl reads the environment on each call, so a changed type
            // takes effect with the next request.
            m_urlType = type;
        }

        /// <summary>当前基地址；未设置时为 null</summary>
        public static string GetUrl()
        {
            // Example: type Preview reads CALREBEX_CLOUD_URL_PREVIEW; if that is missing or empty,
            // the plain CALREBEX_CLOUD_URL is used, which may itself be null.
            string url = Environment.GetEnvironmentVariable(UrlSetting + "_" + m_urlType.ToString().ToUpperInvariant());
            return string.IsNullOrEmpty(url) ? Environment.GetEnvironmentVariable(UrlSetting) : url;
        }

        /// <summary>
        /// 通用调用：接口名 api、版本 version，请求 req。网络或应答格式失败返回 null。
        /// </summary>
        public static TRsp CallApi<TRsp>(object req, string api, string version = "1.0") where TRsp : class
        {
            string url = GetUrl();
            // Without a base URL no request is made, and the caller gets the same null as for a
            // network failure.
            if (string.IsNullOrEmpty(url))
                return null;
            try
            {
                // data is the request serialized by JToken.FromObject, or an empty object for a
                // null request; m_jsonSettings is passed only when reading the reply.
                JObject body = new JObject
                {
                    ["api"] = api,
                    ["version"] = version,
                    ["lang"] = m_lang,
                    ["token"] = m_token,
                    ["sftName"] = m_sftName,
                    ["sftVersion"] = m_sftVersion,
                    ["data"] = req == null ? new JObject() : JToken.FromObject(req),
                };
                // HttpClient.Send blocks the calling thread until the reply arrives or the timeout
                // throws.
                using (var msg = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json") })
                using (var rsp = m_http.Send(msg))
                {
                    // A non-2xx status gives null, which can't be told apart from a timeout; a 2xx
                    // reply with success false comes back as an object.
                    if (!rsp.IsSuccessStatusCode)
                        return null;
                    using (var reader = new StreamReader(rsp.Content.ReadAsStream(), Encoding.UTF8))
                        return JsonConvert.DeserializeObject<TRsp>(reader.ReadToEnd(), m_jsonSettings);
                }
            }
            catch (Exception)
            {
                // Timeouts, connection errors, serialization errors and malformed JSON all end
                // here as null.
                return null;
            }
        }

        public static UserLoginRspParas UserLogin(UserLoginReqParas req, string version = "1.0")
        {
            // The stored token is replaced only when the login succeeds and has a result; a failed
            // login leaves any previous token in use for later calls.
            UserLoginRspParas rsp = CallApi<UserLoginRspParas>(req, "s.pt.user.login", version);
            if (rsp != null && rsp.success && rsp.result != null)
                m_token = rsp.result.token;
            return rsp;
        }

        public static GetUserInfoRsp GetUserInfo(GetUserInfoReq req, string version = "1.0")
        {
            return CallApi<GetUserInfoRsp>(req, "s.pt.user.info.get", version);
        }

        public static GetWorkOrderInfoRsp GetWorkOrderInfo(GetWorkOrderInfoReq req, string version = "1.0")
        {
            return CallApi<GetWorkOrderInfoRsp>(req, "s.pt.production.order.get", version);
        }

        public static GetTokenInfoRspParas GetTokenInfo(GetTokenInfoReqParas req, string version = "1.0")
        {
            return CallApi<GetTokenInfoRspParas>(req, "s.pt.production.token.get", version);
        }

        public static GetCraftLineRsp GetCraftLine(GetCraftLineReq req, string version = "1.0")
        {
            return CallApi<GetCraftLineRsp>(req, "s.pt.production.craft.line.get", version);
        }

        public static StationResetRsp StationReset(StationResetReq req, string version = "1.0")
        {
            return CallApi<StationResetRsp>(req, "s.pt.dev.production.station.reset", version);
        }

        public static StationStatusCommitRsp StationStatusCommit(StationStatusCommitReq req, string version = "1.0")
        {
            return CallApi<StationStatusCommitRsp>(req, "s.pt.dev.production.station.status.commit", version);
        }

        public static GetErrorCodeInfoRsp GetErrorCodeInfo(GetErrorCodeInfoReq req, string version = "1.0")
        {
            return CallApi<GetErrorCodeInfoRsp>(req, "s.pt.error.code.get", version);
        }

        public static IndependentAuthRsp IndependentAuth(IndependentAuthReq req, string version = "1.0")
        {
            return CallApi<IndependentAuthRsp>(req, "s.pt.dev.production.auth", version);
        }

        public static IndependentValidateRsp IndependentValidate(IndependentValidateReq req, string version = "1.0")
        {
            return CallApi<IndependentValidateRsp>(req, "s.pt.dev.production.auth.validate", version);
        }

        public static IndependentCheckRsp IndependentCheck(IndependentCheckReq req, string version = "1.0")
        {
            return CallApi<IndependentCheckRsp>(req, "s.pt.dev.production.auth.check", version);
        }

        public static CheckSecretKeyRsp CheckSecretKey(CheckSecretKeyReq req, string version = "1.0")
        {
            return CallApi<CheckSecretKeyRsp>(req, "s.pt.dev.secret.key.check", version);
        }

        public static SecretAuthRspParas SecretAuth(SecretAuthReqParas req, string version = "1.0")
        {
            return CallApi<SecretAuthRspParas>(req, "s.pt.dev.secret.auth", version);
        }

        public static GetModuleSignRspParas GetModuleSign(GetModuleSignReqParas req, string version = "1.0")
        {
            return CallApi<GetModuleSignRspParas>(req, "s.pt.dev.module.sign.get", version);
        }

        public static AuthRspParas Authorize(AuthReqParas req, string version = "1.0")
        {
            return CallApi<AuthRspParas>(req, "s.pt.dev.auth", version);
        }

        /// <summary>
        /// Uses the same API name as Authorize but a different request shape and a default version
        /// of 2.0; both read into AuthRspParas.
        /// </summary>
        public static AuthRspParas AuthorizeV2(AuthReqParasV2 req, string version = "2.0")
        {
            return CallApi<AuthRspParas>(req, "s.pt.dev.auth", version);
        }

        public static GetMACRspParas GetMac(GetMACReqParas req, string version = "1.0")
        {
            return CallApi<GetMACRspParas>(req, "s.pt.dev.mac.get", version);
        }

        public static AddAuthLogRspParas AddAuthLog(AddAuthLogReqParas req, string version = "1.0")
        {
            return CallApi<AddAuthLogRspParas>(req, "s.pt.dev.auth.log.add", version);
        }

        public static SoftwareVerUpgradeRspParas SoftwareVerUpgrade(SoftwareVerUpgradeReqParas req, string version = "1.0")
        {
            return CallApi<SoftwareVerUpgradeRspParas>(req, "s.pt.software.version.upgrade", version);
        }

        /// <summary>
        /// 后台下载 url 到 DestinationFile，校验大小与 MD5；完成后调 workComplete，e.Result 为 bool。
        /// </summary>
        public void DownloadFile(DownloadFileReqParas req, string version = "1.0")
        {
            // A new worker is created per call, and the handler is attached before RunWorkerAsync,
            // so the completion event can't be missed.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) => e.Result = Download(req);
            if (req.workComplete != null)
                worker.RunWorkerCompleted += req.workComplete;
            worker.RunWorkerAsync();
        }

        private static bool Download(DownloadFileReqParas req)
        {
            try
            {
                // The whole file is held in memory; GetResult blocks the worker thread, not the
                // caller of DownloadFile.
                byte[] data = m_http.GetByteArrayAsync(req.url).GetAwaiter().GetResult();
                // A fileSize of 0 or below skips the size check, and an empty md5 skips the hash
                // check; the hex digest is compared ignoring case.
                if (req.fileSize > 0 && data.Length != req.fileSize)
                    return false;
                if (!string.IsNullOrEmpty(req.md5) && !string.Equals(Convert.ToHexString(MD5.HashData(data)), req.md5, StringComparison.OrdinalIgnoreCase))
                    return false;
                // The file is written only after both checks pass, so a failed check leaves any
                // existing destination file untouched.
                File.WriteAllBytes(req.DestinationFile, data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
