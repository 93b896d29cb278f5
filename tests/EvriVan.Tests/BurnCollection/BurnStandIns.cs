/*
 * Prepares the tool root for the burn tests and gives them small helpers. The first LayOut in a
 * process links every tool path the burners use to one script, links the library names to shared
 * objects, and writes the config and flash cfg files. Every LayOut, including the first, makes
 * Root the working directory and deletes the device marker and flash files. Firmware makes seeded
 * random images, List wraps one as a firmware list, Until polls a condition, and Flash reads back
 * what a device holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Model;

namespace EvriVan.Tests.BurnCollection
{
    /// <summary>
    /// Lays the stand-ins of stubs/VendorTools out where 005 looks: under the tool root (the test output folder, which is
    /// also BurnBaseInfo.ToolRootDir and the working directory), with the Windows tool paths kept as file names.
    /// </summary>
    static class BurnStandIns
    {
        /// <summary>
        /// The folder of the assembly that defines BurnBaseInfo, which is also the tool root and
        /// the working directory.
        /// </summary>
        public static readonly string Root = Path.GetDirectoryName(typeof(BurnBaseInfo).Assembly.Location);
        /// <summary>
        /// Tool paths that are not among the ToolPathInfo fields. On Unix, Path.Combine leaves the
        /// backslashes in place, so each of these becomes one file directly in Root.
        /// </summary>
        static readonly string[] extraTools =
        {
            @"ExternalTools\BK\3432\offline_bin_add_nocrc_head.exe", @"ExternalTools\BK\3432\encrypt.exe",
            @"upgrade\CmdDloader.exe", @"ExternalTools\tlsr82xx\tlsr8258_zg.bat", @"ExternalTools\tlsr82xx\tlsr825x_mesh.bat",
            @"ExternalTools\tlsr82xx\tcdb.exe", @"ExternalTools\EvkMonitor\EvkMonitor.exe"
        };
        /// <summary>
        /// This flag is set only after every step has succeeded, so a layout that throws is tried
        /// again on the next call.
        /// </summary>
        static bool laidOut;

        public static void LayOut()
        {
            // SetCurrentDirectory changes the working directory of the whole test process.
            Directory.SetCurrentDirectory(Root);
            // This cleanup runs on every call, even after the one-time layout is done, so each
            // test starts with no probes, USB devices, EVK monitors or flash contents.
            foreach (var pattern in new[] { "*.flash", "*.probe", "*.usb", "*.evk" })
                foreach (var file in Directory.GetFiles(Root, pattern))
                    File.Delete(file);
            if (laidOut)
                return;
            string tool = Path.Combine(Root, "VendorTools", "vendor_tool.py");
            // Reads every public static field of ToolPathInfo as a string path and keeps only
            // those that end in .exe or .bat.
            var tools = typeof(ToolPathInfo).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(f => (string)f.GetValue(null)).Where(p => p.EndsWith(".exe") || p.EndsWith(".bat")).Concat(extraTools);
            // Distinct drops paths that appear both in ToolPathInfo and in extraTools.
            foreach (var name in tools.Distinct())
                Link(name, tool);
            Link("cmd.exe", Path.Combine(Root, "VendorTools", "cmd.exe"));
            Link(@"ExternalTools\PhoenixMC\phoenixMC.dll", Path.Combine(Root, "VendorTools", "phoenixMC.so"));
            Link(@"ExternalTools\EvkMonitor\tl_usb2.11.dll", Path.Combine(Root, "VendorTools", "tl_usb2.11.so"));
            Link(@"ExternalTools\MtkDownload\Calrebex.MtkDownload.dll", Path.Combine(Root, "VendorTools", "MtkDownload.so"));
            // config.ini sets agbaud=115200 and leaves blpath and syspath empty.
            File.WriteAllText(Path.Combine(Root, "config.ini"), "[config]\nagbaud=115200\n[bootloader]\nblpath=\n[system]\nsyspath=\n");
            // agentboot.bin is 64 zero bytes.
            File.WriteAllBytes(Path.Combine(Root, "agentboot.bin"), new byte[64]);
            // The rom entry places main.bin at address 36864 (0x9000) with length 4096. The MTK
            // tests read the flash at that offset.
            File.WriteAllText(Path.Combine(Root, @"ExternalTools\MtkDownload\cfg\mt2625_flash_download.cfg"),
                "general:\n  config_version: v2.0\n  platform: mt2625\nmain_region:\n  address_type: physical\n  rom_list:\n" +
                "  - rom:\n      file: main.bin\n      name: main\n      begin_address: 36864\n      length: 4096\n");
            Directory.CreateDirectory(Path.Combine(Root, @"ExternalTools\EvkMonitor\platform", "chip_tlsr8258-zg"));
            Directory.CreateDirectory(Path.Combine(Root, @"ExternalTools\MT7682M"));
            laidOut = true;
        }

        static void Link(string name, string target)
        {
            // The execute bits are set on the target so the linked tool name can be run. Linking
            // an existing name would fail, so the old file is deleted first; File.Delete does
            // nothing when no file is there.
            File.SetUnixFileMode(target, File.GetUnixFileMode(target) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
            string path = Path.Combine(Root, name);
            File.Delete(path);
            File.CreateSymbolicLink(path, target);
        }

        /// <summary>Firmware file with the given bytes in a fresh folder.</summary>
        public static string Firmware(string name, int size, int seed = 1)
        {
            // A new GUID folder is made on each call, so two images with the same name never
            // overwrite each other. These folders are not removed.
            string dir = Path.Combine(Path.GetTempPath(), "evrivan005", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var data = new byte[size];
            // The same seed and size always give the same bytes, so the EC616 test passes seed 2
            // to make its app image differ from the bootloader.
            new Random(seed).NextBytes(data);
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Builds a one-entry firmware list whose IsNeedFormat is true unless the caller passes
        /// false.
        /// </summary>
        public static List<FirmwareInfoModel> List(string path, bool format = true) =>
            new List<FirmwareInfoModel> { new FirmwareInfoModel { FilePath = path, IsNeedFormat = format } };

        /// <summary>Waits up to the given seconds for a condition.</summary>
        public static bool Until(Func<bool> condition, int seconds = 10)
        {
            // Checks every 50 ms, 20 times a second, for the given seconds. It then evaluates the
            // condition once more, so a condition that becomes true at the last moment still
            // counts.
            for (int i = 0; i < seconds * 20 && !condition(); i++)
                System.Threading.Thread.Sleep(50);
            return condition();
        }

        /// <summary>Bytes of a device's flash file at the given offset.</summary>
        public static byte[] Flash(string device, int offset, int length)
        {
            var flash = File.ReadAllBytes(Path.Combine(Root, device + ".flash"));
            // Skip and Take return fewer bytes when the flash file is short, so a short write
            // fails the equality check instead of throwing.
            return flash.Skip(offset).Take(length).ToArray();
        }
    }
}
