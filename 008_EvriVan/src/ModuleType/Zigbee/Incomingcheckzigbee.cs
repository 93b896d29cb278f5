/*
 * Runs incoming checks on a Zigbee module through a ZigbeeComServer obtained by casting the
 * communication server given to the constructor. EnterTestMode has to run first, because it stores
 * the test-mode reply that GetPid later reads to decide whether the PID is checked. Each check
 * that talks to the module clears the connection's receive buffer, sends one kind of request with
 * a bounded number of attempts, and reports a message and a pass flag through the callback before
 * returning that same flag. The SSID, country code, IMEI, SN, firmware key and authorization
 * checks send nothing and always report a pass.
 */
using System;
using Calrebex.Module;
using EvriVan.Model.Attribute;
using EvriVan;

namespace EvriVan.ModuleType.Zigbee
{
    public class IncomingCheckZigbee : abstractIncomingCheck
    {
        ZigbeeComServer zigbeeComServer;
        /// <summary>
        /// Filled through the out argument of SwitchTestMode in EnterTestMode and stays null until
        /// then; GetPid reads its IsWritePid flag.
        /// </summary>
        private EnterTestModeRsp enterTestModeRsp;

        //有参数构造、外部传入强转变量对象
        public IncomingCheckZigbee(ref ICommunicationServer _zigbeeComServer)
        {
            // The as-cast yields null instead of throwing when the server is of another type, and
            // logoutput is then left unset.
            zigbeeComServer = _zigbeeComServer as ZigbeeComServer;
            if (zigbeeComServer != null )
            {
                zigbeeComServer.logoutput = true;
            }
        }

        #region 进入zigbee测试模式
        public override bool EnterTestMode()
        {
            try
            {
                EnterTestModeReq enterTestModeReq = new EnterTestModeReq();
                enterTestModeReq.ChannelNumber = 11;
                // Stale bytes are dropped once before the first attempt, not between attempts.
                zigbeeComServer.ConnectEntity.ClearBuffer();
                // Up to 160 attempts, returning true on the first success; false comes only after
                // every attempt fails.
                for (int i = 0; i < 160; i++)
                {
                    if (zigbeeComServer.SwitchTestMode(enterTestModeReq, out enterTestModeRsp, 2, 30))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                // The exception is written to the console and then rethrown unchanged, so callers
                // still see it.
                Console.WriteLine(ex);
                throw;
            }
        }
        #endregion

        #region zigbee mac检测
        [EvriVan.Model.Attribute.IncomingChcek("MAC检测", "MacCheck")]
        public override bool GetMac(Action<string,bool> a)
        {
            zigbeeComServer.ConnectEntity.ClearBuffer();
            // Up to 4 reads; the first reply passes with its MAC, and four missed replies report
            // the failure message.
            for (int i = 0; i < 4; i++)
            {
                MACRsp r;
                if (zigbeeComServer.ReadMAC(out r, 40, 50))
                {
                    a(r.MAC,true);
                    return true;
                }
            }

            a("固件没有返回固件MAC信息", false);
            return false;
        }
        #endregion

        #region zigbee 固件名称检测
        [EvriVan.Model.Attribute.IncomingChcek("固件名称检测", "FirmwareNameCheck")]
        public override bool GetFirmwareName(Action<string, bool> a)
        {
            zigbeeComServer.ConnectEntity.ClearBuffer();
            for (int i = 0; i < 4; i++)
            {
                GetFirmwareFingerRsp r;
                if (zigbeeComServer.GetMasterFirmwareFinger(out r, 40, 50))
                {
                    // A reply with Ret false ends the check at once without further attempts; only
                    // missing replies are retried.
                    if (r.Ret)
                    {
                        a(r.FirmwareName,r.Ret);
                        return true;
                    }
                    else
                    {
                        a("固件返回错误信息", r.Ret);
                        return false;
                    }
                }
            }

            a("固件没有返回固件名称信息", false);
            return false;
        }
        #endregion

        #region zigbee 固件版本检测
        [EvriVan.Model.Attribute.IncomingChcek("固件版本检测", "FirmwareVersionCheck")]
        public override bool GetFirmwareVersion(Action<string, bool> a)
        {
            zigbeeComServer.ConnectEntity.ClearBuffer();
            for (int i = 0; i < 4; i++)
            {
                GetFirmwareFingerRsp r;
                // Same request as GetFirmwareName, but only the version field is reported, so each
                // check makes its own round trip.
                if (zigbeeComServer.GetMasterFirmwareFinger(out r, 40, 50))
                {
                    if (r.Ret)
                    {
                        a(r.FirmwareVer, r.Ret);
                        return true;
                    }
                    else
                    {
                        a("固件返回错误信息", r.Ret);
                        return false;
                    }
                }
            }

            a("固件没有返回固件版本信息", false);
            return false;
        }
        #endregion

        #region zigbee Ssid 检测
        [EvriVan.Model.Attribute.IncomingChcek("SSID检测", "SsidCheck")]
        public override bool GetSsid(Action<string, bool> a)
        {
            // Reports a pass without contacting the module.
            a("不需要检测SSID", true);
            return true;
        }
        #endregion

        #region zigbee 国家码检测
        [EvriVan.Model.Attribute.IncomingChcek("国家码检测", "CountryCodeCheck")]
        public override bool GetCountryCode(Action<string, bool> a)
        {
            a("不需要检测国家码", true);
            return true;
        }
        #endregion

        #region zigbee  PID 检测
        [EvriVan.Model.Attribute.IncomingChcek("PID检测", "PidCheck")]
        public override bool GetPid(Action<string, bool> a)
        {
            // Depends on EnterTestMode having stored its reply; when that reply does not ask for a
            // PID, the check passes without a request.
            if (enterTestModeRsp.IsWritePid)
            {
                zigbeeComServer.ConnectEntity.ClearBuffer();
                PIDRsp r;
                // A single attempt, unlike the retry loops of the other reads.
                if (zigbeeComServer.ReadPID(out r, 40, 50))
                {
                    a(r.PID, true);
                    return true;
                }
                else
                {
                    a("固件没有返回PID信息", false);
                    return false;
                }
            }
            else
            {
                a("不需要PID检测", true);
                return true;
            }
            
        }
        #endregion

        #region getsignal
        [EvriVan.Model.Attribute.IncomingChcek("信号强度检测", "SignalCheck")]
        public override bool GetSignal(Action<string, bool, int> a, Object req)
        {

            zigbeeComServer.ConnectEntity.ClearBuffer();
            RFTestReq RFRequestElement = new RFTestReq();
            // req is read dynamically: its Ssid property must hold an integer string, which
            // becomes the Send value, and its Signal property holds the integer threshold.
            RFRequestElement.Send = int.Parse(((dynamic)req).Ssid);
            // At most 2 attempts; a reply of any kind ends the loop.
            for (int i = 0; i < 2; i++)
            {
                RFTestRsp r;
                if (zigbeeComServer.TestRF(RFRequestElement, out r, 400, 10))
                {
                   
                    // The literal "false" in Recieve marks a firmware error and is reported with a
                    // strength of 0.
                    if (r.Recieve == "false")
                    {
                        a("固件返回错误信息", false, 0);
                        return false;
                    }
                    // The threshold is inclusive: with Signal "60", a Recieve of "60" or "72"
                    // passes and reports that value, while "59" fails; any other non-numeric
                    // Recieve makes int.Parse throw FormatException.
                    if (int.Parse(r.Recieve) >= int.Parse(((dynamic)req).Signal))
                    {
                        a(string.Empty, true, int.Parse(r.Recieve));
                        return true;
                    }
                    else
                    {
                        a(string.Empty, false, int.Parse(r.Recieve));
                        return false;
                    }
                }
            }

            // Reached only when neither attempt got a reply; the strength is reported as 0.
            a("固件没有返回信号强度信息", false, 0);
            return false;
        }
        #endregion getsignal

        #region zigbee IMEI 检测
        [EvriVan.Model.Attribute.IncomingChcek("IMEI检测", "IMEICheck")]
        public override bool GetIMEI(Action<string, bool> a)
        {
            a("不需要检测IMEI", true);
            return true;
        }
        #endregion

        #region zigbee SN 检测
        [EvriVan.Model.Attribute.IncomingChcek("SN检测", "SnCheck")]
        public override bool GetSn(Action<string, bool> a)
        {
            a("不需要检测Sn", true);
            return true;
        }
        #endregion

        #region  zigbee 固件key 检测
        [EvriVan.Model.Attribute.IncomingChcek("固件key检测", "FirmwarekeyCheck")]
        public override bool GetFirmwarekeyCheck(Action<string, bool> a)
        {
            a("不需要检测固件key", true);
            return true;
        }
        #endregion

        #region 授权状态检测
        /// <summary>
        /// 授权状态检测
        /// </summary>
        [IncomingChcek("授权检测", "AuthCheck")]
        public override bool GetauthStatus(Action<string, bool> a)
        {
            // Passes without any request to the module.
            a("本地不需要检测授权状态", true);
            return true;
        }
        #endregion
    }
}
