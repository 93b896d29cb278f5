using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Calrebex.Model;
using Calrebex.Module;
using Calrebex.Module.LogTool.Models;
using Calrebex.Module.ProtocolServer;
using Calrebex.Module.ProtocolServer.BleCom;
using Calrebex.Module.ProtocolServer.WiFiCom;
using EvriVan.Tests.Support;
using Stubs.Modules;
using Xunit;
using BaseRsp = Calrebex.Module.ProtocolServer.WiFiCom.BaseRsp;

namespace EvriVan.Tests.CalrebexModule
{
    /// <summary>
    /// The protocol calls 008's module flows (ModuleType, ModuleModel) make beyond the BLL's, against the module
    /// stand-ins on a socat pty pair, and the local test-record store the flows fill.
    /// </summary>
    public sealed class ModuleFlowComServerTests : IDisposable
    {
        readonly List<IDisposable> open = new List<IDisposable>();

        public void Dispose()
        {
            foreach (IDisposable d in Enumerable.Reverse(open))
                d.Dispose();
        }

        string Pty(string port, ModuleStandIn module)
        {
            var pty = new SocatPty(port);
            open.Add(pty);
            module.OpenSerial(pty.Far);
            open.Add(module);
            return pty.Near;
        }

        T Connect<T>(string port, ModuleStandIn module) where T : ComServerBase, new()
        {
            T server = new CommunicationServerBuilder().UseSerialPort(new ComPortParas { PortName = Pty(port, module), BaudRate = 115200 }).Build<T>();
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
        public void WiFi_serial_upgrade_keeps_the_image_only_when_size_and_crc_match()
        {
            var module = new WiFiProductionModule { UpgradePackSize = 8 };
            var server = Connect<WiFiComServer>("COM80", module);
            Assert.True(server.SwitchTestMode(out _, 6, 50));
            byte[] image = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray();

            // as NewWiFiBurnAuthorize.Do_download_Realtek: parameters, start, packets of PackSize KB (else 4 KB), end
            bool Upgrade(int crc)
            {
                Assert.True(server.UpgradeConfigParameter(new UpgradeConfigParameterReq { Baud = 921600, Crc32 = crc, Size = image.Length }, out BaseRsp rsp, 3, 300));
                Assert.True(server.StartupUpgrade(out StartupUpgradeRsp start, 30, 500) && start.Ret);
                int bag = start.PackSize != null && start.PackSize > 4 ? (int)start.PackSize * 1024 : 4096;
                for (int i = 0; i < image.Length; i += bag)
                    Assert.True(server.Upgrade(image.Skip(i).Take(bag).ToArray(), out rsp, 500, 40) && rsp.Ret);
                Assert.True(server.EndUpgrade(out rsp, 20, 200));
                return rsp.Ret;
            }
            Assert.False(Upgrade(Crc(image) ^ 1));
            Assert.Null(module.Image);
            Assert.True(Upgrade(Crc(image)));
            Assert.Equal(image, module.Image);
        }

        [Fact]
        public void WiFi_encrypt_chip_session_and_auth_states()
        {
            var module = new WiFiProductionModule { HasEncryptChip = true };
            var server = Connect<WiFiComServer>("COM81", module);
            Assert.True(server.SwitchTestMode(out _, 6, 50));

            // as NewWiFiBurnAuthorize.EncryptChipAuth: a down-link before init is refused, then select, init, down-link
            Assert.True(server.EncryptChipDownLinkAuth(new EncryptChipDownLinkAuthReq { randomB = "B", authCode2 = "C2" }, out BaseRsp early, 5, 300, 300));
            Assert.False(early.Ret);
            Assert.True(server.SelectEncryptChipApp(out BaseRsp select, 10, 300, 300) && select.Ret);
            Assert.True(server.EncryptChipInit(out EncryptChipInitRsp init, 5, 300, 300));
            Assert.Equal("CHIP" + module.Mac, init.selChipID);
            Assert.False(string.IsNullOrEmpty(init.randomA) || string.IsNullOrEmpty(init.authCode1));
            Assert.True(server.EncryptChipDownLinkAuth(new EncryptChipDownLinkAuthReq { randomB = "B", authCode2 = "C2" }, out BaseRsp down, 5, 300, 300) && down.Ret);
            Assert.Equal(3, module.ChipState);

            // as IncomingCheckWiFi: the FFS and HomeKit marks follow what the module keeps
            Assert.True(server.GetHomeKitAuthState(out BoolTestRsp homekit) && !homekit.Ret);
            Assert.True(server.SetHomekitAtoken(new SetHomekitAtokenReq { Sn = "SN81", Atoken = "AT" }, out _, 5, 2000));
            Assert.True(server.GetHomeKitAuthState(out homekit) && homekit.Ret);
            Assert.True(server.GetFFSAuthState(out BoolTestRsp ffs) && !ffs.Ret);
        }

        [Fact]
        public void Ty004_switches_to_the_rf_firmware_over_a_server_made_by_create()
        {
            var module = new WiFiProductionModule();
            // as TY004Module.SwitchToRFProductionTestFirmware: Create, open, test mode, switch
            WiFiComServer server = WiFiComServer.Create(Pty("COM82", module));
            Assert.True(server.ConnectEntity.Open());
            open.Add(new Stop(server));
            Assert.False(server.SwitchFirmware(out _, 3, 50));
            Assert.True(server.SwitchTestMode(out _, 6, 50));
            Assert.True(server.SwitchFirmware(out BaseRsp rsp) && rsp.Ret);
            Assert.True(module.RfFirmware);
        }

        [Fact]
        public void Ble_certificate_partition_write_checks_the_crc()
        {
            var module = new BleProductionModule();
            var server = Connect<BleComServer>("COM83", module);
            server.Header[0] = 0x66;
            Assert.True(server.SwitchTestMode(out _, 2, 100));
            string cert = "-----BEGIN CERTIFICATE-----" + new string('B', 700) + "-----END CERTIFICATE-----";

            // as BleBurnAuthorize.WritePrivateKeyOrCertificateToModule: start, packets of MAX_PARTITION_PACKAGE_SIZE, finish
            bool Write(int crc)
            {
                Assert.True(server.GeneralConfigWritePartitionStart(new GeneralConfigPartitionStartReq { key = "deviceCertificate", size = cert.Length }, out GeneralConfigWriteOnceRsp rsp, 5, 300) && rsp.ret);
                for (int offset = 0; offset < cert.Length; offset += server.MAX_PARTITION_PACKAGE_SIZE)
                {
                    string part = cert.Substring(offset, Math.Min(server.MAX_PARTITION_PACKAGE_SIZE, cert.Length - offset));
                    Assert.True(server.GeneralConfigWritePartitionData(new GeneralConfigPartitionDataReq { key = "deviceCertificate", value = part, offset = offset }, out rsp, 5, 300) && rsp.ret);
                }
                Assert.True(server.GeneralConfigWritePartitionFinish(new GeneralConfigPartitionFinishReq { key = "deviceCertificate", crc32 = crc }, out rsp, 10, 300));
                return rsp.ret;
            }
            Assert.False(Write(1));
            Assert.False(module.ConfigArea.ContainsKey("deviceCertificate"));
            Assert.True(Write(Crc(Encoding.UTF8.GetBytes(cert))));
            Assert.Equal(cert, module.ConfigArea["deviceCertificate"]);
        }

        class Record
        {
            public string Sn { get; set; }
            public List<TestItemRecord> ItemRecords { get; set; }
        }

        [Fact]
        public void Test_records_added_by_the_flows_are_read_back_after_reopen()
        {
            string file = Path.Combine(Path.GetTempPath(), "records-" + Guid.NewGuid().ToString("N") + ".json");
            TestRecordContainer.FilePath = file;
            try
            {
                TestRecordContainer.Open();
                var item = new TestItemRecord { Item = "进入产测模式", UsedTime = 120, Result = TestItemResult.Success };
                ((IDictionary<string, object>)item.CallBack).Add("标准范围", "1-2");
                TestRecordContainer.Add(new Record { Sn = "SN01", ItemRecords = new List<TestItemRecord> { item } });
                TestRecordContainer.Add(new Record { Sn = "SN02", ItemRecords = new List<TestItemRecord> { new TestItemRecord { Item = "GPIO", Result = TestItemResult.Unqualified } } });
                TestRecordContainer.Close();

                TestRecordContainer.Open();
                IList<Record> all = TestRecordContainer.QueryAll<Record>();
                Assert.Equal(new[] { "SN01", "SN02" }, all.Select(r => r.Sn));
                // names the files use for the same verdict read back as one value
                Assert.Equal(TestItemResult.Pass, all[0].ItemRecords[0].Result);
                Assert.Equal(TestItemResult.Fail, all[1].ItemRecords[0].Result);
                Assert.Equal("1-2", (string)TestRecordContainer.QueryAll()[0]["ItemRecords"][0]["CallBack"]["标准范围"]);
            }
            finally
            {
                TestRecordContainer.Close();
                TestRecordContainer.FilePath = null;
                File.Delete(file);
            }
        }
    }
}
