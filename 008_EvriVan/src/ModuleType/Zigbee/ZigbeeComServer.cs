/*
 * Sends Zigbee module commands over the link provided by ComServerBase and turns the replies into
 * typed results. SendData builds a ZigbeeFrame from a command byte and a payload, which can be a
 * single byte, raw bytes, or UTF-8 JSON. It ends the frame with CR LF and passes it to
 * FrameHandler.SendWaitFrame together with a receive template. The reply data comes back either as
 * a copied byte array or as a JSON-deserialized object. Each command method fixes one command byte
 * and one payload shape and then delegates to SendData. SwitchTestMode and ResetModel decode the
 * raw reply bytes themselves, while TestKey and TestOnOffSensor use a SendData overload that hands
 * each reply to a caller-supplied handler returning a ReceiveControl value.
 */
using EvriVan.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Calrebex.Module.ProtocolServer;

using Calrebex.Util;
using Calrebex.Model;

using EvriVan.Model;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Calrebex.Module.ProtocolServer.WiFiCom;
using Calrebex.Module;

namespace EvriVan.ModuleType.Zigbee
{
    /// <summary>
    /// Header, Version, FrameHandler and logoutput are inherited members, and every command in this
    /// class shares them.
    /// </summary>
    public class ZigbeeComServer : ComServerBase
    {
        #region 私有
        /// <summary>
        /// Returns false only when no reply frame arrives. Any exception, including bad reply JSON,
        /// is written to the console and rethrown, so callers must handle both a false result and a
        /// throw.
        /// </summary>
        public override bool SendData<TReq, TRsp>(byte cmd, TReq req, out TRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            try
            {
                // The out value is assigned first because every path, including the early false
                // return, must leave rsp set.
                rsp = default;
                // The payload is dynamic because it may be the caller's byte[] or a freshly built
                // array, and request.Length is resolved at runtime.
                dynamic request = null;
                if (typeof(TReq) == typeof(byte))
                {
                    // Boxing through object is needed to cast the generic TReq to byte. For
                    // example, req 0x05 becomes the one-byte payload {0x05}.
                    request = new byte[] { (byte)(object)req };
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    // A byte[] request goes into the frame as-is, with no copy, so callers should
                    // not change it while the send is in progress.
                    request = req;
                }
                else
                {
                    // Any other type is sent as UTF-8 JSON text. A null request gives no payload
                    // at all, which is how GetCountryCodeV2 sends an empty frame.
                    request = req == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
                }
                // DataLength is two bytes built by CalculateLength from the payload length. An
                // empty payload gives 00 00, and a one-byte payload gives a two-byte field
                // encoding 1.
                var sendFrame = new ZigbeeFrame()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    DataLength = request == null ? new byte[] { 0x00, 0x00 } : CommunicationHelper.CalculateLength(request.Length, 2),
                    Data = request

                };
                // The CR LF terminator is set only on the outgoing frame, and the receive template
                // below has no such field.
                sendFrame.Enter = new byte[] { 0x0D, 0x0A };
                // The receive template carries the same header, version and command byte as the
                // request, so the reply is described by the command it answers.
                BasicFrame receiveFrame = new BasicFrame()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd }
                };
                // The caller's retry count and interval are passed straight through. A null
                // incomingFrame after this call means no reply was received.
                FrameHandler.SendWaitFrame(sendFrame, receiveFrame, out BasicFrame incomingFrame, 1, receiveRetryTimes, retryInterval);
                // The sent frame is logged only after the exchange ends, so it is logged on a
                // timeout as well as on success.
                if (logoutput)
                {
                    Log.Log.SetInfo("Send->:" + HexstrBuild(sendFrame));
                }
                if (incomingFrame == null)
                {
                    return false;
                }
                if (logoutput)
                {
                    Log.Log.SetInfo("recv->:" + HexstrBuild(incomingFrame));
                }
                // Raw replies are cloned so that rsp does not share the frame's buffer. Every
                // other TRsp is parsed from the reply bytes as UTF-8 JSON.
                if (typeof(TRsp) == typeof(byte[]))
                {
                    rsp = (TRsp)(object)incomingFrame.Data.Clone();
                }
                else
                {
                    rsp = JsonConvert.DeserializeObject<TRsp>(Encoding.UTF8.GetString(incomingFrame.Data));
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Formats each byte of a frame as two uppercase hex digits followed by a space, so
        /// {0x0D,0x0A} becomes "0D 0A ". It returns "" when the frame cannot be flattened.
        /// </summary>
        private string HexstrBuild<T>(T frame) where T : new()
        {
            string str = "";
            if (ConvertToData(frame, out byte[] arry))
            {
                foreach (byte by in arry)
                {
                    str += by.ToString("X2") + " ";
                }
            }
            return str;
        }
        /// <summary>
        /// Flattens a frame by appending its byte[] properties in the order SortFrameProp returns
        /// them. Null properties, such as Data on an empty payload, are skipped. A property of any
        /// other type throws inside the lambda, and the catch turns that into false with a null
        /// packet.
        /// </summary>
        private bool ConvertToData<T>(T frame, out byte[] packet) where T : new()
        {
            try
            {
                List<byte> bFrame = new List<byte>();
                CommunicationHelper.SortFrameProp(typeof(T)).ForEach(prop =>
                {
                    object obj = prop.GetValue(frame, null);
                    if (obj == null)
                    {
                        return;
                    }
                    byte[] array = obj as byte[];
                    if (array != null)
                    {
                        bFrame.AddRange(array);
                        return;
                    }
                    throw new Exception("该类含有无效的属性，所有属性是byte[]类型");
                });
                packet = bFrame.ToArray();
                return true;
            }
            catch
            {
                packet = null;
            }
            return false;
        }

        #endregion

        #region 命令
         
        /// <summary>
        /// The defaults, 50 attempts at 100 ms, poll faster and longer than most commands here.
        /// Only the first byte of BitConverter.GetBytes(ChannelNumber) is sent; on little-endian
        /// machines that is the low byte.
        /// </summary>
        public virtual bool SwitchTestMode(EnterTestModeReq req, out EnterTestModeRsp rsp, int receiveRetryTimes = 50, int retryInterval = 100)
        {
            // rsp is created before the send so the caller always gets an object back, even when
            // the method returns false.
            rsp = new EnterTestModeRsp();
           if  (!SendData(0x00, BitConverter.GetBytes(req.ChannelNumber)[0], out byte[] incomingData, receiveRetryTimes, retryInterval))
            {
                return false;
            }
            // A one-byte reply means no SN write and a PID write. All other fields keep their
            // defaults.
            if (incomingData.Length == 1)
            {
                rsp.IsWriteSN = false;
                rsp.IsWritePid = true;
            }
            else if (incomingData.Length == 2)
            {
                rsp.ChannelNumber = incomingData[0];
                rsp.TestType = ((incomingData[1] & 0x1) == 0x01) ? EnterTestModeRsp.ProductionTestType.device_exter_net : EnterTestModeRsp.ProductionTestType.device_inter_net;
                // This bit is inverted: a clear bit 1 means PID should be written.
                rsp.IsWritePid = ((incomingData[1] >> 1) & 0x1) != 0x01;
                rsp.IsWriteSN = ((incomingData[1] >> 2) & 0x1) == 0x01;
                rsp.IsWriteAuzkey = ((incomingData[1] >> 3) & 0x1) == 0x01;
                rsp.IsNewGpio= ((incomingData[1] >> 4) & 0x1) == 0x01;
                rsp.IsSupportCountryCodeV2 = ((incomingData[1] >> 5) & 0x1) == 0x01;
            }
            else
            {
                // Replies of any other length, including zero, count as failure.
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// 读取MAC
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool ReadMAC(out MACRsp rsp, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // The request is serialized as JSON with MAC set to "read", and the reply is parsed
            // into MACRsp.
            var req = new MACReq()
            {
                MAC = "read"
            };
            return SendData(0x01, req, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// 测试GPIO
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestGPIO(out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // TestGPIO and NewTestGPIO share command 0x02. This one sends a single 0x00 byte, and
            // the other sends a JSON SequenceInfoReq.
            return SendData(0x02, (byte)0x00, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// 测试差排GPIO
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool NewTestGPIO(SequenceInfoReq req, out  SequenceInfoRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            return SendData(0x02, req, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// 写入PID
        /// </summary>
        /// <param name="req">pid请求</param>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool WritePID(PIDReq req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // The PIDReq is sent as JSON under 0x03, while reading PID uses 0x05 with the same
            // request type.
            return SendData(0x03, req, out rsp, receiveRetryTimes, retryInterval);
        }

        public virtual bool SetAuzkey(AuzkeyReq req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // The auth key request goes out as JSON under 0x86, and the reply is parsed as
            // BaseRsp.
            return SendData(0x86, req, out rsp, receiveRetryTimes, retryInterval);
        }

        public virtual bool GetAuzkey(out AuzkeyRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            return SendData(0x87, 0, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// 恢复出厂设置
        /// </summary>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool ResetModel(int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // Success needs both a reply and a first reply byte of 0x00. The && short-circuit
            // keeps incomingData from being indexed when no reply came back.
            if (SendData(0x04, (byte)0x00, out byte[] incomingData, receiveRetryTimes, retryInterval) && incomingData[0] == 0x00)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 读取PID
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool ReadPID(out PIDRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // ReadPID reuses PIDReq with PID set to "read", under a different command byte from
            // WritePID.
            var req = new PIDReq()
            {
                PID = "read"
            };
            return SendData(0x05, req, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// 获取主机指纹
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool GetMasterFirmwareFinger(out GetFirmwareFingerRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // A single 0x00 byte is sent, and the reply JSON is parsed into GetFirmwareFingerRsp.
            return SendData(0x06, (byte)0x00, out rsp, receiveRetryTimes, retryInterval);
        }
        public virtual bool WriteFirmwareKey(WriteFirmwareKeyReq req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // The firmware key request is sent as JSON under 0xE0.
            return SendData(0xE0, req, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// 设备下线
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool DeviceOffNet(out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // Sends a single 0x00 byte under 0x10 and parses the JSON reply as BaseRsp.
            return SendData(0x10, (byte)0x00, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// 射频测试
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestRF(RFTestReq req, out RFTestRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // The RF test request goes out as JSON, and the reply is parsed into RFTestRsp.
            return SendData(0x07, req, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// LED测试
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestLED(LEDTestReq req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // LightAction is reduced to one byte by Convert.ToByte, so a value outside 0 to 255
            // throws OverflowException before anything is sent.
            return SendData(0x08, Convert.ToByte(req.LightAction), out rsp, receiveRetryTimes, retryInterval);
        }
        public virtual bool TestRelay(RelayTestReq req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // The relay action is reduced to a single byte the same way as the LED action, under
            // command 0x09.
            return SendData(0x09, Convert.ToByte(req.RelayAction), out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// 按键测试
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestKey(Func<KeyRsp, ReceiveControl> handler, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // A handler replaces the out parameter here, so this goes to the callback overload of
            // SendData. The handler receives a KeyRsp and returns the ReceiveControl that drives
            // further receiving.
            return SendData(0x0A, (byte)0x00, handler, receiveRetryTimes, retryInterval);
        }
        public virtual bool TestOnOffSensor(OnOffSensorTestReq req, Func<OnOffSensorTestRsp, ReceiveControl> handler, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // The explicit <byte, byte[]> arguments make the callback receive raw reply bytes,
            // which are decoded below. The sensor Type is sent as one byte.
            return SendData<byte, byte[]>(0x0B, (byte)req.Type, (receive) =>
            {
                // An empty or "null" reply deserializes to null and ends the receive with Fail.
                JObject json = (JObject)JsonConvert.DeserializeObject(receive.ConvertByteToString());
                if (json == null)
                {
                    return ReceiveControl.Fail;
                }
                // Only the first property of the JSON object is used, because the loop returns on
                // its first pass. The key's second and third characters are digits: for "?21",
                // Type is (OnOffSensorType)2 and Index is 1.
                foreach (var item in json)
                {
                    OnOffSensorTestRsp onOffSensorTestRsp = new OnOffSensorTestRsp()
                    {
                        Type = (OnOffSensorType)(Convert.ToInt32(item.Key[1]) - '0'),
                        Index = Convert.ToInt32(item.Key[2]) - '0',
                        Ret = (bool)item.Value
                    };
                    return handler(onOffSensorTestRsp);
                }
                // An empty JSON object produces no result, so receiving continues.
                return ReceiveControl.ContinueReceive;
            }, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// 动态传感器测试（光/温湿度）
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestAnalogSensor(AnalogSensorTestReq req, out AnalogSensorTestRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // The analog sensor type is sent as one byte, and the reply JSON is parsed into
            // AnalogSensorTestRsp.
            return SendData(0x0C, Convert.ToByte(req.AnalogSensorType), out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// 彩灯测试
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestColorLight(ColorLightTestReq req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // The colour light mode is sent as a single byte under 0x0D.
            return SendData(0x0D, Convert.ToByte(req.ColorLightType), out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// 电机测试
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool TestMotor(MotorTestReq req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // The motor action is sent as a single byte under 0x0E.
            return SendData(0x0E, Convert.ToByte(req.MotorAction), out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// 获取信号强度
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool GetRSSI(out RSSIRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // Sends a single 0x00 byte, and the reply JSON is parsed into RSSIRsp.
            return SendData(0x0F, (byte)0x00, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// 获取功耗
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>

        public virtual bool GetPowerValue(out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // Sends a single 0x00 byte under 0x11, and the reply is parsed as BaseRsp.
            return SendData(0x11, (byte)0x00, out rsp, receiveRetryTimes, retryInterval);
        }
        public virtual bool CalibrateQuantityValue(CalibrateQuantityReq req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // The calibration request is sent as JSON under 0x12.
            return SendData(0x12, req, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// 下载配置信息
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool DownloadConfig(byte[] byties, out ConfigRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // The config bytes are sent unchanged as the payload, and the reply is parsed from
            // JSON into ConfigRsp.
            return SendData(0x80, byties, out rsp, receiveRetryTimes, retryInterval);
        }
        /// <summary>
        /// 查询配置信息
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="retryInterval"></param>
        /// <returns></returns>
        public virtual bool QueryConfig(out ConfigRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // Sends a single 0x00 byte under 0x81 and parses the reply into ConfigRsp, the same
            // type DownloadConfig returns.
            return SendData(0x81, (byte)0x00, out rsp, receiveRetryTimes, retryInterval);
        }
        public virtual bool TestBatteryStatus(out TestBatteryStatusRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // Unlike most commands here, this one sends a 0x01 payload byte rather than 0x00.
            return SendData(0x90, (byte)0x01, out rsp, receiveRetryTimes, retryInterval);
        }
        public virtual bool ZigbeeBleRssiTest(ZigbeeBleRssiTestReq req, out ZigbeeBleRssiTestRsp rsp, int receiveRetryTimes = 70, int retryInterval = 60)
        {
            // The defaults use many short waits, 70 attempts at 60 ms, instead of the usual 3 at
            // 1000 ms.
            return SendData(0x1B, req, out rsp, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 发送国家码
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool SetCountryCodeV2(byte[] req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int receiveRetryInterval = 300)
        {
            // The country code bytes are sent unchanged under 0x22.
            return SendData(0x22, req, out rsp, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 读取国家码
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="sendRetryTimes"></param>
        /// <param name="receiveRetryTimes"></param>
        /// <param name="receiveRetryInterval"></param>
        /// <returns></returns>
        public virtual bool GetCountryCodeV2(out byte[] rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int receiveRetryInterval = 300)
        {
            // A null BaseReq leaves the frame without data and with length 00 00. The raw reply
            // bytes are returned as a copy.
            return SendData<BaseReq, byte[]>(0x23, null, out rsp, receiveRetryTimes, receiveRetryInterval);
        }
        #endregion
    }
}
