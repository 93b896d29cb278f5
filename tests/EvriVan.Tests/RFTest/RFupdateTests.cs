/*
 * Checks how RFbusiness updates plug-ins published through CloudFixture. Each package is a zip
 * built in memory; CheckRFVersion on an instance says whether an update applies for a test mode
 * and chip platform, and DoupdateTask on that same instance then unpacks it into a folder and
 * records its version in CalrebexRFpluginfos.json.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using EldaVex;
using EvriVan.Tests.Cloud;
using Newtonsoft.Json.Linq;
using VelraLin;
using Xunit;

namespace EvriVan.Tests.RFTest
{
    public class RFupdateTests
    {
        /// <summary>
        /// leaveOpen is true so ms survives disposing the archive, whose disposal writes the zip
        /// out; ToArray therefore runs after the using block.
        /// </summary>
        static byte[] Package(string entry, string text)
        {
            using var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            using (var w = new StreamWriter(zip.CreateEntry(entry).Open()))
                w.Write(text);
            return ms.ToArray();
        }

        /// <summary>
        /// Returns the first entry whose key equals value; First throws when none matches.
        /// </summary>
        static JToken Plug(string key, string value)
            => JArray.Parse(File.ReadAllText("CalrebexRFpluginfos.json")).First(p => (string)p[key] == value);

        [Fact]
        public void UpdatesAnOlderPlugInThenOffersNothing()
        {
            using var dir = new RFWorkDir();
            CloudFixture.Login();
            CloudFixture.AddSoftware("Calrebex.RF.IQ.Base", "1.2.0", "Calrebex.RF.IQ.Base_1.2.0.zip", Package("Calrebex.RF.IQ.Base.dll", "IQ base 1.2.0"));
            // In CW mode the IQ package is not offered.
            Assert.False(new RFbusiness().CheckRFVersion(RFTestMode.CW, "BK7231N"));   // an IQ package is not for Welzek

            var rf = new RFbusiness();
            Assert.True(rf.CheckRFVersion(RFTestMode.FPGAMode, "BK7231N"));
            rf.DoupdateTask();
            Assert.Equal("IQ base 1.2.0", File.ReadAllText(Path.Combine("LitePoint", "Calrebex.RF.IQ.Base.dll")));
            Assert.Equal("1.2.0", (string)Plug("Name", "Calrebex.RF.IQ.Base")["Version"]);
            // A fresh instance offers nothing once the recorded version is 1.2.0.
            Assert.False(new RFbusiness().CheckRFVersion(RFTestMode.FPGAMode, "BK7231N"));
        }

        [Fact]
        public void ItestModeInstallsThePlatformsCustomPackage()
        {
            using var dir = new RFWorkDir();
            CloudFixture.Login();
            // In ITest mode the package comes from this platform map, published as its own XML
            // software: BK7231N maps to Calrebex.RF.Itest.BK7231N.
            var platforms = new ItestCustomChipPlatform();
            platforms.ChipPlatformCollections.Add(new ChipPlatformItem { Name = "BK7231N", Package = "Calrebex.RF.Itest.BK7231N" });
            var xml = new StringWriter();
            new XmlSerializer(typeof(ItestCustomChipPlatform)).Serialize(xml, platforms);
            CloudFixture.AddSoftware("ItestCustomChipPlatform", "1.0.0", "ItestCustomChipPlatform.xml", System.Text.Encoding.UTF8.GetBytes(xml.ToString()));
            CloudFixture.AddSoftware("Calrebex.RF.Itest.BK7231N", "1.2.0", "Calrebex.RF.Itest.BK7231N_1.2.0.zip", Package("Calrebex.RF.Itest.BK7231N.dll", "custom"));

            var rf = new RFbusiness();
            Assert.True(rf.CheckRFVersion(RFTestMode.ITestMode, "BK7231N"));
            rf.DoupdateTask();
            Assert.Equal("custom", File.ReadAllText(Path.Combine("Itest", "Calrebex.RF.Itest.BK7231N.dll")));
            // The installed platform package is recorded under this VersionDescription, with the
            // package name as Name.
            var custom = Plug("VersionDescription", "Calrebex.RF.Itest.Custom");
            Assert.Equal(("Calrebex.RF.Itest.BK7231N", "1.2.0"), ((string)custom["Name"], (string)custom["Version"]));
        }
    }
}
