/*
 * Carries out the single steps of authorizing a ZigBee module on the production line, over a
 * serial link and a cloud service. Each public method sends one command through the shared
 * zigbeeComServer, or makes one remote call, reads the reply and returns a bool. When a step
 * fails, the caller reads the details afterwards from three shared places: the logInfo record
 * passed to Log.Log.SetInfo, errorMsgInfo.Msg and the ErrorCode property. These hold whatever the
 * latest failing step wrote. The token data that the firmware check, GPIO test, config steps and
 * cloud calls read arrives through a Messenger registration, so it must be broadcast before those
 * steps run. Cloud steps also report text, a number and a color through the setContent callback.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight.Messaging;
using EvriVan.Common;
using EvriVan.Help;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.ModuleType.Zigbee;
using Calrebex.Module.ProtocolServer.WiFiCom;
using CalrebexCloudIfLib;
using SequenceInfoReq = Calrebex.Module.ProtocolServer.WiFiCom.SequenceInfoReq;
using SequenceInfoRsp = Calrebex.Module.ProtocolServer.WiFiCom.SequenceInfoRsp;
using BaseRsp = EvriVan.ModuleType.Zigbee.BaseRsp;
using EnterTestModeRsp = EvriVan.ModuleType.Zigbee.EnterTestModeRsp;

namespace EvriVan.BLL
{
    /// <summary>
    /// One instance wraps one communication server. Steps share its fields, so calls are expected
    /// one after another, with the caller reading ErrorCode or errorMsgInfo after a false return.
    /// </summary>
    public class ZigBeeAuthorizeBLL
    {
        //声明代理类型
        private Action<string, double, Color> setContent;
        /// <summary>
        /// Filled only when the connection's parameters are ComPortParas. With any other parameter
        /// type the null-conditional leaves it null.
        /// </summary>
        private readonly string _portName;
        /// <summary>
        /// Stores the server and the display callback, then subscribes to "BllTokenInfo" messages.
        /// Until the first such message arrives, tokenInfo stays null.
        /// </summary>
        public ZigBeeAuthorizeBLL(ZigbeeComServer _zigbeeComServer, Action<string, double, Color> a)
        {
            zigbeeComServer = _zigbeeComServer;
            setContent = a;
            _portName = (zigbeeComServer.ConnectEntity.GetParas() as Calrebex.Model.ComPortParas)?.PortName;
            // Every later "BllTokenInfo" message replaces tokenInfo as a whole. A step that reads
            // the token after the message arrives uses the new object.
            Messenger.Default.Register<TokenInfoModel>(this, "BllTokenInfo", msg =>
            {
                tokenInfo = msg;
            });
            // Created here so failing steps can set Msg without a null check. logInfo, by
            // contrast, is never created in this class and must be assigned by the caller before
            // any step runs.
            errorMsgInfo = new ErrorMsgInfoModel();
            // Starts empty and is only ever overwritten by failures. A later successful step does
            // not clear it.
            ErrorCode = string.Empty;
        }

        public SettingModel SetModel;
        /// <summary>
        /// Shared log record. Each step overwrites Message and Result and then hands the same
        /// object to Log.Log.SetInfo, so nothing from a previous step is kept in it.
        /// </summary>
        public LogBurnAuthorizeInfo logInfo { get; set; }
        public ZigbeeComServer zigbeeComServer { get; set; }
        public TokenInfoModel tokenInfo { get; set; }
        /// <summary>
        /// Most failing steps set Msg. Its own ErrorCode is set only by SwitchTestMode and
        /// GPIOTest, while the ErrorCode property below is set by most failures.
        /// </summary>
        public ErrorMsgInfoModel errorMsgInfo;
        /// <summary>
        /// Code of the latest recorded failure, as a string. TokenRegister, CloudCheck and
        /// TokenCloudCheck copy the cloud's own errorCode into it instead of a fixed value.
        /// </summary>
        public string ErrorCode { get; set; }
        /// <summary>
        /// Tries up to 160 times to switch the module into test mode and returns true at the first
        /// accepted attempt. rsp gets whatever the last server call wrote through its out argument,
        /// so after a full failure it holds the reply of the 160th attempt.
        /// </summary>
        public bool SwitchTestMode(EnterTestModeReq req, ref EnterTestModeRsp rsp)
        {
            try
            {
                // There is no delay in this loop itself. The time between attempts is whatever
                // each server call spends waiting for its reply.
                for (int i = 0; i < 160; i++)
                {
            
                if (zigbeeComServer.SwitchTestMode(req, out rsp,2,30))
                {
                    return true;
                }
                }
                // Reached only after all 160 attempts failed. Unlike most other steps, this one
                // also fills errorMsgInfo.ErrorCode.
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110011");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                errorMsgInfo.ErrorCode = "110011";
                ErrorCode="110011";
                return false;
            }
            catch (Exception ex)
            {
                // The exception is printed and rethrown unchanged. The caller still receives it,
                // and no failure fields are set on this path.
                Console.WriteLine(ex);
                throw;
            }

        }
        /// <summary>
        /// 固件指纹
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public bool FirmwareFingerprint(ref GetFirmwareFingerRsp rsp)
        {
            try
            {

                // The receive buffer is cleared once, before the first attempt. The second and
                // third attempts run without another clear.
                zigbeeComServer.ConnectEntity.ClearBuffer();
                for (int i = 0; i < 3; i++)
                {
                if (zigbeeComServer.GetMasterFirmwareFinger(out rsp,50,60))
                {


                    if (rsp.Ret)
                    {
                        // An empty name or version is reported as its own failure, 110021. It is
                        // checked before the comparison so it is never reported as a mismatch.
                        if ((string.IsNullOrEmpty(rsp.FirmwareName))||(string.IsNullOrEmpty(rsp.FirmwareVer)))
                        {
                            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110021");
                            logInfo.Result = false;
                            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                            errorMsgInfo.Msg = logInfo.Message;
                            ErrorCode="110021";
                            return false;
                        }
                        // The null-conditional chain turns a missing token or result into null.
                        // Any non-empty firmware name then differs from it, so this case is
                        // reported as mismatch 110022.
                        if ((rsp.FirmwareName!=tokenInfo?.result?.Fingerprint)||(rsp.FirmwareVer!=tokenInfo?.result?.FirmwareVersion))
                        {
                            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110022");
                            logInfo.Result = false;
                            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                            // Puts the module's values next to the token's so the difference is
                            // visible. Example: firmware "A 1.0" against token "A 1.1" gives the
                            // lines "Firmware：A 1.0" and "Token：A 1.1".
                            errorMsgInfo.Msg = logInfo.Message + "\nFirmware：" + rsp?.FirmwareName +" "+rsp?.FirmwareVer+ "\nToken："+tokenInfo?.result?.Fingerprint +" "+ tokenInfo?.result?.FirmwareVersion;
                            ErrorCode="110022";
                            return false;
                        }
                        // Only this path logs a successful match. No error fields are touched.
                        logInfo.Message = "固件指纹匹配成功";
                        logInfo.Result = true;
                        Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                        return true;
                    }
                    else
                    {
                        // The module answered but with Ret false. This ends the method at once,
                        // without using the remaining attempts.
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110023");
                        logInfo.Result = false;
                        Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode="110023";
                        return false;
                    }
                }
                }
                // Reached only when all three server calls failed.
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110024");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode="110024";
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }


        }

        /// <summary>
        /// Runs one of two GPIO tests, chosen by IsNewGpio in the reply from SwitchTestMode. The
        /// new form sends the cloud-provided sequence list and the old form sends no payload.
        /// Neither form retries.
        /// </summary>
        public bool GPIOTest(EnterTestModeRsp enterTestModeRsp)
        {
           
            // Cleared before both branches, so each test starts on an empty receive buffer.
            zigbeeComServer.ConnectEntity.ClearBuffer();

     
            if (enterTestModeRsp.IsNewGpio)
            {
               
                SequenceInfoReq req = new SequenceInfoReq();
                // tokenInfo itself must already be set here. The nested SequenceConfigInfo, result
                // and list may each be missing, which the null-conditional chain turns into null.
                req.G = tokenInfo.SequenceConfigInfo?.result?.sequenceInfos;
                // A null or empty sequence list means there are no pins to test. The step then
                // logs a success and returns true instead of failing.
                if (req.G == null || !req.G.Any())
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("拉取不到云端GPIO测试引脚,不需要进测GPIO测试");
                    logInfo.Result = true;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    return true;
                    
                }

                SequenceInfoRsp rsp;
                // Sends the sequence list with the arguments 400 and 20. A false return means no
                // usable reply and leads to code 110032 below.
                if (zigbeeComServer.NewTestGPIO(req, out rsp, 400, 20))
                {


                    if (rsp.Ret)
                    {
                        logInfo.Message = "GPIO测试成功";
                        logInfo.Result = true;
                        Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                        return true;
                    }
                    else
                    {
                        // When the module lists failing groups, each one is appended as " Group:"
                        // plus its value. For example, groups 1 and 3 give " Group:1 Group:3" on a
                        // new line after the message.
                        if (rsp.G != null && rsp.G.Any())
                        {
                            string GroupInfo = string.Empty;
                            foreach (var VARIABLE in rsp.G)
                            {
                                GroupInfo += " Group:" + VARIABLE;
                            }

                            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110031") + "\n" + GroupInfo;
                            
                        }
                        else
                        {
                            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110031");
                        }
                        
                        logInfo.Result = false;
                        Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        errorMsgInfo.ErrorCode = "110031";
                        ErrorCode="110031";
                        return false;
                    }
                }
                // No usable reply to the new-style test. The old-style branch uses the same code,
                // 110032, so ErrorCode alone does not show which branch ran.
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110032");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                errorMsgInfo.ErrorCode = "110032";
                ErrorCode="110032";
                return false;

                
            }
            else
            {
                BaseRsp rsp;
                // The old-style test carries no request body. Rejection and missing reply map to
                // the same 110031 and 110032 codes as the new style.
                if (zigbeeComServer.TestGPIO(out rsp, 400, 20))
                {
                    if (rsp.Ret)
                    {
                        logInfo.Message = "GPIO测试成功";
                        logInfo.Result = true;
                        Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                        return true;
                    }
                    else
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110031");
                        logInfo.Result = false;
                        Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        errorMsgInfo.ErrorCode = "110031";
                        ErrorCode="110031";
                        return false;
                    }
                }
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110032");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                errorMsgInfo.ErrorCode = "110032";
                ErrorCode="110032";
                return false;

                
            }
        }

        /// <summary>
        /// Reads the MAC in one attempt. Success depends only on the server call's return value,
        /// and the MAC read is appended to the success log text.
        /// </summary>
        public bool GetMac(ref MACRsp rsp)
        {
            // The buffer is cleared so that this single read starts on an empty receive buffer.
            zigbeeComServer.ConnectEntity.ClearBuffer();
            if (zigbeeComServer.ReadMAC(out rsp,200,50))
            {
                logInfo.Message = "获取Mac成功" + rsp.MAC;
                logInfo.Result = true;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                return true;
            }
            logInfo.Message =Function.GetThemeDictionarytostring("Lang_110072");
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode="110072";
            return false;
        }

        /// <summary>
        /// 参数文件下载
        /// </summary>
        /// <returns></returns>
        public bool ParametricFileTransfer()
        {
            zigbeeComServer.ConnectEntity.ClearBuffer();
            // Passed by ref, so the reader may replace this 200000-byte array. The CRC below is
            // computed over whatever array config refers to afterwards, not only the file's bytes.
            byte[] config = new byte[200000];
            Function.ReadFileToByteArray(tokenInfo.ConfigPath, ref config);
            ConfigRsp rsp;
            if (zigbeeComServer.DownloadConfig( config, out rsp,3,1000))
            {
                if (rsp.Ret)
                {
                    int crc32 = FileToCRC32.GetCRC32(config);
                    // The module's CRC arrives as hex text and is parsed as Int32 with HexNumber.
                    // Text with the top bit set becomes negative, for example "FFFFFFFF" gives -1,
                    // which matches a signed local result of the same bits.
                    if (crc32 == Int32.Parse((rsp.Crc32), System.Globalization.NumberStyles.HexNumber))
                    {
                        return true;
                    }
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110243");
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    // Both CRCs are appended as signed decimals, local value first. For example,
                    // the message ends in "123:-45".
                    errorMsgInfo.Msg = logInfo.Message+crc32+":"+Int32.Parse((rsp.Crc32), System.Globalization.NumberStyles.HexNumber);
                    ErrorCode = "110243";
                    return false;
                }
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110242");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110242";
                return false;
            }

            // The download call itself failed, so no CRC comparison took place.
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110241");
         
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110241";
            return false;
        }

        /// <summary>
        /// 参数文件校验
        /// </summary>
        /// <returns></returns>
        public bool CheckParametricFile()
        {
            zigbeeComServer.ConnectEntity.ClearBuffer();
            byte[] config = new byte[200000];
            // The local file is read again here rather than taken from the download step, so this
            // check can run on its own.
            Function.ReadFileToByteArray(tokenInfo.ConfigPath, ref config);
            ConfigRsp rsp;
            
            if (zigbeeComServer.QueryConfig(out rsp,3,1000))
            {
                if (rsp.Ret)
                {
                    int crc32 = FileToCRC32.GetCRC32(config);
                    // Same signed hex parse as in the download step. A stored config matches only
                    // if the module's CRC, read as Int32, equals the local value.
                    if (crc32 == Int32.Parse((rsp.Crc32), System.Globalization.NumberStyles.HexNumber))
                    {
                        return true;
                    }
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110253");
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message+crc32+":"+Int32.Parse((rsp.Crc32), System.Globalization.NumberStyles.HexNumber);
                    ErrorCode = "110253";
                    return false;
                }
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110252");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110252";
                return false;
            }

            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110251");
           
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110251";
            return false;
        }
        /// <summary>
        /// Rssi检测
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public bool TestRF(RFTestReq req, ref RFTestRsp rsp)
        {
            zigbeeComServer.ConnectEntity.ClearBuffer();
            // Uses the arguments 200 and 100 with a single attempt. A false return leads to 110063
            // below.
            if (zigbeeComServer.TestRF(req, out rsp, 200,100))
            {
                // The text "false" is checked before any number parsing, so it never reaches
                // int.Parse.
                if (rsp.Recieve == "false")
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110062");
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110062";
                    return false;
                }
                else if (int.Parse(rsp.Recieve) >= 18)
                {
                    // The received value is appended to the success text so the logged line shows
                    // the actual reading.
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_01006") + rsp.Recieve;
                    logInfo.Result = true;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    return true;
                }
                else if (int.Parse(rsp.Recieve) < 18)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110061") +rsp.Recieve;
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110061";
                    return false;
                }
                else
                {
                    logInfo.Message = "RSSI检测失败：未知错误";
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    return false;
                }


            }
            // The test call itself produced no usable reply.
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110063");
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110063";
            return false;
        }
        /// <summary>
        /// 蓝牙RSSI测试
        /// </summary>
        /// <param name="req"></param>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public bool BleRssiTest(ZigbeeBleRssiTestReq req, ref ZigbeeBleRssiTestRsp rsp,int rssiMinValue = -80)
        {
            // Cleared once, before the loop. Later attempts reuse the buffer without clearing it.
            zigbeeComServer.ConnectEntity.ClearBuffer();
            for (int j = 0; j < 3; j++)
            {
            // When this call fails, the attempt is skipped silently, with no log entry. The loop
            // just moves to the next index.
            if (zigbeeComServer.ZigbeeBleRssiTest(req, out rsp,400,10))
            {
                if (rsp.Ret)
                {
                        if (rsp.Rssi >= rssiMinValue)
                        {
                            logInfo.Message = "Ble测试成功";
                            logInfo.Result = true;
                            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                            return true;
                        }

                      
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110051") +" RSSI："+ rsp.Rssi;
                        logInfo.Result = false;
                        Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                        // j reaches 2 only on the third attempt. Earlier weak readings write the
                        // log but leave errorMsgInfo and ErrorCode untouched.
                        if (j >= 2)
                        {
                            errorMsgInfo.Msg = logInfo.Message;
                            ErrorCode = "110051";
                            return false;
                        }
                        
                        continue;
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110052");
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    // The final code reflects the third attempt alone. For example, two weak
                    // readings followed by a refusal end with 110052, not 110051.
                    if (j >= 2)
                    {
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110052";
                        return false;
                    }
                    continue;
                }
            }
            }
            // Reached when the third attempt's server call failed, whatever the first two
            // returned. For example, two weak readings and then no reply give 110053.
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110053");
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110053";
            return false;
        }

        /// <summary>
        /// //写入PID
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public bool SetPid(PIDReq req)
        {
            zigbeeComServer.ConnectEntity.ClearBuffer();
            BaseRsp rsp;
            if (zigbeeComServer.WritePID(req, out rsp, 250,20))
            {
                if (rsp.Ret)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_01026");
                    logInfo.Result = true;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    return true;
                }
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110262");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110262";
                return false;
            }
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110261");
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110261";
            return false;
        }

        /// <summary>
        /// 获取key
        /// </summary>
        /// <param name="getMacRsp"></param>
        /// <param name="rspParas"></param>
        /// <param name="Sn"></param>
        /// <returns></returns>
        public bool Register(MACRsp getMacRsp, ref AuthModelRsp rspParas, string Sn,string requestId)
        {
            dynamic p = new ExpandoObject();
            // tokenInfo and its result must be present. Otherwise this line throws before any
            // request is sent.
            p.tokenId = tokenInfo.result.Id;
            p.sn = Sn;
            p.sftVersion = SoftwareInfo.SftVersion;
            p.mac = getMacRsp.MAC;
            p.requestId = requestId;
            rspParas = CalrebexCloudHelp.CallRemoteInterface<dynamic, AuthModelRsp>(p, "s.pt.dev.production.auth");
            // A null reply is treated as a network problem (110081), separate from a refusal by
            // the cloud (110082).
            if (rspParas==null)
            {
                // On the display path, failures pass -1 with red, and a success here passes 0.8
                // with dark orange.
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1,
                    Style.BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }

            if (rspParas.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_GetKeySuccess"), 0.8,
                    Style.BackgroundColor.DarkOrangeColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_GetKeySuccess");
                logInfo.Result = true;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                return true;
            }
            setContent(Function.GetThemeDictionarytostring("Lang_GetKeyFailed"), -1,
                Style.BackgroundColor.RedColor);
            // The cloud's errorMsg is appended after a comma so the refusal reason appears in the
            // log and in errorMsgInfo.
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110082") +","+ rspParas.errorMsg;
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110082";
            return false;
        }
        /// <summary>
        /// 获取tokenKey
        /// </summary>
        /// <param name="getMacRsp"></param>
        /// <param name="rspParas"></param>
        /// <param name="Sn"></param>
        /// <returns></returns>
        public bool TokenRegister(MACRsp getMacRsp, ref AuthModelRsp rspParas, string Sn)
        {
            dynamic p = new ExpandoObject();
            p.tokenId = tokenInfo.result.Id;
            p.sn = Sn;
            p.sftVersion = SoftwareInfo.SftVersion;
            p.mac = getMacRsp.MAC;
            // The reply is written to rspParas before any check, so the caller sees it on every
            // return path.
            rspParas = CalrebexCloudHelp.CallRemoteInterface<dynamic, AuthModelRsp>(p, "s.pt.dev.production.token.auth");
            if (rspParas==null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1,
                    Style.BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }

            if (rspParas.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_GetKeySuccess"), 0.8,
                    Style.BackgroundColor.DarkOrangeColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_GetKeySuccess");
                logInfo.Result = true;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                return true;
            }
            setContent(Function.GetThemeDictionarytostring("Lang_GetKeyFailed"), -1,
                Style.BackgroundColor.RedColor);
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110082") +","+ rspParas.errorMsg;
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            // This may be null or empty if the cloud sends no code, unlike the fixed codes used
            // elsewhere.
            ErrorCode = rspParas.errorCode;
            return false;
        }
        /// <summary>
        /// 写入授权key
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public bool SetAuzkey(AuzkeyReq req)
        {
            zigbeeComServer.ConnectEntity.ClearBuffer();
            BaseRsp rsp;
            if (zigbeeComServer.SetAuzkey(req, out rsp,300,10))
            {
                if (rsp.Ret)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_01040");
                    logInfo.Result = true;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    return true;
                }
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110402");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110402";
                return false;
            }
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110401");
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110401";
            return false;
        }

        /// <summary>
        /// 读取授权key
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public bool GetAuzkey(ref AuzkeyRsp rsp)
        {
            zigbeeComServer.ConnectEntity.ClearBuffer();
            if (zigbeeComServer.GetAuzkey(out rsp,300,10))
            {
                if (rsp.Ret)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_01041");
                    logInfo.Result = true;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    return true;
                }
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110412");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110412";
                return false;
            }
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110411");
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110411";
            return false;
        }

        /// <summary>
        /// 读取PID
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public bool GetPid(ref PIDRsp rsp)
        {
            zigbeeComServer.ConnectEntity.ClearBuffer();
            for (int i = 0; i < 3; i++)
            {
            if (zigbeeComServer.ReadPID(out rsp,150,30))
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_01027");
                logInfo.Result = true;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                return true;

            }
            }
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110271");
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110271";
            return false;
        }

        /// <summary>
        /// 获取固件授权key
        /// </summary>
        /// <param name="FirmwareKey"></param>
        /// <param name="mac"></param>
        /// <returns></returns>
        public bool GetFirmwareKey(ref string FirmwareKey, string mac)
        {
            // tokenInfo.result must be present. Otherwise building the request throws before the
            // call is made.
            var resp =
                CalrebexCloudIf.GetModuleSign(new GetModuleSignReqParas()
                {
                    mac = mac,

                    tokenId = tokenInfo.result.Id,
                    firmwareName = "calrebex_zigbee"
                }, "1.0");
            if (resp == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1,
                    Style.BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }

            // On success the display receives 0.86, between the 0.8 used by Register and the 0.95
            // used by the validation steps.
            if (resp.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_01029"), 0.86,
                    Style.BackgroundColor.DarkOrangeColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_01029");
                logInfo.Result = true;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                // The signature is copied only after the success log is written. Callers use this
                // value for SetFirmwareKey.
                FirmwareKey = resp.result.sign;
                return true;
            }
            setContent(Function.GetThemeDictionarytostring("Lang_11029"), -1,
                Style.BackgroundColor.RedColor);
            // The cloud's errorMsg is appended directly, without a separator, to the failure text.
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110292") + resp.errorMsg;
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110292";
            return false;
            
        }

        /// <summary>
        /// Writes a firmware key to the module in one attempt with the arguments 300 and 10. 110301
        /// means no reply and 110302 means refused.
        /// </summary>
        public bool SetFirmwareKey(WriteFirmwareKeyReq req)
        {
            zigbeeComServer.ConnectEntity.ClearBuffer();
            BaseRsp rsp;
            if (zigbeeComServer.WriteFirmwareKey(req, out rsp,300,10))
            {
                if (rsp.Ret)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_01029");
                    logInfo.Result = true;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    return true;
                }
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110302");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110302";
                return false;
            }
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110301");
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110301";
            return false;
        }

        /// <summary>
        /// Reports the finished device to a validation interface named by validate, which has a
        /// default. The MAC is sent twice, as mac and as uuid, together with the accessKey from an
        /// earlier authorization reply. A successful check updates only the display and writes no
        /// log entry.
        /// </summary>
        public bool CloudCheck(MACRsp macRsp, AuthModelRsp Rsp, string Sn, string requestId, string nodecode,
            string validate = "s.pt.dev.production.auth.validate")
        {
            dynamic p = new ExpandoObject();
            p.tokenId = tokenInfo.result.Id;
            p.mac = macRsp.MAC;
            p.requestId = requestId;
            // When Rsp.result is null, the null-conditional sends a null accessKey instead of
            // throwing. Rsp itself must not be null.
            p.accessKey = Rsp.result?.accessKey;
            p.uuid = macRsp.MAC;
            p.sftVersion = SoftwareInfo.SftVersion;
            p.sn = Sn;
            p.nodeCode = nodecode;
            ValidateRsp rspParas = CalrebexCloudHelp.CallRemoteInterface<dynamic, ValidateRsp>(p, validate);
            if (rspParas==null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1,
                    Style.BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }

            if (rspParas.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_CloudValidateSuccess"), 0.95,
                    Style.BackgroundColor.DarkOrangeColor);
                return true;
            }
            setContent(Function.GetThemeDictionarytostring("Lang_CloudValidateFailed"), -1,
                Style.BackgroundColor.RedColor);
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_CloudValidateFailed") + rspParas.errorMsg;
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            // Copies the cloud's own errorCode, so its format follows the cloud's reply rather
            // than the 11xxxx codes.
            ErrorCode = rspParas.errorCode;
            return false;
        }
        /// <summary>
        /// Works like CloudCheck without request id and node code, and the interface name must
        /// always be given. On success it updates the shared token's counts and broadcasts the
        /// token again.
        /// </summary>
        public bool TokenCloudCheck(MACRsp macRsp, AuthModelRsp Rsp, string Sn, string validate)
        {
            dynamic p = new ExpandoObject();
            p.tokenId = tokenInfo.result.Id;
            p.mac = macRsp.MAC;
            p.accessKey = Rsp.result?.accessKey;
            p.uuid = macRsp.MAC;
            p.sftVersion = SoftwareInfo.SftVersion;
            p.sn = Sn;
            ValidateRsp rspParas = CalrebexCloudHelp.CallRemoteInterface<dynamic, ValidateRsp>(p, validate);
            if (rspParas==null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1,
                    Style.BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }

            if (rspParas.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_CloudValidateSuccess"), 0.95,
                    Style.BackgroundColor.DarkOrangeColor);
                // Amount is overwritten only for a replacement token. UsedAmount is taken from
                // successAmount on every successful check.
                if (tokenInfo.result.TokenReplacement)
                {
                    tokenInfo.result.Amount = rspParas.result.amount;
                }
                tokenInfo.result.UsedAmount = rspParas.result.successAmount;
                // Sent under "TokenInfo", not under "BllTokenInfo", which this class listens to.
                // The broadcast therefore does not reach this class's own registration.
                Messenger.Default.Send(tokenInfo, "TokenInfo"); 
                return true;
            }
            setContent(Function.GetThemeDictionarytostring("Lang_CloudValidateFailed"), -1,
                Style.BackgroundColor.RedColor);
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_CloudValidateFailed") + rspParas.errorMsg;
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = rspParas.errorCode;
            return false;
        }
        //替补校验
        public bool ReplacementCheck(string mac, string sn,string uuid, string tokenId, string authKey)
        {
            var req = new ReplacementInfoReq
            {
                Mac = mac,
                Sn = sn,
                Uuid = uuid,
                TokenId = tokenId,
                AuthKey = authKey
            };
            // A null reply is handled like in the other cloud steps, with code 110081.
            var rspParas = CalrebexCloudHelp.ReplacementInfoCheck(req);
            if (rspParas == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, Style.BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }

            if (rspParas.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementCheckSuccess"), 0.95, Style.BackgroundColor.DarkOrangeColor);
                return true;
            }
            setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementCheckFailed"), -1, Style.BackgroundColor.RedColor);
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_TokenReplacementCheckFailed") + rspParas.errorMsg;
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            return false;
        }
        //替补上报
        public bool ReplacementSnAdd(string sn,string tokenId)
        {
            var req = new ReplacementSnAddReq()
            {
                Sn = sn,
                TokenId = tokenId,
            };
            var rspParas = CalrebexCloudHelp.ReplacementSnAdd(req);
            if (rspParas == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, Style.BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }

            if (rspParas.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementAddSuccess"), 0.95, Style.BackgroundColor.DarkOrangeColor);
                return true;
            }
            setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementAddFailed"), -1, Style.BackgroundColor.RedColor);
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_TokenReplacementAddFailed") + rspParas.errorMsg;
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            return false;
        }
        //替补Sn拉取
        public bool ReplacementSnGet(string sn, string tokenId, ref ReplacementSnGetRsp rspParas)
        {
            var req = new ReplacementSnGetReq()
            {
                Sn = sn,
                TokenId = tokenId
            };
            // The reply is assigned before any check, so the caller receives it on every return,
            // including a refused one.
            rspParas = CalrebexCloudHelp.ReplacementSnGet(req);
            
            if (rspParas == null)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, Style.BackgroundColor.RedColor);
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110081";
                return false;
            }

            if (rspParas.success)
            {
                setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementSnGetSuccess"), 0, Style.BackgroundColor.DarkOrangeColor);
                return true;
            }
            setContent(Function.GetThemeDictionarytostring("Lang_TokenReplacementSnGetFailed"), -1, Style.BackgroundColor.RedColor);
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_TokenReplacementSnGetFailed") + rspParas.errorMsg;
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            return false;
       
        }
        /// <summary>
        /// Downloads the file at the token's PowerParamFileUrl, decodes it with the system default
        /// encoding into CountryCodeV2 for the caller, then writes it to the module. The order
        /// matters: the module write uses the text just downloaded.
        /// </summary>
        public bool SetCountryCodeV2(TokenInfoModel takeInfo,ref string CountryCodeV2)
        {
            string strUrl = takeInfo.result.PowerParamFileUrl;
            // GetResponse throws a WebException on an HTTP error status instead of returning a
            // response, so those errors leave the method as exceptions.
            var request = (HttpWebRequest)WebRequest.Create(strUrl);
            var response = request.GetResponse() as HttpWebResponse;
             Stream stream = response?.GetResponseStream();
             BaseRsp rsp;
            if (response!=null)
            {
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    // The response is closed only after its stream has been fully copied into
                    // memory.
                    response.Close();
                    byte[] datas = memory.ToArray();
                    CountryCodeV2 = Encoding.Default.GetString(datas);
                }
            }
            else
            {
                // This early false writes no log entry, message or error code.
                return false;
            }
            // Uses the arguments 1, 10 and 300. The codes here are the reverse of most steps:
            // 110111 means the module refused and 110112 means no reply.
            if (zigbeeComServer.SetCountryCodeV2(CountryCodeV2.ToBytes(), out rsp,1,10,300))
            {
                if (rsp.Ret)
                {
                    logInfo.Message = "写入国家码成功";
                    logInfo.Result = true;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    return true;
                }
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110111");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110111";
                return false;
            }
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110112");
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110112";
            return false;
        }

        /// <summary>
        /// Reads the country data back and compares it, decoded with the default encoding, to the
        /// expected text. The comparison is ordinal and exact, so any difference in a single
        /// character gives 110123.
        /// </summary>
        public bool GetCountryCodeV2(string CountryCode)
        {
            zigbeeComServer.ConnectEntity.ClearBuffer();
            byte[] response;

            // Uses the arguments 50, 60 and 300. A successful call with a null response is kept
            // apart as 110121, and a failed call is 110122.
            if (zigbeeComServer.GetCountryCodeV2(out response,50,60,300))
            {
                if (response!=null)
                {
                    string responseStr = Encoding.Default.GetString(response);
                    // Usually given the CountryCodeV2 string that SetCountryCodeV2 produced. For
                    // example, "CN" against "CN " fails because of the trailing space.
                    if (CountryCode == responseStr)
                    {
                        logInfo.Message = "读取国家码成功";
                        logInfo.Result = true;
                        Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                        return true;
                    }
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110123");
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110123";
                    return false;
                }
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110121");
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110121";
                return false;
            }
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_110122");
            logInfo.Result = false;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            errorMsgInfo.Msg = logInfo.Message;
            ErrorCode = "110122";
            return false;
        }
    }
}
