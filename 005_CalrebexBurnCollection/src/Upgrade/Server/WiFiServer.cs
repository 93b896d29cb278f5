/*
 * Wraps the device commands used during an upgrade as SendData calls, each with a command number,
 * an optional request and retry settings. Each method returns false at the first problem and
 * stores a code for that step in errorCode, which callers read back as ErrorCode. Typed replies
 * are judged by rsp.Ret. The test-mode and reset commands take raw bytes and judge them by length
 * and content.
 */
using System;
using System.Linq;
using System.Text;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;
using Calrebex.Model;

namespace Calrebex.BurnCollection.Upgrade.Server
{
    public class WiFiServer : ServerBase
    {
        /// <summary>
        /// Sends command 0 with no request body and accepts any non-empty reply. An empty first
        /// reply triggers up to 20 more sends with the same retry settings, so at most 21 sends in
        /// all. A send failure at any point gives EnterTestModeTimeout, and 21 empty replies give
        /// FirmwareReturnNull.
        /// </summary>
        public bool EnterTestMode(int sendRetryTimes=1, int receiveRetryTimes = 100, int receiveRetryInterval = 100)
        {
            byte[] rsp = null;
            if (!SendData<BaseReq, byte[]>(0, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
            {
                errorCode = Conf.UpgradeCode.EnterTestModeTimeout;
                return false;
            }
            if (rsp == null || rsp.Length==0)
            {
                for (int i = 0; i < 20; i++)
                {
                    if (!SendData<BaseReq, byte[]>(0, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
                    {
                        errorCode = Conf.UpgradeCode.EnterTestModeTimeout;
                        return false;
                    }
                    if (rsp != null && rsp.Length > 0)
                    {
                        break;
                    }
                }
            }
            if (rsp == null || rsp.Length == 0)
            {
                errorCode = Conf.UpgradeCode.FirmwareReturnNull;
                return false;
            }

            return true;
        }
        public bool UpgradeConfigParameter(UpgradeConfigParameterReq req, out BaseRsp rsp,int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Command 14 fails when no reply arrives, the reply is empty or rsp.Ret is false.
            if (!SendData(14, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
            {
                errorCode = Conf.UpgradeCode.SetUpgradeParasTimeout;
                return false;
            }
            if (rsp == null)
            {
                errorCode = Conf.UpgradeCode.SetUpgradeParasNoReturn;
                return false;
            }
            if (!rsp.Ret)
            {
                errorCode = Conf.UpgradeCode.SetUpgradeParasFailed;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Command 15 carries no request body. Failures map, in order, to a send failure, a null
        /// reply and Ret false.
        /// </summary>
        public bool StartupUpgrade(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            if (!SendData<BaseReq, BaseRsp>(15, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
            {
                errorCode = Conf.UpgradeCode.StartUpgradeTimeout;
                return false;
            }
            if (rsp == null)
            {
                errorCode = Conf.UpgradeCode.StartUpgradeNoReturn;
                return false;
            }
            if (!rsp.Ret)
            {
                errorCode = Conf.UpgradeCode.StartUpgradeFailed;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Command 16 carries one file package as the request. TransFile in WiFiUpgrade reports its
        /// own codes instead of these.
        /// </summary>
        public bool Upgrade(byte[] req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            if (!SendData(16, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
            {
                errorCode = Conf.UpgradeCode.TransFileTimeout;
                return false;
            }

            if (rsp == null)
            {
                errorCode = Conf.UpgradeCode.TransFileNoReturn;
                return false;
            }
            if (!rsp.Ret)
            {
                errorCode = Conf.UpgradeCode.TransFileFailed;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Command 17 carries no body and has the same three failure cases, using EndUpgrade codes.
        /// </summary>
        public bool EndUpgrade(out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            if (!SendData<BaseReq, BaseRsp>(17, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
            {
                errorCode = Conf.UpgradeCode.EndUpgradeTimeout;
                return false;
            }
            if (rsp == null)
            {
                errorCode = Conf.UpgradeCode.EndUpgradeNoReturn;
                return false;
            }
            if (!rsp.Ret)
            {
                errorCode = Conf.UpgradeCode.EndUpgradeFailed;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sends command 10 and reads the raw reply. A single byte counts as success only when it
        /// is 0. A longer reply succeeds when its UTF-8 text, with NUL characters removed, trimmed
        /// and lower-cased, contains "true". For example, the bytes of "True\0" succeed, while a
        /// single byte 1 gives FirmwareReturnError.
        /// </summary>
        public bool ResetModule( int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            byte[] rsp = null;
            if (!SendData<BaseReq, byte[]>(10, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval))
            {
                errorCode = Conf.UpgradeCode.FirmwareNoReturn;
                return false;
            }
            if (rsp == null || rsp.Length == 0)
            {
                errorCode = Conf.UpgradeCode.FirmwareReturnNull;
                return false;
            }
            if(rsp.Length==1)
            {
                if(rsp[0]==0)
                {
                    return true;
                }
            }
            else if (Encoding.UTF8.GetString(rsp).Replace("\0", "").Trim().ToLower().Contains("true"))
            {
                return true;
            }
           
            errorCode = Conf.UpgradeCode.FirmwareReturnError;
            return false;

        }
    }
}
