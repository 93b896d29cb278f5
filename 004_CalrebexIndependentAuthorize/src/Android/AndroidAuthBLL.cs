/*
 * Drives an Android-protocol device through authorization and through a separate read-only check,
 * using the Wi-Fi com server for the device and the cloud interface for approval. The
 * authorization flow enters test mode, reads the MAC and asks the cloud to authorize. It then
 * writes back the MAC, the SN and the key and uuid the cloud returned, reads them back and has the
 * cloud validate them. The check flow only reads the MAC, SN and stored key and asks the cloud to
 * check them. Each step reports progress and stops at the first failure by returning the result of
 * Error with a specific code.
 */
#region using

using System;
using System.Reflection;
using System.Dynamic;
using Calrebex.IndependentAuthorize.Base;
using CalrebexCloudIfLib;
using Calrebex.IndependentAuthorize.ComServer.Model.WiFi;
using Calrebex.IndependentAuthorize.ComServer.WiFi;
using Calrebex.IndependentAuthorize.MessageCodes;


#endregion

namespace Calrebex.IndependentAuthorize.Android
{
    public class AndroidAuthBLL : AuthBase
    {
        #region This interface realized
        /// <summary>
        /// Steps run in a fixed order because each needs the one before: the cloud call needs the
        /// MAC read from the device, and every write needs the cloud response. Progress goes 10,
        /// 20, 30, then 50 only if the MAC was rewritten, then 60, 70, 80, 90. True means the cloud
        /// accepted the values read back.
        /// </summary>
        public bool AndroidAuth(string sn)
        {
            try
            {
                //Enter test mode
                EnterTestModeRsp enterTestModeRsp;
                // Every later step relies on the device being in test mode; the response itself is
                // not used further.
                if (!SwitchTestMode(out enterTestModeRsp)) return false;
                SendProgressMessage(AuthMsgCode.EnterTestModeOK, 10);


                //Read MAC
                string readMac = "";
                string readMuid = "";
                // ReadMac hands back the MAC with colons removed, so the comparison below and the
                // cloud request both use the bare hex form.
                if (!ReadMac(ref readMac, ref readMuid)) return false;
                SendProgressMessage(AuthMsgCode.ReadMacOK, 20);

                // Cloud authorize
                IndependentAuthRsp AuthRsp;
                if (!AndroidAuthorize(readMac, sn, out AuthRsp)) return false;
                SendProgressMessage(AuthMsgCode.RegisterOK, 30);

                // Write mac
                if (readMac != AuthRsp.result.mac)
                {
                    // The device MAC is replaced only when the cloud assigns a different one; if
                    // they already match, the write and its 50 percent message are skipped.
                    if (!WriteMac(AuthRsp.result.mac))
                        return false;
                    SendProgressMessage(AuthMsgCode.WriteMacOK, 50);
                }

                // Write sn
                if (!WriteThenCheckSN(sn)) return false;
                SendProgressMessage(AuthMsgCode.WriteSNOK, 60);

                // Write auth key
                if (!WriteAndroidConfigInfo(AuthRsp)) return false;
                SendProgressMessage(AuthMsgCode.WriteAuzKeyOK, 70);

                // Read auth key and check
                ConfigInfoReqAndRsp configInfoRsp;
                // The configuration is read back from the device so that validation uses what was
                // actually stored rather than what was sent.
                if (!m_server.GetConfigInfo(out configInfoRsp, 1, 30, 100))
                    return Error(ErrorCode.E_IndependAuth.ANDROID_READ_AUZKEY_FAIL_NO_RETURN, "");
                SendProgressMessage(AuthMsgCode.ReadAuzKeyOK, 80);
                // The MAC sent is the cloud-assigned one, which matches the device after the write
                // step; uuid and key are the read-back values.
                if (!AndroidAuthValidate(AuthRsp.result.mac, sn, configInfoRsp.Uuid, configInfoRsp.Auzkey)) return false;
                SendProgressMessage(AuthMsgCode.AuthValidatenOK, 90);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is rethrown with the original stack trace text as its message and
                // the original exception as inner, so exceptions never turn into a false return.
                throw new Exception(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Read-only counterpart of AndroidAuth: nothing is written to the device, and a stored SN
        /// that differs from the expected one fails before any cloud call is made.
        /// </summary>
        public bool AndroidAuthCheck(string sn)
        {
            try
            {
                //Enter test mode
                EnterTestModeRsp enterTestModeRsp;
                if (!SwitchTestMode(out enterTestModeRsp)) return false;
                SendProgressMessage(AuthCheckMsgCode.EnterTestModeOK, 20);

                //Read MAC
                string readMac = "";
                string readMuid = "";
                if (!ReadMac(ref readMac, ref readMuid)) return false;
                SendProgressMessage(AuthCheckMsgCode.ReadMACOK, 50);

                // Read sn
                string readSN;
                if (!ReadSN(out readSN)) return false;
                SendProgressMessage(AuthCheckMsgCode.ReadSNOK, 60);
                // String != is ordinal and case-sensitive, so an input of "ab12" against a read
                // value of "AB12" fails.
                if (readSN != sn)
                    return Error(ErrorCode.E_IndependAuth.ANDROID_CHECK_SN_FAIL_NOT_SAME, string.Format("[Input SN：{0}, Read SN：{1}]", sn, readSN));

                // Read auth key and check
                ConfigInfoReqAndRsp configInfoRsp;
                if (!m_server.GetConfigInfo(out configInfoRsp, 1, 30, 100))
                    return Error(ErrorCode.E_IndependAuth.ANDROID_READ_AUZKEY_FAIL_NO_RETURN, "");
                SendProgressMessage(AuthCheckMsgCode.ReadAuzKeyOK, 80);

                // Cloud check
                if (!AndroidAuthCheck(readMac, readSN, configInfoRsp.Uuid, configInfoRsp.Auzkey)) return false;
                SendProgressMessage(AuthCheckMsgCode.AuthCheckOK, 90);
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.StackTrace, ex);
            }
        }
        #endregion

        /// <summary>
        /// Turns a missing response from the server into the enter-test-mode error code.
        /// </summary>
        private bool SwitchTestMode(out EnterTestModeRsp enterTestModeRsp)
        {
            if (m_server.SwitchTestMode(out enterTestModeRsp, 200, 5, 10))
                return true;
            return Error(ErrorCode.E_IndependAuth.ANDROID_ENTER_TEST_MODE_FAIL_NO_RETURN, "");
        }

        /// <summary>
        /// If the device already holds inputSN, the write is skipped; otherwise the SN is written
        /// and read back to confirm it. A failed first read also falls through to the write instead
        /// of ending the flow.
        /// </summary>
        private bool WriteThenCheckSN(string inputSN)
        {
            // Each device helper repeats this check; because LwIP is an alias of Android in
            // WiFiProtocolType, an LwIP server also passes.
            if (m_server.m_Protocol != WiFiProtocolType.Android)
                return Error(ErrorCode.E_IndependAuth.COMMON_PRODUCT_TEST_PROTOCOL_NOT_MATCH, string.Format("Current protocol is {0},expect protocol is android", m_server.m_Protocol));
            string readSN;
            if (ReadSN(out readSN) && readSN.Equals(inputSN))
                return true;
            if (!WriteSN(inputSN))
                return false;
            if (!ReadThenCheckSN(inputSN))
                return false;
            return true;
        }
        private bool ReadThenCheckSN(string inputSN)
        {
            if (m_server.m_Protocol != WiFiProtocolType.Android)
                return Error(ErrorCode.E_IndependAuth.COMMON_PRODUCT_TEST_PROTOCOL_NOT_MATCH, string.Format("Current protocol is {0},expect protocol is android", m_server.m_Protocol));
            string readSN;
            if (!ReadSN(out readSN))
                return false;
            if (!readSN.Equals(inputSN))
                return Error(ErrorCode.E_IndependAuth.ANDROID_CHECK_SN_FAIL_NOT_SAME, string.Format("[Input SN：{0}, Read SN：{1}]", inputSN, readSN));
            return true;
        }
        private bool ReadSN(out string sn)
        {
            // sn is assigned before the protocol check so that the out parameter has a value on
            // every return path, as C# requires; on failure callers get an empty string.
            sn = "";
            if (m_server.m_Protocol != WiFiProtocolType.Android)
                return Error(ErrorCode.E_IndependAuth.COMMON_PRODUCT_TEST_PROTOCOL_NOT_MATCH, string.Format("Current protocol is {0},expect protocol is android", m_server.m_Protocol));
            sn = "";
            ReadSNRsp ackFrame;
            if (!m_server.ReadSN(out ackFrame, 1, 10, 200))
                return Error(ErrorCode.E_IndependAuth.ANDROID_READ_SN_FAIL_NO_RETURN, "");
            // A call that succeeds but yields a null frame is reported with a different code from
            // no response at all.
            if (ackFrame == null)
                return Error(ErrorCode.E_IndependAuth.ANDROID_READ_SN_FAIL_RETURN_FALSE, "");
            sn = ackFrame.SN;
            return true;
        }
        private bool WriteSN(string inputSN)
        {
            if (m_server.m_Protocol != WiFiProtocolType.Android)
                return Error(ErrorCode.E_IndependAuth.COMMON_PRODUCT_TEST_PROTOCOL_NOT_MATCH, string.Format("Current protocol is {0},expect protocol is android", m_server.m_Protocol));
            BaseRsp ackFrame;
            var writeSNReq = new WriteSNReq {
                SN = inputSN
            };
            // Failures are split three ways: no response, a null frame, and a frame whose Ret is
            // false.
            if (!m_server.WriteSN(writeSNReq, out ackFrame, 1, 10, 200))
                return Error(ErrorCode.E_IndependAuth.ANDROID_WRITE_SN_FAIL_NO_RETURN, "");
            if (ackFrame == null)
                return Error(ErrorCode.E_IndependAuth.ANDROID_WRITE_SN_FAIL_RETURN_NULL, "");
            if (!ackFrame.Ret)
                return Error(ErrorCode.E_IndependAuth.ANDROID_WRITE_SN_FAIL_RETURN_FALSE, "");
            return true;
        }

        private bool ReadMac(ref string readMac, ref string readMuid)
        {
            if (m_server.m_Protocol != WiFiProtocolType.Android)
                return Error(ErrorCode.E_IndependAuth.COMMON_PRODUCT_TEST_PROTOCOL_NOT_MATCH, string.Format("Current protocol is {0},expect protocol is android", m_server.m_Protocol));
            ReadMACRsp ackFrame;
            if (!m_server.ReadMac(out ackFrame, 1, 30, 100))
                return Error(ErrorCode.E_IndependAuth.WIFI_READ_MAC_NO_RETURN, "");
            if (!ackFrame.Ret)
                return Error(ErrorCode.E_IndependAuth.WIFI_READ_MAC_RETURN_FALSE, ackFrame.errMsg);
            // Example: "AA:BB:CC:DD:EE:FF" becomes "AABBCCDDEEFF", and a MAC without colons passes
            // through unchanged.
            readMac = String.Join("", ackFrame.MAC.Split(':'));
            readMuid = ackFrame.MUID;
            return true;
        }
        private bool WriteMac(string mac)
        {
            if (m_server.m_Protocol != WiFiProtocolType.Android)
                return Error(ErrorCode.E_IndependAuth.COMMON_PRODUCT_TEST_PROTOCOL_NOT_MATCH, string.Format("Current protocol is {0},expect protocol is android", m_server.m_Protocol));
            BaseRsp ackFrame;
            WriteMACReq ReqMAC = new WriteMACReq {
                MAC = mac
            };
            if (!m_server.WriteMAC(ReqMAC, out ackFrame, 1, 30, 100))
                return Error(ErrorCode.E_IndependAuth.WIFI_WRITE_MAC_NO_RETURN, "");
            // The device's own error text from the frame is passed on to Error.
            if (!ackFrame.Ret)
                return Error(ErrorCode.E_IndependAuth.WIFI_WRITE_MAC_RETURN_FALSE, ackFrame.errMsg);
            if (ackFrame.Ret)
                return true;
            return Error(ErrorCode.E_IndependAuth.WIFI_WRITE_MAC_NO_RETURN, "");
        }
        private bool WriteAndroidConfigInfo(IndependentAuthRsp AuthRsp)
        {
            if (m_server.m_Protocol != WiFiProtocolType.Android)
                return Error(ErrorCode.E_IndependAuth.COMMON_PRODUCT_TEST_PROTOCOL_NOT_MATCH, string.Format("Current protocol is {0},expect protocol is android", m_server.m_Protocol));
            // An ExpandoObject lets the auzkey and uuid property names be set at runtime; because
            // it is dynamic, the SetConfigInfo call is also bound at runtime.
            dynamic config = new ExpandoObject();
            config.auzkey = AuthRsp.result.accessKey;
            config.uuid = AuthRsp.result.uuid;

            BaseRsp ackFrame;
            if (false == m_server.SetConfigInfo(config, out ackFrame))
                return Error(ErrorCode.E_IndependAuth.ANDROID_WRITE_AUZKEY_NO_RETURN, "");
            if (!ackFrame.Ret)
                return Error(ErrorCode.E_IndependAuth.ANDROID_WRITE_AUZKEY_RETURN_FALSE, ackFrame.errMsg);
            return true;
        }

        /// <summary>
        /// Builds the authorization request from the device MAC and SN plus the session's request
        /// id, token id and station code. On failure the cloud's own error code and message go to
        /// Error.
        /// </summary>
        private bool AndroidAuthorize(string readMac, string sn, out IndependentAuthRsp AuthRsp)
        {
            IndependentAuthReq AuthReq = new IndependentAuthReq();
            AuthReq.mac = readMac;
            AuthReq.requestId = m_requestId;
            AuthReq.tokenId = m_info.m_tokenInfo.id;
            AuthReq.stationCode = m_info.m_stationCode;
            AuthReq.sftVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            AuthReq.sn = sn;
            AuthReq.lexin = false;
            // The second argument is the interface version string; all three cloud calls in this
            // class pass "1.0".
            AuthRsp = CalrebexCloudIf.IndependentAuth(AuthReq, "1.0");
            if (AuthRsp.success) {
              return true;
            }
            else 
            {
              return Error(AuthRsp.errorCode, AuthRsp.errorMsg);
            }
        }
        /// <summary>
        /// Like AndroidAuthorize, but also sends the uuid and key read back from the device plus
        /// fixed hotspot fields, so the cloud can confirm what the device holds.
        /// </summary>
        private bool AndroidAuthValidate(string readMac, string sn, string readUuid, string readAccessKey)
        {
            IndependentValidateReq ValidateReq = new IndependentValidateReq();
            ValidateReq.mac = readMac;
            ValidateReq.requestId = m_requestId;
            ValidateReq.tokenId = m_info.m_tokenInfo.id;
            ValidateReq.stationCode = m_info.m_stationCode;
            ValidateReq.sftVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            ValidateReq.sn = sn;
            ValidateReq.accessKey = readAccessKey;
            ValidateReq.uuid = readUuid;
            ValidateReq.wifiHotspotName = "SmartLife";
            ValidateReq.wifiPassword = "";
            ValidateReq.lexin = false;
            var ValidateRsp = CalrebexCloudIf.IndependentValidate(ValidateReq, "1.0");
            if (ValidateRsp.success) {
              return true;
            }
            else
            {
              return Error(ValidateRsp.errorCode, ValidateRsp.errorMsg);  
            }
        }
        /// <summary>
        /// Same shape as AndroidAuthValidate, but it calls the cloud check and sends no requestId.
        /// </summary>
        private bool AndroidAuthCheck(string readMac, string sn, string readUuid, string readAccessKey)
        {
            IndependentCheckReq CheckReq = new IndependentCheckReq();
            CheckReq.mac = readMac;
            CheckReq.tokenId = m_info.m_tokenInfo.id;
            CheckReq.stationCode = m_info.m_stationCode;
            CheckReq.sftVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            CheckReq.sn = sn;
            CheckReq.accessKey = readAccessKey;
            CheckReq.uuid = readUuid;
            CheckReq.wifiHotspotName = "SmartLife";
            CheckReq.wifiPassword = "";
            CheckReq.lexin = false;
            var CheckRsp = CalrebexCloudIf.IndependentCheck(CheckReq, "1.0");
            if (CheckRsp.success) {
              return true;
            }
            else
            {
              return Error(CheckRsp.errorCode, CheckRsp.errorMsg);
            }
        }
        /// <summary>
        /// The Wi-Fi com server that every device helper talks to; it has a public setter, so it
        /// can be replaced after construction.
        /// </summary>
        public CalrebexWiFiComServer m_server { get; set; }
        /// <summary>
        /// Stores the server, plus the session info and request id that the cloud requests read.
        /// </summary>
        public AndroidAuthBLL(CalrebexWiFiComServer server, Info _info, string requestId)
        {
            m_server = server;
            m_info = _info;
            m_requestId = requestId;
        }

    }
}
