/*
 * Defines the request and reply for listing sn records under a work order. The request names each
 * JSON key explicitly and writes KeyType as its enum member name through StringEnumConverter. The
 * reply repeats success, errorCode and errorMsg itself rather than inheriting BaseResponse. It
 * then nests a SnQueryResult holding a total count and a list of SnQueryDatas rows.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace EvriVan.Model
{
    /// <summary>
    /// 工单查询SN请求类
    /// </summary>
    public class SnQueryInfoModelReq
    {
        /// <summary>
        /// MO工单号
        /// </summary>
        [JsonProperty(PropertyName = "orderCode")]
        public string OrderCode { get; set; }
        /// <summary>
        /// 授权码
        /// </summary>
        [JsonProperty(PropertyName = "tokenId")]
        public string TokenId { get; set; }
        [JsonProperty(PropertyName = "keyType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SnQueryKeyTypeEnum KeyType { get; set; }
        /// <summary>
        /// Key and Printed are sent as strings exactly as set, and a null is written as JSON null.
        /// </summary>
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }
        [JsonProperty(PropertyName = "printed")]
        public string Printed { get; set; }
        /// <summary>
        /// Offset and Limit are ints, so when left unset they are sent as 0 rather than left out.
        /// </summary>
        [JsonProperty(PropertyName = "offset")]
        public int Offset { get; set; }
        [JsonProperty(PropertyName = "limit")]
        public int Limit { get; set; }
    }
    /// <summary>
    /// 工单查询SN返回信息
    /// </summary>
    public class SnQueryInfoModelRsp
    {
        [JsonProperty(PropertyName = "success")]
        public bool Success { get; set; }
        [JsonProperty(PropertyName = "errorCode")]
        public string ErrorCode { get; set; }
        [JsonProperty(PropertyName = "errorMsg")]
        public string ErrorMsg { get; set; }
        [JsonProperty(PropertyName = "result")]
        public SnQueryResult Result { get; set; }
    }
    /// <summary>
    /// Each row holds only strings, including printed, packed, psk, jdSecretKey and secretKey. Any
    /// key absent from a row leaves the matching property null.
    /// </summary>
    public class SnQueryDatas
    {
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }
        [JsonProperty(PropertyName = "sn")]
        public string Sn { get; set; }
        [JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }
        [JsonProperty(PropertyName = "tokenId")]
        public string TokenId { get; set; }
        [JsonProperty(PropertyName = "printed")]
        public string Printed { get; set; }
        [JsonProperty(PropertyName = "packed")]
        public string Packed { get; set; }

        [JsonProperty(PropertyName = "channelType")]
        public string ChannelType { get; set; }
        [JsonProperty(PropertyName = "channelDeviceId")]
        public string ChannelDeviceId { get; set; }
        [JsonProperty(PropertyName = "imei")]
        public string Imei { get; set; }
        [JsonProperty(PropertyName = "psk")]
        public string Psk { get; set; }
        [JsonProperty(PropertyName = "patchSn")]
        public string PatchSn { get; set; }
        [JsonProperty(PropertyName = "jdSecretKey")]
        public string JdSecretKey { get; set; }
        [JsonProperty(PropertyName = "secretKey")]
        public string SecretKey { get; set; }
    }
    public class SnQueryResult
    {
        /// <summary>
        /// 总数
        /// </summary>
        [JsonProperty(PropertyName = "totalCount")]
        public int TotalCount { get; set; }
        /// <summary>
        /// Left null when the reply has no datas key. TotalCount comes from its own key and is not
        /// derived from this list.
        /// </summary>
        [JsonProperty(PropertyName = "datas")]
        public List<SnQueryDatas> Datas { get; set; }
    }
}
