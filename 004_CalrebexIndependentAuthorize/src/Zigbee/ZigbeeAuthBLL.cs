/*
 * Drives the authorization of a Zigbee module. Commands go to the module through m_server, while
 * the CalrebexCloudIf calls issue, sign and confirm the credentials. ZigbeeAuth enters test mode,
 * reads the MAC, requests an authorization and writes only the items the test-mode reply asks for.
 * It then soft-resets the module, re-enters test mode, reads back what was written and confirms
 * with the cloud. ZigbeeAuthCheck runs only the reading half of that path and asks the cloud to
 * check the existing authorization; in both, each failing step returns at once through Error, and
 * each success sends a progress percentage.
 */
using System;
using System.Reflection;
using Calrebex.IndependentAuthorize.Base;
using Calrebex.IndependentAuthorize.ComServer.Zigbee;
using CalrebexCloudIfLib;
using Calrebex.IndependentAuthorize.ComServer.Model.Zigbee;
using Calrebex.IndependentAuthorize.MessageCodes;
using Calrebex.IndependentAuthorize.ErrorCode;

namespace Calrebex.IndependentAuthorize.Zigbee
{ 
    public class ZigbeeAuthBLL : AuthBase
    {
        /// <summary>
        /// Link to the module; every test-mode, read, write and reset command goes through it.
        /// </summary>
        public ZigbeeComServer m_server { get; set; }  

        /// <summary>
        /// Stores the module link and context used by every step. The same request id goes into
        /// both the authorize and the validate request of a ZigbeeAuth run.
        /// </summary>
        public ZigbeeAuthBLL(ZigbeeComServer server, Info _info, string requestId)
        {
            this.m_server = server;
            this.m_info = _info;
            this.m_requestId = requestId;
        }

        /// <summary>
        /// Returns true only after the cloud confirms the authorization; any earlier failure
        /// returns at that step and leaves the later steps undone. Progress climbs through 10, 20
        /// and 30, then 40, 60 and 70 for the enabled writes, then 80 and 85, then 90 and 95 for
        /// the read-backs, and 98 on confirmation.
        /// </summary>
        public bool ZigbeeAuth(string sn)
        {
            try
            {
                string readMac = "";
                string readAccessKey = "", readUuid = "";
                bool lastExeWriteAuthKey = false;
                EnterTestModeRsp enterTestModeRsp;
                // The flags in this first reply (IsWriteAuthKey, IsWritePid, IsWriteSign) decide
                // both which items are written and which are read back below.
                if (!SwitchTestMode(m_info.m_defaultZigbeeChannelNum, out enterTestModeRsp))
                {
                    return false;
                }
                SendProgressMessage(AuthMsgCode.EnterTestModeOK, 10);
                if (!ReadMac(ref readMac))
                {
                    return false;
                }
                SendProgressMessage(AuthMsgCode.ReadMacOK, 20);

                IndependentAuthRsp authRsp;
                // The cloud issues the access key and uuid here, before anything is written to the
                // module.
                if (!ZigbeeAuthorize(readMac, sn, out authRsp))
                {
                    return false;
                }
                SendProgressMessage(AuthMsgCode.RegisterOK, 30);

                // Because of short-circuit evaluation, WriteAuzKey runs only when the module asked
                // for a key, and a false result from it ends the run.
                if (enterTestModeRsp.IsWriteAuthKey && !WriteAuzKey(authRsp.result.accessKey, authRsp.result.uuid, ref lastExeWriteAuthKey))
                {
                    return false;
                }
                if (enterTestModeRsp.IsWriteAuthKey)
                {
                    SendProgressMessage(AuthMsgCode.WriteAuzKeyOK, 40);
                }
                if (enterTestModeRsp.IsWritePid && !WritePid(m_info.m_tokenInfo.productId))
                {
                    return false;
                }
                if (enterTestModeRsp.IsWritePid)
                {
                    SendProgressMessage(AuthMsgCode.WritePIDOK, 60);
                }
                if (enterTestModeRsp.IsWriteSign && !WriteSign(readMac))
                {
                    return false;
                }
                if (enterTestModeRsp.IsWriteSign)
                {
                    SendProgressMessage(AuthMsgCode.WriteFirmSignOK, 70);
                }
                // The soft reset is followed by a fresh entry into test mode, and only after that
                // are the values read back.
                if (!m_server.ResetModel(1, 200, 10))
                {
                    return false;
                }
                SendProgressMessage(AuthMsgCode.SoftResetOK, 80);
                EnterTestModeRsp enterTestModeRsp2;
                if (!SwitchTestMode(m_info.m_defaultZigbeeChannelNum, out enterTestModeRsp2))
                {
                    return false;
                }
                SendProgressMessage(AuthMsgCode.ReEnterTestModeOK, 85);
                if (enterTestModeRsp.IsWriteAuthKey)
                {
                    if (!ReadAuzKey(ref readAccessKey, ref readUuid))
                    {
                        return false;
                    }
                    // A key that reads back differently from the one the cloud issued fails the
                    // run without calling Error.
                    if (readAccessKey != authRsp.result.accessKey)
                    {
                        return false;
                    }
                    SendProgressMessage(AuthMsgCode.ReadAuzKeyOK, 90);
                }
                if (enterTestModeRsp.IsWritePid)
                {
                    string readPid;
                    if (!ReadPid(out readPid))
                    {
                        return false;
                    }
                    // WritePid wrote an empty product id as 00000000, so the same substitution is
                    // made here before comparing.
                    var newPid = string.IsNullOrEmpty(m_info.m_tokenInfo.productId) ? "00000000" : m_info.m_tokenInfo.productId;
                    if (readPid != newPid)
                    {
                        return Error(E_IndependAuth.ZIGBEE_PID_READ_NOT_EQU_PID_WROTE);
                    }
                    SendProgressMessage(AuthMsgCode.ReadPidOK, 95);
                }
                // Confirms with the cloud using the uuid it issued. The key sent is the one read
                // back from the module when a key was written, and otherwise the cloud's own key.
                if (!ZigbeeAuthValidate(readMac, sn, authRsp.result.uuid, enterTestModeRsp.IsWriteAuthKey ? readAccessKey : authRsp.result.accessKey))
                {
                    return false;
                }
                SendProgressMessage(AuthMsgCode.AuthValidatenOK, 98);
                
                return true;
            }
            catch(Exception ex)
            {
                // Wraps any exception in a new one whose message is the original stack trace,
                // keeping the original as the inner exception.
                throw new Exception(ex.StackTrace , ex);
            }
                
        }

        /// <summary>
        /// Checks a module without writing anything: it enters test mode, reads the MAC, reads the
        /// key and PID when the test-mode reply flags them, and asks the cloud to check. Progress
        /// goes 20, 30, then 60 and 70 for the optional reads, and 90 on success.
        /// </summary>
        public bool ZigbeeAuthCheck(string sn)
        {
            try
            {
                string readMac = ""; 
                string readAccessKey = "", readUuid = "";
                EnterTestModeRsp enterTestModeRsp;
                if (!SwitchTestMode(m_info.m_defaultZigbeeChannelNum, out enterTestModeRsp))
                {
                    return false;
                }
                SendProgressMessage(AuthCheckMsgCode.EnterTestModeOK, 20);
                if (!ReadMac(ref readMac))
                {
                    return false;
                }
                SendProgressMessage(AuthCheckMsgCode.ReadMACOK, 30);
                if (enterTestModeRsp.IsWriteAuthKey)
                {
                    if (!ReadAuzKey(ref readAccessKey, ref readUuid))
                    {
                        return false;
                    }
                    SendProgressMessage(AuthCheckMsgCode.ReadAuzKeyOK, 60);
                }
                if (enterTestModeRsp.IsWritePid)
                {
                    string readPid;
                    if (!ReadPid(out readPid))
                    {
                        return false;
                    }
                    var newPid = string.IsNullOrEmpty(m_info.m_tokenInfo.productId) ? "00000000" : m_info.m_tokenInfo.productId;
                    if (readPid != newPid)
                    {
                        return Error(E_IndependAuth.ZIGBEE_PID_READ_NOT_EQU_PID_WROTE);
                    }
                    SendProgressMessage(AuthCheckMsgCode.ReadPIDOK, 70);
                }
                // When no key is flagged, an empty access key is sent to the cloud check.
                if (!ZigbeeAuthCheck(readMac, sn, enterTestModeRsp.IsWriteAuthKey ? readAccessKey : ""))
                {
                    return false;
                }
                SendProgressMessage(AuthCheckMsgCode.AuthCheckOK, 90);
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// 进入测试模式
        /// </summary>
        /// <returns></returns>
        private bool SwitchTestMode(int channel, out EnterTestModeRsp enterTestModeRsp)
        {
            // Asks the module to enter test mode on the given channel. A false from m_server
            // becomes the result of Error with ZIGBEE_ENTER_TEST_MODE_FAIL, and callers read the
            // reply's flags only after a true result.
            EnterTestModeReq enterTestModeReq = new EnterTestModeReq();
            enterTestModeReq.ChannelNumber = channel;
            return m_server.SwitchTestMode(enterTestModeReq, out enterTestModeRsp, 160, 5, 10) || Error(E_IndependAuth.ZIGBEE_ENTER_TEST_MODE_FAIL);
        }
        /// <summary>
        /// 读取Mac地址
        /// </summary>
        /// <returns></returns>
        private bool ReadMac(ref string readMac)
        {
            // On success readMac receives the MAC from the reply; on failure it keeps its earlier
            // value and the error is reported.
            MACRsp macrsp;
            if (!m_server.ReadMAC(out macrsp, 1, 10, 1000))
            {
                return Error(E_IndependAuth.ZIGBEE_READ_MAC_FAIL);
            }
            readMac = macrsp.MAC;
            return true;
        }

        /// <summary>
        /// 写入授权秘钥
        /// </summary>
        /// <param name="auzKey"></param>
        /// <param name="uuid"></param>
        /// <returns></returns>
        private bool WriteAuzKey(string auzKey, string uuid,ref bool  cu)
        {
            // Tells apart two failures, no reply from the module and a reply whose Ret is false.
            // On success cu receives the reply's Cu flag.
            WriteAuthKeyReq writeAuthKeyReq = new WriteAuthKeyReq() { AuthKey = auzKey, Uuid = uuid };
            WriteAuthKeyRsp writeAuthKeyRsp;
            if (!m_server.WriteAuthKey(writeAuthKeyReq, out writeAuthKeyRsp, 1, 10, 1000))
            {
                return Error(E_IndependAuth.ZIGBEE_WRITE_AUZKEY_FAIL_NO_RETURN);
            }
            if (!writeAuthKeyRsp.Ret)
            {
               return  Error(E_IndependAuth.ZIGBEE_WRITE_AUZKEY_RETURN_FALSE);
            }
            cu = writeAuthKeyRsp.Cu;
            return true;
        }
        /// <summary>
        /// 读取授权秘钥
        /// </summary>
        /// <param name="auzKey"></param>
        /// <param name="uuid"></param>
        /// <returns></returns>
        private bool ReadAuzKey(ref string auzKey, ref string uuid)
        {
            // Fills both the key and the uuid only on success, with the same two failure cases as
            // WriteAuzKey.
            ReadAuthKeyRsp readAuthKeyRsp;
            if (!m_server.ReadAuthKey(out readAuthKeyRsp, 1, 10, 1000))
            {
                return Error(E_IndependAuth.ZIGBEE_READ_AUZKEY_FAIL_NO_RETURN);
            }
            if (!readAuthKeyRsp.Ret)
            {
                return Error(E_IndependAuth.ZIGBEE_READ_AUZKEY_RETURN_FALSE);
            }
            auzKey = readAuthKeyRsp.AuthKey;
            uuid = readAuthKeyRsp.Uuid;
            return true;
        }
        /// <summary>
        /// 写入Pid
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        private bool WritePid(string pid)
        {
            // A null or empty pid is written as 00000000, and ZigbeeAuth and ZigbeeAuthCheck make
            // the same substitution when they compare the value read back.
            PIDReq pidReq = new PIDReq();
            pidReq.PID = string.IsNullOrEmpty(pid) ? "00000000" : pid;
            BaseRsp writePidRsp;
            if (!m_server.WritePID(pidReq, out writePidRsp, 1, 10, 1000))
            {
                return Error(E_IndependAuth.ZIGBEE_WRITE_PID_FAIL_NO_RETURN);
            }
            return writePidRsp.Ret || Error(E_IndependAuth.ZIGBEE_WRITE_PID_RETURN_FALSE);
        }
        /// <summary>
        /// 读取Pid
        /// </summary>
        /// <param name="readPid"></param>
        /// <returns></returns>
        private bool ReadPid(out string readPid)
        {
            // readPid is an out parameter, so it is set to empty first to be assigned on the
            // failure path as well.
            readPid = "";
            PIDRsp readPIDRsp;
            if (!m_server.ReadPID(out readPIDRsp, 1, 10, 1000))
            {
                return Error(E_IndependAuth.ZIGBEE_READ_PID_FAIL_NO_RETURN);
            }
            readPid = readPIDRsp.PID;
            return true;
        }

        /// <summary>
        /// 写入固件签名
        /// </summary>
        /// <param name="mac"></param>
        /// <returns></returns>
        private bool WriteSign(string mac)
        {
            // Gets a firmware signature for this MAC and token from the cloud under the fixed
            // firmware name calrebex_zigbee, then writes it to the module as its firmware key. A
            // cloud failure is reported with the cloud's own error code.
            GetModuleSignReqParas getSignPara = new GetModuleSignReqParas();
            getSignPara.firmwareName = "calrebex_zigbee";
            getSignPara.mac = mac;
            getSignPara.tokenId = m_info.m_tokenInfo.id;

            GetModuleSignRspParas getSignRsp = CalrebexCloudIf.GetModuleSign(getSignPara);
            if (!getSignRsp.success)
            {
                return Error(getSignRsp.errorCode);
            }

            WriteFirmwareKeyReq writeFwKeyReq = new WriteFirmwareKeyReq();
            writeFwKeyReq.Key = getSignRsp.result.sign;
             BaseRsp writeFwRsp;
            if (!m_server.WriteFirmwareKey(writeFwKeyReq, out writeFwRsp, 1, 10, 1000))
            {
                return Error(E_IndependAuth.ZIGBEE_WRITE_SIGN_FAIL_NO_RETURN);
            }
            return writeFwRsp.Ret || Error(E_IndependAuth.ZIGBEE_WRITE_SIGN_RETURN_FALSE);
        }

        /// <summary>
        /// 请求授权
        /// </summary>
        /// <param name="readMac"></param>
        /// <param name="authRsp"></param>
        /// <returns></returns>
        private bool ZigbeeAuthorize(string readMac, string sn, out IndependentAuthRsp authRsp)
        {
            //请求授权
            IndependentAuthReq authReq = new IndependentAuthReq();
            // Sends the MAC, serial number, token, station code, request id and this assembly's
            // version to the cloud. ZigbeeAuth reads authRsp.result only after a true return.
            authReq.mac = readMac;
            authReq.requestId = m_requestId;
            authReq.tokenId = m_info.m_tokenInfo.id;
            authReq.stationCode = m_info.m_stationCode;
            authReq.sftVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            authReq.sn = sn;
            authReq.lexin = false;

            authRsp = CalrebexCloudIf.IndependentAuth(authReq);
            return authRsp.success || Error(authRsp.errorCode, authRsp.errorMsg);
        }

        /// <summary>
        /// Builds the confirmation request from the same identity fields as ZigbeeAuthorize plus
        /// the key and uuid, and sends the Wi-Fi fields empty.
        /// </summary>
        private bool ZigbeeAuthValidate(string readMac, string sn, string readUuid, string readAccessKey)
        {
            //确认授权
            IndependentValidateReq validateReq = new IndependentValidateReq();
            validateReq.mac = readMac;
            validateReq.requestId = m_requestId;
            validateReq.tokenId = m_info.m_tokenInfo.id;
            validateReq.stationCode = m_info.m_stationCode;
            validateReq.sftVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            validateReq.sn = sn;
            validateReq.accessKey = readAccessKey;
            validateReq.uuid = readUuid;
            validateReq.wifiHotspotName = "";
            validateReq.wifiPassword = "";
            validateReq.lexin = false;
            IndependentValidateRsp validateRsp = CalrebexCloudIf.IndependentValidate(validateReq);
            return validateRsp.success || Error(validateRsp.errorCode, validateRsp.errorMsg);
        }

        /// <summary>
        /// Unlike the validate request, the check request carries no request id, so it does not
        /// depend on an earlier ZigbeeAuthorize call.
        /// </summary>
        private bool ZigbeeAuthCheck(string readMac, string sn, string readAccessKey)
        {
            //检查授权
            IndependentCheckReq checkReq = new IndependentCheckReq();
            checkReq.mac = readMac;
            checkReq.tokenId = m_info.m_tokenInfo.id;
            checkReq.stationCode = m_info.m_stationCode;
            checkReq.sftVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            checkReq.sn = sn;
            checkReq.accessKey = readAccessKey;
            checkReq.uuid = readMac;
            checkReq.wifiHotspotName = "";
            checkReq.wifiPassword = "";
            checkReq.lexin = false;
            IndependentCheckRsp checkRsp = CalrebexCloudIf.IndependentCheck(checkReq);
            return checkRsp.success || Error(checkRsp.errorCode, checkRsp.errorMsg);
        }
    }
}
