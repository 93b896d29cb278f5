/*
 * Defines the JSON request and response shapes for module test commands and a byte frame layout
 * for a Zigbee module. Each Req/Rsp class maps its properties to short JSON keys through
 * JsonProperty, and classes without that attribute are written under their property names.
 * ZigbeeFrame describes its layout through FrameFormat attributes in FieldIndex order: a 2-byte
 * header, a version byte, a command byte, a 2-byte length that sizes the Data field, a computed
 * check byte and a 2-byte trailing field. The check byte is rebuilt from the frame's own fields on
 * every read, so it follows any change made to them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using System.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Module = Calrebex.Module;
using Util = Calrebex.Util;
using Calrebex.Module;
namespace EvriVan.ModuleType.Zigbee
{
    public class BaseReq
    {
    }
    /// <summary>
    /// Base for responses whose JSON carries a boolean "ret" key; subclasses such as ConfigRsp and
    /// AuzkeyRsp add their own keys next to it.
    /// </summary>
    public class BaseRsp
    {
        [JsonProperty(PropertyName = "ret")]
        public bool Ret { get; set; }
    }
    public class EnterTestModeReq
    {
       public int ChannelNumber { get; set; }
    }
    public class EnterTestModeRsp
    {
        public int ChannelNumber { get; set; }
        public ProductionTestType TestType { get; set; }
        public bool IsWritePid { get; set; }
        public bool IsWriteSN { get; set; }
        public bool IsWriteAuzkey { get; set; }
        public bool IsNewGpio { get; set; }
		public bool IsSupportCountryCodeV2 { get; set; }
        /// <summary>
        /// The lower-case names are aliases, so device_inter_net equals Module (0) and
        /// device_exter_net equals GateWay (1), and either name parses to the same value; without a
        /// string enum converter Newtonsoft writes the number, not the name.
        /// </summary>
        public enum ProductionTestType
        {
            Module = 0,
            GateWay = 1,
            device_inter_net = Module,
            device_exter_net = GateWay,
        }
    }

    public class MACReq
    {
        [JsonProperty(PropertyName = "mac")]
        public string MAC { get; set; }
    }
    public class MACRsp
    {
        [JsonProperty(PropertyName = "mac")]
        public string MAC { get; set; }
    }
    public class PIDReq
    {
        [JsonProperty(PropertyName = "PID")]
        public string PID { get; set; }
    }
    public class PIDRsp
    {
        [JsonProperty(PropertyName = "PID")]
        public string PID { get; set; }
    }
    /// <summary>
    /// Inherits the boolean ret from BaseRsp, so one response holds both the success flag and the
    /// firmware name and version keys.
    /// </summary>
    public class GetFirmwareFingerRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "firmName")]
        public string FirmwareName { get; set; }
        [JsonProperty(PropertyName = "firmVer")]
        public string FirmwareVer { get; set; }
        [JsonProperty(PropertyName = "N")]
        public string N { get; set; }
        [JsonProperty(PropertyName = "V")]
        public string V { get; set; }
    }
    public class WriteFirmwareKeyReq
    {
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }
    }
    public class RFTestReq
    {
        [JsonProperty(PropertyName = "send")]
        public int Send { get; set; }
    }
    public class RFTestRsp
    {
        /// <summary>
        /// Reads the same "ret" key that BaseRsp reads as bool and RSSIRsp reads as int; here it is
        /// kept as a string, so the key's value is taken as text.
        /// </summary>
        [JsonProperty(PropertyName = "ret")]
        public string Recieve { get; set; }
    }
    public class LEDTestReq
    {
        public LightActionType LightAction { get; set; }
    }
    public class RelayTestReq
    {
        public RelayActionType RelayAction { get; set; }
    }

    public class KeyRsp
    {
        [JsonProperty(PropertyName = "keyID")]
        public int KeyID { get; set; }
    }
    public class OnOffSensorTestReq
    {
        public OnOffSensorType Type { get; set; }
    }
    public class OnOffSensorTestRsp : BaseRsp
    {
        public OnOffSensorType Type { get; set; }
        public int Index { get; set; }
    }
    public class AnalogSensorTestReq
    {
        public AnalogSensorType AnalogSensorType { get; set; }
    }
    public class AnalogSensorTestRsp
    {
        [JsonProperty(PropertyName = "S1")]
        public double S1 { get; set; }
        [JsonProperty(PropertyName = "S2")]
        public double S2 { get; set; }
    }
    public class ColorLightTestReq
    {
        public ColorLightType ColorLightType { get; set; }
    }

    public class MotorTestReq
    {
        public MotorActionType MotorAction { get; set; }
    }
    public class RSSIRsp
    {
        [JsonProperty(PropertyName = "ret")]
        public int Ret { get; set; }
    }
    public class CalibrateQuantityReq
    {
        [JsonProperty(PropertyName = "v")]
        public int Voltage { get; set; }

        [JsonProperty(PropertyName = "p")]
        public int Power { get; set; }
    }
    public class ConfigRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "crc32")]
        public string Crc32 { get; set; }
    }
    public class TestBatteryStatusRsp
    {
        [JsonProperty(PropertyName = "B")]
        public int Voltage { get; set; }
        [JsonProperty(PropertyName = "P")]
        public int Power { get; set; }
    }
    public class AuzkeyReq
    {
        [JsonProperty(PropertyName = "auzKey")]
        public string AuzKey { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }
    }
    public class AuzkeyRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "auzKey")]
        public string AuzKey { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }

        [JsonProperty(PropertyName = "cu")]
        public bool Check_uuid { get; set; }
    }
    public class ZigbeeBleRssiTestReq
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "ssid")]
        public string Ssid { get; set; }


    }
    public class ZigbeeBleRssiTestRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "rssi")]
        public int? Rssi { get; set; }
        [JsonProperty(PropertyName = "errCode")]
        public int? ErrCode { get; set; }

    }

    public class ZigbeeFrame
    {
        [FrameFormat(FieldType = Module.FrameFieldType.Header, FieldIndex = 0, Length = 2)]
        public byte[] Header { get; set; }
        [FrameFormat(FieldIndex = 1, Length = 1)]
        public byte[] Version { get; set; }
        [FrameFormat(FieldIndex = 2, Length = 1)]
        public byte[] CMD { get; set; }
        [FrameFormat(FieldIndex = 3, Length = 2)]
        public byte[] DataLength { get; set; }
        /// <summary>
        /// LengthBy names the DataLength field instead of giving a fixed Length, so the size of
        /// this field is tied to that value.
        /// </summary>
        [FrameFormat(FieldIndex = 4, LengthBy = "DataLength")]
        public byte[] Data { get; set; }
        [FrameFormat(FieldType = Module.FrameFieldType.CheckBit, FieldIndex = 5, Length = 1)]
        public byte[] CheckBit { get { return CalculCheck(); } }
        [FrameFormat(FieldType = Module.FrameFieldType.CheckBit, FieldIndex = 6, Length = 2)]
        public byte[] Enter { get; set; }
        /// <summary>
        /// Virtual so a derived frame can supply its own check. Asks ConvertFrameToBytes for this
        /// frame's bytes under FrameFieldType.CheckRange, passes that array and its count to
        /// Sumcheck, and wraps the single returned byte in a one-element array to match the field's
        /// Length of 1.
        /// </summary>
        protected virtual byte[] CalculCheck()
        {
            List<byte> dataList = Util.CommunicationHelper.ConvertFrameToBytes<ZigbeeFrame>(this, Module.FrameFieldType.CheckRange);
            return new byte[] { Util.CommunicationHelper.Sumcheck(dataList.ToArray(), dataList.Count) };
        }
    }
}
