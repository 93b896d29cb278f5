/*
 * Request and response models for the BLE module's JSON protocol, mapping C# properties to their
 * wire names through JsonProperty. Most responses derive from BaseRsp and so also read the ret
 * field. Classes without JsonProperty attributes use their C# property names as they are on the
 * wire.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Calrebex.Module.ProtocolServer.BleCom
{
    // BLE 模组产测协议的请求与应答（JSON）。Ret 为模组的判定结果。

    public class BaseRsp
    {
        [JsonProperty(PropertyName = "ret")]
        public bool Ret { get; set; }
    }

    /// <summary>
    /// Does not derive from BaseRsp, so this response has no ret field and only its four flags are
    /// read.
    /// </summary>
    public class EnterTestModeRsp
    {
        [JsonProperty(PropertyName = "writePid")]
        public bool IsWritePid { get; set; }

        [JsonProperty(PropertyName = "isCountry")]
        public bool IsCountry { get; set; }

        [JsonProperty(PropertyName = "isNeedWriteDualAuthKeys")]
        public bool IsNeedWriteEncryCertificate { get; set; }

        [JsonProperty(PropertyName = "isNewGpio")]
        public bool IsNewGPIO { get; set; }
    }

    public class GetMasterFirmwareFingerRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "firmName")]
        public string MasterFirmwareName { get; set; }

        [JsonProperty(PropertyName = "firmVer")]
        public string MasterFirmwareVer { get; set; }
    }

    public class BleFunctionTestReq
    {
        [JsonProperty(PropertyName = "ssid")]
        public string Ssid { get; set; }
    }

    public class BleFunctionTestRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "rssi")]
        public string Rssi { get; set; }
    }

    public class GetEquipmentIdReq
    {
        [JsonProperty(PropertyName = "hid")]
        public string Hid { get; set; }
    }

    public class GetEquipmentIdRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "hid")]
        public string Hid { get; set; }
    }

    public class GetConfigInfoRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "auzkey")]
        public string Auzkey { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }

        [JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }

        [JsonProperty(PropertyName = "pid")]
        public string Pid { get; set; }
    }

    public class SetCountryCodeReq
    {
        [JsonProperty(PropertyName = "country")]
        public string Country { get; set; }
    }

    public class GetCountryCodeRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "country")]
        public string Country { get; set; }
    }

    /// <summary>
    /// 国家码V2：功率参数文件（JSON）的全部字段原样下发
    /// </summary>
    public class SetCountryCodeReqV2
    {
        /// <summary>
        /// With JsonExtensionData, each entry is written as a top-level property of the request, so
        /// {"a":1} from the file goes out as {"a":1}, not nested under Fields. Properties with no
        /// matching member are collected here when reading.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();
    }

    /// <summary>
    /// Info 为模组保存的国家码V2（JSON文本）
    /// </summary>
    public class GetCountryCodeRspV2 : BaseRsp
    {
        [JsonProperty(PropertyName = "info")]
        public string Info { get; set; }
    }

    /// <summary>
    /// 分包启动：cmd 为随后数据包的指令码（十六进制文本），PackageNum 包数，Crc32 为整包数据的CRC32
    /// </summary>
    public class StartSubcontractReq
    {
        /// <summary>
        /// Without attributes these serialize under exactly these names, lowercase cmd next to
        /// PascalCase PackageNum and Crc32.
        /// </summary>
        public string cmd { get; set; }
        public int PackageNum { get; set; }
        public int Crc32 { get; set; }
    }

    public class ReadHomekitRsp : BaseRsp
    {
        /// <summary>
        /// Newtonsoft.Json matches property names case-insensitively when reading, so a key such as
        /// sn also fills Sn.
        /// </summary>
        public string Sn { get; set; }
        public string AccessoryName { get; set; }
        public string Manufacture { get; set; }
        public string Model { get; set; }
        public string Atoken { get; set; }
        public string Auuid { get; set; }
        public string SetupCode { get; set; }
        public string SetupId { get; set; }
    }
}
