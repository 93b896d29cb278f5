/*
 * HomeKit accessory data for sending as JSON. Most keys are the camel-case property names, but
 * Auuid is written as "uuid" and Atoken as "token". The property names mirror HomeKitInforesult's
 * fields, though setup salt, verify, payload and product data have no slot here.
 */
using Newtonsoft.Json;

namespace EvriVan.Model
{
    public class SendHomekitDataModel
    {
        [JsonProperty(PropertyName = "accessoryName")]
        public string AccessoryName { get; set; }
        [JsonProperty(PropertyName = "manufacture")]
        public string Manufacture { get; set; }
        [JsonProperty(PropertyName = "model")]
        public string Model { get; set; }
        [JsonProperty(PropertyName = "sn")]
        public string Sn { get; set; }
        [JsonProperty(PropertyName = "uuid")]
        public string Auuid { get; set; }
        [JsonProperty(PropertyName = "token")]
        public string Atoken { get; set; }
        [JsonProperty(PropertyName = "setupCode")]
        public string SetupCode { get; set; }
        [JsonProperty(PropertyName = "setupId")]
        public string SetupId { get; set; }
    }
}
