/*
 * Base JSON shapes: an empty request base, and a response base with the ret flag, error code and
 * error message that StartUpgradeRsp inherits.
 */
using Newtonsoft.Json;

namespace Calrebex.BurnCollection.Model
{
    public class BaseReq
    {

    }

    public class BaseRsp
    {
        [JsonProperty(PropertyName = "ret")]
        public bool Ret { get; set; }

        [JsonProperty(PropertyName = "errCode")]
        public int errCode { get; set; }

        [JsonProperty(PropertyName = "errMsg")]
        public string errMsg { get; set; }
    }

    public class UpgradeConfigParameterReq
    {
        [JsonProperty(PropertyName = "baud")]
        public int Baud { get; set; }

        [JsonProperty(PropertyName = "crc32")]
        public int Crc32 { get; set; }

        [JsonProperty(PropertyName = "size")]
        public int Size { get; set; }
    }
}
