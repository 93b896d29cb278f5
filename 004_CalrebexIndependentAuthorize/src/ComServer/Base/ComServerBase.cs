/*
 * Sends a one-byte command to a device and turns the reply payload into a typed result, on top of
 * CommunicationServer and its FrameHandler. Each of the four SendData overloads encodes the
 * request the same way: a byte becomes a one-byte payload, a byte array goes as is, and any other
 * type is serialized to JSON and UTF-8 encoded. Two overloads build a BasicFrame with only a
 * command. The other two build a BasicFrameEx that adds protocol type 0x1 and a sub-command.
 * Beside the outgoing frame, each passes a second frame with the same header, version and command
 * fields but no length or data, and the Header and Version properties feed both. Replies come back
 * either as one value through an out parameter or as a stream of frames handed to a callback, with
 * byte[] responses cloned and others parsed from JSON.
 */
using System;
using System.Text;
using Calrebex.Model;
using Calrebex.Module;
using Calrebex.Util;

namespace Calrebex.IndependentAuthorize.ComServer.Base
{

    /// <summary>
    /// 指令交付服务器抽象类
    /// </summary>
    public abstract class ComServerBase : CommunicationServer
    {
        #region Methods - Public

        /// <summary>
        /// Returns false when the send or wait fails or yields no frame. Any received frame returns
        /// true, even one without data, in which case rsp is default(TRsp).
        /// </summary>
        public virtual bool SendData<TReq, TRsp>(byte cmd, TReq req, out TRsp rsp, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval)
        {
            try
            {
                // rsp is an out parameter, so it must be set before the early return below.
                rsp = default(TRsp);

                byte[] data;

                // req为基础类型:byte
                if (typeof(TReq) == typeof(byte))
                {
                    // A generic TReq cannot be cast straight to byte, so it is boxed to object
                    // first and then unboxed.
                    data = new byte[] { (byte)(object)req };
                }
                // req为字节数组类型
                else if (typeof(TReq) == typeof(byte[]))
                {
                    // The caller's array becomes the payload without a copy, and a null array
                    // leaves data null.
                    data = req as byte[];
                }
                // req为非基础类型
                else
                {
                    // A null request sends no payload. For example, an object with one property A
                    // = 1 serializes to {"A":1}, which is 7 UTF-8 bytes.
                    data = req == null ? null : Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(req));
                }

                // DataLength is always two bytes: two zero bytes when there is no payload,
                // otherwise the payload length passed to CalculateLength with a width of 2.
                BasicFrame frameSend = new BasicFrame()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    DataLength = data == null ? new byte[2] : CommunicationHelper.CalculateLength(data.Length, 2),
                    Data = data
                };

                // This frame sets only the header, version and command. It is handed to
                // SendWaitFrame along with the sent frame.
                BasicFrame frameSendBack = new BasicFrame()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd }
                };

                BasicFrame frameReceive;

                // Both a failed SendWaitFrame and a successful call that returns no frame count as
                // failure.
                if (!FrameHandler.SendWaitFrame(frameSend, frameSendBack, out frameReceive, sendRetryTimes, receiveRetryTimes, receiveRetryInterval)
                    || frameReceive == null) return false;

                if (frameReceive.Data == null)
                {
                    rsp = default(TRsp);
                }
                else
                {
                    if (typeof(TRsp) == typeof(byte[]))
                    {
                        // Cloning gives the caller an array separate from the received frame's
                        // buffer.
                        rsp = (TRsp)(object)frameReceive.Data.Clone();
                    }
                    else
                    {
                        // This overload decodes the reply with Encoding.UTF8 directly, while the
                        // others use CommunicationHelper.ConvertByteToString.
                        rsp = Newtonsoft.Json.JsonConvert.DeserializeObject<TRsp>(Encoding.UTF8.GetString(frameReceive.Data));
                    }
                }

                return true;
            }
            catch (Exception)
            {
                // A bare throw rethrows with the original stack trace, so callers see the same
                // exception as if there were no catch.
                throw;
            }
        }

        /// <summary>
        /// SendWaitMultiFrame calls the lambda for each received frame, and the returned
        /// ReceiveControl decides whether waiting goes on. The method returns whatever
        /// SendWaitMultiFrame reports.
        /// </summary>
        public virtual bool SendData<TReq, TRsp>(byte cmd, TReq req, Func<TRsp, ReceiveControl> handler, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval)
        {
            try
            {
                byte[] data;

                // req为基础类型:byte
                if (typeof(TReq) == typeof(byte))
                {
                    data = new byte[] { (byte)(object)req };
                }
                // req为字节数组类型
                else if (typeof(TReq) == typeof(byte[]))
                {
                    data = req as byte[];
                }
                // req为非基础类型
                else
                {
                    data = req == null ? null : Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(req));
                }

                BasicFrame frameSend = new BasicFrame()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    DataLength = data == null ? new byte[2] : CommunicationHelper.CalculateLength(data.Length, 2),
                    Data = data
                };

                BasicFrame frameSendBack = new BasicFrame()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                };

                return FrameHandler.SendWaitMultiFrame(frameSend, frameSendBack,
                    (frame_receive) =>
                    {
                        // A null frame returns CONTINUE, so the wait keeps going rather than
                        // handing null to the handler.
                        if (frame_receive == null)
                        {
                            return ReceiveControl.CONTINUE;
                        }

                        if (handler == null)
                        {
                            // With no handler, the first non-null frame ends the exchange and its
                            // data is not decoded.
                            return ReceiveControl.END;
                        }

                        TRsp rsp = default(TRsp);

                        if (frame_receive.Data == null)
                        {
                            rsp = default(TRsp);
                        }
                        else
                        {
                            if (typeof(TRsp) == typeof(byte[]))
                            {
                                // Clone returns object, so the cast to TRsp compiles here without
                                // the extra object step used elsewhere.
                                rsp = (TRsp)frame_receive.Data.Clone();
                            }
                            else
                            {
                                rsp = Newtonsoft.Json.JsonConvert.DeserializeObject<TRsp>(CommunicationHelper.ConvertByteToString(frame_receive.Data));
                            }
                        }

                        // The handler sees each decoded reply in turn and chooses whether to stop
                        // or keep receiving.
                        return handler(rsp);
                    }, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// This sub-command variant returns rsp != null rather than true. A reply without data, or
        /// one whose JSON is null, therefore returns false for a reference type TRsp. For a
        /// non-nullable value type TRsp the check is always true.
        /// </summary>
        public virtual bool SendData<TReq, TRsp>(byte cmd, byte[] subCmd, TReq req, out TRsp rsp, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval)
        {
            try
            {
                rsp = default(TRsp);

                byte[] data;

                // req为基础类型:byte
                if (typeof(TReq) == typeof(byte))
                {
                    data = new byte[] { (byte)(object)req };
                }
                // req为字节数组类型
                else if (typeof(TReq) == typeof(byte[]))
                {
                    data = req as byte[];
                }
                // req为非基础类型
                else
                {
                    data = req == null ? null : Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(req));
                }


                // DataLength counts 3 more than the payload: a 5-byte payload passes 8 to
                // CalculateLength. No payload uses the fixed pair {0, 0x3}. ProtocolType is fixed
                // at 0x1 in every BasicFrameEx built here.
                BasicFrameEx frameSend = new BasicFrameEx()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    DataLength = data == null ? new byte[] { 0, 0x3 } : CommunicationHelper.CalculateLength(data.Length + 3, 2),
                    ProtocolType = new byte[] { 0x1 },
                    SubCMD = subCmd,
                    Data = data
                };

                // This frame repeats ProtocolType and SubCMD along with the command, so it carries
                // the same identifying fields as the frame being sent.
                BasicFrameEx frameSendBack = new BasicFrameEx()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    ProtocolType = new byte[] { 0x1 },
                    SubCMD = subCmd
                };

                BasicFrameEx frameReceive;

                // A failed send or wait and a null frame both return false before any decoding.
                if (!FrameHandler.SendWaitFrame(frameSend, frameSendBack, out frameReceive, sendRetryTimes, receiveRetryTimes, receiveRetryInterval)
                    || frameReceive == null)
                {
                    return false;
                }

                if (frameReceive.Data == null)
                {
                    rsp = default(TRsp);
                }
                else
                {
                    if (typeof(TRsp) == typeof(byte[]))
                    {
                        // A non-null byte[] reply is a fresh clone, so the null check below passes
                        // whenever data was present.
                        rsp = (TRsp)frameReceive.Data.Clone();
                    }
                    else
                    {
                        rsp = Newtonsoft.Json.JsonConvert.DeserializeObject<TRsp>(CommunicationHelper.ConvertByteToString(frameReceive.Data));
                    }
                }

                return rsp != null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// This combines the sub-command framing of the overload above with the per-frame callback
        /// loop of the earlier handler overload.
        /// </summary>
        public virtual bool SendData<TReq, TRsp>(byte cmd, byte[] subCmd, TReq req, Func<TRsp, ReceiveControl> handler, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval)
        {
            try
            {
                byte[] data;

                // req为基础类型:byte
                if (typeof(TReq) == typeof(byte))
                {
                    data = new byte[] { (byte)(object)req };
                }
                // req为字节数组类型
                else if (typeof(TReq) == typeof(byte[]))
                {
                    data = req as byte[];
                }
                // req为非基础类型
                else
                {
                    data = req == null ? null : Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(req));
                }

                BasicFrameEx frameSend = new BasicFrameEx()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    DataLength = data == null ? new byte[] { 0, 0x3 } : CommunicationHelper.CalculateLength(data.Length + 3, 2),
                    ProtocolType = new byte[] { 0x1 },
                    SubCMD = subCmd,
                    Data = data
                };

                BasicFrameEx frameSendBack = new BasicFrameEx()
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    ProtocolType = new byte[] { 0x1 },
                    SubCMD = subCmd
                };

                return FrameHandler.SendWaitMultiFrame(frameSend, frameSendBack,
                    (frameReceive) =>
                    {
                        // Null frames keep the wait going, and a missing handler ends the exchange
                        // at the first real frame.
                        if (frameReceive == null) return ReceiveControl.CONTINUE;

                        if (handler == null) return ReceiveControl.END;

                        TRsp rsp = default(TRsp);

                        if (frameReceive.Data == null)
                        {
                            rsp = default(TRsp);
                        }
                        else
                        {
                            if (typeof(TRsp) == typeof(byte[]))
                            {
                                rsp = (TRsp)frameReceive.Data.Clone();
                            }
                            else
                            {
                                rsp = Newtonsoft.Json.JsonConvert.DeserializeObject<TRsp>(CommunicationHelper.ConvertByteToString(frameReceive.Data));
                            }
                        }

                        // The handler's ReceiveControl goes straight back to SendWaitMultiFrame.
                        return handler(rsp);

                    }, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
            }
            catch (Exception)
            {
                // Exceptions from encoding, the frame handler, decoding or the handler itself
                // reach the caller unchanged.
                throw;
            }
        }

        #endregion

        #region Properties - Public

        /// <summary>
        /// 获取或设置控制帧的帧头
        /// </summary>
        public byte[] Header { get; set; } = new byte[] { 0x55, 0xaa };

        /// <summary>
        /// 获取或设置控制帧的版本号
        /// </summary>
        public byte[] Version { get; set; } = new byte[1];

        #endregion

    }
}
