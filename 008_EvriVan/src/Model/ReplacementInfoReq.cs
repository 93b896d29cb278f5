/*
 * Request and response shapes for replacement calls, keyed by token id and SN. The info request
 * also carries uuid, MAC and auth key; the get response exposes its payload as data while reading
 * it from the result key, with original and current token id and uuid plus a numeric status.
 */
using Newtonsoft.Json;


namespace EvriVan.Model
{
    public class ReplacementInfoReq
    {
        [JsonProperty(PropertyName = "tokenId")]
        public string TokenId { get; set; }

        [JsonProperty(PropertyName = "sn")]
        public string Sn { get; set; }
        
        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }

        [JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }

        [JsonProperty(PropertyName = "authKey")]
        public string AuthKey { get; set; }
    }

    public class ReplacementSnAddReq
    {
        [JsonProperty(PropertyName = "tokenId")]
        public string TokenId { get; set; }

        [JsonProperty(PropertyName = "sn")]
        public string Sn { get; set; }
    }

    public class ReplacementSnGetReq
    {
        [JsonProperty(PropertyName = "tokenId")]
        public string TokenId { get; set; }

        [JsonProperty(PropertyName = "sn")]
        public string Sn { get; set; }
    }

    public class ReplacementSnGetRsp : BaseResponse
    {
        /// <summary>
        /// The JSON key is result even though the property is named data, so code reading the
        /// payload must use data.
        /// </summary>
        [JsonProperty(PropertyName = "result")]
        public ReplacementSnGetData data { get; set; }
    }

    public class ReplacementSnGetData
    {
        public string sn { get; set; }
        public string tokenId { get; set; }
        public string originalTokenId { get; set; }
        public string originalUuid { get; set; }
        public string uuid { get; set; }
        public int status { get; set; }
    }
}
