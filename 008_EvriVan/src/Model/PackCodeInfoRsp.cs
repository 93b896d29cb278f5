/*
 * Request and responses for package code calls: the request sends order code, package type,
 * package code and count, and the responses return either a package code or the current and total
 * package counts, each wrapped in BaseResponse.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EvriVan.Model
{
    public class PackCodeInfoReq
    {
        [JsonProperty(PropertyName = "orderCode")]
        public string OrderCode { get; set; }

        /// <summary>
        /// StringEnumConverter writes PackageType by its enum name, so renaming an enum member
        /// changes what is sent.
        /// </summary>
        [JsonProperty(PropertyName = "packageType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PackageTypeEnum PackageType { get; set; }

        [JsonProperty(PropertyName = "packageCode")]
        public string PackageCode { get; set; }

        [JsonProperty(PropertyName = "packageNum")]
        public int PackageNum { get; set; }
    }

    public class PackCodeInfoRsp : BaseResponse
    {
        public PackCodeResult result { get; set; }
    }

    public class PackCodeResult
    {
        [JsonProperty(PropertyName = "packageCode")]
        public string PackageCode { get; set; }
    }
    public class PackNumInfoRsp : BaseResponse
    {
        public PackNumInfoResult result { get; set; }
    }

    public class PackNumInfoResult
    {
        public int thisPackNum { get; set; }
        public int allPackNum { get; set; }
    }
}
