/*
 * Holds a code, a name and two StationInfo lists mapped from the JSON keys "code", "name",
 * "nodeList" and "mergeNodeList". A list missing from the input stays null after deserialization.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EvriVan.Model
{
    public class Result
    {
        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("nodeList")]
        public List<StationInfo> NodeList { get; set; }
        [JsonProperty("mergeNodeList")]
        public List<StationInfo> MergeNodeList { get; set; }
    }
}
