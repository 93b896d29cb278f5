/*
 * Implements the WiFi/NB module production-test commands on top of ComServerBase, one method per
 * command. Almost every method is a single SendData call passed through Receive. A true return
 * therefore means a reply arrived, and the module's verdict is read from rsp.Ret. SwitchTestMode,
 * ModuleReset and GetCountryCodeV2 handle raw bytes themselves. NB_PSMTest streams several replies
 * to a callback, and the FFS methods use the extended frame with a sub-command. Each command has
 * its own default retry count and interval, which together bound how long it waits for the module.
 */
using System;
using System.Text;
using BleFunctionTestReq = Calrebex.Module.ProtocolServer.BleCom.BleFunctionTestReq;
using BleFunctionTestRsp = Calrebex.Module.ProtocolServer.BleCom.BleFunctionTestRsp;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// WiFi/NB 模组产测协议（指令码见 ModuleCommand）。
    /// 每个方法发送指令帧并解析应答：在重试次数内没有应答返回 false，否则返回 true，模组的判定在应答的 Ret 中。
    /// </summary>
    public partial class WiFiComServer : ComServerBase
    {
        #region 进入产测/固件信息

        /// <summary>
        /// 进入产测：应答为协议版本（与标志位）字节；空应答时 ProtocolVersion 为 0
        /// </summary>
        public virtual bool SwitchTestMode(out EnterTestModeRsp rsp, int receiveRetryTimes = 6, int retryInterval = 10)
        {
            // Created before sending, so rsp is never null, even when the method returns false.
            rsp = new EnterTestModeRsp();
            // Asks for the raw bytes, because this reply is a version byte plus a flag byte rather
            // than JSON.
            if (!SendData<byte[], byte[]>(ModuleCommand.SwitchTestMode, null, out byte[] data, receiveRetryTimes, retryInterval))
            {
                return false;
            }
            // ParseData reads data[0] unguarded, so an empty or null reply must skip it; rsp then
            // keeps version 0 and all flags false.
            if (data != null && data.Length > 0)
            {
                rsp.ParseData(data);
            }
            return true;
        }

        public virtual bool FirmwareFingerprint(out GetMasterFirmwareFingerRsp rsp, int receiveRetryTimes = 15, int retryInterval = 100)
        {
            // Receive replaces a null rsp with a new object only when a reply arrived; on false
            // rsp stays null.
            return Receive(SendData<byte[], GetMasterFirmwareFingerRsp>(ModuleCommand.FirmwareFingerprint, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool GetMacAndMuid(out GetMacAndMuidRsp rsp, int receiveRetryTimes = 40, int retryInterval = 50)
        {
            return Receive(SendData<byte[], GetMacAndMuidRsp>(ModuleCommand.GetMacAndMuid, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool SetMasterMac(SetMasterMacReq req, out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            // Uses the SetMac command code; the MAC goes out as JSON under the key "mac".
            return Receive(SendData(ModuleCommand.SetMac, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        #endregion

        #region 功能测试

        public virtual bool TestGpio(out BaseRsp rsp, int receiveRetryTimes = 30, int retryInterval = 100)
        {
            // The request type is byte, so ConvertRequest sends the single data byte 0x00 instead
            // of JSON.
            return Receive(SendData(ModuleCommand.TestGpio, (byte)0x00, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool NewTestGpio(SequenceInfoReq req, out SequenceInfoRsp rsp, int receiveRetryTimes = 30, int retryInterval = 100)
        {
            // Uses the same command as TestGpio but sends the pin groups as JSON, so the payload
            // format is what tells the two apart.
            return Receive(SendData(ModuleCommand.TestGpio, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool WifiFunctionTest(WifiFunctionTestReq req, out WifiFunctionTestRsp rsp, int receiveRetryTimes = 40, int retryInterval = 100)
        {
            return Receive(SendData(ModuleCommand.WifiFunctionTest, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool BleRssiTest(BleFunctionTestReq req, out BleFunctionTestRsp rsp, int receiveRetryTimes = 400, int retryInterval = 10)
        {
            // By default it waits up to 400 attempts 10 ms apart, several seconds in all, while
            // the module measures.
            return Receive(SendData(ModuleCommand.BleRssiTest, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool GetCheckRf(out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            return Receive(SendData<byte[], BaseRsp>(ModuleCommand.GetCheckRf, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool BoolTest(BoolTestReq req, out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            return Receive(SendData(ModuleCommand.BoolTest, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool NB_GetCheckRf(out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            return Receive(SendData<byte[], BaseRsp>(ModuleCommand.NbGetCheckRf, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool NB_SIMCardDetection(out BaseRsp rsp, int receiveRetryTimes = 5, int retryInterval = 600)
        {
            return Receive(SendData<byte[], BaseRsp>(ModuleCommand.NbSimCardDetection, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        /// <summary>
        /// PSM测试：模组先后上报多帧，handler 决定是否继续接收
        /// </summary>
        public virtual bool NB_PSMTest(Func<PSMTestRsp, ReceiveControl> handler, int receiveRetryTimes = 20, int retryInterval = 500)
        {
            // Does not go through Receive. The result comes straight from FrameHandler, and the
            // handler's ReceiveControl return decides whether more frames are awaited; a null
            // handler stops after the first reply.
            return SendData<byte[], PSMTestRsp>(ModuleCommand.NbPsmTest, null, handler, receiveRetryTimes, retryInterval);
        }

        public virtual bool NB_RssiTest(out NBRssiRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            return Receive(SendData<byte[], NBRssiRsp>(ModuleCommand.NbRssiTest, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        #endregion

        #region 配置信息

        public virtual bool SetConfigInfo(dynamic req, out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            // The dynamic argument is cast to object, so TReq is object and the request always
            // goes through JSON serialization, even if it is a byte array at run time.
            return Receive(SendData<object, BaseRsp>(ModuleCommand.SetConfigInfo, (object)req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool GetConfigInfo(out ConfigInfoReqAndRsp rsp, int receiveRetryTimes = 60, int retryInterval = 50)
        {
            return Receive(SendData<byte[], ConfigInfoReqAndRsp>(ModuleCommand.GetConfigInfo, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool SetCkeyValue(SetCkeyValueReq req, out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            return Receive(SendData(ModuleCommand.SetCkeyValue, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool GetCkeyValue(out GetCkeyValueRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            return Receive(SendData<byte[], GetCkeyValueRsp>(ModuleCommand.GetCkeyValue, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool SetCurrencyConfigInfo(SetCurrencyConfigInfoReq req, out SetCurrencyConfigInfoRsp rsp, int receiveRetryTimes = 20, int retryInterval = 200)
        {
            // Write and read share the CurrencyConfig command code; only the Type value in the
            // request separates them.
            return Receive(SendData(ModuleCommand.CurrencyConfig, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool GetCurrencyConfigInfo(GetCurrencyConfigInfoReq req, out GetCurrencyConfigInfoRsp rsp, int receiveRetryTimes = 20, int retryInterval = 200)
        {
            return Receive(SendData(ModuleCommand.CurrencyConfig, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool SetCountryCode(SetCountryCodeReq req, out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            return Receive(SendData(ModuleCommand.SetCountryCode, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool GetCountryCode(out GetCountryCodeRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            return Receive(SendData<byte[], GetCountryCodeRsp>(ModuleCommand.GetCountryCode, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        /// <summary>
        /// 国家码V2：功率参数文件原样下发
        /// </summary>
        public virtual bool SetCountryCodeV2(byte[] req, out BaseRsp rsp, int receiveRetryTimes = 10, int retryInterval = 300)
        {
            // The byte array is sent as the frame payload without JSON wrapping.
            return Receive(SendData(ModuleCommand.SetCountryCodeV2, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        /// <summary>
        /// 国家码V2：读回模组保存的原始字节
        /// </summary>
        public virtual bool GetCountryCodeV2(out byte[] rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            // Not passed through Receive. A reply with no payload returns true with rsp null, and
            // a non-empty reply is a copy of the received bytes.
            return SendData<byte[], byte[]>(ModuleCommand.GetCountryCodeV2, null, out rsp, receiveRetryTimes, retryInterval);
        }

        public virtual bool SetHomekitAtoken(SetHomekitAtokenReq req, out BaseRsp rsp, int receiveRetryTimes = 5, int retryInterval = 2000)
        {
            return Receive(SendData(ModuleCommand.SetHomekitAtoken, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool GetHomekitAtoken(out GetHomekitAtokenRsp rsp, int receiveRetryTimes = 5, int retryInterval = 2000)
        {
            return Receive(SendData<byte[], GetHomekitAtokenRsp>(ModuleCommand.GetHomekitAtoken, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        /// <summary>
        /// 复位：应答1字节0x00，或含 true 的文本
        /// </summary>
        public virtual bool ModuleReset(int receiveRetryTimes = 3, int retryInterval = 300)
        {
            // Fails on no reply and on an empty payload alike.
            if (!SendData<byte[], byte[]>(ModuleCommand.ModuleReset, null, out byte[] data, receiveRetryTimes, retryInterval) || data == null || data.Length == 0)
            {
                return false;
            }
            // A 1-byte reply is read as a status code: 0x00 gives true, any other byte gives
            // false.
            if (data.Length == 1)
            {
                return data[0] == 0x00;
            }
            // Longer replies are read as text. NUL bytes are removed and the text is lower-cased,
            // so "TRUE\0" or {"ret":true} gives true, and any text without "true" gives false.
            return Encoding.UTF8.GetString(data).Replace("\0", "").ToLower().Contains("true");
        }

        #endregion

        #region 配置文件传输

        /// <summary>
        /// 开始传输：整个文件的CRC32与长度
        /// </summary>
        public virtual bool DownloadFile(DownloadOrCheckFile req, out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            return Receive(SendData(ModuleCommand.DownloadFile, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool DownloadFile2(DownloadOrCheckFile2 req, out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            // Sends the same command and the same JSON as DownloadFile, because
            // DownloadOrCheckFile2 adds no members.
            return Receive(SendData(ModuleCommand.DownloadFile, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        /// <summary>
        /// 数据包（原始字节）
        /// </summary>
        public virtual bool ParametricFileTransfer(byte[] req, out BaseRsp rsp, int receiveRetryTimes = 500, int retryInterval = 20)
        {
            // Defaults allow up to 500 attempts 20 ms apart per packet, and the bytes go out
            // unencoded.
            return Receive(SendData(ModuleCommand.ParametricFileTransfer, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        /// <summary>
        /// 结束并校验：模组比对收到的数据的CRC32与长度
        /// </summary>
        public virtual bool EndOrCheckFile(DownloadOrCheckFile req, out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            return Receive(SendData(ModuleCommand.EndOrCheckFile, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        #endregion

        #region 亚马逊FFS（扩展帧）

        public virtual bool StartWritingFFSInfo(StartWritingFFSInfoReq req, out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            // Uses the extended-frame overload directly, without Receive. A reply with no data or
            // a JSON null therefore returns false with rsp null.
            return SendData(ModuleCommand.Extended, ModuleCommand.FFSStart, req, out rsp, receiveRetryTimes, retryInterval);
        }

        public virtual bool EndWritingFFSInfo(EndWritingFFSInfo req, out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            return SendData(ModuleCommand.Extended, ModuleCommand.FFSEnd, req, out rsp, receiveRetryTimes, retryInterval);
        }

        public virtual bool CheckCRCFFSInfo(out CRCFFSInfo rsp, int receiveRetryTimes = 70, int retryInterval = 90)
        {
            // The sub-command alone identifies the request, so the payload is empty; the reply
            // must parse into a non-null CRCFFSInfo for a true result.
            return SendData<byte[], CRCFFSInfo>(ModuleCommand.Extended, ModuleCommand.FFSCheckCRC, null, out rsp, receiveRetryTimes, retryInterval);
        }

        #endregion

        #region 通用配置区

        public virtual bool GeneralConfigWriteOnce(GeneralConfigWriteOnceReq req, out GeneralConfigWriteOnceRsp rsp, int receiveRetryTimes = 5, int retryInterval = 300)
        {
            // All four general-config methods send the same command; the module tells them apart
            // by the fixed type value of each request class.
            return Receive(SendData(ModuleCommand.GeneralConfig, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool GeneralConfigWritePartitionStart(GeneralConfigPartitionStartReq req, out BaseRsp rsp, int receiveRetryTimes = 5, int retryInterval = 300)
        {
            return Receive(SendData(ModuleCommand.GeneralConfig, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool GeneralConfigWritePartitionData(GeneralConfigPartitionDataReq req, out BaseRsp rsp, int receiveRetryTimes = 5, int retryInterval = 300)
        {
            return Receive(SendData(ModuleCommand.GeneralConfig, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool GeneralConfigWritePartitionFinish(GeneralConfigPartitionFinishReq req, out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 300)
        {
            // The finish step allows 50 receive attempts against 5 for the others, since the
            // module checks the partition's crc32 before replying.
            return Receive(SendData(ModuleCommand.GeneralConfig, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        #endregion

        /// <summary>
        /// 有应答但无数据时给出空应答对象（Ret 为 false），调用方可直接读取判定
        /// </summary>
        internal static bool Receive<TRsp>(bool received, ref TRsp rsp) where TRsp : class, new()
        {
            // Only when a reply arrived but its payload was empty or null JSON. The new object has
            // its default values, so BaseRsp.Ret is false.
            if (received && rsp == null)
            {
                rsp = new TRsp();
            }
            // Returns only whether a reply arrived, never the module's verdict; when it is false,
            // rsp is left as SendData set it, normally null.
            return received;
        }
    }
}
