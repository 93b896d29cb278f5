/*
 * Runs identification and authorization checks against a WiFi module and turns each reply into a
 * text-and-flag report. The constructor keeps the shared WiFiComServer that every other member
 * talks through. Each check that sends a request first clears the connection's receive buffer,
 * then tries the request a fixed number of times and stops at the first reply. A reply with Ret
 * true reports the value read, a reply with Ret false reports a fixed error text, and no reply
 * after all attempts reports a fixed no-information text. EnterTestMode is a separate step that
 * accepts or rejects the module by the protocol version it reports.
 */
using System;
using EvriVan.Model.Attribute;
using Calrebex.Module;
using Calrebex.Module.ProtocolServer.WiFiCom;

namespace EvriVan.ModuleType.WiFi
{
    /// <summary>
    /// Each check reports its text and pass flag through param and also returns that flag as a
    /// bool; the checks that are not needed report and return true.
    /// </summary>
    public class IncomingCheckWiFi : abstractIncomingCheck
    {
        /// <summary>
        /// The argument is cast with as, so a server that is not a WiFiComServer leaves the field
        /// null and logging stays off. Every other member dereferences the field directly, so they
        /// all need a WiFiComServer here.
        /// </summary>
        public IncomingCheckWiFi(ref ICommunicationServer _wifiComServer)
        {
            wiFiComServer = _wifiComServer as WiFiComServer;
            if (wiFiComServer != null) wiFiComServer.logoutput = true;

        }
        /// <summary>
        /// Makes up to 100 attempts to switch the module into test mode, passing 10 and 6 to
        /// SwitchTestMode. The first successful reply ends the loop. Protocol versions 1 to 4 give
        /// true, while 0 or any other value gives false without another attempt. If no attempt
        /// succeeds, the result is false.
        /// </summary>
        public override bool EnterTestMode()
        {
            // Clearing before the first request discards bytes left from earlier exchanges, so the
            // reply that is read comes after this point.
            wiFiComServer.ConnectEntity.ClearBuffer();
            // The out argument below reassigns this field on every attempt, so after the loop it
            // holds whatever the last call produced.
            enterTestModeRsp = new EnterTestModeRsp();
            for (int i = 0; i < 100; i++)
            {
                if (wiFiComServer.SwitchTestMode(out enterTestModeRsp, 10, 6))
                {
                    switch (enterTestModeRsp.ProtocolVersion)
                    {
                        case 0:
                            return false;
                        case 1:
                            return true;
                        case 2:
                            return true;
                        case 3:
                            return true;
                        case 4:
                            return true;
                        default:
                            return false;
                    }
                }
                continue;
            }
            return false;
        }
        /// <summary>
        /// Up to 4 attempts, each passing 40 and 50 to GetMacAndMuid. Only the MAC from the reply
        /// is reported; a reply with Ret false ends the check at once instead of being retried.
        /// </summary>
        [IncomingChcek("MAC检测", "MacCheck")]
        public override bool GetMac(Action<string, bool> param)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            for (int i = 0; i < 4; i++)
            {
                GetMacAndMuidRsp getMacAndMuidFwRsp;
                if (wiFiComServer.GetMacAndMuid(out getMacAndMuidFwRsp, 40, 50))
                {
                    if (getMacAndMuidFwRsp.Ret)
                    {
                        param(getMacAndMuidFwRsp.Mac, getMacAndMuidFwRsp.Ret);
                        return true;
                    }
                    else
                    {
                        param("固件返回错误信息", getMacAndMuidFwRsp.Ret);
                        return false;
                    }
                }
                continue;
            }
            param("固件没有返回MAC信息", false);
            return false;
        }
        /// <summary>
        /// Shares the fingerprint request with GetFirmwareVersion but reports only the firmware
        /// name. The two checks each send their own request, so running both queries the module
        /// twice.
        /// </summary>
        [IncomingChcek("固件名称检测", "FirmwareNameCheck")]
        public override bool GetFirmwareName(Action<string, bool> param)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            for (int i = 0; i < 4; i++)
            {
                GetMasterFirmwareFingerRsp getMasterFirmwareFingerRsp;
                if (wiFiComServer.FirmwareFingerprint(out getMasterFirmwareFingerRsp, 40, 50))
                {
                    if (getMasterFirmwareFingerRsp.Ret)
                    {
                        param(getMasterFirmwareFingerRsp.MasterFirmwareName, getMasterFirmwareFingerRsp.Ret);
                        return true;
                    }
                    else
                    {
                        param("固件返回错误信息", getMasterFirmwareFingerRsp.Ret);
                        return false;
                    }
                }
                continue;
            }
            param("固件没有返回固件名称信息", false);
            return false;
        }
        /// <summary>
        /// Same fingerprint request and retry pattern as GetFirmwareName, but the version field of
        /// the reply is reported.
        /// </summary>
        [IncomingChcek("固件版本检测", "FirmwareVersionCheck")]
        public override bool GetFirmwareVersion(Action<string, bool> param)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            for (int i = 0; i < 4; i++)
            {
                GetMasterFirmwareFingerRsp getMasterFirmwareFingerRsp;
                if (wiFiComServer.FirmwareFingerprint(out getMasterFirmwareFingerRsp, 40, 50))
                {
                    if (getMasterFirmwareFingerRsp.Ret)
                    {
                        param(getMasterFirmwareFingerRsp.MasterFirmwareVer, getMasterFirmwareFingerRsp.Ret);
                        return true;
                    }
                    else
                    {
                        param("固件返回错误信息", getMasterFirmwareFingerRsp.Ret);
                        return false;
                    }
                }
                continue;
            }
            param("固件没有返回固件版本信息", false);
            return false;
        }
        /// <summary>
        /// The dynamic req must carry Ssid and Signal at run time. The reply's Rssi and req.Signal
        /// are both read with int.Parse, so non-numeric text throws rather than failing the check.
        /// For example, Rssi "-45" against Signal "-60" gives -45 &gt;= -60, so the check passes
        /// and reports -45. Only 2 attempts are made, with 400 and 10 passed. The third callback
        /// value is the measured RSSI, or 0 when no usable reply arrived.
        /// </summary>
        [IncomingChcek("信号强度检测", "SignalCheck")]
        public override bool GetSignal(Action<string, bool, int> param, dynamic req)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            var wifiFunctionTestReq = new WifiFunctionTestReq
            {
                Ssid = (string)req.Ssid
            };
            for (int i = 0; i < 2; i++)
            {
                WifiFunctionTestRsp wifiFunctionTestRsp;
                if (wiFiComServer.WifiFunctionTest(wifiFunctionTestReq, out wifiFunctionTestRsp, 400, 10))
                {
                    if (wifiFunctionTestRsp.Ret)
                    {
                        // The pass rule is RSSI greater than or equal to the threshold; an RSSI of
                        // exactly the threshold passes.
                        if (((int.Parse(wifiFunctionTestRsp.Rssi) >= int.Parse(req.Signal))))
                        {
                            param(string.Empty, true, int.Parse(wifiFunctionTestRsp.Rssi));
                            return true;
                        }
                        else
                        {
                            param(string.Empty, false, int.Parse(wifiFunctionTestRsp.Rssi));
                            return false;
                        }
                    }
                    else
                    {
                        param("固件返回错误信息", false, 0);
                        return false;
                    }
                }
                continue;
            }
            param("固件没有返回信号强度信息", false, 0);
            return false;
        }
        /// <summary>
        /// Reads the configuration info in up to 2 attempts with 50 and 60, and reports the AP SSID
        /// from it.
        /// </summary>
        [IncomingChcek("SSID检测", "SsidCheck")]
        public override bool GetSsid(Action<string, bool> param)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            for (int i = 0; i < 2; i++)
            {

                ConfigInfoReqAndRsp configInfoReqAndRsp;
                if (wiFiComServer.GetConfigInfo(out configInfoReqAndRsp, 50, 60))
                {
                    if (configInfoReqAndRsp.Ret)
                    {
                        param(configInfoReqAndRsp.ApSsid, configInfoReqAndRsp.Ret);
                        return true;
                    }
                    else
                    {
                        param("固件返回错误信息", configInfoReqAndRsp.Ret);
                        return false;
                    }
                }
                continue;
            }
            param("固件没有返回SSID信息", false);
            return false;
        }
        /// <summary>
        /// Unlike the other checks there is no retry loop. A single GetCountryCode call without a
        /// reply goes straight to the no-information failure.
        /// </summary>
        [IncomingChcek("国家码检测", "CountryCodeCheck")]
        public override bool GetCountryCode(Action<string, bool> param)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            GetCountryCodeRsp getCountryCodeRsp;
            if (wiFiComServer.GetCountryCode(out getCountryCodeRsp, 50, 60))
            {
                if (getCountryCodeRsp.Ret)
                {
                    param(getCountryCodeRsp.Country, getCountryCodeRsp.Ret);
                    return true;
                }
                else
                {
                    param("固件返回错误信息", getCountryCodeRsp.Ret);
                    return false;
                }
            }
            param("固件没有返回国家码信息", false);
            return false;
        }
        /// <summary>
        /// Reports success without contacting the module; the same holds for the SN, firmware key
        /// and authorization checks below.
        /// </summary>
        [IncomingChcek("PID检测", "PidCheck")]
        public override bool GetPid(Action<string, bool> param)
        {
            param("不需要检测PID", true);
            return true;
        }
        /// <summary>
        /// Sends the same configuration request as GetSsid, but the outcome depends on whether Imei
        /// is non-empty, not on Ret. A reply with an empty IMEI fails the check at once and is not
        /// retried.
        /// </summary>
        [IncomingChcek("IMEI检测", "IMEICheck")]
        public override bool GetIMEI(Action<string, bool> param)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            for (int i = 0; i < 2; i++)
            {
                ConfigInfoReqAndRsp configInfoReqAndRsp;
                if (wiFiComServer.GetConfigInfo(out configInfoReqAndRsp, 50, 60))
                {
                    if (!string.IsNullOrEmpty(configInfoReqAndRsp.Imei))
                    {
                        param(configInfoReqAndRsp.Imei, true);
                        return true;
                    }
                    else
                    {
                        param("固件返回错误信息", false);
                        return false;
                    }
                }
                continue;
            }
            param("固件没有返回IMEI信息", false);
            return false;
        }
        [IncomingChcek("SN检测", "SnCheck")]
        public override bool GetSn(Action<string, bool> param)
        {
            param("不需要检测Sn", true);
            return true;
        }
        [IncomingChcek("固件key检测", "FirmwarekeyCheck")]
        public override bool GetFirmwarekeyCheck(Action<string, bool> param)
        {
            param("不需要检测固件key", true);
            return true;
        }
        [IncomingChcek("授权检测", "AuthCheck")]
        public override bool GetauthStatus(Action<string, bool> param)
        {
            param("本地不需要检测授权状态", true);
            return true;
        }

        /// <summary>
        /// GetFFSAuthState is called with no timing arguments, unlike the other requests, up to 4
        /// times. A reply with Ret false means the FFS authorization flag was not read and ends the
        /// check. Only a missing reply leads to another attempt.
        /// </summary>
        [IncomingChcek("FFS检测", "FFSCheck")]
        public override bool FFSCheck(Action<string, bool> param)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            for (int i = 0; i < 4; i++)
            {
                BoolTestRsp readFFSAuthStateRsp;
                if (wiFiComServer.GetFFSAuthState(out readFFSAuthStateRsp))
                {
                    if (readFFSAuthStateRsp.Ret)
                    {
                        param("读取到FFS授权标识", true);
                        return true;
                    }
                    else
                    {
                        param("未读取到FFS授权标识", false);
                        return false;
                    }
                }
                continue;
            }
            param("FFSCkeck No Response", false);
            return false;
        }

        /// <summary>
        /// Mirrors FFSCheck for the HomeKit authorization flag, with the same 4 attempts and the
        /// same handling of false and missing replies.
        /// </summary>
        [IncomingChcek("HomeKit检测", "HomeKitCheck")]
        public override bool HomeKitCheck(Action<string, bool> param)
        {
            wiFiComServer.ConnectEntity.ClearBuffer();
            for (int i = 0; i < 4; i++)
            {
                BoolTestRsp getHomeKitAuthStateRsp;
                if (wiFiComServer.GetHomeKitAuthState(out getHomeKitAuthStateRsp))
                {
                    if (getHomeKitAuthStateRsp.Ret)
                    {
                        param("读取到HomeKit授权标识", true);
                        return true;
                    }
                    else
                    {
                        param("未读取到HomeKit授权标识", false);
                        return false;
                    }
                }
                continue;
            }
            param("HomeKitCheck No Response", false);
            return false;
        }

        /// <summary>
        /// Assigned only in the constructor and shared by every check, so all requests go over the
        /// one connection whose buffer each check clears.
        /// </summary>
        private WiFiComServer wiFiComServer;
        /// <summary>
        /// Written by EnterTestMode and read by no other member shown.
        /// </summary>
        private EnterTestModeRsp enterTestModeRsp;
    }
}
