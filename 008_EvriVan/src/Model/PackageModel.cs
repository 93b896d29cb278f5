/*
 * Two package request shapes: PackageModel lists child codes under a package with a double-check
 * flag, and NewPackModel maps order, package, type, SN and station to camelCase keys.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace EvriVan.Model
{
    public class PackageModel
    {
        public string tokenId { get; set; }
        public List<string> children { get; set; }
        public string packageCode { get; set; }
        public bool isDoubleCheck { get; set; }
        /// <summary>
        /// Here the type is a free string, unlike NewPackModel, which sends the enum name through
        /// StringEnumConverter.
        /// </summary>
        public string packageType { get; set; }
    }
    public class NewPackModel
    {
        [JsonProperty(PropertyName = "orderCode")]
        public string OrderCode { get; set; }

        [JsonProperty(PropertyName = "packageCode")]
        public string PackageCode { get; set; }

        [JsonProperty(PropertyName = "packageType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PackageTypeEnum PackageType { get; set; }

        [JsonProperty(PropertyName = "sn")]
        public string Sn { get; set; }

        [JsonProperty(PropertyName = "stationCode")]
        public string StationCode { get; set; }
    }
}
