/*
 * Defines the JSON message types exchanged with a SubG module during production testing, and the
 * binary frame that carries them. The request and response classes are plain property holders
 * whose JsonProperty names set the wire keys; where none is given, Newtonsoft uses the property
 * name as written. SubGFrame lays out one frame through FrameFormat attributes that
 * CommunicationHelper reads: a constant header, a version, a command, a length field that sizes
 * Data, a computed check byte and a trailing two-byte field. The check byte is recomputed on every
 * read from the frame's current fields, so it follows any change to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvriVan.ModuleType.Zigbee;
using Newtonsoft.Json;
using Calrebex.Module;
using Calrebex.Util;

namespace EvriVan.ModuleType.SubG
{
    /// <summary>
    /// Carries no fields, so Newtonsoft serializes it as an empty JSON object.
    /// </summary>
    public class BaseReq
    {
        public BaseReq()
        {
        }
    }

    /// <summary>
    /// Holds only the boolean "ret" key. AuzkeyRsp derives from this class, while
    /// GetFirmwareFingerRsp, OnOffSensorTestRsp and ConfigRsp derive from the Zigbee BaseRsp of the
    /// same name instead.
    /// </summary>
    public class BaseRsp
    {
        [JsonProperty(PropertyName = "ret")]
        public bool Ret { get; set; }

        public BaseRsp()
        {
        }
    }

    public class EnterTestModeReq
    {
        public int ChannelNumber { get; set; }

        public EnterTestModeReq()
        {
        }
    }

    public class EnterTestModeRsp
    {
        public int ChannelNumber { get; set; }
        /// <summary>
        /// WriteSN and WriteSNPID take the same values as Module (0) and GateWay (1). A TestType
        /// set to WriteSN therefore compares equal to Module, and a switch cannot tell the two
        /// names apart.
        /// </summary>
        public enum ProductionTestType { Module, GateWay, WriteSN = Module, WriteSNPID = GateWay }
        public ProductionTestType TestType { get; set; }
        public bool IsWritePid { get; set; }
        public bool IsWriteSN { get; set; }
        public bool IsWriteAuzkey { get; set; }

        public EnterTestModeRsp()
        {
        }

    }

    public class MACReq
    {
        [JsonProperty(PropertyName = "mac")]
        public string MAC { get; set; }

        public MACReq()
        {
        }
    }

    public class MACRsp
    {
        [JsonProperty(PropertyName = "mac")]
        public string MAC { get; set; }

        public MACRsp()
        {
        }
    }

    public class PIDReq
    {
        [JsonProperty(PropertyName = "PID")]
        public string PID { get; set; }

        public PIDReq()
        {
        }
    }

    public class PIDRsp
    {
        [JsonProperty(PropertyName = "PID")]
        public string PID { get; set; }

        public PIDRsp()
        {
        }
    }

    public class GetFirmwareFingerRsp : EvriVan.ModuleType.Zigbee.BaseRsp
    {
        /// <summary>
        /// 固件名称
        /// </summary>
        [JsonProperty(PropertyName = "firmName")]
        public string FirmwareName { get; set; }
        /// <summary>
        /// 固件版本号
        /// 
        /// </summary>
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

        public WriteFirmwareKeyReq()
        {
        }
    }

    public class RFTestReq
    {
        [JsonProperty(PropertyName = "send")]
        public int Send { get; set; }

        public RFTestReq()
        {
        }
    }

    public class RFTestRsp
    {
        /// <summary>
        /// Maps the "ret" key to a string here, whereas BaseRsp reads "ret" as a bool and RSSIRsp
        /// reads it as an int. Each reply has to be deserialized into the type that matches its
        /// command.
        /// </summary>
        [JsonProperty(PropertyName = "ret")]
        public string Recieve { get; set; }

        public RFTestRsp()
        {
        }
    }

    public class LEDTestReq
    {
        public LightActionType LightAction { get; set; }

        public LEDTestReq()
        {
        }

    }

    public class RelayTestReq
    {
        public RelayActionType RelayAction { get; set; }

        public RelayTestReq()
        {
        }

    }

    public class KeyRsp
    {
        [JsonProperty(PropertyName = "keyID")]
        public int KeyID { get; set; }
        public KeyRsp()
        {

        }
    }

    public class OnOffSensorTestReq
    {
        public OnOffSensorType Type { get; set; }

        public OnOffSensorTestReq()
        {
        }
    }

    public class OnOffSensorTestRsp : EvriVan.ModuleType.Zigbee.BaseRsp
    {
        /// <summary>
        /// 传感器类型
        /// </summary>
        public OnOffSensorType Type { get; set; }
        /// <summary>
        /// 0是触发，测试通过，1是释放，成功后自动退出测试模式
        /// </summary>
        public int Index { get; set; }
    }

    public class AnalogSensorTestReq
    {
        public AnalogSensorType AnalogSensorType { get; set; }

        public AnalogSensorTestReq()
        {
        }
    }

    public class AnalogSensorTestRsp
    {
        /// <summary>
        /// 温度/湿度/光照
        /// </summary>
        [JsonProperty(PropertyName = "S1")]
        public double S1 { get; set; }
        /// <summary>
        /// 温度/湿度/光照
        /// </summary>
        [JsonProperty(PropertyName = "S2")]
        public double S2 { get; set; }
    }

    public class ColorLightTestReq
    {
        public ColorLightType ColorLightType { get; set; }
        public ColorLightTestReq()
        {
        }
    }
    public class MotorTestReq
    {
        public MotorActionType MotorAction { get; set; }
        public MotorTestReq()
        {
        }
    }

    public class RSSIRsp
    {
        [JsonProperty(PropertyName = "ret")]
        public int Ret { get; set; }
    }

    public class CalibrateQuantityReq
    {
        /// <summary>
        /// mv
        /// </summary>
        [JsonProperty(PropertyName = "v")]
        public int Voltage { get; set; }
        /// <summary>
        /// mv
        /// </summary>
        [JsonProperty(PropertyName = "p")]
        public int Power { get; set; }
    }

    public class ConfigRsp : EvriVan.ModuleType.Zigbee.BaseRsp
    {
        /// <summary>
        /// crc32
        /// </summary>
        [JsonProperty(PropertyName = "crc32")]
        public string Crc32 { get; set; }
    }

    /// <summary>
    /// The voltage and power keys here are upper-case "B" and "P", unlike the "v" and "p" used by
    /// CalibrateQuantityReq.
    /// </summary>
    public class TestBatteryStatusRsp
    {
        /// <summary>
        /// mv
        /// </summary>
        [JsonProperty(PropertyName = "B")]
        public int Voltage { get; set; }
        /// <summary>
        /// w
        /// </summary>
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

    /// <summary>
    /// Gets the boolean "ret" from the BaseRsp in this namespace, in addition to the key and uuid
    /// returned by the module.
    /// </summary>
    public class AuzkeyRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "auzKey")]
        public string AuzKey { get; set; }
        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }
        /// <summary>
        /// 检查授权到的uuid是否和uuid相同
        /// </summary>
        [JsonProperty(PropertyName = "cu")]
        public bool Check_uuid { get; set; }

    }

    /// <summary>
    /// The fixed fields total 9 bytes around Data: 2 header, 1 version, 1 command, 2 length, 1
    /// check and 2 trailing. With 4 data bytes, a frame is 13 bytes. FieldIndex sets the order in
    /// which the fields are laid out.
    /// </summary>
    public class SubGFrame
    {
        [FrameFormat(FieldIndex = 0, Length = 2, FieldType = FrameFieldType.Constant)]
        public byte[] Header { get; set; }

        [FrameFormat(FieldIndex = 1, Length = 1)]
        public byte[] Version { get; set; }

        [FrameFormat(FieldIndex = 2, Length = 1)]
        public byte[] CMD { get; set; }

        [FrameFormat(FieldIndex = 3, Length = 2)]
        public byte[] DataLength { get; set; }

        /// <summary>
        /// LengthBy names the DataLength property as the source of this field's size, so the two
        /// are expected to agree when the frame is converted.
        /// </summary>
        [FrameFormat(FieldIndex = 4, LengthBy = "DataLength")]
        public byte[] Data { get; set; }

        /// <summary>
        /// Get-only and computed on each access, so there is nothing to assign; every read calls
        /// CalculCheck.
        /// </summary>
        [FrameFormat(FieldIndex = 5, Length = 1, FieldType = FrameFieldType.ActualCheck)]
        public byte[] CheckBit => CalculCheck();

        [FrameFormat(FieldIndex = 6, Length = 2, FieldType = FrameFieldType.ActualCheck)]
        public byte[] Enter { get; set; }

        /// <summary>
        /// Converts the frame with the NotHCCC field selection, then reduces those bytes to a
        /// single byte with Sumcheck. It is virtual, so a derived frame can supply a different
        /// check.
        /// </summary>
        protected virtual byte[] CalculCheck()
        {
            List<byte> bytes = CommunicationHelper.ConvertFrameToBytes(this, FrameFieldType.NotHCCC);
            return new byte[] { CommunicationHelper.Sumcheck(bytes.ToArray(), bytes.Count) };
        }

    }


}
