/*
 * Bodies for the WiFi protocol, mostly mapped to JSON keys through Newtonsoft JsonProperty
 * attributes. EnterTestModeRsp and the encrypt-chip classes have no attributes and go by their
 * property names. BaseReq is an empty body, and BaseRsp holds ret and errMsg, which ReadMACRsp
 * inherits and extends with mac and muid. EnterTestModeRsp can also be filled from raw reply bytes
 * through ParseData instead of from JSON. The Linux MAC classes carry only the mac key.
 */
using Newtonsoft.Json;

namespace Calrebex.IndependentAuthorize.ComServer.Model.WiFi
{
    public class BaseReq
    {
    }

    public class BaseRsp
    {
        [JsonProperty(PropertyName = "ret")]
        public bool Ret { get; set; }

        [JsonProperty(PropertyName = "errMsg")]
        public string errMsg { get; set; }
    }

    /// <summary>
    /// 进入测试模式回复：WiFi协议为1或2个字节（协议版本[, 标志位]），Android/Linux协议为JSON
    /// </summary>
    public class EnterTestModeRsp
    {
        public byte wifiProtocolVer { get; set; }
        public bool isHasEncryptChip { get; set; }
        public bool isNeedWriteDualAuthKeys { get; set; }
        public bool isNeedWritePskkey { get; set; }
        /// <summary>
        /// ParseData does not touch deviceType; it fills only the other four fields.
        /// </summary>
        public string deviceType { get; set; }

        /// <summary>
        /// 2字节回复：byte0 协议版本；byte1 bit0 有加密芯片，bit1 需写双授权证书，bit2 需写pskKey
        /// </summary>
        public void ParseData(byte[] data)
        {
            // Reads data[1] with no length check, so the array needs at least two bytes; a
            // one-byte reply has to be handled before this is called. For example, {0x02, 0x05}
            // gives version 2, encrypt chip true, dual auth keys false and pskKey true.
            wifiProtocolVer = data[0];
            isHasEncryptChip = (data[1] & 1) == 1;
            isNeedWriteDualAuthKeys = (data[1] & 2) == 2;
            isNeedWritePskkey = (data[1] & 4) == 4;
        }
    }

    public class ConfigInfoReqAndRsp
    {
        [JsonProperty(PropertyName = "auzkey")]
        public string Auzkey { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }

        [JsonProperty(PropertyName = "prod_idx")]
        public string Prod_idx { get; set; }

        [JsonProperty(PropertyName = "pskKey")]
        public string PskKey { get; set; }
    }

    public class ReadMACRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "mac")]
        public string MAC { get; set; }

        [JsonProperty(PropertyName = "muid")]
        public string MUID { get; set; }
    }

    public class WriteMACReq
    {
        [JsonProperty(PropertyName = "mac")]
        public string MAC { get; set; }
    }

    public class WriteSNReq
    {
        [JsonProperty(PropertyName = "sn")]
        public string SN { get; set; }
    }

    public class ReadSNRsp
    {
        [JsonProperty(PropertyName = "sn")]
        public string SN { get; set; }
    }

    public class EncryptChipInitRsp
    {
        public string selChipID { get; set; }
        public string randomA { get; set; }
        public string authCode1 { get; set; }
    }

    public class EncryptChipDownLinkAuthReq
    {
        public string randomB { get; set; }
        public string authCode2 { get; set; }
    }

    public class LinuxReadMACRsp
    {
        [JsonProperty(PropertyName = "mac")]
        public string MAC { get; set; }
    }

    public class LinuxWriteMACReq
    {
        [JsonProperty(PropertyName = "mac")]
        public string MAC { get; set; }
    }
}
