/*
 * Sends the steps of a firmware upgrade to a device as numbered commands through the inherited
 * SendData, one method per command: enter test mode, set upgrade parameters, start, transfer file
 * data, end, and reboot. Every method follows the same ladder of checks. A false from SendData
 * records a timeout code, a null response records a no-return code, and a response whose Ret is
 * false records a failed code, each returning false. The inherited errorCode is the only state
 * touched, and nothing here enforces the order in which the commands are sent.
 */
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Enums;
using Calrebex.BurnCollection.Model;
using Calrebex.BurnCollection.Upgrade.UpgradeProtocol.Protocol;

namespace Calrebex.BurnCollection.Upgrade.Server
{
    public class LinuxServer : WiFiServer
    {
        /// <summary>
        /// Its defaults allow 200 receive retries at interval 50, where every other method here
        /// uses 6 at 1000. It also stops after the null check and never looks at a Ret value, so
        /// any non-null EnterTestModeRsp counts as success.
        /// </summary>
        public bool SwitchTestMode(EnterTestModeReq req, out EnterTestModeRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 200, int receiveRetryInterval = 50)
        {
            if (!SendData((byte)SendCmd.SendEnterTestMode, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
            {
                errorCode = UpgradeCode.EnterTestModeTimeout;
                return false;
            }

            if (rsp == null)
            {
                errorCode = UpgradeCode.EnterTestModeNoReturn;
                return false;
            }

            // On success, this and every method below leave errorCode untouched, so it may still
            // hold the code from an earlier failed call.
            return true;
        }

        public bool ConfigUpgradeParas(ConfigUpgradeParasReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            if (!SendData((byte)SendCmd.ConfigUpgradeParas, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
            {
                errorCode = UpgradeCode.SetUpgradeParasTimeout;
                return false;
            }

            if (rsp == null)
            {
                errorCode = UpgradeCode.SetUpgradeParasNoReturn;
                return false;
            }

            if (!rsp.Ret)
            {
                errorCode = UpgradeCode.SetUpgradeParasFailed;
                return false;
            }

            return true;
        }

        public bool StartUpgrade(out StartUpgradeRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            // The request is null, so the type arguments BaseReq and StartUpgradeRsp must be
            // written out, because C# cannot infer a generic type from a null literal.
            // EndUpgradeGateway and RebootDevice do the same with BaseRsp.
            if (!SendData<BaseReq, StartUpgradeRsp>((byte)SendCmd.StartUpgrade, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
            {
                errorCode = UpgradeCode.StartUpgradeTimeout;
                return false;
            }

            if (rsp == null)
            {
                errorCode = UpgradeCode.StartUpgradeNoReturn;
                return false;
            }

            if (!rsp.Ret)
            {
                errorCode = UpgradeCode.StartUpgradeFailed;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes raw bytes instead of a request model; this method sends whatever bytes it is given
        /// as one TransferFileData command and does no splitting of its own.
        /// </summary>
        public bool TransferFile(byte[] req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            if (!SendData((byte)SendCmd.TransferFileData, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
            {
                errorCode = UpgradeCode.TransFileTimeout;
                return false;
            }

            if (rsp == null)
            {
                errorCode = UpgradeCode.TransFileNoReturn;
                return false;
            }

            if (!rsp.Ret)
            {
                errorCode = UpgradeCode.TransFileFailed;
                return false;
            }

            return true;
        }

        public bool EndUpgradeGateway(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            if (!SendData<BaseReq, BaseRsp>((byte)SendCmd.EndUpgrade, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
            {
                errorCode = UpgradeCode.EndUpgradeTimeout;
                return false;
            }

            if (rsp == null)
            {
                errorCode = UpgradeCode.EndUpgradeNoReturn;
                return false;
            }

            if (!rsp.Ret)
            {
                errorCode = UpgradeCode.EndUpgradeFailed;
                return false;
            }

            return true;
        }

        public bool RebootDevice(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 6, int receiveRetryInterval = 1000)
        {
            if (!SendData<BaseReq, BaseRsp>((byte)SendCmd.Reboot, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
            {
                errorCode = UpgradeCode.RebootTimeout;
                return false;
            }

            if (rsp == null)
            {
                errorCode = UpgradeCode.RebootNoReturn;
                return false;
            }

            if (!rsp.Ret)
            {
                errorCode = UpgradeCode.RebootFailed;
                return false;
            }

            return true;
        }
    }
}
