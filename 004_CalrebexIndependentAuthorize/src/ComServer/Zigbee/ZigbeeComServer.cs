/*
 * Exchanges commands with a Zigbee device, one command byte per request and reply. Each command
 * method picks a payload, which is a single byte, raw bytes, JSON text or nothing, and passes it
 * to one of the two SendData overloads. Both overloads wrap the payload in a ZigbeeFrame and hand
 * it to FrameHandler along with a reply template that has the same header, version and command
 * byte. The single-reply overload decodes one reply into an out value. The multi-reply overload
 * decodes each reply and lets a caller callback decide whether to keep receiving.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Calrebex.Util;
using Calrebex.Model;
using Calrebex.IndependentAuthorize.ComServer.Base;
using Calrebex.Module;
using Newtonsoft.Json.Linq;
using Calrebex.IndependentAuthorize.ComServer.Model.Zigbee;

namespace Calrebex.IndependentAuthorize.ComServer.Zigbee
{
    /// <summary>
    /// Zigbee通用命令类
    /// </summary>
    public class ZigbeeComServer : ComServerBase
    {
        /// <summary>
        /// 发送数据且等待回复
        /// </summary>
        /// <typeparam name="TReq">请求参数</typeparam>
        /// <typeparam name="TRsp">返回数据</typeparam>
        /// <param name="cmd">命令</param>
        /// <param name="req">请求参数</param>
        /// <param name="rsp">返回数据</param>
        /// <param name="sendRetryTimes">发送重试次数，>=1</param>
        /// <param name="receiveRetryTimes">接收重试次数，>=1</param>
        /// <param name="receiveRetryInterval">接收重试间隔时间，单位(毫秒)</param>
        /// <returns>是否成功</returns>
        public override bool SendData<TReq, TRsp>(byte cmd, TReq req, out TRsp rsp, int sendRetryTimes = 0, int receiveRetryTimes = 3, int receiveRetryInterval = 1000)
        {
            // Exceptions from serialization, FrameHandler or deserialization are not handled here;
            // the catch rethrows them unchanged to the caller.
            try
            {
                // Sets the out parameter first, because C# requires it to be assigned before the
                // early returns below.
                rsp = default(TRsp);

                // The variable is dynamic because it ends up as a byte[] in every branch but is
                // filled from a generic TReq; send_data.Length below is resolved at run time.
                dynamic send_data = null;
                // A single byte becomes a one-byte payload, so SendData(0x02, (byte)0, ...) sends
                // the payload { 0x00 } rather than the JSON text "0".
                if (typeof(TReq) == typeof(byte))
                {
                    send_data = new byte[] { (byte)(object)req };
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    // A byte[] request is sent as is, with no JSON wrapping.
                    send_data = req;
                }
                else
                {
                    // Any other request type is sent as UTF-8 JSON text. A null request leaves
                    // send_data null, which gives a frame with no data and a zeroed length field.
                    send_data = req == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
                }
                // Length is a two-byte field computed from the payload size, or two zero bytes
                // when there is no payload. The frame ends with CR LF (0x0D 0x0A).
                ZigbeeFrame frame_send = new ZigbeeFrame
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    DataLength = send_data == null ? new byte[2] : CommunicationHelper.CalculateLength(send_data.Length, 2),
                    Data = send_data,
                    Enter = new byte[] { 0x0D, 0x0A }
                };

                // Reply template passed to FrameHandler; only header, version and the same command
                // byte are preset, and the received frame comes back through the out argument.
                BasicFrame frame_receive = new BasicFrame
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                };
                // Retry counts and interval are passed straight to FrameHandler; a false return
                // means no usable reply arrived, and rsp stays default.
                if (!FrameHandler.SendWaitFrame<ZigbeeFrame, BasicFrame>(frame_send, frame_receive, out frame_receive, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
                {
                    return false;
                }
                if (frame_receive == null)
                {
                    return false;
                }
                // A reply without data still counts as success, so callers can get true together
                // with a null or default rsp.
                if (frame_receive.Data == null)
                {
                    rsp = default(TRsp);
                }
                else
                {
                    if (typeof(TRsp) == typeof(byte[]))
                    {
                        // Raw-byte replies are copied so the caller's array does not share storage
                        // with the received frame.
                        rsp = (TRsp)frame_receive.Data.Clone();
                    }
                    else
                    {
                        // Every non-byte[] response type, including single bytes and strings, is
                        // treated as text and parsed as JSON; malformed text throws from here.
                        rsp = JsonConvert.DeserializeObject<TRsp>(CommunicationHelper.ConvertByteToString(frame_receive.Data));
                    }
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 发送回复接收多包数据
        /// </summary>
        /// <typeparam name="TReq">请求参数</typeparam>
        /// <typeparam name="TRsp">回复数据</typeparam>
        /// <param name="cmd">命令</param>
        /// <param name="req">请求参数</param>
        /// <param name="handler">返回数据回调函数：TRsp为返回数据，返回值控制是否继续接收</param>
        /// <param name="sendRetryTimes">发送重试次数，>=1</param>
        /// <param name="receiveRetryTimes">接收重试次数，>=1</param>
        /// <param name="receiveRetryInterval">接收重试间隔时间，单位(毫秒)</param>
        /// <returns>是否成功</returns>
        public override bool SendData<TReq, TRsp>(byte cmd, TReq req, Func<TRsp, ReceiveControl> handler, int sendRetryTimes = 0, int receiveRetryTimes = 3, int receiveRetryInterval = 1000)
        {
            // Works like the single-reply overload, except that each reply frame goes to the
            // callback and FrameHandler keeps receiving as long as the callback asks it to.
            try
            {
                dynamic send_data = null;
                if (typeof(TReq) == typeof(byte))
                {
                    send_data = new byte[] { (byte)(object)req };
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    send_data = req;
                }
                else
                {
                    send_data = req == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
                }
                ZigbeeFrame frame_send = new ZigbeeFrame
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    DataLength = send_data == null ? new byte[2] : CommunicationHelper.CalculateLength(send_data.Length, 2),
                    Data = send_data,
                    Enter = new byte[] { 0x0D, 0x0A }
                };

                BasicFrame frame_receive = new BasicFrame
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                };
                // The lambda runs once per received frame, and the ReceiveControl value it returns
                // tells FrameHandler whether to retry, continue or end.
                if (!FrameHandler.SendWaitMultiFrame<ZigbeeFrame, BasicFrame>(frame_send, frame_receive, frame_receive1 =>
                {
                    if (frame_receive1 == null)
                    {
                        // A missing frame asks FrameHandler for another receive attempt instead of
                        // ending.
                        return ReceiveControl.Retry;
                    }
                    if (handler == null)
                    {
                        // With no handler, the first real frame ends the exchange and its data is
                        // discarded.
                        return ReceiveControl.End;
                    }
                    dynamic rsp_data = null;
                    // Empty data reaches the handler as null, not as a default-constructed TRsp.
                    if (frame_receive1.Data == null)
                    {
                        rsp_data = null;
                    }
                    else
                    {
                        if (typeof(TRsp) == typeof(byte[]))
                        {
                            rsp_data = (TRsp)frame_receive1.Data.Clone();
                        }
                        else
                        {
                            rsp_data = JsonConvert.DeserializeObject<TRsp>(CommunicationHelper.ConvertByteToString(frame_receive1.Data));
                        }
                    }
                    // The handler's ReceiveControl decides the outcome. For example, returning End
                    // after the third key event stops receiving at that point.
                    return handler((rsp_data));
                }, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region 具体命令
        /// <summary>
        /// 进入测试模式
        /// </summary>
        public virtual bool SwitchTestMode(EnterTestModeReq req, out EnterTestModeRsp rsp, int sendRetryTimes = 160, int receiveRetryTimes = 5, int retryInterval = 10)
        {
            // A fresh response object is assigned up front so rsp is never null, even when the
            // method returns false.
            rsp = new EnterTestModeRsp();
            byte[] rsp1;
            // Only the first byte of BitConverter's output is sent, which on little-endian hosts
            // is the lowest-order byte; channel 11 is sent as 0x0B. An empty or missing reply is a
            // failure.
            if (!SendData(0x00, BitConverter.GetBytes(req.ChannelNumber)[0], out rsp1, sendRetryTimes, receiveRetryTimes, retryInterval) || (rsp1 == null || rsp1.Length == 0))
            {
                return false;
            }
            // The first reply byte is the channel the device reports, copied back as is.
            rsp.ChannelNumber = rsp1[0];
            if (rsp1.Length > 1)
            {
                // The second reply byte is a bit mask. Bit 0 is compared with the Module enum
                // value to pick the test type. A set bit 1 means do not write the PID, a set bit 2
                // means write the sign, and a set bit 3 means write the auth key. For example,
                // 0x0D (1101 in binary) sets bits 0, 2 and 3, so IsWritePid, IsWriteSign and
                // IsWriteAuthKey are all true.
                rsp.ProductionTestType = (rsp1[1] & 1) == (byte)ProductionTestType.Module ? ProductionTestType.Module : ProductionTestType.Single;
                rsp.IsWritePid = (rsp1[1] & 2) == 2 ? false : true;
                rsp.IsWriteSign = (rsp1[1] & 4) == 4 ? true : false;
                rsp.IsWriteAuthKey = (rsp1[1] & 8) == 8 ? true : false;
            }
            else //向下兼容，如果返回长度为1个字节，则设置为模块产测，烧PID
            {
                // A one-byte reply falls back to module testing with the PID written and the sign
                // not written.
                rsp.ProductionTestType = ProductionTestType.Module;
                rsp.IsWritePid = true;
                rsp.IsWriteSign = false;
            }
            return true;
        }

        public virtual bool ReadMAC(out MACRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // Sends a MACReq whose MAC field is the text "read", serialized as JSON under command
            // 0x01.
            MACReq req = new MACReq() { MAC = "read" };
            return SendData(0x01, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool TestGPIO(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // Sends the one-byte payload { 0x00 } and decodes the JSON reply into BaseRsp.
            return SendData(0x02, (byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool WritePID(PIDReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0x03, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// By default it uses 200 receive attempts 10 ms apart instead of the 10 attempts 1000 ms
        /// apart used by most commands here.
        /// </summary>
        public virtual bool ResetModel( int sendRetryTimes = 1, int receiveRetryTimes = 200, int retryInterval = 10)
        {
            byte[] rsp1;
            if (SendData(0x04, (byte)0, out rsp1, sendRetryTimes, receiveRetryTimes, retryInterval))
            {
                // Succeeds only if the reply is non-empty and its first byte is 0x00; any other
                // first byte, or no data, returns false.
                if(rsp1 != null && rsp1.Length > 0 && rsp1[0] == 0x00)
                return true;
            }
            return false;
        }

        public virtual bool ReadPID(out PIDRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // Sends a PIDReq whose PID field is the text "read" under command 0x05.
            PIDReq req = new PIDReq() { PID = "read" };
            return SendData(0x05, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool GetMasterFirmwareFinger(out GetFirmwareFingerRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            bool result = SendData(0x06, (byte)0x00, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
            // A transport success is not enough here: the decoded reply must exist and its Ret
            // flag must be true.
            return result && rsp != null && rsp.Ret;
        }

        public virtual bool WriteFirmwareKey(WriteFirmwareKeyReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0xE0, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool DeviceOffNet( out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0x10, (byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool TestRF(RFTestReq req, out RFTestRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0x07, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool TestLED(LEDTestReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // Convert.ToByte turns the action value into the single payload byte and throws
            // OverflowException for values outside 0 to 255.
            return SendData(0x08, Convert.ToByte(req.LightAction), out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool TestRelay(RelayTestReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0x09, Convert.ToByte(req.RelayAction), out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool TestKey(Func<KeyRsp, ReceiveControl> handler, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0x0A, (byte)0, handler, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool TestOnOffSensor(OnOffSensorTestReq req, Func<OnOffSensorTestRsp,ReceiveControl> handler, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // The generic types are given explicitly so the multi-reply overload passes raw bytes,
            // which the lambda parses as a JSON object itself.
            return SendData<byte, byte[]>(0x0B, (byte)req.Type, receive =>
                {
                    JObject jd = (JObject)JsonConvert.DeserializeObject(CommunicationHelper.ConvertByteToString(receive));
                    // A reply that parses to null ends the exchange without calling the handler.
                    if(jd == null)
                    {
                        return ReceiveControl.End;
                    }
                    // Only the first property of the object is used; the loop returns on its first
                    // pass.
                    foreach(KeyValuePair<string, JToken> kv in jd)//获取第一对键值
                    {
                        OnOffSensorTestRsp rsp_data = new OnOffSensorTestRsp();
                        // Characters 1 and 2 of the property name are digit characters, turned
                        // into numbers by subtracting '0' (0x30). A key whose second and third
                        // characters are '1' and '2' gives Type 1 and Index 2. The property value
                        // must convert to bool.
                        rsp_data.Type =(OnOffSensorType)(Convert.ToInt32(kv.Key[1]) - 0x30);
                        rsp_data.Index = Convert.ToInt32(kv.Key[2]) - 0x30;
                        rsp_data.Result = (bool)kv.Value;
                        return handler(rsp_data);
                    }
                    // An object with no properties asks for another receive attempt.
                    return ReceiveControl.Retry;
                }, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
        public virtual bool TestOnOffSensor_Old(OnOffSensorTestReq req, Func<BaseRsp, ReceiveControl> handler, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // Same command 0x0B as TestOnOffSensor, but each reply is decoded straight from JSON
            // into BaseRsp for the handler.
            return SendData(0x0B, (byte)req.Type, handler, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool TestAnalogSensor(AnalogSensorTestReq req, out AnalogSensorTestRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0x0C, Convert.ToByte(req.AnalogSensorType), out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
    
        public virtual bool TestColorLight(ColorLightTestReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // Converts the whole request object, not one of its fields, to the single payload
            // byte.
            return SendData(0x0D, Convert.ToByte(req), out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool TestMotor(MotorTestReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0x0E, Convert.ToByte(req.MotorAction), out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool GetRSSI(out RSSIRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0x0F, (byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool GetPowerValue(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0x11, (byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool CalibrateQuantityValue(CalibrateQuantityReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0x12, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool TestAnalogSensor_New(AnalogSensorTestNewReq req, out AnalogSensorTestNewRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0x13, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool EnterSleepMode(EnterSleepModeReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0x14, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool DownloadConfig(byte[] byties, out ConfigRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // The configuration bytes are sent unchanged as the frame payload, and the reply is
            // parsed as JSON into ConfigRsp.
            return SendData(0x80, byties, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool QueryConfig(out ConfigRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0x81, (byte)0, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool WriteISN(WriteISNReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0x82, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool ReadISN(out ReadISNRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // Sends a ReadISNReq whose ISN field is the text "read" under command 0x83.
            ReadISNReq req = new ReadISNReq() { ISN = "read" };
            return SendData(0x83, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);

        }

        public virtual bool WriteCMEI(WriteCMEIReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0x84, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool ReadCMEI(out ReadCMEIRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // Sends a ReadCMEIReq whose CMEI field is the text "read" under command 0x85.
            ReadCMEIReq req = new ReadCMEIReq() { CMEI = "read" };
            return SendData(0x85, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool WriteAuthKey(WriteAuthKeyReq req, out WriteAuthKeyRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            return SendData(0x86, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }
        public virtual bool ReadAuthKey(out ReadAuthKeyRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // The explicit BaseReq type with a null request sends a frame with no payload and a
            // zeroed length field.
            return SendData<BaseReq, ReadAuthKeyRsp>(0x87, null, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool TestBatteryStatus(TestBatteryStatusReq req, out TestBatteryStatusRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int retryInterval = 1000)
        {
            // The status type is cast straight to a byte, so only its low eight bits are sent.
            return SendData(0x90, (byte)req.StatusType, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool BoolTest(BooleanTestReq req, out BooleanTestRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int receiveRetryInterval = 1000)
        {
            // The request is sent as JSON under command 0x15 and the reply is decoded into
            // BooleanTestRsp.
            return SendData(0x15, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        #endregion
    }
}
