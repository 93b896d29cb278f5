using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Calrebex.Module.ProtocolServer.BleCom;
using Calrebex.Module.ProtocolServer.WiFiCom;
using EvriVan.BLL;
using EvriVan.Help;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Model.Enum;
using EvriVan.ModuleModel;
using EvriVan.Tests.Cloud;
using EvriVan.Tests.Support;
using Stubs.Modules;
using Xunit;
using BleEnterTestModeRsp = Calrebex.Module.ProtocolServer.BleCom.EnterTestModeRsp;
using BleFingerRsp = Calrebex.Module.ProtocolServer.BleCom.GetMasterFirmwareFingerRsp;
using BleSetCountryCodeReq = Calrebex.Module.ProtocolServer.BleCom.SetCountryCodeReq;
using EnterTestModeRsp = Calrebex.Module.ProtocolServer.WiFiCom.EnterTestModeRsp;
using GetMacAndMuidRsp = Calrebex.Module.ProtocolServer.WiFiCom.GetMacAndMuidRsp;
using GetMasterFirmwareFingerRsp = Calrebex.Module.ProtocolServer.WiFiCom.GetMasterFirmwareFingerRsp;
using SetCountryCodeReq = Calrebex.Module.ProtocolServer.WiFiCom.SetCountryCodeReq;

namespace EvriVan.Tests.EvriVanPart
{
    /// <summary>
    /// 008's module jobs through its own steps (BLL) and its RF firmware switch (ModuleModel), against the module
    /// stand-ins on socat pty pairs and the cloud stand-in. The steps run in the order the flows
    /// (ModuleType/WiFi/NewWiFiBurnAuthorize, ModuleType/Ble/BleBurnAuthorize) call them; the flows themselves sit
    /// on the WPF slot control and are built, not run.
    /// </summary>
    public sealed class ModuleFlowTests : IDisposable
    {
        /// <summary>
        /// One SN serves every test here; each test that reaches the cloud uses an order it seeds
        /// itself, so passed counts don't mix.
        /// </summary>
        const string Sn = "SN-E1";
        /// <summary>
        /// Owned by this test instance; xUnit calls Dispose after each test, which releases it.
        /// </summary>
        readonly ModulePorts ports = new ModulePorts();

        public ModuleFlowTests()
        {
            // The step classes call the cloud through the session CalrebexCloudIf keeps, so
            // sign-in happens before any step.
            CloudFixture.Login();
        }

        public void Dispose() => ports.Dispose();

        /// <summary>
        /// Display callback handed to the step classes; progress text is discarded.
        /// </summary>
        static void NoDisplay(string text, double progress, Color color) { }

        /// <summary>The token as the slot hands it to the steps, naming the module's firmware.</summary>
        static TokenInfoModel Token(string id, ProductionTest firmware, string country) => new TokenInfoModel
        {
            ShowOrderMsg = true,
            result = new TokenInfoResult { Id = id, Fingerprint = firmware.FirmwareName, FirmwareVersion = firmware.FirmwareVersion, ModuleModelChip = "BK7231N", CountryCode = country },
        };

        /// <summary>
        /// The token may be null, as in the no-answer test, where no step that reads it is reached.
        /// </summary>
        static WiFiAuthorizeBLL WiFiSteps(WiFiComServer server, TokenInfoModel token)
            => new WiFiAuthorizeBLL(server, NoDisplay, "SN1") { logInfo = new LogBurnAuthorizeInfo(), tokenInfo = token };

        /// <summary>Station reset, as the flows' CheckSn: its request id goes with the registration and the cloud check.</summary>
        static string StationReset(string order)
            => CalrebexCloudHelp.CallRemoteInterface<object, NodeResetModelRsp>(new { sn = Sn, stationCode = CloudFixture.AuthStation, orderCode = order }, "s.pt.dev.production.station.reset").result.requestId;

        /// <summary>The flows' TestLogToCloud and Stationstatus for a pass; returns the order's passed count.</summary>
        static int LogAndCommit(string order, string token, string requestId)
        {
            // Reports a passed test for this SN and order at the auth station, the log half of
            // what the flows send for a pass.
            var log = new IProductionTestLogAtopServiceModle { orderCode = order, nodeCode = CloudFixture.AuthStation, sn = Sn, tokenId = token, testResult = (int)EnumStationStatus.Pass };
            Assert.True(CalrebexCloudHelp.CallRemoteInterface<IProductionTestLogAtopServiceModle, testlogRsp>(log, "s.pt.production.log.test.add", "3.0").success);
            // Committed with the requestId from the station reset; result is the order's passed
            // count.
            var commit = CalrebexCloudHelp.CallRemoteInterface<object, StationStatusCommitRsp>(
                new { sn = Sn, stationCode = CloudFixture.AuthStation, requestId, status = (int)EnumStationStatus.Pass, orderCode = order }, "s.pt.dev.production.station.status.commit");
            Assert.True(commit.success, commit.errorMsg);
            return commit.result;
        }

        [Fact]
        public void WiFi_authorize_leaves_the_key_and_uuid_the_cloud_issued_in_the_module()
        {
            var (order, tokenId) = CloudFixture.AddOrder();
            // a module with no MAC yet: the cloud gives one, and it is written
            var module = new WiFiProductionModule { Mac = "", NeedsPskKey = true };
            WiFiComServer server = ports.Connect<WiFiComServer>("COM90", module);
            TokenInfoModel token = Token(tokenId, module.Test, "EU");
            WiFiAuthorizeBLL steps = WiFiSteps(server, token);
            var mode = new EnterTestModeRsp();
            var finger = new GetMasterFirmwareFingerRsp();
            var mac = new GetMacAndMuidRsp();
            var auth = new AuthModelRsp();
            var config = new ConfigInfoReqAndRsp();

            // Reset first: its requestId is needed by Register and by the final cloud check.
            string requestId = StationReset(order);
            Assert.True(steps.SwitchTestMode(ref mode, 250));
            Assert.True(steps.FirmwareFingerprint(ref finger, true));
            Assert.True(steps.GetMacAndMuid(ref mac));
            // Fills auth with the cloud-issued MAC, accessKey and uuid used by the later writes.
            Assert.True(steps.Register(mac, mode, ref auth, Sn, requestId));
            Assert.True(steps.SetMac(new SetMasterMacReq { Mac = auth.result.mac }));
            Assert.True(steps.SetConfig(mode, auth));
            Assert.True(steps.SetCountryCode(new SetCountryCodeReq { Country = token.result.CountryCode }));
            // The module is reset between writing and reading back, so the second pass reads what
            // it kept.
            Function.ResetModel(server);
            Assert.True(steps.SwitchTestMode(ref mode, 120));
            Assert.True(steps.GetConfig(ref config));
            Assert.True(steps.GetCountryCode());
            Assert.True(steps.GetMacAndMuid(ref mac));
            // The MAC read after the reset must be the one the cloud issued.
            Assert.Equal(auth.result.mac, mac.Mac);
            Assert.True(steps.KeyCheck(mode, config, mac));
            // Uses the same requestId as registration; on failure the step's own message is shown.
            Assert.True(steps.CloudCheckWithChipId(mode, config, mac, Sn, requestId, CloudFixture.AuthStation, "", "s.pt.dev.production.auth.validate"), steps.errorMsgInfo.Msg);
            // First pass on a fresh order, so the count is 1.
            Assert.Equal(1, LogAndCommit(order, tokenId, requestId));
            // The module's stored config must hold exactly the key and uuid the cloud issued.
            Assert.Equal((auth.result.accessKey, auth.result.uuid), ((string)module.Config["auzkey"], (string)module.Config["uuid"]));
        }

        [Fact]
        public void WiFi_config_file_certificate_ffs_and_homekit_data_reach_the_module()
        {
            var module = new WiFiProductionModule();
            WiFiComServer server = ports.Connect<WiFiComServer>("COM91", module);
            // A fixed pattern with each byte i*7 truncated to a byte, e.g. i=37 gives 259, stored
            // as 3.
            byte[] file = Enumerable.Range(0, 700).Select(i => (byte)(i * 7)).ToArray();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cfg");
            File.WriteAllBytes(path, file);
            // The token only names the config file and marks firmware config as supported; no
            // cloud order is involved in this test.
            var token = new TokenInfoModel { ConfigPath = path, result = new TokenInfoResult { SupportFirmwareConfig = "true" } };
            WiFiAuthorizeBLL steps = WiFiSteps(server, token);
            var mode = new EnterTestModeRsp();
            Assert.True(steps.SwitchTestMode(ref mode, 250));

            Assert.True(steps.PushConfig());
            // Deleted before the comparison, which uses the bytes still in memory.
            File.Delete(path);
            Assert.Equal(file, module.Test.ConfigFile);
            string cert = "-----BEGIN CERTIFICATE-----" + new string('A', 1200) + "-----END CERTIFICATE-----";
            // The CRC32 of the certificate text goes with it to the write.
            Assert.True(steps.WriteConfigPartition(WriteCertificateKeyEnum.deviceCertificate, cert, FileToCRC32.GetCRC32(cert)));
            Assert.Equal(cert, module.ConfigArea["deviceCertificate"]);
            var ffs = new WriteFFSInfoReq { DSNData = "G0A1", CertData = new string('C', 1100), PINData = "1234", PIDData = "P9", KeyData = "K-priv", DpssData = "D-pub" };
            // The CRC check runs only if the write succeeded, because && short-circuits.
            Assert.True(steps.WriteFFSInfo(ffs) && steps.CheckCRCFFSInfo(ffs));
            var homekit = new SetHomekitAtokenReq { Sn = Sn, AccessoryName = "Lamp", Manufacture = "M", Model = "L1", Atoken = "AT", Auuid = "AU", SetupSalt = "S", SetupVerify = "V", SetupId = "ID", SetupCode = "111-22-333", ProductData = "PD" };
            // Written then read back with the same request, so the read step compares against what
            // was written.
            Assert.True(steps.HomekitDataWrite(homekit) && steps.HomekitDataRead(homekit));
        }

        [Fact]
        public void Ble_authorize_leaves_the_key_and_uuid_the_cloud_issued_in_the_module()
        {
            var (order, tokenId) = CloudFixture.AddOrder("ble");
            // IsCountry lets the country code be set and read on this module.
            var module = new BleProductionModule { IsCountry = true };
            BleComServer server = ports.Connect<BleComServer>("COM92", module);
            TokenInfoModel token = Token(tokenId, module.Test, "US");
            var steps = new BleAuthorizeBLL(server, NoDisplay) { logInfo = new LogBurnAuthorizeInfo(), tokenInfo = token };
            var mode = new BleEnterTestModeRsp();
            var finger = new BleFingerRsp();
            var auth = new AuthModelRsp();
            var config = new GetConfigInfoRsp();

            string requestId = StationReset(order);
            server.Header[0] = 0x66;
            Assert.True(steps.SwitchTestMode(ref mode));
            Assert.True(steps.FirmwareFingerprint(ref finger));
            // Writes a device id before registration, which the Wi-Fi path does not do.
            Assert.True(steps.SetDeviceId(new GetEquipmentIdReq { Hid = "1234567890" }));
            Assert.True(steps.Register(Sn, ref auth, requestId));
            Assert.True(steps.SetConfig(auth, mode));
            Assert.True(steps.SetCountryCode(new BleSetCountryCodeReq { Country = token.result.CountryCode }));
            // The BLE steps reset the module themselves, unlike the Wi-Fi path's
            // Function.ResetModel.
            Assert.True(steps.Reset());
            Assert.True(steps.SwitchTestMode(ref mode));
            Assert.True(steps.GetConfig(ref config));
            Assert.True(steps.GetCountryCode());
            // Checked with the config read back after the reset and the fingerprint read at the
            // start.
            Assert.True(steps.CloudCheck(config, finger, Sn, requestId, CloudFixture.AuthStation), steps.errorMsgInfo.Msg);
            Assert.Equal(1, LogAndCommit(order, tokenId, requestId));
            // The config read back must hold the key, uuid and MAC the cloud issued at
            // registration.
            Assert.Equal((auth.result.accessKey, auth.result.uuid, auth.result.mac), (config.Auzkey, config.Uuid, config.Mac));
        }

        [Fact]
        public void Rf_firmware_switch_is_true_with_the_module_and_false_on_a_silent_port()
        {
            // Builds a TY004 module from the factory on the given port name.
            BaseModule Ty004(string port) => ModuleFactory.GetModule("TY004", new ModuleParam { ComPort = port, FirmwareKey = "FIRMWARE_KEY_PLACEHOLDER" });

            Assert.True(Ty004(ports.Pty("COM93", new WiFiProductionModule())).SwitchToRFProductionTestFirmware());
            // A null module leaves the pty silent, so the switch reports false.
            Assert.False(Ty004(ports.Pty("COM94", null)).SwitchToRFProductionTestFirmware());
        }

        [Fact]
        public void No_module_answering_gives_the_test_mode_error_code()
        {
            // No module on the port and no token: only the test-mode step runs.
            WiFiAuthorizeBLL steps = WiFiSteps(ports.Connect<WiFiComServer>("COM95", null), null);
            var mode = new EnterTestModeRsp();
            Assert.False(steps.SwitchTestMode(ref mode, 3));
            // With no answer SwitchTestMode returns false and sets ErrorCode, pinned here to a
            // fixed value.
            Assert.Equal("110011", steps.ErrorCode);
        }
    }
}
