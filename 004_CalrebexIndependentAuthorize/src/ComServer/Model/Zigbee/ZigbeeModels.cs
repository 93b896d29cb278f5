/*
 * Request and reply bodies for the Zigbee protocol, plus the frame that carries them. Most bodies
 * are JSON objects whose keys come from Newtonsoft JsonProperty attributes. BaseRsp supplies the
 * "ret" flag, which GetFirmwareFingerRsp, WriteAuthKeyRsp, ReadAuthKeyRsp and ConfigRsp inherit.
 * The test bodies near the end are brief: they are either empty or hold a single action or type
 * setting. ZigbeeFrame describes the outgoing frame field by field through FrameFormat attributes,
 * whose FieldIndex gives the byte order, and it computes its own check byte from those fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Calrebex.Module;

namespace Calrebex.IndependentAuthorize.ComServer.Model.Zigbee
{
    public class BaseReq
    {
    }

    public class BaseRsp
    {
        [JsonProperty(PropertyName = "ret")]
        public bool Ret { get; set; }
    }

    public class EnterTestModeReq
    {
        public int ChannelNumber { get; set; }
    }

    /// <summary>
    /// 进入测试模式回复：byte0 信道；byte1 bit0 产测类型，bit1 置位不写PID，bit2 写签名，bit3 写授权码
    /// </summary>
    public class EnterTestModeRsp
    {
        public int ChannelNumber { get; set; }
        public ProductionTestType ProductionTestType { get; set; }
        public bool IsWritePid { get; set; }
        public bool IsWriteSign { get; set; }
        public bool IsWriteAuthKey { get; set; }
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

    public class GetFirmwareFingerRsp : BaseRsp
    {
    }

    public class WriteFirmwareKeyReq
    {
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }
    }

    public class WriteAuthKeyReq
    {
        [JsonProperty(PropertyName = "auzKey")]
        public string AuthKey { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }
    }

    public class WriteAuthKeyRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "cu")]
        public bool Cu { get; set; }
    }

    public class ReadAuthKeyRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "auzKey")]
        public string AuthKey { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }
    }

    /// <summary>
    /// Empty classes like this one carry no fields, so only their type tells one body from another.
    /// </summary>
    public class RFTestReq { }
    public class RFTestRsp { }
    public class LEDTestReq { public LightActionType LightAction { get; set; } }
    public class RelayTestReq { public RelayActionType RelayAction { get; set; } }
    public class KeyRsp { }
    public class OnOffSensorTestReq { public OnOffSensorType Type { get; set; } }
    public class OnOffSensorTestRsp
    {
        public OnOffSensorType Type { get; set; }
        public int Index { get; set; }
        public bool Result { get; set; }
    }
    public class AnalogSensorTestReq { public AnalogSensorType AnalogSensorType { get; set; } }
    public class AnalogSensorTestRsp { }
    public class AnalogSensorTestNewReq { }
    public class AnalogSensorTestNewRsp { }
    public class ColorLightTestReq { }
    public class MotorTestReq { public MotorActionType MotorAction { get; set; } }
    public class RSSIRsp { }
    public class CalibrateQuantityReq { }
    public class ConfigRsp : BaseRsp { }
    public class TestBatteryStatusReq { public BatteryStatusType StatusType { get; set; } }
    public class TestBatteryStatusRsp { }
    public class EnterSleepModeReq { }
    public class WriteISNReq { }
    public class ReadISNReq { public string ISN { get; set; } }
    public class ReadISNRsp { }
    public class WriteCMEIReq { }
    public class ReadCMEIReq { public string CMEI { get; set; } }
    public class ReadCMEIRsp { }
    public class BooleanTestReq { }
    public class BooleanTestRsp { }

    /// <summary>
    /// Zigbee发送帧：55 AA | 版本 | 命令 | 长度(2) | 数据 | 校验和 | 0D 0A（回复按BasicFrame接收）
    /// </summary>
    public class ZigbeeFrame
    {
        /// <summary>
        /// FieldIndex 0 through 6 sets the byte order. The first four fields have fixed Lengths of
        /// 2, 1, 1 and 2, so a 3-byte Data gives a frame of 2+1+1+2+3+1+2 = 12 bytes.
        /// </summary>
        [FrameFormat(FieldType = FrameFieldType.Header, FieldIndex = 0, Length = 2)]
        public byte[] Header { get; set; }
        [FrameFormat(FieldIndex = 1, Length = 1)]
        public byte[] Version { get; set; }
        [FrameFormat(FieldIndex = 2, Length = 1)]
        public byte[] CMD { get; set; }
        [FrameFormat(FieldIndex = 3, Length = 2)]
        public byte[] DataLength { get; set; }
        /// <summary>
        /// Data has no fixed Length; instead, LengthBy names the DataLength field as the source of
        /// its byte count.
        /// </summary>
        [FrameFormat(FieldIndex = 4, LengthBy = "DataLength")]
        public byte[] Data { get; set; }
        /// <summary>
        /// CheckBit has only a getter, which calls CalculCheck. The byte is therefore recomputed
        /// from the current field values on every read and cannot be assigned.
        /// </summary>
        [FrameFormat(FieldType = FrameFieldType.CheckBit, FieldIndex = 5, Length = 1)]
        public byte[] CheckBit { get { return CalculCheck(); } }
        [FrameFormat(FieldType = FrameFieldType.CheckBit, FieldIndex = 6, Length = 2)]
        public byte[] Enter { get; set; }
        /// <summary>
        /// A derived frame can override this. Here it gathers the bytes of the fields in the
        /// CheckRange through ConvertFrameToBytes, passes them and their count to Sumcheck, and
        /// wraps the single returned byte in an array.
        /// </summary>
        protected virtual byte[] CalculCheck()
        {
            List<byte> dataList = Calrebex.Util.CommunicationHelper.ConvertFrameToBytes<ZigbeeFrame>(this, FrameFieldType.CheckRange);
            return new byte[] { Calrebex.Util.CommunicationHelper.Sumcheck(dataList.ToArray(), dataList.Count) };
        }
    }
}
