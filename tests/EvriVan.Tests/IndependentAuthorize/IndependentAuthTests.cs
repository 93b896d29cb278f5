using System;
using System.Collections.Generic;
using System.IO;
using Calrebex.IndependentAuthorize;
using Calrebex.IndependentAuthorize.ErrorCode;
using Calrebex.IndependentAuthorize.Event;
using Calrebex.IndependentAuthorize.MessageCodes;
using CalrebexCloudIfLib;
using EvriVan.Tests.Cloud;
using EvriVan.Tests.Support;
using Newtonsoft.Json.Linq;
using Stubs.Modules;
using Xunit;

namespace EvriVan.Tests.IndependentAuthorize
{
    /// <summary>
    /// IndependentAuth as 008 drives it (init, Auth/AuthCheck, GetErrorCode, UsedAmount, progressEvent), against the
    /// module stand-ins (socat pty or 127.0.0.1) and the cloud stand-in.
    /// </summary>
    public class IndependentAuthTests
    {
        // 004's error codes the cloud describes (GetErrorCodeInfo)
        static readonly string[][] Errors =
        {
            new[] { E_IndependAuth.COMMON_ENTER_TEST_MODE_FAIL, "进入测试模式失败", "Failed to enter test mode" },
            new[] { E_IndependAuth.COMMON_IS_NOT_AUTH_STATION, "非授权工站", "Not an authorization station" },
            new[] { E_IndependAuth.COMMON_IS_AUTH_STATION_CAN_NOT_DO_AUTH_CHECK, "授权工站不能做授权检测", "An authorization station can not check" },
            new[] { E_IndependAuth.COMMON_WORKORDER_NOT_SUPPORT_INDEPENDENT_AUTH, "工单不支持独立授权", "The order does not support independent authorization" },
            new[] { E_IndependAuth.WIFI_FIRMWARE_NOT_SUPPORT_WRITE_MAC, "固件不支持写MAC", "The firmware can not write the MAC" },
            new[] { E_IndependAuth.ZIGBEE_PID_READ_NOT_EQU_PID_WROTE, "读出的PID与写入的不一致", "The PID read differs from the PID written" },
        };

        /// <summary>
        /// Each test gets its own list, because xUnit makes a new instance per test.
        /// </summary>
        readonly List<ProgressEventArgs> progress = new List<ProgressEventArgs>();

        public IndependentAuthTests()
        {
            CloudFixture.Login();
            CalrebexCloudIf.SetLanguage(CalrebexCloudIf._lang.zhCN);
            // One row per Errors entry with code, zh and en; once seeded, GetErrorCode messages
            // start with the text for the current language, e.g. 进入测试模式失败 for
            // COMMON_ENTER_TEST_MODE_FAIL in Chinese.
            var errors = new JArray();
            foreach (var e in Errors)
                errors.Add(new JObject { ["code"] = e[0], ["zh"] = e[1], ["en"] = e[2] });
            CloudFixture.Server.Seed(new JObject { ["errors"] = errors });
        }

        IndependentAuth NewAuth()
        {
            var auth = new IndependentAuth();
            // Stores a copy of each event's Code, Progress and Message for later assertions.
            auth.progressEvent += (s, e) => progress.Add(new ProgressEventArgs { Code = e.Code, Progress = e.Progress, Message = e.Message });
            return auth;
        }

        /// <summary>
        /// GetErrorCode fills both values by ref; they start empty, so a call that sets nothing
        /// gives ("", "").
        /// </summary>
        static (string Code, string Msg) ErrorOf(IndependentAuth auth)
        {
            string code = "", msg = "";
            auth.GetErrorCode(ref code, ref msg);
            return (code, msg);
        }

        /// <summary>Inits on the serial pty at the station and runs Auth or AuthCheck, as 008 does.</summary>
        bool SerialRun(string portName, ModuleStandIn module, string order, string station, string sn, bool check, IndependentAuth auth = null)
        {
            // The pty pair is disposed when the method returns. The module answers on the far end
            // and IndependentAuth opens the near one.
            using var pty = new SocatPty(portName);
            // Several tests reopen the same module object in a later run, and it keeps its stored
            // Config and MAC between runs.
            module.OpenSerial(pty.Far);
            try
            {
                // A caller's instance is used when passed, so the caller can read its error code
                // and amounts afterwards.
                auth = auth ?? NewAuth();
                // A failed init fails the test with IndependentAuth's own error message.
                Assert.True(auth.AuthInit_SerialPort(order, pty.Near, 115200, station), ErrorOf(auth).Msg);
                return check ? auth.AuthCheck(sn) : auth.Auth(sn);
            }
            finally
            {
                // Disposed in finally so the module lets go of the pty even when an assertion
                // throws.
                module.Dispose();
            }
        }

        [Fact]
        public void WiFi_auth_over_serial_with_encrypt_chip_and_dual_keys_then_check()
        {
            var (order, _) = CloudFixture.AddOrder("wifi", 10);
            var module = new WiFiModule { HasEncryptChip = true, NeedsDualAuthKeys = true, NeedsPskKey = true };
            var auth = NewAuth();

            Assert.True(SerialRun("COM20", module, order, CloudFixture.AuthStation, "SN-W1", false, auth), ErrorOf(auth).Msg);

            // TotalAmount is the token's seeded amount; one successful Auth makes UsedAmount 1.
            Assert.Equal(10, auth.TotalAmount);
            Assert.Equal(1, auth.UsedAmount);
            // Serial init is reported at progress 5 with its Chinese text.
            Assert.Contains(progress, p => p.Code == CommonMsgCode.SerialPortInitOK && p.Progress == 5 && p.Message == "串口初始化成功");
            Assert.Contains(progress, p => p.Code == AuthMsgCode.WriteCertFileOK);
            Assert.Equal(3, module.ChipState);
            // one log line for each frame the module got
            Assert.Equal(module.Received.Count, System.Text.RegularExpressions.Regex.Matches(auth.m_comlog, "SEND").Count);
            Assert.Contains("BEGIN CERTIFICATE", module.ConfigArea["deviceCertificate"]);
            Assert.Contains("BEGIN PRIVATE KEY", module.ConfigArea["privateKey"]);
            Assert.False(string.IsNullOrEmpty((string)module.Config["auzkey"]));
            // the cloud confirms the key, uuid and MAC the module holds
            Assert.True(SerialRun("COM21", module, order, CloudFixture.CheckStation, "SN-W1", true));
            // A key other than the one the cloud issued makes the next check fail.
            module.Config["auzkey"] = "0123456789abcdef0123456789abcdef";
            Assert.False(SerialRun("COM21", module, order, CloudFixture.CheckStation, "SN-W1", true));
        }

        [Fact]
        public void WiFi_mac_that_differs_is_rewritten_from_version_3_and_refused_by_version_4()
        {
            var (order, _) = CloudFixture.AddOrder("wifi", 10);
            // a blank MAC: the cloud hands out one from its pool
            var v3 = new WiFiModule { ProtocolVersion = 3, Mac = "" };
            // A blank MAC on protocol version 3 is filled with one from the cloud's pool.
            Assert.True(SerialRun("COM22", v3, order, CloudFixture.AuthStation, "SN-M3", false));
            Assert.Matches("^[0-9A-F]{12}$", v3.Mac);

            var v4 = new WiFiModule { ProtocolVersion = 4, Mac = "" };
            var auth = NewAuth();
            // Version 4 refuses the MAC write, so Auth fails before anything is stored.
            Assert.False(SerialRun("COM23", v4, order, CloudFixture.AuthStation, "SN-M4", false, auth));
            var error = ErrorOf(auth);
            Assert.Equal(E_IndependAuth.WIFI_FIRMWARE_NOT_SUPPORT_WRITE_MAC, error.Code);
            Assert.StartsWith("固件不支持写MAC", error.Msg);
            // Neither MAC nor key reached the module.
            Assert.Equal("", v4.Mac);
            Assert.Null(v4.Config["auzkey"]);
        }

        [Fact]
        public void Android_auth_over_tcp_writes_sn_then_check()
        {
            var (order, _) = CloudFixture.AddOrder("wifi", 10);
            using var module = new WiFiModule { Family = WiFiFamily.Android };
            int port = module.ListenTcp();

            var auth = NewAuth();
            Assert.True(auth.AuthInit_TCP(order, "127.0.0.1", port, CloudFixture.AuthStation), ErrorOf(auth).Msg);
            Assert.Contains(progress, p => p.Code == CommonMsgCode.TCPInitOK);
            Assert.True(auth.Auth("SN-A1"), ErrorOf(auth).Msg);
            // Auth wrote the SN into the Android module.
            Assert.Equal("SN-A1", module.Sn);
            Assert.Equal(1, auth.UsedAmount);

            var check = NewAuth();
            // A second instance, at the check station, on the same module.
            Assert.True(check.AuthInit_TCP(order, "127.0.0.1", port, CloudFixture.CheckStation));
            Assert.True(check.AuthCheck("SN-A1"), ErrorOf(check).Msg);
            // An SN other than the one written fails with ANDROID_CHECK_SN_FAIL_NOT_SAME.
            Assert.False(check.AuthCheck("SN-OTHER"));
            Assert.Equal(E_IndependAuth.ANDROID_CHECK_SN_FAIL_NOT_SAME, ErrorOf(check).Code);
        }

        [Fact]
        public void Linux_auth_over_adb_then_check()
        {
            // Copies the files from AdbStandIn next to the test binaries as ExternalTools\ADB,
            // overwriting older copies.
            string adbDir = Path.Combine(AppContext.BaseDirectory, "ExternalTools\\ADB");
            Directory.CreateDirectory(adbDir);
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "AdbStandIn")))
                File.Copy(file, Path.Combine(adbDir, Path.GetFileName(file)), true);
            // File.SetUnixFileMode is not supported on Windows, so this test needs a Unix host.
            File.SetUnixFileMode(Path.Combine(adbDir, "adb.exe"), (UnixFileMode)0x1ED);
            File.WriteAllText(Path.Combine(adbDir, "devices"), "STANDIN01\n");
            // HOME is saved here, pointed at a temp folder during the run and restored in finally,
            // which also deletes the .android folder under that temp home.
            string home = Environment.GetEnvironmentVariable("HOME");
            string tempHome = Path.Combine(Path.GetTempPath(), "evrivan-adb-home");
            var (order, _) = CloudFixture.AddOrder("wifi", 10);
            using var module = new WiFiModule { Family = WiFiFamily.Linux, NeedsPskKey = true, Mac = "" };
            // The fixed port is reused by the dropping module later, so this module must be
            // disposed first.
            module.ListenTcp(22222);
            try
            {
                Environment.SetEnvironmentVariable("HOME", tempHome);
                var auth = NewAuth();
                Assert.True(auth.AuthInit_Adb(order, CloudFixture.AuthStation), ErrorOf(auth).Msg);
                Assert.Contains(progress, p => p.Code == CommonMsgCode.ADBInitOK);
                Assert.True(auth.Auth("SN-L1"), ErrorOf(auth).Msg);
                // The blank MAC was replaced by a cloud-issued one.
                Assert.Matches("^[0-9A-F]{12}$", module.Mac);
                Assert.Equal(1, auth.UsedAmount);

                var check = NewAuth();
                Assert.True(check.AuthInit_Adb(order, CloudFixture.CheckStation));
                Assert.True(check.AuthCheck("SN-L1"), ErrorOf(check).Msg);

                // a module that does not keep the psk it was given is refused at the psk check
                module.Dispose();
                using var dropping = new PskDroppingModule { Family = WiFiFamily.Linux, NeedsPskKey = true, Mac = "" };
                dropping.ListenTcp(22222);
                // Cleared so the DoesNotContain check sees only the refused run's events.
                progress.Clear();
                var refused = NewAuth();
                Assert.True(refused.AuthInit_Adb(order, CloudFixture.AuthStation), ErrorOf(refused).Msg);
                Assert.False(refused.Auth("SN-L2"));
                // The cloud's SECRET_KEY_MISMATCH code comes through as the error code.
                Assert.Equal("SECRET_KEY_MISMATCH", ErrorOf(refused).Code);
                Assert.DoesNotContain(progress, p => p.Code == AuthMsgCode.VerigyPskKeyOK);
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
                System.Diagnostics.Process.Start(Path.Combine(adbDir, "adb.exe"), "kill-server").WaitForExit();
                if (Directory.Exists(tempHome + "\\.android"))
                    Directory.Delete(tempHome + "\\.android", true);
            }
        }

        /// <summary>A module whose flash keeps its config but not the psk.</summary>
        class PskDroppingModule : WiFiModule
        {
            /// <summary>
            /// Answers as the base module does, then drops pskKey from Config after every command,
            /// so the key never persists while the reply is unchanged.
            /// </summary>
            protected override byte[] Answer(byte cmd, byte[] data)
            {
                byte[] reply = base.Answer(cmd, data);
                Config.Remove("pskKey");
                return reply;
            }
        }

        [Fact]
        public void Zigbee_auth_writes_key_pid_and_signature_then_check()
        {
            var (order, _) = CloudFixture.AddOrder("zigbee", 10);
            var module = new ZigbeeModule { Flags = 0x0C };
            var auth = NewAuth();
            Assert.True(SerialRun("COM24", module, order, CloudFixture.AuthStation, "SN-Z1", false, auth), ErrorOf(auth).Msg);
            Assert.Equal(11, module.Channel);
            Assert.False(string.IsNullOrEmpty(module.AuthKey));
            // AddOrder seeds productId as "p" plus the order's id, so the PID written must start
            // with "p".
            Assert.StartsWith("p", module.Pid);
            Assert.False(string.IsNullOrEmpty(module.FirmwareKey));
            Assert.Equal(1, auth.UsedAmount);

            Assert.True(SerialRun("COM25", module, order, CloudFixture.CheckStation, "SN-Z1", true));
        }

        [Fact]
        public void Zigbee_pid_read_back_that_differs_fails()
        {
            var (order, _) = CloudFixture.AddOrder("zigbee", 10);
            var module = new ZigbeeModule { Flags = 0x00, FlashFaulty = true };
            var auth = NewAuth();
            // A faulty flash returns a PID different from the one written, so Auth fails.
            Assert.False(SerialRun("COM26", module, order, CloudFixture.AuthStation, "SN-Z2", false, auth));
            Assert.Equal(E_IndependAuth.ZIGBEE_PID_READ_NOT_EQU_PID_WROTE, ErrorOf(auth).Code);
            // A failed Auth leaves UsedAmount at 0.
            Assert.Equal(0, auth.UsedAmount);
        }

        [Fact]
        public void Bluetooth_auth_writes_hid_config_and_dual_keys_then_check()
        {
            var (order, _) = CloudFixture.AddOrder("bluetooth", 10);
            var module = new BleModule { NeedsDualAuthKeys = true };
            var auth = NewAuth();
            Assert.True(SerialRun("COM27", module, order, CloudFixture.AuthStation, "SN-B1", false, auth), ErrorOf(auth).Msg);
            Assert.False(string.IsNullOrEmpty(module.Hid));
            // The PID comes from the seeded productId, hence the "p" prefix.
            Assert.StartsWith("p", (string)module.Config["pid"]);
            Assert.True(module.ConfigArea.ContainsKey("privateKey"));
            Assert.Equal(1, auth.UsedAmount);

            Assert.True(SerialRun("COM28", module, order, CloudFixture.CheckStation, "SN-B1", true));
        }

        [Fact]
        public void Module_that_never_enters_test_mode_gives_the_code_and_the_clouds_text()
        {
            var (order, _) = CloudFixture.AddOrder("zigbee", 10);
            // This module never enters test mode, so Auth fails at its first module step.
            var module = new ZigbeeModule { EntersTestMode = false };
            var auth = NewAuth();
            Assert.False(SerialRun("COM29", module, order, CloudFixture.AuthStation, "SN-E1", false, auth));
            var error = ErrorOf(auth);
            Assert.Equal(E_IndependAuth.COMMON_ENTER_TEST_MODE_FAIL, error.Code);
            Assert.StartsWith("进入测试模式失败", error.Msg);
            // The failure ends with one progress event of Code 0 at 100 carrying the same message
            // as GetErrorCode.
            Assert.Contains(progress, p => p.Code == 0 && p.Progress == 100 && p.Message == error.Msg);
        }

        [Fact]
        public void Station_kind_order_and_port_are_checked_before_any_module_work()
        {
            var (order, _) = CloudFixture.AddOrder("wifi", 10);
            var module = new WiFiModule();
            var auth = NewAuth();
            // Auth at the check station is refused as not an authorization station.
            Assert.False(SerialRun("COM30", module, order, CloudFixture.CheckStation, "SN-S1", false, auth));
            Assert.Equal(E_IndependAuth.COMMON_IS_NOT_AUTH_STATION, ErrorOf(auth).Code);
            auth = NewAuth();
            // AuthCheck at the auth station is refused the other way round.
            Assert.False(SerialRun("COM30", module, order, CloudFixture.AuthStation, "SN-S1", true, auth));
            Assert.Equal(E_IndependAuth.COMMON_IS_AUTH_STATION_CAN_NOT_DO_AUTH_CHECK, ErrorOf(auth).Code);
            // Both refusals came before any frame reached the module.
            Assert.Empty(module.Received);

            auth = NewAuth();
            // An unknown order fails with the cloud's ORDER_NOT_EXIST code.
            Assert.False(auth.AuthInit_SerialPort("WO-UNKNOWN", "COM31", 115200, CloudFixture.AuthStation));
            Assert.Equal("ORDER_NOT_EXIST", ErrorOf(auth).Code);
            var (burnOrder, _) = CloudFixture.AddOrder("wifi", 10, "FIRMWARE");
            // An order whose production way is FIRMWARE is refused for independent auth.
            Assert.False(auth.AuthInit_SerialPort(burnOrder, "COM31", 115200, CloudFixture.AuthStation));
            Assert.Equal(E_IndependAuth.COMMON_WORKORDER_NOT_SUPPORT_INDEPENDENT_AUTH, ErrorOf(auth).Code);
            // the port is opened once to see that it is free
            Assert.False(auth.AuthInit_SerialPort(order, "COM34", 115200, CloudFixture.AuthStation));
            // COM34 has no pty behind it in this test, and the failed open is reported as
            // COMPORT_OCCUPIED.
            Assert.Equal(E_IndependAuth.COMMON_COMPORT_OCCUPIED, ErrorOf(auth).Code);
            // an order refused at the station check leaves no token behind for the order loaded before it
            var (refused, _) = CloudFixture.AddOrder("zigbee", 20);
            // AUTH99 is not on the seeded craft line, so the station code is refused.
            Assert.False(auth.AuthInit_SerialPort(refused, "COM34", 115200, "AUTH99"));
            Assert.Equal(E_IndependAuth.COMMON_INVALIDA_STATION_CODE, ErrorOf(auth).Code);
            Assert.False(auth.AuthInit_SerialPort(order, "COM34", 115200, CloudFixture.AuthStation));
            // Still 10, the first order's amount, not the refused order's 20.
            Assert.Equal(10, auth.TotalAmount);
        }

        [Fact]
        public void Login_language_request_id_and_messages_as_written()
        {
            var auth = NewAuth();
            // A wrong password surfaces the cloud's USER_PASSWORD_ERROR code.
            Assert.False(auth.Login(CloudFixture.User, "wrong"));
            Assert.Equal("USER_PASSWORD_ERROR", ErrorOf(auth).Code);
            Assert.True(auth.Login(CloudFixture.User, CloudFixture.Password));

            // Chinese is in force from the constructor, so ReadMacOK gives its Chinese text.
            Assert.Equal("读取MAC成功", auth.GetMsg(AuthMsgCode.ReadMacOK));
            try
            {
                Assert.True(auth.SetLanguage(LANGUAGE.ENGLISH));
                Assert.Equal("MAC read", auth.GetMsg(AuthMsgCode.ReadMacOK));
                var (order, _) = CloudFixture.AddOrder("wifi", 10);
                var module = new WiFiModule();
                Assert.False(SerialRun("COM32", module, order, CloudFixture.CheckStation, "SN-R1", false, auth));
                // With English set, the refusal text comes from the English column of the seeded
                // table.
                Assert.StartsWith("Not an authorization station", ErrorOf(auth).Msg);
            }
            finally
            {
                // Puts Chinese back even when an assertion fails.
                auth.SetLanguage(LANGUAGE.CHINESE);
            }

            // a request id from an earlier station: no station reset or commit, the count stays unknown
            var (order2, _) = CloudFixture.AddOrder("wifi", 10);
            var withId = NewAuth();
            withId.SetRequestId("REQ-EARLIER");
            Assert.True(SerialRun("COM33", new WiFiModule(), order2, CloudFixture.AuthStation, "SN-R2", false, withId), ErrorOf(withId).Msg);
            // With no commit, UsedAmount is -1 instead of a count.
            Assert.Equal(-1, withId.UsedAmount);
        }
    }
}
