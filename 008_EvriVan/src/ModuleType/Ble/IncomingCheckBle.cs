/*
 * Runs incoming-inspection checks against a BLE module over a BleComServer. Each check reports
 * text and a pass flag through a callback and also returns a boolean; checks marked with
 * IncomingChcek carry a display name and key. The constructor takes the server and sets its
 * logging and header byte. EnterTestMode stores its response for GetCountryCode, so it must run
 * before that check. The SSID, IMEI, SN, firmware key and authorization checks pass without
 * contacting the module.
 */
using System;
using System.Linq;
using EvriVan.Model.Attribute;
using Calrebex.Module;
using Calrebex.Module.ProtocolServer.BleCom;

namespace EvriVan.ModuleType.Ble
{
    public class IncomingCheckBle : abstractIncomingCheck
    {
        private BleComServer bleComServer;
        private EnterTestModeRsp enterTestModeRsp;

        public IncomingCheckBle(ref ICommunicationServer _bleComServer)
        {
            // For any server that is not a BleComServer the cast yields null and the setup below
            // is skipped.
            bleComServer = _bleComServer as BleComServer;
            if (bleComServer != null)
            {
                bleComServer.logoutput = true;
                // Sets the first byte of the server's Header array to 0x66 before any command is
                // sent.
                bleComServer.Header[0] = 0x66;
            }
        }

        /// <summary>
        /// 对应模块进入测试模式
        /// </summary>
        /// <returns></returns>
        public override bool EnterTestMode()
        {
            bleComServer.ConnectEntity.ClearBuffer();
            // Up to 80 attempts, each passing 2 and 40. The response from the last call stays in
            // enterTestModeRsp for GetCountryCode, even when every attempt fails.
            for (int i = 0; i < 80; i++)
            {
                if (bleComServer.SwitchTestMode(out enterTestModeRsp, 2, 40))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// 读取模块Mac地址
        /// </summary>
        [IncomingChcek("MAC检测", "MacCheck")]
        public override bool GetMac(Action<string, bool> callback)
        {
            bleComServer.ConnectEntity.ClearBuffer();
            GetConfigInfoRsp configInfo;
            // Passes 40 and 50. A reply with Ret true yields the pair-reversed MAC; Ret false
            // reports the firmware error text; no reply reports that no MAC came back. The last
            // two both return false.
            if (bleComServer.GetConfigInfo(out configInfo,40,50))
            {
                if (configInfo.Ret)
                {
                    callback(GetReverseMac(configInfo.Mac), configInfo.Ret);
                    return true;
                }
                else
                {
                    callback("固件返回错误信息", configInfo.Ret);
                }
            }
            else
            {
                callback($"固件没有返回MAC信息", false);
            }

            return false;
        }

        /// <summary>
        /// 获取反转后的Mac
        /// 例如：原Mac：FFD305A27502 
        ///       反转Mac：02 75 A2 05 D3 FF
        /// </summary>
        /// <param name="mac">需要反转的mac</param>
        /// <returns></returns>
        private string GetReverseMac(string mac)
        {
            char[] chArray = mac.ToArray();

            char[] chRetArray = new char[chArray.Length];

            // Reverses the order of two-character pairs and keeps each pair intact: even i copies
            // chArray[n-i-2], odd i copies chArray[n-i]. For FFD305A27502 (n=12), i=0 takes index
            // 10 '0' and i=1 takes index 11 '2', and the full result is 0275A205D3FF. An empty
            // string returns empty. With an odd length the last even i gives index -1 and throws
            // IndexOutOfRangeException.
            for (int i = 0; i < chArray.Length; i++)
            {
                if (i%2==0)
                {
                    chRetArray[i] = chArray[chArray.Length - i-2];
                }
                else
                {
                    chRetArray[i] = chArray[chArray.Length - i];
                }
            }

            string strRet = "";
            foreach (var ch in chRetArray)
            {
                strRet += ch;
            }
            return strRet;
        }
        /// <summary>
        /// 读取程序固件名
        /// </summary>
        [IncomingChcek("固件名称检测", "FirmwareNameCheck")]
        public override bool GetFirmwareName(Action<string, bool> callback)
        {

            bleComServer.ConnectEntity.ClearBuffer();

            // Up to two requests, each passing 40 and 50. The loop continues only when no reply
            // arrives; any reply, success or error, ends the method.
            for (int i = 0; i < 2; i++)//TY003用于防止读取的固件名为空尝试二次读取如果没有收到数据回复则读取结束
            {
                GetMasterFirmwareFingerRsp firmware_name;
                if (bleComServer.GetMasterFirmwareFinger(out firmware_name, 40, 50))
                {
                    if (firmware_name.Ret)
                    {
                        callback(firmware_name.MasterFirmwareName, firmware_name.Ret);
                        return true;
                    }
                    callback("固件返回错误信息", firmware_name.Ret);
                    return false;
                }
            }
            callback($"固件没有返回固件名称信息", false);

            return false;
        }
        /// <summary>
        /// 读取程序固件版本
        /// </summary>
        [IncomingChcek("固件版本检测", "FirmwareVersionCheck")]
        public override bool GetFirmwareVersion(Action<string, bool> callback)
        {

            bleComServer.ConnectEntity.ClearBuffer();
            // Sends the same request as GetFirmwareName, but reports MasterFirmwareVer from the
            // reply.
            for (int i = 0; i < 2; i++)//TY003用于防止读取的固件版本为空尝试二次读取如果没有收到数据回复则读取结束
            {
                GetMasterFirmwareFingerRsp firmware_ver;
                if (bleComServer.GetMasterFirmwareFinger(out firmware_ver, 40, 50))
                {
                    if (firmware_ver.Ret)
                    {
                        callback(firmware_ver.MasterFirmwareVer, firmware_ver.Ret);
                        return true;
                    }
                    else
                    {
                        callback("固件返回错误信息", firmware_ver.Ret);
                        return false;
                    }
                }
            }
            callback($"固件没有返回固件版本信息", false);

            return false;
        }
        /// <summary>
        /// 读取模块国家码并判断是否与预设值一致
        /// </summary>
        [IncomingChcek("国家码检测", "CountryCodeCheck")]
        public override bool GetCountryCode(Action<string, bool> callback)
        {
            // Reads the response stored by EnterTestMode, so that method must run first. When that
            // response does not flag a country, the check passes with a note and sends no request.
            if (enterTestModeRsp.IsCountry)
            {
                bleComServer.ConnectEntity.ClearBuffer();
                GetCountryCodeRsp countryCode;
                if (bleComServer.GetCountry(out countryCode,50,60))
                {
                    if (countryCode.Ret)
                    {
                        callback(countryCode.Country, countryCode.Ret);
                        return true;
                    }
                    else
                    {
                        callback("固件返回错误信息", countryCode.Ret);
                        return false;
                    }
                }

                callback("固件没有返回国家码信息", false);

                return false;
            }
            else
            {
                callback( "不需要检测国家码", true);
                return true;
            }
        }

        [IncomingChcek("SSID检测", "SsidCheck")]
        public override bool GetSsid(Action<string, bool> callback)
        {
            // Like the IMEI, SN, firmware key and authorization checks below, this reports a pass
            // with a note and sends nothing to the module.
            callback("不需要检测SSID", true);
            return true;
        }

        /// <summary>
        /// 读取模块RSSI值并判断是否与选择的预设信号值对应
        /// </summary>
        [IncomingChcek("信号强度检测", "SignalCheck")]
        public override bool GetSignal(Action<string, bool, int> callback, object req)
        {
            bleComServer.ConnectEntity.ClearBuffer();
            // req is read dynamically and must expose Ssid and Signal; Signal is parsed as an
            // integer threshold.
            BleFunctionTestReq Req = new BleFunctionTestReq()
            {
                Ssid = ((dynamic)req).Ssid
            };
            // Two attempts, each passing 400 and 10; only a missing reply leads to the second
            // attempt.
            for (int i = 0; i < 2; i++)
            {
                BleFunctionTestRsp bleFunctionTestRsp;
                if (bleComServer.BleFunctionTest(Req, out bleFunctionTestRsp,400,10))
                {
                    if (bleFunctionTestRsp.Ret)
                    {
                        // Passes when the reported RSSI is at least the threshold. For example,
                        // RSSI -55 against Signal -60 passes and -65 fails, and the RSSI goes to
                        // the callback either way. Non-numeric text throws FormatException from
                        // int.Parse.
                        if ((int.Parse(bleFunctionTestRsp.Rssi) >= int.Parse(((dynamic)req).Signal)) == true)
                        {
                            callback(string.Empty, true, int.Parse(bleFunctionTestRsp.Rssi));
                            return true;
                        }
                        else
                        {
                            callback(string.Empty, false, int.Parse(bleFunctionTestRsp.Rssi));
                            return false;
                        }
                    }
                    else
                    {
                        callback("固件返回错误信息", false, 0);
                        return false;
                    }

                }
            }
            callback("固件没有返回信号强度信息", false, 0);

            return false;
        }
        /// <summary>
        /// 读取并判断产品PID
        /// </summary>
        [IncomingChcek("PID检测", "PidCheck")]
        public override bool GetPid(Action<string, bool> callback)
        {
            bleComServer.ConnectEntity.ClearBuffer();
            GetConfigInfoRsp PidInfo;
            if (bleComServer.GetConfigInfo(out PidInfo,40,50))
            {
                if (PidInfo.Ret)
                {
                    // The PID goes through the same pair reversal as the MAC before it is
                    // reported.
                    callback(GetReverseMac(PidInfo.Pid), PidInfo.Ret);
                    return true;
                }
                // A reply with Ret false reports the firmware error and falls through to return
                // false.
                callback("固件返回错误信息", PidInfo.Ret);
            }
            else
            {
                callback("固件没有返回PID信息", false);
            }
            return false;
        }
        [IncomingChcek("IMEI检测", "IMEICheck")]
        public override bool GetIMEI(Action<string, bool> callback)
        {
            callback("不需要检测IMEI", true);
            return true;
        }

        /// <summary>
        /// 读取并判断sn号
        /// </summary>
        [IncomingChcek("SN检测", "SnCheck")]
        public override bool GetSn(Action<string, bool> callback)
        {
            callback("不需要检测Sn", true);
            return true;
        }

        /// <summary>
        /// 读取并判断固件Key
        /// </summary>
        [IncomingChcek("固件key检测", "FirmwarekeyCheck")]
        public override bool GetFirmwarekeyCheck(Action<string, bool> callback)
        {
            callback("不需要检测固件key", true);
            return true;
        }
        /// <summary>
        /// 读取并判断授权状态
        /// </summary>
        [IncomingChcek("授权检测", "AuthCheck")]
        public override bool GetauthStatus(Action<string, bool> callback)
        {
            callback("本地不需要检测授权状态", true);
            return true;
        }
    }

}
