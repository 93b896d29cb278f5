/*
 * Writes long values to the BLE module's general config area in three steps: start, data packets
 * and finish. All three go out under ModuleCommand.GeneralConfig and reuse the WiFi request and
 * response types and WiFiComServer.Receive, so only the request type tells the steps apart. The
 * alias directives bring in just those WiFi types.
 */
using GeneralConfigPartitionDataReq = Calrebex.Module.ProtocolServer.WiFiCom.GeneralConfigPartitionDataReq;
using GeneralConfigPartitionFinishReq = Calrebex.Module.ProtocolServer.WiFiCom.GeneralConfigPartitionFinishReq;
using GeneralConfigPartitionStartReq = Calrebex.Module.ProtocolServer.WiFiCom.GeneralConfigPartitionStartReq;
using GeneralConfigWriteOnceRsp = Calrebex.Module.ProtocolServer.WiFiCom.GeneralConfigWriteOnceRsp;
using WiFiComServer = Calrebex.Module.ProtocolServer.WiFiCom.WiFiComServer;

namespace Calrebex.Module.ProtocolServer.BleCom
{
    /// <summary>
    /// BLE 模组通用配置区的分区写（证书、私钥等长值）：开始（key、长度）、数据包（偏移）、完成（CRC32），与 WiFi 同一指令与请求
    /// </summary>
    public partial class BleComServer
    {
        /// <summary>
        /// 分区写数据包体的最大长度
        /// </summary>
        public readonly int MAX_PARTITION_PACKAGE_SIZE = 200;

        public virtual bool GeneralConfigWritePartitionStart(GeneralConfigPartitionStartReq req, out GeneralConfigWriteOnceRsp rsp, int receiveRetryTimes = 5, int retryInterval = 300)
        {
            return WiFiComServer.Receive(SendData(ModuleCommand.GeneralConfig, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        public virtual bool GeneralConfigWritePartitionData(GeneralConfigPartitionDataReq req, out GeneralConfigWriteOnceRsp rsp, int receiveRetryTimes = 5, int retryInterval = 300)
        {
            return WiFiComServer.Receive(SendData(ModuleCommand.GeneralConfig, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }

        /// <summary>
        /// Finish allows 10 receive retries instead of 5, doubling the retry budget at the same 300
        /// ms interval.
        /// </summary>
        public virtual bool GeneralConfigWritePartitionFinish(GeneralConfigPartitionFinishReq req, out GeneralConfigWriteOnceRsp rsp, int receiveRetryTimes = 10, int retryInterval = 300)
        {
            return WiFiComServer.Receive(SendData(ModuleCommand.GeneralConfig, req, out rsp, receiveRetryTimes, retryInterval), ref rsp);
        }
    }
}
