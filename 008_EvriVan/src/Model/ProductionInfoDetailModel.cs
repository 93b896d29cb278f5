/*
 * Defines the request and reply for a product detail lookup. The request sends a key type and a
 * value, and StringEnumConverter writes KeyType as the enum member's name rather than its number.
 * The reply extends BaseResponse with one ProductionInfoResult record, whose attributes object
 * carries PSK and IMEI strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EvriVan.Model
{
    /// <summary>
    /// 产品信息详情请求类
    /// </summary>
    public class ProductionInfoDetailReq
    {
        [JsonProperty(PropertyName = "type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ProductionInfoTypeEnum KeyType { get; set; }
        /// <summary>
        /// Sent as value exactly as set, with no trimming or format check.
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }
    /// <summary>
    /// 产品信息详情返回类
    /// </summary>
    public class ProductionInfoDetailRsp : BaseResponse
    {
        [JsonProperty(PropertyName = "result")]
        public ProductionInfoResult Result { get; set; }
    }
    public class ProductionInfoResult
    {
        public string creator { get; set; }
        /// <summary>
        /// gmtModified, gmtCreate, printedTime and patchedTime are long integers kept as received;
        /// nothing in this class turns them into dates.
        /// </summary>
        public long gmtModified { get; set; }
        public string bizType { get; set; }
        public string code { get; set; }
        public string tokenId { get; set; }
        public string modifier { get; set; }
        public int unitNum { get; set; }
        public long gmtCreate { get; set; }
        public string mac { get; set; }
        public string unitType { get; set; }
        public int sequence { get; set; }
        /// <summary>
        /// printed, isDeleted, packed and isReported are strings, not bools, so callers compare the
        /// reply's text directly.
        /// </summary>
        public string printed { get; set; }
        public long printedTime { get; set; }
        public string isDeleted { get; set; }
        public long patchedTime { get; set; }
        [JsonProperty(PropertyName = "attributes")]
        public ProductionInfoDetailAttributes attributes { get; set; }
        public string orderCode { get; set; }
        public long id { get; set; }
        public string sn { get; set; }
        public string packed { get; set; }
        public string isReported { get; set; }
        public int status { get; set; }
    }
    public class ProductionInfoDetailAttributes
    {
        /// <summary>
        /// PSK
        /// </summary>
        public string PSK { get; set; }
        /// <summary>
        /// IMEI
        /// </summary>
        public string IMEI { get; set; }
    }
}
