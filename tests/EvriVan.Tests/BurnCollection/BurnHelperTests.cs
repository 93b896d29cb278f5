/*
 * Tests the burn helpers that callers use directly (JLink, USB, EVK, firmware packages, MTK
 * download) and a burn made without a tool root. Each test first calls LayOut, which sets up the
 * tool files and deletes the device marker files in Root. Devices are then simulated by files in
 * Root: *.probe for JLink probes, *.usb for USB devices and *.evk for EVK monitors. The burned
 * result is read back from a *.flash file named after the device. Serial ports come from SocatPty,
 * which is created only where a port must exist.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Calrebex.BurnCollection;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Core;
using Calrebex.BurnCollection.Enums;
using Calrebex.BurnCollection.Help;
using EvriVan.Tests.Support;
using Xunit;
using static EvriVan.Tests.BurnCollection.BurnStandIns;

namespace EvriVan.Tests.BurnCollection
{
    /// <summary>The helpers callers use on their own, and the burns without a tool root.</summary>
    public class BurnHelperTests
    {
        [Fact]
        public void JLinkSerialNumbersComeFromCommander()
        {
            LayOut();
            File.WriteAllText(Path.Combine(Root, "JLink440012345.probe"), "");
            File.WriteAllText(Path.Combine(Root, "JLink440067890.probe"), "");
            // Each probe file is named JLink<serial>.probe, so these two files should give the two
            // serial numbers in this order.
            Assert.Equal(new[] { "440012345", "440067890" }, JLinkHelper.GetJLinkSN(Root));
        }

        [Fact]
        public void Rk3308PortsAreThePluggedDevices()
        {
            LayOut();
            // nothing plugged: the tool prints nothing after the command, which the helper reads as no list
            Assert.Null(UsbHelper.GetRK3308Port(Root));
            // The file name before .usb is the port name, and its content is the device family.
            File.WriteAllText(Path.Combine(Root, "rk3308-1.usb"), "rk3308");
            Assert.Equal(new[] { "rk3308-1" }, UsbHelper.GetRK3308Port(Root));
        }

        [Fact]
        public void EvkScanFindsMonitorsAndFirmwareIsWrittenToThem()
        {
            LayOut();
            File.WriteAllText(Path.Combine(Root, "EVK0.evk"), "");
            File.WriteAllText(Path.Combine(Root, "EVK2.evk"), "");
            // EVK0.evk and EVK2.evk give monitor ids 0 and 2.
            Assert.True(EvkHelper.IsEvkMonitor(Root));
            string fw = Firmware("zigbee.bin", 2048);
            var result = EvkHelper.WriteFirmwareToEvk("TLSR8258", "zigbee", fw, Root);
            Assert.True(result.Success, result.Code + " " + result.MessageDetail);
            Assert.Equal(new[] { "0", "2" }, EvkHelper.GetEvkMonitorId());
            // The test expects the image in EVK2.evk, the higher of the two ids.
            Assert.Equal(File.ReadAllBytes(fw), File.ReadAllBytes(Path.Combine(Root, "EVK2.evk")));
        }

        [Fact]
        public void FirmwarePackagesUnzipWhereTheBurnersLook()
        {
            LayOut();
            // Firmware creates a fresh folder, so the zips are built beside a one-byte file and do
            // not clash with other tests. Their entries are empty.
            string dir = Path.GetDirectoryName(Firmware("x", 1)), ec616 = Path.Combine(dir, "ec616.zip"), mt7682 = Path.Combine(dir, "mt7682.zip");
            using (var zip = ZipFile.Open(ec616, ZipArchiveMode.Create))
            {
                zip.CreateEntry("pkg/bootloader.bin");
                zip.CreateEntry("pkg/ec616_app.bin");
            }
            var unzip = FirmwareHelper.GetEC616UnzipInfo(ec616);
            Assert.True(unzip.Success);
            // The bootloader.bin entry is expected to be typed as BootLoaderFirmware.
            Assert.Equal(FirmwareType.BootLoaderFirmware, unzip.FrimwareList.Find(f => f.FilePath.EndsWith("bootloader.bin")).FirmType);
            using (var zip = ZipFile.Open(mt7682, ZipArchiveMode.Create))
            {
                zip.CreateEntry("flash_download.cfg");
                zip.CreateEntry("mt7682_app.bin");
            }
            Assert.True(FirmwareHelper.UnZipMT7682MPackage(mt7682, out string error), error);
            // The target path keeps its backslashes, so under Root it is the folder LayOut created
            // with that literal name.
            Assert.True(File.Exists(Path.Combine(Root, @"ExternalTools\MT7682M", "flash_download.cfg")));
            // The EC616 zip has no flash_download.cfg, and the MT7682M unzip refuses it.
            Assert.False(FirmwareHelper.UnZipMT7682MPackage(ec616, out error));
        }

        [Fact]
        public void MtkDownloadWritesTheImageAtTheAddress()
        {
            LayOut();
            string fw = Firmware("mt2625.bin", 6000);
            using (var noChip = new MtkDownload(fw, "COM41", Root))
                Assert.False(noChip.Connect());
            using var pty = new SocatPty("COM40");
            var progress = new List<byte>();
            // The callback records each percent and returns 0.
            MtkDownload.CALLBACK_UPDATE_PROGRESS report = percent => { progress.Add(percent); return 0; };
            using var mtk = new MtkDownload(fw, "COM40", Root);
            Assert.True(mtk.Connect());
            Assert.True(mtk.Format(report));
            Assert.True(mtk.Download(report, 0x9000));
            Assert.Equal(100, progress[^1]);
            // 0x9000 is 36864, the begin_address in the mt2625 cfg that LayOut writes, and the
            // 6000 bytes must appear in COM40.flash at that offset.
            Assert.Equal(File.ReadAllBytes(fw), Flash("COM40", 0x9000, 6000));
        }

        [Fact]
        public void BurnWithoutToolRootUsesTheLibraryFolder()
        {
            LayOut();
            using var pty = new SocatPty("COM42");
            string fw = Firmware("fw.bin", 1000);
            // This overload takes no tool root. The summary says it uses the library folder, which
            // is the Root that LayOut prepared.
            var result = new BurnCollectionEx().TR6260Burn("COM42", 921600, List(fw));
            Assert.True(result.Success, result.Code + " " + result.MessageDetail);
            Assert.Equal(File.ReadAllBytes(fw), Flash("COM42", 0, 1000));
        }
    }
}
