/*
 * Describes a response whose result is a nested object of five string fields, each mapped to a
 * camelCase JSON key through Newtonsoft attributes.
 */
using Newtonsoft.Json;

namespace EvriVan.Model
{
    public class InductiveinfoRsp
    {
        public InductiveinfoRspResult result { get; set; }
        public bool success { get; set; }
        public string errorCode { get; set; }
        public string errorMsg { get; set; }
    }
    /// <summary>
    /// Each JsonProperty attribute binds a PascalCase property to its camelCase key, so renaming a
    /// property leaves the wire format unchanged.
    /// </summary>
    public class InductiveinfoRspResult
    {
        [JsonProperty(PropertyName = "sn")]
        public string Sn { get; set; }

        [JsonProperty(PropertyName = "channelCode")]
        public string ChannelCode { get; set; }

        [JsonProperty(PropertyName = "identificationName")]
        public string IdentificationName { get; set; }

        [JsonProperty(PropertyName = "identificationValue")]
        public string IdentificationValue { get; set; }

        [JsonProperty(PropertyName = "customerProductModel")] 
        public string CustomerProductModel { get; set; }
    }
}
