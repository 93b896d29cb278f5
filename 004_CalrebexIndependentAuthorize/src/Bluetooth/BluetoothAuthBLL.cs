/*
 * Runs the Bluetooth production steps for one device serial number against a connected module and
 * the cloud service. BleAuth writes a fresh HID and asks the cloud to authorize the serial. It
 * then writes the returned access key, UUID and pair-reversed MAC, plus an optional product id,
 * certificate and private key. After that it resets the module, re-enters test mode, reads the
 * values back and has the cloud validate them. BleAuthCheck only reads the stored values and asks
 * the cloud to check them. Each step returns false through the inherited Error on failure, which
 * ends the sequence, and progress percentages are raised between steps.
 */
using System;
using System.Linq;
using System.Reflection;
using Calrebex.IndependentAuthorize.MessageCodes;
using Calrebex.IndependentAuthorize.ComServer.Model.Bluetooth;
using Calrebex.IndependentAuthorize.ComServer.Bluetooth;
using CalrebexCloudIfLib;

namespace Calrebex.IndependentAuthorize.Bluetooth
{
    public class BluetoothAuthBLL : Base.AuthBase
    {
        /// <summary>
        /// Module connection used for every device command. It is set by the constructor and must
        /// be non-null before any flow runs.
        /// </summary>
        public CalrebexBluetoothComServer m_server { get; set; }

        /// <summary>
        /// Replaces the base Info with the caller's, so the error code, message, language, token
        /// and station code are shared with the caller.
        /// </summary>
        public BluetoothAuthBLL(CalrebexBluetoothComServer server, Info _info, string requestId)
        {
            m_server = server;
            m_info = _info;
            m_requestId = requestId;
        }

        /// <summary>
        /// Expects the module to be in test mode already, since the first progress sent is
        /// EnterTestModeOK. enterTestModeRsp decides whether a product id and the certificate pair
        /// are written. Returns false at the first failing step, with m_info holding the error.
        /// </summary>
        public bool BleAuth(string sn, EnterTestModeRsp enterTestModeRsp)
        {
            try
            {
                // Progress values run from 15 to 90 in this flow; 100 is sent only by error
                // messages.
                SendProgressMessage(AuthMsgCode.EnterTestModeOK, 15);

                #region Write Hid

                if (!BleWriteHid())
                {
                    return false;
                }

                #endregion Write Hid

                #region authorize

                // The MAC is sent empty. The MAC, access key, UUID and certificate data used next
                // all come from this cloud response.
                if (!BleAuthorize("", sn, out var AuthRsp))
                {
                    return false;
                }
                SendProgressMessage(AuthMsgCode.RegisterOK, 40);

                #endregion authorize

                #region Write AccessKey UUID Mac To Module
                
                if (!BleWriteConfigInfo(AuthRsp, enterTestModeRsp))
                {
                    return false;    
                }
                SendProgressMessage(AuthMsgCode.WriteAuzKeyOK, 50);

                #endregion Write AccessKey UUID Mac To Module

                #region Write Product Configuration file

                // The certificate and private key are written only when the module's test-mode
                // response asks for them.
                if (enterTestModeRsp.IsNeedWriteDualAuthKeys)
                {
                    if (!WriteCertificateAndPrivateKey(AuthRsp.result.certificateContent, AuthRsp.result.privateKey, AuthRsp.result.crc32CertificateContent, AuthRsp.result.crc32PrivateKey))
                    {
                        return false;
                    }
                    SendProgressMessage(AuthMsgCode.WriteCertFileOK, 60);
                }

                #endregion Write Product Configuration file

                #region Reset Device

                // The module is reset after all writes and then switched into test mode again.
                // This way the read-back and validation use what it holds after restarting.
                if (!m_server.ResetModel(out var bytes, 1,10,1000))
                {
                    return Error(ErrorCode.E_IndependAuth.BLE_RESET_FAIL_NO_RETURN);
                }
                SendProgressMessage(AuthMsgCode.SoftResetOK, 60);

                #endregion Reset Device

                #region Switch Test Mode Again

                if (!BleSwitchTestMode(out var ReEnterTestModeRsp))
                {
                    return false;
                }
                SendProgressMessage(AuthMsgCode.ReEnterTestModeOK, 70);

                #endregion Switch Test Mode Again

                #region Read Access Key UUID Mac
                
                if (!BleReadConfigInfo(out var ReadConfigInfoRsp))
                {
                    return false;
                }
                SendProgressMessage(AuthMsgCode.ReadAuzKeyOK, 80);

                #endregion Read Access Key UUID Mac

                #region Validate

                // BleReadConfigInfo has already reversed the MAC back, so it is in the same pair
                // order the cloud returned during authorization.
                if (!BleAuthValidate(ReadConfigInfoRsp.MAC, sn, ReadConfigInfoRsp.Uuid, ReadConfigInfoRsp.Auzkey))
                {
                    return false;
                }
                SendProgressMessage(AuthMsgCode.AuthValidatenOK, 90);

                #endregion Validate

                return true;
            }
            catch (Exception ex)
            {
                // Wraps any exception with its stack trace as the message and the original as the
                // inner exception. Failures reported through Error return false instead of
                // throwing.
                throw new Exception(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Read-only variant: nothing is written to the module. It reads the stored access key,
        /// UUID and MAC and asks the cloud to check them against sn.
        /// </summary>
        public bool BleAuthCheck(string sn, EnterTestModeRsp enterTestModeRsp)
        {
            try
            {
                SendProgressMessage(AuthCheckMsgCode.EnterTestModeOK, 30);

                #region Read Access Key UUID Mac

                if (!BleReadConfigInfo(out var ReadConfigInfoRsp))
                {
                    return false;
                }
                SendProgressMessage(AuthCheckMsgCode.ReadAuzKeyOK, 60);

                #endregion Read Access Key UUID Mac

                #region Check

                if (!BleAuthCheck(ReadConfigInfoRsp.MAC, sn, ReadConfigInfoRsp.Uuid, ReadConfigInfoRsp.Auzkey))
                {
                    return false;
                }
                SendProgressMessage(AuthCheckMsgCode.AuthCheckOK, 90);

                #endregion Check

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.StackTrace, ex);
            }
        }

        private bool BleSwitchTestMode(out EnterTestModeRsp enterTestModeRsp)
        {
            return
                m_server.SwitchTestMode(out enterTestModeRsp, 200, 5, 10) ?
                true :
                Error(ErrorCode.E_IndependAuth.BLE_ENTER_TEST_MODE_FAIL);
        }

        private bool BleWriteConfigInfo(IndependentAuthRsp AuthRsp, EnterTestModeRsp enterTestModeRsp)
        {
            // An ExpandoObject is used so that a pid member exists only when WritePid is set.
            dynamic req = new System.Dynamic.ExpandoObject();
            req.auzkey = AuthRsp.result.accessKey;
            req.uuid = AuthRsp.result.uuid;
            // The cloud's MAC is written with its two-character groups in reverse order; see
            // GetReverseMac.
            req.mac = GetReverseMac(AuthRsp.result.mac);
            req.prod_test = false;
            if (enterTestModeRsp.WritePid)
            {
                req.pid = m_info.m_tokenInfo.productId;
            }
            // There are two failure kinds, each with its own code: no reply from the module, or a
            // reply whose Ret is false.
            if (!m_server.SetConfigInfo(req, out BaseRsp SetConfigInfoRsp))
            {
                return Error(ErrorCode.E_IndependAuth.BLE_WRITE_AUZKEY_FAIL_NO_RETURN);
            }
            return
                SetConfigInfoRsp.Ret ?
                true :
                Error(ErrorCode.E_IndependAuth.BLE_WRITE_AUZKEY_RETURN_FALSE);
        }

        private bool BleReadConfigInfo(out ConfigInfoReqAndRsp ReadConfigInfoRsp)
        {
            // A reply with Ret false is kept apart from no reply, so the error code tells which
            // one happened.
            if (!m_server.GetConfigInfo(out ReadConfigInfoRsp,1,5, 300))
            {
                return Error(ErrorCode.E_IndependAuth.BLE_READ_AUZKEY_FAIL_NO_RETURN);
            }
            if (!ReadConfigInfoRsp.Ret)
            {
                return Error(ErrorCode.E_IndependAuth.BLE_READ_AUZKEY_RETURN_FALSE);
            }
            // Reversed back so the MAC matches the order the cloud issued it in before it is
            // validated or checked.
            ReadConfigInfoRsp.MAC = GetReverseMac(ReadConfigInfoRsp.MAC);
            return true;
        }

        private bool BleWriteHid()
        {
            // Each call generates a new Snowflake id as decimal text, so a rerun writes a
            // different HID.
            var WriteHidReq = new WriteHidReq
            {
                Hid = GenerateHid("")
            };
            if (!m_server.WriteHid(WriteHidReq, out BaseRsp WriteHidRsp,1, 10, 100))
            {
                return Error(ErrorCode.E_IndependAuth.BLE_WRITE_HID_FAIL_NO_RETURN);
            }
            return
                WriteHidRsp.Ret ?
                true :
                Error(ErrorCode.E_IndependAuth.BLE_WRITE_HID_FAIL_RETURN_FALSE);
        }

        private bool BleAuthorize(string readMac, string sn, out IndependentAuthRsp AuthRsp)
        {
            // The request carries the token id, station code, this assembly's version and the
            // request id. A failed reply passes the cloud's own error code and message to Error.
            var AuthReq = new IndependentAuthReq();
            AuthReq.mac = readMac;
            AuthReq.requestId = m_requestId;
            AuthReq.tokenId = m_info.m_tokenInfo.id;
            AuthReq.stationCode = m_info.m_stationCode;
            AuthReq.sftVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            AuthReq.sn = sn;
            // AuthRsp is assigned even on failure, but BleAuth reads its result only after
            // success.
            AuthRsp = CalrebexCloudIf.IndependentAuth(AuthReq, "1.0");
            return
                AuthRsp.success ?
                true : 
                Error(AuthRsp.errorCode, AuthRsp.errorMsg);
        }

        private bool BleAuthValidate(string readMac, string sn, string readUuid, string readAccessKey)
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
            // The Wi-Fi hotspot name and password are always sent as empty strings.
            ValidateReq.wifiHotspotName = "";
            ValidateReq.wifiPassword = "";
            var ValidateRsp = CalrebexCloudIf.IndependentValidate(ValidateReq, "1.0");
            return
                ValidateRsp.success ?
                true :
                Error(ValidateRsp.errorCode, ValidateRsp.errorMsg);
        }

        private bool BleAuthCheck(string readMac, string sn, string readUuid, string readAccessKey)
        {
            // Unlike the validate request, the check request carries no request id.
            IndependentCheckReq CheckReq = new IndependentCheckReq();
            CheckReq.mac = readMac;
            CheckReq.tokenId = m_info.m_tokenInfo.id;
            CheckReq.stationCode = m_info.m_stationCode;
            CheckReq.sftVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            CheckReq.sn = sn;
            CheckReq.accessKey = readAccessKey;
            CheckReq.uuid = readUuid;
            CheckReq.wifiHotspotName = "";
            CheckReq.wifiPassword = "";
            var CheckRsp = CalrebexCloudIf.IndependentCheck(CheckReq, "1.0");
            return
                CheckRsp.success ?
                true :
                Error(CheckRsp.errorCode, CheckRsp.errorMsg);
        }

        /// <summary>
        /// Reverses the order of two-character groups while keeping the characters inside each
        /// group in place. An even index i takes position length-i-2 and an odd index takes
        /// length-i, so "A1B2C3D4E5F6" gives "F6E5D4C3B2A1". Applying it twice restores the input.
        /// An empty string gives an empty string. With an odd length the last index reads position
        /// -1 and throws.
        /// </summary>
        private string GetReverseMac(string mac)
        {
            char[] macArray = mac.ToArray();
            char[] reArray = new char[macArray.Length];
            for (int i = 0; i < macArray.Length; i++)
            {
                if (i % 2 == 0)
                {
                    reArray[i] = macArray[macArray.Length - i - 2];
                }
                else
                {
                    reArray[i] = macArray[macArray.Length - i];
                }
            }
            string reMac = "";
            foreach (char c in reArray)
            {
                reMac += c.ToString();
            }
            return reMac;
        }

        private String GenerateHid(String sn)
        {
            Snowflake snowflake = new Snowflake();
            return snowflake.GetId().ToString();
        }


        /// <summary>
        /// Writes the certificate first and the private key second, each with its own CRC32; a
        /// failed certificate write skips the key. Both strings must be non-empty.
        /// </summary>
        public bool WriteCertificateAndPrivateKey(string cert, string privateKey, int CRC32Cert, int CRC32PrivateKey)
        {
            if (string.IsNullOrEmpty(cert) || string.IsNullOrEmpty(privateKey))
            {
                // The error text shows the certificate in full. The private key appears only as
                // "***" when present; when it is empty, its empty or null value is shown.
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_WRITE_PRIVATE_KEY_OR_CERT_CONTENT_IS_EMPTY, $"privateKey={(string.IsNullOrEmpty(privateKey) ? privateKey : "***")}" + $",certContent={cert}");
            }
            if (!WriteConfigPartition(KV_KEY.deviceCertificate, cert, CRC32Cert))
            {
                return false;
            }
            if (!WriteConfigPartition(KV_KEY.privateKey, privateKey, CRC32PrivateKey))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Transfers in three phases. Start announces the key and total length. Data packets of at
        /// most MAX_PARTITION_PACKAGE_SIZE characters carry the value at rising offsets. Finish
        /// sends the CRC32 for the module to verify. Example with length 2500 and a maximum of
        /// 1024: packets go at offsets 0, 1024 and 2048 with lengths 1024, 1024 and 452.
        /// </summary>
        public bool WriteConfigPartition(KV_KEY key, String value, int CRC32)
        {
            BaseRsp WriteGeneralConfigPartitionDataRsp = new BaseRsp();

            ComServer.Model.Common.GeneralConfigPartitionStartReq GeneralConfigPartitionStartReq = new ComServer.Model.Common.GeneralConfigPartitionStartReq();
            GeneralConfigPartitionStartReq.key = key.ToString();
            // The size is the string's character count, not an encoded byte count.
            GeneralConfigPartitionStartReq.size = value.Length;
            if (!m_server.GeneralConfigWritePartitionStart(GeneralConfigPartitionStartReq, out WriteGeneralConfigPartitionDataRsp, 1, 5, 300))
            {
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_WRITE_START_PARTITION_NO_RETURN);
            }
            // A null reply counts as success here and in the later phases; only an explicit Ret of
            // false fails.
            if (WriteGeneralConfigPartitionDataRsp?.Ret == false)
            {
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_WRITE_START_PARTITION_RETURN_FALSE);
            }
            int offset = 0;
            // An empty value sends no data packets, only start and finish.
            while (offset < value.Length)
            {
                ComServer.Model.Common.GeneralConfigPartitionDataReq GeneralConfigPartitionDataReq = new ComServer.Model.Common.GeneralConfigPartitionDataReq();
                int SingleValueLength = Math.Min(value.Length - offset, (m_server as CalrebexBluetoothComServer).MAX_PARTITION_PACKAGE_SIZE);
                GeneralConfigPartitionDataReq.key = key.ToString();
                GeneralConfigPartitionDataReq.value = value.Substring(offset, SingleValueLength);
                GeneralConfigPartitionDataReq.offset = offset;
                if (!m_server.GeneralConfigWritePartitionData(GeneralConfigPartitionDataReq, out WriteGeneralConfigPartitionDataRsp, 1, 5, 300))
                {
                    return Error(ErrorCode.E_IndependAuth.COMMON_KV_WRITE_PARTITION_DATA_NO_RETURN);
                }
                if (WriteGeneralConfigPartitionDataRsp?.Ret == false)
                {
                    return Error(ErrorCode.E_IndependAuth.COMMON_KV_WRITE_PARTITION_DATA_RETURN_FALSE);
                }
                offset += SingleValueLength;
            }

            ComServer.Model.Common.GeneralConfigPartitionFinishReq GeneralConfigPartitionFinishReq = new ComServer.Model.Common.GeneralConfigPartitionFinishReq();
            GeneralConfigPartitionFinishReq.key = key.ToString();
            GeneralConfigPartitionFinishReq.crc32 = CRC32;
            if (!m_server.GeneralConfigWritePartitionFinish(GeneralConfigPartitionFinishReq, out WriteGeneralConfigPartitionDataRsp, 1, 10, 300))
            {
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_WRITE_PARTITION_FINISH_NO_RETURN);
            }
            return
               WriteGeneralConfigPartitionDataRsp?.Ret == false ?
               Error(ErrorCode.E_IndependAuth.COMMON_KV_WRITE_PARTITION_FINISH_RETURN_FALSE) :
               true
               ;
        }

        /// <summary>
        /// Sends the whole value in one command, unlike WriteConfigPartition. A null reply is
        /// treated as success.
        /// </summary>
        public bool WriteKeyValueOnce(KV_KEY key, string value)
        {
            ComServer.Model.Common.GeneralConfigWriteOnceRsp WriteGeneralConfigPartitionDataRsp = new ComServer.Model.Common.GeneralConfigWriteOnceRsp();

            ComServer.Model.Common.GeneralConfigWriteOnceReq GeneralConfigWriteOnceReq = new ComServer.Model.Common.GeneralConfigWriteOnceReq();
            GeneralConfigWriteOnceReq.key = key.ToString();
            GeneralConfigWriteOnceReq.value = value;
            if (!m_server.GeneralConfigWriteOnce(GeneralConfigWriteOnceReq, out WriteGeneralConfigPartitionDataRsp, 1, 5, 300))
            {
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_WRITE_ONCE_NO_RETURN);
            }
            return
                WriteGeneralConfigPartitionDataRsp == null ||
                WriteGeneralConfigPartitionDataRsp.ret ?
               true :
               Error(ErrorCode.E_IndependAuth.COMMON_KV_WRITE_ONCE_RETURN_FALSE);
        }


        /// <summary>
        /// Reads the CRC32 the module holds for key and compares it with crc32. A null reply fails
        /// as a CRC mismatch, and a reply with ret false fails with its own code.
        /// </summary>
        public bool CheckKeyValueCRC32(KV_KEY key, int crc32)
        {
            ComServer.Model.Common.GeneralConfigReadCRC32Rsp ReadGeneralConfigReadCRC32Rsp = new ComServer.Model.Common.GeneralConfigReadCRC32Rsp();

            ComServer.Model.Common.GeneralConfigReadCRC32Req GeneralConfigReadCRC32Req = new ComServer.Model.Common.GeneralConfigReadCRC32Req();
            GeneralConfigReadCRC32Req.key = key.ToString();
            if (!m_server.GeneralConfigReadCRC32(GeneralConfigReadCRC32Req, out ReadGeneralConfigReadCRC32Rsp, 1, 5, 300))
            {
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_READ_CRC32_NO_RETURN);
            }
            if (ReadGeneralConfigReadCRC32Rsp != null && !ReadGeneralConfigReadCRC32Rsp.ret)
            {
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_READ_CRC32_RETURN_FALSE);
            }
            return
                ReadGeneralConfigReadCRC32Rsp == null ||
                ReadGeneralConfigReadCRC32Rsp.crc32 != crc32 ?
               Error(ErrorCode.E_IndependAuth.COMMON_KV_CHECK_CRC_FAIL) :
               true;
        }

        /// <summary>
        /// value is changed only on success; when the module reports a failure, it keeps the
        /// caller's value.
        /// </summary>
        public bool ReadKeyValueOnce(KV_KEY key, ref string value)
        {
            ComServer.Model.Common.GeneralConfigReadOnceRsp ReadGeneralConfigReadOnceRsp = new ComServer.Model.Common.GeneralConfigReadOnceRsp();

            ComServer.Model.Common.GeneralConfigReadOnceReq GeneralConfigReadOnceReq = new ComServer.Model.Common.GeneralConfigReadOnceReq();
            GeneralConfigReadOnceReq.key = key.ToString();
            if (!m_server.GeneralConfigReadOnce(GeneralConfigReadOnceReq, out ReadGeneralConfigReadOnceRsp, 1, 5, 300))
            {
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_READ_ONCE_NO_RETURN);
            }
            if (ReadGeneralConfigReadOnceRsp != null && !ReadGeneralConfigReadOnceRsp.ret)
            {
                return Error(ErrorCode.E_IndependAuth.COMMON_KV_READ_ONCE_RETURN_FALSE);
            }
            value = ReadGeneralConfigReadOnceRsp.value;
            return true;
        }
    }
}
