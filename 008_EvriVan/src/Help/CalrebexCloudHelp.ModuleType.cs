/*
 * Two more typed cloud wrappers. Each passes its request to CallRemoteInterface with a fixed API
 * name and the default version "1.0".
 */
using EvriVan.Log;
using EvriVan.Model;

namespace EvriVan.Help
{
    /// <summary>
    /// 模组流程用到的云端接口（产测日志查询、按工单装箱）
    /// </summary>
    public static partial class CalrebexCloudHelp
    {
        public static GetLogTestCloudRsp GetLogTest(GetLogTestCloudReq req)
        {
            return CallRemoteInterface<GetLogTestCloudReq, GetLogTestCloudRsp>(req, "s.pt.production.log.test.get");
        }

        public static PackNumInfoRsp Packing(NewPackModel req)
        {
            return CallRemoteInterface<NewPackModel, PackNumInfoRsp>(req, "s.pt.production.package.pack");
        }
    }
}
