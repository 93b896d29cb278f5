using CalrebexCloudIfLib;
using EvriVan.Model;

namespace EvriVan.Help
{
    /// <summary>
    /// 云端接口：每个调用交给CalrebexCloudIf的通用调用（接口名+版本）。返回null表示网络失败
    /// </summary>
    public static partial class CalrebexCloudHelp
    {
        public static TRsp CallRemoteInterface<TReq, TRsp>(TReq req, string api, string version = "1.0") where TRsp : class
        {
            return CalrebexCloudIf.CallApi<TRsp>(req, api, version);
        }

        public static SnQueryInfoModelRsp SnQueryInfo(SnQueryInfoModelReq req)
            => CallRemoteInterface<SnQueryInfoModelReq, SnQueryInfoModelRsp>(req, "s.pt.production.sn.query");

        public static InductiveinfoRsp InductiveInfo(InductiveInfoReq req)
            => CallRemoteInterface<InductiveInfoReq, InductiveinfoRsp>(req, "s.pt.dev.inductive.info.get");

        public static GetFFSInfoRsp GetFfsBySn(InductiveInfoReq req)
            => CallRemoteInterface<InductiveInfoReq, GetFFSInfoRsp>(req, "s.pt.dev.ffs.get");

        public static PackRsp CheckKey(KeyCheckModel req)
            => CallRemoteInterface<KeyCheckModel, PackRsp>(req, "s.pt.dev.secret.key.check");

        public static BaseResponse ReplacementInfoCheck(ReplacementInfoReq req)
            => CallRemoteInterface<ReplacementInfoReq, BaseResponse>(req, "s.pt.dev.replacement.check");

        public static BaseResponse ReplacementSnAdd(ReplacementSnAddReq req)
            => CallRemoteInterface<ReplacementSnAddReq, BaseResponse>(req, "s.pt.dev.replacement.sn.add");

        public static ReplacementSnGetRsp ReplacementSnGet(ReplacementSnGetReq req)
            => CallRemoteInterface<ReplacementSnGetReq, ReplacementSnGetRsp>(req, "s.pt.dev.replacement.sn.get");

        public static QuerySnByUuidRsp GetSNByUuid(QuerySnByUuidReq req)
            => CallRemoteInterface<QuerySnByUuidReq, QuerySnByUuidRsp>(req, "s.pt.dev.sn.uuid.get");

        public static GetHomeKitInfoRsp GetHomeKitInfo(GetHomeKitInfoReq req)
            => CallRemoteInterface<GetHomeKitInfoReq, GetHomeKitInfoRsp>(req, "s.pt.dev.homekit.get");

        public static DevHomekitAtokenRsp HomekitAtoken(DevHomekitAtokenReq req)
            => CallRemoteInterface<DevHomekitAtokenReq, DevHomekitAtokenRsp>(req, "s.pt.dev.homekit.atoken");

        public static ProductionInfoDetailRsp GetProductionInfoDetail(ProductionInfoDetailReq req)
            => CallRemoteInterface<ProductionInfoDetailReq, ProductionInfoDetailRsp>(req, "s.pt.production.info.detail.get");
    }
}
