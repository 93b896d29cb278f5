/*
 * Work order response model: server fields are bound through JsonProperty names, and a local
 * PackInfo and craft line list start out non-null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvriVan.Model
{
    /// <summary>
    /// 工单信息
    /// </summary>
    public class WorkOrderInfoModel : BaseResponse
    {
        public WorkOrderInfoResult result { get; set; }

        /// <summary>
        /// Initialized here so packageNum can be read before anything assigns PackInfo.
        /// </summary>
        public WorkOrderPackInfo PackInfo { get; set; } = new WorkOrderPackInfo();
        /// <summary>
        /// 工单的工艺路线（工序），录入工单时填，合站二次检按工序名找
        /// </summary>
        public List<CmbCraftLineModel> CmbCraftLineModelList { get; set; } = new List<CmbCraftLineModel>();

        /// <summary>
        /// These flags stay false when the response omits them.
        /// </summary>
        [JsonProperty(PropertyName = "supportHomekit")]
        public bool SupportHomekit { get; set; }

        [JsonProperty(PropertyName = "supportFFS")]
        public bool SupportFFS { get; set; }

        [JsonProperty(PropertyName = "ffsPid")]
        public string FFSPid { get; set; }
    }

    public class WorkOrderInfoResult
    {
        [JsonProperty(PropertyName = "orderCode")]
        public string OrderCode { get; set; }

        [JsonProperty(PropertyName = "packageCode")]
        public string PackageCode { get; set; }

        /// <summary>
        /// PassAmount arrives as a string, so it must be parsed before any arithmetic.
        /// </summary>
        [JsonProperty(PropertyName = "passAmount")]
        public string PassAmount { get; set; }
    }

    public class WorkOrderPackInfo
    {
        public int packageNum { get; set; }
    }
}
