/*
 * Sends numbered commands to a device and turns its replies into typed results. Every command
 * method goes through SendData, which encodes the request as a single byte, as raw bytes or as
 * UTF-8 JSON, and wraps it in a SubGFrame built from this instance's Header and Version. It then
 * passes the frame to FrameHandler.SendWaitFrame and waits for a reply. The reply's Data is
 * returned either as a copied byte array or as JSON parsed into the response type. SwitchTestMode,
 * ResetModel and TestOnOffSensor ask for raw bytes and decode them themselves.
 */
using System;
using System.IO.Ports;
using System.Text;
using Calrebex.Model;
using Calrebex.Module;
using Newtonsoft.Json;
using System.Linq.Expressions;
using Calrebex.Module.ProtocolServer;
using Calrebex.Util;
using Newtonsoft.Json.Linq;

namespace EvriVan.ModuleType.SubG
{
    public class SubGComServer : ComServerBase
    {
        /// <summary>
        /// Returns false only when no response frame comes back. Any exception from encoding,
        /// sending or parsing is written to the console and then rethrown, so callers must handle
        /// exceptions as well as a false result.
        /// </summary>
        public override bool SendData<TReq, TRsp>(byte cmd, TReq req, out TRsp rsp, int receiveRetryTimes, int retryInterval)
        {
            try
            {
                // The out parameter must be assigned before any return, including the early false
                // return, so it starts as the default.
                rsp = default(TRsp);
                dynamic dynamicReq = null;
                // A byte request becomes a one-byte array, so TestGPIO's 0 is sent as {0x00}. A
                // byte[] request is sent unchanged. Any other type, including int, is serialized
                // to JSON and UTF-8 encoded, so GetAuzkey's int 0 becomes the text "0", the single
                // byte 0x30. A null request sends no data and a two-byte zero length.
                if (typeof(TReq) == typeof(byte))
                    dynamicReq = new byte[] { (byte)(object)req };
                else if (typeof(TReq) == typeof(byte[]))
                    dynamicReq = req;
                else
                    dynamicReq = req == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
                //请求命令包
                SubGFrame frame = new SubGFrame()
                {
                    Header = this.Header,
                    Version = this.Version,
                    CMD = new byte[] { cmd },
                    DataLength = (dynamicReq == null ? new byte[2] : CommunicationHelper.CalculateLength(dynamicReq.Length, 2)),
                    Data = (byte[])dynamicReq,
                    Enter = new byte[] { 0x0d, 0x0a }
                };

                // Carries the same header, version and command byte as the outgoing frame but no
                // payload. It is the second frame SendWaitFrame receives for this exchange.
                BasicFrame reqCmd = new Calrebex.Model.BasicFrame
                {
                    Header = this.Header,
                    Version = this.Version,
                    CMD = new byte[] { cmd }
                };

                //响应命令包
                BasicFrame rspCmd;

                // receiveRetryTimes and retryInterval are passed through to control the wait. A
                // null rspCmd afterwards is treated as no reply.
                FrameHandler.SendWaitFrame(frame, reqCmd, out rspCmd, 1, receiveRetryTimes, retryInterval);

                if (rspCmd == null)
                    return false;

                // Byte-array responses are cloned, so the caller gets its own copy rather than the
                // frame's buffer. Any other type has its bytes converted to a string and
                // deserialized, and malformed JSON throws into the catch below.
                if(typeof(TRsp) == typeof(byte[]))
                    rsp = (TRsp)rspCmd.Data.Clone();
                else
                    rsp = JsonConvert.DeserializeObject<TRsp>(CommunicationHelper.ConvertByteToString(rspCmd.Data));
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Rethrowing with a bare throw keeps the original stack trace after logging.
                throw;
            }
        }
        /// <summary>切换测试模式
        /// 0x00
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public virtual bool SwitchTestMode(EnterTestModeReq req, out EnterTestModeRsp rsp, int receiveRetryTimes = 50, int retryInterval = 100)
        {
            // Only the first byte of BitConverter's output is sent, which is the low byte on
            // little-endian hosts. For example, a channel of 300 (0x012C) is sent as 0x2C.
            rsp = new EnterTestModeRsp();
            byte[] tmpRecvData;
            if (!SendData<byte, byte[]>(0x00, BitConverter.GetBytes(req.ChannelNumber)[0], out tmpRecvData, receiveRetryTimes, retryInterval))
                return false;

            // A one-byte reply yields fixed flags: PID to be written and SN not. ChannelNumber,
            // TestType and IsWriteAuzkey keep their defaults.
            if (tmpRecvData.Length == 1)
            {
                rsp.IsWriteSN = false;
                rsp.IsWritePid = true;
                return true;
            }
            // In a two-byte reply, byte 0 is the channel and byte 1 holds bit flags. Bit 0 chooses
            // WriteSNPID over WriteSN, a set bit 1 means PID is not written, bit 2 sets IsWriteSN
            // and bit 3 sets IsWriteAuzkey. For example, 0x05 gives WriteSNPID with IsWritePid
            // true, IsWriteSN true and IsWriteAuzkey false.
            if (tmpRecvData.Length == 2)
            {
                rsp.ChannelNumber = (byte)tmpRecvData[0];
                rsp.TestType = (tmpRecvData[1] & 0x01) == 0x01 ? EnterTestModeRsp.ProductionTestType.WriteSNPID : EnterTestModeRsp.ProductionTestType.WriteSN;
                rsp.IsWritePid = !((tmpRecvData[1] & 0x02) == 0x02);
                rsp.IsWriteSN = ((tmpRecvData[1] & 0x04) == 0x04);
                rsp.IsWriteAuzkey = ((tmpRecvData[1] & 0x08) == 0x08);
                return true;
            }
            // Any other reply length, including an empty one, returns false with rsp left at its
            // defaults.
            return false;
        }
        /// <summary>读取设备的MAC地址
        /// 0x01
        /// </summary>
        /// <param name="macRsp"></param>
        /// <returns></returns>
        public virtual bool ReadMAC(out MACRsp rsp, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            MACReq req;
            //读取MAC
            req = new MACReq { MAC = "read" };
            // The request is a JSON object whose MAC field is "read". Its default wait of 10 tries
            // at 1000 ms each is longer than the other commands' 3 tries.
            return SendData<MACReq, MACRsp>(0x01, req, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>测试GPIO
        /// 0x02
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool TestGPIO(out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // Sends the single byte 0x00 as payload and parses the JSON reply into BaseRsp.
            return SendData<byte, BaseRsp>(0x02, 0, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>写PID
        /// 0x03
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool WritePID(PIDReq req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            return SendData<PIDReq, BaseRsp>(0x03, req, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>设置AuzKey
        /// 0x86
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool SetAuzkey(AuzkeyReq req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            return SendData<AuzkeyReq, BaseRsp>(0x86, req, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>获取Authkey
        /// 0x87
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool GetAuzkey(out AuzkeyRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // Because the request type is int rather than byte, the 0 is JSON-serialized and sent
            // as the text "0", not as a zero byte.
            return SendData<int, AuzkeyRsp>(0x87, 0, out rsp, receiveRetryTimes, retryInterval);
        }

        /// <summary>重置模组
        /// 0x04
        /// </summary>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool ResetModel(int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            byte[] rsp;
            // The reply is taken as raw bytes so its first byte can be checked directly.
            bool result = SendData<byte, byte[]>(0x04, 0x00, out rsp, receiveRetryTimes, retryInterval);
            // result is tested first, so rsp is only indexed once a reply has arrived. Success
            // requires the reply's first byte to be 0x00.
            if (result && rsp[0] == 0x00)
            {
                return true;
            }

            return false;
        }
        /// <summary>读PID
        /// 0x05
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool ReadPID(out PIDRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // Reuses the PIDReq shape with the placeholder "read" to ask for the stored PID
            // instead of writing one.
            var req = new PIDReq { PID = "read" };
            return SendData<PIDReq, PIDRsp>(0x05, req, out rsp, receiveRetryTimes, retryInterval);
        }

        /// <summary>固件升级-获取指纹
        /// 0x06
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool GetMasterFirmwareFinger(out GetFirmwareFingerRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            return SendData<byte, GetFirmwareFingerRsp>(0x06, 0, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>固件升级-写密钥
        /// 0xe0
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool WriteFirmwareKey(WriteFirmwareKeyReq req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // The key request is sent as JSON, like the other object requests.
            return SendData<WriteFirmwareKeyReq, BaseRsp>(0xe0, req, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>设备断网
        /// 0x10
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool DeviceOffNet(out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            return SendData<byte, BaseRsp>(0x10, 0, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>RF-测试
        /// 0x07
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool TestRF(RFTestReq req, out RFTestRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            return SendData<RFTestReq, RFTestRsp>(0x07, req, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>灯光测试
        /// 0x08
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool TestLED(LEDTestReq req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // The enum is sent as one raw byte through Convert.ToByte, which throws
            // OverflowException for values outside 0 to 255. That exception propagates to the
            // caller.
            return SendData<byte, BaseRsp>(0x08, Convert.ToByte(req.LightAction), out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>继电器测试
        /// 0x09
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool TestRelay(RelayTestReq req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            return SendData<byte, BaseRsp>(0x09, Convert.ToByte(req.RelayAction), out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>按键测试
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool TestKey(Func<KeyRsp, ReceiveControl> handler, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // A handler is passed instead of an out parameter, so each decoded KeyRsp goes to the
            // caller's callback. The callback's ReceiveControl result is handed back to SendData.
            return SendData<byte, KeyRsp>(0x0a, 0, handler, receiveRetryTimes, retryInterval);
        }
        /// <summary>回路干节点传感器测试
        /// 0x0b
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool TestOnOffSensor(OnOffSensorTestReq req, Func<OnOffSensorTestRsp, ReceiveControl> handler, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // The sensor type is sent as one byte. Replies are requested as raw bytes so the
            // lambda can parse the JSON keys itself before calling the caller's handler.
            return SendData<byte, byte[]>(0x0b, (byte)req.Type, (receive) =>
            {
                // The cast throws if the JSON is not an object, for example an array. A null
                // result asks SendData to retry through CatchRetry.
                var receiveObject = (JObject)JsonConvert.DeserializeObject(CommunicationHelper.ConvertByteToString(receive));
                if (receiveObject == null)
                    return ReceiveControl.CatchRetry;
                else
                {
                    foreach (var item1 in receiveObject)
                    {
                        // Characters 1 and 2 of each key are ASCII digits, and subtracting 0x30
                        // turns them into numbers. For example, a key whose second and third
                        // characters are '2' and '1' gives Type 2 and Index 1. The value must
                        // convert to bool.
                        var rsp = new OnOffSensorTestRsp()
                        {
                            Type = (OnOffSensorType)Convert.ToInt32(item1.Key[1]) - 0x30,
                            Index = Convert.ToInt32(item1.Key[2]) - 0x30,
                            Ret = (bool)item1.Value
                        };
                        // Returns inside the loop, so only the first property of the object
                        // reaches the handler and any further properties are ignored.
                        return handler(rsp);
                    }
                    // Reached only for an empty object, which counts as success without calling
                    // the handler.
                    return ReceiveControl.Success;
                }
            }, receiveRetryTimes, retryInterval);
        }
        /// <summary>模拟量传感器测试
        /// 0x0c
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool TestAnalogSensor(AnalogSensorTestReq req, out AnalogSensorTestRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // The sensor type goes out as one byte, and the reply is parsed from JSON into
            // AnalogSensorTestRsp.
            return SendData<byte, AnalogSensorTestRsp>(0x0c, Convert.ToByte(req.AnalogSensorType), out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>彩灯测试
        /// 0x0d
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool TestColorLight(ColorLightTestReq req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            return SendData<byte, BaseRsp>(0x0d, Convert.ToByte(req.ColorLightType), out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>电机测试
        /// 0x0e
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool TestMotor(MotorTestReq req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            return SendData<byte, BaseRsp>(0x0e, Convert.ToByte(req.MotorAction), out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>获取RSSI的值
        /// 0x0f
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool GetRSSI(out RSSIRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            return SendData<byte, RSSIRsp>(0x0f, 0, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>获取电压的值
        /// 0x11
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool GetPowerValue(out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            return SendData<byte, BaseRsp>(0x11, 0, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>校准电表读数
        /// 0x12
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool CalibrateQuantityValue(CalibrateQuantityReq req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // The calibration request is JSON-serialized, unlike the enum-based tests, which send
            // a single byte.
            return SendData<CalibrateQuantityReq, BaseRsp>(0x12, req, out rsp, receiveRetryTimes, retryInterval);
        }

        /// <summary>设备配置下发
        /// 0x80
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool DownloadConfig(byte[] byties, out ConfigRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // The configuration bytes are sent exactly as given, with no JSON encoding.
            return SendData<byte[], ConfigRsp>(0x80, byties, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>查询设备配置
        /// 0x81
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool QueryConfig(out ConfigRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // Sends a single zero byte and parses the reply as the same ConfigRsp type that
            // DownloadConfig returns.
            return SendData<byte, ConfigRsp>(0x81, 0, out rsp, receiveRetryTimes, retryInterval);
        }

        /// <summary>电池产测(启动)
        /// 0x90
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public virtual bool TestBatteryStatus(out TestBatteryStatusRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // Sends 0x01 as the payload, unlike the other query commands, which send 0.
            return SendData<byte, TestBatteryStatusRsp>(0x90, 0x01, out rsp, receiveRetryTimes, retryInterval);
        }
    }
}
