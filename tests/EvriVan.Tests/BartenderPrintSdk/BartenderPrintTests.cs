/*
 * Tests BartenderPrint.SetBartenderPrint and PrintBtw against plain-text .btw templates written
 * into a per-test temporary folder. Each print is read back from the .prn file beside the
 * template, where labels are separated by blank lines and each label begins with a printer line.
 * GetDefaultPrinter.Printer and BartenderPrint.btwParsDic are static, so their values carry over
 * from one test to the next in the same process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BartenderPrintSdk;
using Xunit;

namespace EvriVan.Tests.BartenderPrintSdkTests
{
    public class BartenderPrintTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the GUID gives every test its own folder;
        /// Dispose removes it with everything in it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "btw-" + Guid.NewGuid().ToString("N"));

        public BartenderPrintTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The printerless test sets the shared static Printer to an empty string, and
            // resetting it here keeps later tests from inheriting that.
            GetDefaultPrinter.Printer = "Label printer";
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Each argument becomes one line of the template, and the returned path ends in .btw.
        /// </summary>
        string Template(string name, params string[] lines)
        {
            var path = Path.Combine(dir, name + ".btw");
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// Reads the .prn file with the template's base name and keeps only the last
        /// blank-line-separated block, so index 0 is the printer line and index 1 is the first
        /// field.
        /// </summary>
        static List<string> LastLabel(string btw)
        {
            var blocks = File.ReadAllText(Path.ChangeExtension(btw, ".prn")).Split("\n\n", StringSplitOptions.RemoveEmptyEntries);
            return blocks.Last().Split('\n').ToList();
        }

        [Fact]
        public void OpensTemplateAndPrintsValuesByTheFieldRules()
        {
            var btw = Template("label", "mac=", "SN_R4=", "SN=", "SN2=", "SN_L3=", "SN_2_5=", "macsplit=:");
            var print = BartenderPrint.SetBartenderPrint(btw);
            // The expected key order is not the order of the template lines.
            Assert.Equal(new[] { "mac", "macsplit", "SN", "SN_2_5", "SN_L3", "SN_R4", "SN2" }, BartenderPrint.btwParsDic.Keys.ToArray());

            string err = "";
            Assert.True(print.PrintBtw(new Dictionary<string, string> { ["SN"] = "abc123xyz,second", ["mac"] = "a1b2c3d4e5f6" }, ref err), err);
            // A worked example from the field rules: SN "abc123xyz,second" splits at the comma
            // into SN=abc123xyz and SN2=second; SN_R4 takes the last four characters upper-cased
            // (3XYZ); SN_L3 takes the first three (ABC); SN_2_5 yields C12. With macsplit=: in the
            // template, the MAC comes out upper-case in colon-separated pairs.
            Assert.Equal(new[] { "# printer: Label printer", "mac=A1:B2:C3:D4:E5:F6", "SN_R4=3XYZ", "SN=abc123xyz", "SN2=second",
                "SN_L3=ABC", "SN_2_5=C12", "macsplit=:" }, LastLabel(btw));

            // With no values it prints again as it stands: the supplied fields were blanked after the print.
            Assert.True(print.PrintBtw(new Dictionary<string, string>(), ref err), err);
            // SN2 was filled from SN and was not itself a supplied key, so it keeps its value,
            // while SN and mac go back to empty.
            var again = LastLabel(btw);
            Assert.Contains("SN=", again);
            Assert.Contains("mac=", again);
            Assert.Contains("SN2=second", again);
        }

        [Fact]
        public void DatabaseTemplateCreatesItsDataFileWithTheStandardHeader()
        {
            // The first line of this header file is expected to become the first line of the data
            // file that the load creates.
            File.WriteAllText(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "headTitle\\标签绑定数据标准头.txt", "SN,MAC,PID\n");
            // The data folder does not exist yet, so reading the CSV at the next assert also shows
            // that the load created the folder.
            var csv = Path.Combine(dir, "data", "labels.csv");
            var btw = Template("db", "<Database>pathname = \"" + csv + "\"; delimiter=,</Database>", "SN=", "macsplit=-");

            var print = BartenderPrint.SetBartenderPrint(btw);
            Assert.Equal("SN,MAC,PID", File.ReadAllLines(csv)[0]);
            // With a Database template, the SN= and macsplit= lines give no entries in btwParsDic.
            Assert.Empty(BartenderPrint.btwParsDic);
            string err = "";
            Assert.True(print.PrintBtw(new Dictionary<string, string>(), ref err), err);
        }

        [Fact]
        public void RefusesMissingBrokenOrPrinterlessTemplatesAndRetriesTheLoad()
        {
            var btw = Path.Combine(dir, "late.btw");
            string err = "";
            // The template file does not exist yet, so the load fails and the error text starts
            // with the prefix checked below.
            Assert.False(BartenderPrint.SetBartenderPrint(btw).PrintBtw(new Dictionary<string, string> { ["SN"] = "1" }, ref err));
            Assert.StartsWith("文件不存在", err);

            // The failed load is not kept: once the file is there the same path loads.
            Template("late", "SN=");
            Assert.True(BartenderPrint.SetBartenderPrint(btw).PrintBtw(new Dictionary<string, string> { ["SN"] = "1" }, ref err), err);
            Assert.Equal("SN=1", LastLabel(btw)[1]);

            // A line with no '=' makes the template fail to open.
            Assert.False(BartenderPrint.SetBartenderPrint(Template("broken", "not a field")).PrintBtw(new Dictionary<string, string>(), ref err));
            Assert.StartsWith("btw文件打开失败", err);

            GetDefaultPrinter.Printer = "";
            Assert.False(BartenderPrint.SetBartenderPrint(Template("noprinter", "SN=")).PrintBtw(new Dictionary<string, string>(), ref err));
            // The error is a fixed prefix followed by printerError from the test
            // GetDefaultPrinter, which gives "no default printer" when Printer is empty.
            Assert.Equal("默认打印机:no default printer", err);
        }
    }
}
