using System;
using System.Collections.Generic;
using System.Text;
using Calrebex.Module.ProtocolServer.BleCom;
using Calrebex.Module.ProtocolServer.WiFiCom;
using EvriVan.Tests.Support;
using Newtonsoft.Json;
using Stubs.Modules;
using Xunit;
using static EvriVan.Tests.Support.ModulePorts;
using BaseRsp = Calrebex.Module.ProtocolServer.WiFiCom.BaseRsp;
using EnterTestModeRsp = Calrebex.Module.ProtocolServer.WiFiCom.EnterTestModeRsp;
using GetMasterFirmwareFingerRsp = Calrebex.Module.ProtocolServer.WiFiCom.GetMasterFirmwareFingerRsp;

namespace EvriVan.Tests.CalrebexModule
{
    /// <summary>
    /// 008's module protocol servers (WiFiComServer, BleComServer) against the WiFi and BLE module stand-ins on a
    /// socat pty pair: the requests the authorize steps of ModuleFlowTests do not make.
    /// </summary>
    public sealed class WiFiBleComServerTests : IDisposable
    {
        readonly ModulePorts ports = new ModulePorts();

        public void Dispose() => ports.Dispose();

        [Fact]
        public void WiFi_test_mode_flags_fingerprint_and_no_reply()
        {
            // These flags come back in the EnterTestModeRsp checked below.
            var module = new WiFiProductionModule { ProtocolVersion = 3, NeedsPskKey = true, NewGpio = true, CountryCodeV2 = true };
            module.Test.FirmwareName = "bk7231n_app";
            var server = ports.Connect<WiFiComServer>("COM70", module);

            // not in test mode yet: the module stays silent
            Assert.False(server.FirmwareFingerprint(out _, 3, 20));
            Assert.True(server.SwitchTestMode(out EnterTestModeRsp mode, ColdStart, 50));
            Assert.Equal(3, mode.ProtocolVersion);
            Assert.True(mode.IsPskkey && mode.IsNewGPIO && mode.IsSupportCountryCodeV2);
            Assert.False(mode.IsChip || mode.IsDeviceCertificate);
            Assert.True(server.FirmwareFingerprint(out GetMasterFirmwareFingerRsp finger, 15, 100));
            Assert.True(finger.Ret);
            Assert.Equal(("bk7231n_app", "1.0.0"), (finger.MasterFirmwareName, finger.MasterFirmwareVer));

            // reset leaves test mode, so the next command gets no reply
            Assert.True(server.ModuleReset(3, 300));
            // GetMacAndMuid goes unanswered after the reset, so it returns false.
            Assert.False(server.GetMacAndMuid(out _, 3, 20));
        }

        [Fact]
        public void WiFi_ckey_key_value_config_and_country_code_v2_read_back()
        {
            var server = ports.Connect<WiFiComServer>("COM71", new WiFiProductionModule());
            Assert.True(server.SwitchTestMode(out _, ColdStart, 50));

            Assert.True(server.SetCkeyValue(new SetCkeyValueReq { Ckey = "jd-key" }, out BaseRsp rsp, 50, 60) && rsp.Ret);
            // Ckey is written, then read back and compared to the value set.
            Assert.True(server.GetCkeyValue(out GetCkeyValueRsp ckey, 50, 60) && ckey.Ret);
            Assert.Equal("jd-key", ckey.Ckey);

            // The value is a JSON string, and the later read must return it unchanged.
            var value = JsonConvert.SerializeObject(new { CXEI = "E1", CXCC = "C1", SN = "SN1", custModel = "M1" });
            Assert.True(server.SetCurrencyConfigInfo(new SetCurrencyConfigInfoReq { Type = 0x00, Key = "SPInfo", Value = value }, out SetCurrencyConfigInfoRsp kv, 20, 200) && kv.Ret);
            Assert.True(server.GetCurrencyConfigInfo(new GetCurrencyConfigInfoReq { Type = 0x04, Key = "SPInfo" }, out GetCurrencyConfigInfoRsp kvRead, 20, 200) && kvRead.Ret);
            Assert.Equal(value, kvRead.Value);

            // country code V2: the power file's bytes as they are
            byte[] powerFile = Encoding.UTF8.GetBytes("{\"country\":\"EU\",\"power\":[17,16,15]}");
            // The WiFi server takes the power file as raw bytes; the BLE server's SetCountryCodeV2
            // takes a request object.
            Assert.True(server.SetCountryCodeV2(powerFile, out rsp, 10, 300) && rsp.Ret);
            Assert.True(server.GetCountryCodeV2(out byte[] back, 50, 60));
            Assert.Equal(powerFile, back);
        }

        [Fact]
        public void WiFi_gpio_groups_and_rssi_tests_report_the_module_verdict()
        {
            var module = new WiFiProductionModule();
            // Marking group 3-4 faulty makes the module fail any GPIO test that includes it.
            module.Test.FaultyGpioGroups.Add("3-4");
            module.Test.WifiRssi = -61;
            module.Test.BleRssi = -72;
            var server = ports.Connect<WiFiComServer>("COM76", module);
            Assert.True(server.SwitchTestMode(out _, ColdStart, 50));

            Assert.True(server.NewTestGpio(new SequenceInfoReq { G = new List<string> { "1-2", "5-6" } }, out SequenceInfoRsp ok, 30, 100));
            Assert.True(ok.Ret);
            // The call returns true because a reply arrived, while Ret is false and G names only
            // the failing pair.
            Assert.True(server.NewTestGpio(new SequenceInfoReq { G = new List<string> { "1-2", "3-4" } }, out SequenceInfoRsp bad, 30, 100));
            Assert.False(bad.Ret);
            Assert.Equal(new[] { "3-4" }, bad.G);
            // With a faulty group configured, the older GPIO test also reports Ret false.
            Assert.True(server.TestGpio(out BaseRsp old, 30, 100));
            Assert.False(old.Ret);

            Assert.True(server.WifiFunctionTest(new WifiFunctionTestReq { Ssid = "RF-TEST" }, out WifiFunctionTestRsp wifi, 40, 100) && wifi.Ret);
            // RSSI arrives as a string and is parsed to compare with the configured value.
            Assert.Equal(-61, int.Parse(wifi.Rssi));
            Assert.True(server.BleRssiTest(new BleFunctionTestReq { Ssid = "none" }, out BleFunctionTestRsp ble, 400, 10) && ble.Ret);
            Assert.Equal(-72, int.Parse(ble.Rssi));
        }

        [Fact]
        public void Ble_device_id_and_country_code_v2_read_back()
        {
            var server = ports.Connect<BleComServer>("COM77", new BleProductionModule());
            // The BLE server's header array is writable; its first byte is set to 0x66 before test
            // mode is entered.
            server.Header[0] = 0x66;
            Assert.True(server.SwitchTestMode(out _, ColdStart, 100));

            Assert.True(server.SetDeviceID(new GetEquipmentIdReq { Hid = "HID77" }, out Calrebex.Module.ProtocolServer.BleCom.BaseRsp set, 150, 20) && set.Ret);
            Assert.True(server.GetDeviceId(out GetEquipmentIdRsp id, 150, 10) && id.Ret);
            Assert.Equal("HID77", id.Hid);

            var v2 = JsonConvert.DeserializeObject<SetCountryCodeReqV2>("{\"country\":\"US\",\"power\":[10,11]}");
            Assert.True(server.SetCountryCodeV2(v2, out set, 50, 50) && set.Ret);
            Assert.True(server.GetCountryCodeV2(out GetCountryCodeRspV2 info, 50, 60) && info.Ret);
            // Info must equal the JSON that JsonConvert makes from the request sent.
            Assert.Equal(JsonConvert.SerializeObject(v2), info.Info);
        }
    }
}
