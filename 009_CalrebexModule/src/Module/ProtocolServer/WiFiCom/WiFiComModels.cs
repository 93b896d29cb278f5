/*
 * Defines the request and response payloads that WiFiComServer exchanges with the module. Json.NET
 * serializes all of them as JSON except EnterTestModeRsp, which is filled by hand from raw reply
 * bytes. Properties marked with JsonProperty use the given wire key; the others use their C# names
 * as keys. Most responses derive from BaseRsp, so when Receive creates an empty object for a reply
 * with no data, Ret reads false. The general-config request classes each fix their own type value,
 * so one command can carry four different operations.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    // WiFi/NB 模组产测协议的请求与应答（JSON）。Ret 为模组的判定结果。

    public class BaseRsp
    {
        /// <summary>
        /// Defaults to false, so an object created only because the reply had no payload reports a
        /// failed verdict.
        /// </summary>
        [JsonProperty(PropertyName = "ret")]
        public bool Ret { get; set; }
    }

    /// <summary>
    /// 进入产测应答：1字节为协议版本；2字节时第2字节为标志位
    /// bit0 有加密芯片，bit1 需写设备证书，bit2 需写pskKey，bit4 新GPIO测试，bit5 支持国家码V2
    /// </summary>
    public class EnterTestModeRsp
    {
        /// <summary>
        /// Stays 0 when ParseData is never called, which SwitchTestMode does for an empty reply.
        /// </summary>
        public int ProtocolVersion { get; set; }
        public bool IsChip { get; set; }
        public bool IsDeviceCertificate { get; set; }
        public bool IsPskkey { get; set; }
        public bool IsNewGPIO { get; set; }
        public bool IsSupportCountryCodeV2 { get; set; }

        /// <summary>
        /// Needs at least one byte, because data[0] is read before any length check. Example:
        /// {0x02, 0x25} gives version 2. Since 0x25 is 0b100101, IsChip, IsPskkey and
        /// IsSupportCountryCodeV2 become true, while IsDeviceCertificate and IsNewGPIO stay false.
        /// </summary>
        public void ParseData(byte[] data)
        {
            ProtocolVersion = data[0];
            if (data.Length < 2)
            {
                return;
            }
            // Only bits 0, 1, 2, 4 and 5 are read; bit 3 and bits 6–7 of the flag byte are
            // ignored. With a 1-byte reply all flags keep their false default.
            IsChip = (data[1] & 0x01) != 0;
            IsDeviceCertificate = (data[1] & 0x02) != 0;
            IsPskkey = (data[1] & 0x04) != 0;
            IsNewGPIO = (data[1] & 0x10) != 0;
            IsSupportCountryCodeV2 = (data[1] & 0x20) != 0;
        }
    }

    public class GetMacAndMuidRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }

        [JsonProperty(PropertyName = "muid")]
        public string Muid { get; set; }
    }

    public class GetMasterFirmwareFingerRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "firmName")]
        public string MasterFirmwareName { get; set; }

        [JsonProperty(PropertyName = "firmVer")]
        public string MasterFirmwareVer { get; set; }
    }

    /// <summary>
    /// GPIO分组测试：G 为引脚分组
    /// </summary>
    public class SequenceInfoReq
    {
        /// <summary>
        /// Serialized under the upper-case key "G"; Json.NET sends a null list as null.
        /// </summary>
        [JsonProperty(PropertyName = "G")]
        public List<string> G { get; set; }
    }

    /// <summary>
    /// Ret 为 false 时 G 为不通过的分组
    /// </summary>
    public class SequenceInfoRsp : BaseRsp
    {
        /// <summary>
        /// Filled from the module's reply; when Ret is true this list may be null or empty.
        /// </summary>
        [JsonProperty(PropertyName = "G")]
        public List<string> G { get; set; }
    }

    public class WifiFunctionTestReq
    {
        [JsonProperty(PropertyName = "ssid")]
        public string Ssid { get; set; }
    }

    public class WifiFunctionTestRsp : BaseRsp
    {
        /// <summary>
        /// Kept as a string, so callers must parse it themselves before comparing it with a
        /// threshold.
        /// </summary>
        [JsonProperty(PropertyName = "rssi")]
        public string Rssi { get; set; }
    }

    public class SetCkeyValueReq
    {
        [JsonProperty(PropertyName = "ckey")]
        public string Ckey { get; set; }
    }

    public class GetCkeyValueRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "ckey")]
        public string Ckey { get; set; }
    }

    /// <summary>
    /// 产测配置信息（写入键与读回键相同）
    /// </summary>
    public class ConfigInfoReqAndRsp : BaseRsp
    {
        /// <summary>
        /// Used for both directions. When sent as a request, Json.NET writes every property by
        /// default, including null strings and the inherited "ret":false.
        /// </summary>
        [JsonProperty(PropertyName = "auzkey")]
        public string Auzkey { get; set; }

        [JsonProperty(PropertyName = "authkey")]
        public string Authkey { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }

        [JsonProperty(PropertyName = "prod_idx")]
        public string Prod_idx { get; set; }

        [JsonProperty(PropertyName = "ap_ssid")]
        public string ApSsid { get; set; }

        [JsonProperty(PropertyName = "ap_pwd")]
        public string Appwd { get; set; }

        [JsonProperty(PropertyName = "pskKey")]
        public string PskKey { get; set; }

        [JsonProperty(PropertyName = "fac_pin")]
        public string Fac_pin { get; set; }

        /// <summary>
        /// The check_pin, check_pid and prod_test flags are plain bools, so an unset flag is sent
        /// as false rather than left out.
        /// </summary>
        [JsonProperty(PropertyName = "check_pin")]
        public bool Check_pin { get; set; }

        [JsonProperty(PropertyName = "check_pid")]
        public bool Check_pid { get; set; }

        [JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }

        [JsonProperty(PropertyName = "imei")]
        public string Imei { get; set; }

        [JsonProperty(PropertyName = "prod_test")]
        public bool ProdTest { get; set; }

        [JsonProperty(PropertyName = "firm_name")]
        public string FirmName { get; set; }

        [JsonProperty(PropertyName = "firm_ver")]
        public string FirmVer { get; set; }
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

    public class SetMasterMacReq
    {
        [JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }
    }

    /// <summary>
    /// 配置文件传输开始/结束校验：整个文件的CRC32与长度
    /// </summary>
    public class DownloadOrCheckFile
    {
        /// <summary>
        /// A CRC32 with its top bit set has to be stored as its signed value, so it goes out as a
        /// negative JSON number.
        /// </summary>
        [JsonProperty(PropertyName = "crc32")]
        public int Crc32 { get; set; }

        /// <summary>
        /// File length in bytes, bounded by int.MaxValue.
        /// </summary>
        [JsonProperty(PropertyName = "len")]
        public int Len { get; set; }
    }

    /// <summary>
    /// 带4字节包序号的传输方式（ParametricFileTransfer2）的开始
    /// </summary>
    public class DownloadOrCheckFile2 : DownloadOrCheckFile
    {
    }

    /// <summary>
    /// 带4字节包序号的传输方式的结束校验
    /// </summary>
    public class EndCheckFile : DownloadOrCheckFile
    {
    }

    /// <summary>
    /// 亚马逊FFS信息，整体以JSON分包写入
    /// </summary>
    public class WriteFFSInfoReq
    {
        /// <summary>
        /// No JsonProperty attributes, so the wire keys are these exact property names.
        /// </summary>
        public string DSNData { get; set; }
        public string CertData { get; set; }
        public string PINData { get; set; }
        public string PIDData { get; set; }
        public string KeyData { get; set; }
        public string DpssData { get; set; }
    }

    public class StartWritingFFSInfoReq
    {
        /// <summary>
        /// Total length of the FFS data sent with the extended FFSStart sub-command.
        /// </summary>
        [JsonProperty(PropertyName = "length")]
        public int Length { get; set; }
    }

    public class EndWritingFFSInfo
    {
        /// <summary>
        /// Signed int, so a CRC32 above int.MaxValue must be passed as its negative equivalent.
        /// </summary>
        [JsonProperty(PropertyName = "crc32")]
        public int CRC32 { get; set; }
    }

    /// <summary>
    /// 模组中各项FFS数据的CRC32
    /// </summary>
    public class CRCFFSInfo : BaseRsp
    {
        /// <summary>
        /// Keys are the property names; Json.NET matches them case-insensitively when reading the
        /// module's reply.
        /// </summary>
        public int KeyDataCRC32 { get; set; }
        public int CertDataCRC32 { get; set; }
        public int PIDDataCRC32 { get; set; }
        public int PINDataCRC32 { get; set; }
        public int DSNDataCRC32 { get; set; }
        public int DpssDataCRC32 { get; set; }
    }

    /// <summary>
    /// 通用键值配置写（Type 0x00）
    /// </summary>
    public class SetCurrencyConfigInfoReq
    {
        /// <summary>
        /// Has no initializer, so an unset Type is sent as 0, the write type.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public int Type { get; set; }

        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }

    public class SetCurrencyConfigInfoRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "errCode")]
        public string ErrCode { get; set; }

        [JsonProperty(PropertyName = "errMsg")]
        public string ErrMsg { get; set; }
    }

    /// <summary>
    /// 通用键值配置读（Type 0x04）
    /// </summary>
    public class GetCurrencyConfigInfoReq
    {
        /// <summary>
        /// Must be set by the caller. Left unset, it sends 0, the same value as a write, although
        /// GetCurrencyConfigInfo uses the same command code.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public int Type { get; set; }

        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }
    }

    public class GetCurrencyConfigInfoRsp : SetCurrencyConfigInfoRsp
    {
        /// <summary>
        /// Adds the read value to the errCode, errMsg and ret fields inherited from the write
        /// response.
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }

    public class SetHomekitAtokenReq
    {
        /// <summary>
        /// No attributes, so every key is the property name as written, including the spelling
        /// Manufacture.
        /// </summary>
        public string Sn { get; set; }
        public string AccessoryName { get; set; }
        public string Manufacture { get; set; }
        public string Model { get; set; }
        public string Atoken { get; set; }
        public string Auuid { get; set; }
        public string SetupSalt { get; set; }
        public string SetupVerify { get; set; }
        public string SetupId { get; set; }
        public string SetupCode { get; set; }
        public string ProductData { get; set; }
    }

    public class GetHomekitAtokenRsp : SetHomekitAtokenReq
    {
        /// <summary>
        /// Declared here with the "ret" key because this class derives from the request type, not
        /// from BaseRsp.
        /// </summary>
        [JsonProperty(PropertyName = "ret")]
        public bool Ret { get; set; }

        /// <summary>
        /// Reply-only field holding the version string the module reports.
        /// </summary>
        public string Ver { get; set; }
    }

    public enum PSMMode
    {
        /// <summary>
        /// Without a string converter Json.NET writes these as numbers, 0 and 1; on reading it
        /// accepts either the number or the name.
        /// </summary>
        PSM_MODE_OK,
        PSM_MODE_TAU_RPO
    }

    /// <summary>
    /// PSM测试：先报 PSM_MODE_OK（开始拉RTS/DTR），再报 PSM_MODE_TAU_RPO 表示通过
    /// </summary>
    public class PSMTestRsp : BaseRsp
    {
        /// <summary>
        /// Read from each of the frames delivered to the NB_PSMTest handler, which uses it to
        /// decide whether to keep receiving.
        /// </summary>
        [JsonProperty(PropertyName = "mode")]
        public PSMMode Mode { get; set; }
    }

    /// <summary>
    /// Carries only the inherited Ret, so the module's verdict is the whole result.
    /// </summary>
    public class NBRssiRsp : BaseRsp
    {
    }

    public class BoolTestReq
    {
        /// <summary>
        /// Names the item the module should test; the value is passed through as given.
        /// </summary>
        [JsonProperty(PropertyName = "testItem")]
        public string TestItem { get; set; }
    }

    // 通用配置区：同一指令，模组按 type 区分（0 一次写，1 分区开始，2 分区数据，3 分区完成）

    public class GeneralConfigWriteOnceReq
    {
        /// <summary>
        /// Get-only with an initializer, so the value is fixed by the class chosen. Json.NET still
        /// serializes it, giving "type":0 here and 1, 2 or 3 in the partition classes.
        /// </summary>
        public int type { get; } = 0;
        public string key { get; set; }
        public string value { get; set; }
    }

    public class GeneralConfigWriteOnceRsp
    {
        /// <summary>
        /// Lower-case ret with no JsonProperty attribute; Json.NET matches the reply key
        /// case-insensitively.
        /// </summary>
        public bool ret { get; set; }
    }

    public class GeneralConfigPartitionStartReq
    {
        public int type { get; } = 1;
        public string key { get; set; }
        /// <summary>
        /// Total byte size announced at the start of a partitioned write.
        /// </summary>
        public int size { get; set; }
    }

    public class GeneralConfigPartitionDataReq
    {
        public int type { get; } = 2;
        public string key { get; set; }
        public string value { get; set; }
        /// <summary>
        /// Position of this chunk inside the partition; each chunk names its own offset, so the
        /// module does not rely on arrival order alone.
        /// </summary>
        public int offset { get; set; }
    }

    public class GeneralConfigPartitionFinishReq
    {
        public int type { get; } = 3;
        public string key { get; set; }
        /// <summary>
        /// CRC32 of the whole partition, checked at finish; it is a signed int like the other CRC
        /// fields.
        /// </summary>
        public int crc32 { get; set; }
    }
}
