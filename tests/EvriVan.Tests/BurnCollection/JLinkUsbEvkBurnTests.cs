/*
 * Tests JLink burns, USB burns under the port watch, and EVK burns. Probes, USB devices and EVK
 * monitors are marker files in Root, and success is judged by comparing the firmware with the
 * matching .flash file. The failure tests rely on LayOut having deleted every marker, so no device
 * is present unless a test creates one.
 */
using System.Collections.Generic;
using System.IO;
using Calrebex.BurnCollection.Collection;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Model;
using Xunit;
using static EvriVan.Tests.BurnCollection.BurnStandIns;

namespace EvriVan.Tests.BurnCollection
{
    /// <summary>Jobs 2-4: burning through JLink, over USB with the port watch, and through the EVK.</summary>
    public class JLinkUsbEvkBurnTests
    {
        [Theory]
        [InlineData("Default")]
        [InlineData("EFR32")]
        [InlineData("NRF5X")]
        public void JLinkBurnWritesTheProbedTarget(string type)
        {
            LayOut();
            // A single probe with serial 440012345. JLinkNrf5xBurn takes no serial number, yet its
            // result is read from this probe's flash file.
            File.WriteAllText(Path.Combine(Root, "JLink440012345.probe"), "");
            var burn = new Calrebex.BurnCollection.BurnCollection();
            var messages = new List<int>();
            burn.BurnMessageEvent += (s, e) => messages.Add(e.Code);
            string fw = Firmware("fw.hex", 3000);
            BurnResultModel result;
            bool ok = type == "Default" ? burn.JLinkBurn("440012345", List(fw), Root, out result)
                : type == "EFR32" ? burn.JLinkEfr32Burn("440012345", List(fw), Root, out result)
                : burn.JLinkNrf5xBurn(List(fw), Root, out result);
            Assert.True(ok, result.Code + " " + result.MessageDetail);
            Assert.Equal(File.ReadAllBytes(fw), Flash("JLink440012345", 0, 3000));
            // Of the three burns, only the EFR32 one is expected to report StartErase.
            Assert.Equal(type == "EFR32", messages.Contains(CommonCode.StartErase));
        }

        [Fact]
        public void JLinkWithoutItsProbeFails()
        {
            LayOut();
            var burn = new Calrebex.BurnCollection.BurnCollection();
            string fw = Firmware("fw.hex", 100);
            // No probe file exists for this serial, so the expected result is EraseFailed with
            // ERROR in the detail.
            Assert.False(burn.JLinkEfr32Burn("440099999", List(fw), Root, out BurnResultModel result));
            Assert.Equal(CommonCode.EraseFailed, result.Code);
            Assert.Contains("ERROR", result.MessageDetail);
            // An empty serial number is expected to give SNIsEmpty.
            Assert.False(burn.JLinkBurn("", List(fw), Root, out result));
            Assert.Equal(JLinkCode.SNIsEmpty, result.Code);
            // With no probe present at all, the NRF5X burn gives NoDebugConnectPC.
            Assert.False(burn.JLinkNrf5xBurn(List(fw), Root, out result));
            Assert.Equal(JLinkCode.NoDebugConnectPC, result.Code);
        }

        [Theory]
        [InlineData("rk3308")]
        [InlineData("lz201")]
        public void UsbBurnFollowsThePortWatch(string family)
        {
            LayOut();
            // For example, family rk3308 gives port rk3308-1 and the marker file rk3308-1.usb
            // containing rk3308.
            string port = family + "-1", device = Path.Combine(Root, port + ".usb");
            File.WriteAllText(device, family);
            UsbCollectionBase collection = family == "rk3308" ? new RockchipRK3308(port) : new UnisocUIS8910DM(port, 921600);
            var seen = new List<bool>();
            // Only events for this port are kept. Adds are locked because the port watch may raise
            // events while the test reads the list.
            collection.BurnPortEvent += (s, e) => { if (e.PortName == port) lock (seen) seen.Add(e.IsExist); };
            // Create must succeed before the watch starts.
            Assert.True(collection.Create().Success);
            Assert.True(collection.StartCheckPort());
            try
            {
                Assert.True(Until(() => seen.Contains(true)));
                string fw = Firmware("update.img", 4096);
                if (family == "rk3308")
                {
                    var result = collection.Burn(List(fw));
                    Assert.True(result.Success, result.Code + " " + result.MessageDetail);
                }
                else
                    Assert.True(new Calrebex.BurnCollection.BurnCollection().UnisocUis8910DmBurn(port, 921600, List(fw, false), Root, out BurnResultModel result),
                        result.Code + " " + result.MessageDetail);
                Assert.Equal(File.ReadAllBytes(fw), Flash(port, 0, 4096));
                // Deleting the marker simulates unplugging, and the watch should then report the
                // port as gone.
                File.Delete(device);
                Assert.True(Until(() => seen.Contains(false)));
            }
            finally
            {
                // This runs even when an assertion above failed, so a watch never outlives its
                // test.
                collection.StopCheckPort();
                System.Threading.Thread.Sleep(300);
            }
        }

        [Theory]
        [InlineData("TLSR8258")]
        [InlineData("TLSR8250")]
        [InlineData("ById")]
        public void EvkBurnWritesTheTarget(string how)
        {
            LayOut();
            var burn = new Calrebex.BurnCollection.BurnCollection();
            string fw = Firmware("fw.bin", 9000);
            // The how case chooses the monitor: ById uses EVK3, and the other two use EVK0. The
            // flash file read below carries the same name.
            File.Copy(fw, Path.Combine(Root, how == "ById" ? "EVK3.evk" : "EVK0.evk"));
            var list = List(fw);
            list[0].ProtocolType = "mesh";
            BurnResultModel result;
            bool ok = how == "TLSR8258" ? burn.TLSR8258Burn(list, Root, out result)
                : how == "TLSR8250" ? burn.TLSR8250Burn(list, Root, out result)
                : burn.TLSR8258Burn(3, out result);
            Assert.True(ok, result.Code + " " + result.MessageDetail);
            Assert.Equal(File.ReadAllBytes(fw), Flash(how == "ById" ? "EVK3" : "EVK0", 0, 9000));
        }

        [Fact]
        public void EvkFailuresGiveTheirCodes()
        {
            LayOut();
            var burn = new Calrebex.BurnCollection.BurnCollection();
            var list = List(Firmware("fw.bin", 100));
            // LayOut left no .evk files, so the 8258 burn gives NotFoundTC32.
            Assert.False(burn.TLSR8258Burn(list, Root, out BurnResultModel result));
            Assert.Equal(EvkCode.NotFoundTC32, result.Code);
            Assert.False(burn.TLSR8250Burn(list, Root, out result));
            // The list has no ProtocolType, and the 8250 burn reports ProtocolTypeError rather
            // than NotFoundTC32.
            Assert.Equal(EvkCode.ProtocolTypeError, result.Code);
            Assert.False(burn.TLSR8258Burn(5, out result));
            // Id 5 has no monitor, which gives SetStartTestFailed.
            Assert.Equal(EvkCode.SetStartTestFailed, result.Code);
        }
    }
}
