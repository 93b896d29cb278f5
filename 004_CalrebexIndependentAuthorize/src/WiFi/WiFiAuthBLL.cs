/*
 * Authorizes a WiFi module in factory test mode by alternating device commands sent through
 * m_server with calls to CalrebexCloudIf. WiFiAuth runs the full write path. It enters test mode,
 * optionally does the encryption-chip handshake, reads the MAC and fetches authorization data from
 * the cloud. It then writes the MAC, config and optional certificate files, soft-resets the
 * module, reads everything back and has the cloud validate it. WiFiAuthCheck runs only the
 * read-back half and calls the cloud's check interface instead. Each flow stops at the first step
 * that returns through Error, and a progress message follows each successful step.
 */
using System;
using System.Linq;
using Calrebex.IndependentAuthorize.ComServer.WiFi;
using Calrebex.IndependentAuthorize.ComServer.Model.Common;
using Calrebex.IndependentAuthorize.ComServer.Model.WiFi;
using Calrebex.IndependentAuthorize.MessageCodes;
using Calrebex.IndependentAuthorize.Base;
using CalrebexCloudIfLib;
using System.Reflection;

namespace Calrebex.IndependentAuthorize.WiFi
{
    /// <summary>
    /// Relies on AuthBase for m_info, m_requestId, Error and SendProgressMessage. The request id
    /// given to the constructor is what the authorize and validate requests carry.
    /// </summary>
    public class WiFiAuthBLL : AuthBase
    {
        /// <summary>
        /// Every device command in this class goes through this server. The MAC and config write
        /// helpers first require its m_Protocol to be WiFi.
        /// </summary>
        public CalrebexWiFiComServer m_server { get; set; }

        public WiFiAuthBLL(CalrebexWiFiComServer server, Info _info, string requestId)
        {
            m_server = server;
            m_info = _info;
            m_requestId = requestId;
        }

        /// <summary>
        /// Returns true only if every step succeeds. The test-mode response decides which optional
        /// steps run: the chip handshake, the MAC write, the certificate files and the psk check.
        /// </summary>
        public bool WiFiAuth(string sn)
        {
            try
            {
                string mac = "";
                string muid = "";
                // Passed by ref to ChipEncrypt, which replaces it with the chip's init response.
                EncryptChipInitRsp encryptChipInitrsp = new EncryptChipInitRsp();
                /***进入测试模式***/
                EnterTestModeRsp enterTestModeRsp;
                if (!SwitchTestMode(out enterTestModeRsp))
                    return false;
                SendProgressMessage(AuthMsgCode.EnterTestModeOK, 10);
                /***进入测试模式成功***/

                if (enterTestModeRsp.isHasEncryptChip && !ChipEncrypt(ref encryptChipInitrsp))
                    return false;

                /****读取MAC***/
                if (!WiFiReadMac(ref mac, ref muid))
                    return false;
                SendProgressMessage(AuthMsgCode.ReadMacOK, 20);
                /***读取MAC成功***/

                /***获取授权数据***/
                IndependentAuthRsp AuthRsp;
                // Sends the MAC as read from the module. The cloud returns the MAC the device
                // should carry, the access key, the uuid, and the optional psk key, certificate
                // and private key.
                if (!WiFiAuthorize(mac, sn, out AuthRsp, enterTestModeRsp.wifiProtocolVer))
                    return false;
                SendProgressMessage(AuthMsgCode.RegisterOK, 30);
                /***获取授权数据成功***/

                /***写MAC***/
                if (AuthRsp.result.mac != mac)
                {
                    // && binds tighter than ||, so a new MAC is refused when the version is below
                    // 3 with an 8-character muid, or when the version is exactly 4. Example:
                    // version 2 with muid "1234ABCD" fails, version 2 with a 12-character muid
                    // writes, version 3 writes, version 4 fails.
                    if (enterTestModeRsp.wifiProtocolVer < 3 && muid.Length == 8 || enterTestModeRsp.wifiProtocolVer == 4)
                        return Error(IndependentAuthorize.ErrorCode.E_IndependAuth.WIFI_FIRMWARE_NOT_SUPPORT_WRITE_MAC,
                        string.Format("ProtocolVer={0}，muid length={1}", enterTestModeRsp.wifiProtocolVer, muid.Length));
                    if (!WiFiWriteMac(AuthRsp.result.mac))
                        return false;
                    SendProgressMessage(AuthMsgCode.WriteMacOK, 50);
                }
                /***写MAC成功***/

                /***写授权码***/
                if (!WriteConfigInfo(AuthRsp, enterTestModeRsp.wifiProtocolVer, enterTestModeRsp))
                    return false;
                SendProgressMessage(AuthMsgCode.WriteAuzKeyOK, 60);
                /***写授权码成功***/

                if (enterTestModeRsp.isNeedWriteDualAuthKeys)
                {
                    // The certificate and private key are written as two separate partitions. Each
                    // is finished with the CRC32 value the cloud supplied for it.
                    if (!WriteCertificateAndPrivateKey(AuthRsp.result ?.certificateContent, AuthRsp.result ?.privateKey, AuthRsp.result.crc32CertificateContent, AuthRsp.result.crc32PrivateKey))
                        return false;
                }
                /***写证书文件成功***/
                if (enterTestModeRsp.isNeedWriteDualAuthKeys)
                    SendProgressMessage(AuthMsgCode.WriteCertFileOK, 70);

                /***软件复位***/
                if (!m_server.ModuleReset(1, 15, 100))
                    return Error(IndependentAuthorize.ErrorCode.E_IndependAuth.WIFI_SOFT_RESET_FAIL_NO_RETURN, "");
                // After the reset, the next steps enter test mode again and repeat the chip
                // handshake before reading anything back.
                SendProgressMessage(AuthMsgCode.SoftResetOK, 70);
                /***软件复位成功***/

                /***重新进入测试模式***/
                if (!SwitchTestMode(out enterTestModeRsp))
                    return false;
                // enterTestModeRsp is replaced here. From now on, the protocol version,
                // encryption-chip flag and psk flag come from the module's response after the
                // reset.
                SendProgressMessage(AuthMsgCode.ReEnterTestModeOK, 80);

                if (enterTestModeRsp.isHasEncryptChip && !ChipEncrypt(ref encryptChipInitrsp))
                    return false;

                /***获取配置信息***/
                ConfigInfoReqAndRsp GetConfigInfoRsp;
                // Reads back what WriteConfigInfo stored, so the access key and uuid checked below
                // are the values held by the device, not the cloud response.
                if (!ReadConfigInfo(out GetConfigInfoRsp))
                    return false;
                SendProgressMessage(AuthMsgCode.ReadAuzKeyOK, 85);

                /****读取MAC***/
                if (!WiFiReadMac(ref mac, ref muid))
                    return false;
                // This second read overwrites mac only when the module returns a non-empty MAC.
                // Otherwise the value from the first read, taken before any MAC write, is kept.
                SendProgressMessage(AuthMsgCode.ReadMacOK, 90);
                string uuid = "";
                // Versions below 3 build the uuid as the product index followed by the MAC, e.g.
                // "P01" and "A0B1C2" give "P01A0B1C2". Versions 3 and above use the uuid read from
                // the module.
                if (enterTestModeRsp.wifiProtocolVer < 3)
                    uuid = GetConfigInfoRsp.Prod_idx + mac;
                else
                    uuid = GetConfigInfoRsp.Uuid;

                /***校验通信密码***/
                if (enterTestModeRsp.isNeedWritePskkey && !CheckSecretKey(uuid, GetConfigInfoRsp.PskKey))
                    return false;
                // The psk check and its progress message share one flag, so nothing is reported
                // when no psk key was expected.
                if(enterTestModeRsp.isNeedWritePskkey)
                    SendProgressMessage(AuthMsgCode.VerigyPskKeyOK, 95);

                /***对本地授权数据进行验证***/
                if (!WiFiAuthValidate(mac, sn, GetConfigInfoRsp, enterTestModeRsp.wifiProtocolVer))
                    return false;
                SendProgressMessage(AuthMsgCode.AuthValidatenOK, 98);

                return true;
            }
            catch(Exception ex)
            {
                // The new exception takes the original stack trace as its message and keeps the
                // original exception as InnerException.
                throw new Exception(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Checks an already authorized module without writing anything: it enters test mode, runs
        /// the chip handshake if a chip is present, reads the MAC and config, then calls the
        /// cloud's check interface. It calls m_server.SwitchTestMode directly, with the same
        /// arguments and error code as the SwitchTestMode helper.
        /// </summary>
        public bool WiFiAuthCheck(string sn)
        {
            try
            {
                string mac = "";
                string muid = "";
                EncryptChipInitRsp encryptChipInitrsp = new EncryptChipInitRsp();
                /***进入测试模式***/
                EnterTestModeRsp enterTestModeRsp;
                if (!m_server.SwitchTestMode(out enterTestModeRsp, 200, 5, 10))
                    return Error(IndependentAuthorize.ErrorCode.E_IndependAuth.WIFI_ENTER_TEST_MODE_FAIL_NO_RETURN, "");
                SendProgressMessage(AuthCheckMsgCode.EnterTestModeOK, 20);
                /***进入测试模式成功***/
                if (enterTestModeRsp.isHasEncryptChip && !ChipEncrypt(ref encryptChipInitrsp))
                    return false;

                /****读取MAC***/
                if (!WiFiReadMac(ref mac,ref muid))
                    return false;
                SendProgressMessage(AuthCheckMsgCode.ReadMACOK, 50);
                /***读取MAC成功***/

                /***获取配置信息***/
                ConfigInfoReqAndRsp GetConfigInfoRsp;
                if (!ReadConfigInfo(out GetConfigInfoRsp))
                    return false;
                SendProgressMessage(AuthCheckMsgCode.ReadAuzKeyOK, 80);
                /***获取配置信息成功***/

                /***对本地授权数据进行检测验证***/
                if (!WiFiAuthCheck(mac, sn, GetConfigInfoRsp, enterTestModeRsp.wifiProtocolVer))
                    return false;
                SendProgressMessage(AuthCheckMsgCode.AuthCheckOK, 90);
                /***对本地授权数据进行检测验证***/

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Reports a failed switch with the enter-test-mode error code. Callers return at once on
        /// failure, so they never read enterTestModeRsp in that case.
        /// </summary>
        private bool SwitchTestMode(out EnterTestModeRsp enterTestModeRsp)
        {
            if (m_server.SwitchTestMode(out enterTestModeRsp, 200, 5, 10))
                return true;
            return Error(IndependentAuthorize.ErrorCode.E_IndependAuth.WIFI_ENTER_TEST_MODE_FAIL_NO_RETURN, "");
        }

        /// <summary>
        /// Refuses when the server is not in WiFi protocol mode. No response and Ret false are
        /// reported with different codes. On success, only non-empty MAC and MUID values replace
        /// the caller's strings, so an empty field leaves the previous value.
        /// </summary>
        private bool WiFiReadMac(ref string readMac,ref string readMuid)
        {
            if (m_server.m_Protocol != WiFiProtocolType.WiFi)
                return Error(IndependentAuthorize.ErrorCode.E_IndependAuth.COMMON_PRODUCT_TEST_PROTOCOL_NOT_MATCH,
                string.Format("Current protocol is {0},expect protocol is WiFi", m_server.m_Protocol));

            ReadMACRsp ReadMACRsp;
            if (!m_server.ReadMac(out ReadMACRsp, 1, 30, 100))
                return Error(IndependentAuthorize.ErrorCode.E_IndependAuth.WIFI_READ_MAC_NO_RETURN, "");
            if (!ReadMACRsp.Ret)
                return Error(IndependentAuthorize.ErrorCode.E_IndependAuth.WIFI_READ_MAC_RETURN_FALSE, "");
            if (!string.IsNullOrEmpty(ReadMACRsp.MAC))
                readMac = ReadMACRsp.MAC;
            if (!string.IsNullOrEmpty(ReadMACRsp.MUID))
                readMuid = ReadMACRsp.MUID;
            return true;
        }

        /// <summary>
        /// Sends the cloud-assigned MAC to the module. A missing response and a response with Ret
        /// false are reported with different error codes.
        /// </summary>
        private bool WiFiWriteMac(string mac)
        {
            if (m_server.m_Protocol != WiFiProtocolType.WiFi)
                return Error(IndependentAuthorize.ErrorCode.E_IndependAuth.COMMON_PRODUCT_TEST_PROTOCOL_NOT_MATCH,
                string.Format("Current protocol is {0},expect protocol is WiFi", m_server.m_Protocol));
            WriteMACReq writeMACReq = new WriteMACReq();
            writeMACReq.MAC = mac;
            BaseRsp writeMACRsp;
            if (!m_server.WriteMAC(writeMACReq, out writeMACRsp, 1, 30, 100))
                return Error(IndependentAuthorize.ErrorCode.E_IndependAuth.WIFI_WRITE_MAC_NO_RETURN, "");
            if (!writeMACRsp.Ret)
                return Error(IndependentAuthorize.ErrorCode.E_IndependAuth.WIFI_WRITE_MAC_RETURN_FALSE, "");
            if (writeMACRsp.Ret)
                return true;
            return Error(IndependentAuthorize.ErrorCode.E_IndependAuth.WIFI_WRITE_MAC_NO_RETURN, "");
        }

        /// <summary>
        /// Builds the config as a dynamic ExpandoObject, so the member names set here are exactly
        /// what SetConfigInfo receives. Which members exist depends on the protocol version, the
        /// token info and the psk flag.
        /// </summary>
        private bool WriteConfigInfo(IndependentAuthRsp AuthRsp, int wifiProtocolVer, EnterTestModeRsp enterTestModeRsp)
        {
            if (m_server.m_Protocol != WiFiProtocolType.WiFi)
                return Error(IndependentAuthorize.ErrorCode.E_IndependAuth.COMMON_PRODUCT_TEST_PROTOCOL_NOT_MATCH,
                string.Format("Current protocol is {0},expect protocol is WiFi", m_server.m_Protocol));
            dynamic Auth_info = new System.Dynamic.ExpandoObject();
            Auth_info.auzkey = AuthRsp.result.accessKey;
            // Versions below 3 get the token's production id as prod_idx and no uuid; later
            // versions get the cloud-issued uuid. This matches how the uuid is rebuilt on
            // read-back.
            if (wifiProtocolVer < 3)
                Auth_info.prod_idx = m_info.m_tokenInfo.productionId;
            else
                Auth_info.uuid = AuthRsp.result.uuid;
            Auth_info.prod_test = false;
            // The password is sent only together with a configured hotspot name. Without a name, a
            // fixed default SSID is written and no ap_pwd member exists.
            if (!string.IsNullOrEmpty(m_info.m_tokenInfo.wifiHotspotName))
            {
                Auth_info.ap_ssid = m_info.m_tokenInfo.wifiHotspotName;
                if (!string.IsNullOrEmpty(m_info.m_tokenInfo.wifiPassword))
                    Auth_info.ap_pwd = m_info.m_tokenInfo.wifiPassword;
            }
            else
            {
                Auth_info.ap_ssid = "SmartLife";
            }

            // Uses the psk flag from the first test-mode response. The later check uses the flag
            // from the response after the reset.
            if (enterTestModeRsp.isNeedWritePskkey)
                Auth_info.pskKey = AuthRsp.result.pskKey;
            BaseRsp SetConfigInfoRsp;
            // A missing response and Ret false both map to the same error code.
            if (!m_server.SetConfigInfo(Auth_info, out SetConfigInfoRsp))
                return Error(IndependentAuthorize.ErrorCode.E_IndependAuth.WIFI_WRITE_AUZKEY_NO_RETURN, "");
            if (!SetConfigInfoRsp.Ret)
                return Error(IndependentAuthorize.ErrorCode.E_IndependAuth.WIFI_WRITE_AUZKEY_NO_RETURN, "");
            return true;
        }

        /// <summary>
        /// Success only means the module answered; the returned fields are used as read.
        /// </summary>
        private bool ReadConfigInfo(out ConfigInfoReqAndRsp GetConfigInfoRsp)
        {
            if (!m_server.GetConfigInfo(out GetConfigInfoRsp, 1, 30, 100))
                return Error(IndependentAuthorize.ErrorCode.E_IndependAuth.WIFI_READ_AUZKEY_NO_RETURN, "");
            return true;
        }

        /// <summary>
        /// Requests authorization data with the read MAC, request id, token id, station code,
        /// executing assembly version and serial number. On failure, the cloud's own error code and
        /// message go to Error.
        /// </summary>
        private bool WiFiAuthorize(string readMac, string sn, out IndependentAuthRsp AuthRsp, byte wifiProtocolVer)
        {
            IndependentAuthReq independentAuthReq = new IndependentAuthReq();
            independentAuthReq.mac = readMac;//设备MAC
            independentAuthReq.requestId = m_requestId;
            independentAuthReq.tokenId = m_info.m_tokenInfo.id;
            independentAuthReq.stationCode = m_info.m_stationCode;
            independentAuthReq.sftVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            independentAuthReq.sn = sn;
            // True exactly for protocol versions 0 to 2, the same cut-off used for the uuid
            // scheme.
            independentAuthReq.lexin = wifiProtocolVer < 3;

            AuthRsp = CalrebexCloudIf.IndependentAuth(independentAuthReq, "1.0");
            if (!AuthRsp.success)
                return Error(AuthRsp.errorCode, AuthRsp.errorMsg);
            return true;
        }

        /// <summary>
        /// Validates what was read back after the reset: the module's access key and the uuid built
        /// as in WiFiAuth. It always sends the fixed default hotspot name and an empty password,
        /// whatever WriteConfigInfo wrote.
        /// </summary>
        private bool WiFiAuthValidate(string readMac, string sn, ConfigInfoReqAndRsp getConfigInfoRsp, byte wifiProtocolVer)
        {
            IndependentValidateReq independentValidateReq = new IndependentValidateReq();
            independentValidateReq.mac = readMac;//设备MAC
            independentValidateReq.requestId = m_requestId;
            independentValidateReq.tokenId = m_info.m_tokenInfo.id;
            independentValidateReq.stationCode = m_info.m_stationCode;
            independentValidateReq.sftVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            independentValidateReq.sn = sn;
            independentValidateReq.accessKey = getConfigInfoRsp.Auzkey;
            if (wifiProtocolVer < 3)
                independentValidateReq.uuid = getConfigInfoRsp.Prod_idx + readMac;
            else
                independentValidateReq.uuid = getConfigInfoRsp.Uuid;
            independentValidateReq.wifiHotspotName = "SmartLife";
            independentValidateReq.wifiPassword = "";
            independentValidateReq.lexin = wifiProtocolVer < 3;
            IndependentValidateRsp independentValidateRsp = CalrebexCloudIf.IndependentValidate(independentValidateReq, "1.0");
            if (!independentValidateRsp.success)
                return Error(independentValidateRsp.errorCode, independentValidateRsp.errorMsg);
            return true;
        }

        /// <summary>
        /// Sends the same fields as WiFiAuthValidate but without a request id, to the cloud's check
        /// interface. This overload of the public WiFiAuthCheck is chosen by its four arguments.
        /// </summary>
        private bool WiFiAuthCheck(string readMac, string sn, ConfigInfoReqAndRsp getConfigInfoRsp, byte wifiProtocolVer)
        {
            IndependentCheckReq independentCheckReq = new IndependentCheckReq();
            independentCheckReq.mac = readMac;
            independentCheckReq.tokenId = m_info.m_tokenInfo.id;
            independentCheckReq.stationCode = m_info.m_stationCode;
            independentCheckReq.sftVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            independentCheckReq.sn = sn;
            independentCheckReq.accessKey = getConfigInfoRsp.Auzkey;
            if (wifiProtocolVer < 3)
                independentCheckReq.uuid = getConfigInfoRsp.Prod_idx + readMac;
            else
                independentCheckReq.uuid = getConfigInfoRsp.Uuid;
            independentCheckReq.wifiHotspotName = "SmartLife";
            independentCheckReq.wifiPassword = "";
            independentCheckReq.lexin = wifiProtocolVer < 3;
            IndependentCheckRsp independentCheckRsp = CalrebexCloudIf.IndependentCheck(independentCheckReq,"1.0");
            if (!independentCheckRsp.success)
                return Error(independentCheckRsp.errorCode, independentCheckRsp.errorMsg);
            return true;
        }
        /// <summary>
        /// Sends the uuid with one key entry of type key, holding the psk read from the module. It
        /// fails with the cloud's error code if the cloud rejects it.
        /// </summary>
        private bool CheckSecretKey(string uuid, string pskKey)
        {
            CheckSecretKeyReq checkSecretKeyReq = new CheckSecretKeyReq();
            checkSecretKeyReq.uuid = uuid;
            KeysItem keysItem = new KeysItem();
            keysItem.type = KeyType.key;
            keysItem.val = pskKey;
            checkSecretKeyReq.keys.Add(keysItem);
            var checkSecretKeyRsp = CalrebexCloudIf.CheckSecretKey(checkSecretKeyReq, "1.0");

            if (!checkSecretKeyRsp.success)
            {
                return Error(checkSecretKeyRsp.errorCode, checkSecretKeyRsp.errorMsg);
            }
            return true;
        }

        /// <summary>
        /// 在wifi测试模式下，进行安全芯片双向授权流程。
        /// </summary>
        private bool ChipEncrypt(ref EncryptChipInitRsp encryptChipInitrsp)
        {
            BaseRsp resp;
            // Two-way chip authentication. The chip app is selected, then chip init returns the
            // chip id, randomA and a first auth code. The cloud answers with randomB and a second
            // code, which are sent down to the chip. Each failing step returns through Error with
            // an empty code and a text message.
            if (!m_server.SelectEncryptChipApp(out resp, 1, 10, 300) || !resp.Ret)
                return Error("", "选择Lumio应用失败");

            if (!m_server.EncryptChipInit(out encryptChipInitrsp, 3, 5, 300))
                return Error("", "安全芯片初始化失败");

            SecretAuthReqParas secretAuthReqParas = new SecretAuthReqParas
            {
                chipId = encryptChipInitrsp.selChipID,
                randomA = encryptChipInitrsp.randomA,
                secureCode1 = encryptChipInitrsp.authCode1,
            };
            var secretAuthRspParas = CalrebexCloudIf.SecretAuth(secretAuthReqParas, "1.0");
            if (!secretAuthRspParas.success)
            {
                return Error("", "调用双向认证云端接口报错：" + secretAuthRspParas.errorMsg);
            }

            // randomB and secureCode2 go from the cloud response to the chip unchanged.
            EncryptChipDownLinkAuthReq encryptChipDownLinkAuthReq = new EncryptChipDownLinkAuthReq();
            encryptChipDownLinkAuthReq.randomB = secretAuthRspParas.result.randomB;
            encryptChipDownLinkAuthReq.authCode2 = secretAuthRspParas.result.secureCode2;

            BaseRsp EncryptChipDownLinkAuthRsp;
            if (!m_server.EncryptChipDownLinkAuth(encryptChipDownLinkAuthReq, out EncryptChipDownLinkAuthRsp, 3, 5, 300) || !EncryptChipDownLinkAuthRsp.Ret)
                return Error("", "下行认证失败：");
            return true;
        }

        /// <summary>
        /// 写证书文件至存储器。
        /// </summary>
        public bool WriteCertificateAndPrivateKey(string cert,string privateKey, int CRC32Cert,int CRC32PrivateKey)
        {
            // Both contents must be non-empty. The error detail gives the private key only by
            // length but includes the certificate text in full.
            if(string.IsNullOrEmpty(cert) || string.IsNullOrEmpty(privateKey))
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_WRITE_PRIVATE_KEY_OR_CERT_CONTENT_IS_EMPTY,
                    string.Format("privateKey length={0},certContent={1}", privateKey?.Length ?? 0, cert));

            // The certificate partition is written first; if it fails, the private key is not
            // written.
            if (!WriteConfigPartition(KV_KEY.deviceCertificate, cert, CRC32Cert))
                return false;
            if (!WriteConfigPartition(KV_KEY.privateKey, privateKey, CRC32PrivateKey))
                return false;
            return true;
        }

        /// <summary>
        /// Writes one value in three phases: start announces the key and total length, data sends
        /// slices at increasing offsets, and finish sends the CRC32. Each phase tells no response
        /// apart from Ret false. A null response is accepted, because resp?.Ret == false is false
        /// for null.
        /// </summary>
        public bool WriteConfigPartition(KV_KEY key, string value, int CRC32)
        {
            BaseRsp resp = new BaseRsp();
            GeneralConfigPartitionStartReq generalConfigPartitionStartReq = new GeneralConfigPartitionStartReq();
            generalConfigPartitionStartReq.key = key.ToString();
            // size is the string length in characters, and the offsets below count characters too.
            generalConfigPartitionStartReq.size = value.Length;
            if (!m_server.GeneralConfigWritePartitionStart(generalConfigPartitionStartReq, out resp, 1, 5, 300))
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_WRITE_START_PARTITION_NO_RETURN,
                    string.Format("Key={0}", key.ToString()));
            if(resp?.Ret == false)
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_WRITE_START_PARTITION_RETURN_FALSE,
                    string.Format("Key={0}", key.ToString()));
            for (int i = 0; i < value.Length;)
            {
                GeneralConfigPartitionDataReq generalConfigPartitionDataReq = new GeneralConfigPartitionDataReq();
                // With a limit of 1024 and a 2500-character value, slices start at 0, 1024 and
                // 2048 with lengths 1024, 1024 and 452. An empty value sends no data packets, only
                // start and finish.
                int length = Math.Min(value.Length - i, m_server.MAX_PARTITION_PACKAGE_SIZE);
                generalConfigPartitionDataReq.key = key.ToString();
                generalConfigPartitionDataReq.value = value.Substring(i, length);
                generalConfigPartitionDataReq.offset = i;
                if(!m_server.GeneralConfigWritePartitionData(generalConfigPartitionDataReq, out resp, 1, 5, 300))
                    return Error(ErrorCode.E_IndependAuth.COMMON_KV_WRITE_PARTITION_DATA_NO_RETURN,
                    string.Format("Key={0}", key.ToString()));
                if (resp?.Ret == false)
                    return Error(ErrorCode.E_IndependAuth.COMMON_KV_WRITE_PARTITION_DATA_RETURN_FALSE,
                    string.Format("Key={0}", key.ToString()));
                // i advances by the slice just sent, so the last slice ends exactly at
                // value.Length.
                i += length;
            }
            GeneralConfigPartitionFinishReq generalConfigPartitionFinishReq = new GeneralConfigPartitionFinishReq();
            generalConfigPartitionFinishReq.key = key.ToString();
            // The CRC32 is the caller's value; nothing is computed from value here.
            generalConfigPartitionFinishReq.crc32 = CRC32;
            if(!m_server.GeneralConfigWritePartitionFinish(generalConfigPartitionFinishReq, out resp, 1, 10, 300))
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_WRITE_PARTITION_FINISH_NO_RETURN,
                    string.Format("Key={0}", key.ToString()));
            if (resp?.Ret == false)
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_WRITE_PARTITION_FINISH_RETURN_FALSE,
                    string.Format("Key={0}", key.ToString()));
            return true;
        }

        /// <summary>
        /// Writes a whole value in a single command, unlike WriteConfigPartition. Only an explicit
        /// ret of false fails; a null response counts as success.
        /// </summary>
        public bool WriteKeyValueOnce(KV_KEY key, string value)
        {
            GeneralConfigWriteOnceRsp GeneralConfigWriteOnceRsp = new GeneralConfigWriteOnceRsp();
            GeneralConfigWriteOnceReq GeneralConfigWriteOnceReq = new GeneralConfigWriteOnceReq();
            GeneralConfigWriteOnceReq.key = key.ToString();
            GeneralConfigWriteOnceReq.value = value;
            if (!m_server.GeneralConfigWriteOnce(GeneralConfigWriteOnceReq, out GeneralConfigWriteOnceRsp, 1, 5, 300))
                return Error(IndependentAuthorize.ErrorCode.E_IndependAuth.COMMON_KV_WRITE_ONCE_NO_RETURN, 
                    string.Format("Key={0}", key.ToString()));
            if (GeneralConfigWriteOnceRsp != null && !GeneralConfigWriteOnceRsp.ret)
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_WRITE_ONCE_RETURN_FALSE, 
                    string.Format("Key={0}", key.ToString()));
            return true;
        }

        /// <summary>
        /// Reads the CRC32 the module holds for key and fails if it differs from crc32. With a null
        /// response, neither the ret check nor the comparison runs, and the method returns true.
        /// </summary>
        public bool CheckKeyValueCRC32(KV_KEY key, int crc32)
        {
            GeneralConfigReadCRC32Rsp GeneralConfigReadCRC32Rsp = new GeneralConfigReadCRC32Rsp();
            GeneralConfigReadCRC32Req GeneralConfigReadCRC32Req = new GeneralConfigReadCRC32Req();
            GeneralConfigReadCRC32Req.key = key.ToString();
            if (!m_server.GeneralConfigReadCRC32(GeneralConfigReadCRC32Req, out GeneralConfigReadCRC32Rsp, 1, 5, 300))
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_READ_CRC32_NO_RETURN,
                    string.Format("Key={0}", key.ToString()));
            if (GeneralConfigReadCRC32Rsp != null && !GeneralConfigReadCRC32Rsp.ret)
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_READ_CRC32_RETURN_FALSE,
                    string.Format("Key={0}", key.ToString()));
            if (GeneralConfigReadCRC32Rsp != null
                && GeneralConfigReadCRC32Rsp.crc32 != crc32)
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_CHECK_CRC_FAIL,
                    string.Format("Key={0}", key.ToString()));
            return true;
        }

        /// <summary>
        /// Reads a value in one command. If the server call fails or the response's ret is false,
        /// it returns before assigning, so value keeps its old content.
        /// </summary>
        public bool ReadKeyValueOnce(KV_KEY key,ref string value)
        {
            GeneralConfigReadOnceRsp GeneralConfigReadOnceRsp = new GeneralConfigReadOnceRsp();
            GeneralConfigReadOnceReq GeneralConfigReadOnceReq = new GeneralConfigReadOnceReq();
            GeneralConfigReadOnceReq.key =  key.ToString();
            if (!m_server.GeneralConfigReadOnce(GeneralConfigReadOnceReq, out GeneralConfigReadOnceRsp, 1, 5, 300))
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_READ_ONCE_NO_RETURN,
                    string.Format("Key={0}", key.ToString()));
            if (GeneralConfigReadOnceRsp != null && !GeneralConfigReadOnceRsp.ret)
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_READ_ONCE_RETURN_FALSE,
                    string.Format("Key={0}", key.ToString()));
            value = GeneralConfigReadOnceRsp.value;
            return true;
        }
    }
}
