/*
 * Sends commands to a peer as framed packets and turns the replies back into typed values. Each
 * overload first turns the request into a payload: a byte becomes a one-byte array, a byte[] is
 * used as is, and any other value is serialized to UTF-8 JSON, with null giving no payload. It
 * then builds a send frame and a reply template that share Header, Version and CMD, and the
 * extended forms also set ProtocolType 1 and the sub-command. Both frames go to FrameHandler,
 * which does the sending, waiting and retrying. The single-reply overloads decode one reply into
 * an out value, while the multi-frame overloads decode each reply and pass it to a caller handler.
 */
using System;
using Newtonsoft.Json;
using System.Text;
using Calrebex.Model;
using Calrebex.Module;
using Calrebex.Util;

namespace Calrebex.BurnCollection.Upgrade.Server
{
    /// <summary>
    /// Base for upgrade servers that adds typed, JSON-or-bytes request/response helpers on top of
    /// the frame handling inherited from CommunicationServer.
    /// </summary>
    public abstract class ServerBase : CommunicationServer
    {
        #region 变量

        /// <summary>
        /// Backing field for ErrorCode; nothing in this class assigns it, so it stays 0 unless a
        /// derived type sets it.
        /// </summary>
        protected int errorCode;

        #endregion 变量

        #region 属性

        /// <summary>
        /// 错误码：待数据同步
        /// 0 -- 数据全部同步且最后一帧丢失
        /// 1 -- 数据全部同步
        /// 2 -- 数据未全部同步
        /// </summary>
        public int ErrorCode { get { return errorCode; } }

        /// <summary>
        /// 生产使用的升级请求服务的帧头
        /// </summary>
        public byte[] Header { get; set; } = new byte[] { 0x55, 0xaa };

        /// <summary>
        /// 生产使用的升级请求服务的版本
        /// </summary>
        public byte[] Version { get; set; } = new byte[1];

        #endregion 属性

        #region 通信帧接口

        /// <summary>
        /// Single request, single reply, basic frame without sub-command; returns true once a reply
        /// frame arrives, even if it decodes to null.
        /// </summary>
        public virtual bool SendData<TReq, TRsp>(byte cmd, TReq req, out TRsp rsp, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval)
        {
            try
            {
                // The out value must be set before any early return, so it starts as default and
                // is only replaced after a reply is received.
                rsp = default(TRsp);
                dynamic reqConvert = null;
                if (typeof(TReq) == typeof(byte))
                {
                    // The detour through dynamic is needed because a generic TReq cannot be cast
                    // straight to byte.
                    reqConvert = new byte[] { (byte)(dynamic)req };
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    reqConvert = req;
                }
                else
                {
                    // A null request sends a frame with no Data and a two-byte zero length.
                    reqConvert = req == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
                }
                // DataLength is a two-byte field holding the payload size, built by
                // CommunicationHelper.CalculateLength; for a 10-byte payload it is
                // CalculateLength(10, 2).
                var sendFrame = new BasicFrame
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    DataLength = reqConvert == null ? new byte[2] : CommunicationHelper.CalculateLength(reqConvert.Length, 2),
                    Data = reqConvert,
                };
                // The reply template carries only the fields a reply shares with the request; it
                // has no Data or DataLength.
                var receiveFrame = new BasicFrame
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                };
                // Failure is reported either when FrameHandler gives up after its retries or when
                // it claims success but hands back no frame.
                if (!FrameHandler.SendWaitFrame(sendFrame, receiveFrame, out BasicFrame frameReceive, sendRetryTimes, receiveRetryTimes, receiveRetryInterval) || frameReceive == null)
                {
                    return false;
                }
                if (frameReceive.Data == null)
                {
                    rsp = default(TRsp);
                }
                else if (typeof(TRsp) == typeof(byte[]))
                {
                    // Clone hands the caller its own array, so later changes to the frame buffer
                    // do not reach the result.
                    rsp = (TRsp)frameReceive.Data.Clone();
                }
                else
                {
                    // This overload decodes text with Encoding.UTF8 directly, while the other
                    // overloads use CommunicationHelper.ConvertByteToString.
                    rsp = JsonConvert.DeserializeObject<TRsp>(Encoding.UTF8.GetString(frameReceive.Data));
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends one request and receives a run of reply frames; decoded replies are delivered only
        /// through handler, and the return value only says whether the exchange completed.
        /// </summary>
        public virtual bool SendData<TReq, TRsp>(byte cmd, TReq req, Func<TRsp, ReceiveControl> handler, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval)
        {
            try
            {
                dynamic reqConvert = null;
                if (typeof(TReq) == typeof(byte))
                {
                    reqConvert = new byte[] { (byte)(dynamic)req };
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    reqConvert = req;
                }
                else
                {
                    reqConvert = req == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
                }
                var sendFrame = new BasicFrame
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    DataLength = reqConvert == null ? new byte[2] : CommunicationHelper.CalculateLength(reqConvert.Length, 2),
                    Data = reqConvert,
                };
                var receiveFrame = new BasicFrame
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                };
                #region 多帧通信

                if (!FrameHandler.SendWaitMultiFrame(sendFrame, receiveFrame, (frame_receive) =>
                {
                    // A missing frame does not reach the handler; RetryContinue is passed back to
                    // FrameHandler instead.
                    if (frame_receive == null)
                    {
                        return ReceiveControl.RetryContinue;
                    }

                    // With no handler every frame is accepted with Continue and never decoded, so
                    // replies are read but discarded.
                    if (handler == null)
                    {
                        return ReceiveControl.Continue;
                    }
                    // rspConvert is dynamic so one variable can hold either a byte[] copy or a
                    // deserialized object before it is passed to handler.
                    dynamic rspConvert = null;
                    if (frame_receive.Data == null)
                    {
                        rspConvert = default(TRsp);
                    }
                    else if (typeof(TRsp) == typeof(byte[]))
                    {
                        rspConvert = (TRsp)frame_receive.Data.Clone();
                    }
                    else
                    {
                        rspConvert = JsonConvert.DeserializeObject<TRsp>(CommunicationHelper.ConvertByteToString(frame_receive.Data));
                    }
                    // The handler's ReceiveControl goes straight back to FrameHandler, so the
                    // caller decides frame by frame how receiving proceeds.
                    return handler(rspConvert);
                }, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
                {
                    return false;
                }

                #endregion 多帧通信

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 发送数据并接收响应
        /// </summary>
        /// <typeparam name="TReq">请求类型</typeparam>
        /// <typeparam name="TRsp">响应类型</typeparam>
        /// <param name="cmd">命令字</param>
        /// <param name="subCmd">子命令字,两个字节</param>
        /// <param name="req">请求的报文</param>
        /// <param name="rsp">响应的类型</param>
        /// <param name="sendRetryTimes">发送次数，异常或成功返回发送次数，0为一直重试</param>
        /// <param name="receiveRetryTimes">接收超时重试次数，Timeout和Retry时重试</param>
        /// <param name="receiveRetryInterval">接收超时重试间隔，重试间隔小于通信超时</param>
        /// <returns>成功或不成功，发送异常退出</returns>
        public virtual bool SendData<TReq, TRsp>(byte cmd, byte[] subCmd, TReq req, out TRsp rsp, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval)
        {
            // Same single-reply exchange as the basic form, but on the extended frame that adds
            // ProtocolType and the two-byte sub-command.
            try
            {
                rsp = default(TRsp);
                // Typed as byte[] rather than dynamic here, so the byte[] case needs the as cast
                // below.
                byte[] reqConvert;
                if (typeof(TReq) == typeof(byte))
                {
                    reqConvert = new byte[] { (byte)(dynamic)req };
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    reqConvert = req as byte[];
                }
                else
                {
                    reqConvert = req == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
                }
                // The length counts the payload plus 3 bytes, matching the one-byte ProtocolType
                // and the two-byte subCmd; a 10-byte payload gives CalculateLength(13, 2), and no
                // payload gives {0, 3}.
                var sendFrame = new BasicFrameEx
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    DataLength = reqConvert == null ? new byte[] { 0, 3 } : CommunicationHelper.CalculateLength(reqConvert.Length + 3, 2),
                    ProtocolType = new byte[] { 1 },
                    SubCMD = subCmd,
                    Data = reqConvert,
                };
                // SubCMD is copied into the template too, so the reply template carries the same
                // sub-command as the request.
                var receiveFrame = new BasicFrameEx
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    ProtocolType = new byte[] { 1 },
                    SubCMD = subCmd,
                };
                if (!FrameHandler.SendWaitFrame(sendFrame, receiveFrame, out BasicFrameEx frameReceive, sendRetryTimes, receiveRetryTimes, receiveRetryInterval) || frameReceive == null)
                {
                    return false;
                }
                if (frameReceive.Data == null)
                {
                    rsp = default(TRsp);
                }
                else if (typeof(TRsp) == typeof(byte[]))
                {
                    rsp = (TRsp)frameReceive.Data.Clone();
                }
                else
                {
                    rsp = JsonConvert.DeserializeObject<TRsp>(CommunicationHelper.ConvertByteToString(frameReceive.Data));
                }
                // Unlike the basic form, a null result counts as failure; for a value-type TRsp,
                // rsp is never null, so a reply with no Data still returns true with rsp set to
                // default, for example 0 for int.
                return rsp != null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Multi-frame variant on the extended frame; its length and template rules are the same as
        /// in the single-reply extended form, and its handler rules are the same as in the basic
        /// multi-frame form.
        /// </summary>
        public virtual bool SendData<TReq, TRsp>(byte cmd, byte[] subCmd, TReq req, Func<TRsp, ReceiveControl> handler, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval)
        {
            try
            {
                dynamic reqConvert = null;
                if (typeof(TReq) == typeof(byte))
                {
                    reqConvert = new byte[] { (byte)(dynamic)req };
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    reqConvert = req;
                }
                else
                {
                    // JSON payloads are UTF-8 encoded, and the peer's replies are decoded back
                    // through ConvertByteToString before deserializing.
                    reqConvert = req == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
                }
                var sendFrame = new BasicFrameEx
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    DataLength = reqConvert == null ? new byte[] { 0, 3 } : CommunicationHelper.CalculateLength(reqConvert.Length + 3, 2),
                    ProtocolType = new byte[] { 1 },
                    SubCMD = subCmd,
                    Data = reqConvert,
                };
                var receiveFrame = new BasicFrameEx
                {
                    Header = Header,
                    Version = Version,
                    CMD = new byte[] { cmd },
                    ProtocolType = new byte[] { 1 },
                    SubCMD = subCmd,
                };
                #region 多帧通信

                if (!FrameHandler.SendWaitMultiFrame(sendFrame, receiveFrame, (frameReceive) =>
                {
                    // As in the basic multi-frame form, a null frame asks FrameHandler to retry
                    // without calling the handler.
                    if (frameReceive == null)
                    {
                        return ReceiveControl.RetryContinue;
                    }

                    if (handler == null)
                    {
                        return ReceiveControl.Continue;
                    }
                    dynamic rspConvert = null;
                    if (frameReceive.Data == null)
                    {
                        rspConvert = default(TRsp);
                    }
                    else if (typeof(TRsp) == typeof(byte[]))
                    {
                        rspConvert = (TRsp)frameReceive.Data.Clone();
                    }
                    else
                    {
                        rspConvert = JsonConvert.DeserializeObject<TRsp>(CommunicationHelper.ConvertByteToString(frameReceive.Data));
                    }
                    // Whatever the handler returns, including a stop value, decides whether
                    // FrameHandler keeps receiving for this request.
                    return handler(rspConvert);
                }, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
                {
                    return false;
                }

                #endregion 多帧通信

                // Reaching here means FrameHandler finished the multi-frame exchange; any decoded
                // data has already been delivered through handler.
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion 通信帧接口
    }
}
