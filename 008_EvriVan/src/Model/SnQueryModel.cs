/*
 * Defines the request and reply for looking up an sn by uuid, sn or mac. The request sends all
 * three keys, with null for any left unset. The reply has its own success, errorCode and errorMsg
 * fields and a QuerySnByUuidRspResult with firmware, product and token data.
 */
using Newtonsoft.Json;

namespace EvriVan.Model
{
    /// <summary>
    /// 根据UUID查询SN请求类
    /// </summary>
    public class QuerySnByUuidReq
    {
        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }
        [JsonProperty(PropertyName = "sn")]
        public string Sn { get; set; }
        [JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }
    }
    /// <summary>
    /// 根据UUID查询SN返回类
    /// </summary>
    public class QuerySnByUuidRsp
    {
        /// <summary>
        /// Stays null when the reply has no result key, and its properties are then unreachable.
        /// </summary>
        [JsonProperty(PropertyName = "result")]
        public QuerySnByUuidRspResult Result { get; set; }
        [JsonProperty(PropertyName = "success")]
        public bool Success { get; set; }
        [JsonProperty(PropertyName = "errorCode")]
        public string ErrorCode { get; set; }
        [JsonProperty(PropertyName = "errorMsg")]
        public string ErrorMsg { get; set; }
    }

    public class QuerySnByUuidRspResult
    {
        /// <summary>
        /// AuthStatus, CheckStatus and Phase are ints here, whereas ResultItem keeps authStatus as
        /// a string. A non-numeric value in the reply would therefore fail to deserialize into this
        /// type.
        /// </summary>
        [JsonProperty(PropertyName = "authStatus")]
        public int AuthStatus { get; set; }
        [JsonProperty(PropertyName = "checkStatus")]
        public int CheckStatus { get; set; }
        [JsonProperty(PropertyName = "extProductId")]
        public string ExtProductId { get; set; }
        [JsonProperty(PropertyName = "firmwareKey")]
        public string FirmwareKey { get; set; }
        [JsonProperty(PropertyName = "firmwareName")]
        public string FirmwareName { get; set; }
        [JsonProperty(PropertyName = "firmwareVersion")]
        public string FirmwareVersion { get; set; }
        [JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }
        [JsonProperty(PropertyName = "phase")]
        public int Phase { get; set; }
        [JsonProperty(PropertyName = "productId")]
        public string ProductId { get; set; }
        [JsonProperty(PropertyName = "sn")]
        public string Sn { get; set; }
        [JsonProperty(PropertyName = "snPrefix")]
        public string SnPrefix { get; set; }
        [JsonProperty(PropertyName = "tokenId")]
        public string TokenId { get; set; }
        [JsonProperty(PropertyName = "tokenName")]
        public string TokenName { get; set; }
        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }
        [JsonProperty(PropertyName = "wifiName")]
        public string WifiName { get; set; }


    }
}
