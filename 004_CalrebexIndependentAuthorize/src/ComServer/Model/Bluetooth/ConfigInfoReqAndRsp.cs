/*
 * Data classes that Newtonsoft.Json maps to and from the module's JSON messages, each property
 * bound to a fixed key through JsonProperty.
 */
using Newtonsoft.Json;

namespace Calrebex.IndependentAuthorize.ComServer.Model.Bluetooth
{
    /// <summary>
    /// Holds the module's authorization state: authorized flag, key, uuid, test or production flag,
    /// MAC, PID, firmware name and firmware version. The keys ret, auzkey, prod_test, firmName and
    /// firmVer have to match the JSON field names exactly.
    /// </summary>
    public class ConfigInfoReqAndRsp
    {
        /// <summary>
        /// 授权情况
        /// true--已授权，false---未授权
        /// </summary>
        [JsonProperty(PropertyName = "ret")]
        public bool Ret { set; get; }

        /// <summary>
        /// 蓝牙模组获取的授权key
        /// </summary>
        [JsonProperty(PropertyName = "auzkey")]
        public string Auzkey { set; get; }

        /// <summary>
        /// 云端分配的授权uuid
        /// </summary>
        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { set; get; }

        /// <summary>
        /// 是否是测试模块
        /// true--测试模块，false---正式模块
        /// </summary>
        [JsonProperty(PropertyName = "prod_test")]
        public bool ProdTest { set; get; }

        /// <summary>
        /// 当前模块的Mac
        /// </summary>
        [JsonProperty(PropertyName = "mac")]
        public string MAC { set; get; }

        /// <summary>
        /// 云端分配的产品PID，未授权时默认为"00000000"
        /// </summary>
        [JsonProperty(PropertyName = "pid")]
        public string PID { set; get; } 

        /// <summary>
        /// 固件名称
        /// </summary>
        [JsonProperty(PropertyName = "firmName")]
        public string FirmName { set; get; }

        /// <summary>
        /// 固件版本
        /// </summary>
        [JsonProperty(PropertyName = "firmVer")]
        public string FirmVer { set; get; }
    }

    /// <summary>
    /// Request that carries the HID to write to the module, serialized under the key hid together
    /// with whatever BaseReq contributes.
    /// </summary>
    public class WriteHidReq : BaseReq
    {
        /// <summary>
        /// 云端分配给模块的HID（产品授权寄送后获取到固件授权RSA签名文件之后的HID）
        /// </summary>
        [JsonProperty("hid")]
        public string Hid { get; set; }
    }
}
