/*
 * Sends every cloud call of this partial class through CallRemoteInterface, which passes the
 * request, API name and version to the cloud client's CallApi and returns the typed response
 * unchanged. The other methods each fix one request/response pair and one API name, all at version
 * "1.0". Callers receive whatever CallApi returns, null included, and must check it before use.
 */
using CalrebexCloudIfLib;
using EvriVan.Model;

namespace EvriVan.Help
{
    /// <summary>
    /// 云端接口：每个调用交给CalrebexCloudIf的通用调用（接口名+版本）。返回null表示网络失败
    /// </summary>
    public static partial class CalrebexCloudHelp
    {
        /// <summary>
        /// Only TRsp reaches CallApi as a type argument; TReq just types the request, which is
        /// passed on as given. The class constraint lets the response be null. Give a different
        /// version string to call another version of an API.
        /// </summary>
        public static TRsp CallRemoteInterface<TReq, TRsp>(TReq req, string api, string version = "1.0") where TRsp : class
        {
            return CalrebexCloudIf.CallApi<TRsp>(req, api, version);
        }

        public static SnQueryInfoModelRsp SnQueryInfo(SnQueryInfoModelReq req)
        {
            return CallRemoteInterface<SnQueryInfoModelReq, SnQueryInfoModelRsp>(req, "s.pt.production.sn.query");
        }

        public static InductiveinfoRsp InductiveInfo(InductiveInfoReq req)
        {
            return CallRemoteInterface<InductiveInfoReq, InductiveinfoRsp>(req, "s.pt.dev.inductive.info.get");
        }

        /// <summary>
        /// Reuses InductiveInfoReq as its request, so this call and InductiveInfo take the same
        /// request shape and differ only in API name and response type.
        /// </summary>
        public static GetFFSInfoRsp GetFfsBySn(InductiveInfoReq req)
        {
            return CallRemoteInterface<InductiveInfoReq, GetFFSInfoRsp>(req, "s.pt.dev.ffs.get");
        }

        public static PackRsp CheckKey(KeyCheckModel req)
        {
            return CallRemoteInterface<KeyCheckModel, PackRsp>(req, "s.pt.dev.secret.key.check");
        }

        /// <summary>
        /// This call and ReplacementSnAdd both return the shared BaseResponse rather than a
        /// call-specific response type.
        /// </summary>
        public static BaseResponse ReplacementInfoCheck(ReplacementInfoReq req)
        {
            return CallRemoteInterface<ReplacementInfoReq, BaseResponse>(req, "s.pt.dev.replacement.check");
        }

        public static BaseResponse ReplacementSnAdd(ReplacementSnAddReq req)
        {
            return CallRemoteInterface<ReplacementSnAddReq, BaseResponse>(req, "s.pt.dev.replacement.sn.add");
        }

        public static ReplacementSnGetRsp ReplacementSnGet(ReplacementSnGetReq req)
        {
            return CallRemoteInterface<ReplacementSnGetReq, ReplacementSnGetRsp>(req, "s.pt.dev.replacement.sn.get");
        }

        /// <summary>
        /// Looks up a SN from a UUID: the request holds the UUID and the response carries the SN.
        /// </summary>
        public static QuerySnByUuidRsp GetSNByUuid(QuerySnByUuidReq req)
        {
            return CallRemoteInterface<QuerySnByUuidReq, QuerySnByUuidRsp>(req, "s.pt.dev.sn.uuid.get");
        }

        public static GetHomeKitInfoRsp GetHomeKitInfo(GetHomeKitInfoReq req)
        {
            return CallRemoteInterface<GetHomeKitInfoReq, GetHomeKitInfoRsp>(req, "s.pt.dev.homekit.get");
        }

        public static DevHomekitAtokenRsp HomekitAtoken(DevHomekitAtokenReq req)
        {
            return CallRemoteInterface<DevHomekitAtokenReq, DevHomekitAtokenRsp>(req, "s.pt.dev.homekit.atoken");
        }

        public static ProductionInfoDetailRsp GetProductionInfoDetail(ProductionInfoDetailReq req)
        {
            return CallRemoteInterface<ProductionInfoDetailReq, ProductionInfoDetailRsp>(req, "s.pt.production.info.detail.get");
        }
    }
}
