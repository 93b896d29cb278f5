using System.IO;
using System.Linq;
using Calrebex.BurnCollection;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Enums;
using Calrebex.BurnCollection.Model;
using EvriVan.Tests.Support;
using UpgradeModule;
using Xunit;
using static EvriVan.Tests.BurnCollection.BurnStandIns;

namespace EvriVan.Tests.BurnCollection
{
    /// <summary>Upgrading a module through UpgradeCollection over serial and TCP, WiFi and Linux protocols.</summary>
    public class UpgradeTests
    {
        [Theory]
        [InlineData(ModuleKind.WiFi, "serial")]
        [InlineData(ModuleKind.WiFi, "tcp")]
        [InlineData(ModuleKind.Linux, "serial")]
        [InlineData(ModuleKind.Linux, "tcp")]
        [InlineData(ModuleKind.OldLinux, "serial")]
        public void UpgradeTransfersTheImageTheModuleChecks(ModuleKind kind, string link)
        {
            string fw = Firmware("upgrade.bin", 9000);
            var upgrade = new UpgradeCollection();
            int progress = 0;
            // The handler overwrites rather than accumulates, so asserting 100 checks only the
            // last progress event raised.
            upgrade.UpgradeProgressEvent += (s, e) => progress = e.Progress;
            var protocol = kind == ModuleKind.WiFi ? ProtocolType.WiFi : ProtocolType.Linux;
            CommonResultModel result;
            UpgradeModuleDevice module;
            if (link == "serial")
            {
                using var pty = new SocatPty(Path.Combine(Root, "COM50"));
                // module is declared outside the using so the asserts below can still read
                // Firmware, Baud and Commands after disposal; the serial overload takes a start
                // baud of 115200 and an upgrade baud of 921600.
                using (module = UpgradeModuleDevice.OnPty(pty.Far, kind))
                    result = upgrade.Upgrade(protocol, pty.Near, 115200, 921600, new FirmwareInfoModel { FilePath = fw });
            }
            else
            {
                // The TCP overload takes no baud, yet the module is expected to end at 1500000.
                using (module = UpgradeModuleDevice.OnTcp(kind))
                    result = upgrade.Upgrade(protocol, "127.0.0.1", module.Port, new FirmwareInfoModel { FilePath = fw });
            }
            // The failure message carries code, message and detail so a broken run shows why it
            // failed.
            Assert.True(result.Success, result.Code + " " + result.Message + " " + result.MessageDetail);
            Assert.Equal(UpgradeCode.UpgradeSuccessfully, result.Code);
            Assert.Equal(100, progress);
            Assert.Equal(File.ReadAllBytes(fw), module.Firmware);
            // The baud differs by link: 921600 on serial, which was passed in, and 1500000 on TCP.
            Assert.Equal(link == "serial" ? 921600 : 1500000, module.Baud);
            // SkipWhile drops leading zero command bytes, so the first two real commands must be
            // 14 then 15.
            Assert.Equal(new byte[] { 14, 15 }, module.Commands.SkipWhile(c => c == 0).Take(2));
            Assert.Equal(new byte[] { 17, 10 }, module.Commands.TakeLast(2));
        }

        [Fact]
        public void UpgradeFailuresGiveTheirCodes()
        {
            var fw = new FirmwareInfoModel { FilePath = Firmware("upgrade.bin", 100) };
            var upgrade = new UpgradeCollection();
            // No pseudo-terminal is created for COM59, so the port cannot be opened and
            // SerialPortCode.OpenPortFailed comes back.
            Assert.Equal(SerialPortCode.OpenPortFailed, upgrade.Upgrade(ProtocolType.WiFi, Path.Combine(Root, "COM59"), 115200, 921600, fw).Code);
            int closedPort;
            using (var module = UpgradeModuleDevice.OnTcp(ModuleKind.Linux))
                closedPort = module.Port;
            Assert.Equal(UpgradeCode.ConnectFailed, upgrade.Upgrade(ProtocolType.Linux, "127.0.0.1", closedPort, fw).Code);
            // The overloads with an access-point name give different codes by protocol for the
            // same arguments: NoSupport for WiFi and NoTestWirelessCard for Linux.
            Assert.Equal(CommonCode.NoSupport, upgrade.Upgrade(ProtocolType.WiFi, "127.0.0.1", closedPort, "module-ap", fw).Code);
            Assert.Equal(UpgradeCode.NoTestWirelessCard, upgrade.Upgrade(ProtocolType.Linux, "127.0.0.1", closedPort, "module-ap", fw).Code);
            Assert.Equal(UpgradeCode.NoFindUpgradeMethod, upgrade.Upgrade(ProtocolType.ZigBee, "127.0.0.1", closedPort, fw).Code);
        }
    }
}
