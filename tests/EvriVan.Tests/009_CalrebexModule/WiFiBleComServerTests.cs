using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;
using Calrebex.Model;
using Calrebex.Module;
using Calrebex.Module.ProtocolServer;
using Calrebex.Module.ProtocolServer.BleCom;
using Calrebex.Module.ProtocolServer.WiFiCom;
using EvriVan.Tests.Support;
using Newtonsoft.Json;
using Stubs.Modules;
using Xunit;
using BaseRsp = Calrebex.Module.ProtocolServer.WiFiCom.BaseRsp;
using EnterTestModeRsp = Calrebex.Module.ProtocolServer.WiFiCom.EnterTestModeRsp;
using GetCountryCodeRsp = Calrebex.Module.ProtocolServer.WiFiCom.GetCountryCodeRsp;
using GetMasterFirmwareFingerRsp = Calrebex.Module.ProtocolServer.WiFiCom.GetMasterFirmwareFingerRsp;
using SetCountryCodeReq = Calrebex.Module.ProtocolServer.WiFiCom.SetCountryCodeReq;

namespace EvriVan.Tests.CalrebexModule
{
    /// <summary>
    /// 008's module protocol servers (WiFiComServer, BleComServer) as 008's BLL drives them, against the WiFi and BLE
    /// module stand-ins on a socat pty pair.
    /// </summary>
    public sealed class WiFiBleComServerTests : IDisposable
    {
        readonly List<IDisposable> open = new List<IDisposable>();

        public void Dispose()
        {
            foreach (IDisposable d in Enumerable.Reverse(open))
                d.Dispose();
        }

        /// <summary>Builds the server as 008's Connect&lt;T&gt; does (serial port, baud rate) and starts it.</summary>
        T Connect<T>(string port, ModuleStandIn module) where T : ComServerBase, new()
        {
            var pty = new SocatPty(port);
            open.Add(pty);
            module.OpenSerial(pty.Far);
            open.Add(module);
            T server = new CommunicationServerBuilder().UseSerialPort(new ComPortParas { PortName = pty.Near, BaudRate = 115200 }).Build<T>();
            Assert.True(server.Start());
            open.Add(new Stop(server));
            return server;
        }

        sealed class Stop : IDisposable
        {
            readonly ICommunicationServer server;
            public Stop(ICommunicationServer server) { this.server = server; }
            public void Dispose() => server.Stop();
        }

        static int Crc(byte[] data) => (int)ModuleStandIn.Crc32(data);

        [Fact]
        public void WiFi_test_mode_flags_fingerprint_and_no_reply()
        {
            var module = new WiFiProductionModule { ProtocolVersion = 3, NeedsPskKey = true, NewGpio = true, CountryCodeV2 = true };
            module.Test.FirmwareName = "bk7231n_app";
            var server = Connect<WiFiComServer>("COM70", module);

            // not in test mode yet: the module stays silent
            Assert.False(server.FirmwareFingerprint(out _, 3, 20));
            Assert.True(server.SwitchTestMode(out EnterTestModeRsp mode, 6, 50));
            Assert.Equal(3, mode.ProtocolVersion);
            Assert.True(mode.IsPskkey && mode.IsNewGPIO && mode.IsSupportCountryCodeV2);
            Assert.False(mode.IsChip || mode.IsDeviceCertificate);
            Assert.True(server.FirmwareFingerprint(out GetMasterFirmwareFingerRsp finger, 15, 100));
            Assert.True(finger.Ret);
            Assert.Equal(("bk7231n_app", "1.0.0"), (finger.MasterFirmwareName, finger.MasterFirmwareVer));

            // reset leaves test mode, so the next command gets no reply
            Assert.True(server.ModuleReset(3, 300));
            Assert.False(server.GetMacAndMuid(out _, 3, 20));
        }

        [Fact]
        public void WiFi_mac_config_ckey_and_country_codes_read_back()
        {
            var module = new WiFiProductionModule { Muid = "MUID01" };
            var server = Connect<WiFiComServer>("COM71", module);
            Assert.True(server.SwitchTestMode(out _, 6, 50));

            Assert.True(server.SetMasterMac(new SetMasterMacReq { Mac = "10D561A1B2C3" }, out BaseRsp rsp, 50, 60) && rsp.Ret);
            Assert.True(server.GetMacAndMuid(out GetMacAndMuidRsp mac, 40, 50) && mac.Ret);
            Assert.Equal(("10D561A1B2C3", "MUID01"), (mac.Mac, mac.Muid));

            // SetConfig sends an ExpandoObject with the keys the module keeps
            dynamic config = new ExpandoObject();
            config.auzkey = "AK0123456789";
            config.uuid = "uuid0001";
            config.ap_ssid = "SmartLife";
            config.fac_pin = "pin001";
            Assert.True(server.SetConfigInfo(config, out BaseRsp set, 50, 90) && set.Ret);
            Assert.True(server.GetConfigInfo(out ConfigInfoReqAndRsp read, 60, 50) && read.Ret);
            Assert.Equal(("AK0123456789", "uuid0001", "SmartLife", "pin001"), (read.Auzkey, read.Uuid, read.ApSsid, read.Fac_pin));

            Assert.True(server.SetCkeyValue(new SetCkeyValueReq { Ckey = "jd-key" }, out rsp, 50, 60) && rsp.Ret);
            Assert.True(server.GetCkeyValue(out GetCkeyValueRsp ckey, 50, 60) && ckey.Ret);
            Assert.Equal("jd-key", ckey.Ckey);

            var value = JsonConvert.SerializeObject(new { CXEI = "E1", CXCC = "C1", SN = "SN1", custModel = "M1" });
            Assert.True(server.SetCurrencyConfigInfo(new SetCurrencyConfigInfoReq { Type = 0x00, Key = "SPInfo", Value = value }, out SetCurrencyConfigInfoRsp kv, 20, 200) && kv.Ret);
            Assert.True(server.GetCurrencyConfigInfo(new GetCurrencyConfigInfoReq { Type = 0x04, Key = "SPInfo" }, out GetCurrencyConfigInfoRsp kvRead, 20, 200) && kvRead.Ret);
            Assert.Equal(value, kvRead.Value);

            // country code V1 (JSON) and V2 (the power file's bytes as they are)
            Assert.True(server.SetCountryCode(new SetCountryCodeReq { Country = "EU" }, out rsp, 50, 60) && rsp.Ret);
            Assert.True(server.GetCountryCode(out GetCountryCodeRsp country, 50, 60) && country.Ret);
            Assert.Equal("EU", country.Country);
            byte[] powerFile = Encoding.UTF8.GetBytes("{\"country\":\"EU\",\"power\":[17,16,15]}");
            Assert.True(server.SetCountryCodeV2(powerFile, out rsp, 10, 300) && rsp.Ret);
            Assert.True(server.GetCountryCodeV2(out byte[] back, 50, 60));
            Assert.Equal(powerFile, back);
        }

        [Fact]
        public void WiFi_config_file_in_chunks_is_kept_only_when_crc_and_length_match()
        {
            var module = new WiFiProductionModule();
            var server = Connect<WiFiComServer>("COM72", module);
            Assert.True(server.SwitchTestMode(out _, 6, 50));
            byte[] file = Enumerable.Range(0, 700).Select(i => (byte)(i * 7)).ToArray();

            bool Push(byte[] sent)
            {
                // as WiFiAuthorizeBLL.PushConfig: start (CRC32, length), 256-byte chunks, end and check
                var start = new DownloadOrCheckFile { Crc32 = Crc(file), Len = file.Length };
                Assert.True(server.DownloadFile(start, out BaseRsp rsp, 50, 60) && rsp.Ret);
                for (int i = 0; i < sent.Length; i += 256)
                {
                    Assert.True(server.ParametricFileTransfer(sent.Skip(i).Take(256).ToArray(), out rsp, 500, 20));
                    Assert.True(rsp.Ret);
                }
                Assert.True(server.EndOrCheckFile(start, out rsp, 50, 60));
                return rsp.Ret;
            }

            byte[] damaged = (byte[])file.Clone();
            damaged[300] ^= 0xFF;
            Assert.False(Push(damaged));
            Assert.Null(module.Test.ConfigFile);
            Assert.True(Push(file));
            Assert.Equal(file, module.Test.ConfigFile);
        }

        [Fact]
        public void WiFi_ffs_data_written_in_512_byte_chunks_checks_by_field_crc()
        {
            var module = new WiFiProductionModule();
            var server = Connect<WiFiComServer>("COM73", module);
            Assert.True(server.SwitchTestMode(out _, 6, 50));
            var ffs = new WriteFFSInfoReq { DSNData = "G0A1", CertData = new string('C', 1100), PINData = "1234", PIDData = "P9", KeyData = "K-priv", DpssData = "D-pub" };
            byte[] buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(ffs));

            // as WiFiAuthorizeBLL.WriteFFSInfo: start(length), extended frames F0 0C 05, end(CRC32)
            Assert.True(server.StartWritingFFSInfo(new StartWritingFFSInfoReq { Length = buffer.Length }, out BaseRsp rsp, 50, 60) && rsp.Ret);
            for (int i = 0; i < buffer.Length; i += 512)
            {
                Assert.True(((ComServerBase)server).SendData<byte[], BaseRsp>(240, new byte[] { 12, 5 }, buffer.Skip(i).Take(512).ToArray(), out BaseRsp chunk, 6, 400));
                Assert.True(chunk.Ret);
            }
            Assert.True(server.EndWritingFFSInfo(new EndWritingFFSInfo { CRC32 = Crc(buffer) }, out rsp, 50, 60) && rsp.Ret);

            Assert.True(server.CheckCRCFFSInfo(out CRCFFSInfo crc, 70, 90) && crc.Ret);
            Assert.Equal(Crc(Encoding.UTF8.GetBytes(ffs.CertData)), crc.CertDataCRC32);
            Assert.Equal(Crc(Encoding.UTF8.GetBytes(ffs.KeyData)), crc.KeyDataCRC32);
            Assert.Equal(Crc(Encoding.UTF8.GetBytes(ffs.DSNData)), crc.DSNDataCRC32);

            // a wrong CRC32 at the end leaves nothing stored
            var other = new WiFiProductionModule();
            var server2 = Connect<WiFiComServer>("COM74", other);
            Assert.True(server2.SwitchTestMode(out _, 6, 50));
            Assert.True(server2.StartWritingFFSInfo(new StartWritingFFSInfoReq { Length = buffer.Length }, out rsp, 50, 60));
            for (int i = 0; i < buffer.Length; i += 512)
                Assert.True(((ComServerBase)server2).SendData<byte[], BaseRsp>(240, new byte[] { 12, 5 }, buffer.Skip(i).Take(512).ToArray(), out _, 6, 400));
            Assert.True(server2.EndWritingFFSInfo(new EndWritingFFSInfo { CRC32 = Crc(buffer) + 1 }, out rsp, 50, 60));
            Assert.False(rsp.Ret);
            Assert.True(server2.CheckCRCFFSInfo(out crc, 70, 90));
            Assert.False(crc.Ret);
        }

        [Fact]
        public void WiFi_certificate_partition_write_and_homekit_token()
        {
            var module = new WiFiProductionModule();
            var server = Connect<WiFiComServer>("COM75", module);
            Assert.True(server.SwitchTestMode(out _, 6, 50));

            // as WiFiAuthorizeBLL.WriteConfigPartition for a value over 512 characters
            string cert = "-----BEGIN CERTIFICATE-----" + new string('A', 1200) + "-----END CERTIFICATE-----";
            bool Partition(int crc32)
            {
                Assert.True(server.GeneralConfigWritePartitionStart(new GeneralConfigPartitionStartReq { key = "deviceCertificate", size = cert.Length }, out BaseRsp rsp, 5, 300) && rsp.Ret);
                for (int i = 0; i < cert.Length; i += 512)
                {
                    string part = cert.Substring(i, Math.Min(512, cert.Length - i));
                    Assert.True(server.GeneralConfigWritePartitionData(new GeneralConfigPartitionDataReq { key = "deviceCertificate", value = part, offset = i }, out rsp, 5, 300) && rsp.Ret);
                }
                Assert.True(server.GeneralConfigWritePartitionFinish(new GeneralConfigPartitionFinishReq { key = "deviceCertificate", crc32 = crc32 }, out rsp, 50, 300));
                return rsp.Ret;
            }
            Assert.False(Partition(0));
            Assert.False(module.ConfigArea.ContainsKey("deviceCertificate"));
            Assert.True(Partition(Crc(Encoding.UTF8.GetBytes(cert))));
            Assert.Equal(cert, module.ConfigArea["deviceCertificate"]);
            Assert.True(server.GeneralConfigWriteOnce(new GeneralConfigWriteOnceReq { key = "privateKey", value = "PK" }, out GeneralConfigWriteOnceRsp once, 5, 300) && once.ret);
            Assert.Equal("PK", module.ConfigArea["privateKey"]);

            var token = new SetHomekitAtokenReq { Sn = "SN01", AccessoryName = "Lamp", Manufacture = "M", Model = "L1", Atoken = "AT", Auuid = "AU", SetupSalt = "S", SetupVerify = "V", SetupId = "ID", SetupCode = "111-22-333", ProductData = "PD" };
            Assert.True(server.GetHomekitAtoken(out GetHomekitAtokenRsp none, 5, 200));
            Assert.False(none.Ret);
            Assert.True(server.SetHomekitAtoken(token, out BaseRsp set, 5, 2000) && set.Ret);
            Assert.True(server.GetHomekitAtoken(out GetHomekitAtokenRsp read, 5, 2000) && read.Ret);
            Assert.Equal((token.Sn, token.Atoken, token.SetupSalt, token.SetupVerify, token.ProductData), (read.Sn, read.Atoken, read.SetupSalt, read.SetupVerify, read.ProductData));
        }

        [Fact]
        public void WiFi_gpio_groups_and_rssi_tests_report_the_module_verdict()
        {
            var module = new WiFiProductionModule();
            module.Test.FaultyGpioGroups.Add("3-4");
            module.Test.WifiRssi = -61;
            module.Test.BleRssi = -72;
            var server = Connect<WiFiComServer>("COM76", module);
            Assert.True(server.SwitchTestMode(out _, 6, 50));

            Assert.True(server.NewTestGpio(new SequenceInfoReq { G = new List<string> { "1-2", "5-6" } }, out SequenceInfoRsp ok, 30, 100));
            Assert.True(ok.Ret);
            Assert.True(server.NewTestGpio(new SequenceInfoReq { G = new List<string> { "1-2", "3-4" } }, out SequenceInfoRsp bad, 30, 100));
            Assert.False(bad.Ret);
            Assert.Equal(new[] { "3-4" }, bad.G);
            Assert.True(server.TestGpio(out BaseRsp old, 30, 100));
            Assert.False(old.Ret);

            Assert.True(server.WifiFunctionTest(new WifiFunctionTestReq { Ssid = "RF-TEST" }, out WifiFunctionTestRsp wifi, 40, 100) && wifi.Ret);
            Assert.Equal(-61, int.Parse(wifi.Rssi));
            Assert.True(server.BleRssiTest(new BleFunctionTestReq { Ssid = "none" }, out BleFunctionTestRsp ble, 400, 10) && ble.Ret);
            Assert.Equal(-72, int.Parse(ble.Rssi));
        }

        [Fact]
        public void Ble_test_mode_config_country_v2_and_reset()
        {
            var module = new BleProductionModule { NeedsPid = true, IsCountry = true };
            var server = Connect<BleComServer>("COM77", module);
            server.Header[0] = 0x66;

            Assert.True(server.SwitchTestMode(out Calrebex.Module.ProtocolServer.BleCom.EnterTestModeRsp mode, 2, 100));
            Assert.True(mode.IsWritePid && mode.IsCountry);
            Assert.True(server.GetMasterFirmwareFinger(out Calrebex.Module.ProtocolServer.BleCom.GetMasterFirmwareFingerRsp finger, 2, 1500) && finger.Ret);

            dynamic config = new ExpandoObject();
            config.auzkey = "BLEKEY";
            config.uuid = "bleuuid";
            config.mac = "C3B2A1D5600A";
            config.pid = "pid1";
            Assert.True(server.SetConfigInfo(config, out Calrebex.Module.ProtocolServer.BleCom.BaseRsp set, 60, 50) && set.Ret);
            Assert.True(server.GetConfigInfo(out GetConfigInfoRsp read, 30, 100) && read.Ret);
            Assert.Equal(("BLEKEY", "bleuuid", "C3B2A1D5600A", "pid1"), (read.Auzkey, read.Uuid, read.Mac, read.Pid));

            Assert.True(server.SetDeviceID(new GetEquipmentIdReq { Hid = "HID77" }, out set, 150, 20) && set.Ret);
            Assert.True(server.GetDeviceId(out GetEquipmentIdRsp id, 150, 10) && id.Ret);
            Assert.Equal("HID77", id.Hid);

            // country code V2 as BleAuthorizeBLL compares it: the read-back info equals the request re-serialised
            var v2 = JsonConvert.DeserializeObject<SetCountryCodeReqV2>("{\"country\":\"US\",\"power\":[10,11]}");
            Assert.True(server.SetCountryCodeV2(v2, out set, 50, 50) && set.Ret);
            Assert.True(server.GetCountryCodeV2(out GetCountryCodeRspV2 info, 50, 60) && info.Ret);
            Assert.Equal(JsonConvert.SerializeObject(v2), info.Info);

            Assert.True(server.ModuleReset(out set, 3, 300) && set.Ret);
            Assert.False(server.GetConfigInfo(out _, 3, 20));
        }

        [Fact]
        public void Ble_subcontract_transfers_config_file_and_homekit_data()
        {
            var module = new BleProductionModule();
            var server = Connect<BleComServer>("COM78", module);
            server.Header[0] = 0x66;
            Assert.True(server.SwitchTestMode(out _, 2, 100));

            // as BleAuthorizeBLL.ParametricFileTransfer/DataWrite: start (cmd, package count, CRC32), 240-byte packets
            // led by a 2-byte index, end
            bool Send(string cmd, byte[] data, Func<byte[], bool> packet)
            {
                int count = (data.Length + 239) / 240;
                Assert.True(server.StartSubcontract(new StartSubcontractReq { cmd = cmd, PackageNum = count, Crc32 = Crc(data) }, out var rsp, 50, 50) && rsp.Ret);
                for (int i = 0; i < count; i++)
                {
                    byte[] chunk = new byte[] { (byte)(i / 256), (byte)(i % 256) }.Concat(data.Skip(i * 240).Take(240)).ToArray();
                    Assert.True(packet(chunk));
                }
                Assert.True(server.EndSubcontract(out rsp, 50, 50));
                return rsp.Ret;
            }

            byte[] file = Enumerable.Range(0, 600).Select(i => (byte)(i % 251)).ToArray();
            Assert.True(Send("9", file, c => server.ParametricFileTransfer(c, out var r, 500, 20) && r.Ret));
            Assert.Equal(file, module.Test.ConfigFile);
            // a packet lost on the way fails the check at the end
            Assert.False(Send("9", file, c => c[1] == 1 || server.ParametricFileTransfer(c, out _, 500, 20)));

            var homekit = new { Sn = "SN02", AccessoryName = "Plug", Manufacture = "M", Model = "P1", Atoken = new string('T', 300), Auuid = "AU2", SetupCode = "123-45-678", SetupId = "X1" };
            Assert.True(Send("10", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(homekit)), c => server.SendHomekitDatas(c, out var r, 100, 20) && r.Ret));
            Assert.True(server.ReadHomekitDatas(out ReadHomekitRsp read, 200, 20) && read.Ret);
            Assert.Equal((homekit.Sn, homekit.Atoken, homekit.SetupCode), (read.Sn, read.Atoken, read.SetupCode));
        }
    }
}
