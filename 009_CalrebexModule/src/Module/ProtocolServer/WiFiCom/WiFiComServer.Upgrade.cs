/*
 * Adds to WiFiComServer a factory for a 115200-baud serial connection, plus commands for serial
 * firmware upgrade, encryption-chip authentication, switching to the RF test firmware and reading
 * authorization flags. Most methods send one command through the base SendData and pass the result
 * to Receive, so a reply with no payload still yields an empty response object. The
 * encryption-chip commands go through SendRetry, which repeats the whole send while no reply
 * arrives. Each method is an independent exchange; nothing here checks the order of the upgrade
 * steps.
 */
using Calrebex.Model;
using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// WiFi 模组：串口升级、加密芯片认证、射频固件切换、来料检测的授权标识读取（指令码见 ModuleCommand）
    /// </summary>
    public partial class WiFiComServer
    {
        /// <summary>
        /// 按串口名建一个 WiFi 模组通信对象（115200），端口未打开
        /// </summary>
        public static WiFiComServer Create(string portName)
        {
            // Only the port name and baud rate are set here; every other serial setting is
            // whatever ComPortParas and the builder provide.
            return new CommunicationServerBuilder().UseSerialPort(new ComPortParas { PortName = portName, BaudRate = 115200 }).Build<WiFiComServer>();
        }

        public virtual bool SwitchFirmware(out BaseRsp rsp, int receiveRetryTimes = 10, int retryInterval = 300)
        {
            // Sends no payload, and waits longer by default (10 receive attempts, 300 ms apart)
            // than the upgrade commands below.
            return Receive(SendData<byte[], BaseRsp>(ModuleCommand.SwitchFirmware, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        #region 串口升级

        public virtual bool UpgradeConfigParameter(UpgradeConfigParameterReq req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 300)
        {
            // The request goes out as JSON with keys baud, crc32 and size.
            return Receive(SendData(ModuleCommand.UpgradeConfigParameter, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool StartupUpgrade(out StartupUpgradeRsp rsp, int receiveRetryTimes = 3, int retryInterval = 300)
        {
            // Check rsp.PackSize for null before using it; null means the module gave no packet
            // size.
            return Receive(SendData<byte[], StartupUpgradeRsp>(ModuleCommand.StartupUpgrade, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        /// <summary>
        /// 一包固件数据（原始字节）
        /// </summary>
        public virtual bool Upgrade(byte[] req, out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 300)
        {
            // The packet bytes are sent as they are, not wrapped in JSON; the caller's array goes
            // into the frame directly.
            return Receive(SendData(ModuleCommand.Upgrade, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool EndUpgrade(out BaseRsp rsp, int receiveRetryTimes = 3, int retryInterval = 300)
        {
            return Receive(SendData<byte[], BaseRsp>(ModuleCommand.EndUpgrade, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        #endregion

        #region 加密芯片（发送次数、接收次数、间隔）

        public virtual bool SelectEncryptChipApp(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 3, int retryInterval = 300)
        {
            // Default sendRetryTimes of 1 means a single send, so retrying is off unless the
            // caller asks for it.
            return SendRetry<byte[], BaseRsp>(ModuleCommand.SelectEncryptChipApp, null, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool EncryptChipInit(out EncryptChipInitRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 3, int retryInterval = 300)
        {
            return SendRetry<byte[], EncryptChipInitRsp>(ModuleCommand.EncryptChipInit, null, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        public virtual bool EncryptChipDownLinkAuth(EncryptChipDownLinkAuthReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 3, int retryInterval = 300)
        {
            return SendRetry(ModuleCommand.EncryptChipDownLinkAuth, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// Each pass builds and sends a fresh frame and waits up to receiveRetryTimes. The loop
        /// stops at the first pass that gets any reply, even one whose verdict is negative. With
        /// sendRetryTimes 0 or less, nothing is sent, rsp stays null and the result is false.
        /// Example: 3, 3, 300 can give three sends, each followed by up to three receive attempts.
        /// </summary>
        private bool SendRetry<TReq, TRsp>(byte cmd, TReq req, out TRsp rsp, int sendRetryTimes, int receiveRetryTimes, int retryInterval) where TRsp : class, new()
        {
            rsp = null;
            for (int i = 0; i < sendRetryTimes; i++)
            {
                // rsp is overwritten on each pass, so after a false result it holds the outcome of
                // the last attempt, which is null.
                if (Receive(SendData(cmd, req, out rsp, receiveRetryTimes, retryInterval), ref rsp))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region 来料检测

        /// <summary>
        /// The default 20 attempts 100 ms apart keep the wait short; a true result only means a
        /// reply came, and the flag is read from rsp.Ret.
        /// </summary>
        public virtual bool GetFFSAuthState(out BoolTestRsp rsp, int receiveRetryTimes = 20, int retryInterval = 100)
        {
            return Receive(SendData<byte[], BoolTestRsp>(ModuleCommand.GetFFSAuthState, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool GetHomeKitAuthState(out BoolTestRsp rsp, int receiveRetryTimes = 20, int retryInterval = 100)
        {
            return Receive(SendData<byte[], BoolTestRsp>(ModuleCommand.GetHomeKitAuthState, null, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        #endregion
    }

    public class UpgradeConfigParameterReq
    {
        /// <summary>
        /// CRC32 of the whole firmware image as a signed int, next to its size in bytes and the
        /// baud rate.
        /// </summary>
        [JsonProperty(PropertyName = "baud")]
        public int Baud { get; set; }

        [JsonProperty(PropertyName = "crc32")]
        public int Crc32 { get; set; }

        [JsonProperty(PropertyName = "size")]
        public int Size { get; set; }
    }

    /// <summary>
    /// 开始升级应答：PackSize 为模组要求的每包大小（KB），不给时按 4KB
    /// </summary>
    public class StartupUpgradeRsp : BaseRsp
    {
        /// <summary>
        /// Nullable, so a reply without packSize can be told apart from an explicit 0.
        /// </summary>
        [JsonProperty(PropertyName = "packSize")]
        public int? PackSize { get; set; }
    }

    /// <summary>
    /// Not derived from BaseRsp, so the reply carries no Ret. Success means the fields were
    /// returned; an empty reply gives an object with all three null.
    /// </summary>
    public class EncryptChipInitRsp
    {
        public string selChipID { get; set; }
        public string randomA { get; set; }
        public string authCode1 { get; set; }
    }

    public class EncryptChipDownLinkAuthReq
    {
        /// <summary>
        /// Sent back for the down-link authentication step; the keys are these exact property
        /// names.
        /// </summary>
        public string randomB { get; set; }
        public string authCode2 { get; set; }
    }

    public class BoolTestRsp : BaseRsp
    {
    }
}
