/*
 * Sends numbered commands to a module through the inherited SendData and returns its success flag,
 * with the reply decoded into a typed response or kept as raw bytes. Each method fixes a command
 * number, an optional two-byte sub-code, a request object and default retry counts and intervals.
 * SwitchTestMode infers the module's protocol from the shape of its reply and stores it in
 * m_Protocol. ModuleReset and LinuxModuleReset accept either a one-byte status or a text reply.
 * The general-config methods all share command 28, and the Linux variants use their own command
 * numbers.
 */
using System;
using Newtonsoft.Json;
using System.Text;
using Calrebex.IndependentAuthorize.ComServer.Base;
using Calrebex.IndependentAuthorize.ComServer.Model.Common;
using Calrebex.IndependentAuthorize.ComServer.Model.WiFi;

namespace Calrebex.IndependentAuthorize.ComServer.WiFi
{
    //WiFi协议模式
    public class CalrebexWiFiComServer : ComServerBase
    {
        public readonly int MAX_PARTITION_PACKAGE_SIZE = 200;//分区写数据包体的最大大小

        public string m_errorCode { get; private set; }    //模块返回的错误码
        /// <summary>
        /// In this class it is assigned only by SwitchTestMode, and only to WiFi, Android or Linux.
        /// </summary>
        public WiFiProtocolType m_Protocol { get; private set; }    //WiFi协议的WiFi/Android/Linux/Telink
        public bool m_isESP1MChip { get; private set; }    //E007-WiFi芯片是否是ESP1M芯片集成

        //Test
        public virtual bool SwitchTestMode(out EnterTestModeRsp enterTestModeRsp, int sendRetryTimes = 200, int receiveRetryTimes = 5, int receiveRetryInterval = 10)
        {
            enterTestModeRsp = new EnterTestModeRsp();
            byte[] result_TestModeRsp;
            // Command 0 is sent with no request body, and the reply is kept as raw bytes so that
            // its length can decide the protocol.
            if (!SendData<BaseReq, byte[]>(0, null, out result_TestModeRsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
                return false;
            // An empty reply counts as failure and leaves m_Protocol unchanged.
            if (result_TestModeRsp == null || result_TestModeRsp.Length == 0)
                return false;

            // Replies of 1 to 4 bytes are read as binary WiFi protocol, and 5 or more bytes as
            // UTF-8 JSON. For example, a 2-byte reply goes to ParseData, a 1-byte reply only sets
            // wifiProtocolVer, and a 3- or 4-byte reply sets WiFi but leaves the response at its
            // defaults.
            if (result_TestModeRsp.Length < 5)
            {
                //WiFi协议
                m_Protocol = WiFiProtocolType.WiFi;
                if (result_TestModeRsp.Length == 2)
                {
                    enterTestModeRsp.ParseData(result_TestModeRsp);
                }
                else if (result_TestModeRsp.Length == 1)
                {
                    enterTestModeRsp.wifiProtocolVer = result_TestModeRsp[0];
                }
            }
            else
            {
                //Android/Linux/Telink协议
                string rspStr = Encoding.UTF8.GetString(result_TestModeRsp);
                // This replaces the object created at the top of the method. Malformed JSON makes
                // Json.NET throw. If the text deserializes to null, the ?. check falls through to
                // the Linux branch, and the caller gets a null response with a true return.
                enterTestModeRsp = JsonConvert.DeserializeObject<EnterTestModeRsp>(rspStr);
                // The match is exact and case-sensitive, so a deviceType of "Android" is treated
                // as Linux.
                if (enterTestModeRsp?.deviceType == "android")
                {
                    m_Protocol = WiFiProtocolType.Android;
                }
                else
                {
                    // Every JSON reply whose deviceType is not exactly "android" is recorded as
                    // Linux.
                    m_Protocol = WiFiProtocolType.Linux;
                }
            }

            return true;
        }


        //Mac
        public virtual bool ReadMac(out ReadMACRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 30, int receiveRetryInterval = 100)
        {
            // Reading the MAC uses command 9, while writing it (WriteMAC) uses command 1.
            return SendData<BaseReq, ReadMACRsp>(9, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        public virtual bool WriteMAC(WriteMACReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 30, int receiveRetryInterval = 100)
        {
            return SendData(1, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }


        //产测配置信息  //byte[] / ConfigInfoReqAndRsp
        public virtual bool SetConfigInfo(byte[] req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 30, int receiveRetryInterval = 100)
        {
            // Both SetConfigInfo overloads send command 7. This one binds when the argument is
            // statically a byte array.
            return SendData(7, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        public virtual bool SetConfigInfo(dynamic req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 30, int receiveRetryInterval = 100)
        {
            // Because req is dynamic, the SendData overload is chosen at run time from the
            // object's actual type, so a dynamic holding a byte array still reaches the byte-array
            // path.
            return SendData(7, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        public virtual bool GetConfigInfo(out ConfigInfoReqAndRsp req, int sendRetryTimes = 1, int receiveRetryTimes = 30, int receiveRetryInterval = 100)
        {
            // Command 8 has no request body. The out parameter named req actually carries the
            // module's reply.
            return SendData<BaseReq, ConfigInfoReqAndRsp>(8, null, out req, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }


        //写入SN
        public virtual bool WriteSN(WriteSNReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Command 240 takes a two-byte sub-code. Writing uses 0x00 0x0f, and ReadSN uses 0x00
            // 0x10 under the same command.
            return SendData(240, new byte[] { 0x00, 0x0f }, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        //读取SN
        public virtual bool ReadSN(out ReadSNRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            return SendData<BaseReq, ReadSNRsp>(240, new byte[] { 0x00, 0x10 }, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool ModuleReset(int sendRetryTimes = 1, int receiveRetryTimes = 15, int receiveRetryInterval = 100)
        {
            // Reset is command 10. The reply is taken as raw bytes because its form varies by
            // protocol.
            var isSuccess = SendData<BaseReq, byte[]>(10, null, out var result, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
            if (isSuccess && result != null)
            {
                //只有Wi-Fi协议，返回的是byte[]
                //安卓协议会返回特定消息，转成byte[]
                if (result.Length == 1)
                {
                    // For a one-byte reply, only 0x00 means success, and any other single byte
                    // falls through to return false.
                    if (isSuccess && result[0] == 0x00)
                    {
                        return true;
                    }
                }
                else
                {
                    // Longer replies are read as text with NUL characters and surrounding
                    // whitespace removed. Any case-insensitive "true" counts as success, so
                    // "{\"success\":TRUE}\0\0" returns true.
                    var rspStr = Encoding.UTF8.GetString(result).Replace("\0", "").Trim();
                    return rspStr.ToLower().Contains("true");
                }
            }
            return false;
        }


        //选择加密芯片应用
        public virtual bool SelectEncryptChipApp(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // The encryption-chip calls use commands 21 (select application), 22 (initialise) and
            // 23 (downlink authentication), each with a 3 × 300 default receive window.
            return SendData<BaseReq, BaseRsp>(21, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        //加密芯片初始化
        public virtual bool EncryptChipInit(out EncryptChipInitRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            return SendData<BaseReq, EncryptChipInitRsp>(22, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        //加密芯片下行认证
        public virtual bool EncryptChipDownLinkAuth(EncryptChipDownLinkAuthReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            return SendData<EncryptChipDownLinkAuthReq, BaseRsp>(23, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }


        #region 通用配置区

        //支持跨协议

        /// <summary>
        /// 一次性写通用配置区
        /// </summary>
        public virtual bool GeneralConfigWriteOnce(GeneralConfigWriteOnceReq req, out GeneralConfigWriteOnceRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            // Every general-config method sends command 28 with the same argument shape. Only the
            // request and response types distinguish one-shot write, partition start, data,
            // finish, read and CRC read.
            return SendData(28, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 分区写通用配置区-开始写
        /// </summary>
        public virtual bool GeneralConfigWritePartitionStart(GeneralConfigPartitionStartReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            return SendData(28, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 分区写通用配置区-数据写
        /// </summary>
        public virtual bool GeneralConfigWritePartitionData(GeneralConfigPartitionDataReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            return SendData(28, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 分区写通用配区-写完成
        /// </summary>
        public virtual bool GeneralConfigWritePartitionFinish(GeneralConfigPartitionFinishReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int receiveRetryInterval = 300)
        {
            // Finishing a partition write allows 10 receive retries instead of 5, at the same 300
            // interval, giving the module more time to reply.
            return SendData(28, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 一次性读通用配置区
        /// </summary>
        public virtual bool GeneralConfigReadOnce(GeneralConfigReadOnceReq req, out GeneralConfigReadOnceRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            return SendData(28, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 读取配置CRC32校验值
        /// </summary>
        public virtual bool GeneralConfigReadCRC32(GeneralConfigReadCRC32Req req, out GeneralConfigReadCRC32Rsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            return SendData(28, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        #endregion


        #region Linux协议
        //Mac
        public virtual bool LinuxReadMac(out LinuxReadMACRsp rsp, int sendRetryTimes = 2, int receiveRetryTimes = 60, int receiveRetryInterval = 100)
        {
            // Linux MAC reading uses command 6, with two send attempts and up to 60 receive
            // retries at 100 by default.
            return SendData<BaseReq, LinuxReadMACRsp>(6, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        public virtual bool LinuxWriteMAC(LinuxWriteMACReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 60, int receiveRetryInterval = 100)
        {
            // Linux MAC writing uses command 5, unlike the WiFi write, which uses command 1.
            return SendData(5, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool LinuxModuleReset(int sendRetryTimes = 1, int receiveRetryTimes = 60, int receiveRetryInterval = 100)
        {
            // This uses the same command 10 and the same reply decoding as ModuleReset, but the
            // default receive window is 60 retries instead of 15. The sample reply shown below
            // contains "true" once lower-cased, so it returns true.
            var isSuccess = SendData<BaseReq, byte[]>(10, null, out var result, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
            if (isSuccess && result != null)
            {
                //只有Linux协议返回
                //{"p":"dis","t":1607391674,"s":1,"data":{"success":true},"h":"0","v":"2.0"}
                if (result.Length == 1)
                {
                    if (isSuccess && result[0] == 0x00)
                    {
                        return true;
                    }
                }
                else
                {
                    var rspStr = Encoding.UTF8.GetString(result).Replace("\0", "").Trim();
                    return rspStr.ToLower().Contains("true");
                }
            }
            return false;
        }

        //产测配置信息 //byte[]/ ConfigInfoReqAndRspLinux
        public virtual bool LinuxSetConfigInfo(dynamic req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 60, int receiveRetryInterval = 100)
        {
            // Linux config writes use command 3. The dynamic request picks the SendData overload
            // at run time, as in SetConfigInfo.
            return SendData(3, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        public virtual bool LinuxGetConfigInfo(out ConfigInfoReqAndRsp req, int sendRetryTimes = 1, int receiveRetryTimes = 60, int receiveRetryInterval = 100)
        {
            // Linux config reads use command 4 and decode into the same ConfigInfoReqAndRsp type
            // as GetConfigInfo.
            return SendData<BaseReq, ConfigInfoReqAndRsp>(4, null, out req, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        #endregion
    }
}
