/*
 * JSON request body carrying an order code and an SN under the keys "orderCode" and "sn".
 */
using Newtonsoft.Json;

namespace EvriVan.Model
{
    public class InductiveInfoReq
    {
        [JsonProperty(PropertyName = "orderCode")]
        public string OrderCode
        {
            get;set;
        }

        [JsonProperty(PropertyName = "sn")]
        public string Sn
        {
            get;set;
        }
    }
}
