/*
 * Turns typed requests into protocol frames, sends them through FrameHandler and turns the replies
 * back into typed values. Each public SendData builds two frames. The first is sent and carries
 * header, version, command, length and payload. The second holds only the identifying fields, and
 * FrameHandler uses it to match a reply. Requests pass through ConvertRequest and replies through
 * ConvertResponse, so single bytes, raw byte arrays and JSON objects share one path. Every
 * exchange ends in Output, which logs both frames when logoutput is on.
 */
using System;
using System.Text;
using Calrebex.Model;
using Calrebex.Util;
using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer
{
    /// <summary>
    /// 指令交付服务器抽象类：把请求装成 BasicFrame/BasicFrameEx 发送一次，等待同帧头、版本、命令（和子命令）的回复。
    /// 请求为 byte 时发一个字节，byte[] 原样发送，其他类型发 UTF-8 JSON，null 不带数据；
    /// 回复转成 byte[]（复制）或按 JSON 解析。
    /// </summary>
    public abstract class ComServerBase : CommunicationServer
    {
        #region Methods - Public

        /// <summary>
        /// 发送并等待一个回复；没有回复返回 false，回复不带数据时 rsp 为默认值并返回 true
        /// </summary>
        public virtual bool SendData<TReq, TRsp>(byte cmd, TReq req, out TRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            // Set before sending so that every false return leaves the caller with default(TRsp),
            // which is null for reference types.
            rsp = default(TRsp);
            BasicFrame frameSend = NewFrame(cmd, ConvertRequest(req), out BasicFrame frameSendBack);
            BasicFrame frameReceive;
            // The out frame can be null even when result is true, so both are checked below before
            // the payload is read.
            bool result = FrameHandler.SendWaitFrame(frameSend, frameSendBack, out frameReceive, 1, receiveRetryTimes, retryInterval);
            // Runs before the result check, so the sent frame is logged even when no reply came;
            // Output skips the receive line when frameReceive is null.
            Output(frameSend, frameReceive);
            if (!result || frameReceive == null)
            {
                return false;
            }
            // A reply whose Data is null gives default(TRsp) and still returns true. Malformed
            // JSON throws from Json.NET and is not caught here.
            rsp = ConvertResponse<TRsp>(frameReceive.Data);
            return true;
        }

        /// <summary>
        /// 发送并把每个回复交给 handler，由其返回值决定是否继续接收
        /// </summary>
        public virtual bool SendData<TReq, TRsp>(byte cmd, TReq req, Func<TRsp, ReceiveControl> handler, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            BasicFrame frameSend = NewFrame(cmd, ConvertRequest(req), out BasicFrame frameSendBack);
            return FrameHandler.SendWaitMultiFrame(frameSend, frameSendBack, frameReceive =>
            {
                // Called once per received frame, so with logging on the same sent frame is
                // written again before each reply.
                Output(frameSend, frameReceive);
                // With no handler, the first matching reply ends reception and its payload is not
                // converted at all.
                if (handler == null)
                {
                    return ReceiveControl.END;
                }
                return handler(ConvertResponse<TRsp>(frameReceive.Data));
            }, 1, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 扩展帧：带协议类型 01 和子命令；回复不带数据或解析为 null 时返回 false
        /// </summary>
        public virtual bool SendData<TReq, TRsp>(byte cmd, byte[] subCmd, TReq req, out TRsp rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            rsp = default(TRsp);
            byte[] data = ConvertRequest(req);
            // DataLength counts 3 bytes beyond the payload: 1 byte of ProtocolType plus the 2-byte
            // sub-command, as in the FFS constants. A 10-byte JSON payload gives
            // CalculateLength(13, 2), and a null payload uses the fixed bytes {0, 3}.
            BasicFrameEx frameSend = new BasicFrameEx
            {
                Header = Header,
                Version = Version,
                CMD = new byte[] { cmd },
                DataLength = data == null ? new byte[] { 0, 0x3 } : CommunicationHelper.CalculateLength(data.Length + 3, 2),
                ProtocolType = new byte[] { 0x1 },
                SubCMD = subCmd,
                Data = data
            };
            // Carries no length or data, only the fields a reply must repeat, so replies to
            // another sub-command are not taken as this one's.
            BasicFrameEx frameSendBack = new BasicFrameEx
            {
                Header = Header,
                Version = Version,
                CMD = new byte[] { cmd },
                ProtocolType = new byte[] { 0x1 },
                SubCMD = subCmd
            };
            BasicFrameEx frameReceive;
            bool result = FrameHandler.SendWaitFrame(frameSend, frameSendBack, out frameReceive, 1, receiveRetryTimes, retryInterval);
            Output(frameSend, frameReceive);
            if (!result || frameReceive == null)
            {
                return false;
            }
            rsp = ConvertResponse<TRsp>(frameReceive.Data);
            // Unlike the basic-frame overload, an empty payload or a JSON null gives false here,
            // and rsp stays null.
            return rsp != null;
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

        /// <summary>
        /// 为 true 时把收发的帧写入日志（CalrebexLogHelper）
        /// </summary>
        public bool logoutput { get; set; }

        #endregion

        #region Methods - Private

        /// <summary>
        /// 待发的基础帧，以及用来匹配回复的同帧头、版本、命令的帧
        /// </summary>
        private BasicFrame NewFrame(byte cmd, byte[] data, out BasicFrame frameSendBack)
        {
            // The match frame for a basic reply carries only header, version and command, so any
            // reply with the same command byte is accepted whatever its payload.
            frameSendBack = new BasicFrame { Header = Header, Version = Version, CMD = new byte[] { cmd } };
            return new BasicFrame
            {
                Header = Header,
                Version = Version,
                CMD = new byte[] { cmd },
                DataLength = data == null ? new byte[2] : CommunicationHelper.CalculateLength(data.Length, 2),
                Data = data
            };
        }

        /// <summary>
        /// The checks compare the generic type argument, not the runtime value. A byte array passed
        /// with TReq as object therefore falls through to JSON serialization.
        /// </summary>
        private static byte[] ConvertRequest<TReq>(TReq req)
        {
            if (typeof(TReq) == typeof(byte))
            {
                return new byte[] { (byte)(object)req };
            }
            if (typeof(TReq) == typeof(byte[]))
            {
                // Returns the caller's array itself, so the frame refers to it during the
                // exchange.
                return req as byte[];
            }
            // A null object sends no data; everything else goes out as the UTF-8 text of its
            // Json.NET serialization.
            return req == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
        }

        private static TRsp ConvertResponse<TRsp>(byte[] data)
        {
            if (data == null)
            {
                return default(TRsp);
            }
            if (typeof(TRsp) == typeof(byte[]))
            {
                // Clone gives the caller its own array, so it shares nothing with the received
                // frame's Data.
                return (TRsp)data.Clone();
            }
            return JsonConvert.DeserializeObject<TRsp>(CommunicationHelper.ConvertByteToString(data));
        }

        private void Output<TFrame>(TFrame send, TFrame receive)
        {
            if (!logoutput)
            {
                return;
            }
            CalrebexLogHelper.Write("Send->:" + CommunicationHelper.ConvertByteToHexString(CommunicationHelper.FrameToBytes(send), -1, " "));
            if (receive != null)
            {
                CalrebexLogHelper.Write("recv->:" + CommunicationHelper.ConvertByteToHexString(CommunicationHelper.FrameToBytes(receive), -1, " "));
            }
        }

        #endregion
    }
}
