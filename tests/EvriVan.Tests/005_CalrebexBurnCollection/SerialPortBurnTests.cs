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

namespace EvriVan.Tests.BurnCollection
{
    /// <summary>Job 1: burning over a serial port through each burner class 008 calls, against the tool stand-ins.</summary>
    public class SerialPortBurnTests
    {
        static List<FirmwareInfoModel> List(string path, bool format = true) =>
            new List<FirmwareInfoModel> { new FirmwareInfoModel { FilePath = path, IsNeedFormat = format } };

        /// <summary>XR809 image: two sections chained by their headers, as the firmware parser walks them, then ETF data.</summary>
        static string Xr809Image()
        {
            string path = BurnStandIns.Firmware("xr809.img", 0xFF40);
            var data = File.ReadAllBytes(path);
            void Header(int at, uint dsize, uint next)
            {
                Array.Clear(data, at, 64);
                BitConverter.GetBytes(0x48495741u).CopyTo(data, at);
                BitConverter.GetBytes(dsize).CopyTo(data, at + 12);
                BitConverter.GetBytes(next).CopyTo(data, at + 32);
            }
            Header(0, 0x100, 0x200);
            Header(0x200, 0x300, 0xFFFFFFFF);
            File.WriteAllBytes(path, data);
            return path;
        }

        public static IEnumerable<object[]> Burners() => new[]
        {
            new object[] { "BK7231N" }, new object[] { "TR6260" }, new object[] { "XR809" }, new object[] { "MT7682M" },
            new object[] { "ECR6600" }, new object[] { "MTK2625" }, new object[] { "EC616" }, new object[] { "XinYi" },
            new object[] { "PHY6222" }, new object[] { "BK3432" }
        };

        [Theory]
        [MemberData(nameof(Burners))]
        public void BurnerWritesFirmwareIntoChipFlash(string chip)
        {
            BurnStandIns.LayOut();
            using var pty = new SocatPty("COM40");
            var burn = new Calrebex.BurnCollection.BurnCollection();
            int lastProgress = -1;
            burn.BurnProgressEvent += (s, e) => lastProgress = e.Progress;
            string root = BurnStandIns.Root, fw = BurnStandIns.Firmware("fw.bin", 5000);
            int offset = 0;
            bool ok;
            BurnResultModel result;
            switch (chip)
            {
                case "BK7231N": ok = burn.BK7231NBurn("COM40", 921600, List(fw), root, out result); break;
                case "TR6260": ok = burn.TR6260Burn("COM40", 921600, List(fw), root, out result); break;
                case "XR809": fw = Xr809Image(); ok = burn.Xradiotech8xBurn("COM40", 1500000, List(fw), root, out result); break;
                case "MT7682M": ok = burn.MT7682MBurn("COM40", List(fw), root, out result); break;
                case "ECR6600": ok = burn.ECR6600Burn("COM40", 921600, List(fw), root, out result); break;
                case "MTK2625": offset = 36864; ok = burn.Mtk2625Burn(MtkChipType.MTK2625, "COM40", List(fw), root, out result); break;
                case "XinYi": fw = BurnStandIns.Firmware("fw.mimg", 3000); ok = burn.XinYiBurn("COM40", 921600, List(fw), root, out result); break;
                case "PHY6222": ok = burn.PHY6222Burn("COM40", 921600, List(fw), root, out result); break;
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
            int length = chip == "XR809" ? 0x540 : (int)new FileInfo(fw).Length;
            Assert.Equal(File.ReadAllBytes(fw)[..length], BurnStandIns.Flash("COM40", offset, length));
        }
    }
}
