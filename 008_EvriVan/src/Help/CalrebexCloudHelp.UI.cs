/*
 * Five typed wrappers for cloud calls made from the screens. Each one only fixes the request type,
 * the response type and the API name, and returns exactly what CallRemoteInterface returns.
 */
using EvriVan.Model;

namespace EvriVan.Help
{
    /// <summary>
    /// 云端接口：界面用到的公告、错误码说明、包号、来料信息
    /// </summary>
    public static partial class CalrebexCloudHelp
    {
        public static RadioQueryPushRsp RadioQueryPush(RadioQueryPushReq req)
        {
            return CallRemoteInterface<RadioQueryPushReq, RadioQueryPushRsp>(req, "s.pt.radio.query.push");
        }

        public static RadiodealRsp Radiodeal(RadiodealReq req)
        {
            return CallRemoteInterface<RadiodealReq, RadiodealRsp>(req, "s.pt.radio.deal");
        }

        /// <summary>
        /// The request and response models here are named differently from the Req/Rsp pattern the
        /// other wrappers use.
        /// </summary>
        public static CloudErrorInfoModel GetErrorInfo(ErrorMsgInfoModel req)
        {
            return CallRemoteInterface<ErrorMsgInfoModel, CloudErrorInfoModel>(req, "s.pt.error.code.get");
        }

        public static PackCodeInfoRsp GetPackCodeInfo(PackCodeInfoReq req)
        {
            return CallRemoteInterface<PackCodeInfoReq, PackCodeInfoRsp>(req, "s.pt.package.code.get");
        }

        /// <summary>
        /// Takes a plain SnInfo as its request rather than a dedicated request model.
        /// </summary>
        public static SnGetIncomingInfoModel GetCloudIncomingInfoModel(SnInfo req)
        {
            return CallRemoteInterface<SnInfo, SnGetIncomingInfoModel>(req, "s.pt.dev.incoming.info.get");
        }
    }
}
