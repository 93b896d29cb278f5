/*
 * Tests the serial-port burners of BurnCollection against the vendor tool script. A successful
 * burn runs on pty COM40 and must leave the image in COM40.flash at the offset that burner uses.
 * Failure cases use COM41, which has no pty, and check the code and message the burner maps from
 * the tool's output. Two more tests check the order of the input checks on TR6260Burn and how
 * progress reaches 100.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Enums;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;
using EvriVan.Tests.Support;
using Xunit;
using static EvriVan.Tests.BurnCollection.BurnStandIns;

namespace EvriVan.Tests.BurnCollection
{
    /// <summary>Burning over a serial port through each burner class 008 calls (and the other burners written here), against the tool stand-ins.</summary>
    public class SerialPortBurnTests
    {
        /// <summary>XR809 image: two sections chained by their headers, as the firmware parser walks them, then ETF data.</summary>
        static string Xr809Image()
        {
            // 0xFF40 random bytes, of which the first two sections get headers below.
            string path = BurnStandIns.Firmware("xr809.img", 0xFF40);
            var data = File.ReadAllBytes(path);
            // Each header clears 64 bytes and writes the magic value at offset 0, the data size at
            // 12 and the next-section offset at 32. BitConverter uses the host's byte order.
            void Header(int at, uint dsize, uint next)
            {
                Array.Clear(data, at, 64);
                BitConverter.GetBytes(0x48495741u).CopyTo(data, at);
                BitConverter.GetBytes(dsize).CopyTo(data, at + 12);
                BitConverter.GetBytes(next).CopyTo(data, at + 32);
            }
            Header(0, 0x100, 0x200);
            // The second section starts at 0x200, and a next offset of 0xFFFFFFFF ends the chain.
            Header(0x200, 0x300, 0xFFFFFFFF);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Nineteen chip names. BK3432 has no case of its own in the switch below, so it runs in
        /// the default branch.
        /// </summary>
        public static IEnumerable<object[]> Burners() => new[]
        {
            new object[] { "BK7231N" }, new object[] { "XR809" }, new object[] { "MT7682M" },
            new object[] { "ECR6600" }, new object[] { "MTK2625" }, new object[] { "EC616" }, new object[] { "XinYi" },
            new object[] { "PHY6222" }, new object[] { "BK3432" }, new object[] { "BL602" }, new object[] { "ESP" },
            new object[] { "RTL8720" }, new object[] { "RTL8762C" }, new object[] { "XR806" }, new object[] { "RDA5981" },
            new object[] { "NXP" }, new object[] { "RTL8720CS" }, new object[] { "HS6221C" }, new object[] { "FR8016H" }
        };

        [Theory]
        [MemberData(nameof(Burners))]
        public void BurnerWritesFirmwareIntoChipFlash(string chip)
        {
            BurnStandIns.LayOut();
            // Each theory case opens its own COM40 pty, which is closed when the method ends.
            using var pty = new SocatPty("COM40");
            var burn = new Calrebex.BurnCollection.BurnCollection();
            int lastProgress = -1;
            burn.BurnProgressEvent += (s, e) => lastProgress = e.Progress;
            string root = BurnStandIns.Root, fw = BurnStandIns.Firmware("fw.bin", 5000);
            // Most burners write at offset 0, and the cases below change it where a chip writes
            // elsewhere.
            int offset = 0;
            bool ok;
            BurnResultModel result;
            switch (chip)
            {
                case "BK7231N": ok = burn.BK7231NBurn("COM40", 921600, List(fw), root, out result); break;
                case "XR809": fw = Xr809Image(); ok = burn.Xradiotech8xBurn("COM40", 1500000, List(fw), root, out result); break;
                case "MT7682M": ok = burn.MT7682MBurn("COM40", List(fw), root, out result); break;
                case "ECR6600": ok = burn.ECR6600Burn("COM40", 921600, List(fw), root, out result); break;
                // 36864 is the begin_address in the mt2625 cfg that LayOut writes.
                case "MTK2625": offset = 36864; ok = burn.Mtk2625Burn(MtkChipType.MTK2625, "COM40", List(fw), root, out result); break;
                // The XinYi case uses a 3000-byte image with the .mimg extension.
                case "XinYi": fw = BurnStandIns.Firmware("fw.mimg", 3000); ok = burn.XinYiBurn("COM40", 921600, List(fw), root, out result); break;
                case "PHY6222": ok = burn.PHY6222Burn("COM40", 921600, List(fw), root, out result); break;
                case "BL602": ok = burn.BL602Burn("COM40", 2000000, List(fw), root, out result); break;
                case "ESP": ok = burn.EspBurn("COM40", 921600, List(fw), root, out result); break;
                case "RTL8720": ok = burn.RTL8720Burn("COM40", 1500000, List(fw), root, out result); break;
                case "RTL8762C": ok = burn.RTL8762CBurn("COM40", 1000000, List(fw), root, out result); break;
                case "XR806": ok = burn.Xradiotech806Burn("COM40", 1500000, List(fw), root, out result); break;
                case "RDA5981": offset = 0x1000; ok = burn.RDA5981Burn("COM40", 921600, List(fw), root, out result); break;
                case "NXP": ok = burn.NxpBurn("COM40", 1000000, List(fw), root, out result); break;
                case "RTL8720CS": ok = burn.RTL8720CSBurn("COM40", 1500000, List(fw), root, out result); break;
                case "HS6221C": ok = burn.HS6221CBurn("COM40", 921600, List(fw), root, out result); break;
                case "FR8016H": ok = burn.FR8016HBurn("COM40", 921600, List(fw), root, out result); break;
                // The 5000-byte fw goes in as bootloader.bin and a separate 3000-byte app is built
                // with seed 2. Only the bootloader is compared below, at offset 0.
                case "EC616":
                    {
                        string zip = Path.Combine(Path.GetDirectoryName(fw), "ec616.zip");
                        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                        {
                            archive.CreateEntryFromFile(fw, "bootloader.bin");
                            archive.CreateEntryFromFile(BurnStandIns.Firmware("ec616_app.bin", 3000, 2), "ec616_app.bin");
                        }
                        ok = burn.EigenCOMMBurn("COM40", 921600, List(zip), root, out result);
break;
                    }
                default:
                    {
                        // the image lies in a folder whose name holds a space
                        string spaced = Path.Combine(Path.GetDirectoryName(fw), "my firmware", "fw.bin");
                        Directory.CreateDirectory(Path.GetDirectoryName(spaced));
                        File.Move(fw, spaced);
                        fw = spaced;
                        // The prepared image is written beside the original as .tmp_crc.bin, and
                        // that file is what gets burned, at 0x22000.
                        var prepared = FirmwareHelper.GetBK3432Firmware(fw, out string dest);
                        Assert.True(prepared.Success, prepared.MessageDetail);
                        Assert.Equal(Path.ChangeExtension(fw, ".tmp_crc.bin"), dest);
                        fw = dest;
                        offset = 0x22000;
                        ok = burn.BK3432Burn("COM40", 921600, List(fw), root, out result);
                        break;
                    }
            }
            Assert.True(ok, result.Code + " " + result.Message + " " + result.MessageDetail);
            Assert.Equal(CommonCode.BurnedSuccessfully, result.Code);
            Assert.Equal(100, lastProgress);
            // A worked example for XR809: the second section starts at 0x200, plus a 0x40 header
            // and 0x300 data bytes, ends at 0x540. Every other chip compares the whole burned
            // file.
            int length = chip == "XR809" ? 0x540 : (int)new FileInfo(fw).Length;
            // The [..length] slice compares only the leading bytes, so any random data after them
            // in the XR809 image is not checked.
            Assert.Equal(File.ReadAllBytes(fw)[..length], BurnStandIns.Flash("COM40", offset, length));
        }

        /// <summary>No port behind the name: each tool prints its own failure line, which the burner maps to its code.</summary>
        [Theory]
        [InlineData("BK7231N")]
        [InlineData("MTK2625")]
        [InlineData("PHY6222")]
        [InlineData("EC616")]
        [InlineData("XinYi")]
        [InlineData("ECR6600")]
        [InlineData("Unicore")]
        public void ToolFailureGivesBurnerCodeAndText(string chip)
        {
            BurnStandIns.LayOut();
            var burn = new Calrebex.BurnCollection.BurnCollection();
            // XinYi needs a .mimg file here as well.
            string root = BurnStandIns.Root, fw = BurnStandIns.Firmware(chip == "XinYi" ? "fw.mimg" : "fw.bin", 2000);
            BurnResultModel result;
            bool ok = chip switch
            {
                "BK7231N" => burn.BK7231NBurn("COM41", 921600, List(fw), root, out result),
                "MTK2625" => burn.Mtk2625Burn(MtkChipType.MTK2625, "COM41", List(fw), root, out result),
                "PHY6222" => burn.PHY6222Burn("COM41", 921600, List(fw), root, out result),
                "EC616" => burn.EigenCOMMBurn("COM41", 921600, new List<FirmwareInfoModel> {
                    new FirmwareInfoModel { FilePath = fw, FirmType = FirmwareType.BootLoaderFirmware }, new FirmwareInfoModel { FilePath = fw } }, root, out result),
                "ECR6600" => burn.ECR6600Burn("COM41", 921600, List(fw), root, out result),
                "Unicore" => burn.UnicoreBurn("COM41", 921600, List(fw), root, out result),
                _ => burn.XinYiBurn("COM41", 921600, List(fw), root, out result),
            };
            Assert.False(ok);
            // XinYi is expected to give BurnStatusError and Unicore SerialPortNoExist, while every
            // other chip gives OpenPortFailed.
            Assert.Equal(chip == "XinYi" ? CommonCode.BurnStatusError : chip == "Unicore" ? SerialPortCode.SerialPortNoExist : SerialPortCode.OpenPortFailed, result.Code);
            // Message must be the description text of the result code.
            Assert.Equal(InfoCodeDescription.GetCurrentInfoCodeDesc(result.Code), result.Message);
            // The test expects a non-empty detail for every chip except PHY6222, EC616 and
            // ECR6600.
            if (chip != "PHY6222" && chip != "EC616" && chip != "ECR6600")
                Assert.False(string.IsNullOrEmpty(result.MessageDetail));
        }

        /// <summary>The input checks run in order: port, list, every file, tool.</summary>
        [Theory]
        [InlineData("", "fw", "tools", 100000)]
        [InlineData("COM40", "", "tools", 2002)]
        [InlineData("COM40", "missing", "tools", 2012)]
        [InlineData("COM40", "fw", "empty", 2004)]
        public void InputChecksRejectBeforeTheToolRuns(string port, string firmware, string root, int code)
        {
            BurnStandIns.LayOut();
            // Each row breaks one input, so the returned code shows which check comes first. An
            // empty port is tried with a valid list and tool root, and each later row keeps the
            // earlier inputs valid.
            var list = firmware == "" ? new List<FirmwareInfoModel>() : List(firmware == "fw" ? BurnStandIns.Firmware("fw.bin", 100) : "/nonexistent/fw.bin");
            // The empty tool root is a fresh folder holding only a one-byte file, so no tool can
            // be found there.
            string toolRoot = root == "tools" ? BurnStandIns.Root : Path.GetDirectoryName(BurnStandIns.Firmware("x", 1));
            Assert.False(new Calrebex.BurnCollection.BurnCollection().TR6260Burn(port, 921600, list, toolRoot, out BurnResultModel result));
            Assert.Equal(code, result.Code);
        }

        /// <summary>Progress lines move the bar, but 100 comes only with the tool's success line.</summary>
        [Fact]
        public void ProgressReachesHundredOnlyWithSuccessLine()
        {
            BurnStandIns.LayOut();
            var burn = new Calrebex.BurnCollection.BurnCollection();
            var progress = new List<int>();
            burn.BurnProgressEvent += (s, e) => progress.Add(e.Progress);
            // The pty lives only for this one burn, so COM40 has no pty when PHY6222 runs below.
            using (new SocatPty("COM40"))
                Assert.True(burn.TR6260Burn("COM40", 921600, List(BurnStandIns.Firmware("fw.bin", 100)), BurnStandIns.Root, out _));
            // TR6260 is expected to report exactly 25, 50, 75 and 100, in this order.
            Assert.Equal(new[] { 25, 50, 75, 100 }, progress);
            progress.Clear();
            // This burn fails because its port is gone, and although progress may still move, it
            // must never reach 100.
            Assert.False(burn.PHY6222Burn("COM40", 921600, List(BurnStandIns.Firmware("fw.bin", 100)), BurnStandIns.Root, out _));
            Assert.DoesNotContain(100, progress);
            var phy = new Calrebex.BurnCollection.Burn.SerialPort.PHY6222Burn();
            // GetPercentValue reads an integer Progress from JSON and rejects 4x.
            Assert.True(phy.GetPercentValue("{\"Progress\":45}", out int percent));
            Assert.Equal(45, percent);
            Assert.False(phy.GetPercentValue("{\"Progress\":4x}", out _));
            // ECR6600 reads a quoted Progress value that follows other text on the line.
            Assert.True(new Calrebex.BurnCollection.Burn.SerialPort.ECR6600Burn().GetPercentValue("Programming {\"Progress\": \"62\"}", out percent));
            Assert.Equal(62, percent);
        }
    }
}
