/*
 * Newtonsoft.Json request and response shapes for putting a device into test mode and configuring
 * an upgrade. Each property is bound to an explicit camel-case JSON key.
 */
using Newtonsoft.Json;

namespace Calrebex.BurnCollection.Model
{
    public class EnterTestModeReq
    {
        [JsonProperty(PropertyName = "action")]
        public string Action { get; set; }
    }

    public class EnterTestModeRsp
    {
        [JsonProperty(PropertyName = "comProtocol")]
        public string ComProtocol { get; set; }

        [JsonProperty(PropertyName = "deviceType")]
        public string DeviceType { get; set; }

        [JsonProperty(PropertyName = "writeMac")]
        public bool WriteMac { get; set; }

        [JsonProperty(PropertyName = "writePskKey")]
        public bool WritePskKey { get; set; }

        [JsonProperty(PropertyName = "homekitType")]
        public string HomekitType { get; set; }
    }

    /// <summary>
    /// Serializes to the same baud, crc32 and size keys as UpgradeConfigParameterReq.
    /// </summary>
    public class ConfigUpgradeParasReq
    {
        [JsonProperty(PropertyName = "baud")]
        public int Baud { get; set; }

        [JsonProperty(PropertyName = "crc32")]
        public int CRC32 { get; set; }

        [JsonProperty(PropertyName = "size")]
        public int Size { get; set; }
    }

    /// <summary>
    /// Size starts at -1, so a response without a size key keeps -1 and can be told apart from a
    /// size of 0.
    /// </summary>
    public class StartUpgradeRsp: BaseRsp
    {
        [JsonProperty(PropertyName = "size")]
        public int Size { get; set; } = -1;
    }
}
