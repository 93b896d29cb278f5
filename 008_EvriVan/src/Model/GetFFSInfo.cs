/*
 * Shapes the JSON reply of an FFS info lookup: GetFFSInfoRsp adds a Result to the BaseResponse
 * status fields, and Result bundles an order code, sn, pin, key data strings and a
 * CertificateFile.
 */
using Newtonsoft.Json;

namespace EvriVan.Model
{
    public class GetFFSInfoRsp : BaseResponse
    {
        public GetFFSInfoResult Result { get; set; }
    }
    public class GetFFSInfoResult
    {
        public string orderCode { get; set; }
        public string sn { get; set; }
        public string pin { get; set; }
        public CertificateFile certificateFile { get; set; }
        public string publicKeyData { get; set; }
        public string privateKeyData { get; set; }
        public string yubiKeyPublicKeyData { get; set; }
    }

    public class CertificateFile
    {
        /// <summary>
        /// Json.NET fills url from the key fullUrl rather than url, while md5 and size bind by
        /// their own names.
        /// </summary>
        [JsonProperty(PropertyName = "fullUrl")]
        public string url { get; set; }
        public string md5 { get; set; }
        public int size { get; set; }
    }
}
