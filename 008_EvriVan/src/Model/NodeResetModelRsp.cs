/*
 * Response whose result carries an amount and a request id; the JsonObject attribute gives the
 * nested type the id Result.
 */
using Newtonsoft.Json;

namespace EvriVan.Model
{
    public class NodeResetModelRsp
    {
        public NodeResetResult result { get; set; }
        public int t { get; set; }
        public bool success { get; set; }
        public string errorMsg { get; set; }
    }
    [JsonObject("Result")]
    public class NodeResetResult
    {
        public int amount { get; set; }
        public string requestId { get; set; }
    }
}
