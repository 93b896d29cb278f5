/*
 * Implements each BLE production-test command as a single exchange. Every method passes its
 * command code, payload and retry settings to SendData, then passes SendData's result and the
 * typed response to WiFiComServer.Receive and returns what Receive returns. Commands without a
 * payload pass null and name both generic types, because null gives C# nothing to infer the
 * payload type from. ModuleReset alone reads the raw reply bytes itself. All methods are virtual,
 * so a subclass can change a single command.
 */
using System.Text;
using Calrebex.Module.ProtocolServer.WiFiCom;
using BaseRsp = Calrebex.Module.ProtocolServer.BleCom.BaseRsp;
using EnterTestModeRsp = Calrebex.Module.ProtocolServer.BleCom.EnterTestModeRsp;
using GetCountryCodeRsp = Calrebex.Module.ProtocolServer.BleCom.GetCountryCodeRsp;
using GetMasterFirmwareFingerRsp = Calrebex.Module.ProtocolServer.BleCom.GetMasterFirmwareFingerRsp;
using SetCountryCodeReq = Calrebex.Module.ProtocolServer.BleCom.SetCountryCodeReq;

namespace Calrebex.Module.ProtocolServer.BleCom
{
    /// <summary>
    /// BLE 模组产测协议（指令码见 ModuleCommand；帧头由调用方设置，如 Header[0] = 0x66）。
    /// 每个方法发送指令帧并解析应答：在重试次数内没有应答返回 false，否则返回 true，模组的判定在应答的 Ret 中。
    /// </summary>
    public partial class BleComServer : ComServerBase
    {
        public virtual bool SwitchTestMode(out EnterTestModeRsp rsp, int receiveRetryTimes = 2, int retryInterval = 40)
        {
            // The short defaults, 2 retries 40 ms apart, give up much sooner than the other
            // commands.
            return WiFiComServer.Receive(SendData<byte[], EnterTestModeRsp>(ModuleCommand.SwitchTestMode, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool GetMasterFirmwareFinger(out GetMasterFirmwareFingerRsp rsp, int receiveRetryTimes = 2, int retryInterval = 1500)
        {
            return WiFiComServer.Receive(SendData<byte[], GetMasterFirmwareFingerRsp>(ModuleCommand.FirmwareFingerprint, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool TestGpio(out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            // The payload is a single byte 0x00. NewTestGpio uses the same command with a sequence
            // request instead, so only the payload separates the two forms.
            return WiFiComServer.Receive(SendData(ModuleCommand.TestGpio, (byte)0x00, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool NewTestGpio(SequenceInfoReq req, out SequenceInfoRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            return WiFiComServer.Receive(SendData(ModuleCommand.TestGpio, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool BleFunctionTest(BleFunctionTestReq req, out BleFunctionTestRsp rsp, int receiveRetryTimes = 150, int retryInterval = 10)
        {
            // 150 retries 10 ms apart add up to the same 1500 as GetMasterFirmwareFinger's 2 ×
            // 1500, but in much finer steps.
            return WiFiComServer.Receive(SendData(ModuleCommand.BleRssiTest, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool GetDeviceId(out GetEquipmentIdRsp rsp, int receiveRetryTimes = 150, int retryInterval = 10)
        {
            return WiFiComServer.Receive(SendData<byte[], GetEquipmentIdRsp>(ModuleCommand.GetDeviceId, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool SetDeviceID(GetEquipmentIdReq req, out BaseRsp rsp, int receiveRetryTimes = 150, int retryInterval = 20)
        {
            return WiFiComServer.Receive(SendData(ModuleCommand.SetDeviceId, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool SetConfigInfo(dynamic req, out BaseRsp rsp, int receiveRetryTimes = 60, int retryInterval = 50)
        {
            // The cast to object makes the call bind at compile time with TSend = object. With a
            // dynamic argument, binding would happen at run time.
            return WiFiComServer.Receive(SendData<object, BaseRsp>(ModuleCommand.SetConfigInfo, (object)req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool GetConfigInfo(out GetConfigInfoRsp rsp, int receiveRetryTimes = 30, int retryInterval = 100)
        {
            return WiFiComServer.Receive(SendData<byte[], GetConfigInfoRsp>(ModuleCommand.GetConfigInfo, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool SetCountry(SetCountryCodeReq req, out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            return WiFiComServer.Receive(SendData(ModuleCommand.SetCountryCode, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool GetCountry(out GetCountryCodeRsp rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            return WiFiComServer.Receive(SendData<byte[], GetCountryCodeRsp>(ModuleCommand.GetCountryCode, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool SetCountryCodeV2(SetCountryCodeReqV2 req, out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 50)
        {
            return WiFiComServer.Receive(SendData(ModuleCommand.SetCountryCodeV2, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool GetCountryCodeV2(out GetCountryCodeRspV2 rsp, int receiveRetryTimes = 50, int retryInterval = 60)
        {
            return WiFiComServer.Receive(SendData<byte[], GetCountryCodeRspV2>(ModuleCommand.GetCountryCodeV2, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        /// <summary>
        /// 复位：应答1字节0x00，或含 true 的文本
        /// </summary>
        public virtual bool ModuleReset(out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 300)
        {
            // Created before sending, so the out parameter is set on every path and Ret stays
            // false when no reply comes.
            rsp = new BaseRsp();
            // A byte[] response type returns the raw reply undecoded.
            if (!SendData<byte[], byte[]>(ModuleCommand.ModuleReset, null, out byte[] data, receiveRetryTimes, retryInterval))
            {
                return false;
            }
            if (data != null && data.Length > 0)
            {
                // Example: [0x00] gives true and [0x01] gives false. A longer reply such as
                // {"ret":True} is lowercased and contains "true", so it gives true. An empty or
                // null reply leaves Ret false while the method still returns true.
                rsp.Ret = data.Length == 1 ? data[0] == 0x00 : Encoding.UTF8.GetString(data).ToLower().Contains("true");
            }
            return true;
        }

        /// <summary>
        /// 配置文件数据包：单包时为整个文件，分包时前2字节为包序号
        /// </summary>
        public virtual bool ParametricFileTransfer(byte[] req, out BaseRsp rsp, int receiveRetryTimes = 500, int retryInterval = 20)
        {
            // The payload is sent as raw bytes rather than a JSON model, with a large default of
            // 500 retries 20 ms apart.
            return WiFiComServer.Receive(SendData(ModuleCommand.BleParametricFileTransfer, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool StartSubcontract(StartSubcontractReq req, out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 50)
        {
            return WiFiComServer.Receive(SendData(ModuleCommand.StartSubcontract, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        /// <summary>
        /// 分包结束：模组比对收到的数据与启动时的包数和CRC32
        /// </summary>
        public virtual bool EndSubcontract(out BaseRsp rsp, int receiveRetryTimes = 50, int retryInterval = 50)
        {
            return WiFiComServer.Receive(SendData<byte[], BaseRsp>(ModuleCommand.EndSubcontract, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        /// <summary>
        /// HomeKit数据包（前2字节为包序号）
        /// </summary>
        public virtual bool SendHomekitDatas(byte[] req, out BaseRsp rsp, int receiveRetryTimes = 100, int retryInterval = 20)
        {
            // Raw byte payload, like ParametricFileTransfer, with 100 retries 20 ms apart by
            // default.
            return WiFiComServer.Receive(SendData(ModuleCommand.BleHomekitData, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool ReadHomekitDatas(out ReadHomekitRsp rsp, int receiveRetryTimes = 200, int retryInterval = 20)
        {
            // The reply is read into ReadHomekitRsp, whose properties are matched by their C#
            // names.
            return WiFiComServer.Receive(SendData<byte[], ReadHomekitRsp>(ModuleCommand.GetHomekitAtoken, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }
    }
}
